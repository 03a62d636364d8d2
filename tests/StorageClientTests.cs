/*
 * Drives StorageClient against a StorageServer on a free loopback port; a test replaces the server
 * when it needs another token or a chunk that gets lost. Uploads are checked end to end by
 * downloading the content URL and comparing it with a fixed 2500-byte pattern. Other tests cover
 * file copies and deletion, status reporting through StorageApiException or UploadFailedException,
 * the bearer-header helper, chunk list serialization and argument checks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading.Tasks;
using ObsaDex.CloudServices.Api;
using ObsaDex.CloudServices.Api.Apis.Upload;
using ObsaDex.CloudServices.Api.Clients.Upload;
using ObsaDex.CloudServices.Api.Models;
using ObsaDex.CloudServices.Api.OAuth;
using ObsaDex.CloudServices.Api.RestSharp;
using RestSharp;
using WebServiceStubs;
using Xunit;

namespace Tests
{
    public class StorageClientTests : IDisposable
    {
        private const string Token = "test-token";
        private readonly int _port = PortFinder.FreePort();
        private StorageServer _server;
        /// <summary>
        /// With the helper's default ChunkSize of 1000, the 2500 bytes make three chunks (1000,
        /// 1000, 500), so index 2 is the short last one.
        /// </summary>
        private readonly byte[] _data = Enumerable.Range(0, 2500).Select(i => (byte)(i * 7)).ToArray();

        /// <summary>
        /// Always returns the token the default server expects after Bearer.
        /// </summary>
        private class FixedTokenProvider : IOauth2AccessTokenProvider
        {
            public ObsaDexAccessToken GetAccessToken() => new ObsaDexAccessToken { AccessToken = Token };
            public Task<ObsaDexAccessToken> GetAccessTokenAsync() => Task.FromResult(GetAccessToken());
        }

        public StorageClientTests()
        {
            _server = new StorageServer(_port, Token);
        }

        public void Dispose() => _server.Dispose();

        private StorageClient Client(int chunkSize = 1000) =>
            new StorageClient(new FixedTokenProvider(), _server.BaseAddress) { ChunkSize = chunkSize };

        private byte[] Download(string url) => new WebClient().DownloadData(url);

        [Theory]
        [InlineData(1u)]
        [InlineData(2u)]
        public void UploadsFileInChunksWithProgressAndCompletion(uint chunksPerRequest)
        {
            string path = Path.GetTempFileName();
            File.WriteAllBytes(path, _data);
            var client = Client();
            var progress = new List<long>();
            string completed = null;
            // Every event must report the full 2500 bytes as TotalBytes; the list is later checked
            // to start at 0 and to hold at least two entries.
            client.UploadProgressChanged += (s, e) => { lock (progress) progress.Add(e.BytesSent); Assert.Equal(2500, e.TotalBytes); };
            client.UploadCompleted += (s, e) => completed = e.FileName;

            ObsaDexFile file = client.Upload(path, chunksPerRequest);

            Assert.Equal(_data, Download(file.ContentUrl));
            Assert.Equal(Path.GetFileName(path), completed);
            Assert.Equal(0, progress.First());
            Assert.True(progress.Count >= 2);
            Assert.True(client.IsFileComplete(file.Id));
            File.Delete(path);
        }

        [Fact]
        public void UploadAsyncOfStreamReturnsTheStoredFile()
        {
            // ChunkSize 4096 exceeds the 2500 bytes, so the data goes as a single chunk; the empty
            // stream then checks that zero bytes still give a stored, downloadable empty file.
            ObsaDexFile file = Client(4096).UploadAsync(new MemoryStream(_data), "data.bin", 3).Result;
            Assert.Equal(_data, Download(file.ContentUrl));
            Assert.Equal(file.ContentUrl, Client().GetContentUri(file.Id).AbsoluteUri);
            Assert.Empty(Download(Client().Upload(new MemoryStream(), "empty.bin").ContentUrl));
        }

        [Fact]
        public void MissingChunksAreSentAgainUntilRetriesRunOut()
        {
            _server.Dispose();
            // Index 1 is dropped on its first two arrivals (the counter goes 2 to 1 to 0), so it
            // is stored on the third send and the upload must still assemble the full data.
            _server = new StorageServer(_port, Token, loseChunkIndex: 1, loseChunkTimes: 2);
            var stream = new MemoryStream(_data);
            var client = Client();
            Assert.Equal(_data, Download(client.Upload(stream, "retried.bin").ContentUrl));
            // The caller's stream must still be readable after the upload, so the client is
            // expected not to dispose it.
            Assert.True(stream.CanRead);

            _server.Dispose();
            // Index 2 is now dropped three times; with the case above, this means a chunk may be
            // sent three times at most: two losses are survived, three end in
            // UploadFailedException.
            _server = new StorageServer(_port, Token, loseChunkIndex: 2, loseChunkTimes: 3);
            Assert.Throws<UploadFailedException>(() => client.Upload(new MemoryStream(_data), "lost.bin", 2));
        }

        [Fact]
        public void ManagesStoredFiles()
        {
            var client = Client();
            ObsaDexFile original = client.Upload(new MemoryStream(_data), "original.bin");

            ObsaDexFile copy = client.CopyFile(original.Id);
            ObsaDexFile asyncCopy = client.CopyFileAsync(original.Id).Result;
            // The server downloads the original's content URL itself, so the new file holds the
            // same bytes.
            ObsaDexFile fromUrl = client.CreateFileFromUrl(original.ContentUrl);
            foreach (ObsaDexFile file in new[] { copy, asyncCopy, fromUrl })
            {
                Assert.NotEqual(original.Id, file.Id);
                Assert.Equal(_data, Download(file.ContentUrl));
                Assert.True(client.IsFileCompleteAsync(file.Id).Result);
            }

            client.DeleteFile(original.Id);
            // Once the file is deleted the server answers 404, and that status must appear in the
            // exception message; the async copy must fault with that same exception type as its
            // only inner exception.
            Assert.Contains("404", Assert.Throws<StorageApiException>(() => client.GetContentUri(original.Id)).Message);
            var fault = Assert.Throws<AggregateException>(() => client.CopyFileAsync(original.Id).Wait());
            Assert.IsType<StorageApiException>(Assert.Single(fault.InnerExceptions));
        }

        [Fact]
        public void RefusedRequestsReportTheirStatusAndEndTheUpload()
        {
            _server.Dispose();
            // A server expecting another token answers 401 to the first request, which must end
            // the upload as StorageApiException rather than UploadFailedException.
            _server = new StorageServer(_port, "other-token");
            var fault = Assert.Throws<StorageApiException>(() => Client().Upload(new MemoryStream(_data), "refused.bin"));
            Assert.Contains("401", fault.Message);

            // The service goes away once the upload is created: every chunk fails and the upload ends.
            _server.Dispose();
            _server = new StorageServer(_port, Token);
            // ChunkSize 100 splits the data into 25 chunks, and the server is disposed from the
            // first progress event, whose BytesSent is 0.
            var client = Client(100);
            client.UploadProgressChanged += (s, e) => { if (e.BytesSent == 0) _server.Dispose(); };
            var upload = Task.Run(() => client.Upload(new MemoryStream(_data), "cut.bin"));
            // The 30-second bound stops a hang from blocking the run; Wait rethrows the task's
            // fault as an AggregateException, which is flattened to reach the
            // UploadFailedException.
            var failed = Assert.Throws<AggregateException>(() => upload.Wait(TimeSpan.FromSeconds(30)));
            Assert.IsType<UploadFailedException>(failed.Flatten().InnerExceptions[0]);
        }

        [Fact]
        public void BearerHeaderComesFromProviderUnlessCallerSetOne()
        {
            var client = new RestClient(_server.BaseAddress);
            var provider = new FixedTokenProvider();
            // The request has no Authorization header, so the helper adds the provider's Bearer
            // token and the server answers 200 to POST files.
            Assert.Equal(HttpStatusCode.OK, client.AuthenticateAndExecuteTaskAsync(new RestRequest("files", Method.POST), provider).Result.StatusCode);

            var own = new RestRequest("files", Method.POST).AddHeader("authorization", "Bearer callers-token");
            // The caller's own header, written in lower case, is expected to be kept rather than
            // replaced, so the server sees the wrong token and answers 401; the authenticator must
            // behave the same way.
            Assert.Equal(HttpStatusCode.Unauthorized, client.AuthenticateAndExecuteTaskAsync(own, provider).Result.StatusCode);
            client.Authenticator = new ObsaDexOAuthAuthenticator(provider);
            Assert.Equal(HttpStatusCode.Unauthorized, client.Execute(own).StatusCode);
        }

        [Fact]
        public void ChunkListsTravelAsDataContractsAndThroughSerialization()
        {
            var chunks = new List<ChunkMetadata> { new ChunkMetadata { Index = 3, SizeInBytes = 1024 } };
            // The names must come out as index and sizeInBytes, the field names the server's
            // Complete reads.
            Assert.Equal("[{\"index\":3,\"sizeInBytes\":1024}]", new RestSharpDataContractJsonSerializer().Serialize(chunks));

            var formatter = new BinaryFormatter();
            var buffer = new MemoryStream();
            // MissingChunks must survive a BinaryFormatter round trip; Assert.Equal compares the
            // lists element by element, and the deserialized items are new instances, so
            // ChunkMetadata has to compare by value for this to pass.
            formatter.Serialize(buffer, new MissingChunksException("missing", chunks));
            buffer.Position = 0;
            Assert.Equal(chunks, ((MissingChunksException)formatter.Deserialize(buffer)).MissingChunks);
        }

        [Fact]
        public void RejectsBadArguments()
        {
            var client = Client();
            // Each line checks one argument rule: a null token provider, a missing path, an
            // unseekable stream, zero chunks per request, a chunk size past MaxChunkSize, a blank
            // file id and a malformed URL.
            Assert.Throws<InvalidOperationException>(() => new StorageClient(null, _server.BaseAddress));
            Assert.Throws<FileNotFoundException>(() => client.Upload("/no/such/file.bin"));
            Assert.Throws<ArgumentException>(() => client.Upload(new UnseekableStream(), "x"));
            Assert.Throws<ArgumentException>(() => client.Upload(new MemoryStream(_data), "x", 0));
            Assert.Throws<ArgumentOutOfRangeException>(() => client.ChunkSize = StorageClient.MaxChunkSize + 1);
            Assert.Throws<ArgumentException>(() => client.IsFileComplete(" "));
            Assert.Throws<ArgumentException>(() => client.CreateFileFromUrl("not a url"));
        }

        /// <summary>
        /// Stays readable but reports CanSeek as false, so only the seekable-stream check is hit.
        /// </summary>
        private class UnseekableStream : MemoryStream
        {
            public override bool CanSeek => false;
        }
    }
}
