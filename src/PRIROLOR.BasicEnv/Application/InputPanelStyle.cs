/*
 * Styles the input panels. Each scheme sets an input field background colour and replaces the
 * inherited image variant name. Apply runs the base step and then writes the field colour into
 * whichever of four input panel types the target turns out to be. Targets of other types receive
 * only the base styling.
 */
using System.Drawing;
using PRIROLOR.BasicEnv.Presentation;

namespace PRIROLOR.BasicEnv.Application
{
    public class InputPanelStyle : Style
    {
        protected Color myInputFieldBackColor;

        public InputPanelStyle(ColorScheme scheme, Palette thePalette, ElementClass theClass) :
            base(scheme, thePalette, theClass)
        {

        }

        protected override void SetAlhambraStyle()
        {
            base.SetAlhambraStyle();
            myInputFieldBackColor = myPalette["AlhambraLightSand"];
            // myImageVariant is a base field. Assigning it after the base setter overrides the
            // base choice for this scheme with the name of a black image set.
            myImageVariant = "BLACK";
        }
        protected override void SetArcadeStyle()
        {
            base.SetArcadeStyle();
            myInputFieldBackColor = myPalette["ArcadeRed"];
            myImageVariant = "YELLOW";
        }
        protected override void SetIndoorStyle()
        {
            base.SetIndoorStyle();
            myInputFieldBackColor = myPalette["LightGreen"];
            myImageVariant = "BLACK";
        }
        protected override void SetNightStyle()
        {
            base.SetNightStyle();
            myInputFieldBackColor = myPalette["NightDarkBlue"];
            myImageVariant = "RED";
        }
        protected override void SetOutdoorStyle()
        {
            base.SetOutdoorStyle();
            myInputFieldBackColor = myPalette["White"];
            myImageVariant = "BLACK";
        }

        /// <summary>
        /// The four type checks are separate ifs, not else-ifs. Each matching type gets its
        /// property set, and a non-matching target is skipped without error.
        /// </summary>
        override public void Apply(CppControl target)
        {
            base.Apply(target);
            if (target is CppKeyboardPanel)
            {
                ((CppKeyboardPanel)target).InputBackColor = this.myInputFieldBackColor;
            }
            if (target is CppDigitalInputPanel)
            {
                ((CppDigitalInputPanel)target).InputBackColor = this.myInputFieldBackColor;
            }
            // Number and gain input panels receive the same colour through InputPanelColor instead
            // of InputBackColor.
            if (target is CppNumberInputPanel)
            {
                ((CppNumberInputPanel)target).InputPanelColor = this.myInputFieldBackColor;
            }
            if (target is CppGainInputPanel)
            {
                ((CppGainInputPanel)target).InputPanelColor = this.myInputFieldBackColor;
            }
        }
    }
}
