using System.Collections;
using PRIROLOR.BasicEnv.Presentation;

namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// Styles all controls. <br></br>
	/// Used when UpdateStyle is called and when the color scheme has changed. <br></br>
	/// Also holds all color schemes.
	/// </summary>
	public class StyleManager
	{
		/// <summary>
		/// Set by the most recently constructed manager; a second construction replaces it.
		/// </summary>
		public static StyleManager theManager;
    
		private ArrayList controls;
		private ColorSchemeCollection myColorSchemes;

		/// <summary>
		/// Creates the style manager.
		/// </summary>
		/// <param name="controls">Controls to hand in is the Surface</param>
		public StyleManager(ArrayList controls, System.Drawing.Font baseFont)
		{
			myColorSchemes = new ColorSchemeCollection(baseFont); //currently no view for the colorscheme (i.e no NavPanel et al.)
			this.controls = controls;
			theManager = this;
		}

		/// <summary>
		/// Colors all controls that could be found in the save file and all other controls
		/// that are created using the SurfaceDesigner. The controls declared
		/// as modal controls (e.g. MessageBox) are not colored but need their
		/// stylemanager for internal input validation.
		/// </summary>
		public void UpdateStyle()
		{
			// Styles the list handed in at construction.
			UpdateStyle(controls);
		}
    
		public void UpdateStyle(ArrayList currentControls)
		{
			// A null list is ignored so recursion into controls without children ends here.
			if (currentControls == null)
				return;

			int count = currentControls.Count;
			for (int i = 0; i < count; i++)
			{
				CppControl control = (CppControl)currentControls[i];
				// Null entries are skipped; non-CppControl entries make the cast throw.
				if (control != null)
				{
					//set new style
					myColorSchemes[CppControlStyle.CurrentColorScheme].Apply(control);
					//handle CppControlCollection
					UpdateStyle(control.CppControls);
				}
			}
		}
	}
}
