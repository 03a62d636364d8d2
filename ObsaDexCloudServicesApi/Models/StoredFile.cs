namespace ObsaDex.CloudServices.Api.Models
{
    /// <summary>
    /// The service's answer to a file created from a URL or copied: its id and where its content is.
    /// </summary>
    public class StoredFile
    {
        public string FileId { get; set; }
        public string FileUri { get; set; }
    }
}
