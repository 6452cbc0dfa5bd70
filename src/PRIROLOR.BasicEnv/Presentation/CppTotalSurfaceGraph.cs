
using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Presentation
{
	/// <summary>
	/// Composite control for the total surface graph.
	/// </summary>
	public class CppTotalSurfaceGraph : CppCompositeControl
	{
		/// <summary>
		/// Flag to know if Dispose was alerady called
		/// </summary>
		private bool disposed;

		/// <summary>
		/// Create a total surface graph control.
		/// </summary>
		public CppTotalSurfaceGraph(CppControl parent, ILocalizationManager lm) : base(parent)
		{	
		}		

		#region Dispose

		/// <summary>
		/// Method to dispose sub controls and member objects.
		/// </summary>
		///<param name="disposing">Flag to indicate if we are manually disposing objects.</param>
		protected override void Dispose(bool disposing)
		{
			// The guard makes a repeat Dispose call a no-op, so the base class releases children
			// only once.
			if(disposed)
				return;

			disposed = true;
			// Call parent which iterates all disposable objects.
			base.Dispose(disposing);
		}
		#endregion Dispose
	}
}
