using PRIROLOR.BasicEnv.Presentation;
using System.Drawing;

namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// Style for LoggingOvewview elements
	/// </summary>
	public class LoggingOverviewStyle : Style
	{
		private Color myGraphCursorColor;
		private Font myAxisFont;

		/// <summary>
		/// Base constructor.
		/// </summary>
		/// <param name="scheme">Color scheme for the application.</param>
		/// <param name="thePalette">Palette to use.</param>
		/// <param name="theClass">Class of element to apply style to.</param>
		public LoggingOverviewStyle(ColorScheme scheme, Palette thePalette, ElementClass theClass) : base(scheme, thePalette, theClass)
		{
			// This axis font is created but never passed to the control in Apply.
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
		/// Light brown cursor for night, CursorRed otherwise.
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
		/// <param name="target">Logging overview to apply style to.</param>
		public override void Apply(CppControl target)
		{
			// Requires a CppLoggingOverview. The array order is fore colour, then the cursor
			// colour twice.
			base.Apply(target);
			((CppLoggingOverview)target).SetGraphColors(new Color[] {myForeColor, myGraphCursorColor, myGraphCursorColor});
		}
	}
}
