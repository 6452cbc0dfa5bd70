/*
 * Builds four tone-assessment parameters: an off/on status switch, a choice between two standards,
 * a seek criterion as a Double, and a generator gain as a Single, the last two in dB. Each is
 * created, in one case given a default, and passed to Add. Add localizes it under its own name and
 * appends it to Parameters, so list order is creation order.
 */
using System;

using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    /// <summary>
    /// Saved FFT tone assessment setup, GroupId 27, Version 0: the assessment switch, its standard,
    /// the tone seek criterion and the tone generator gain (dB).
    /// </summary>
    public class ToneAssessmentParameterGroup : ModelParameterGroup, IDisposable
    {
        public const string ToneAssessmentStatusName = "ToneAssessmentStatus";
        public const string ToneStandardName = "ToneStandard";
        public const string ToneSeekCriterionName = "ToneSeekCriterion";
        public const string GainName = "Gain";

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        public ToneAssessmentParameterGroup(ILocalizationManager lm)
            : base(lm)
        {
            GroupId = (int)ParameterGroupId.ToneAssessmentParameterGroupId;
            Version = 0;
            IParameter parameter = null;

            parameter = ParameterFactory.CreateScalarParameter(ToneAssessmentStatusName, ParameterDataType.Enum, new object[] {
                ToneAssessmentState.Off, ToneAssessmentState.On });
            parameter.DefaultValue = ToneAssessmentState.Off;
            Add(parameter);

            // Only the status switch gets a default in this constructor. The standard, seek
            // criterion and gain are added with no DefaultValue and no value range.
            parameter = ParameterFactory.CreateScalarParameter(ToneStandardName, ParameterDataType.Enum, new object[] {
                ToneStandard.ISO, ToneStandard.DS });
            Add(parameter);

            parameter = ParameterFactory.CreateScalarParameter(ToneSeekCriterionName, ParameterDataType.Double);
            parameter.Unit = ModelUnits.UnitdB;
            parameter.UnitOutput = ModelUnits.UnitdB;
            Add(parameter);

            // The gain is a Single while the seek criterion is a Double, although both are in dB,
            // so the two differ in numeric type and precision.
            parameter = ParameterFactory.CreateScalarParameter(GainName, ParameterDataType.Single);
            parameter.Unit = ModelUnits.UnitdB;
            parameter.UnitOutput = ModelUnits.UnitdB;
            Add(parameter);
        }

        private void Add(IParameter parameter)
        {
            lm.Localize(parameter, parameter.Name);
            Parameters.Add(parameter);
        }

        protected override void SetupLoaded(int savedVersion)
        {
        }

        ~ToneAssessmentParameterGroup()
        {
            Dispose(false);
        }
    }
}
