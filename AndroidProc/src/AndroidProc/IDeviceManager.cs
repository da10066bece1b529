/*
 * Declares a device-tracking contract: event delegates that carry DeviceBaseInfoEventArgs, enums
 * for connection state and encryption type, and an interface that holds a string-keyed device
 * dictionary and a current device, changed through AddDevice, DeleteDevice and ClearData.
 */
using System.Net.Sockets;
using System.Collections.Generic;

namespace AndroidProc
{
    /// <summary>
    /// Unlike the three delegates below, this one passes only a string and no sender.
    /// </summary>
    public delegate void DeviceCallbackChangedEventHandler(string args);

    public delegate void DeviceConnectedEventHandler(object sender, DeviceBaseInfoEventArgs args);
    public delegate void DeviceStatusChangedEventHandler(object sender, DeviceBaseInfoEventArgs args);
    public delegate void DeviceDisconnectedEventHandler(object sender, DeviceBaseInfoEventArgs args);


    public enum DeviceStatus
    {
        NotConnect,
        MtpConnect,
        AdbConnect,
        UnauthoredConnect,
        AuthoredConnect,
        OfflineConnect,
    }


    public interface IDeviceManager
    {
        event DeviceConnectedEventHandler DeviceConnectedEvent;
        event DeviceStatusChangedEventHandler DeviceStatusChangedEvent;
        event DeviceDisconnectedEventHandler DeviceDisconnectedEvent;
        event ActiveDeviceChangedEventHandler ActiveDeviceChangedEvent;

        Dictionary<string, DeviceBaseInfo> Devices { get; }
        DeviceBaseInfo CurrentDevice { get; }

        /// <summary>
        /// Write-only, so callers can set this flag but cannot read it back through the interface.
        /// </summary>
        bool IsAutoSwitchAuthDevice { set; }

        void AddDevice(string key, DeviceListenerMessage msg, DeviceStatus status);
        void DeleteDevice(string key);
        void ClearData();
    }

    public enum EncryptType
    {
        /// <summary>
        /// The explicit -1 leaves the two known kinds numbered 0 and 1 by implicit numbering.
        /// </summary>
        EncryptUnknown = -1,
        EncryptFbe,
        EncryptFde
    }
}
