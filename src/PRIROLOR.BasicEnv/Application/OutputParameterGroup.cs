/*
 * Holds the aux output settings and carries values saved in older layouts into the current
 * AuxOutput parameter. The constructor adds parameters in stages and raises Version from 0 to 5
 * between the stages. Each stage adds one obsolete signal type list, and AuxOutput is added last,
 * while Version is 5. The validation flag only changes which enum values each signal type list
 * offers. After a load, SetupLoaded uses the saved version to pick the single obsolete value to
 * copy into AuxOutput, and it converts between enum types only for version 0.
 */
namespace PRIROLOR.BasicEnv.Application
{
    using PRIROLOR.Platform.Utility;

	/// <summary>
	/// Container for output related parameters.
	/// </summary>
	public class OutputParameterGroup : ModelParameterGroup
	{
        /// <summary>
        /// Name of output AUX signal type parameter.
        /// </summary>
        public const string AuxOutputObsoleteName = "AuxOutputObsolete";

        /// <summary>
        /// Name of output AUX signal type parameter.
        /// </summary>
        public const string AuxOutputObsoleteName2 = "AuxOutputObsolete2";

        /// <summary>
        /// Name of output AUX signal type parameter.
        /// </summary>
        public const string AuxOutputObsoleteName3 = "AuxOutputObsolete3";

        /// <summary>
        /// Name of output AUX signal type parameter.
        /// </summary>
        public const string AuxOutputObsoleteName4 = "AuxOutputObsolete4";

        /// <summary>
        /// Name of output AUX signal type parameter.
        /// </summary>
        public const string AuxOutputObsoleteName5 = "AuxOutputObsolete5";

        /// <summary>
        /// Property name for output AUX signal type.
        /// </summary>
        public const string AuxOutputName          = "AuxOutput";

        /// <summary>
        /// Name for parameter, which contains aux. output gain parameter.
        /// </summary>        
        public const string AuxOutputGainInputName = "AuxOutputGainInput";

        /// <summary>
        /// Name for parameter, which contains aux. DC output level.
        /// </summary>
        public const string AuxDCOutputLevelName = "AuxDCOutputLevel";

