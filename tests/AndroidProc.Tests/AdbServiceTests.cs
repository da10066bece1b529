using System;
using System.IO;
using System.Net.Sockets;
using System.Threading.Tasks;
using AndroidDevice;
using Xunit;

namespace AndroidProc.Tests
{
	[Collection("adb")]
	public class AdbServiceTests
	{
		/// <summary>
		/// Each test gets its own instance, and so its own device folder holding sdcard/data.bin.
		/// </summary>
		private readonly string m_folder = AdbCollection.NewDeviceFolder();

		/// <summary>
		/// Only a path: the folder does not exist until a test creates it.
		/// </summary>
		private readonly string m_local = Path.Combine(Path.GetTempPath(), "pulled-" + Path.GetRandomFileName());

		/// <summary>
		/// The AdbService is given a DeviceBaseInfo with only its serial set, so these tests do not
		/// depend on DeviceManager.
		/// </summary>
		private static AdbService Service(string serial)
		{
			DeviceBaseInfo device = new DeviceBaseInfo();
			device.Serial = serial;
			return new AdbService(device);
		}

		[Fact]
		public void DownloadCopiesTheFileAndNamesWhatIsMissing()
		{
			using (StandInDevice device = new StandInDevice(m_folder))
			{
				AdbService service = Service(device.Serial);
				string local = Path.Combine(m_local, "data.bin");
				Directory.CreateDirectory(m_local);

				Assert.Equal(AdbSdkError.ERROR_STATUS_SUCCESS, service.AdbDownloadFileFromDevice("/sdcard/data.bin", local));
				Assert.Equal(File.ReadAllBytes(Path.Combine(m_folder, "sdcard", "data.bin")), File.ReadAllBytes(local));
				Assert.Equal(AdbSdkError.ERROR_FILE_NONEXIST, service.AdbDownloadFileFromDevice("/sdcard/none.bin", Path.Combine(m_local, "none.bin")));
				Assert.Equal(AdbSdkError.ERROR_DEVICE_NOT_EXIST, Service("127.0.0.1:1").AdbDownloadFileFromDevice("/sdcard/data.bin", local));
			}
		}

		[Fact]
		public void DownloadExCreatesTheMissingFolderWhereThePlainDownloadCannot()
		{
			using (StandInDevice device = new StandInDevice(m_folder))
			{
				AdbService service = Service(device.Serial);
				string local = Path.Combine(m_local, "sub", "data.bin");

				// m_local/sub is never created here, so the plain download is expected to give
				// ERROR_PATH_NOT_EXIST while the Ex download succeeds.
				Assert.Equal(AdbSdkError.ERROR_PATH_NOT_EXIST, service.AdbDownloadFileFromDevice("/sdcard/data.bin", local));
				Assert.Equal(AdbSdkError.ERROR_STATUS_SUCCESS, service.AdbDownloadFileFromDeviceEx("/sdcard/data.bin", local));
				Assert.True(File.Exists(local));
			}
		}

		[Fact]
		public async Task CommandStopKillsTheRunningCommandAndFailsLaterOnes()
		{
			using (StandInDevice device = new StandInDevice(m_folder))
			{
				AdbService service = Service(device.Serial);
				Task<AdbSdkError> waiting = Task.Run(() => service.AdbLaunch("wait-for-disconnect", null, 0, 0u, 0u));
				await Task.Delay(500);
				Assert.False(waiting.IsCompleted);

				service.AdbCommandStop();
				Assert.Equal(AdbSdkError.ERROR_STATUS_FAILURE, await waiting.WaitAsync(TimeSpan.FromSeconds(5)));
				// After AdbCommandStop, later commands are expected to fail as well and to write
				// no file.
				Assert.Equal(AdbSdkError.ERROR_STATUS_FAILURE, service.AdbDownloadFileFromDeviceEx("/sdcard/data.bin", Path.Combine(m_local, "data.bin")));
				Assert.False(File.Exists(Path.Combine(m_local, "data.bin")));
			}
		}

		[Fact]
		public void LaunchRunsTheCommandForTheDevice()
		{
			using (StandInDevice device = new StandInDevice(m_folder))
			{
				AdbService service = Service(device.Serial);

				Assert.Equal(AdbSdkError.ERROR_STATUS_SUCCESS, service.AdbLaunch("shell getprop ro.product.model", null, 0, 10000u, 0u));
				Assert.Equal(AdbSdkError.ERROR_UNKNOW_COMMAND, service.AdbLaunch("frobnicate", null, 0, 10000u, 0u));
				// The same wait with a 500 ms limit is expected to return ERROR_STATUS_TIMEOUT.
				Assert.Equal(AdbSdkError.ERROR_STATUS_TIMEOUT, service.AdbLaunch("wait-for-disconnect", null, 0, 500u, 0u));
			}
		}

		[Fact]
		public void KillServiceStopsTheAdbServer()
		{
			using (StandInDevice device = new StandInDevice(m_folder))
			{
				Service(device.Serial).AdbKillService();

				// 5037 is the adb server's default port. The test passes once a connection there
				// is refused within 3 seconds.
				Assert.True(AdbCollection.WaitFor(() =>
				{
					try
					{
						new TcpClient("127.0.0.1", 5037).Dispose();
						return false;
					}
					catch (SocketException)
					{
						return true;
					}
				}, 3000));
			}
		}
	}
}
