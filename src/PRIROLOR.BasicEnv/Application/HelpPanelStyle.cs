/*
 * Adds a link colour to the base help panel style. The colour is blue in every scheme except
 * Night, which uses dark red. Apply runs the base step and then sets LinkColor on the target,
 * which must be a CppHelpPanel.
 */
using System.Drawing;
using PRIROLOR.BasicEnv.Presentation;

namespace PRIROLOR.BasicEnv.Application
{
    public class HelpPanelStyle : Style
    {
        protected Color myLinkColor;

        public HelpPanelStyle(ColorScheme scheme, Palette thePalette, ElementClass theClass)
            : base(scheme, thePalette, theClass)
        {

        }

        protected override void SetAlhambraStyle()
        {
            base.SetAlhambraStyle();
            myLinkColor = myPalette["Blue"];
        }
        protected override void SetArcadeStyle()
        {
            base.SetArcadeStyle();
            myLinkColor = myPalette["Blue"];
        }
        protected override void SetIndoorStyle()
        {
            base.SetIndoorStyle();
            myLinkColor = myPalette["Blue"];
        }
        protected override void SetNightStyle()
        {
            base.SetNightStyle();
            myLinkColor = myPalette["DarkRed"];
        }
        protected override void SetOutdoorStyle()
        {
            base.SetOutdoorStyle();
            myLinkColor = myPalette["Blue"];
        }

        override public void Apply(CppControl target)
        {
            // The cast is direct, so this style can only be applied to CppHelpPanel instances.
            // Anything else throws after the base styling.
            base.Apply(target);
            ((CppHelpPanel)target).LinkColor = myLinkColor;
        }
    }
}
