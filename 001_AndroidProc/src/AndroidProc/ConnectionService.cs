using System;
using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace AndroidProc
{
	public partial class ConnectionService : IDisposable
	{
		public static DeviceCallbackChangedEventHandler DeviceCallbackChangedEvent;

		private Task m_serviceThread;

		private bool m_bStop;

		private IDeviceManager m_deviceManager;

		/// <summary>
		/// Static and null until something assigns it, so every instance shares one queue.
		/// </summary>
		public static ConcurrentQueue<DeviceListenerMessage> DeviceMsgQueue = null;

		private bool m_bInit;

		private bool m_bIsListenning;

		private static bool m_bInstallDevice;

		private static bool m_bRestart;

		/// <summary>
		/// Does nothing to check for null, so a second Dispose would throw.
		/// </summary>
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
		/// Native listening is stopped before the flags are cleared.
		/// </summary>
		public void Stop()
		{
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
			// Rethrows a faulted task's AggregateException; otherwise it always returns false.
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
