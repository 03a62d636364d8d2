namespace MessageGrabber
{
    public class TwitterGetMessagesSearchInfo
    {
        /// <summary>
        /// User's Twitter handle who owns the account you want to retrieve posts for
        /// </summary>
        public string Handle { get; set; }

        /// <summary>
        /// An array of keywords or hashtags required within the post you want to extract
        /// </summary>
        public string[] Filters { get; set; }

        /// <summary>
        /// Whether or not to include retweets in the search
        /// </summary>
        public bool GetRetweets { get; set; }

        /// <summary>
        /// Whether or not to include replies in the search
        /// </summary>
        public bool GetReplies { get; set; }

        /// <summary>
        /// Max number of posts that you want to retrieve
        /// </summary>
        public int Count { get; set; }

        /// <summary>
        /// Count defaults to 100; filters are taken as trailing params, and with none given every
        /// fetched post is kept.
        /// </summary>
        public TwitterGetMessagesSearchInfo(string handle, bool getRetweets, bool getReplies, int count = 100, params string[] filters)
        {
            Handle = handle;
            Filters = filters;
            GetRetweets = getRetweets;
            GetReplies = getReplies;
            Count = count;
        }
    }
}
