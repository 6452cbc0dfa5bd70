/*
 * Styles signed bar graph panels with one colour for positive bars and one for negative bars in
 * each scheme, plus a smaller axis font. Apply sets the axis font on the CppSIBarGraphPanel. It
 * then passes the two bar colours to the panel's Blocks graph as a two-element array.
 */
using System.Windows.Forms;
using System.Drawing;
using System.CodeDom.Compiler;
using Microsoft.CSharp;
using PRIROLOR.BasicEnv.Presentation;

namespace PRIROLOR.BasicEnv.Application
{
    public class SIBarGraphStyle : Style
    {
        protected Font myAxisFont;
        protected Color myPositiveBarColor;
        protected Color myNegativeBarColor;

        public SIBarGraphStyle(ColorScheme scheme, Palette thePalette, ElementClass theClass) :
            base(scheme, thePalette, theClass)
        {
            // The axis font is two size units under the main font, for example 14 to 12. A main
            // font size of 2 or below would make this constructor throw.
            myAxisFont = new Font(myFont.Name, myFont.Size - 2f, myFont.Style);
        }

        protected override void SetAlhambraStyle()
        {
            base.SetAlhambraStyle();
            myPositiveBarColor = myPalette["AlhambraLightSand"];
            myNegativeBarColor = myPalette["AlhambraVeryDarkSand"];
        }
        protected override void SetArcadeStyle()
        {
            base.SetArcadeStyle();
            myPositiveBarColor = myPalette["White"];
            myNegativeBarColor = myPalette["Orange"];
        }
        protected override void SetIndoorStyle()
        {
            base.SetIndoorStyle();
            myPositiveBarColor = myPalette["White"];
            myNegativeBarColor = myPalette["EverGreen"];
        }
        protected override void SetNightStyle()
        {
            base.SetNightStyle();
            myPositiveBarColor = myPalette["LightBrown"];
            myNegativeBarColor = myPalette["DarkRed"];
        }
        protected override void SetOutdoorStyle()
        {
            base.SetOutdoorStyle();
            myPositiveBarColor = myPalette["White"];
            myNegativeBarColor = myPalette["VeryLightBlue"];
        }

        override public void Apply(CppControl target)
        {
            base.Apply(target);
            
            ((CppSIBarGraphPanel)target).AxisFont = myAxisFont;
            // The graph object is read from the panel after the cast, so the target must be a
            // CppSIBarGraphPanel. A null Blocks would throw on the next call.
            CppSIBarGraph blocks = ((CppSIBarGraphPanel)target).Blocks;
            
            // The array order is positive colour first and negative colour second. Swapping the
            // elements would swap which colour each field supplies.
            blocks.SetGraphColors(new System.Drawing.Color[] { myPositiveBarColor, myNegativeBarColor });
        }
    }
}
