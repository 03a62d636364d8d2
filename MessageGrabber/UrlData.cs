/*
 * URL entity; links use the short Url and DisplayUrl, with Indices as start, then stop.
 */
using System.Collections.Generic;

namespace MessageGrabber
{
    public class UrlData
    {
        public string Url { get; set; }
        public string ExpandedUrl { get; set; }
        public string DisplayUrl { get; set; }
        public List<int> Indices { get; set; }
    }
}
