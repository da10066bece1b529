/*
 * Exception for a download whose drive lacks room, carrying the drive and size figures as settable
 * properties.
 */
namespace Downloader.Business.Contract.Events {
    using System;
    using System.IO;

    public class DownloadNotEnoughSpaceException:Exception {

        public DriveInfo DownloadDrive { get; set; }
        public long TotalFileSpace { get; set; }
        public long DownloadedFileSize { get; set; }
        public long DirverFreeSpace { get; set; }

        /// <summary>
        /// The text is fixed and never includes the size properties.
        /// </summary>
        public override string Message {
            get { return "Not enough space."; }
        }
    }
}
