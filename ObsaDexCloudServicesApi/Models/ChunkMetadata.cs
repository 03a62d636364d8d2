using System;
using System.Runtime.Serialization;

namespace ObsaDex.CloudServices.Api.Models
{
    /// <summary>
    /// Position and size of one chunk of an upload. Two chunks with the same index and size are equal.
    /// </summary>
    [Serializable]
    [DataContract]
    public class ChunkMetadata
    {
        [DataMember(Name = "index")]
        public int Index { get; set; }

        [DataMember(Name = "sizeInBytes")]
        public int SizeInBytes { get; set; }

        public override bool Equals(object obj)
        {
            var other = obj as ChunkMetadata;
            return other != null && other.Index == Index && other.SizeInBytes == SizeInBytes;
        }

        public override int GetHashCode()
        {
            return (Index * 397) ^ SizeInBytes;
        }
    }
}
