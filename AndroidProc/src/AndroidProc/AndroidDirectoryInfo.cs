/*
 * A device folder node with child folder and file lists and a stored total size, all set by
 * callers; the lists stay null until assigned, and TotalSize is not summed from the children here.
 */
using System.Collections.Generic;

namespace AndroidProc
{
	public class AndroidDirectoryInfo : FileSystemInfo
	{
		private List<AndroidDirectoryInfo> m_childDirectories;

		private List<AndroidFileInfo> m_childFiles;

		private long m_totalSize;

		public List<AndroidDirectoryInfo> ChildDirectories
		{
			get
			{
				return m_childDirectories;
			}
			set
			{
				m_childDirectories = value;
			}
		}

		public List<AndroidFileInfo> ChildFiles
		{
			get
			{
				return m_childFiles;
			}
			set
			{
				m_childFiles = value;
			}
		}

		public long TotalSize
		{
			get
			{
				return m_totalSize;
			}
			set
			{
				m_totalSize = value;
			}
		}
	}
}
