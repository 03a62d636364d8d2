namespace ObsaDex.CloudServices.Api
{
    public static class ApiUrls
    {
        /// <summary>
        /// The storage service's root, used when a StorageClient is given no base URL.
        /// </summary>
        public static readonly string StorageBaseUrl = "https://storage.obsadex.com/";
    }
}
