using System.Runtime.Serialization;

namespace MessageGrabber
{
    /// <summary>
    /// One clickable span in a message; StartIndex and StopIndex are the API's entity indices,
    /// moved onto the message's decoded text.
    /// </summary>
    [DataContract]
    public class Link
    {
        /// <summary>
        /// Text associated with the link
        /// </summary>
        [DataMember(Name = "text")]
        public string Text { get; set; }

        /// <summary>
        /// URL associated with the link
        /// </summary>
        [DataMember(Name = "url")]
        public string Url { get; set; }

        /// <summary>
        /// Starting index of the link
        /// </summary>
        [DataMember(Name = "startIndex")]
        public int StartIndex { get; set; }

        /// <summary>
        /// Ending index of the link
        /// </summary>
        [DataMember(Name = "stopIndex")]
        public int StopIndex { get; set; }
    }
}
