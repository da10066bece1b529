/*
 * Keeps the known devices by key, along with one current device, and raises events as they change.
 * AddDevice is serialized by a static lock; it updates an existing entry in place or inserts a new
 * one, and the first device becomes current. DeleteDevice removes an entry and, when that entry
 * was current, moves the current device to another entry or to null. When IsAutoSwitchAuthDevice
 * is set, a device reaching AuthoredConnect takes over from a current device in MtpConnect.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace AndroidProc
{
	public delegate void ActiveDeviceChangedEventHandler(object sender, DeviceBaseInfoEventArgs args);

	public class DeviceManager : IDeviceManager
	{
		private DeviceConnectedEventHandler m_deviceConnectedEvent;

		private DeviceStatusChangedEventHandler m_deviceStatusChangedEvent;

		private DeviceDisconnectedEventHandler m_deviceDisconnectedEvent;

		private ActiveDeviceChangedEventHandler m_activeDeviceChangedEvent;

		private Dictionary<string, DeviceBaseInfo> m_devices;

		private DeviceBaseInfo m_currentDevice;

		private bool autoSwitchAuthDevice;

		/// <summary>
		/// Static, so AddDevice calls on any instance wait for each other; DeleteDevice does not
		/// take this lock.
		/// </summary>
		private static object g_addLock = new object();

		public virtual event DeviceConnectedEventHandler DeviceConnectedEvent
		{
			// Synchronized makes add and remove lock on this instance, so concurrent subscriptions
			// do not lose a handler.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				m_deviceConnectedEvent = (DeviceConnectedEventHandler)Delegate.Combine(m_deviceConnectedEvent, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				m_deviceConnectedEvent = (DeviceConnectedEventHandler)Delegate.Remove(m_deviceConnectedEvent, value);
			}
		}

		[SpecialName]
		protected virtual void raise_DeviceConnectedEvent(object sender, DeviceBaseInfoEventArgs args)
		{
			m_deviceConnectedEvent?.Invoke(sender, args);
		}

		public virtual event DeviceStatusChangedEventHandler DeviceStatusChangedEvent
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				m_deviceStatusChangedEvent = (DeviceStatusChangedEventHandler)Delegate.Combine(m_deviceStatusChangedEvent, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				m_deviceStatusChangedEvent = (DeviceStatusChangedEventHandler)Delegate.Remove(m_deviceStatusChangedEvent, value);
			}
		}

		[SpecialName]
		protected virtual void raise_DeviceStatusChangedEvent(object sender, DeviceBaseInfoEventArgs args)
		{
			m_deviceStatusChangedEvent?.Invoke(sender, args);
		}

		public virtual event DeviceDisconnectedEventHandler DeviceDisconnectedEvent
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				m_deviceDisconnectedEvent = (DeviceDisconnectedEventHandler)Delegate.Combine(m_deviceDisconnectedEvent, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				m_deviceDisconnectedEvent = (DeviceDisconnectedEventHandler)Delegate.Remove(m_deviceDisconnectedEvent, value);
			}
		}

		[SpecialName]
		protected virtual void raise_DeviceDisconnectedEvent(object sender, DeviceBaseInfoEventArgs args)
		{
			m_deviceDisconnectedEvent?.Invoke(sender, args);
		}

		public virtual event ActiveDeviceChangedEventHandler ActiveDeviceChangedEvent
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				m_activeDeviceChangedEvent = (ActiveDeviceChangedEventHandler)Delegate.Combine(m_activeDeviceChangedEvent, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				m_activeDeviceChangedEvent = (ActiveDeviceChangedEventHandler)Delegate.Remove(m_activeDeviceChangedEvent, value);
			}
		}

		[SpecialName]
		protected virtual void raise_ActiveDeviceChangedEvent(object sender, DeviceBaseInfoEventArgs args)
		{
			m_activeDeviceChangedEvent?.Invoke(sender, args);
		}

		public virtual Dictionary<string, DeviceBaseInfo> Devices => m_devices;

		public virtual DeviceBaseInfo CurrentDevice => m_currentDevice;

		public virtual bool IsAutoSwitchAuthDevice
		{
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				autoSwitchAuthDevice = value;
			}
		}

		public DeviceManager()
		{
			m_devices = new Dictionary<string, DeviceBaseInfo>();
			autoSwitchAuthDevice = false;
		}

		public virtual void AddDevice(string key, DeviceListenerMessage msg, DeviceStatus status)
		{
			System.Threading.Monitor.Enter(g_addLock);
			try
			{
				AndroidProcLog.Info("DM", "add device star,key:" + key);
				// A known key is updated in the same DeviceBaseInfo object, so holders of that
				// object see the new values.
				if (m_devices.ContainsKey(key))
				{
					DeviceBaseInfo deviceBaseInfo = m_devices[key];
					DeviceListenerMessage2DeviceBaseInfo(msg, status, ref deviceBaseInfo);
					// Reference comparison: only the current device raises
					// DeviceStatusChangedEvent, and another device may instead become current
					// through the auto switch.
					if (deviceBaseInfo == m_currentDevice)
					{
						raise_DeviceStatusChangedEvent(this, new DeviceBaseInfoEventArgs(key, m_devices[key]));
						AndroidProcLog.Info("DM", "Device Status Changed event");
					}
					else
					{
						AutoSwitchAuthDevice(key, deviceBaseInfo, status);
					}
				}
				else
				{
					DeviceBaseInfo info = new DeviceBaseInfo();
					DeviceListenerMessage2DeviceBaseInfo(msg, status, ref info);
					// The first device becomes current, and ActiveDeviceChangedEvent fires before
					// the device enters m_devices, so those handlers do not yet find its key in
					// Devices.
					if (m_devices.Count == 0)
					{
						m_currentDevice = info;
						raise_ActiveDeviceChangedEvent(this, new DeviceBaseInfoEventArgs(key, info));
						AndroidProcLog.Info("DM", "selected device:" + key);
					}
					m_devices.Add(key, info);
					raise_DeviceConnectedEvent(this, new DeviceBaseInfoEventArgs(key, info));
					// For the first device this never switches, because the current device is the
					// device itself, and its status cannot be both MtpConnect and AuthoredConnect.
					AutoSwitchAuthDevice(key, info, status);
					AndroidProcLog.Info("DM", "device Connected event");
				}
				AndroidProcLog.Info("DM", "add device end");
			}
			catch (System.Exception ex)
			{
				// A handler's exception lands here and is only logged; the steps after it are
				// skipped, so a DeviceConnectedEvent handler that throws also stops the auto
				// switch.
				AndroidProcLog.Error("DM", ex.Message);
			}
			finally
			{
				System.Threading.Monitor.Exit(g_addLock);
			}
		}

		public virtual void DeleteDevice(string key)
		{
			AndroidProcLog.Info("DM", "delete device start, key:" + key);
			// An unknown key does nothing and raises no event.
			if (m_devices.ContainsKey(key))
			{
				DeviceBaseInfo deviceBaseInfo = m_devices[key];
				// Status is set before removal so disconnect handlers see NotConnect.
				deviceBaseInfo.Status = DeviceStatus.NotConnect;
				m_devices.Remove(key);
				if (deviceBaseInfo == m_currentDevice)
				{
					if (m_devices.Count > 0)
					{
						// The new current device is whichever entry the dictionary enumerates
						// first; ActiveDeviceChangedEvent comes before DeviceDisconnectedEvent.
						KeyValuePair<string, DeviceBaseInfo> first = m_devices.FirstOrDefault();
						m_currentDevice = first.Value;
						raise_ActiveDeviceChangedEvent(this, new DeviceBaseInfoEventArgs(first.Key, first.Value));
						AndroidProcLog.Info("DM", "delete current device, acive deviceChanged");
					}
					else
					{
						m_currentDevice = null;
						AndroidProcLog.Info("DM", "clear current device");
					}
				}
				raise_DeviceDisconnectedEvent(this, new DeviceBaseInfoEventArgs(key, deviceBaseInfo));
				AndroidProcLog.Info("DM", "Disconnected device event");
				AndroidProcLog.Info("DM", "delete device ennd");
			}
		}

		public virtual void ClearData()
		{
		}

		protected void DeviceListenerMessage2DeviceBaseInfo(DeviceListenerMessage msg, DeviceStatus status, ref DeviceBaseInfo info)
		{
			// Through ref, a null info is replaced by a new object that the caller receives.
			if (info == null)
			{
				info = new DeviceBaseInfo();
			}
			// Example: Manufacturer empty and VidManufacturer "X" give "X" for both Manufacture
			// and VidManufacture; otherwise Manufacture takes Manufacturer.
			if (string.IsNullOrEmpty(msg.Manufacturer))
			{
				info.Manufacture = msg.VidManufacturer;
				info.VidManufacture = msg.VidManufacturer;
			}
			else
			{
				info.Manufacture = msg.Manufacturer;
				info.VidManufacture = msg.VidManufacturer;
			}
			info.Model = msg.Model;
			info.Name = "";
			info.OSVersion = msg.OSVersion;
			info.Serial = msg.ActualSerial;
			info.Status = status;
			info.Pid = msg.DevicePid;
			info.Vid = msg.DeviceVid;
			info.AdbErrorCode = msg.AdbErrorCode;
		}

		private void AutoSwitchAuthDevice(string key, DeviceBaseInfo info, DeviceStatus status)
		{
			// Example: with the flag set and current device A in MtpConnect, device B reported as
			// AuthoredConnect becomes current, and ActiveDeviceChangedEvent names B. Through
			// AddDevice and DeleteDevice, m_currentDevice is null only when m_devices is empty,
			// and this runs only with a non-empty dictionary.
			if (autoSwitchAuthDevice && m_currentDevice.Status == DeviceStatus.MtpConnect && status == DeviceStatus.AuthoredConnect)
			{
				m_currentDevice = info;
				raise_ActiveDeviceChangedEvent(this, new DeviceBaseInfoEventArgs(key, info));
				AndroidProcLog.Info("DM", "auto switch select,selected device:" + key);
			}
		}
	}
}
