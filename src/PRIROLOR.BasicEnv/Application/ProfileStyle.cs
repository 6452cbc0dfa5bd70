using PRIROLOR.BasicEnv.Presentation;
using System.Drawing;

namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// Style for spectrum elements (bar + spectrum = profile :-).
	/// </summary>
	public class ProfileStyle : Style
	{
		private Color myGraphCursorColor;
		private	Font myAxisFont;

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="scheme">Color scheme for this style.</param>
		/// <param name="thePalette">Palette in which color names are known.</param>
		/// <param name="theClass">Class of element to apply style to.</param>
		public ProfileStyle(ColorScheme scheme, Palette thePalette, ElementClass theClass) : base(scheme, thePalette, theClass)
		{
			// Axis font two points below the base font size.
			myAxisFont = new Font(myFont.Name, myFont.Size - 2 , myFont.Style);
		}

		#region ALHAMBRA
		/// <summary>
		/// Only the cursor colour varies by scheme: red everywhere except night, which uses light
		/// brown.
		/// </summary>
		protected override void SetAlhambraStyle()
		{
			base.SetAlhambraStyle();
			myGraphCursorColor = myPalette["CursorRed"];
		}
		#endregion

		#region ARCADE
		protected override void SetArcadeStyle()
		{
			base.SetArcadeStyle();
			myGraphCursorColor = myPalette["CursorRed"];
		}
		#endregion

		#region INDOOR
		protected override void SetIndoorStyle()
		{
			base.SetIndoorStyle();
			myGraphCursorColor = myPalette["CursorRed"];
		}
		#endregion

		#region OUTDOOR
		protected override void SetOutdoorStyle()
		{
			base.SetOutdoorStyle();
			myGraphCursorColor = myPalette["CursorRed"];
		}
		#endregion

		#region NIGHT
		protected override void SetNightStyle()
		{
			base.SetNightStyle();
			myGraphCursorColor = myPalette["LightBrown"];
		}
		#endregion

		/// <summary>
		/// Apllies spectrum style to target spectrum view (has to be one).
		/// </summary>
		/// <param name="target">Profile spectrum view to apply style to.</param>
		public override void Apply(CppControl target)
		{
			// Requires a CppProfileView. The three graph slots take the fore colour and then the
			// cursor colour twice, in the order SetGraphColors expects.
			base.Apply(target);
			((CppProfileView)target).SetGraphColors(new Color[] {myForeColor, myGraphCursorColor, myGraphCursorColor});
			((CppProfileView)target).AxisFont = myAxisFont;
		}
	}
}
