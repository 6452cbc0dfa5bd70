using System;

using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    /// <summary>
    /// Saved FFT tone-at-cursor setup, GroupId 28, Version 0: whether the tone at the cursor is
    /// assessed, and the frequency of the tone generator at the cursor.
    /// </summary>
    public class ToneAtCursorParameterGroup : ModelParameterGroup, IDisposable
    {
        public const string ToneAtCursorStatusName = "ToneAtCursorStatus";
        public const string ToneGeneratorFrequencyName = "ToneGeneratorFrequency";

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        public ToneAtCursorParameterGroup(ILocalizationManager lm)
            : base(lm)
        {
            GroupId = (int)ParameterGroupId.ToneAtCursorParameterGroupId;
            Version = 0;

            IParameter parameter = ParameterFactory.CreateScalarParameter(ToneAtCursorStatusName, ParameterDataType.Enum, new object[] {
                ToneAtCursorState.Off, ToneAtCursorState.On });
            parameter.DefaultValue = ToneAtCursorState.Off;
            lm.Localize(parameter, parameter.Name);
            Parameters.Add(parameter);

            // The generator frequency follows the cursor of the FFT view (in Hz).
            parameter = ParameterFactory.CreateScalarParameter(ToneGeneratorFrequencyName, ParameterDataType.Single);
            parameter.DefaultValue = 1000.0f;
            parameter.Unit = ModelUnits.UnitHz;
            parameter.UnitOutput = ModelUnits.UnitHz;
            lm.Localize(parameter, parameter.Name);
            Parameters.Add(parameter);
        }

        protected override void SetupLoaded(int savedVersion)
        {
        }

        ~ToneAtCursorParameterGroup()
        {
            Dispose(false);
        }
    }
}
