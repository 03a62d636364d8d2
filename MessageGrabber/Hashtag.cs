/*
 * Hashtag entity whose Text lacks the '#', which callers add back; Indices holds start, then stop.
 */
using System.Collections.Generic;

namespace MessageGrabber
{
    public class Hashtag
    {
        public string Text { get; set; }
        public List<int> Indices { get; set; }
    }
}
