/*
 * Wraps the storage service's HTTP resources around one RestSharp client. Each public method
 * builds its request with FileRequest or JsonRequest, executes it and passes the response to
 * Check, which turns a transport failure or an error status into a StorageApiException. A chunked
 * upload starts with NewUpload, whose FileId the chunk uploads and Complete then take. Chunk bytes
 * are read from the caller's stream where it stands, so the caller positions it before each chunk.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using RestSharp;
using ObsaDex.CloudServices.Api.Models;
using ObsaDex.CloudServices.Api.OAuth;
using ObsaDex.CloudServices.Api.RestSharp;
using ObsaDex.CloudServices.Sdk.Common;
using SystemWrapper.IO;

namespace ObsaDex.CloudServices.Api.Apis.Upload
{
    /// <summary>
    /// The storage service's REST resources. Synchronous calls authenticate through the client's
    /// authenticator, asynchronous ones through AuthenticateAndExecuteTaskAsync; request bodies are
    /// data-contract JSON.
    /// </summary>
    public class ObsaDexStorageApi : IObsaDexStorageApi
    {
        private readonly IOauth2AccessTokenProvider _accessTokenProvider;
        private readonly RestClient _client;

        public ObsaDexStorageApi(IOauth2AccessTokenProvider accessTokenProvider, string baseUrl)
        {
            _accessTokenProvider = accessTokenProvider;
            // Every request goes through this one client, so baseUrl is the root of every relative
            // resource below, such as "files/{fileId}".
            _client = new RestClient(baseUrl) { Authenticator = new ObsaDexOAuthAuthenticator(accessTokenProvider) };
        }

        public NewUpload NewUpload(string fileName)
        {
            // POSTs {"fileName": ...} to "files"; the returned FileId is the id the later chunk,
            // Complete, metadata, copy and delete calls take.
            return Execute<NewUpload>(JsonRequest("files", new FileNameBody { FileName = fileName })).Data;
        }

        public void UploadFileChunk(string fileId, int index, IStreamWrap data, int size)
        {
            // FileRequest fills {fileId} and {index} is added here, so index 3 goes to
            // files/{fileId}/chunks/3 as a raw body of at most size bytes.
            var request = FileRequest("files/{fileId}/chunks/{index}", Method.PUT, fileId).AddUrlSegment("index", index);
            request.AddParameter("application/octet-stream", ReadBytes(data, size), ParameterType.RequestBody);
            Check(_client.Execute(request));
        }

        /// <summary>
        /// Sends the chunks as one multipart request, each part named by its chunk index.
        /// </summary>
        public void UploadFileChunkMultiple(string fileId, IDictionary<ChunkMetadata, IStreamWrap> chunks)
        {
            var request = FileRequest("files/{fileId}/chunks", Method.POST, fileId);
            foreach (var chunk in chunks)
            {
                // The file name is "chunk" plus the index, e.g. chunk3 for index 3, and each
                // part's bytes come from its own stream, up to the key's SizeInBytes.
                request.AddFile(chunk.Key.Index.ToString(), ReadBytes(chunk.Value, chunk.Key.SizeInBytes),
                                "chunk" + chunk.Key.Index, "application/octet-stream");
            }
            Check(_client.Execute(request));
        }

        /// <summary>
        /// Asks the service to assemble the file from the given chunks. A 409 names the chunks it lacks or
        /// holds with the wrong size; they are thrown, taken from the given list, as a MissingChunksException.
        /// </summary>
        public void Complete(string fileId, List<ChunkMetadata> chunks)
        {
            // JsonRequest fills no placeholder, so fileId is added after it; the body carries the
            // list under "chunks", each entry with "index" and "sizeInBytes".
            var request = JsonRequest("files/{fileId}/complete", new CompleteBody { Chunks = chunks }).AddUrlSegment("fileId", fileId);
            var response = _client.Execute<MissingChunksBody>(request);
            // This test comes before Check, which would otherwise turn the 409 into a plain
            // StorageApiException; a 409 whose body has no chunk list still falls through to
            // Check.
            if (response.StatusCode == HttpStatusCode.Conflict && response.Data != null && response.Data.MissingChunks != null)
            {
                // Matching is by Index alone: if chunks 0, 1 and 2 were sent and the service lists
                // index 1, the exception holds the caller's chunk 1; a listed index the caller
                // never sent is dropped.
                var missing = chunks.Where(chunk => response.Data.MissingChunks.Any(m => m.Index == chunk.Index)).ToList();
                throw new MissingChunksException(string.Format("File {0} is missing {1} chunk(s)", fileId, missing.Count), missing);
            }
            Check(response);
        }

        public FileMetadata GetFileMetadata(string fileId)
        {
            return Execute<FileMetadata>(FileRequest("files/{fileId}", Method.GET, fileId)).Data;
        }

        public Task<FileMetadata> GetFileMetadataAsync(string fileId)
        {
            return ExecuteAsync<FileMetadata>(FileRequest("files/{fileId}", Method.GET, fileId));
        }

        public StoredFile NewUploadFromUrl(string fileUrl)
        {
            return Execute<StoredFile>(JsonRequest("files/fromurl", new UrlBody { Url = fileUrl })).Data;
        }

        public StoredFile CopyFile(string fileId)
        {
            return Execute<StoredFile>(FileRequest("files/{fileId}/copy", Method.POST, fileId)).Data;
        }

        public Task<StoredFile> CopyFileAsync(string fileId)
        {
            return ExecuteAsync<StoredFile>(FileRequest("files/{fileId}/copy", Method.POST, fileId));
        }

        public void DeleteFile(string fileId)
        {
            Check(_client.Execute(FileRequest("files/{fileId}", Method.DELETE, fileId)));
        }

        private static IRestRequest FileRequest(string resource, Method method, string fileId)
        {
            // Fills only {fileId}; a resource with more placeholders, as in UploadFileChunk, needs
            // its own AddUrlSegment.
            return new RestRequest(resource, method).AddUrlSegment("fileId", fileId);
        }

        private static IRestRequest JsonRequest(string resource, object body)
        {
            // Always POST, and the data-contract serializer makes the DataMember names, such as
            // "fileName", the JSON keys.
            var request = new RestRequest(resource, Method.POST) { JsonSerializer = new RestSharpDataContractJsonSerializer() };
            return request.AddJsonBody(body);
        }

        private static byte[] ReadBytes(IStreamWrap data, int size)
        {
            // Reads up to size bytes from the current position without seeking, fewer if the
            // stream ends first; the reader stays undisposed, since disposing a BinaryReader
            // closes its stream.
            return new BinaryReader(data.StreamInstance).ReadBytes(size);
        }

        private IRestResponse<T> Execute<T>(IRestRequest request) where T : new()
        {
            return Check(_client.Execute<T>(request));
        }

        private Task<T> ExecuteAsync<T>(IRestRequest request) where T : new()
        {
            // Check runs inside the continuation, so an error status faults the returned task with
            // a StorageApiException rather than throwing on the calling thread.
            return _client.AuthenticateAndExecuteTaskAsync<T>(request, _accessTokenProvider)
                          .ContinueAndPropagateExceptions(response => Check(response).Data);
        }

        /// <summary>
        /// A request that the service answered with an error status, or that did not complete, becomes a
        /// StorageApiException. An error status is reported first: RestSharp also marks the response as not
        /// completed when the error body does not deserialize into the expected type.
        /// </summary>
        private static TResponse Check<TResponse>(TResponse response) where TResponse : IRestResponse
        {
            // Example: a refused connection has status 0 and no completed response, so it lands
            // here with RestSharp's message and inner exception; a 404 whose body failed to parse
            // skips this and is reported below.
            if ((int)response.StatusCode < 400 && response.ResponseStatus != ResponseStatus.Completed)
            {
                throw new StorageApiException(string.Format("Storage request {0} failed: {1}", response.Request.Resource,
                                                            response.ErrorMessage), response.ErrorException);
            }
            if (!response.IsSuccessful)
            {
                throw new StorageApiException(string.Format("Storage service answered {0} ({1}) to {2}: {3}", (int)response.StatusCode,
                                                            response.StatusDescription, response.Request.Resource, response.Content));
            }
            return response;
        }

        [DataContract]
        private class FileNameBody
        {
            [DataMember(Name = "fileName")]
            public string FileName { get; set; }
        }

        [DataContract]
        private class UrlBody
        {
            [DataMember(Name = "url")]
            public string Url { get; set; }
        }

        [DataContract]
        private class CompleteBody
        {
            [DataMember(Name = "chunks")]
            public List<ChunkMetadata> Chunks { get; set; }
        }

        private class MissingChunksBody
        {
            public List<ChunkMetadata> MissingChunks { get; set; }
        }
    }
}
