/*
 * Styles the status and path panels. Each scheme setter runs the base setter and then picks
 * column, link, button and limit-exceedance colours plus a limit-exceedance image scheme name.
 * Apply runs the base step and then tests the target against seven panel types, giving each only
 * the subset of values it uses. A target of none of these types receives just the base styling.
 */
using System.Drawing;
using PRIROLOR.BasicEnv.Presentation;

namespace PRIROLOR.BasicEnv.Application
{
    public class StatusPanelStyle : Style
    {
        protected Color myColumnBackColor;
        protected Color myColumnForeColor;
        protected Color myLinkColor;
        protected int myButtonActiveElementWidth;
        protected Color myButtonActiveElementColor;
        protected Color myButtonColor;
        protected Color myOverloadColor;
        protected Color fftMomentoryLimitExceedenceColor;
        /// <summary>
        /// Holds an image scheme name rather than a colour. It is DAY for Alhambra, Arcade and
        /// Outdoor, INDOOR for Indoor and NIGHT for Night, and it is passed to
        /// LimitExceedanceImageScheme.
        /// </summary>
        protected string mylimitexceedencecolor; 

        public StatusPanelStyle(ColorScheme scheme, Palette thePalette, ElementClass theClass) :
            base(scheme, thePalette, theClass)
        {
            // Set in the constructor body, which runs after the base constructor. No scheme setter
            // in this class writes these two fields, so the width 2 and the red overload colour
            // are the same for every scheme.
            myButtonActiveElementWidth = 2;
            myOverloadColor = myPalette["Red"];
        }

        protected override void SetAlhambraStyle()
        {
            base.SetAlhambraStyle();
            myColumnBackColor = myPalette["Black"];
            myColumnForeColor = myPalette["White"];
            myLinkColor = myPalette["Blue"];
            myButtonColor = myPalette["DarkRed"];
            myButtonActiveElementColor = myPalette["Black"];
            // The momentary limit-exceedance colour is blue in every scheme except Night, which
            // uses yellow.
            fftMomentoryLimitExceedenceColor = myPalette["Blue"];
            mylimitexceedencecolor = "DAY";
        }
        protected override void SetArcadeStyle()
        {
            base.SetArcadeStyle();
            myColumnBackColor = myPalette["Black"];
            myColumnForeColor = myPalette["ArcadeYellow"];
            myLinkColor = myPalette["Blue"];
            myButtonColor = myPalette["DarkRed"];
            myButtonActiveElementColor = myPalette["Black"];
            fftMomentoryLimitExceedenceColor = myPalette["Blue"];
            mylimitexceedencecolor = "DAY";
        }
        protected override void SetIndoorStyle()
        {
            base.SetIndoorStyle();
            myColumnBackColor = myPalette["Black"];
            myColumnForeColor = myPalette["White"];
            myLinkColor = myPalette["Blue"];
            myButtonColor = myPalette["AverageGreen"];
            myButtonActiveElementColor = myPalette["Black"];
            fftMomentoryLimitExceedenceColor = myPalette["Blue"];
            mylimitexceedencecolor = "INDOOR";
        }
        protected override void SetNightStyle()
        {
            base.SetNightStyle();
            myColumnBackColor = myPalette["Black"];
            myColumnForeColor = myPalette["DarkRed"];
            myLinkColor = myPalette["LightBrown"];
            myButtonColor = myPalette["NotSoDarkBlue"];
            myButtonActiveElementColor = myPalette["DarkRed"];
            fftMomentoryLimitExceedenceColor = myPalette["Yellow"];
            mylimitexceedencecolor = "NIGHT";
        }
        protected override void SetOutdoorStyle()
        {
            base.SetOutdoorStyle();
            myColumnBackColor = myPalette["Black"];
            myColumnForeColor = myPalette["White"];
            myLinkColor = myPalette["Blue"];
            myButtonColor = myPalette["SuperDarkGrey"];
            myButtonActiveElementColor = myPalette["Black"];
            fftMomentoryLimitExceedenceColor = myPalette["Blue"];
            mylimitexceedencecolor = "DAY";
        }

        /// <summary>
        /// The type checks are independent ifs, so every matching branch runs and no branch casts a
        /// target of the wrong type.
        /// </summary>
        override public void Apply(CppControl target)
        {
            base.Apply(target);
            // Only the main status panel receives the overload colour, the momentary
            // limit-exceedance colour and the link colour alongside the button settings.
            if (target is CppStatusPanel)
            {
                ((CppStatusPanel)target).ButtonColor = myButtonColor;
                ((CppStatusPanel)target).ButtonActiveElementWidth = myButtonActiveElementWidth;
                ((CppStatusPanel)target).ButtonActiveElementColor = myButtonActiveElementColor;
                ((CppStatusPanel)target).OverloadColor = myOverloadColor;
                ((CppStatusPanel)target).FFTMomentoryLimitExceedenceColor = this.fftMomentoryLimitExceedenceColor;  
                ((CppStatusPanel)target).LimitExceedanceImageScheme = mylimitexceedencecolor; 
                ((CppStatusPanel)target).LinkColor = myLinkColor; 
            }
            // The file, annotations, calibration history and template path panels all take just
            // the column back and fore colours.
            if (target is CppFileExplorerPathPanel)
            {
                ((CppFileExplorerPathPanel)target).ColumnBackColor = myColumnBackColor;
                ((CppFileExplorerPathPanel)target).ColumnForeColor = myColumnForeColor;
            }
            if (target is CppAnnotationsExplorerPathPanel)
            {
                ((CppAnnotationsExplorerPathPanel)target).ColumnBackColor = myColumnBackColor;
                ((CppAnnotationsExplorerPathPanel)target).ColumnForeColor = myColumnForeColor;
            }
            if (target is CppCalibrationHistoryStatusPanel)
            {
                ((CppCalibrationHistoryStatusPanel)target).ColumnBackColor = myColumnBackColor;
                ((CppCalibrationHistoryStatusPanel)target).ColumnForeColor = myColumnForeColor;
            }
            if (target is CppHelpStatusPanel)
            {
                ((CppHelpStatusPanel)target).LinkColor = myLinkColor;
            }
            // The viewer status panel shares the button settings and limit-exceedance image scheme
            // with the main status panel but not its colours for overload, limits or links.
            if (target is CppViewerStatusPanel)
            {
                ((CppViewerStatusPanel)target).ButtonColor = myButtonColor;
                ((CppViewerStatusPanel)target).ButtonActiveElementWidth = myButtonActiveElementWidth;
                ((CppViewerStatusPanel)target).ButtonActiveElementColor = myButtonActiveElementColor;
                ((CppViewerStatusPanel)target).LimitExceedanceImageScheme = mylimitexceedencecolor;   
            }
            if (target is CppTemplateExplorerPathPanel)
            {
                ((CppTemplateExplorerPathPanel)target).ColumnBackColor = myColumnBackColor;
                ((CppTemplateExplorerPathPanel)target).ColumnForeColor = myColumnForeColor;
            }
        }
    }
}
