using System;

namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// Action performed when entering the camera.
	/// </summary>
	public enum CameraEnterAction : int
	{
		/// <summary>
		/// Numeric values are fixed; the enum is int-backed.
		/// </summary>
		None = 0,
		Open = 1,
		SelectForSurface = 2,
	}
}
