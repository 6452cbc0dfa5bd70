/*
 * Styles scroll bars. Each scheme setter runs the base setter, then overrides the inherited
 * background colour and picks button and handle colours from the palette. Apply runs the base step
 * and then sets the button and handle colours on a CppScrollBar.
 */
using System.Windows.Forms;
using System.Drawing;
using System.CodeDom.Compiler;
using Microsoft.CSharp;
using PRIROLOR.BasicEnv.Presentation;

namespace PRIROLOR.BasicEnv.Application
{
    public class ScrollBarStyle : Style
    {
        protected Color myButtonColor;
        protected Color myHandleColor;

        public ScrollBarStyle(ColorScheme scheme, Palette thePalette, ElementClass theClass) :
            base(scheme, thePalette, theClass)
        { }
        
        protected override void SetAlhambraStyle()
        {
            base.SetAlhambraStyle();
            // myBackColor is inherited. Assigning it after the base setter replaces the base
            // background with the scroll bar's own colour for this scheme.
            myBackColor = myPalette["AlhambraDarkSand"];
            myButtonColor = myPalette["DarkRed"];
            myHandleColor = myPalette["AlhambraDarkDarkRed"];
        }
        protected override void SetArcadeStyle()
        {
            base.SetArcadeStyle();
            myBackColor = myPalette["ArcadeDarkYellow"];
            myButtonColor = myPalette["ArcadeDarkRed"];
            myHandleColor = myPalette["ArcadeDarkDarkRed"];
        }
        protected override void SetIndoorStyle()
        {
            base.SetIndoorStyle();
            myBackColor = myPalette["MiddleGreen"];
            myButtonColor = myPalette["DarkDarkGreen"];
            myHandleColor = myPalette["DarkGreen"];
        }
        protected override void SetNightStyle()
        {
            base.SetNightStyle();
            myBackColor = myPalette["NotSoDarkBlue"];
            myButtonColor = myPalette["Black"];
            myHandleColor = myPalette["NightDarkBlue"];
        }
        protected override void SetOutdoorStyle()
        {
            base.SetOutdoorStyle();
            myBackColor = myPalette["LightGray"];
            myButtonColor = myPalette["SuperDarkGrey"];
            myHandleColor = myPalette["DarkDarkGrey"];
        }

        /// <summary>
        /// A direct cast, so a target that is not a CppScrollBar throws InvalidCastException after
        /// base.Apply.
        /// </summary>
        override public void Apply(CppControl target)
        {
            base.Apply(target);
            ((CppScrollBar)target).ButtonColor = myButtonColor;
            ((CppScrollBar)target).HandleColor = myHandleColor;
        }
    }
}
