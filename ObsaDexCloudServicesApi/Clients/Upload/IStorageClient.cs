/*
 * Declares the upload client's surface: uploads from a file path, or from a stream with a file
 * name, each blocking or as a Task and optionally with a chunks-per-request count, plus content
 * URIs, import from a URL, completion checks, copies and deletion by file id.
 */
using System;
using System.IO;
using System.Threading.Tasks;

namespace ObsaDex.CloudServices.Api.Clients.Upload
{
    /// <summary>
    /// Uploads files to the storage service in chunks and manages stored files.
    /// </summary>
    public interface IStorageClient
    {
        /// <summary>
        /// Progress arguments carry the file name with total and sent byte counts; completion
        /// arguments carry the file name alone.
        /// </summary>
        event EventHandler<UploadProgressEventArgs> UploadProgressChanged;
        event EventHandler<UploadCompletedEventArgs> UploadCompleted;

        int ChunkSize { get; set; }
        int MaxQueuedChunks { get; set; }
        int NumUploadThreads { get; set; }
        int MaxUploadRetries { get; set; }

        ObsaDexFile Upload(string filePath);
        /// <summary>
        /// chunksPerRequest is a uint, so a negative count cannot be passed.
        /// </summary>
        ObsaDexFile Upload(string filePath, uint chunksPerRequest);
        ObsaDexFile Upload(Stream stream, string fileName);
        ObsaDexFile Upload(Stream stream, string fileName, uint chunksPerRequest);
        Task<ObsaDexFile> UploadAsync(string filePath);
        Task<ObsaDexFile> UploadAsync(string filePath, uint chunksPerRequest);
        Task<ObsaDexFile> UploadAsync(Stream stream, string fileName);
        Task<ObsaDexFile> UploadAsync(Stream stream, string fileName, uint chunksPerRequest);
        Uri GetContentUri(string fileId);
        ObsaDexFile CreateFileFromUrl(string fileUrl);
        bool IsFileComplete(string fileId);
        Task<bool> IsFileCompleteAsync(string fileId);
        ObsaDexFile CopyFile(string existingFileId);
        Task<ObsaDexFile> CopyFileAsync(string existingFileId);
        void DeleteFile(string fileId);
    }
}
