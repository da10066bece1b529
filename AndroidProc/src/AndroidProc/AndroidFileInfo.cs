/*
 * A device file entry: the shared name, time and parent, plus a size.
 */
namespace AndroidProc
{
	public class AndroidFileInfo : FileSystemInfo
	{
		private long m_size;

		public long Size
		{
			get
			{
				return m_size;
			}
			set
			{
				m_size = value;
			}
		}
	}
}
