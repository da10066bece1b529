/*
 * Thrown by ConnectionService.Start; ListenErrorCode holds the failing AdbSdkError as an int.
 */
using System;

namespace AndroidProc
{
	public class ListenException : Exception
	{
		private int m_code;

		public int ListenErrorCode
		{
			get
			{
				return m_code;
			}
		}

		public ListenException(int code, string msg)
			: base(msg)
		{
			m_code = code;
		}
	}
}
