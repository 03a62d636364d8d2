using System;
using System.Runtime.Serialization;

namespace ObsaDex.CloudServices.Api.Apis.Upload
{
    /// <summary>
    /// Any failure of a storage API call: the request did not complete, or the service answered with an
    /// error status.
    /// </summary>
    [Serializable]
    public class StorageApiException : Exception
    {
        public StorageApiException(string message) : base(message) {}

        public StorageApiException(string message, Exception inner) : base(message, inner) {}

        protected StorageApiException(SerializationInfo info, StreamingContext context) : base(info, context) {}
    }
}
