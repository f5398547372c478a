/*
 * Lays out a 24-byte sequential native structure whose two static methods pass their raw pointers
 * straight to Module1 routines, with no managed-side checks.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace NativeLayouts
{
	[StructLayout(LayoutKind.Sequential, Size = 24)]
	[UnsafeValueType]
	[NativeCppClass]
	internal struct NativeValue
	{
		[SpecialName]
		public unsafe static void CopyValue(NativeValue* destination, NativeValue* source)
		{
			Module1.le(destination, source);
		}

		[SpecialName]
		public unsafe static void ReleaseValue(NativeValue* value)
		{
			Module1.lf(value);
		}
	}
}
