/*
 * Checks that a DownloadNotEnoughSpaceException, once thrown and caught, has the fixed message
 * "Not enough space." and keeps the drive and the three sizes set in its initializer.
 */
using System.IO;
using Downloader.Business.Contract.Events;
using Xunit;

namespace AndroidProc.Tests
{
	public class DownloaderExceptionTests
	{
		[Fact]
		public void CallerCatchingNotEnoughSpaceGetsFixedMessageDriveAndSizes()
		{
			DriveInfo drive = new DriveInfo("/");
			try
			{
				throw new DownloadNotEnoughSpaceException { DownloadDrive = drive, TotalFileSpace = 300, DownloadedFileSize = 100, DirverFreeSpace = 50 };
			}
			catch (DownloadNotEnoughSpaceException ex)
			{
				Assert.Equal("Not enough space.", ex.Message);
				// Assert.Same checks that the exception keeps the same DriveInfo instance that was
				// given to it.
				Assert.Same(drive, ex.DownloadDrive);
				Assert.Equal(new long[] { 300, 100, 50 }, new[] { ex.TotalFileSpace, ex.DownloadedFileSize, ex.DirverFreeSpace });
			}
		}
	}
}
