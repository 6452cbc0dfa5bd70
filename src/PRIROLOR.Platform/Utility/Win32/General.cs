/*
 * Holds shared Win32 constants, fixed-size padding structs and a bit-packing helper for the other
 * interop classes; General itself is never instantiated.
 */
using System;

namespace PRIROLOR.Platform.Utility.Win32
{
	/// <summary>WindowsCE general structures and constants - typical "includes"</summary>
	public class General
	{
		#region Constants

		/// <summary>maximum path length (Windows specific definition)</summary>
		public const int MAX_PATH = 260;
		public const int TRUE = 1;
		public const int FALSE = 0;
		// .NET augmented based on general definition from windows.h
		public const int WM_USER = 0x0400;
		public static readonly IntPtr NULL = IntPtr.Zero;
		public static readonly IntPtr INVALID_HANDLE = (IntPtr)(-1);
		public static readonly IntPtr INVALID_HANDLE_VALUE = (IntPtr)(-1);
		#endregion

		public struct Fill4Bytes
		{
			public Int32 fill;
		}
		
		public struct Fill8Bytes
		{
			public Int64 fill;
		}
		/// <summary>
		/// Each Fill struct holds two of the next smaller one, so the sizes double: 8, 16, 32, 64,
		/// 128 and 256 bytes. This lets structs such as OSVERSIONINFO reserve inline buffer space.
		/// </summary>
		public struct Fill16Bytes
		{
			public Fill8Bytes fill1;
			public Fill8Bytes fill2;
		}
		
		public struct Fill32Bytes
		{
			public Fill16Bytes fill1;
			public Fill16Bytes fill2;
		}
		
		public struct Fill64Bytes
		{
			public Fill32Bytes fill1;
			public Fill32Bytes fill2;
		}

		public struct Fill128Bytes
		{
			public Fill64Bytes fill1;
			public Fill64Bytes fill2;
		}
		
		public struct Fill256Bytes
		{
			public Fill128Bytes fill1;
			public Fill128Bytes fill2;
		}

		private General()
		{
		}
		
		public static Int32 MakeInt(short lower, short upper)
		{
			// The ushort cast stops sign extension. With lower -1 and upper 1 the result is 0xFFFF
			// | 0x10000 = 0x1FFFF; without the cast, -1 would fill all 32 bits and hide upper.
			return (ushort)lower | ((int)upper << 16);
		}
	}
}
