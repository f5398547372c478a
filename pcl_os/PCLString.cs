/*
 * Lays out a 24-byte sequential native structure whose two static methods forward raw PCLString
 * pointers directly to Module1 routines, with no checks of their own.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace pcl_os
{
	[StructLayout(LayoutKind.Sequential, Size = 24)]
	[UnsafeValueType]
	[NativeCppClass]
	internal struct PCLString
	{
		[SpecialName]
		public unsafe static void CopyString(PCLString* destination, PCLString* source)
		{
			Module1.ky(destination, source);
		}

		[SpecialName]
		public unsafe static void ReleaseString(PCLString* value)
		{
			Module1.la(value);
		}
	}
}
