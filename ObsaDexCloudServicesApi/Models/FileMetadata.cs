using System;

namespace ObsaDex.CloudServices.Api.Models
{
    /// <summary>
    /// What the service knows of a file: where its content is served and whether its upload is complete.
    /// </summary>
    public class FileMetadata
    {
        public string FileId { get; set; }
        public Uri ContentUri { get; set; }
        public bool IsComplete { get; set; }
    }
}
