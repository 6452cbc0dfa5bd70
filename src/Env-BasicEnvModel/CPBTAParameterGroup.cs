/*
 * Builds the saved group of tone assessment setup parameters: an on/off status, the standard
 * choice, the DM standard choice, the tone adjustment, two ISO band limits and three ISO band
 * criteria. Each parameter is created through ParameterFactory and given its default and unit. The
 * private Add helper then localizes it under its own name and adds it to Parameters. The two band
 * limits choose among all bands of CPBFrequencyList.
 */
using System;

using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    /// <summary>
    /// Saved CPB tone assessment setup, GroupId 33, Version 0. The defaults are the ones the tone
    /// processing restores for its standards (adjustment 5 dB, band limits 125 Hz and 400 Hz, band
    /// criteria 15, 8 and 5 dB, ISO 226 of 2003).
    /// </summary>
    public class CPBTAParameterGroup : ModelParameterGroup, IDisposable
    {
        /// <summary>
        /// These names are the keys that store the parameters and that CPBTAParamEnableDisable uses
        /// to look them up, so renaming one breaks every lookup by that string.
        /// </summary>
        public const string CPBToneAssessmentStatusName = "CPBToneAssessmentStatus";
        public const string CPBToneStandardName = "CPBToneStandard";
        public const string CPBToneDMStandardName = "CPBToneDMStandard";
        public const string ToneAdjustmentName = "ToneAdjustment";
        public const string ISOLowMidFrequencyName = "ISOLowMidFrequency";
        public const string ISOMidHighFrequencyName = "ISOMidHighFrequency";
        public const string ISOLowBandCriteriaName = "ISOLowBandCriteria";
        public const string ISOMidBandCriteriaName = "ISOMidBandCriteria";
        public const string ISOHighBandCriteriaName = "ISOHighBandCriteria";

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        public CPBTAParameterGroup(ILocalizationManager lm, InstrumentTypes instrumentType)
            : base(lm)
        {
            GroupId = (int)ParameterGroupId.CPBTAParameterGroupId;
            Version = 0;
            IParameter parameter = null;

            parameter = ParameterFactory.CreateScalarParameter(CPBToneAssessmentStatusName, ParameterDataType.Enum, new object[] {
                CPBToneAssessmentState.Off, CPBToneAssessmentState.On });
            parameter.DefaultValue = CPBToneAssessmentState.Off;
            Add(parameter);

            // No default is set for the standard, so it can stay undefined;
            // CPBTAParamEnableDisable then applies neither the DM rule nor the other-standard
            // rule.
            parameter = ParameterFactory.CreateScalarParameter(CPBToneStandardName, ParameterDataType.Enum, new object[] {
                CPBToneStandard.ISO, CPBToneStandard.DM });
            Add(parameter);

            parameter = ParameterFactory.CreateScalarParameter(CPBToneDMStandardName, ParameterDataType.Enum, new object[] {
                CPBToneDMStandardISO226.ISO_FreeField, CPBToneDMStandardISO226.ISO_DiffusedField, CPBToneDMStandardISO226.ISO_2003 });
            parameter.DefaultValue = CPBToneDMStandardISO226.ISO_2003;
            Add(parameter);

            parameter = ParameterFactory.CreateScalarParameter(ToneAdjustmentName, ParameterDataType.Double);
            parameter.Unit = ModelUnits.UnitdB;
            parameter.UnitOutput = ModelUnits.UnitdB;
            parameter.DefaultValue = 5.0;
            Add(parameter);

            // Every band of the CPB frequency list, lowest first; the count member is no band.
            object[] frequencies = new object[(int)CPBFrequencyList.NumberOfFrequencies];
            // count ends equal to the array length only when every member except
            // NumberOfFrequencies is one band and that member's value equals the number of bands.
            // Enum.GetValues returns the members sorted by value, which gives the lowest-first
            // order.
            int count = 0;
            foreach (CPBFrequencyList frequency in Enum.GetValues(typeof(CPBFrequencyList)))
            {
                if (frequency != CPBFrequencyList.NumberOfFrequencies)
                {
                    frequencies[count++] = frequency;
                }
            }

            parameter = ParameterFactory.CreateScalarParameter(ISOLowMidFrequencyName, ParameterDataType.Enum, frequencies);
            parameter.DefaultValue = CPBFrequencyList.Hz125;
            Add(parameter);

            // The second limit gets its own shallow copy of the band array, so the two parameters
            // do not share one allowed-values array.
            parameter = ParameterFactory.CreateScalarParameter(ISOMidHighFrequencyName, ParameterDataType.Enum, (object[])frequencies.Clone());
            parameter.DefaultValue = CPBFrequencyList.Hz400;
            Add(parameter);

            AddCriteria(ISOLowBandCriteriaName, 15.0);
            AddCriteria(ISOMidBandCriteriaName, 8.0);
            AddCriteria(ISOHighBandCriteriaName, 5.0);
        }

        /// <summary>
        /// Band criteria are doubles stored and shown in dB; for example,
        /// AddCriteria(ISOMidBandCriteriaName, 8.0) creates ISOMidBandCriteria with a default of 8
        /// dB.
        /// </summary>
        private void AddCriteria(string name, double defaultValue)
        {
            IParameter parameter = ParameterFactory.CreateScalarParameter(name, ParameterDataType.Double);
            parameter.Unit = ModelUnits.UnitdB;
            parameter.UnitOutput = ModelUnits.UnitdB;
            parameter.DefaultValue = defaultValue;
            Add(parameter);
        }

        /// <summary>
        /// Localization uses the full parameter name, so every parameter of this group needs its
        /// own localized text.
        /// </summary>
        private void Add(IParameter parameter)
        {
            lm.Localize(parameter, parameter.Name);
            Parameters.Add(parameter);
        }

        /// <summary>
        /// Nothing is converted after a setup is loaded, whatever savedVersion it was stored with.
        /// </summary>
        protected override void SetupLoaded(int savedVersion)
        {
        }

        /// <summary>
        /// Passes false, the finalizer path of the dispose pattern, to the base cleanup.
        /// </summary>
        ~CPBTAParameterGroup()
        {
            Dispose(false);
        }
    }
}
