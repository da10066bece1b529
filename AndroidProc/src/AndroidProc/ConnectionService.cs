/*
 * Bridges Module1's adb device listener to an IDeviceManager. Start registers the static
 * DeviceCallbackChanged, which turns each JSON report into a DeviceListenerMessage and puts it on
 * a static queue. A long-running task runs InstallDevices, which takes messages off that queue and
 * deletes or adds devices in the manager. The install and restart flags are static because the
 * callback is, so every instance shares them. Stop ends the listener before the loop.
 */
using System;
using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace AndroidProc
{
	public partial class ConnectionService : IDisposable
	{
		public static DeviceCallbackChangedEventHandler DeviceCallbackChangedEvent;

		private Task m_serviceThread;

		private bool m_bStop;

		private IDeviceManager m_deviceManager;

		public static ConcurrentQueue<DeviceListenerMessage> DeviceMsgQueue = null;

		private bool m_bInit;

		private bool m_bIsListenning;

		private static bool m_bInstallDevice;

		private static bool m_bRestart;

		public ConnectionService(IDeviceManager deviceManager)
		{
			m_deviceManager = deviceManager;
		}

		private void ReleaseDeviceManager()
		{
			m_deviceManager.ClearData();
			m_deviceManager = null;
		}

		public int Start()
		{
			return Start(true);
		}

		/// <summary>
		/// Starts listening for devices unless it already listens. With bInstallDevice false the
		/// reports are not put into the device manager. A listener failure throws ListenException
		/// with the AdbSdkError as its code.
		/// </summary>
		public int Start([MarshalAs(UnmanagedType.U1)] bool bInstallDevice)
		{
			if (m_bIsListenning)
			{
				return 0;
			}
			m_bInstallDevice = bInstallDevice;
			// The queue must exist before StartListenAndroidDevice, because its first look reports
			// on this thread.
			if (DeviceMsgQueue == null)
			{
				DeviceMsgQueue = new ConcurrentQueue<DeviceListenerMessage>();
			}
			DeviceCallbackChangedEvent = DeviceCallbackChanged;
			AdbSdkError error = Module1.StartListenAndroidDevice(DeviceCallbackChangedEvent);
			if (error != AdbSdkError.ERROR_STATUS_SUCCESS)
			{
				// m_bIsListenning stays false here, so Start can be tried again.
				throw new ListenException((int)error, "listen android device failed: " + error);
			}
			m_bStop = false;
			m_bIsListenning = true;
			// m_serviceThread holds the continuation, not the loop task; it faults when the loop
			// faults.
			m_serviceThread = Task.Factory.StartNew(InstallDevices, TaskCreationOptions.LongRunning).ContinueWith(TaskContinueFunc);
			return 0;
		}

		/// <summary>
		/// Queues the listener's report, except while devices are not installed, and except a
		/// NotConnect report while a device restarts.
		/// </summary>
		private static void DeviceCallbackChanged(string args)
		{
			if (!m_bInstallDevice)
			{
				return;
			}
			DeviceListenerMessage msg = JsonSerializer.Deserialize<DeviceListenerMessage>(args);
			// The listener has already forgotten the serial, so when the device comes back it
			// arrives as an update of the entry the manager kept.
			if (m_bRestart && msg.NewStatus == nameof(DeviceStatus.NotConnect))
			{
				return;
			}
			DeviceMsgQueue.Enqueue(msg);
		}

		private void InstallDevices()
		{
			while (!m_bStop)
			{
				DeviceListenerMessage msg;
				if (!DeviceMsgQueue.TryDequeue(out msg))
				{
					// An empty queue is checked again every 50 ms until m_bStop is set.
					Thread.Sleep(50);
					continue;
				}
				// The listener sends only DeviceStatus names, so this parse succeeds for its
				// reports; an unknown name would throw and end the loop.
				DeviceStatus status = Enum.Parse<DeviceStatus>(msg.NewStatus);
				if (status == DeviceStatus.NotConnect)
				{
					m_deviceManager.DeleteDevice(msg.KeySerial);
				}
				else
				{
					m_deviceManager.AddDevice(msg.KeySerial, msg, status);
				}
			}
		}

		public void Stop()
		{
			// StopListenAndroidDevice joins the listener thread, so no report comes after it;
			// messages still queued stay in the static queue.
			Module1.StopListenAndroidDevice();
			m_bStop = true;
			m_bIsListenning = false;
		}

		public void IsDeviceRestart([MarshalAs(UnmanagedType.U1)] bool isRestart)
		{
			m_bRestart = isRestart;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		protected bool TaskContinueFunc(Task t)
		{
			if (t.Status == TaskStatus.Faulted)
			{
				throw t.Exception;
			}
			return false;
		}

		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				ReleaseDeviceManager();
			}
		}

		public void Dispose()
		{
			Dispose(disposing: true);
			GC.SuppressFinalize(this);
		}
	}
}
