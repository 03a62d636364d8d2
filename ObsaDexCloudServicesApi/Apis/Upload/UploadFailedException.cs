using System;
using System.Runtime.Serialization;

namespace ObsaDex.CloudServices.Api.Apis.Upload
{
    /// <summary>
    /// Thrown when an upload cannot be finished: a chunk was refused, or chunks were still missing after
    /// every retry round.
    /// </summary>
    [Serializable]
    public class UploadFailedException : Exception
    {
        public UploadFailedException(string message) : base(message) {}

        public UploadFailedException(string message, Exception inner) : base(message, inner) {}

        protected UploadFailedException(SerializationInfo info, StreamingContext context) : base(info, context) {}
    }
}
