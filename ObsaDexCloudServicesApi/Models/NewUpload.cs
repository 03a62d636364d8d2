namespace ObsaDex.CloudServices.Api.Models
{
    /// <summary>
    /// The service's answer to a new upload: the id the chunks are sent to.
    /// </summary>
    public class NewUpload
    {
        public string FileId { get; set; }
    }
}
