/*
 * Exception with no extra data, for a download file that is in use.
 */
namespace Downloader.Business.Contract.Exceptions {
    using System;
    public class DownloadFileInUsedException : Exception {
        public DownloadFileInUsedException() {
        }
    }
}
