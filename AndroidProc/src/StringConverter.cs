/*
 * Copies native string objects into .NET strings by reading the layout described at std.wstring.
 */
using System;
using System.Runtime.CompilerServices;
using System.Text;
using std;

internal class StringConverter
{
	public unsafe static string ToCSharpString(wstring* src)
	{
		char* text = (char*)src;
		// A capacity of 8 or more means the text is behind the pointer at offset 0, otherwise it
		// is inline; new string(char*) stops at the first null char, not at the length field.
		if (*(uint*)((nint)src + 20) >= 8u)
		{
			text = *(char**)src;
		}
		return new string(text);
	}

	public unsafe static string ToCSharpString(@string* src, uint codePage)
	{
		uint length = *(uint*)((nint)src + 16);
		if (length == 0)
		{
			return System.String.Empty;
		}
		byte[] array = new byte[length];
		uint index = 0u;
		if (index < length)
		{
			uint* capacity = (uint*)((nint)src + 20);
			sbyte* bytes;
			do
			{
				bytes = (sbyte*)src;
				// A capacity of 16 or more means the bytes are behind the pointer. Example: length
				// 3 and capacity 15 copy three inline bytes.
				if (*capacity >= 16u)
				{
					bytes = *(sbyte**)src;
				}
				array[index] = (byte)bytes[index];
				index++;
			}
			while (index < length);
		}
		string result;
		switch (codePage)
		{
		// Only code pages 65000, 65001 and 0 are mapped, to UTF-7, UTF-8 and ASCII; any other code
		// page throws.
		default:
			throw new Exception("编码转换未实现");
		case 65000u:
			result = System.Text.Encoding.UTF7.GetString(array);
			break;
		case 65001u:
			result = System.Text.Encoding.UTF8.GetString(array);
			break;
		case 0u:
			result = System.Text.Encoding.ASCII.GetString(array);
			break;
		}
		return result;
	}
}
