/*
 * A 24-byte native value handled opaquely: marshal copy assigns all its bytes to the target, and
 * marshal destroy zeroes them.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Json
{
	[NativeCppClass]
	[StructLayout(LayoutKind.Sequential, Size = 24)]
	internal struct Value
	{
		[SpecialName]
		public unsafe static void MarshalCopy(Value* dest, Value* src)
		{
			Module1.JsonValueCopy(dest, src);
		}

		[SpecialName]
		public unsafe static void MarshalDestroy(Value* value)
		{
			Module1.JsonValueDestroy(value);
		}
	}
}
