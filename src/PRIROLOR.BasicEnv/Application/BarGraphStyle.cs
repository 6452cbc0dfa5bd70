/*
 * Gives bar graph panels a bar colour for each scheme and an axis font that is two size units
 * smaller than the main font. Each scheme setter runs the base setter first and then picks the bar
 * colour from the palette. Apply runs the base step and then pushes the axis font and bar colour
 * onto the target.
 */
using System.Windows.Forms;
using System.Drawing;
using System.CodeDom.Compiler;
using Microsoft.CSharp;
using PRIROLOR.BasicEnv.Presentation;

namespace PRIROLOR.BasicEnv.Application
{
    public class BarGraphStyle : Style
    {
        protected Font myAxisFont;
        protected Color myBarColor;

        public BarGraphStyle(ColorScheme scheme, Palette thePalette, ElementClass theClass) :
            base(scheme, thePalette, theClass)
        {
            // This runs after the base constructor has returned, so myFont must already be set.
            // For example, a size-10 font gives a size-8 axis font, and a size of 2 or less makes
            // the Font constructor throw.
            myAxisFont = new Font(myFont.Name, myFont.Size-2f, myFont.Style);
        }

        protected override void SetAlhambraStyle()
        {
            base.SetAlhambraStyle();
            myBarColor = myPalette["AlhambraYellow"];
        }
        protected override void SetArcadeStyle()
        {
            base.SetArcadeStyle();
            myBarColor = myPalette["ArcadeYellow"];
        }
        protected override void SetIndoorStyle()
        {
            base.SetIndoorStyle();
            myBarColor = myPalette["White"];
        }
        protected override void SetNightStyle()
        {
            base.SetNightStyle();
            myBarColor = myPalette["DarkRed"];
        }
        protected override void SetOutdoorStyle()
        {
            base.SetOutdoorStyle();
            myBarColor = myPalette["White"];
        }

        /// <summary>
        /// The casts are direct, so a target that is not a CppBarGraphPanel throws
        /// InvalidCastException after base.Apply has already styled it.
        /// </summary>
        override public void Apply(CppControl target)
        {
            base.Apply(target);
            ((CppBarGraphPanel)target).AxisFont = myAxisFont; 
            ((CppBarGraphPanel)target).BarColor = myBarColor;
        }
    }
}
