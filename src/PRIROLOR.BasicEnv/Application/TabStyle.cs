/*
 * Styles the tabs of a CppViewTabPanel: each color-scheme override runs the base Style setup, then
 * chooses the active tab's back and fore colors and overwrites the inherited active-element color
 * from the palette. Apply runs the base Apply and then sets only the two active-tab colors on the
 * target cast to CppViewTabPanel.
 */
using System.Drawing;
using PRIROLOR.BasicEnv.Presentation;

namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// Implements the stype for the tabs in the CppViewTabPanel.
	/// </summary>
	public class TabStyle : Style
	{
		private Color myActiveTabBackColor;
		private Color myActiveTabForeColor;
    	
		public TabStyle(ColorScheme scheme, Palette thePalette, ElementClass theClass) : base(scheme, thePalette, theClass)
		{
		}
    	#region abstract implementations
		protected override void SetAlhambraStyle()
		{
			base.SetAlhambraStyle();
			myActiveTabBackColor = myPalette["AlhambraLightSand"];
			myActiveTabForeColor = myPalette["Black"];
      // myActiveElementColor is inherited from Style; because it is assigned after the base call,
      // this tab value replaces whatever the base set for the scheme.
      myActiveElementColor = myPalette["DarkRed"];
		}
		protected override void SetArcadeStyle()
		{
			base.SetArcadeStyle();
			myActiveTabBackColor = myPalette["ArcadeRed"];
			myActiveTabForeColor = myPalette["ArcadeYellow"];
      // Here the active-element color matches the active tab's fore color, as it does in every
      // scheme except Alhambra.
      myActiveElementColor = myPalette["ArcadeYellow"];
		}
		protected override void SetIndoorStyle()
		{
			base.SetIndoorStyle();
			myActiveTabBackColor = myPalette["LightGreen"];
			myActiveTabForeColor = myPalette["Black"];
      
      myActiveElementColor = myPalette["Black"];
		}
		protected override void SetNightStyle()
		{
			base.SetNightStyle();
			myActiveTabBackColor = myPalette["NightDarkBlue"];
			myActiveTabForeColor = myPalette["DarkRed"];
      myActiveElementColor = myPalette["DarkRed"];
		}
		protected override void SetOutdoorStyle()
		{
			base.SetOutdoorStyle();
			myActiveTabBackColor = myPalette["White"];
			myActiveTabForeColor = myPalette["Black"];
      myActiveElementColor = myPalette["Black"];
		}
		
		#endregion // abstract

		public override void Apply(CppControl target)
		{
			base.Apply(target);
			((CppViewTabPanel)target).ActiveTabBackColor = myActiveTabBackColor;
			((CppViewTabPanel)target).ActiveTabForeColor = myActiveTabForeColor;

		}
	}
}
