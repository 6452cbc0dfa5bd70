/*
 * Styles enhanced bar graph panels. On top of the base values it sets a bar colour, a reduced-size
 * axis font, and a colour and width for the axis active element in each scheme. Each setter calls
 * the base setter first. Apply then casts the target to CppEnhancedBarGraphPanel and assigns all
 * four values.
 */
using System.Windows.Forms;
using System.Drawing;
using System.CodeDom.Compiler;
using Microsoft.CSharp;
using PRIROLOR.BasicEnv.Presentation;
using PRIROLOR.BasicEnv;

namespace PRIROLOR.BasicEnv.Application
{
    public class EnhancedBarGraphStyle : Style
    {
        protected Font myAxisFont;
        protected Color myBarColor;
        /// <summary>
        /// These two fields are private, so subclasses cannot change the axis active-element look
        /// through them. Only the scheme setters in this class write them.
        /// </summary>
        private Color barGraphAxisActiveElementColor;
        private int barGraphAxisActiveElementWidth; 

        public EnhancedBarGraphStyle(ColorScheme scheme, Palette thePalette, ElementClass theClass) :
            base(scheme, thePalette, theClass)
        {
            // Same derivation as the other bar graph styles: for example, a size-11 main font
            // gives a size-9 axis font.
            myAxisFont = new Font(myFont.Name, myFont.Size - 2f, myFont.Style);
        }

        protected override void SetAlhambraStyle()
        {
            base.SetAlhambraStyle();
            myBarColor = myPalette["AlhambraYellow"];
            barGraphAxisActiveElementColor = myPalette["White"];
            barGraphAxisActiveElementWidth = 1; 
        }
        protected override void SetArcadeStyle()
        {
            base.SetArcadeStyle();
            myBarColor = myPalette["ArcadeYellow"];
            // In Arcade the axis active element takes the same yellow as the bars. Night does the
            // same with dark red.
            barGraphAxisActiveElementColor = myPalette["ArcadeYellow"];
            barGraphAxisActiveElementWidth = 1; 
        }
        protected override void SetIndoorStyle()
        {
            base.SetIndoorStyle();
            myBarColor = myPalette["White"];
            barGraphAxisActiveElementColor = myPalette["White"];
            barGraphAxisActiveElementWidth = 1; 
        }
        protected override void SetNightStyle()
        {
            base.SetNightStyle();
            myBarColor = myPalette["DarkRed"];
            barGraphAxisActiveElementColor = myPalette["DarkRed"];
            barGraphAxisActiveElementWidth = 1; 
        }
        protected override void SetOutdoorStyle()
        {
            base.SetOutdoorStyle();
            myBarColor = myPalette["White"];
            barGraphAxisActiveElementColor = myPalette["White"];
            // Outdoor is the only scheme with an axis active-element width of 2. Every other
            // scheme uses 1.
            barGraphAxisActiveElementWidth = 2; 
        }

        /// <summary>
        /// A target that is not a CppEnhancedBarGraphPanel fails the first cast with
        /// InvalidCastException, and none of the four properties is set.
        /// </summary>
        override public void Apply(CppControl target)
        {
            base.Apply(target);
            ((CppEnhancedBarGraphPanel)target).AxisFont = myAxisFont; 
            ((CppEnhancedBarGraphPanel)target).BarColor = myBarColor;
            ((CppEnhancedBarGraphPanel)target).BarGraphAxisActiveElementColor = barGraphAxisActiveElementColor;
            ((CppEnhancedBarGraphPanel)target).BarGraphAxisActiveElementWidth = barGraphAxisActiveElementWidth; 
        }
    }
}
