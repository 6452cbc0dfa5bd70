using System;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility.Win32
{
	/// <summary>
	/// Rectangle and point structures of the Win32 API.
	/// </summary>
	public class Rectangles
	{
		private Rectangles()
		{
		}

		/// <summary>
		/// Edges of a rectangle; right and bottom lie just outside it.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct RECT
		{
			public int left;
			public int top;
			public int right;
			public int bottom;
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct POINT
		{
			public int x;
			public int y;
		}
	}
}
