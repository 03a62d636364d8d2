/*
 * Media entity attached to a status; building links reads only DisplayUrl, Url and Indices, taken
 * as start, then stop.
 */
using System.Collections.Generic;

namespace MessageGrabber
{
    public class Media
    {
        public string DisplayUrl { get; set; }
        public string ExpandedUrl { get; set; }
        public string MediaUrl { get; set; }
        public string MediaUrlHttps { get; set; }
        public string Url { get; set; }
        public List<int> Indices { get; set; }
    }
}
