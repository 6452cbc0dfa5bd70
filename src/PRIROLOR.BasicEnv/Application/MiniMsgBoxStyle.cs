/*
 * Styles the minimised pop-up. Each scheme setter runs the base setter, sets the active element
 * width to 2 and picks this class's own back and fore colours. Apply writes those colours onto the
 * target's BackColor and ForeColor after the base step. The target must be a CppPopUpMinimized.
 */
using System.Drawing;
using PRIROLOR.BasicEnv.Presentation;

namespace PRIROLOR.BasicEnv.Application
{
    public class MiniMsgBoxStyle : Style
    {
        /// <summary>
        /// These are kept apart from the inherited back and fore colours, so the minimised pop-up
        /// can differ from the base values without changing them for other uses of this style.
        /// </summary>
        private Color myOwnBackColor;
        private Color myOwnForeColor;

        public MiniMsgBoxStyle(ColorScheme scheme, Palette thePalette, ElementClass theClass) : base(scheme, thePalette, theClass)
        {

        }

        protected override void SetAlhambraStyle()
        {
            base.SetAlhambraStyle();
            myActiveElementWidth = 2;
            // The back colour is light blue in every scheme. Only the fore colour changes: dark
            // red for Alhambra and Night, yellow for Arcade, white for Indoor and Outdoor.
            myOwnBackColor = myPalette["LightBlue"];
            myOwnForeColor = myPalette["AlhambraDarkDarkRed"];
        }

        protected override void SetArcadeStyle()
        {
            base.SetArcadeStyle();
            myActiveElementWidth = 2;
            myOwnBackColor = myPalette["LightBlue"];
            myOwnForeColor = myPalette["ArcadeYellow"];
        }

        protected override void SetIndoorStyle()
        {
            base.SetIndoorStyle();
            myActiveElementWidth = 2;
            myOwnBackColor = myPalette["LightBlue"];
            myOwnForeColor = myPalette["White"];
        }

        protected override void SetNightStyle()
        {
            base.SetNightStyle();
            myActiveElementWidth = 2;
            myOwnBackColor = myPalette["LightBlue"];
            myOwnForeColor = myPalette["DarkRed"];
        }

        protected override void SetOutdoorStyle()
        {
            base.SetOutdoorStyle();
            myActiveElementWidth = 2;
            myOwnBackColor = myPalette["LightBlue"];
            myOwnForeColor = myPalette["White"];
        }

        /// <summary>
        /// These assignments come after base.Apply, so they replace any back or fore colour the
        /// base step gave the control. A non-CppPopUpMinimized target throws at the cast.
        /// </summary>
        public override void Apply(CppControl target)
        {
            base.Apply(target);
            ((CppPopUpMinimized)target).BackColor = myOwnBackColor;
            ((CppPopUpMinimized)target).ForeColor = myOwnForeColor;
        }
    }
}
