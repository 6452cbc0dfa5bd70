/*
 * Defines the unit and display setup group (id 23, version 0) with six parameters. These are
 * scaling, spectrum display quantity, physical unit system, y-axis display, a unit string and a
 * reference string. When a localization manager is given, each parameter is built by
 * ParameterFactory, localized under its own name, given a default and added to Parameters. With a
 * null manager the group stays empty. SetupLoaded performs no migration.
 */
using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// UnitGroup attributes
    /// </summary>
    public class UnitParameterGroup : ModelParameterGroup
    {
        public const string ScalingName = "Scaling";
        public const string SpectrumDisplayName = "SpectrumDisplay";
        public const string PhysicalUniteName = "PhysicalUnit";
        public const string YaxisName = "YaxisDisplay";
        public const string UnitName = "Unit";
        public const string ReferenceName = "ReferenceString";

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        public UnitParameterGroup(ILocalizationManager lm)
            : base(lm)
        {
            // Everything, including GroupId and Version, is set only inside this check.
            if (lm != null)
            {
                GroupId = 23;
                IParameter param = null;

                Version = 0;

                // scaling
                param = ParameterFactory.CreateScalarParameter(ScalingName, ParameterDataType.Enum,
                        new object[] { Scaling.Pwr, Scaling.RMS, Scaling.ESD, Scaling.PSD,
                            Scaling.Peak, Scaling.PeakPeak});
                lm.Localize(param, param.Name);
                param.Enabled = true;
                param.DefaultValue = Scaling.RMS;
                Parameters.Add(param);

                // Spectrum Display
                param = ParameterFactory.CreateScalarParameter(SpectrumDisplayName, ParameterDataType.Enum,
                        new object[] { SpectrumDisplay.Acceleration, SpectrumDisplay.Velocity, 
                                        SpectrumDisplay.Displacement, SpectrumDisplay.Sound, SpectrumDisplay.Voltage });
                lm.Localize(param, param.Name);
                param.Enabled = true;
                // Only this parameter also has its current Value set at construction; the others
                // get just a DefaultValue.
                param.DefaultValue  = SpectrumDisplay.Acceleration;   
                param.Value = SpectrumDisplay.Acceleration; 
                Parameters.Add(param);

                // physical unit
                param = ParameterFactory.CreateScalarParameter(PhysicalUniteName, ParameterDataType.Enum,
                        new object[] { PhysicalUnit.SI, PhysicalUnit.USUK });
                lm.Localize(param, param.Name);
                param.Enabled = true;
                param.DefaultValue = PhysicalUnit.SI;
                Parameters.Add(param);

                // y-axis
                param = ParameterFactory.CreateScalarParameter(YaxisName, ParameterDataType.Enum,
                        new object[] { YaxisDisplay.dB, YaxisDisplay.Engineering });
                lm.Localize(param, param.Name);
                param.Enabled = true;
                param.DefaultValue = YaxisDisplay.dB;
                Parameters.Add(param);
                // reference unit
                param = ParameterFactory.CreateScalarParameter(UnitName, ParameterDataType.String);
                lm.Localize(param, param.Name);
                param.Enabled = false;
                param.DefaultValue = "dB";
                Parameters.Add(param);

                // reference string
                param = ParameterFactory.CreateScalarParameter(ReferenceName, ParameterDataType.String);
                lm.Localize(param, param.Name);
                param.Enabled = true;
                param.DefaultValue = string.Empty;
                Parameters.Add(param);

            }
        }

        /// <summary>
        /// The group is at version 0, and savedVersion is ignored.
        /// </summary>
        protected override void SetupLoaded(int savedVersion)
        {
        }

        ~UnitParameterGroup()
        {
            Dispose(false);
        }
    }
}
