/*
 * Styles the single-column measurement list: each color-scheme override runs the base Style setup,
 * then picks activated colors from the palette by name and sets the image variant. Apply runs the
 * base Apply, casts the target to CppMeasurementList to set its current back and fore colors, and
 * sets ImageVariant through the CppControl itself, so only the color steps need the specific list
 * type.
 */
using System.Drawing;
using PRIROLOR.BasicEnv.Presentation;

namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// Implements the style for the CppMeasurementList.
    /// </summary>
    public class MeasurementListStyle : Style
    {
        /// <summary>
        /// The scheme methods fill these from myPalette by name; for example, SetNightStyle picks
        /// Black as the back color and NightDarkBlue as the fore color.
        /// </summary>
        protected Color myActivatedForeColor;
        protected Color myActivatedBackColor;
        protected Color myActivatedActiveElementBorderColor;

        public MeasurementListStyle(ColorScheme scheme, Palette thePalette, ElementClass theClass)
            : base(scheme, thePalette, theClass)
        {
        }
        #region abstract implementations
        protected override void SetAlhambraStyle()
        {
            base.SetAlhambraStyle();
            myActivatedBackColor = myPalette["DarkRed"];
            myActivatedForeColor = myPalette["White"];
            myActivatedActiveElementBorderColor = myPalette["Red"];
            // Every scheme in this class sets the same WHITE variant, after the base call, so it
            // replaces any variant the base set.
            this.myImageVariant = "WHITE";
        }
        protected override void SetArcadeStyle()
        {
            base.SetArcadeStyle();
            myActivatedBackColor = myPalette["ArcadeBlue"];
            myActivatedForeColor = myPalette["White"];
            myActivatedActiveElementBorderColor = myPalette["Red"];
            this.myImageVariant = "WHITE";
        }
        protected override void SetIndoorStyle()
        {
            base.SetIndoorStyle();
            myActivatedBackColor = myPalette["DarkGreen"];
            myActivatedForeColor = myPalette["White"];
            myActivatedActiveElementBorderColor = myPalette["Red"];
            this.myImageVariant = "WHITE";
        }
        protected override void SetNightStyle()
        {
            base.SetNightStyle();
            // Night and Outdoor both use a Black activated background; Night pairs it with
            // NightDarkBlue text instead of White.
            myActivatedBackColor = myPalette["Black"];
            myActivatedForeColor = myPalette["NightDarkBlue"];
            myActivatedActiveElementBorderColor = myPalette["NotSoDarkBlue"];
            this.myImageVariant = "WHITE";
        }
        protected override void SetOutdoorStyle()
        {
            base.SetOutdoorStyle();
            myActivatedBackColor = myPalette["Black"];
            myActivatedForeColor = myPalette["White"];
            myActivatedActiveElementBorderColor = myPalette["Black"];
            this.myImageVariant = "WHITE";
        }

        #endregion // abstract

        /// <summary>
        /// Apply to style to a CppControl.
        /// Title of the style: Use ImageVariant "WHITE" (Outdoor) for automatically selecting the correct image for OK and Cancel buttons
        /// </summary>
        public override void Apply(CppControl target)
        {
            base.Apply(target);
            ((CppMeasurementList)target).CurrentBackColor = myActivatedBackColor;
            ((CppMeasurementList)target).CurrentForeColor = myActivatedForeColor;
            // ImageVariant is a CppControl member and needs no cast; the casts above are what tie
            // Apply to CppMeasurementList.
            target.ImageVariant = myImageVariant;
        }
    }
}
