using System;
using AndroidDevice;
using Xunit;

namespace AndroidProc.Tests
{
	[Collection("adb")]
	public class ConnectionServiceTests
	{
		private readonly string m_folder = AdbCollection.NewDeviceFolder();

		private readonly DeviceManager m_manager = new DeviceManager();

		[Fact]
		public void PluggedDeviceIsConnectedAndUnpluggingRemovesIt()
		{
			DeviceBaseInfo connected = null;
			DeviceBaseInfo disconnected = null;
			m_manager.DeviceConnectedEvent += (sender, args) => connected = args.Info;
			m_manager.DeviceDisconnectedEvent += (sender, args) => disconnected = args.Info;
			ConnectionService service = new ConnectionService(m_manager);
			StandInDevice device = new StandInDevice(m_folder);
			try
			{
				Assert.Equal(0, service.Start());
				Assert.True(AdbCollection.WaitFor(() => connected != null, 10000));
				Assert.Equal(device.Serial, connected.Serial);
				// These values come from the build.prop that NewDeviceFolder writes.
				Assert.Equal("Acme", connected.Manufacture);
				Assert.Equal("Stand In", connected.Model);
				Assert.Equal("13", connected.OSVersion);
				Assert.Equal(DeviceStatus.AuthoredConnect, connected.Status);
			}
			finally
			{
				device.Dispose();
			}
			Assert.True(AdbCollection.WaitFor(() => disconnected != null, 10000));
			Assert.False(m_manager.Devices.ContainsKey(device.Serial));
			service.Stop();
		}

		[Fact]
		public void RestartingDeviceKeepsItsEntry()
		{
			ConnectionService service = new ConnectionService(m_manager);
			StandInDevice device = new StandInDevice(m_folder);
			service.Start();
			Assert.True(AdbCollection.WaitFor(() => m_manager.Devices.ContainsKey(device.Serial), 10000));
			service.IsDeviceRestart(true);
			try
			{
				device.Dispose();
				// WaitFor returning false means the entry was still present after 2.5 seconds of
				// the device being unplugged.
				Assert.False(AdbCollection.WaitFor(() => !m_manager.Devices.ContainsKey(device.Serial), 2500));
			}
			finally
			{
				service.IsDeviceRestart(false);
				service.Stop();
			}
		}

		[Fact]
		public void ListeningWithoutInstallingAddsNoDevice()
		{
			ConnectionService service = new ConnectionService(m_manager);
			using (StandInDevice device = new StandInDevice(m_folder))
			{
				Assert.Equal(0, service.Start(false));
				Assert.False(AdbCollection.WaitFor(() => m_manager.Devices.Count > 0, 2500));
				service.Stop();
			}
		}

		[Fact]
		public void NoDeviceIsAddedAfterStop()
		{
			ConnectionService service = new ConnectionService(m_manager);
			service.Start();
			service.Stop();
			using (StandInDevice device = new StandInDevice(m_folder))
			{
				Assert.False(AdbCollection.WaitFor(() => m_manager.Devices.Count > 0, 2500));
			}
		}

		[Fact]
		public void StartWithoutAdbThrowsListenException()
		{
			string path = Environment.GetEnvironmentVariable("PATH");
			// An empty PATH keeps the adb executable from being found. PATH is process-wide and
			// later tests launch adb, so it is restored in finally.
			Environment.SetEnvironmentVariable("PATH", "");
			try
			{
				ListenException ex = Assert.Throws<ListenException>(() => new ConnectionService(m_manager).Start());
				Assert.Equal((int)AdbSdkError.ERROR_PROCESS_CREATE, ex.ListenErrorCode);
			}
			finally
			{
				Environment.SetEnvironmentVariable("PATH", path);
			}
		}
	}
}
