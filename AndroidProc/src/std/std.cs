using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace std
{
	[NativeCppClass]
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct exception_ptr
	{
		/// <summary>
		/// Copy and destroy go through native helpers; the 8-byte layout must match the native
		/// type.
		/// </summary>
		[SpecialName]
		public unsafe static void MarshalCopy(exception_ptr* dest, exception_ptr* src)
		{
			Module1.__ExceptionPtrCopy(dest, src);
		}

		[SpecialName]
		public unsafe static void MarshalDestroy(exception_ptr* value)
		{
			Module1.__ExceptionPtrDestroy(value);
		}
	}

	[NativeCppClass]
	internal struct opaque_struct
	{
		/// <summary>
		/// The copy is empty, so copying moves no state.
		/// </summary>
		[SpecialName]
		public unsafe static void MarshalCopy(opaque_struct* dest, opaque_struct* src)
		{
		}
	}

	/// <summary>
	/// A native wide string as StringConverter reads it: the text inline or a pointer at 0, the
	/// length at 16 and the capacity at 20.
	/// </summary>
	[NativeCppClass]
	[StructLayout(LayoutKind.Sequential, Size = 24)]
	internal struct wstring
	{
	}

	/// <summary>
	/// A native byte string with the same layout as wstring.
	/// </summary>
	[NativeCppClass]
	[StructLayout(LayoutKind.Sequential, Size = 24)]
	internal struct @string
	{
	}
}
