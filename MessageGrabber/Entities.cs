/*
 * Holds a status's entity lists, each turned into Link spans by ConvertToGenericMessage.
 */
using System.Collections.Generic;

namespace MessageGrabber
{
    public class Entities
    {
        public List<Hashtag> Hashtags { get; set; }
        public List<Media> Media { get; set; }
        public List<UrlData> Urls { get; set; }
        public List<UserMention> UserMentions { get; set; }
    }
}
