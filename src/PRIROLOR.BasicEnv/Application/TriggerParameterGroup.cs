/*
 * Builds parameter group 25 of trigger settings: trigger and spectra counts, enhancement, trigger
 * type, slope, delay, hold-off, full-scale level, internal level, external level and hysteresis.
 * With a null localization manager, nothing is added and GroupId and Version keep the base values.
 * All parameters except FullScaleLevel are created disabled. The three trigger levels carry
 * UserObject flags that tie each one to the internal or the external trigger.
 */
using System;
using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// TriggerGroup attributes
    /// </summary>
    public class TriggerParameterGroup : ModelParameterGroup
    {
        public const string NumberOfTriggersName = "NumberOfTriggers";
        public const string NumberOfSpectraPerTriggerName = "NumberOfSpectraPerTrigger";
        public const string EnhancementName = "Enhancement";
        public const string TriggerTypeName = "TriggerType";
        public const string SlopeName = "Slope";
        public const string DelayName = "Delay";
        public const string HoldOffTimeName = "HoldOffTime";
        public const string FullScaleLevelName = "FullScaleLevel";
        public const string LevelName = "Level";
        public const string ExternalLevelName = "ExternalLevel";
        /// <summary>
        /// This string is both the parameter name and the localization key, so it must stay as
        /// written to match existing lookups.
        /// </summary>
        public const string HysterisisName = "Hysterisis";

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        public TriggerParameterGroup(ILocalizationManager lm)
            : base(lm)
        {
            // A null lm skips the whole setup instead of failing on the first Localize call.
            if (lm != null)
            {
                GroupId = 25;
                Version = 0;

                IParameter param = null;

                // number of triggers
                param = ParameterFactory.CreateScalarParameter(NumberOfTriggersName, 
                        ParameterDataType.Int16, (Int16)0, (Int16)0x7fff);
                param.ValueDomain.EnableLocalization = false;
                lm.Localize(param, param.Name);
                param.Enabled = false;
                // Both counts default to 1: one trigger, and one spectrum per trigger.
                param.DefaultValue = (Int16)1;
                Parameters.Add(param);

                // number of spectra per trigger
                param = ParameterFactory.CreateScalarParameter(NumberOfSpectraPerTriggerName, 
                        ParameterDataType.Int16, (Int16)0, (Int16)0x7fff);
                param.ValueDomain.EnableLocalization = false;
                lm.Localize(param, param.Name);
                param.Enabled = false;
                param.DefaultValue = (Int16)1;
                Parameters.Add(param);

				// enhancement
                param = ParameterFactory.CreateScalarParameter(EnhancementName, ParameterDataType.Enum,
                        new object[] { Enhancement.Off, Enhancement.On });
                lm.Localize(param, param.Name);
                param.Enabled = false;
                param.DefaultValue = Enhancement.Off;
                Parameters.Add(param);

				// trigger type
                param = ParameterFactory.CreateScalarParameter(TriggerTypeName, ParameterDataType.Enum,
                        new object[] { TriggerType.Internal, TriggerType.External });
                lm.Localize(param, param.Name);
                param.Enabled = false;
                // The default is External, not the first choice, even though the parameter starts
                // disabled.
                param.DefaultValue = TriggerType.External;
                Parameters.Add(param);

				// slope
                param = ParameterFactory.CreateScalarParameter(SlopeName, ParameterDataType.Enum,
                        new object[] { Slope.Positive, Slope.Negative });
                lm.Localize(param, param.Name);
                param.Enabled = false;
                param.DefaultValue = Slope.Positive;
                Parameters.Add(param);

				// delay
                param = ParameterFactory.CreateScalarParameter(DelayName, ParameterDataType.Double);
                lm.Localize(param, param.Name);
                param.Enabled = false;
                // Delay and hold-off both default to 0 and have no range passed to the factory.
                param.DefaultValue = 0;
                // Stored in seconds and shown in microseconds; DigitsAfterDecimal of 5 gives 10 µs
                // resolution in the stored value.
                param.Unit = ModelUnits.Units;
                param.UnitOutput = ModelUnits.Unitµs;

                param.UserObject = new UserObject { AffixDDNotRequired = true, DigitsAfterDecimal = 5 };;

                Parameters.Add(param);

				// holdoff time
				param = ParameterFactory.CreateScalarParameter(HoldOffTimeName, ParameterDataType.Double);
                param.DefaultValue = 0;
				lm.Localize(param, param.Name);
                param.Enabled = false;
                param.Unit = ModelUnits.Units;
				param.UnitOutput = ModelUnits.Unitµs;

                // Hold-off uses the same units and the same UserObject settings as Delay.
                param.UserObject = new UserObject { AffixDDNotRequired = true, DigitsAfterDecimal = 5 };

                Parameters.Add(param);

                // full scale Level
                param = ParameterFactory.CreateScalarParameter(FullScaleLevelName,
                    ParameterDataType.Double);
                lm.Localize(param, param.Name);
                param.DefaultValue = 0;
                // This is the only parameter in the group created enabled, and no range is given
                // for it.
                param.Enabled = true;
                param.Unit = ModelUnits.UnitdB;
                // Stored in dB but shown in the dB100 output unit.
                param.UnitOutput = ModelUnits.UnitdB100;
                Parameters.Add(param);

                // level
                param = ParameterFactory.CreateScalarParameter(LevelName,
                        ParameterDataType.Double,
                        double.MinValue, double.MaxValue);
                lm.Localize(param, param.Name);

                param.DefaultValue = 100;
                param.Enabled = false;

                param.Unit = ModelUnits.UnitdB;
                param.UnitOutput = ModelUnits.UnitdB;

                // These flags mark this level as applying to the internal trigger; the two volt
                // parameters below carry the external flag instead.
                param.UserObject = new UserObject
                    {
                        IsTriggerCheckRequired = true,
                        IsInternalFlagRequired = true
                    };

                Parameters.Add(param);

                // external level
                param = ParameterFactory.CreateScalarParameter(ExternalLevelName, ParameterDataType.Double,
                        -20.0d, (20.0d));
                lm.Localize(param, param.Name);
                param.Enabled = false;
                param.Unit = ModelUnits.UnitV;
                param.UnitOutput = ModelUnits.UnitV;
                param.DefaultValue = 2.4d;

                param.UserObject = new UserObject
                {
                    IsTriggerCheckRequired = true,
                    IsExternalFlagRequired = true
                }; ;
                Parameters.Add(param);

                // hysterisis level
                param = ParameterFactory.CreateScalarParameter(HysterisisName, ParameterDataType.Double, 0.0d, (10.0d));
                lm.Localize(param, param.Name);
                param.Enabled = false;
                param.Unit = ModelUnits.UnitV;
                param.UnitOutput = ModelUnits.UnitV;
                param.DefaultValue = 0.05d;
                param.UserObject = new UserObject
                { 
                    IsTriggerCheckRequired = true,
                    IsExternalFlagRequired = true
                };
                Parameters.Add(param);
            }
        }

        /// <summary>
        /// SetupLoaded ignores savedVersion; the group only ever has Version 0.
        /// </summary>
        protected override void SetupLoaded(int savedVersion)
        {
        }

        /// <summary>
        /// The finalizer calls Dispose(false), which only forwards to the base.
        /// </summary>
        ~TriggerParameterGroup()
        {
            Dispose(false);
        }
    }
}
