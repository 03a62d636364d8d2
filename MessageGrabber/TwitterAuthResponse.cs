/*
 * Token returned by oauth2/token; both fields form the Authorization header used by GetMessages.
 */
namespace MessageGrabber
{
    public class TwitterAuthResponse
    {
        public string TokenType { get; set; }

        public string AccessToken { get; set; }
    }
}
