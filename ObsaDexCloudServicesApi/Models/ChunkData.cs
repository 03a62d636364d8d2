using System.IO;

namespace ObsaDex.CloudServices.Api.Models
{
    /// <summary>
    /// The bytes of one chunk read from the upload stream, waiting in the queue for a worker.
    /// </summary>
    public class ChunkData
    {
        private readonly byte[] _data;

        public ChunkData(string fileId, int index, byte[] data)
        {
            FileId = fileId;
            Index = index;
            _data = data;
        }

        public string FileId { get; private set; }
        public int Index { get; private set; }
        public int Size { get { return _data.Length; } }

        /// <summary>
        /// A fresh read-only stream over the chunk's bytes, at position 0.
        /// </summary>
        public MemoryStream GetChunkStream()
        {
            return new MemoryStream(_data, false);
        }
    }
}
