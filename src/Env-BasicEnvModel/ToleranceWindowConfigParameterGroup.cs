/*
 * Builds ten parameters used while editing a tolerance window: which quantity is checked and which
 * of ten windows is open. The rest are working copies of that window's check switch, peak-or-sum
 * choice, caption, level limits and frequency limits, plus a batch-mode flag. Each parameter is
 * created by ParameterFactory, given a default, localized under its own name and appended to
 * Parameters, so list order follows creation order. Other code finds the parameters through the
 * public name constants. Version 0 with an empty SetupLoaded means saved values are used
 * unchanged.
 */
using System;

using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    /// <summary>
    /// Saved FFT tolerance window editing setup, GroupId 50, Version 0: what the tolerance is
    /// checked for, the window being edited and the working copies of its check, value, caption,
    /// level limits and frequency range. The measurement machine copies them to and from the
    /// per-window groups (FFTToleranceWindowParameterGroup, ToleranceWindowSingleValueParameterGroup).
    /// </summary>
    public class ToleranceWindowConfigParameterGroup : ModelParameterGroup, IDisposable
    {
        /// <summary>
        /// ToleranceWindowSingleValueParameterGroup appends a value name to ToleranceCheckName,
        /// ToleranceCaptionName and the two window limit names, and localizes its parameters with
        /// these bare names. Changing one of these constants therefore changes names and texts in
        /// both groups.
        /// </summary>
        public const string ToleranceForName = "ToleranceFor";
        public const string ToleranceWindowNumberName = "ToleranceWindowNumber";
        public const string ToleranceCheckName = "ToleranceCheck";
        public const string ToleranceValueName = "ToleranceValue";
        public const string ToleranceCaptionName = "ToleranceCaption";
        public const string ToleranceWindowUpperLimitName = "ToleranceWindowUpperLimit";
        public const string ToleranceWindowLowerLimitName = "ToleranceWindowLowerLimit";
        public const string ToleranceFreqRangeUpperLimitName = "ToleranceFreqRangeUpperLimit";
        public const string ToleranceFreqRangeLowerLimitName = "ToleranceFreqRangeLowerLimit";
        public const string ToleranceSetupBatchModeName = "ToleranceSetupBatchMode";

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        public ToleranceWindowConfigParameterGroup(ILocalizationManager lm)
            : base(lm)
        {
            GroupId = (int)ParameterGroupId.ToleranceWindowConfigParameterGroupId;
            Version = 0;

            // Offers seven targets: the FFT spectrum, four sound levels and two RPM values. FFT is
            // the default.
            IParameter parameter = ParameterFactory.CreateScalarParameter(ToleranceForName, ParameterDataType.Enum, new object[] {
                ToleranceFor.FFT, ToleranceFor.LAeq, ToleranceFor.LBeq, ToleranceFor.LAF, ToleranceFor.LBF,
                ToleranceFor.AverageRPM, ToleranceFor.InstantaneousRPM });
            parameter.DefaultValue = ToleranceFor.FFT;
            lm.Localize(parameter, parameter.Name);
            Parameters.Add(parameter);

            // Window1 to Window10 are the only choices, so at most ten windows can be picked for
            // editing.
            parameter = ParameterFactory.CreateScalarParameter(ToleranceWindowNumberName, ParameterDataType.Enum, new object[] {
                ToleranceWindowNumber.Window1, ToleranceWindowNumber.Window2, ToleranceWindowNumber.Window3,
                ToleranceWindowNumber.Window4, ToleranceWindowNumber.Window5, ToleranceWindowNumber.Window6,
                ToleranceWindowNumber.Window7, ToleranceWindowNumber.Window8, ToleranceWindowNumber.Window9,
                ToleranceWindowNumber.Window10 });
            parameter.DefaultValue = ToleranceWindowNumber.Window1;
            lm.Localize(parameter, parameter.Name);
            Parameters.Add(parameter);

            // On is listed first, but the default is Off.
            parameter = ParameterFactory.CreateScalarParameter(ToleranceCheckName, ParameterDataType.Enum, new object[] {
                ToleranceCheck.On, ToleranceCheck.Off });
            parameter.DefaultValue = ToleranceCheck.Off;
            lm.Localize(parameter, parameter.Name);
            Parameters.Add(parameter);

            parameter = ParameterFactory.CreateScalarParameter(ToleranceValueName, ParameterDataType.Enum, new object[] {
                ToleranceValue.Peak, ToleranceValue.Sum });
            parameter.DefaultValue = ToleranceValue.Peak;
            lm.Localize(parameter, parameter.Name);
            Parameters.Add(parameter);

            // The caption defaults to an empty string, and no length limit is set here.
            parameter = ParameterFactory.CreateScalarParameter(ToleranceCaptionName, ParameterDataType.String);
            parameter.DefaultValue = "";
            lm.Localize(parameter, parameter.Name);
            Parameters.Add(parameter);

            // The level limits are in dB until the machine sets the unit of the edited window.
            parameter = ParameterFactory.CreateScalarParameter(ToleranceWindowUpperLimitName, ParameterDataType.Double);
            parameter.Unit = ModelUnits.UnitdB;
            parameter.UnitOutput = ModelUnits.UnitdB;
            parameter.DefaultValue = 140.0;
            lm.Localize(parameter, parameter.Name);
            Parameters.Add(parameter);

            // The defaults of 0 dB and 140 dB put the lower limit below the upper one. Nothing in
            // this constructor keeps that order when values are edited later.
            parameter = ParameterFactory.CreateScalarParameter(ToleranceWindowLowerLimitName, ParameterDataType.Double);
            parameter.Unit = ModelUnits.UnitdB;
            parameter.UnitOutput = ModelUnits.UnitdB;
            parameter.DefaultValue = 0.0;
            lm.Localize(parameter, parameter.Name);
            Parameters.Add(parameter);

            // The frequency range spans the whole FFT range, 0 Hz to 20 kHz.
            parameter = ParameterFactory.CreateScalarParameter(ToleranceFreqRangeUpperLimitName, ParameterDataType.Single);
            parameter.Unit = ModelUnits.UnitHz;
            parameter.UnitOutput = ModelUnits.UnitHz;
            parameter.DefaultValue = 20000.0f;
            lm.Localize(parameter, parameter.Name);
            Parameters.Add(parameter);

            // Like the upper frequency limit, this is a Single parameter with a float default of
            // 0.0f, whereas both level limits are Double.
            parameter = ParameterFactory.CreateScalarParameter(ToleranceFreqRangeLowerLimitName, ParameterDataType.Single);
            parameter.Unit = ModelUnits.UnitHz;
            parameter.UnitOutput = ModelUnits.UnitHz;
            parameter.DefaultValue = 0.0f;
            lm.Localize(parameter, parameter.Name);
            Parameters.Add(parameter);

            // This is the only parameter in the group that also sets UndefinedValue, to false, the
            // same as its default.
            parameter = ParameterFactory.CreateScalarParameter(ToleranceSetupBatchModeName, ParameterDataType.Boolean);
            parameter.DefaultValue = false;
            parameter.UndefinedValue = false;
            lm.Localize(parameter, parameter.Name);
            Parameters.Add(parameter);
        }

        /// <summary>
        /// Empty, so no conversion is applied for any saved version.
        /// </summary>
        protected override void SetupLoaded(int savedVersion)
        {
        }

        ~ToleranceWindowConfigParameterGroup()
        {
            Dispose(false);
        }
    }
}
