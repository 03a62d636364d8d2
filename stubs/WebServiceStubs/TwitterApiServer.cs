// Stand-in for the public timeline web API that part 003 (MessageGrabberTwitter) reads: it cannot be
// had here. It issues application-only bearer tokens for the key and secret it was started with and
// serves the statuses of a JSON data file (the API's own snake_case shape).
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using Newtonsoft.Json.Linq;

namespace WebServiceStubs
{
    public class TwitterApiServer : LoopbackServer
    {
        private readonly string _apiKey;
        private readonly string _apiSecret;
        private readonly JArray _statuses;
        private readonly string _accessToken = Guid.NewGuid().ToString("N");

        public TwitterApiServer(int port, string apiKey, string apiSecret, string dataFile) : base(port)
        {
            _apiKey = apiKey;
            _apiSecret = apiSecret;
            _statuses = JArray.Parse(File.ReadAllText(dataFile));
        }

        protected override byte[] Handle(HttpListenerRequest request, HttpListenerResponse response, string path)
        {
            if (request.HttpMethod == "POST" && path == "oauth2/token")
                return Text(IssueToken(request, response));
            if (request.HttpMethod == "GET" && path == "1.1/statuses/user_timeline.json")
                return Text(UserTimeline(request, response));
            response.StatusCode = 404;
            return Text("");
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

            // Replies and retweets are dropped before count is applied, and count has no cap; the
            // Twitter API takes count statuses first (at most 200) and filters them afterwards, so
            // it can return fewer.
            var statuses = _statuses.Children<JObject>()
                .Where(s => string.Equals((string)s["user"]?["screen_name"], query["screen_name"], StringComparison.OrdinalIgnoreCase))
                .Where(s => !excludeReplies || s["in_reply_to_status_id_str"] == null || s["in_reply_to_status_id_str"].Type == JTokenType.Null)
                .Where(s => includeRetweets || s["retweeted_status"] == null)
                .Take(count);
            return new JArray(statuses).ToString();
        }
    }
}
