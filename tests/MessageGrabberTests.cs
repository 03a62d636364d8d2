/*
 * Runs MessageGrabberTwitter against a TwitterApiServer on a free loopback port; xUnit makes a new
 * instance per test, so each test gets a fresh server started by the constructor and disposed
 * afterwards, with statuses read from statuses.json. Tests cover authentication during
 * construction, the mapping of failures to UnauthorizedAccessException or HttpUnhandledException,
 * query options and text filters, token expiry by restarting the server, and the conversion of
 * statuses to messages with links.
 */
using System;
using System.Linq;
using System.Web;
using MessageGrabber;
using RestSharp;
using WebServiceStubs;
using Xunit;

namespace Tests
{
    public class MessageGrabberTests : IDisposable
    {
        /// <summary>
        /// The colon, slash and space make the Basic credential match only if the client
        /// percent-escapes key and secret before Base64 encoding, as the server does.
        /// </summary>
        private const string Key = "key:with/odd chars";
        private const string Secret = "s3cret";
        /// <summary>
        /// The port is fixed for the instance, so a restarted server comes back at the address an
        /// existing grabber already uses.
        /// </summary>
        private readonly int _port = PortFinder.FreePort();
        private TwitterApiServer _server;

        public MessageGrabberTests()
        {
            _server = StartServer();
        }

        private TwitterApiServer StartServer() => new TwitterApiServer(_port, Key, Secret, "statuses.json");

        /// <summary>
        /// The grabber authenticates as it is constructed, so a wrong secret throws from the
        /// constructor itself.
        /// </summary>
        private MessageGrabberTwitter Grabber(string secret = Secret) =>
            new MessageGrabberTwitter(Key, secret, new RestClient(_server.BaseAddress));

        public void Dispose() => _server.Dispose();

        [Fact]
        public void ConstructionAuthenticatesAndRejectedCredentialsAreUnauthorized()
        {
            Grabber();
            Assert.Throws<UnauthorizedAccessException>(() => Grabber("wrong"));
        }

        [Fact]
        public void OtherAuthenticationFailuresAreUnhandledHttpErrors()
        {
            // A base address under missing/ sends the token request to the server's 404 branch,
            // and a disposed server no longer answers; both are expected as HttpUnhandledException
            // rather than UnauthorizedAccessException.
            Assert.Throws<HttpUnhandledException>(() =>
                new MessageGrabberTwitter(Key, Secret, new RestClient(_server.BaseAddress + "missing/")));
            _server.Dispose();
            Assert.Throws<HttpUnhandledException>(() => Grabber());
        }

        [Fact]
        public void QueryCarriesHandleRepliesRetweetsAndCount()
        {
            var grabber = Grabber();
            // The server matches screen names case-insensitively, so ACME and acme select the same
            // user; both flags off gives 2 statuses, both on gives 4, only the second on gives 3,
            // and a count of 1 gives one.
            Assert.Equal(new[] { "1050118621198921728", "1050118621198921729" },
                grabber.GetMessages(new TwitterGetMessagesSearchInfo("acme", false, false)).Select(m => m.UniqueId));
            Assert.Equal(4, grabber.GetMessages(new TwitterGetMessagesSearchInfo("ACME", true, true)).Count);
            Assert.Equal(3, grabber.GetMessages(new TwitterGetMessagesSearchInfo("acme", false, true)).Count);
            Assert.Single(grabber.GetMessages(new TwitterGetMessagesSearchInfo("acme", true, true, 1)));
        }

        [Fact]
        public void EveryFilterMustMatch()
        {
            var grabber = Grabber();
            // Filters are expected to match case-insensitively: #NEWS finds the #news status and
            // RECORDING finds three, while both filters together give none because each must
            // match.
            var news = grabber.GetMessages(new TwitterGetMessagesSearchInfo("acme", true, true, 100, "#NEWS"));
            Assert.Equal("1050118621198921729", Assert.Single(news).UniqueId);
            var recording = grabber.GetMessages(new TwitterGetMessagesSearchInfo("acme", true, true, 100, "RECORDING"));
            Assert.Equal(3, recording.Count);
            Assert.Empty(grabber.GetMessages(new TwitterGetMessagesSearchInfo("acme", true, true, 100, "recording", "#news")));
        }

        [Fact]
        public void ExpiredTokenIsUnauthorized()
        {
            var grabber = Grabber();
            // The new server instance issues a different token, so the grabber's old one gets 401,
            // which must surface as UnauthorizedAccessException.
            _server.Dispose();
            _server = StartServer();
            Assert.Throws<UnauthorizedAccessException>(() =>
                grabber.GetMessages(new TwitterGetMessagesSearchInfo("acme", true, true)));
        }

        [Fact]
        public void StatusesBecomeMessagesWithLinks()
        {
            var messages = Grabber().GetMessages(new TwitterGetMessagesSearchInfo("acme", false, false));
            Message first = messages[0];
            Assert.Equal("Tips & tricks for #Recording with @helpdesk https://t.co/abc https://t.co/pic", first.Text);
            Assert.Equal(new DateTime(2018, 10, 10, 20, 19, 24, DateTimeKind.Utc), first.CreationTime);
            Assert.Equal(DateTimeKind.Utc, first.CreationTime.Kind);
            Assert.Equal("Acme Studio", first.Username);
            Assert.Equal("@acme", first.Handle);
            Assert.Equal("https://img.example/acme.png", first.Avatar);
            // Each link is Text|Url|StartIndex|StopIndex; the expected order is not by StartIndex
            // (44, 18, 61, 34), so the grabber's list order is checked as it is.
            Assert.Equal(new[]
            {
                "acme.example/tips|https://t.co/abc|44|60",
                "#Recording|https://twitter.com/hashtag/Recording?src=hash|18|28",
                "pic.example/1|https://t.co/pic|61|77",
                "@helpdesk|https://twitter.com/helpdesk|34|43"
            }, first.Links.Select(l => string.Join("|", l.Text, l.Url, l.StartIndex, l.StopIndex)));
            // This DateTime has Kind Unspecified; DateTime equality compares ticks only, so it
            // matches whatever Kind the message carries.
            Assert.Equal(new DateTime(2018, 10, 11, 13, 0, 0), messages[1].CreationTime);
            Assert.Equal("#news", Assert.Single(messages[1].Links).Text);
        }
    }
}
