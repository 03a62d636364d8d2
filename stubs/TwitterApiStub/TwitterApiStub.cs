// Stand-in for the public timeline web API that part 003 (MessageGrabberTwitter) reads: it cannot be
// had here. It issues application-only bearer tokens for the key and secret it was started with and
// serves the statuses of a JSON data file (the API's own snake_case shape) on 127.0.0.1.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;
using Newtonsoft.Json.Linq;

namespace TwitterApiStub
{
    public class TwitterApiServer : IDisposable
    {
        private readonly string _apiKey;
        private readonly string _apiSecret;
        private readonly JArray _statuses;
        private readonly string _accessToken = Guid.NewGuid().ToString("N");
        private readonly HttpListener _listener = new HttpListener();

        public string BaseAddress { get; }

        public TwitterApiServer(int port, string apiKey, string apiSecret, string dataFile)
        {
            _apiKey = apiKey;
            _apiSecret = apiSecret;
            _statuses = JArray.Parse(File.ReadAllText(dataFile));
            BaseAddress = string.Format("http://127.0.0.1:{0}/", port);
            _listener.Prefixes.Add(BaseAddress);
            _listener.Start();
            _listener.BeginGetContext(OnRequest, null);
        }

        private void OnRequest(IAsyncResult result)
        {
            HttpListenerContext context;
            try
            {
                context = _listener.EndGetContext(result);
                _listener.BeginGetContext(OnRequest, null);
            }
            catch (Exception) // listener stopped
            {
                return;
            }

            var response = context.Response;
            string body = "";
            try
            {
                string path = context.Request.Url.AbsolutePath.TrimStart('/');
                if (context.Request.HttpMethod == "POST" && path == "oauth2/token")
                    body = IssueToken(context.Request, response);
                else if (context.Request.HttpMethod == "GET" && path == "1.1/statuses/user_timeline.json")
                    body = UserTimeline(context.Request, response);
                else
                    response.StatusCode = 404;
            }
            catch (Exception e)
            {
                response.StatusCode = 500;
                body = e.Message;
            }
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            response.ContentType = "application/json; charset=utf-8";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }

        private string IssueToken(HttpListenerRequest request, HttpListenerResponse response)
        {
            string form;
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                form = reader.ReadToEnd();
            string expected = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(
                Uri.EscapeDataString(_apiKey) + ":" + Uri.EscapeDataString(_apiSecret)));
            if (request.Headers["Authorization"] != expected
                || HttpUtility.ParseQueryString(form)["grant_type"] != "client_credentials")
            {
                response.StatusCode = 403;
                return "{\"errors\":[{\"code\":99,\"message\":\"Unable to verify your credentials\"}]}";
            }
            return new JObject { ["token_type"] = "bearer", ["access_token"] = _accessToken }.ToString();
        }

        private string UserTimeline(HttpListenerRequest request, HttpListenerResponse response)
        {
            string authorization = request.Headers["Authorization"] ?? "";
            if (!authorization.Equals("bearer " + _accessToken, StringComparison.OrdinalIgnoreCase))
            {
                response.StatusCode = 401;
                return "{\"errors\":[{\"code\":89,\"message\":\"Invalid or expired token.\"}]}";
            }
            var query = request.QueryString;
            bool excludeReplies = string.Equals(query["exclude_replies"], "true", StringComparison.OrdinalIgnoreCase);
            bool includeRetweets = !string.Equals(query["include_rts"], "false", StringComparison.OrdinalIgnoreCase);
            int count = int.TryParse(query["count"], out int n) ? n : 20;

            var statuses = _statuses.Children<JObject>()
                .Where(s => string.Equals((string)s["user"]?["screen_name"], query["screen_name"], StringComparison.OrdinalIgnoreCase))
                .Where(s => !excludeReplies || s["in_reply_to_status_id_str"] == null || s["in_reply_to_status_id_str"].Type == JTokenType.Null)
                .Where(s => includeRetweets || s["retweeted_status"] == null)
                .Take(count);
            return new JArray(statuses).ToString();
        }

        public void Dispose()
        {
            _listener.Close();
        }

        public static void Main(string[] args)
        {
            if (args.Length != 4)
            {
                Console.Error.WriteLine("usage: TwitterApiStub.exe PORT API_KEY API_SECRET STATUSES.json");
                Environment.Exit(2);
            }
            using (var server = new TwitterApiServer(int.Parse(args[0]), args[1], args[2], args[3]))
            {
                Console.WriteLine("Timeline API stand-in listening on {0}; Ctrl+C stops it.", server.BaseAddress);
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
