using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace pcl_os
{
	/// <summary>
	/// Fixed 24-byte layout so native code can read and write it in place.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Size = 24)]
	[UnsafeValueType]
	[NativeCppClass]
	internal struct PCLString
	{
		[SpecialName]
		public unsafe static void CopyString(PCLString* A_0, PCLString* A_1)
		{
			Module1.ky(A_0, A_1);
		}

		[SpecialName]
		public unsafe static void ReleaseString(PCLString* A_0)
		{
			Module1.la(A_0);
		}
	}
}
