namespace PRIROLOR.BasicEnv.Presentation
{
	/// <summary>
	/// Composite control that holds the surface graph of a picture view.
	/// </summary>
	public class CppSurfaceGraph : CppCompositeControl
	{
		/// <summary>
		/// Create a surface graph control inside the parent.
		/// </summary>
		public CppSurfaceGraph(CppControl parent) : base(parent)
		{
		}
	}
}
