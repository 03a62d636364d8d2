/*
 * Event data for one progress report: a file name with total and sent byte counts, all set by the
 * constructor and read-only afterwards.
 */
using System;

namespace ObsaDex.CloudServices.Api.Clients.Upload
{
    public class UploadProgressEventArgs : EventArgs
    {
        public UploadProgressEventArgs(string fileName, long totalBytes, long bytesSent)
        {
            FileName = fileName;
            TotalBytes = totalBytes;
            BytesSent = bytesSent;
        }

        public string FileName { get; private set; }
        /// <summary>
        /// Byte counts are long, so sizes past int's limit of about 2 GB still fit.
        /// </summary>
        public long TotalBytes { get; private set; }
        public long BytesSent { get; private set; }
    }
}
