using PRIROLOR.Platform.Utility;
using PRIROLOR.Platform.Hardware;
using PRIROLOR.Platform.Data;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    /// <summary>
    /// This class extends the param enable disable in order to disable the
    /// spectrum limit and frequency range parameters depending on the setup.
    /// </summary>
    public class SpectrumLimitParamEnableDisable : ParamEnableDisable
    {
        private IParameter spectrumLimitCheck;
        private IParameter spectrumLimit;
        private IParameter frequencyRangeType;
        private IParameter frequencyRangeLowerLimit;
        private IParameter frequencyRangeUpperLimit;

        public SpectrumLimitParamEnableDisable(IParameterCollection setupParameters) : base(setupParameters) { }

        protected override void Initialize()
        {
            // These lookups use fixed key names, so each must match a key in the setup collection
            // exactly.
            spectrumLimitCheck = setupParameters["SpectrumLimitCheck"];
            spectrumLimit = setupParameters["SpectrumLimit"];
            frequencyRangeType = setupParameters["FrequencyRangeType"];
            frequencyRangeLowerLimit = setupParameters["FrequencyRangeLowerLimit"];
            frequencyRangeUpperLimit = setupParameters["FrequencyRangeUpperLimit"];

            // Only parameters registered here are managed by the enable and disable pass, so a
            // parameter missing from this list would never be locked or unlocked by Conditions.
            enableDisableParameters.Add(spectrumLimitCheck);
            enableDisableParameters.Add(spectrumLimit);
            enableDisableParameters.Add(frequencyRangeType);
            enableDisableParameters.Add(frequencyRangeLowerLimit);
            enableDisableParameters.Add(frequencyRangeUpperLimit);
        }

        protected override void Conditions()
        {
            // When SpectrumLimitCheck is not No, the limit and range type stay editable, and only Auto
            // range type locks the two bounds; No locks all four.
            if ((SpectrumLimitCheck)spectrumLimitCheck.Value != SpectrumLimitCheck.No)
            {
                if ((FrequencyRangeType)frequencyRangeType.Value == FrequencyRangeType.Auto)
                {
                    disableParameters.Add(frequencyRangeLowerLimit);
                    disableParameters.Add(frequencyRangeUpperLimit);
                }
            }
            else
            {
                // SpectrumLimitCheck is never added to the disable list here, so it stays editable
                // and the user can always switch back.
                disableParameters.Add(spectrumLimit);
                disableParameters.Add(frequencyRangeType);
                disableParameters.Add(frequencyRangeLowerLimit);
                disableParameters.Add(frequencyRangeUpperLimit);
            }
        }
    }
}
