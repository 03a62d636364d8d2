using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace MessageGrabber
{
    /// <summary>
    /// Generic message produced from a post, serialized with camelCase names.
    /// </summary>
    [DataContract]
    public class Message
    {
        /// <summary>
        /// Unique id associated with the message
        /// </summary>
        [DataMember(Name = "uniqueId")]
        public string UniqueId { get; set; }

        /// <summary>
        /// Text of the message
        /// </summary>
        [DataMember(Name = "text")]
        public string Text { get; set; }

        /// <summary>
        /// Date and time the message was sent
        /// </summary>
        [DataMember(Name = "creationTime")]
        public DateTime CreationTime { get; set; }

        /// <summary>
        /// Username of the user who created the message
        /// </summary>
        [DataMember(Name = "username")]
        public string Username { get; set; }

        /// <summary>
        /// The identification users use for profiles
        /// </summary>
        [DataMember(Name = "handle")]
        public string Handle { get; set; }

        /// <summary>
        /// Avatar url for the identifying image of the user
        /// </summary>
        [DataMember(Name = "avatar")]
        public string Avatar { get; set; }

        /// <summary>
        /// Any links embedded in the message
        /// </summary>
        [DataMember(Name = "links")]
        public List<Link> Links { get; set; }
    }
}
