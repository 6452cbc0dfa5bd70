/*
 * Creates the seven saved parameters of one FFT tolerance window: check switch, value kind,
 * caption, upper and lower level limits in dB, and upper and lower frequency limits in Hz. The
 * window number picks the group id and is appended to every parameter name. Each parameter is
 * localized under the name without the number, so all windows share one set of texts. The name
 * stems come from ToleranceWindowConfigParameterGroup.
 */
using System;

using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    /// <summary>
    /// Saved setup of one FFT tolerance window (1 to 10), GroupIds 40 to 49, Version 0: whether it
    /// is checked, its value (peak or sum), caption, level limits and frequency range. The names
    /// carry the window number, e.g. "ToleranceCheck3".
    /// </summary>
    public class FFTToleranceWindowParameterGroup : ModelParameterGroup, IDisposable
    {
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        public FFTToleranceWindowParameterGroup(ILocalizationManager lm, int windowNumber)
            : base(lm)
        {
            // windowNumber is 1-based: window 3 gives FFTToleranceWindowParameterGroupId1 + 2 and
            // names such as "ToleranceValue3". No range check is made, so window 0 would get the
            // id just below the first one.
            GroupId = (int)ParameterGroupId.FFTToleranceWindowParameterGroupId1 + windowNumber - 1;
            Version = 0;
            string suffix = windowNumber.ToString();

            IParameter parameter = ParameterFactory.CreateScalarParameter(ToleranceWindowConfigParameterGroup.ToleranceCheckName + suffix,
                ParameterDataType.Enum, new object[] { ToleranceCheck.On, ToleranceCheck.Off });
            // A new window starts unchecked (Off), with value Peak and an empty caption.
            parameter.DefaultValue = ToleranceCheck.Off;
            lm.Localize(parameter, ToleranceWindowConfigParameterGroup.ToleranceCheckName);
            Parameters.Add(parameter);

            parameter = ParameterFactory.CreateScalarParameter(ToleranceWindowConfigParameterGroup.ToleranceValueName + suffix,
                ParameterDataType.Enum, new object[] { ToleranceValue.Peak, ToleranceValue.Sum });
            parameter.DefaultValue = ToleranceValue.Peak;
            lm.Localize(parameter, ToleranceWindowConfigParameterGroup.ToleranceValueName);
            Parameters.Add(parameter);

            parameter = ParameterFactory.CreateScalarParameter(ToleranceWindowConfigParameterGroup.ToleranceCaptionName + suffix, ParameterDataType.String);
            parameter.DefaultValue = "";
            lm.Localize(parameter, ToleranceWindowConfigParameterGroup.ToleranceCaptionName);
            Parameters.Add(parameter);

            parameter = ParameterFactory.CreateScalarParameter(ToleranceWindowConfigParameterGroup.ToleranceWindowUpperLimitName + suffix, ParameterDataType.Double);
            parameter.Unit = ModelUnits.UnitdB;
            parameter.UnitOutput = ModelUnits.UnitdB;
            // The level limits default to the span from 0 dB up to 140 dB.
            parameter.DefaultValue = 140.0;
            lm.Localize(parameter, ToleranceWindowConfigParameterGroup.ToleranceWindowUpperLimitName);
            Parameters.Add(parameter);

            parameter = ParameterFactory.CreateScalarParameter(ToleranceWindowConfigParameterGroup.ToleranceWindowLowerLimitName + suffix, ParameterDataType.Double);
            parameter.Unit = ModelUnits.UnitdB;
            parameter.UnitOutput = ModelUnits.UnitdB;
            parameter.DefaultValue = 0.0;
            lm.Localize(parameter, ToleranceWindowConfigParameterGroup.ToleranceWindowLowerLimitName);
            Parameters.Add(parameter);

            parameter = ParameterFactory.CreateScalarParameter(ToleranceWindowConfigParameterGroup.ToleranceFreqRangeUpperLimitName + suffix, ParameterDataType.Single);
            parameter.Unit = ModelUnits.UnitHz;
            parameter.UnitOutput = ModelUnits.UnitHz;
            // The f suffix makes the default a float, matching ParameterDataType.Single; the
            // default frequency range is 0 Hz to 20000 Hz.
            parameter.DefaultValue = 20000.0f;
            lm.Localize(parameter, ToleranceWindowConfigParameterGroup.ToleranceFreqRangeUpperLimitName);
            Parameters.Add(parameter);

            parameter = ParameterFactory.CreateScalarParameter(ToleranceWindowConfigParameterGroup.ToleranceFreqRangeLowerLimitName + suffix, ParameterDataType.Single);
            parameter.Unit = ModelUnits.UnitHz;
            parameter.UnitOutput = ModelUnits.UnitHz;
            parameter.DefaultValue = 0.0f;
            lm.Localize(parameter, ToleranceWindowConfigParameterGroup.ToleranceFreqRangeLowerLimitName);
            Parameters.Add(parameter);
        }

        protected override void SetupLoaded(int savedVersion)
        {
        }

        ~FFTToleranceWindowParameterGroup()
        {
            Dispose(false);
        }
    }
}
