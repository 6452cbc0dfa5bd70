using System;

namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// Action on the image of a surface.
	/// </summary>
	public enum SurfaceImageAction : int
	{
		/// <summary>
		/// Zero means no action on the image.
		/// </summary>
		None = 0,
		NewImage = 1,
		AdjustImage = 2,
	}
}
