/*
 * Exception for a stream read error, carrying a total size and an offset, both set after
 * construction.
 */
namespace Downloader.Business.Contract.Exceptions {
    using System;

    public class DownloadStreamReadErrorException : Exception {
        public long TotalSize { get; set; }
        public long Offset { get; set; }
        public DownloadStreamReadErrorException() {
        }
    }
}
