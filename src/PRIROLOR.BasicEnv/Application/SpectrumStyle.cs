using PRIROLOR.BasicEnv.Presentation;
using System.Drawing;

namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// Style for spectrum elements.
	/// </summary>
	public class SpectrumStyle : Style
	{
		private Color myGraph2Color;
		private Color myGraphIntersectionColor;
		private Color myGraphCursorColor;
		private	Font myAxisFont;
		private Color myNoiseCurveColor;

		// These colors have meaning for the Direction parameter ONLY
		private Color myDirectionColor;
		private Color myDirectionInDirectionColor;

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="scheme">Color scheme for this style.</param>
		/// <param name="thePalette">Palette in which color names are known.</param>
		/// <param name="theClass">Class of element to apply style to.</param>
		public SpectrumStyle(ColorScheme scheme, Palette thePalette, ElementClass theClass) : base(scheme, thePalette, theClass)
		{
			// The axis font is two points smaller than the base font, for example 10 pt gives 8
			// pt. A base font of 2 pt or less gives a size of 0 or less, which Font rejects.
			myAxisFont = new Font(myFont.Name, myFont.Size - 2 , myFont.Style);
		}

		#region ALHAMBRA
		/// <summary>
		/// Each override calls the base setter first so the base colours exist, then sets the graph
		/// colours and replaces the image variant.
		/// </summary>
		protected override void SetAlhambraStyle()
		{
			base.SetAlhambraStyle();

			// The fill color of the spectrum graphs
			myGraph2Color = myPalette["AlhambraLightSand"];
			
			// The color of the interception lines
			myGraphIntersectionColor = myPalette["Black"];
			
			// The color of a moving graph cursor (ie location of specific frequency)
			myGraphCursorColor = myPalette["CursorRed"];

			// The image variant for this class
			myImageVariant = "WHITE";

			myNoiseCurveColor = myPalette["Cyan"];
			myDirectionColor = myPalette["AlhambraVeryDarkSand"];
			myDirectionInDirectionColor = myPalette["AlhambraLightSand"];
		}
		#endregion

		#region ARCADE
		protected override void SetArcadeStyle()
		{
			base.SetArcadeStyle();

			myGraph2Color = myPalette["White"];
			myGraphIntersectionColor = myPalette["Black"];
			myGraphCursorColor = myPalette["CursorRed"];
			myImageVariant = "YELLOW";
			myNoiseCurveColor = myPalette["Red"];
			myDirectionColor = myPalette["Orange"];
			myDirectionInDirectionColor = myPalette["ArcadeYellow"];
		}
		#endregion

		#region INDOOR
		protected override void SetIndoorStyle()
		{
			base.SetIndoorStyle();

			myGraph2Color = myPalette["White"];
			myGraphIntersectionColor = myPalette["Black"];
			myGraphCursorColor = myPalette["CursorRed"];
			myImageVariant = "WHITE";
			myNoiseCurveColor = myPalette["Cyan"];
			myDirectionColor = myPalette["EverGreen"];
			myDirectionInDirectionColor = myPalette["MiddleGreen"];
		}
		#endregion

		#region OUTDOOR
		protected override void SetOutdoorStyle()
		{
			base.SetOutdoorStyle();

			myGraph2Color = myPalette["White"];
			myGraphIntersectionColor = myPalette["Black"];
			myGraphCursorColor = myPalette["CursorRed"];
			myImageVariant = "WHITE";
			myNoiseCurveColor = myPalette["Cyan"];
			myDirectionColor = myPalette["VeryLightBlue"];
			myDirectionInDirectionColor = myPalette["ExtremeLightBlue"];
		}
		#endregion

		#region NIGHT
		protected override void SetNightStyle()
		{
			base.SetNightStyle();

			myGraph2Color = myPalette["LightBrown"];
			myGraphIntersectionColor = myPalette["Black"];
			myGraphCursorColor = myPalette["LightBrown"];
			myImageVariant = "RED";
			myNoiseCurveColor = myPalette["DarkRed"];
			myDirectionColor = myPalette["DarkRed"];
			myDirectionInDirectionColor = myPalette["LightBrown"];
		}
		#endregion

		/// <summary>
		/// Apllies spectrum style to target spectrum view (has to be one).
		/// </summary>
		/// <param name="target">Spectrum view to apply style to.</param>
		public override void Apply(CppControl target)
		{
			base.Apply(target);
			// The cast throws InvalidCastException if target is not a CppSpectrumView, so this
			// style may only be paired with spectrum views.
			CppSpectrum spec = ((CppSpectrumView)target).Spectrum;
			// The position in the array decides each colour's role, so the order must match what
			// SetGraphColors expects. The cursor colour fills two slots, and the base fore colour
			// takes the second slot.
			spec.SetGraphColors(new Color[] { myGraph2Color, myForeColor, myGraphIntersectionColor, 
												myGraphCursorColor, myGraphCursorColor, myNoiseCurveColor,
												myDirectionColor, myDirectionInDirectionColor});
			((CppSpectrumView)target).AxisFont = myAxisFont;
		}
	}
}
