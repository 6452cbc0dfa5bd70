/*
 * Sets a link colour and an image variant name for each scheme on login panels, after the base
 * values. Apply adds only the link colour, and only when the target is a CppLoginPanel. Other
 * controls get the base styling alone.
 */
using System.Drawing;
using PRIROLOR.BasicEnv.Presentation;

namespace PRIROLOR.BasicEnv.Application
{
    public class LoginPanelStyle : Style
    {
        protected Color myLinkColor;

        public LoginPanelStyle(ColorScheme scheme, Palette thePalette, ElementClass theClass) :
            base(scheme, thePalette, theClass)
        {

        }

        protected override void SetAlhambraStyle()
        {
            base.SetAlhambraStyle();
            myLinkColor = myPalette["Blue"];
            // The image variant name replaces the one the base setter chose. Alhambra and Arcade
            // share YELLOW, while Indoor, Night and Outdoor each use a different name.
            myImageVariant = "YELLOW";
        }
        protected override void SetArcadeStyle()
        {
            base.SetArcadeStyle();
            myLinkColor = myPalette["Blue"];
            myImageVariant = "YELLOW";
        }
        protected override void SetIndoorStyle()
        {
            base.SetIndoorStyle();
            myLinkColor = myPalette["Blue"];
            myImageVariant = "GREEN";
        }
        protected override void SetNightStyle()
        {
            base.SetNightStyle();
            myLinkColor = myPalette["DarkRed"];
            myImageVariant = "BLUE";
        }
        protected override void SetOutdoorStyle()
        {
            base.SetOutdoorStyle();
            myLinkColor = myPalette["Blue"];
            myImageVariant = "WHITE";
        }

        override public void Apply(CppControl target)
        {
            base.Apply(target);
            // The is check means a non-login control is accepted and just skips the link colour.
            if (target is CppLoginPanel)
            {
                ((CppLoginPanel)target).LinkColor = myLinkColor;
            }
        }
    }
}
