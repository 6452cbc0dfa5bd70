using PRIROLOR.BasicEnv.Presentation;
using System.Drawing;

namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// Style for decay elements.
	/// </summary>
	public class DecayStyle : Style
	{
		private Color myGraphCursorColor;
		private	Font myAxisFont;

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="scheme">Color scheme for this style.</param>
		/// <param name="thePalette">Palette in which color names are known.</param>
		/// <param name="theClass">Class of element to apply style to.</param>
		public DecayStyle(ColorScheme scheme, Palette thePalette, ElementClass theClass) : base(scheme, thePalette, theClass)
		{
			// Axis font two points below the base font size.
			myAxisFont = new Font(myFont.Name, myFont.Size - 2 , myFont.Style);
		}

		#region ALHAMBRA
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
		/// <summary>
		/// Night uses light brown for the cursor, matching the night base colours; every other
		/// scheme uses CursorRed.
		/// </summary>
		protected override void SetNightStyle()
		{
			base.SetNightStyle();
			myGraphCursorColor = myPalette["LightBrown"];
		}
		#endregion

		/// <summary>
		/// Apllies spectrum style to target spectrum view (has to be one).
		/// </summary>
		/// <param name="target">Decay spectrum view to apply style to.</param>
		public override void Apply(CppControl target)
		{
			// Requires a CppRTDecayView. The fore colour fills both the first and the third slot,
			// and the cursor colour the second.
			base.Apply(target);
			((CppRTDecayView)target).SetGraphColors(new Color[] {myForeColor, myGraphCursorColor, myForeColor});
			((CppRTDecayView)target).AxisFont = myAxisFont;
		}
	}
}
