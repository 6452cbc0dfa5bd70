using System;

using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    /// <summary>
    /// Saved FFT tone-at-cursor setup, GroupId 28, Version 0: whether the tone at the cursor is
    /// assessed.
    /// </summary>
    public class ToneAtCursorParameterGroup : ModelParameterGroup, IDisposable
    {
        public const string ToneAtCursorStatusName = "ToneAtCursorStatus";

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
