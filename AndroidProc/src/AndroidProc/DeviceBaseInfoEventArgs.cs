/*
 * Event data for DeviceManager's events: the dictionary key and the same DeviceBaseInfo object the
 * manager holds, not a copy.
 */
using System;

namespace AndroidProc
{
	public class DeviceBaseInfoEventArgs : EventArgs
	{
		private DeviceBaseInfo _info;

		private string _serialKey;

		private string _adbErrorCode;

		public string SerialKey
		{
			get
			{
				return _serialKey;
			}
		}

		public DeviceBaseInfo Info
		{
			get
			{
				return _info;
			}
		}

		public DeviceBaseInfoEventArgs(string serialKey, DeviceBaseInfo info)
		{
			_serialKey = serialKey;
			_info = info;
		}
	}
}
