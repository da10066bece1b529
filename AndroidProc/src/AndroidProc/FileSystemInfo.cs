/*
 * Shared fields of AndroidFileInfo and AndroidDirectoryInfo: a name, a time kept as text, and a
 * Parent link for walking up a tree.
 */
namespace AndroidProc
{
	public class FileSystemInfo
	{
		private string m_name;

		private string m_time;

		private FileSystemInfo m_parent;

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

		public string Time
		{
			get
			{
				return m_time;
			}
			set
			{
				m_time = value;
			}
		}

		public FileSystemInfo Parent
		{
			get
			{
				return m_parent;
			}
			set
			{
				m_parent = value;
			}
		}
	}
}
