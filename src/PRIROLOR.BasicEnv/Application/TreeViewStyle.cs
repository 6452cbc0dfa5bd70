/*
 * Styles the tree view. Each scheme setter runs the base setter and then picks a node background
 * and a link colour; Arcade also replaces the inherited image scheme. Apply sets the node and link
 * colours on the target after the base step, and the target must be a CppTreeView2.
 */
using System.Windows.Forms;
using System.Drawing;
using System.CodeDom.Compiler;
using Microsoft.CSharp;
using PRIROLOR.BasicEnv.Presentation;
using PRIROLOR.BasicEnv;

namespace PRIROLOR.BasicEnv.Application
{
    public class TreeViewStyle : Style
    {
        protected Color myNodeBackColor;
        protected Color myLinkColor;


        public TreeViewStyle(ColorScheme scheme, Palette thePalette, ElementClass theClass) :
            base(scheme, thePalette, theClass)
        {
        }

        protected override void SetAlhambraStyle()
        {
            base.SetAlhambraStyle();
            myNodeBackColor = myPalette["AlhambraDarkSand"];
            myLinkColor = myPalette["Blue"];
        }
        protected override void SetArcadeStyle()
        {
            base.SetArcadeStyle();
            myNodeBackColor = myPalette["ArcadeDarkRed"];
            myLinkColor = myPalette["Blue"];
            // Arcade is the only scheme here that overrides the inherited image scheme, setting it
            // to DAY. The other schemes keep whatever the base setter chose.
            myImageScheme = "DAY"; 
        }
        protected override void SetIndoorStyle()
        {
            base.SetIndoorStyle();
            myNodeBackColor = myPalette["MiddleGreen"];
            myLinkColor = myPalette["Blue"];
        }
        protected override void SetNightStyle()
        {
            base.SetNightStyle();
            myNodeBackColor = myPalette["NotSoDarkBlue"];
            // Night is the only scheme whose link colour is not blue.
            myLinkColor = myPalette["DarkRed"];
        }
        protected override void SetOutdoorStyle()
        {
            base.SetOutdoorStyle();
            myNodeBackColor = myPalette["DarkDarkGrey"];
            myLinkColor = myPalette["Blue"];
        }

        /// <summary>
        /// A direct cast, so any target that is not a CppTreeView2 throws InvalidCastException
        /// after the base styling.
        /// </summary>
        override public void Apply(CppControl target)
        {
            base.Apply(target);
            ((CppTreeView2)target).NodeColor = myNodeBackColor;
            ((CppTreeView2)target).LinkColor = myLinkColor;
        }
    }
}
