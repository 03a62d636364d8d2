/*
 * Fetches one user's timeline from the Twitter REST API and converts each status into a generic
 * Message. The constructor runs an app-only OAuth2 token exchange at once and keeps the token,
 * which every GetMessages call sends in its Authorization header, so an instance exists only after
 * that exchange succeeds. GetMessages requests the timeline, drops statuses that fail any filter,
 * and passes the rest to ConvertToGenericMessage. That method turns URLs, hashtags, media and
 * mentions into Link spans, and DecodedIndex moves their positions onto the HTML-decoded text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using RestSharp;

namespace MessageGrabber
{
    public class MessageGrabberTwitter : IMessageGrabber<TwitterGetMessagesSearchInfo>
    {
        /// <summary>
        /// Either the caller's client or a default one rooted at api.twitter.com; both the token
        /// request and the timeline requests go through it.
        /// </summary>
        private IRestClient _client;
        private readonly string _apiKey;
        private readonly string _apiSecret;

        /// <summary>
        /// Set once by Authenticate; every GetMessages call reads its token type and access token.
        /// </summary>
        private TwitterAuthResponse _twitterAuthResponse;

        /// <summary>
        /// A caller-supplied client replaces the default one; any exception from Authenticate
        /// propagates out of the constructor.
        /// </summary>
        public MessageGrabberTwitter(string apiKey, string apiSecret, IRestClient client = null)
        {
            _apiKey = apiKey;
            _apiSecret = apiSecret;

            _client = client;
            if (_client == null)
                _client = new RestClient("https://api.twitter.com/");

            Authenticate();
        }

        /// <summary>
        /// Authenticate into Twitter using supplied keys
        /// </summary>
        private void Authenticate()
        {
            // Key and secret are percent-escaped, joined with ':' and Base64-encoded to form the
            // HTTP Basic credential sent to oauth2/token.
            var encodedKey = string.Format("{0}:{1}",
                                           Uri.EscapeDataString(_apiKey),
                                           Uri.EscapeDataString(_apiSecret));
            var encodedCredentials = Convert.ToBase64String(Encoding.UTF8.GetBytes(encodedKey));
            var header = string.Format("Basic {0}", encodedCredentials);

            var request = new RestRequest
            {
                Resource = "oauth2/token",
                Method = Method.POST,
                RequestFormat = DataFormat.Json
            };
            request.AddHeader("Authorization", header);
            request.AddHeader("Content-Type", "application/x-www-form-urlencoded;charset=UTF-8");
            // The OAuth2 client_credentials grant yields an app-only token that is not tied to any
            // user.
            request.AddParameter("grant_type", "client_credentials");

            IRestResponse<TwitterAuthResponse> response = _client.Execute<TwitterAuthResponse>(request);
            // A null response becomes an HttpUnhandledException with no details.
            if (response == null)
                throw new HttpUnhandledException();

            // A 403 is reported as UnauthorizedAccessException. Any other non-200 status, or a
            // body that did not deserialize, becomes HttpUnhandledException; both carry the full
            // error string.
            if (response.StatusCode == HttpStatusCode.Forbidden)
                throw new UnauthorizedAccessException(response.ToErrorString());

            if (response.StatusCode != HttpStatusCode.OK || response.Data == null)
                throw new HttpUnhandledException(response.ToErrorString());

            _twitterAuthResponse = response.Data;
        }

        /// <summary>
        /// Gets all messages based off the search value defined
        /// </summary>
        /// <param name="searchInfo">Search info containing details on which messages to retrieve</param>
        public List<Message> GetMessages(TwitterGetMessagesSearchInfo searchInfo)
        {
            // Values are written into the query string as formatted. Bools render as True or
            // False, and exclude_replies is the negation of GetReplies, so GetReplies=false sends
            // exclude_replies=True.
            var request = new RestRequest
            {
                Resource = string.Format("1.1/statuses/user_timeline.json?screen_name={0}&exclude_replies={1}&include_rts={2}&count={3}", searchInfo.Handle, !searchInfo.GetReplies, searchInfo.GetRetweets, searchInfo.Count),
                Method = Method.GET,
                RequestFormat = DataFormat.Json
            };
            // The header value is the stored token type and access token joined by a space.
            request.AddHeader("Authorization", string.Format("{0} {1}", _twitterAuthResponse.TokenType, _twitterAuthResponse.AccessToken));

            IRestResponse<List<Status>> response = _client.Execute<List<Status>>(request);
            if (response == null)
                throw new HttpUnhandledException();

            // On this call, 401 rather than 403 maps to UnauthorizedAccessException.
            if (response.StatusCode == HttpStatusCode.Unauthorized)
                throw new UnauthorizedAccessException(response.ToErrorString());

            if (response.StatusCode != HttpStatusCode.OK || response.Data == null)
                throw new HttpUnhandledException(response.ToErrorString());

            // Loops over a copy so that removing items from response.Data inside the loop does not
            // break the enumeration.
            List<Status> allResults = response.Data.ToList();
            foreach (Status status in allResults)
            {
                // A status is kept only if it passes every filter. The first failing filter
                // removes it, and break stops further checks so it is never removed twice. With no
                // filters, every status is kept.
                foreach (string filter in searchInfo.Filters)
                {
                    if (filter.StartsWith("#"))
                    {
                        // A '#' filter matches hashtag entities case-insensitively after dropping
                        // the '#'. Filter "#Recording" keeps a status tagged "recording" but not
                        // one whose text has the word without the tag.
                        if (status.Entities.Hashtags.All(h => h.Text.ToLower() != filter.Substring(1).ToLower()))
                        {
                            response.Data.Remove(status);
                            break;
                        }
                    }
                    else
                    {
                        // Other filters are case-insensitive substring tests on the still-escaped
                        // status text, so a filter containing '&' is compared with text such as
                        // "&amp;".
                        if (!status.Text.ToLower().Contains(filter.ToLower()))
                        {
                            response.Data.Remove(status);
                            break;
                        }
                    }
                }
            }

            return ConvertToGenericMessage(response.Data);
        }

        /// <summary>
        /// Converts a list of statuses into a generic list of messages
        /// </summary>
        /// <param name="statuses">Statuses to convert into messages</param>
        private List<Message> ConvertToGenericMessage(IEnumerable<Status> statuses)
        {
            List<Message> convertedMessages = new List<Message>();
            foreach (Status status in statuses)
            {
                // Text is HTML-decoded because the API escapes characters such as "&amp;"; link
                // indices refer to the undecoded text, so each is moved onto the decoded one.
                Message convertedMessage = new Message
                {
                    UniqueId = status.IdStr,
                    Text = HttpUtility.HtmlDecode(status.Text),
                    CreationTime = status.CreatedDate,
                    Username = status.User.Name,
                    Handle = string.Format("@{0}", status.User.ScreenName),
                    Avatar = status.User.ProfileImageUrlHttps,
                    Links = new List<Link>()
                };

                // embedding urls
                foreach (UrlData u in status.Entities.Urls)
                {
                    // Entity Indices hold start then stop as offsets into the escaped text;
                    // DecodedIndex converts both. Links are added grouped by kind, not sorted by
                    // position.
                    convertedMessage.Links.Add(new Link
                    {
                        Text = u.DisplayUrl,
                        Url = u.Url,
                        StartIndex = DecodedIndex(status.Text, u.Indices[0]),
                        StopIndex = DecodedIndex(status.Text, u.Indices[1])
                    });
                }

                // embedding hashtags
                foreach (Hashtag h in status.Entities.Hashtags)
                {
                    // The link text gets its '#' back, and the URL is the hashtag search page
                    // built from the tag text.
                    convertedMessage.Links.Add(new Link
                    {
                        Text = string.Format("#{0}", h.Text),
                        Url = string.Format("https://twitter.com/hashtag/{0}?src=hash", h.Text),
                        StartIndex = DecodedIndex(status.Text, h.Indices[0]),
                        StopIndex = DecodedIndex(status.Text, h.Indices[1])
                    });
                }

                // embedding media (images)
                if (status.Entities.Media != null)
                {
                    // Only Media is null-checked; the other three lists are used as given.
                    foreach (Media m in status.Entities.Media)
                    {
                        convertedMessage.Links.Add(new Link
                        {
                            Text = m.DisplayUrl,
                            Url = m.Url,
                            StartIndex = DecodedIndex(status.Text, m.Indices[0]),
                            StopIndex = DecodedIndex(status.Text, m.Indices[1])
                        });
                    }
                }

                // embedding user mentions
                foreach (UserMention u in status.Entities.UserMentions)
                {
                    // A mention links to the mentioned account's profile page.
                    convertedMessage.Links.Add(new Link
                    {
                        Text = string.Format("@{0}", u.ScreenName),
                        Url = string.Format("https://twitter.com/{0}", u.ScreenName),
                        StartIndex = DecodedIndex(status.Text, u.Indices[0]),
                        StopIndex = DecodedIndex(status.Text, u.Indices[1])
                    });
                }

                convertedMessages.Add(convertedMessage);
            }
            return convertedMessages;
        }

        /// <summary>
        /// Moves an index into the API's HTML-escaped text onto the decoded text, e.g. 22 in
        /// "Tips &amp;amp; tricks for #Recording" becomes 18.
        /// </summary>
        private static int DecodedIndex(string text, int index)
        {
            // Decodes only the text before index and measures it, so each escape in that prefix
            // that shrinks on decoding moves the index left. In "a &lt; b", index 7 takes "a &lt;
            // ", which decodes to "a < ", giving 4. An index past the text length throws
            // ArgumentOutOfRangeException.
            return HttpUtility.HtmlDecode(text.Substring(0, index)).Length;
        }
    }
}
