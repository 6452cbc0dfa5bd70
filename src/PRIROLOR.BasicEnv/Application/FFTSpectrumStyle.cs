/*
 * Turns one color scheme into the colors, fonts and image variant of an FFT spectrum view, then
 * pushes them onto the view and its spectrum graph. The base constructor picks one of the five
 * scheme overrides below and runs it before this class's constructor body, so the axis font is
 * built only after the colors are set. Each override first lets the base class assign the shared
 * values, then sets the spectrum-specific ones. Apply later copies the shared values through the
 * base class and the extra ones through the view's graph, cursor panel, buttons and Y axis.
 */
using PRIROLOR.BasicEnv.Presentation;
using System.Drawing;

namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// Style for spectrum elements.
	/// </summary>
	public class FFTSpectrumStyle : Style
	{
		/// <summary>
		/// Every Color field in this group is assigned by each of the five scheme overrides and is
		/// read later by Apply.
		/// </summary>
		private Color primaryGraphColor;
		private Color secondaryGraphColor;
		private Color mainCursorColor;
		private Color auxiliaryCursorColor;
		private Color toleranceWindowColor;
		private Color graphOverlapColor;
		private Font axisFont;
		private Color myCursorPanelBackColor;
		private Color myCursorPanelForeColor;
		private Color myButtonActiveElementColor;
		private Color myButtonColor;
		private Color myBorderColor;
		private Color noiseFloorColor;

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="scheme">Color scheme for this style.</param>
		/// <param name="thePalette">Palette in which color names are known.</param>
		/// <param name="theClass">Class of element to apply style to.</param>
		public FFTSpectrumStyle(ColorScheme scheme, Palette thePalette, ElementClass theClass) : base(scheme, thePalette, theClass)
		{
			// Runs after the scheme method, because a derived constructor body runs after the base
			// constructor, so no scheme override may rely on axisFont. The base font is two units
			// smaller here, for example 10 gives 8; a base size of 2 or less gives a non-positive
			// size, which the Font constructor rejects with an ArgumentException.
			axisFont = new Font(myFont.Name, myFont.Size - 2 , myFont.Style);
		}

		#region ALHAMBRA
		protected override void SetAlhambraStyle()
		{
			// The base call must come first: it resets myImageVariant to an empty string, and the
			// assignment below only takes effect because it runs afterwards. The same order holds
			// in every override here.
			base.SetAlhambraStyle();

			// The fill color of the spectrum graphs
			primaryGraphColor = myPalette["AlhambraYellow"];
			secondaryGraphColor = myPalette["White"];
			mainCursorColor = myPalette["CursorRed"];
			auxiliaryCursorColor = myPalette["Cyan"];
			toleranceWindowColor = myPalette["Violet"];
			graphOverlapColor = myPalette["Black"];
			myCursorPanelBackColor = myPalette["AlhambraDarkSand"];
			myCursorPanelForeColor = myPalette["Black"];
			myButtonColor = myPalette["DarkRed"];
			myButtonActiveElementColor = myPalette["Black"];
			myImageVariant = "WHITE";
			myBorderColor = myPalette["Black"];
			noiseFloorColor = myPalette["Orange"];
		}
		#endregion

		#region ARCADE
		protected override void SetArcadeStyle()
		{
			base.SetArcadeStyle();
			// Arcade is the only scheme here with a yellow cursor panel and a "YELLOW" image
			// variant; the graph fill colors match the other day schemes.
			myCursorPanelBackColor = myPalette["ArcadeYellow"];
			myCursorPanelForeColor = myPalette["Black"];
			myButtonColor = myPalette["DarkRed"];
			myButtonActiveElementColor = myPalette["Black"];
			primaryGraphColor = myPalette["White"];
			secondaryGraphColor = myPalette["White"];
			mainCursorColor = myPalette["CursorRed"];
			auxiliaryCursorColor = myPalette["Cyan"];
			toleranceWindowColor = myPalette["Violet"];
			graphOverlapColor = myPalette["DarkGray"];
			myImageVariant = "YELLOW";
			myBorderColor = myPalette["Black"];
			noiseFloorColor = myPalette["Orange"];
		}
		#endregion

		#region INDOOR
		protected override void SetIndoorStyle()
		{
			base.SetIndoorStyle();

			primaryGraphColor = myPalette["White"];
			secondaryGraphColor = myPalette["White"];
			mainCursorColor = myPalette["CursorRed"];
			auxiliaryCursorColor = myPalette["Cyan"];
			toleranceWindowColor = myPalette["Blue"];
			graphOverlapColor = myPalette["DarkGray"];
			myCursorPanelBackColor = myPalette["MiddleGreen"];
			myCursorPanelForeColor = myPalette["Black"];
			myButtonColor = myPalette["AverageGreen"];
			myButtonActiveElementColor = myPalette["Black"];
			myImageVariant = "WHITE";
			myBorderColor = myPalette["Black"];
			noiseFloorColor = myPalette["Orange"];
		}
		#endregion

		#region OUTDOOR
		protected override void SetOutdoorStyle()
		{
			base.SetOutdoorStyle();

			primaryGraphColor = myPalette["White"];
			secondaryGraphColor = myPalette["White"];
			mainCursorColor = myPalette["CursorRed"];
			auxiliaryCursorColor = myPalette["Cyan"];
			toleranceWindowColor = myPalette["Violet"];
			graphOverlapColor = myPalette["DarkGray"];
			myCursorPanelBackColor = myPalette["White"];
			myCursorPanelForeColor = myPalette["Black"];
			myButtonColor = myPalette["SuperDarkGrey"];
			myButtonActiveElementColor = myPalette["Black"];
			myImageVariant = "WHITE";
			myBorderColor = myPalette["Black"];
			noiseFloorColor = myPalette["Orange"];
		}
		#endregion

		#region NIGHT
		protected override void SetNightStyle()
		{
			base.SetNightStyle();

			// Night swaps white graph fills for LightBrown and uses DarkRed for the cursor panel
			// text and active button element. The tolerance window and overlap colors also differ
			// from the day schemes.
			primaryGraphColor = myPalette["LightBrown"];
			secondaryGraphColor = myPalette["LightBrown"];
			mainCursorColor = myPalette["CursorRed"];
			auxiliaryCursorColor = myPalette["Cyan"];
			toleranceWindowColor = myPalette["Yellow"];
			graphOverlapColor = myPalette["DarkRed"];
			myCursorPanelBackColor = myPalette["NotSoDarkBlue"];
			myCursorPanelForeColor = myPalette["DarkRed"];
			myButtonColor = myPalette["NotSoDarkBlue"];
			myButtonActiveElementColor = myPalette["DarkRed"];
			myImageVariant = "RED";
			myBorderColor = myPalette["Black"];
			noiseFloorColor = myPalette["Orange"];
		}
		#endregion

		/// <summary>
		/// Apllies spectrum style to target spectrum view (has to be one).
		/// </summary>
		/// <param name="target">FFT Spectrum view to apply style to.</param>
		public override void Apply(CppControl target)
		{
			// The base properties are set first. The cast below throws an InvalidCastException
			// when the target is not a CppFFTSpectrumView.
			base.Apply(target);
			CppFFTSpectrum spec = ((CppFFTSpectrumView)target).FFTSpectrum;
			// The six colors are handed over by position in exactly this order, so inserting or
			// swapping an entry changes which graph part receives which color.
			spec.SetGraphColors(new Color[] { primaryGraphColor, secondaryGraphColor, 
												mainCursorColor, auxiliaryCursorColor,
												toleranceWindowColor, graphOverlapColor});
			((CppFFTSpectrumView)target).AxisFont = axisFont;
			((CppFFTSpectrumView)target).CursorSelectionBackColor = myCursorPanelBackColor;
			((CppFFTSpectrumView)target).CursorSelectionForeColor = myCursorPanelForeColor;
			((CppFFTSpectrumView)target).ButtonActiveElementColor = myButtonActiveElementColor;
			((CppFFTSpectrumView)target).ButtonColor = myButtonColor;
			((CppFFTSpectrumView)target).FFTYaxis.SetNoiseFloorColor(noiseFloorColor);
		}
	}
}
