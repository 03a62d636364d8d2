using System.Collections.Generic;
using System.Threading.Tasks;
using ObsaDex.CloudServices.Api.Models;
using SystemWrapper.IO;

namespace ObsaDex.CloudServices.Api.Apis.Upload
{
    /// <summary>
    /// The storage service's resources. Every failure is a StorageApiException, except Complete's report of
    /// missing chunks, which is a MissingChunksException.
    /// </summary>
    public interface IObsaDexStorageApi
    {
        NewUpload NewUpload(string fileName);
        void UploadFileChunk(string fileId, int index, IStreamWrap data, int size);
        void UploadFileChunkMultiple(string fileId, IDictionary<ChunkMetadata, IStreamWrap> chunks);
        void Complete(string fileId, List<ChunkMetadata> chunks);
        FileMetadata GetFileMetadata(string fileId);
        Task<FileMetadata> GetFileMetadataAsync(string fileId);
        StoredFile NewUploadFromUrl(string fileUrl);
        StoredFile CopyFile(string fileId);
        Task<StoredFile> CopyFileAsync(string fileId);
        void DeleteFile(string fileId);
    }
}
