/*
 * Defines the measurement-control setup group (id 24) with eight parameters. They cover
 * measurement mode, averaging type and count, signal and window type, two averaging times, and
 * auto-save. The constructor fills Parameters only when a localization manager is supplied. Each
 * parameter is created by ParameterFactory, localized under its own name, and given a default and
 * sometimes an enabled state. The version ends at 1, and SetupLoaded ignores the saved version it
 * is given.
 */
using PRIROLOR.Platform.Utility;
using System;

namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// MeasurementControlGroup attributes
    /// </summary>
    public class MeasurementControlParameterGroup : ModelParameterGroup
    {
        public const string MeasurementModeName = "MeasurementMode";
        public const string AveragingTypeName = "AveragingType";
        public const string NumberOfAverageSpectraName = "NumberOfAverageSpectra";
        public const string SignalTypeName = "SignalType";
        public const string WindowTypeName = "WindowType";
        public const string AveragingTimeName = "AveragingTime";
        public const string TotalAveragingTimeName = "TotalAveragingTime";
        public const string AutoSaveMeasurementName = "AutoSaveMeasurement";

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        /// <summary>
        /// With a null lm nothing is set here: Parameters stays empty and GroupId and Version keep
        /// whatever the base class gave them.
        /// </summary>
        public MeasurementControlParameterGroup(ILocalizationManager lm)
            : base(lm)
        {
            if (lm != null)
            {
                GroupId = 24;
                Version = 0;

                IParameter param = null;

                // measurement mode
                param = ParameterFactory.CreateScalarParameter(MeasurementModeName, ParameterDataType.Enum,
                        new object[] { MeasMode.Manual, MeasMode.Triggered });
                lm.Localize(param, param.Name);
                param.Enabled = true;
                param.DefaultValue = MeasMode.Manual;
                Parameters.Add(param);

                // averaging type
                param = ParameterFactory.CreateScalarParameter(AveragingTypeName, ParameterDataType.Enum,
                        new object[] { AveragingType.Linear, AveragingType.Exponential });
                lm.Localize(param, param.Name);
                param.Enabled = true;
                param.DefaultValue = AveragingType.Exponential;
                Parameters.Add(param);

                // Number Of Average Spectra
                param = ParameterFactory.CreateScalarParameter(NumberOfAverageSpectraName, ParameterDataType.Int32, 0x000000, 0x7fffff);
                // Turns off localization on the value domain before the parameter itself is
                // localized.
                param.ValueDomain.EnableLocalization = false;
                lm.Localize(param, param.Name);
                param.Enabled = true;
                param.DefaultValue = 10;
                Parameters.Add(param);

                // signal type
                param = ParameterFactory.CreateScalarParameter(SignalTypeName, ParameterDataType.Enum,
                        new object[] { SignalType.Continuous, SignalType.Transient });
                lm.Localize(param, param.Name);
                // Created disabled, as are AveragingTime and TotalAveragingTime below; the window
                // type gets no explicit Enabled setting.
                param.Enabled = false;
                param.DefaultValue = SignalType.Continuous;
                Parameters.Add(param);

                // window type
                param = ParameterFactory.CreateScalarParameter(WindowTypeName, ParameterDataType.Enum,
                        new object[] { WindowType.Hanning, WindowType.Rectangular });
                lm.Localize(param, param.Name);
                param.DefaultValue = WindowType.Hanning;
                Parameters.Add(param);

                // averaging time
                param = ParameterFactory.CreateScalarParameter(AveragingTimeName, ParameterDataType.TimeSpan);
                // TimeSpan parameters have no value list; they start at zero.
                param.DefaultValue = TimeSpan.Zero;
                lm.Localize(param, param.Name);
                param.Enabled = false;
                Parameters.Add(param);
                
                // Total avaraging time
                param = ParameterFactory.CreateScalarParameter(TotalAveragingTimeName, ParameterDataType.TimeSpan);
                param.DefaultValue = TimeSpan.Zero;
                lm.Localize(param, param.Name);
                param.Enabled = false;
                Parameters.Add(param);

                // The version goes from 0 to 1 just before the auto-save parameter is added, so
                // the group reports version 1 once it holds all eight parameters.
                Version = 1;
                param = ParameterFactory.CreateScalarParameter(AutoSaveMeasurementName, ParameterDataType.Enum,
                        new object[] { AutoSaveMeasurement.Off, AutoSaveMeasurement.On });
                param.DefaultValue = AutoSaveMeasurement.Off;
                lm.Localize(param, param.Name);
                param.Enabled = true;
                Parameters.Add(param);

            }
        }

        /// <summary>
        /// savedVersion is not examined, so setups saved at version 0 and 1 load the same way.
        /// </summary>
        protected override void SetupLoaded(int savedVersion)
        {
        }

        /// <summary>
        /// Finalizer of the standard dispose pattern; it passes false because managed objects must
        /// not be touched during finalization.
        /// </summary>
        ~MeasurementControlParameterGroup()
        {
            Dispose(false);
        }
    }
}
