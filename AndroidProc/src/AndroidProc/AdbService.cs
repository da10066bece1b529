/*
 * Runs adb commands for one device by prefixing "-s" and the device's serial and calling
 * Module1.AdbRun with a shared stop flag. The flag is a native byte set up in the constructor and
 * set by AdbCommandStop, and AdbRun reads it before and while adb runs. Pulls wait up to 30000 ms,
 * and the Ex variant first creates the local folder.
 */
using System;
using System.IO;
using std;

namespace AndroidProc
{
	public partial class AdbService
	{
		private DeviceBaseInfo m_device;

		private unsafe bool* m_IsStop;

		public unsafe AdbService(DeviceBaseInfo device)
		{
			m_device = device;
			// NativeMemory.Alloc leaves the byte uninitialized, so it is cleared before any AdbRun
			// reads it.
			bool* isStop = (bool*)Module1.@new(1u);
			if (isStop != null)
			{
				*isStop = false;
			}
			m_IsStop = isStop;
		}

		public unsafe AdbSdkError AdbLaunch(string param, string outBuf, int iLenOfBuf, uint nTimeout, uint nMaxOutput)
		{
			return Module1.AdbRun("-s " + m_device.Serial + " " + param, nTimeout, m_IsStop, out _);
		}

		public AdbSdkError AdbDownloadFileFromDevice(string remote_path, string local_path)
		{
			return AdbPullFileWithTimeOut(remote_path, local_path, 30000u);
		}

		public AdbSdkError AdbDownloadFileFromDeviceEx(string remote_path, string local_path)
		{
			return AdbPullFileWithTimeOutEx(remote_path, local_path, 30000u);
		}

		private unsafe AdbSdkError AdbPullFileWithTimeOut(string remote_path, string local_path, uint timeout)
		{
			return Module1.AdbRun("-s " + m_device.Serial + " pull \"" + remote_path + "\" \"" + local_path + "\"", timeout, m_IsStop, out _);
		}

		/// <summary>
		/// Creates the local file's folder when it is missing, then pulls as AdbPullFileWithTimeOut.
		/// </summary>
		private AdbSdkError AdbPullFileWithTimeOutEx(string remote_path, string local_path, uint timeout)
		{
			try
			{
				// Any failure here, such as a path with no folder part, returns ERROR_DIR_CREATE
				// without running adb.
				Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(local_path)));
			}
			catch (Exception)
			{
				return AdbSdkError.ERROR_DIR_CREATE;
			}
			return AdbPullFileWithTimeOut(remote_path, local_path, timeout);
		}

		public unsafe AdbSdkError AdbKillService()
		{
			AndroidProcLog.Info("AS", "kill adb service start");
			Module1.AdbKillDaemon(0);
			AndroidProcLog.Info("AS", "kill adb service end");
			return AdbSdkError.ERROR_STATUS_SUCCESS;
		}

		/// <summary>
		/// While the flag is set, AdbRun returns ERROR_STATUS_FAILURE before starting adb and kills
		/// a running adb at its next 20 ms poll.
		/// </summary>
		public unsafe AdbSdkError AdbCommandStop()
		{
			*m_IsStop = true;
			return AdbSdkError.ERROR_STATUS_SUCCESS;
		}
	}
}
