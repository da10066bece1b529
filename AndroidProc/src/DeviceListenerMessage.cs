/// <summary>
/// One device status change as the listener reports it; Module1 serializes it with JsonSerializer
/// and ConnectionService deserializes it, so the property names are the JSON names.
/// </summary>
public class DeviceListenerMessage
{
	private string m_actualSerial;

	/// <summary>
	/// The device's key in DeviceManager; the listener sets both this and ActualSerial to the same
	/// adb serial.
	/// </summary>
	private string m_keySerial;

	/// <summary>
	/// DeviceStatus names as strings, e.g. AuthoredConnect; a serial that is no longer listed is
	/// NotConnect.
	/// </summary>
	private string m_newStatus;

	private string m_oldStatus;

	private string m_vidManufacturer;

	/// <summary>
	/// The listener sets this, with Model and OSVersion, only for AuthoredConnect reports;
	/// otherwise it is null.
	/// </summary>
	private string m_manufacturer;

	private string m_model;

	private string m_osVersion;

	private string m_devicePid;

	private string m_deviceVid;

	private string m_adbErrorCode;

	public string ActualSerial
	{
		get
		{
			return m_actualSerial;
		}
		set
		{
			m_actualSerial = value;
		}
	}

	public string KeySerial
	{
		get
		{
			return m_keySerial;
		}
		set
		{
			m_keySerial = value;
		}
	}

	public string NewStatus
	{
		get
		{
			return m_newStatus;
		}
		set
		{
			m_newStatus = value;
		}
	}

	public string OldStatus
	{
		get
		{
			return m_oldStatus;
		}
		set
		{
			m_oldStatus = value;
		}
	}

	public string VidManufacturer
	{
		get
		{
			return m_vidManufacturer;
		}
		set
		{
			m_vidManufacturer = value;
		}
	}

	public string Manufacturer
	{
		get
		{
			return m_manufacturer;
		}
		set
		{
			m_manufacturer = value;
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

	public string DevicePid
	{
		get
		{
			return m_devicePid;
		}
		set
		{
			m_devicePid = value;
		}
	}

	public string DeviceVid
	{
		get
		{
			return m_deviceVid;
		}
		set
		{
			m_deviceVid = value;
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
