/*
 * Plain holder pairing an uploaded file's id with its content URL.
 */
namespace ObsaDex.CloudServices.Api
{
    public class ObsaDexFile
    {
        public string Id { get; set; }
        public string ContentUrl { get; set; }
    }
}
