using PRIROLOR.BasicEnv.Presentation;
using System.Drawing;

namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// Style for ToleranceValuePanel elements
	/// </summary>
	public class ToleranceValuePanelStyle : Style
	{
		protected	Font myLFont;
		protected	Font myXLFont;
		protected	Font myXXLFont;

		private Color myToleranceAboveLimitColor;
		private Color myToleranceBelowLimitColor;
		private Color myToleranceBeyondLimitColor;

		// public member variable, which can be used by Presentation
		public Color myToleranceForeColor;

		// static member variables, which can be used by another class without create object instance.
		public static Color aboveLimitColor;
		/// <summary>
		/// These static fields hold whichever instance called Apply most recently, so every reader
		/// sees the last applied scheme, not necessarily the scheme of its own panel.
		/// </summary>
		public static Color belowLimitColor;
		public static Color beyondLimitColor;
		public static Color toleranceForeColor;

		/// <summary>
		/// Base constructor.
		/// </summary>
		/// <param name="scheme">Color scheme for the application.</param>
		/// <param name="thePalette">Palette to use.</param>
		/// <param name="theClass">Class of element to apply style to.</param>
		public ToleranceValuePanelStyle(ColorScheme scheme, Palette thePalette, ElementClass theClass) : base(scheme, thePalette, theClass)
		{
			// The large fonts add fixed point sizes to the base font, for example 10 pt gives 22,
			// 72 and 108 pt.
			myLFont = new Font(myFont.Name, myFont.Size + 12, myFont.Style);
			myXLFont = new Font(myFont.Name, myFont.Size + 62, myFont.Style);
			myXXLFont = new Font(myFont.Name, myFont.Size + 98, myFont.Style);
		}
		#region Outdoor
		/// <summary>
		/// The limit colours are set only in the scheme setters; until Apply runs, the static
		/// copies keep their previous values or the default Color.
		/// </summary>
		protected override void SetOutdoorStyle()
		{
			base.SetOutdoorStyle();
			myToleranceAboveLimitColor = myPalette["Red"];
			myToleranceBelowLimitColor = myPalette["Aqua"];
			myToleranceBeyondLimitColor = myPalette["Yellow"];
			myToleranceForeColor = myPalette["Black"];

		}
		#endregion

		#region Indoor
		protected override void SetIndoorStyle()
		{
			base.SetIndoorStyle();
			myToleranceAboveLimitColor = myPalette["Red"];
			myToleranceBelowLimitColor = myPalette["Aqua"];
			myToleranceBeyondLimitColor = myPalette["Yellow"];
			myToleranceForeColor = myPalette["Black"];
		}
		#endregion

		#region Arcade
		protected override void SetArcadeStyle()
		{
			base.SetArcadeStyle();
			myToleranceAboveLimitColor = myPalette["Orchid"];
			myToleranceBelowLimitColor = myPalette["Aqua"];
			myToleranceBeyondLimitColor = myPalette["LightGoldenrodYellow"];
			myToleranceForeColor = myPalette["Yellow"];
		}
		#endregion

		#region Night
		protected override void SetNightStyle()
		{
			base.SetNightStyle();
			myToleranceAboveLimitColor = myPalette["LightBrown"];
			myToleranceBelowLimitColor = myPalette["LightBlue"];
			myToleranceBeyondLimitColor = myPalette["LightGoldenrodYellow"];
			myToleranceForeColor = myPalette["DarkRed"];
		}
		#endregion

		#region Alhambra
		protected override void SetAlhambraStyle()
		{
			base.SetAlhambraStyle();
			myToleranceAboveLimitColor = myPalette["Red"];
			myToleranceBelowLimitColor = myPalette["Aqua"];
			myToleranceBeyondLimitColor = myPalette["Yellow"];
			myToleranceForeColor = myPalette["Black"];
		}
		#endregion

		/// <summary>
		/// Apllies ToleranceValuePanel style to target ToleranceValuePanel (has to be one).
		/// </summary>
		/// <param name="target">Value panel to apply style to.</param>
		public override void Apply(CppControl target)
		{
			// Requires a CppValuePanel; any other control throws InvalidCastException.
			base.Apply(target);
			
			((CppValuePanel)target).LargeFont = myLFont;
			((CppValuePanel)target).XLargeFont = myXLFont;
			((CppValuePanel)target).XXLargeFont = myXXLFont;
			// local colors are passed to the static members 
			// in order to color the chart and title regarding to tolerance limit.
			aboveLimitColor = myToleranceAboveLimitColor;
			// The statics are written only here, so a scheme change reaches readers of them only
			// after some panel has been re-applied.
			belowLimitColor = myToleranceBelowLimitColor;
			beyondLimitColor = myToleranceBeyondLimitColor;
			toleranceForeColor = myToleranceForeColor;
		}
	}
}
