/*
 * Styles dual bar graph panels in the same way as the single bar graph style. It uses one bar
 * colour per scheme and an axis font two size units below the main font, and Apply pushes both
 * onto a CppDualBarGraphPanel after the base step.
 */
using System.Windows.Forms;
using System.Drawing;
using System.CodeDom.Compiler;
using Microsoft.CSharp;
using PRIROLOR.BasicEnv.Presentation;

namespace PRIROLOR.BasicEnv.Application
{
    public class DualBarGraphStyle : Style
    {
        protected Font myAxisFont;
        protected Color myBarColor;

        public DualBarGraphStyle(ColorScheme scheme, Palette thePalette, ElementClass theClass) :
            base(scheme, thePalette, theClass)
        {
            // This needs myFont to be set by the base constructor. For example, size 12 becomes
            // 10, and a main font of size 2 or smaller would make this Font constructor throw.
            myAxisFont = new Font(myFont.Name, myFont.Size - 2f, myFont.Style);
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
        /// A direct cast, so any other control type throws after base.Apply has run.
        /// </summary>
        override public void Apply(CppControl target)
        {
            base.Apply(target);
            ((CppDualBarGraphPanel)target).AxisFont = myAxisFont; 
            ((CppDualBarGraphPanel)target).BarColor = myBarColor;
        }
    }
}
