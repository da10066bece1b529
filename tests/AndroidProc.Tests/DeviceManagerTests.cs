/*
 * Drives DeviceManager directly through AddDevice and DeleteDevice, with no adb. Every event is
 * recorded in order as "Event serial", so the tests compare exact sequences. They cover the first
 * device becoming current, updates raising status changes, auto-switching from an MTP device to an
 * authorised one, and the choice of the next current device on removal.
 */
using System.Collections.Generic;
using AndroidProc;
using Xunit;

namespace AndroidProc.Tests
{
	public class DeviceManagerTests
	{
		private readonly DeviceManager m_manager = new DeviceManager();

		private readonly List<string> m_events = new List<string>();

		public DeviceManagerTests()
		{
			// xUnit creates a new instance for each test, so each test starts with an empty event
			// list and a new manager.
			m_manager.DeviceConnectedEvent += (sender, args) => m_events.Add("Connected " + args.SerialKey);
			m_manager.DeviceStatusChangedEvent += (sender, args) => m_events.Add("StatusChanged " + args.SerialKey);
			m_manager.DeviceDisconnectedEvent += (sender, args) => m_events.Add("Disconnected " + args.SerialKey);
			m_manager.ActiveDeviceChangedEvent += (sender, args) => m_events.Add("Active " + args.SerialKey);
		}

		/// <summary>
		/// Reports a device as the listener does.
		/// </summary>
		private void Add(string serial, DeviceStatus status)
		{
			// The same serial is used as both the actual and the key serial.
			DeviceListenerMessage msg = new DeviceListenerMessage();
			msg.ActualSerial = serial;
			msg.KeySerial = serial;
			msg.NewStatus = status.ToString();
			msg.Model = "model of " + serial;
			m_manager.AddDevice(serial, msg, status);
		}

		[Fact]
		public void FirstDeviceBecomesCurrentAndItsUpdatesRaiseStatusChanged()
		{
			Add("A", DeviceStatus.AdbConnect);
			Add("B", DeviceStatus.AuthoredConnect);
			Add("A", DeviceStatus.AuthoredConnect);
			Add("B", DeviceStatus.OfflineConnect);

			// Only A, the current device, is expected to raise StatusChanged. B's change to
			// OfflineConnect raises no event, though its Status is still updated.
			Assert.Equal(new[] { "Active A", "Connected A", "Connected B", "StatusChanged A" }, m_events);
			Assert.Same(m_manager.Devices["A"], m_manager.CurrentDevice);
			Assert.Equal(DeviceStatus.AuthoredConnect, m_manager.CurrentDevice.Status);
			Assert.Equal("model of A", m_manager.CurrentDevice.Model);
			Assert.Equal(DeviceStatus.OfflineConnect, m_manager.Devices["B"].Status);
		}

		[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public void AuthorisedDeviceReplacesMtpDeviceOnlyWhenAutoSwitchIsOn(bool autoSwitch)
		{
			m_manager.IsAutoSwitchAuthDevice = autoSwitch;
			Add("mtp", DeviceStatus.MtpConnect);
			Add("adb", DeviceStatus.UnauthoredConnect);
			Add("adb", DeviceStatus.AuthoredConnect);

			Assert.Equal(autoSwitch ? "adb" : "mtp", m_manager.CurrentDevice.Serial);
			// With auto-switch on, Active is raised twice: once for mtp and once when adb is
			// authorised.
			Assert.Equal(autoSwitch ? 2 : 1, m_events.FindAll(e => e.StartsWith("Active")).Count);
		}

		[Fact]
		public void RemovingDevicesRaisesDisconnectedAndMakesTheNextCurrentAndTheLastLeavesNone()
		{
			Add("A", DeviceStatus.AuthoredConnect);
			Add("B", DeviceStatus.AuthoredConnect);
			Add("C", DeviceStatus.AuthoredConnect);
			// A was added first, so it is current here.
			DeviceBaseInfo removed = m_manager.CurrentDevice;
			// The events from adding are cleared, so only the events from removal are compared.
			m_events.Clear();

			m_manager.DeleteDevice("C");
			m_manager.DeleteDevice("A");
			// Removing C, which is not current, only raises Disconnected. Removing the current A
			// raises Active for B before Disconnected A.
			Assert.Equal(new[] { "Disconnected C", "Active B", "Disconnected A" }, m_events);
			Assert.Equal(DeviceStatus.NotConnect, removed.Status);
			Assert.Equal("B", m_manager.CurrentDevice.Serial);

			m_manager.DeleteDevice("B");
			Assert.Null(m_manager.CurrentDevice);
			Assert.Empty(m_manager.Devices);
		}
	}
}
