namespace PRIROLOR.BasicEnv.Presentation
{
	/// <summary>
	/// Instructs 3DControl to draw surface according to values. Choose scalar to draw interpolated 
	/// color mesh, gradient to draw colored arrows according to gradient values.
	/// </summary>
	public enum SurfaceField
	{
		/// <summary>
		/// None is zero, so a default value draws no surface or arrows.
		/// </summary>
		None = 0,
		Scalar = 1,
		Gradient = 2,
	}
}
