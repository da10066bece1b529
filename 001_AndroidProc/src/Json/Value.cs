using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Json
{
	[NativeCppClass]
	[StructLayout(LayoutKind.Sequential, Size = 24)]
	internal struct Value
	{
		/// <summary>
		/// The 24-byte size must match the native layout; copy and destroy go through native
		/// helpers.
		/// </summary>
		[SpecialName]
		public unsafe static void MarshalCopy(Value* A_0, Value* A_1)
		{
			Module1.bom(A_0, A_1);
		}

		[SpecialName]
		public unsafe static void MarshalDestroy(Value* A_0)
		{
			Module1.bon(A_0);
		}
	}
}
