using System;

namespace PRIROLOR.Platform.Utility.Win32
{
	/// <summary>
	/// Properties of file system volumes.
	/// </summary>
	public class Volume
	{
		private Volume()
		{
		}

		/// <summary>
		/// True when the volume holding the path keeps its file times in UTC. The file systems of
		/// this operating system report all file times in UTC, so this holds for every path.
		/// </summary>
		public static bool IsUTCVolume(string path)
		{
			return true;
		}
	}
}
