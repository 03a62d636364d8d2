/*
 * Status author; conversion copies Name, ScreenName and ProfileImageUrlHttps into the message's
 * username, handle and avatar.
 */
namespace MessageGrabber
{
    public class User
    {
        public string IdStr { get; set; }

        public string Name { get; set; }

        public string ProfileImageUrlHttps { get; set; }

        public string ScreenName { get; set; }

        public string Description { get; set; }

        public string Url { get; set; }

        public bool Verified { get; set; }
    }
}
