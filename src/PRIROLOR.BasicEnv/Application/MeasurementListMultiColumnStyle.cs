/*
 * Styles the multi-column measurement list: each color-scheme override first runs the base Style
 * setup, then looks up activated and move-panel colors in the palette by name. Apply runs the base
 * Apply, then casts the target to CppMeasurementListMultiColumn and copies the activated back and
 * fore colors and the image variant onto it, so the target must be of that type or the cast throws
 * InvalidCastException.
 */
using System.Drawing;
using PRIROLOR.BasicEnv.Presentation;

namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// Implements the style for the CppMeasurementListMultiColumn.
	/// </summary>
	public class MeasurementListMultiColumnStyle : Style
	{
		/// <summary>
		/// These hold Color.Empty, the default for a Color field, until one of the scheme methods
		/// below assigns them.
		/// </summary>
		protected Color myActivatedForeColor;
		protected Color myActivatedBackColor;
		protected Color myActivatedActiveElementBorderColor;
		protected Color myMovePanelBackColor;
    	
		public MeasurementListMultiColumnStyle(ColorScheme scheme, Palette thePalette, ElementClass theClass) : base(scheme, thePalette, theClass)
		{
		}
    	#region abstract implementations
		protected override void SetAlhambraStyle()
		{
			// The base call comes first, so the assignments that follow are the values left in
			// place for the Alhambra scheme.
			base.SetAlhambraStyle();
			myActivatedBackColor = myPalette["Black"];
			myActivatedForeColor = myPalette["White"];
			myActivatedActiveElementBorderColor = myPalette["Red"];
			myMovePanelBackColor = myPalette["AlhambraDarkSand"];
		}
		protected override void SetArcadeStyle()
		{
			base.SetArcadeStyle();
			myActivatedBackColor = myPalette["Black"];
			myActivatedForeColor = myPalette["White"];
			myActivatedActiveElementBorderColor = myPalette["Red"];
			myMovePanelBackColor = myPalette["ArcadeBlue"];
		}
		protected override void SetIndoorStyle()
		{
			base.SetIndoorStyle();
			myActivatedBackColor = myPalette["Black"];
			myActivatedForeColor = myPalette["White"];
			myActivatedActiveElementBorderColor = myPalette["White"];
			myMovePanelBackColor = myPalette["MiddleGreen"];
		}
		protected override void SetNightStyle()
		{
			base.SetNightStyle();
			myActivatedBackColor = myPalette["Black"];
			myActivatedForeColor = myPalette["DarkRed"];
			myActivatedActiveElementBorderColor = myPalette["DarkRed"];
			myMovePanelBackColor = myPalette["NotSoDarkBlue"];
		}
		protected override void SetOutdoorStyle()
		{
			base.SetOutdoorStyle();
			myActivatedBackColor = myPalette["Black"];
			myActivatedForeColor = myPalette["White"];
			myActivatedActiveElementBorderColor = myPalette["Black"];
			myMovePanelBackColor = myPalette["White"];
		}
		
		#endregion // abstract

		public override void Apply(CppControl target)
		{
			base.Apply(target);
			((CppMeasurementListMultiColumn)target).CurrentBackColor = myActivatedBackColor;
			((CppMeasurementListMultiColumn)target).CurrentForeColor = myActivatedForeColor;
      ((CppMeasurementListMultiColumn)target).ImageVariant = myImageVariant;
  	}
	}
}
