/*
 * Defines a model parameter group of five scalar settings for limiting an FFT spectrum. The
 * settings are an upper and a lower frequency bound in Hz, a spectrum limit stored in percent but
 * shown in dB, an Off/On check switch, and a Full/Partial range selector. The constructor creates,
 * localizes and adds each parameter in turn. Only the check switch starts enabled. The finalizer
 * routes to Dispose(false).
 */
using System;
using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Application
{
    public class FFTSpectrumLimitParameterGroup : ModelParameterGroup, IDisposable
    {
        /// <summary>
        /// These names serve both as parameter keys and as the localization keys passed to
        /// Localize.
        /// </summary>
        public const string FrequencyRangeUpperLimitName = "FrequencyRangeUpperLimit";
        public const string FrequencyRangeLowerLimitName = "FrequencyRangeLowerLimit";
        public const string SpectrumLimitName = "SpectrumLimit";
        public const string SpectrumLimitCheckName = "SpectrumLimitCheck";
        public const string FrequencyRangeTypeName = "FrequencyRangeType";

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        public FFTSpectrumLimitParameterGroup(ILocalizationManager lm)
            : base(lm)
        {
            // With a null localization manager, no GroupId, Version or parameters are set, so the
            // group stays empty.
            if (lm != null)
            {
                GroupId = (int)ParameterGroupId.FFTSpectrumLimitParameterGroupId;
                Version = 0;

                IParameter p = null;

                p = ParameterFactory.CreateScalarParameter(FrequencyRangeUpperLimitName, ParameterDataType.Single);
                lm.Localize(p, p.Name);
                p.Enabled = false;
                // Together with the lower limit's default of 0, the default range spans 0 to 20000
                // Hz.
                p.DefaultValue = 20000;
                p.Unit = ModelUnits.UnitHz;
                p.UnitOutput = ModelUnits.UnitHz;
                this.Parameters.Add(p);

                p = ParameterFactory.CreateScalarParameter(FrequencyRangeLowerLimitName, ParameterDataType.Single);
                lm.Localize(p, p.Name);
                p.Enabled = false;
                p.Unit = ModelUnits.UnitHz;
                p.UnitOutput = ModelUnits.UnitHz;
                p.DefaultValue = 0;
                this.Parameters.Add(p);

                p = ParameterFactory.CreateScalarParameter(SpectrumLimitName, ParameterDataType.Int32);
                lm.Localize(p, p.Name);
                p.Enabled = false;
                p.Unit = ModelUnits.UnitPercent;
                // The unit differs from the output unit, so the value is held in percent and
                // presented in dB.
                p.UnitOutput = ModelUnits.UnitdB;
                p.DefaultValue = 0;
                this.Parameters.Add(p);

                // Allowed values are Off and On. This is the only parameter created enabled, and
                // it defaults to Off.
                p = ParameterFactory.CreateScalarParameter(SpectrumLimitCheckName, ParameterDataType.String, SpectrumLimitCheck.Off, SpectrumLimitCheck.On);
                lm.Localize(p, p.Name);
                p.Enabled = true;
                p.DefaultValue = SpectrumLimitCheck.Off;
                this.Parameters.Add(p);

                p = ParameterFactory.CreateScalarParameter(FrequencyRangeTypeName, ParameterDataType.String, FrequencyRangeType.Full, FrequencyRangeType.Partial);
                lm.Localize(p, p.Name);
                p.Enabled = false;
                p.DefaultValue = FrequencyRangeType.Full;
                this.Parameters.Add(p);
            }

        }

        /// <summary>
        /// The body is empty, so a loaded group of any savedVersion is kept with no adjustment.
        /// </summary>
        protected override void SetupLoaded(int savedVersion)
        {
        }

        ~FFTSpectrumLimitParameterGroup()
        {
            // Passes false so that only the base's non-disposing cleanup path runs from the
            // finalizer.
            Dispose(false);
        }
    }
}
