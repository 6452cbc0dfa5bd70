/*
 * Styles the camera view. Each scheme setter calls the base setter and then fills a camera panel
 * colour and the column, link and button colours from the palette. Apply runs the base step, and
 * only when the target is a CppCameraView does it copy the camera panel colour onto it. It also
 * copies the inherited back, fore and active-element colours, the active-element width and the
 * image scheme. Any other control gets only the base styling, with no cast error.
 */
using System.Drawing;
using PRIROLOR.BasicEnv.Presentation;

namespace PRIROLOR.BasicEnv.Application
{
    public class CppCameraViewStyle : Style
    {
        protected Color myColumnBackColor;
        protected Color myColumnForeColor;
        protected Color myLinkColor;
        protected int myButtonActiveElementWidth;
        protected Color myButtonActiveElementColor;
        protected Color myButtonColor;
        protected Color myOverloadColor;
        protected Color fftMomentoryLimitExceedenceColor;
        protected Color cameraPanelColor; 

        public CppCameraViewStyle(ColorScheme scheme, Palette thePalette, ElementClass theClass) :
            base(scheme, thePalette, theClass)
        {
        }

        protected override void SetAlhambraStyle()
        {
            base.SetAlhambraStyle();
            // The camera panel colour is the one value that changes in every scheme. The column
            // back colour is black in all five.
            cameraPanelColor = myPalette["AlhambraLightSand"];
            myColumnBackColor = myPalette["Black"];
            myColumnForeColor = myPalette["White"];
            myLinkColor = myPalette["Blue"];
            myButtonColor = myPalette["DarkRed"];
            myButtonActiveElementColor = myPalette["Black"];
        }
        protected override void SetArcadeStyle()
        {
            base.SetArcadeStyle();
            cameraPanelColor = myPalette["ArcadeRed"];    
            myColumnBackColor = myPalette["Black"];
            myColumnForeColor = myPalette["ArcadeYellow"];
            myLinkColor = myPalette["Blue"];
            myButtonColor = myPalette["DarkRed"];
            myButtonActiveElementColor = myPalette["Black"]; 
        }
        protected override void SetIndoorStyle()
        {
            base.SetIndoorStyle();
            cameraPanelColor = myPalette["LightGreen"];
            myColumnBackColor = myPalette["Black"];
            myColumnForeColor = myPalette["White"];
            myLinkColor = myPalette["Blue"];
            myButtonColor = myPalette["AverageGreen"];
            myButtonActiveElementColor = myPalette["Black"];
        }
        protected override void SetNightStyle()
        {
            base.SetNightStyle();
            // Night keeps the black column background but moves the fore, link, button and
            // active-element colours to the dark palette entries used by the other night styles.
            cameraPanelColor = myPalette["NightDarkBlue"];
            myColumnBackColor = myPalette["Black"];
            myColumnForeColor = myPalette["DarkRed"];
            myLinkColor = myPalette["LightBrown"];
            myButtonColor = myPalette["NotSoDarkBlue"];
            myButtonActiveElementColor = myPalette["DarkRed"];
        }
        protected override void SetOutdoorStyle()
        {
            base.SetOutdoorStyle();
            cameraPanelColor = myPalette["White"];
            myColumnBackColor = myPalette["Black"];
            myColumnForeColor = myPalette["White"];
            myLinkColor = myPalette["Blue"];
            myButtonColor = myPalette["SuperDarkGrey"];
            myButtonActiveElementColor = myPalette["Black"];
        }

        override public void Apply(CppControl target)
        {
            base.Apply(target);
            // The is check turns a wrong target type into a silent no-op instead of an
            // InvalidCastException. These assignments follow base.Apply, so they replace anything
            // that step wrote into the same properties.
            if (target is CppCameraView)
            {
                ((CppCameraView)target).CameraPanelColor = this.cameraPanelColor;
                ((CppCameraView)target).BackColor = myBackColor;
                ((CppCameraView)target).ForeColor = myForeColor;
                ((CppCameraView)target).ActiveElementColor = myActiveElementColor;
                ((CppCameraView)target).ActiveElementWidth = myActiveElementWidth;
                ((CppCameraView)target).ImageScheme = myImageScheme;
            }
        }
    }
}
