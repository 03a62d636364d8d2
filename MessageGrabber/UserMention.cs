/*
 * Mentioned account; links use ScreenName for the '@' text and the profile URL, with Indices as
 * start, then stop.
 */
using System.Collections.Generic;

namespace MessageGrabber
{
    public class UserMention
    {
        public string ScreenName { get; set; }

        public string Name { get; set; }

        public string IdStr { get; set; }

        public List<int> Indices { get; set; }
    }
}
