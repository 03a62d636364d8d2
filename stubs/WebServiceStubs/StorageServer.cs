// Stand-in for the cloud storage service that part 004 (StorageClient) uploads to: it cannot be had
// here. It keeps files in memory: takes chunks one by one or several in a multipart request, assembles
// them on Complete (409 naming chunks that are absent or of the wrong size), serves the assembled bytes
// at the content URL, copies and deletes. It can be told to lose one chunk index a number of times, so
// that a client's missing-chunk retry runs.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace WebServiceStubs
{
    public class StorageServer : LoopbackServer
    {
        private class StoredFile
        {
            public readonly ConcurrentDictionary<int, byte[]> Chunks = new ConcurrentDictionary<int, byte[]>();
            public byte[] Content;
        }

        private readonly string _accessToken;
        private readonly int _loseChunkIndex;
        private int _loseChunkTimes;
        private readonly ConcurrentDictionary<string, StoredFile> _files = new ConcurrentDictionary<string, StoredFile>();

        public StorageServer(int port, string accessToken, int loseChunkIndex = -1, int loseChunkTimes = 1) : base(port)
        {
            _accessToken = accessToken;
            _loseChunkIndex = loseChunkIndex;
            _loseChunkTimes = loseChunkTimes;
        }

        protected override byte[] Handle(HttpListenerRequest request, HttpListenerResponse response, string path)
        {
            string[] parts = path.Split('/');
            string method = request.HttpMethod;
            if (method == "GET" && parts.Length == 2 && parts[0] == "content")
            {
                StoredFile file;
                if (_files.TryGetValue(parts[1], out file) && file.Content != null)
                {
                    response.ContentType = "application/octet-stream";
                    return file.Content;
                }
                return Status(response, 404, "no such content");
            }
            if (request.Headers["Authorization"] != "Bearer " + _accessToken)
                return Status(response, 401, "invalid bearer token");
            if (parts[0] != "files")
                return Status(response, 404, "no such resource");

            if (parts.Length == 1 && method == "POST")
                return Json(new JObject { ["fileId"] = Add(new StoredFile()) });
            if (parts.Length == 2 && parts[1] == "fromurl" && method == "POST")
            {
                byte[] content = new WebClient().DownloadData((string)ReadJson(request)["url"]);
                return StoredFileJson(Add(new StoredFile { Content = content }));
            }

            StoredFile stored;
            if (!_files.TryGetValue(parts[1], out stored))
                return Status(response, 404, "no such file");
            switch (method + " " + string.Join("/", parts.Skip(2)))
            {
                case "GET ":
                    return Json(new JObject
                    {
                        ["fileId"] = parts[1], ["contentUri"] = BaseAddress + "content/" + parts[1], ["isComplete"] = stored.Content != null
                    });
                case "DELETE ":
                    _files.TryRemove(parts[1], out stored);
                    return Status(response, 204, "");
                case "POST copy":
                    return StoredFileJson(Add(new StoredFile { Content = stored.Content }));
                case "POST chunks":
                    var multipart = new StreamContent(request.InputStream);
                    multipart.Headers.ContentType = MediaTypeHeaderValue.Parse(request.ContentType);
                    foreach (HttpContent chunk in multipart.ReadAsMultipartAsync().Result.Contents)
                        Store(stored, int.Parse(chunk.Headers.ContentDisposition.Name.Trim('"')), chunk.ReadAsByteArrayAsync().Result);
                    return Text("");
                case "POST complete":
                    return Complete(stored, (JArray)ReadJson(request)["chunks"], response);
            }
            if (parts.Length == 4 && parts[2] == "chunks" && method == "PUT")
            {
                var body = new MemoryStream();
                request.InputStream.CopyTo(body);
                Store(stored, int.Parse(parts[3]), body.ToArray());
                return Text("");
            }
            return Status(response, 404, "no such resource");
        }

        private void Store(StoredFile file, int index, byte[] data)
        {
            if (index == _loseChunkIndex && Interlocked.Decrement(ref _loseChunkTimes) >= 0)
                return; // lost on the way
            file.Chunks[index] = data;
        }

        private static byte[] Complete(StoredFile file, JArray chunks, HttpListenerResponse response)
        {
            var missing = chunks.Where(chunk =>
            {
                byte[] data;
                return !file.Chunks.TryGetValue((int)chunk["index"], out data) || data.Length != (int)chunk["sizeInBytes"];
            }).ToList();
            if (missing.Any())
            {
                response.StatusCode = 409;
                return Json(new JObject { ["missingChunks"] = new JArray(missing) });
            }
            file.Content = chunks.OrderBy(chunk => (int)chunk["index"]).SelectMany(chunk => file.Chunks[(int)chunk["index"]]).ToArray();
            return Text("{}");
        }

        private string Add(StoredFile file)
        {
            string id = Guid.NewGuid().ToString("N");
            _files[id] = file;
            return id;
        }

        private byte[] StoredFileJson(string id)
        {
            return Json(new JObject { ["fileId"] = id, ["fileUri"] = BaseAddress + "content/" + id });
        }

        private static JObject ReadJson(HttpListenerRequest request)
        {
            using (var reader = new StreamReader(request.InputStream))
                return JObject.Parse(reader.ReadToEnd());
        }

        private static byte[] Json(JObject body) => Text(body.ToString());

        private static byte[] Status(HttpListenerResponse response, int status, string message)
        {
            response.StatusCode = status;
            return Text(message);
        }
    }
}
