// [End4]
using System;
using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// FFT parameters
	/// </summary>
    public class FFTParameterGroup : ModelParameterGroup, global::System.IDisposable
	{
		/// <summary>
		/// Selects the FFT x axis range: 100 Hz, 200 Hz, 500 Hz, 1 kHz, 2 kHz, 5 kHz, 10 kHz, 20 kHz
		/// </summary>
		public const string SpanName = "Span";
		/// <summary>
		/// If not acquiring to front of default FFT measure group in environment then use this shared storage for the changed centre frequency. 
		/// Having a storage place for FFT parameters makes it easier to interact with default FFT measure group and for instance knowing what setting to use or even what centre frequency. Absence of proper storage for FFT in Environment complicates things.
		/// Consider that CentreFrequency exist in default measure group but not for the Front-end; the only settings that are used by Front-end strictly as received; Span, Lines.
		/// </summary>
		public const string CentreFrequencyName = "CentreFrequency";

		/// <summary>
		/// Select the bandwidth or line spacing: 100Hz, 200 Hz, 400 Hz, 800 Hz, 1.6 kHz, 3.2 kHz, 6.4 kHz
		/// </summary>
		public const string LinesName = "Lines";
		/// <summary>
		/// Select lower x range in frequency: 0 Hz - 19.985 kHz. User inputs on control screen.
		/// </summary>
		public const string XMinName = "XMin";
		/// <summary>
		/// Select upper x range in frequency: 15 Hz - 20 kHz. User inputs on control screen.
		/// </summary>
		public const string XMaxName = "XMax";
		/// <summary>
		/// Batchmode on/off to be able to save file permanently for each individually user interactions when in acquisition state.
		/// </summary>
		public const string BatchModeName = "BatchMode";
		/// <summary>
		/// RecordLength is for read-only information on the length of the measurements. Is displayed in Settings screen.
		/// </summary>
		public const string RecordLength = "RecordLength";
        /// <summary>
        /// Setup Commit & SetupIndication displayed recordlength
        /// </summary>
		public const string RecordLengthDisplay = "RecordLengthDisplay";
        /// <summary>
        /// Noise Bandwidth User Connected Values
        /// </summary>
	    public const string NoiseBandwidthDisplay = "NoiseBandwidthDisplay";
		/// <summary>
		/// Name string control
		/// </summary>
		public const string SaveAsRefName = "SaveAsRef";
		/// <summary>
		/// Enable disable measurement analysis frequency correction: Off/On. Used when headset/microphone needs to be referenced to a intensity sensor or otherwise to its correct response.
		/// </summary>
		public const string FrequencyCorrectionName = "FrequencyCorrection";

		/// <summary>
		/// Chain Belt Drive, Gear ratio
		/// </summary>
		public const string GearRatioName = "GearRatio";

		/// <summary>
		/// Enable disable Tachojitter, 
		/// </summary>
		public const string TachoName = "Tacho";

		/// <summary>
		/// Enable disable pull up on Tacho channel
		/// </summary>
		public const string TachoPullUpName = "PullUp";

		/// <summary>
		/// Enable disable post weighting for FFT
		/// </summary>
		public const string PostWeightingType = "PostWeighting";
        /// <summary>
        /// Enable disable pre weighting for FFT
        /// </summary>
        public const string PreWeightingType = "PreWeighting";
        /// <summary>
        /// Enable disable weighting for FFT
        /// </summary>
        public const string WeightingType = "Weighting";
        /// <summary>
        /// Obsolete FFT Broadband Freq Weight
        /// For upgrade of versions < 1
        /// </summary>
        public const string FFTBroadBandFreqWeightObsoleteName = "FFTBroadBandFreqWeightObsolete";
        /// <summary>
        /// FFT Broadband Freq Weight
        /// </summary>
        public const string FFTBroadBandFreqWeightName = "FFTBroadBandFreqWeight";
		#region IDisposable Members

		/// <summary>
		/// Release all unmanaged objects
		/// </summary>
		/// <param name="disposing">True if disposing finalizer</param>
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}

		#endregion

        string pullUpName = "";

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="lm">Localization manager</param>
        /// <param name="validation">Validation</param>
        /// <param name="CCLDPowered">Checks the CCLD state in order to localize with correct PULL UP mode </param>
        public FFTParameterGroup(ILocalizationManager lm, bool validation, bool CCLDPowered) : base(lm)
        {
            // When CCLD power is on, the pull-up parameter is shown under the CCLD label instead
            // of its own name; RemoveAutoLocalization must use the same choice.
            if (CCLDPowered)
            {
                pullUpName = "CCLDPowered";
            }
            else
            {
                pullUpName = TachoPullUpName;
            }
           
			// With no localization manager the group gets no parameters, GroupId or Version, and
			// SetupLoaded would then fail on missing names.
			if (lm!=null)
			{
				// Version is raised step by step as parameters are added, so the order of
				// additions is the save layout. New parameters go after the last Version line,
				// followed by a higher Version and an upgrade step in SetupLoaded.
				GroupId = (int)ParameterGroupId.FFTParameterGroupId;

				Version = 0;

				IParameter p=null;

				p=ParameterFactory.CreateScalarParameter(SpanName, ParameterDataType.Enum, FFTSpan.Hz100, FFTSpan.Hz200, FFTSpan.Hz500, FFTSpan.KHz1, FFTSpan.KHz2, FFTSpan.KHz5, FFTSpan.KHz10, FFTSpan.KHz20);
				lm.Localize(p, p.Name);
				p.Enabled=true;
				p.DefaultValue=FFTSpan.KHz20;
				Parameters.Add(p);

				p=ParameterFactory.CreateScalarParameter(CentreFrequencyName, ParameterDataType.Single);
				lm.Localize(p, p.Name);
				p.Enabled=true;
				p.UnitOutput = ModelUnits.UnitHz;
				p.Unit = ModelUnits.UnitHz;
				// The default is in Hz, half of the 20 kHz default span.
				p.DefaultValue = 10000;
				Parameters.Add(p);

				p=ParameterFactory.CreateScalarParameter(LinesName, ParameterDataType.Enum, 
					FFTLines.Lines100, 
					FFTLines.Lines200, 
					FFTLines.Lines400,
					FFTLines.Lines800,
					FFTLines.Lines1600,
					FFTLines.Lines3200,
					FFTLines.Lines6400);
				lm.Localize(p, p.Name);
				p.Enabled=true;
				p.DefaultValue=FFTLines.Lines400;
				Parameters.Add(p);

				p=ParameterFactory.CreateScalarParameter(XMinName, ParameterDataType.Single);
				lm.Localize(p, p.Name);
				p.Enabled=true;
				p.DefaultValue=0;
				Parameters.Add(p);

				p=ParameterFactory.CreateScalarParameter(XMaxName, ParameterDataType.Single);
				lm.Localize(p, p.Name);
				p.Enabled=true;
				// The default XMax of 20000 Hz matches the KHz20 default span, so the default view
				// covers the whole span.
				p.DefaultValue=20000;
				Parameters.Add(p);

				p=ParameterFactory.CreateScalarParameter(BatchModeName, ParameterDataType.Boolean);
				lm.Localize(p, p.Name);
				p.Enabled=true;
				p.DefaultValue=false;
				Parameters.Add(p);

				p=ParameterFactory.CreateScalarParameter(RecordLength, ParameterDataType.Double);
				lm.Localize(p, p.Name);
				// Record length is read-only; RecordLengthDisplay is the copy the setup screens
				// change and show.
				p.Enabled=false;
				p.Unit = ModelUnits.Units;
				p.UnitOutput = ModelUnits.Unitms;
				p.DefaultValue = 20;
                UserObject ro = new UserObject();
                ro.DigitsAfterDecimal = 2;
                p.UserObject = ro;
                Parameters.Add(p);

                p = ParameterFactory.CreateScalarParameter(RecordLengthDisplay, ParameterDataType.Double);
                lm.Localize(p, p.Name);
                p.Unit = ModelUnits.Units;
                p.UnitOutput = ModelUnits.Unitms;
                p.DefaultValue = 20;
                UserObject ro1 = new UserObject();
                ro1.DigitsAfterDecimal = 2;
                p.UserObject = ro1;
                Parameters.Add(p);

                p = ParameterFactory.CreateScalarParameter(NoiseBandwidthDisplay, ParameterDataType.Double);
                lm.Localize(p, p.Name);
                p.UnitOutput = ModelUnits.UnitHz;
                p.DefaultValue = 75d;
                UserObject ro2 = new UserObject();
                ro2.DigitsAfterDecimal = 5;
                p.UserObject = ro2;
                Parameters.Add(p);

				p=ParameterFactory.CreateScalarParameter(SaveAsRefName, ParameterDataType.String);
				lm.Localize(p, p.Name);
				p.Enabled=true;
				p.DefaultValue="";
				Parameters.Add(p);

                p = ParameterFactory.CreateScalarParameter(FrequencyCorrectionName, ParameterDataType.Enum, FrequencyCorrection.Off, FrequencyCorrection.On);
				lm.Localize(p, p.Name);
				p.Enabled=true;
				p.DefaultValue=FrequencyCorrection.Off;
				Parameters.Add(p);

				p=ParameterFactory.CreateScalarParameter(GearRatioName, ParameterDataType.Single);
				lm.Localize(p, p.Name);
				p.Enabled=false;
				p.DefaultValue=1;
				p.Unit = ModelUnits.UnitNoUnit;
				p.UnitOutput = ModelUnits.UnitNoUnit;
                UserObject ro3 = new UserObject();
                ro3.DigitsAfterDecimal = 5;
                p.UserObject = ro3;
                Parameters.Add(p);

				p=ParameterFactory.CreateScalarParameter(TachoName, ParameterDataType.Enum, TachoEnable.Off, TachoEnable.On);
				lm.Localize(p, p.Name);
				p.Enabled=true;
                p.DefaultValue=TachoEnable.Off;
				Parameters.Add(p);

                p = ParameterFactory.CreateScalarParameter(TachoPullUpName, ParameterDataType.Enum, TachoPullUp.Off, TachoPullUp.On);
				// The pull-up parameter keeps TachoPullUpName as its key, but its text comes from
				// pullUpName, chosen from the CCLD state.
				lm.Localize(p, pullUpName);
				p.Enabled=false;
				p.DefaultValue=TachoPullUp.Off;
				Parameters.Add(p);

                p = ParameterFactory.CreateScalarParameter(PostWeightingType, ParameterDataType.Enum, PostWeighting.Z, PostWeighting.A);
                lm.Localize(p, p.Name);
                p.Enabled = true;
                p.DefaultValue = PostWeighting.Z;
                p.UndefinedValue = PostWeighting.Z;
                Parameters.Add(p);

                // Parameters below this line did not exist in version 0 setups; SetupLoaded fills
                // them in.
                Version = 1;

                // The obsolete broadband weighting is kept, unlocalized, only so that a version 1
                // setup can copy its value into the new parameter.
                p = ParameterFactory.CreateScalarParameter(FFTBroadBandFreqWeightObsoleteName, ParameterDataType.Enum, BroadBandFreqWeight.CZ, BroadBandFreqWeight.BZ);
                Parameters.Add(p);

                Version = 2;

                p = ParameterFactory.CreateScalarParameter(FFTBroadBandFreqWeightName, ParameterDataType.Enum, BroadBandFreqWeight.CZ, BroadBandFreqWeight.BZ);
                lm.Localize(p, p.Name);
                Parameters.Add(p);
                
                Version = 3;

                // In validation mode the pre-weighting list leaves out B; any other list order
                // must stay in step with how the enum value is stored.
                if (validation)
                {
                    p = ParameterFactory.CreateScalarParameter(PreWeightingType, ParameterDataType.Enum, PreWeighting.A, PreWeighting.C, PreWeighting.Z);
                }
                else
                {
                    p = ParameterFactory.CreateScalarParameter(PreWeightingType, ParameterDataType.Enum, PreWeighting.A, PreWeighting.C, PreWeighting.Z, PreWeighting.B);
                }
                p.DefaultValue = PreWeighting.Z;
                p.UndefinedValue = PreWeighting.Z;
                lm.Localize(p, p.Name);
                Parameters.Add(p);

                Version = 4;

                p = ParameterFactory.CreateScalarParameter(WeightingType, ParameterDataType.Enum, Weighting.Z, Weighting.PreA, Weighting.PreB, Weighting.PreC, Weighting.PostA);
                p.DefaultValue = Weighting.Z;
                // The undefined value is a PreWeighting member, not a Weighting one, unlike the
                // default.
                p.UndefinedValue = PreWeighting.Z;
                lm.Localize(p, p.Name);
                Parameters.Add(p);

			}
		}

		/// <summary>
		/// Called after loading this ParameterGroup
		/// </summary>
		/// <param name="savedVersion"></param>
		protected override void SetupLoaded(int savedVersion)
		{
            // The checks test savedVersion, the version the setup was saved with, so these
            // upgrade branches run according to the loaded setup.
            if (savedVersion < 1)
            {
                // Setups older than version 1 had no broadband weighting, so it is set to CZ.
                Parameters[FFTBroadBandFreqWeightName].Value = BroadBandFreqWeight.CZ;
            }
            else if (savedVersion < 2)
            {
                // Version 1 setups kept the value in the obsolete parameter, which is carried
                // over.
                Parameters[FFTBroadBandFreqWeightName].Value = Parameters[FFTBroadBandFreqWeightObsoleteName].Value;
            }
            // These checks are separate ifs, not else-ifs, so an old setup takes every later
            // upgrade step that applies.
            if (savedVersion < 3)
            {
                Parameters[PreWeightingType].Value = PreWeighting.Z;
            }
            if (savedVersion < 4)
            {
                Parameters[WeightingType].Value = Weighting.Z;
            }
		}

        public override void RemoveAutoLocalization()
        {
            // The count is read once; the loop assumes nothing is added to or removed from
            // Parameters during it.
            int count = Parameters.Count;
            for (int i = 0; i < count; i++)
            {
                IParameter p = Parameters[i];
                string name = p.Name;
                switch (name)
                {
                    // The pull-up parameter was localized under pullUpName, so its localization
                    // must be removed under that same name and not its key.
                    case TachoPullUpName:
                        name = pullUpName;
                        break;
                }
                lm.RemoveAutoLocalization(p, name);
            }
        }
        

		/// <summary>
		/// Destructor
		/// </summary>
		~FFTParameterGroup()
		{
			// The finalizer releases through Dispose(false), which only forwards to the base
			// class.
			Dispose(false);
		}
	}
}
