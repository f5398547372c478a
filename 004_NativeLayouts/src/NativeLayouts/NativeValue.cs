using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace NativeLayouts
{
	/// <summary>
	/// Fixed 24-byte layout so native code can read and write it in place.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Size = 24)]
	[UnsafeValueType]
	[NativeCppClass]
	internal struct NativeValue
	{
		[SpecialName]
		public unsafe static void CopyValue(NativeValue* A_0, NativeValue* A_1)
		{
			Module1.le(A_0, A_1);
		}

		[SpecialName]
		public unsafe static void ReleaseValue(NativeValue* A_0)
		{
			Module1.lf(A_0);
		}
	}
}