        /// <summary>
        /// Releases managed objects.
        /// </summary>
        /// <param name="disposing">Indicates if managed objects should be disposed.</param>
        protected override void Dispose(bool disposing)
        {
            // Adds no cleanup of its own. The finalizer and an explicit Dispose both end in the
            // base implementation.
            base.Dispose(disposing);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="OutputParameterGroup"/> class.
        /// </summary>
        /// <param name="lm">Localization manager.</param>
        /// <param name="validation">True if this model should be usable for complete model validation</param>
        public OutputParameterGroup(ILocalizationManager lm, bool validation) : base(lm)
		{
		    this.GroupId = 7;

			// One local is reused for every parameter, so each CreateScalarParameter result must
			// be added to Parameters before p is overwritten, or it is lost.
			IParameter p = null;

		    // Parameters created while Version is 0 are the obsolete signal type and the gain.
		    // Version is raised only after each stage's parameters have been added.
		    this.Version = 0;

            // The version 0 signal type uses its own AUXOutputObsoleteType enum with four values.
            // That is why SetupLoaded needs an explicit switch for this parameter rather than a
            // plain value copy.
            p = ParameterFactory.CreateScalarParameter(AuxOutputObsoleteName, ParameterDataType.Enum, new object[]
	        {
                AUXOutputObsoleteType.Off,
                AUXOutputObsoleteType.InputAWeighted,
                AUXOutputObsoleteType.InputCWeighted,
                AUXOutputObsoleteType.InputZWeighted
	        });

			// The obsolete signal type parameters are added without a call to lm.Localize, unlike
			// the gain, the DC level and AuxOutput.
			this.Parameters.Add(p);

            // Gain is a Double bounded to -60..60 dB. The DC level below is a Single bounded to
            // 0..200 dB.
            p = ParameterFactory.CreateScalarParameter(AuxOutputGainInputName, ParameterDataType.Double, -60f, 60f);
            p.UnitOutput = ModelUnits.UnitdB;
            p.Unit = ModelUnits.UnitdB;

            lm.Localize(p, p.Name);

            // Precision 0.1 and Step 1 are attached as the parameter's UserObject, and the same
            // settings are built again for the DC level.
            var uo = new NumberUserObject()
            {
                Precision = 0.1f,
                Step = 1
            };
            p.UserObject = uo;

            this.Parameters.Add(p);

            // Parameters created from here until the next change are added while Version is 1.
            this.Version = 1;

            // In the validation model, InputBWeighted and LBF are left out of every
            // signal type list.
            if (validation)
            {
                // Each validation list is the matching non-validation list without InputBWeighted
                // and LBF, and the remaining entries keep their order.
                p = ParameterFactory.CreateScalarParameter(AuxOutputObsoleteName2, ParameterDataType.Enum, new object[] 
                {            
                    AUXOutputType.Off,
                    AUXOutputType.InputAWeighted,
                    AUXOutputType.InputCWeighted,
                    AUXOutputType.InputZWeighted,
                    AUXOutputType.LAF,
                    AUXOutputType.DCVoltage
                });
            }
            else
            {
                p = ParameterFactory.CreateScalarParameter(AuxOutputObsoleteName2, ParameterDataType.Enum, new object[] 
                {                                
                    AUXOutputType.Off,
                    AUXOutputType.InputAWeighted,
                    AUXOutputType.InputCWeighted,
                    AUXOutputType.InputZWeighted,
                    AUXOutputType.LAF,
                    AUXOutputType.DCVoltage,
                    AUXOutputType.InputBWeighted,
                    AUXOutputType.LBF
                });
            }

            this.Parameters.Add(p);

            p = ParameterFactory.CreateScalarParameter(AuxDCOutputLevelName, ParameterDataType.Single, 0.0f, 200.0f);
            p.UnitOutput = ModelUnits.UnitdB;
            p.Unit = ModelUnits.UnitdB;

            lm.Localize(p, p.Name);

            // A fresh NumberUserObject is created, so the gain and the DC level do not share one
            // instance.
            uo = new NumberUserObject()
            {
                Precision = 0.1f,
                Step = 1
            };
            p.UserObject = uo;

            this.Parameters.Add(p);

            this.Version = 2;

		    if (validation)
		    {
		        // Every later list keeps all entries of the previous one in order and appends new
		        // ones. As a result, each obsolete list is a subset of the AuxOutput list built
		        // with the same validation flag, and SetupLoaded relies on this when it copies
		        // values unchanged.
		        p = ParameterFactory.CreateScalarParameter(AuxOutputObsoleteName3, ParameterDataType.Enum, new object[]
		        {
                    AUXOutputType.Off,
                    AUXOutputType.InputAWeighted,
                    AUXOutputType.InputCWeighted,
                    AUXOutputType.InputZWeighted,
                    AUXOutputType.LAF,
                    AUXOutputType.DCVoltage,

                    AUXOutputType.Generator,
                    AUXOutputType.Input
                });
		    }
		    else
		    {
                p = ParameterFactory.CreateScalarParameter(AuxOutputObsoleteName3, ParameterDataType.Enum, new object[]
                {            
                    AUXOutputType.Off,
                    AUXOutputType.InputAWeighted,
                    AUXOutputType.InputCWeighted,
                    AUXOutputType.InputZWeighted,
                    AUXOutputType.LAF,
                    AUXOutputType.DCVoltage,
                    AUXOutputType.InputBWeighted,
                    AUXOutputType.LBF,

                    AUXOutputType.Generator,
                    AUXOutputType.Input
                });
		    }

            this.Parameters.Add(p);

            this.Version = 3;


            if (validation)
            {
                p = ParameterFactory.CreateScalarParameter(AuxOutputObsoleteName4, ParameterDataType.Enum, new object[]
		        {
                    AUXOutputType.Off,
                    AUXOutputType.InputAWeighted,
                    AUXOutputType.InputCWeighted,
                    AUXOutputType.InputZWeighted,
                    AUXOutputType.LAF,
                    AUXOutputType.DCVoltage,  

                    AUXOutputType.Generator,
                    AUXOutputType.Input,
                    AUXOutputType.ToleranceCheck,
                    AUXOutputType.LatchedToleranceCheck
                });
            }
            else
            {
                p = ParameterFactory.CreateScalarParameter(AuxOutputObsoleteName4, ParameterDataType.Enum, new object[]
                {            
                    AUXOutputType.Off,
                    AUXOutputType.InputAWeighted,
                    AUXOutputType.InputCWeighted,
                    AUXOutputType.InputZWeighted,
                    AUXOutputType.LAF,
                    AUXOutputType.DCVoltage,
                    AUXOutputType.InputBWeighted,
                    AUXOutputType.LBF, 

                    AUXOutputType.Generator,
                    AUXOutputType.Input,
                    AUXOutputType.ToleranceCheck,
                    AUXOutputType.LatchedToleranceCheck
                });
            }
            
		    this.Parameters.Add(p);
			// AuxOutputObsolete4 was added while Version was still 3, because the increment comes
			// after Add.
			this.Version = 4;

            if (validation)
            {
                p = ParameterFactory.CreateScalarParameter(AuxOutputObsoleteName5, ParameterDataType.Enum, new object[]
		        {            
                    AUXOutputType.Off,
                    AUXOutputType.InputAWeighted,
                    AUXOutputType.InputCWeighted,
                    AUXOutputType.InputZWeighted,
                    AUXOutputType.LAF,
                    AUXOutputType.DCVoltage,  

                    AUXOutputType.Generator,
                    AUXOutputType.Input,
                    AUXOutputType.ToleranceCheck,
                    AUXOutputType.LatchedToleranceCheck,
                    AUXOutputType.OffTrafficNoise
                });
            }
            else
		    {
                p = ParameterFactory.CreateScalarParameter(AuxOutputObsoleteName5, ParameterDataType.Enum, new object[]
		        {            
                    AUXOutputType.Off,
                    AUXOutputType.InputAWeighted,
                    AUXOutputType.InputCWeighted,
                    AUXOutputType.InputZWeighted,
                    AUXOutputType.LAF,
                    AUXOutputType.DCVoltage,
                    AUXOutputType.InputBWeighted,
                    AUXOutputType.LBF, 

                    AUXOutputType.Generator,
                    AUXOutputType.Input,
                    AUXOutputType.ToleranceCheck,
                    AUXOutputType.LatchedToleranceCheck,
                    AUXOutputType.OffTrafficNoise
                });
		    }
			
			this.Parameters.Add(p);
			this.Version = 5;

            // parameter version 5, last saved version.
            if (validation)
            {
                // AuxOutput appends IntensityAWeighted, IntensityCWeighted and IntensityZWeighted
                // to the version 4 list. For example, a non-validation model offers 16 values here
                // (8 base entries, then 2, 2, 1 and 3 appended), and a validation model offers 14.
                p = ParameterFactory.CreateScalarParameter(AuxOutputName, ParameterDataType.Enum, new object[] 
                {
                    AUXOutputType.Off,
                    AUXOutputType.InputAWeighted,
                    AUXOutputType.InputCWeighted,
                    AUXOutputType.InputZWeighted,
                    AUXOutputType.LAF,
                    AUXOutputType.DCVoltage,

                    AUXOutputType.Generator,
                    AUXOutputType.Input,
                    AUXOutputType.ToleranceCheck,
                    AUXOutputType.LatchedToleranceCheck,
                    AUXOutputType.OffTrafficNoise,

                    AUXOutputType.IntensityAWeighted,
                    AUXOutputType.IntensityCWeighted,
                    AUXOutputType.IntensityZWeighted
                });
            }
            else
            {
                p = ParameterFactory.CreateScalarParameter(AuxOutputName, ParameterDataType.Enum, new object[] 
                {
                    AUXOutputType.Off,
                    AUXOutputType.InputAWeighted,
                    AUXOutputType.InputCWeighted,
                    AUXOutputType.InputZWeighted,
                    AUXOutputType.LAF,
                    AUXOutputType.DCVoltage,
                    AUXOutputType.InputBWeighted,
                    AUXOutputType.LBF,

                    AUXOutputType.Generator,
                    AUXOutputType.Input,
                    AUXOutputType.ToleranceCheck,
                    AUXOutputType.LatchedToleranceCheck,
                    AUXOutputType.OffTrafficNoise,

                    AUXOutputType.IntensityAWeighted,
                    AUXOutputType.IntensityCWeighted,
                    AUXOutputType.IntensityZWeighted
                });
            }

            // This call comes after the branch, so AuxOutput is localized in both validation
            // modes.
            lm.Localize(p, p.Name);
            this.Parameters.Add(p);
        }

        /// <summary>
        /// Finalizes an instance of the <see cref="OutputParameterGroup"/> class.
        /// </summary>
        ~OutputParameterGroup()
        {
            // Passes false, which per the Dispose parameter documentation means managed objects
            // are not disposed from the finalizer.
            this.Dispose(false);
        }

        /// <summary>
        /// Used to create default values, heavy objects and cache in derived class.
        /// </summary>
        /// <param name="savedVersion">Version of the loaded parameter set.</param>
        protected override void SetupLoaded(int savedVersion)
        {
            // due to old type
            if (savedVersion < 1)
            {
                // Any savedVersion below 1, including a negative one, takes this path. Both
                // parameters are looked up by name, and the constructor adds them in both
                // validation modes, so the lookup does not depend on the flag.
                IParameter p = this.Parameters[AuxOutputObsoleteName];
                IParameter pNew = this.Parameters[AuxOutputName];

                // The two enum types are distinct, so each old value is mapped by name. For
                // example, a loaded InputCWeighted becomes AUXOutputType.InputCWeighted. A value
                // that matches no case leaves AuxOutput unchanged.
                switch ((AUXOutputObsoleteType)p.Value)
                {
                    case AUXOutputObsoleteType.Off:
                        pNew.Value = AUXOutputType.Off;
                        break;
                    case AUXOutputObsoleteType.InputAWeighted:
                        pNew.Value = AUXOutputType.InputAWeighted;
                        break;
                    case AUXOutputObsoleteType.InputCWeighted:
                        pNew.Value = AUXOutputType.InputCWeighted;
                        break;
                    case AUXOutputObsoleteType.InputZWeighted:
                        pNew.Value = AUXOutputType.InputZWeighted;
                        break;
                }
            }

            // Each step handles exactly one saved version, because only the obsolete parameter of
            // that version holds a loaded value; the others keep their defaults.
            if (savedVersion == 1)
            {
                IParameter p = this.Parameters[OutputParameterGroup.AuxOutputObsoleteName2];
                IParameter pNew = this.Parameters[OutputParameterGroup.AuxOutputName];

                // The value is copied as is, because AuxOutputObsolete2 already holds
                // AUXOutputType values. For example, a saved LAF passes straight into AuxOutput,
                // whose list for the same validation flag contains it.
                pNew.Value = p.Value;
            }

            // AuxOutputObsolete3 adds Generator and Input to the list, and this step carries a version
            // 2 value forward into AuxOutput.
            if (savedVersion == 2)
            {
                IParameter p = this.Parameters[OutputParameterGroup.AuxOutputObsoleteName3];
                IParameter pNew = this.Parameters[OutputParameterGroup.AuxOutputName];

                pNew.Value = p.Value;
            }

            // AuxOutputObsolete4 adds ToleranceCheck and LatchedToleranceCheck.
            if (savedVersion == 3)
            {
                IParameter p = this.Parameters[OutputParameterGroup.AuxOutputObsoleteName4];
                IParameter pNew = this.Parameters[OutputParameterGroup.AuxOutputName];

                pNew.Value = p.Value;
            }

            // AuxOutputObsolete5 adds OffTrafficNoise. Only a saved version of 5 or higher skips every
            // step and keeps AuxOutput as loaded.
            if (savedVersion == 4)
            {
                IParameter p = this.Parameters[OutputParameterGroup.AuxOutputObsoleteName5];
                IParameter pNew = this.Parameters[OutputParameterGroup.AuxOutputName];

                // None of the steps clears the obsolete parameter it reads from, so after the copy
                // it still holds its loaded value.
                pNew.Value = p.Value;
            }           
        }
    }
}
