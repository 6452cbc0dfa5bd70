/*
 * Builds one group of four parameters (check, caption, upper limit and lower limit) for the single
 * value named by singleValueName. The argument selects the GroupId through a switch and is also
 * appended to every parameter name. Localization uses the unsuffixed names from
 * ToleranceWindowConfigParameterGroup, so all six groups show the same texts. The two RPM values
 * get RPM units and an upper default of 10000; the sound levels get dB and 140.
 */
using System;

using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    /// <summary>
    /// Saved tolerance window of one single value of the FFT template (LAeq, LBeq, LAF, LBF, RPM or
    /// InstRPM), GroupIds 51 to 56, Version 0: whether it is checked, its caption and its limits (in
    /// dB, or in RPM for the two RPM values). The names carry the value name, e.g. "ToleranceCheckLAeq".
    /// </summary>
    public class ToleranceWindowSingleValueParameterGroup : ModelParameterGroup, IDisposable
    {
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        public ToleranceWindowSingleValueParameterGroup(ILocalizationManager lm, string singleValueName)
            : base(lm)
        {
            // Matching is exact and case-sensitive. Any other string, including null, falls to the
            // default case and throws ArgumentOutOfRangeException before any parameter is built.
            switch (singleValueName)
            {
                case "LAeq":
                    GroupId = (int)ParameterGroupId.ToleranceWindowSingleValueParameterGroupLAeq;
                    break;
                case "LBeq":
                    GroupId = (int)ParameterGroupId.ToleranceWindowSingleValueParameterGroupLBeq;
                    break;
                case "RPM":
                    GroupId = (int)ParameterGroupId.ToleranceWindowSingleValueParameterGroupRPM;
                    break;
                case "LAF":
                    GroupId = (int)ParameterGroupId.ToleranceWindowSingleValueParameterGroupLAF;
                    break;
                case "LBF":
                    GroupId = (int)ParameterGroupId.ToleranceWindowSingleValueParameterGroupLBF;
                    break;
                case "InstRPM":
                    GroupId = (int)ParameterGroupId.ToleranceWindowSingleValueParameterGroupInstRPM;
                    break;
                default:
                    throw new ArgumentOutOfRangeException("singleValueName", singleValueName, "No tolerance window for this value");
            }
            Version = 0;
            // isRpm tests the same strings as the RPM cases of the switch. For "LAF" it is false,
            // so the unit is dB and the upper default is 140.0.
            bool isRpm = singleValueName == "RPM" || singleValueName == "InstRPM";
            IUnit unit = isRpm ? ModelUnits.UnitRPM : ModelUnits.UnitdB;

            // For "LAeq" this creates "ToleranceCheckLAeq" but localizes it with the key
            // "ToleranceCheck". The six groups therefore have distinct parameter names but
            // identical display texts.
            IParameter parameter = ParameterFactory.CreateScalarParameter(ToleranceWindowConfigParameterGroup.ToleranceCheckName + singleValueName,
                ParameterDataType.Enum, new object[] { ToleranceCheck.On, ToleranceCheck.Off });
            parameter.DefaultValue = ToleranceCheck.Off;
            lm.Localize(parameter, ToleranceWindowConfigParameterGroup.ToleranceCheckName);
            Parameters.Add(parameter);

            parameter = ParameterFactory.CreateScalarParameter(ToleranceWindowConfigParameterGroup.ToleranceCaptionName + singleValueName, ParameterDataType.String);
            parameter.DefaultValue = "";
            lm.Localize(parameter, ToleranceWindowConfigParameterGroup.ToleranceCaptionName);
            Parameters.Add(parameter);

            parameter = ParameterFactory.CreateScalarParameter(ToleranceWindowConfigParameterGroup.ToleranceWindowUpperLimitName + singleValueName, ParameterDataType.Double);
            parameter.Unit = unit;
            parameter.UnitOutput = unit;
            // Example: for "InstRPM" the upper default is 10000.0 RPM. The lower default stays 0.0
            // in either unit.
            parameter.DefaultValue = isRpm ? 10000.0 : 140.0;
            lm.Localize(parameter, ToleranceWindowConfigParameterGroup.ToleranceWindowUpperLimitName);
            Parameters.Add(parameter);

            parameter = ParameterFactory.CreateScalarParameter(ToleranceWindowConfigParameterGroup.ToleranceWindowLowerLimitName + singleValueName, ParameterDataType.Double);
            parameter.Unit = unit;
            parameter.UnitOutput = unit;
            parameter.DefaultValue = 0.0;
            lm.Localize(parameter, ToleranceWindowConfigParameterGroup.ToleranceWindowLowerLimitName);
            Parameters.Add(parameter);
        }

        protected override void SetupLoaded(int savedVersion)
        {
        }

        ~ToleranceWindowSingleValueParameterGroup()
        {
            Dispose(false);
        }
    }
}
