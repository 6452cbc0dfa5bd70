/*
 * Styles pop-up message panels. Each scheme setter runs the base setter, widens the active element
 * to 2 and picks title bar back and fore colours. Apply copies the title colours and a title font
 * onto the target after the base step. The target must be a CppPopUpPanel.
 */
using System.Windows.Forms;
using System.Drawing;
using System.CodeDom.Compiler;
using Microsoft.CSharp;
using PRIROLOR.BasicEnv.Presentation;
using PRIROLOR.BasicEnv;

namespace PRIROLOR.BasicEnv.Application
{
    public class MessageBoxStyle : Style
    {
        /// <summary>
        /// Private title settings; only this class's setters and constructor write them.
        /// </summary>
        private Color myTitleBackColor;
        private Color myTitleForeColor;
        private Font myTitleFont;

        public MessageBoxStyle(ColorScheme scheme, Palette thePalette, ElementClass theClass)
            : base(scheme, thePalette, theClass)
        {
            // A new Font with the same name, size and style as myFont. The title matches the body
            // text but holds its own Font object, and myFont must already be set by the base
            // constructor.
            myTitleFont = new Font(myFont.Name, myFont.Size, myFont.Style);
        }
        protected override void SetAlhambraStyle()
        {
            base.SetAlhambraStyle();
            // The width is set after the base setter, so every scheme ends with an active element
            // width of 2 whatever the base chose.
            myActiveElementWidth = 2;
            myTitleBackColor = myPalette["LightBlue"];
            myTitleForeColor = myPalette["White"];
        }
        protected override void SetArcadeStyle()
        {
            base.SetArcadeStyle();
            myActiveElementWidth = 2;
            myTitleBackColor = myPalette["LightBlue"];
            myTitleForeColor = myPalette["White"];
        }
        protected override void SetIndoorStyle()
        {
            base.SetIndoorStyle();
            myActiveElementWidth = 2;
            myTitleBackColor = myPalette["LightBlue"];
            myTitleForeColor = myPalette["White"];
        }
        protected override void SetNightStyle()
        {
            base.SetNightStyle();
            myActiveElementWidth = 2;
            // Night is the only scheme that moves away from the light-blue title with white text,
            // using a dark blue bar with dark red text.
            myTitleBackColor = myPalette["DarkBlue"];
            myTitleForeColor = myPalette["DarkRed"];
        }
        protected override void SetOutdoorStyle()
        {
            base.SetOutdoorStyle();
            myActiveElementWidth = 2;
            myTitleBackColor = myPalette["LightBlue"];
            myTitleForeColor = myPalette["White"];
        }

        /// <summary>
        /// The direct cast throws InvalidCastException for any target that is not a CppPopUpPanel.
        /// </summary>
        override public void Apply(CppControl target)
        {
            base.Apply(target);
            ((CppPopUpPanel)target).TitleBackColor = myTitleBackColor;
            ((CppPopUpPanel)target).TitleForeColor = myTitleForeColor;
            ((CppPopUpPanel)target).TitleFont = myTitleFont;
        }
    }
}
