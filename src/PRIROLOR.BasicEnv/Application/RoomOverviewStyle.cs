/*
 * Styles the room overview: each color-scheme override runs the base Style setup, then fills four
 * colors from the palette by name. Apply runs the base Apply and copies all four onto the target
 * cast to CppRoomOverview: the activated back, fore and border colors and the move-panel back
 * color. A target of another type makes the cast throw InvalidCastException.
 */
using System.Drawing;
using PRIROLOR.BasicEnv.Presentation;

namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// Implements the style for the CppRoomOverview.
	/// </summary>
	public class RoomOverviewStyle : Style
	{
		protected Color myActivatedForeColor;
		protected Color myActivatedBackColor;
		protected Color myActivatedActiveElementBorderColor;
		/// <summary>
		/// Arcade uses ArcadeBlue both for this color and for the activated back color, so in that
		/// scheme both properties receive the same color.
		/// </summary>
		protected Color myMovePanelBackColor;
    	
		public RoomOverviewStyle(ColorScheme scheme, Palette thePalette, ElementClass theClass) : base(scheme, thePalette, theClass)
		{
		}
    	#region abstract implementations
		protected override void SetAlhambraStyle()
		{
			base.SetAlhambraStyle();
			myActivatedBackColor = myPalette["DarkRed"];
			myActivatedForeColor = myPalette["White"];
			myActivatedActiveElementBorderColor = myPalette["Red"];
			myMovePanelBackColor = myPalette["AlhambraDarkSand"];
		}
		protected override void SetArcadeStyle()
		{
			base.SetArcadeStyle();
			myActivatedBackColor = myPalette["ArcadeBlue"];
			myActivatedForeColor = myPalette["White"];
			myActivatedActiveElementBorderColor = myPalette["Red"];
			myMovePanelBackColor = myPalette["ArcadeBlue"];
		}
		protected override void SetIndoorStyle()
		{
			base.SetIndoorStyle();
			myActivatedBackColor = myPalette["DarkGreen"];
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
			// The base Apply runs first, so the four assignments below overwrite anything it set
			// on the same properties.
			base.Apply(target);
			((CppRoomOverview)target).ActivatedBackColor = myActivatedBackColor;
			((CppRoomOverview)target).ActivatedForeColor = myActivatedForeColor;
			((CppRoomOverview)target).ActivatedActiveElementBorderColor = myActivatedActiveElementBorderColor;
			((CppRoomOverview)target).MovePanelBackColor = myMovePanelBackColor;
		}
	}
}
