/*
 * Carries the chunks that a storage step reported as not received, alongside the usual message and
 * inner exception. Through runtime serialization the list travels under the key missingChunks,
 * both when written and when read back.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using ObsaDex.CloudServices.Api.Models;

namespace ObsaDex.CloudServices.Api.Apis.Upload
{
    [Serializable]
    public class MissingChunksException : Exception
    {
        /// <summary>
        /// Null when the exception is built through a constructor that takes no chunk list.
        /// </summary>
        public List<ChunkMetadata> MissingChunks { get; private set; }
        public MissingChunksException() {}

        public MissingChunksException(string message) : base(message) {}

        public MissingChunksException(string message, Exception exception) : base(message, exception) {}

        public MissingChunksException(List<ChunkMetadata> missingChunks)
        {
            MissingChunks = missingChunks;
        }

        public MissingChunksException(string message, List<ChunkMetadata> missingChunks) : base(message)
        {
            MissingChunks = missingChunks;
        }

        public MissingChunksException(string message, List<ChunkMetadata> missingChunks, Exception inner) : base(
            message, inner)
        {
            MissingChunks = missingChunks;
        }

        protected MissingChunksException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            // The key must match the one written in GetObjectData, or the list comes back null
            // after deserialization.
            if (info != null) MissingChunks = (List<ChunkMetadata>)info.GetValue("missingChunks", typeof(List<ChunkMetadata>));
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            // Written after the base fields, so a deserialized copy keeps the chunk list as well
            // as the message.
            info.AddValue("missingChunks", MissingChunks);
        }
    }
}
