/*
 * One device's state as DeviceManager keeps it; DeviceListenerMessage2DeviceBaseInfo fills every
 * field from a listener message, and DeleteDevice sets Status to NotConnect.
 */
namespace AndroidProc
{
	public class DeviceBaseInfo
	{
		/// <summary>
		/// DeviceManager sets this to an empty string.
		/// </summary>
		private string m_name;

		private string m_osVersion;

		/// <summary>
		/// Manufacturer from the message, or VidManufacturer when Manufacturer is empty.
		/// </summary>
		private string m_manufacture;

		private string m_vidManufacture;

		private string m_model;

		/// <summary>
		/// Comes from the message's ActualSerial, while the manager's key is KeySerial; AdbService
		/// puts it after -s.
		/// </summary>
		private string m_serial;

		private DeviceStatus m_status;

		private string m_pid;

		private string m_vid;

		private string m_adbErrorCode;

		public string Name
		{
			get
			{
				return m_name;
			}
			set
			{
				m_name = value;
			}
		}

		public string OSVersion
		{
			get
			{
				return m_osVersion;
			}
			set
			{
				m_osVersion = value;
			}
		}

		public string Manufacture
		{
			get
			{
				return m_manufacture;
			}
			set
			{
				m_manufacture = value;
			}
		}

		public string VidManufacture
		{
			get
			{
				return m_vidManufacture;
			}
			set
			{
				m_vidManufacture = value;
			}
		}

		public string Model
		{
			get
			{
				return m_model;
			}
			set
			{
				m_model = value;
			}
		}

		public string Serial
		{
			get
			{
				return m_serial;
			}
			set
			{
				m_serial = value;
			}
		}

		public DeviceStatus Status
		{
			get
			{
				return m_status;
			}
			set
			{
				m_status = value;
			}
		}

		public string Pid
		{
			get
			{
				return m_pid;
			}
			set
			{
				m_pid = value;
			}
		}

		public string Vid
		{
			get
			{
				return m_vid;
			}
			set
			{
				m_vid = value;
			}
		}

		public string AdbErrorCode
		{
			get
			{
				return m_adbErrorCode;
			}
			set
			{
				m_adbErrorCode = value;
			}
		}
	}
}
