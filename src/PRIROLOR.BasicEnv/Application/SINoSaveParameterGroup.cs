#region Using directives

using System;

using PRIROLOR.Platform.Utility;


#endregion

namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// Summary description for SINoSaveParameterGroup.
	/// </summary>
    public class SINoSaveParameterGroup : ModelParameterGroup, IDisposable
	{
		#region Constants
        /// <summary>
        /// The one-third-octave list runs from 25 Hz to 10 kHz; the FrequencySelector default is
        /// its first entry, "25 Hz". FrequencyListO holds the octave centres from 31.5 Hz to 8 kHz.
        /// </summary>
        public static readonly string[] FrequencyList = new string[]{"25 Hz", "31.5 Hz", "40 Hz", "50 Hz", "63 Hz", "80 Hz", "100 Hz", "125 Hz", "160 Hz", "200 Hz", "250 Hz", "315 Hz", "400 Hz", "500 Hz", "630 Hz", "800 Hz", "1 kHz", "1.25 kHz", "1.6 kHz", "2 kHz", "2.5 kHz", "3.15 kHz", "4 kHz", "5 kHz", "6.3 kHz", "8 kHz", "10 kHz"};
        public static readonly string[] FrequencyListO = new string[]{"31.5 Hz", "63 Hz", "125 Hz", "250 Hz", "500 Hz", "1 kHz", "2 kHz", "4 kHz", "8 kHz"};
        //NoSave
        public const string SurfaceMeasurementImageVisibleName = "SurfaceMeasurementImageVisible";
        public const string SurfaceResultImageVisibleName = "SurfaceResultImageVisible";
        public const string SurfaceMeasurementImageBlendModeName = "SurfaceMeasurementImageBlendMode";
        public const string SurfaceResultImageBlendModeName = "SurfaceResultImageBlendMode";

        public const string FrequencySelectorName = "FrequencySelector";
        public const string SelectedParameterName = "SelectedParameter";
        public const string SelectedParameterResultName = "SelectedParameterResult";
        public const string SelectedCalibrationParameterGraph0Name = "SelectedCalibrationParameterGraph0";
        public const string SelectedCalibrationParameterGraph1Name = "SelectedCalibrationParameterGraph1";

        /// <summary>
        /// The stored key equals the constant name, as it does for most keys in this group, and
        /// code looks parameters up by these names.
        /// </summary>
        public const string SIFrequencySelectorName = "SIFrequencySelector"; //NoSave set from instruction or SI. For SI-measuremrnts this is selected, but not for meas/reaf
		public const string SegmentStateName = "SegmentState";
		public const string SIAverageDataAvailableName = "SIAverageDataAvailable";
		public const string SurfaceNameName = "SurfaceName";//NoSave
		public const string RowsName = "Rows";//NoSave nr of segments in current surface
		public const string ColumnsName = "Columns";//NoSave nr of segments in current surface
		public const string SurfaceHeightName = "SurfaceHeight";//noSave H of complete surface for box and H of segment for grid
		public const string SurfaceWidthName = "SurfaceWidth";//noSave B of complete surface for box and B of segment for grid
		public const string SegmentHeightName = "SegmentHeight";//NoSave
		public const string SegmentWidthName = "SegmentWidth";//NoSave
                           
		public const string SurfaceImageAnnotationName = "SurfaceImageAnnotation";//NoSave
        public const string SurfaceImageSelectionName = "SurfaceImageSelection";//NoSave
        public const string TotalSurfaceTypeName = "TotalSurfaceType";//NoSave box or grid
        public const string NumberOfSurfacesName = "NumberOfSurfaces";//NoSave no of surfaces in total model
        public const string SurfaceNumberName = "SurfaceNumber";//NoSave number of current surface
		public const string SurfaceNamesName = "SurfaceNames";//NoSave all surface names in a projects[0] check all original parameters
		public const string ChangingSurfaceName = "ChangingSurfaceSurface";//NoSave flag used when swiching 2 surfaces
		public const string ChangingGridCursorName = "ChangingGridCursor";//noSave flag used when swiching cursors
		public const string TempVarInputsName = "TempVarInputs";//NoSave signal from instruction reset, start or preset time
		public const string DoubleNoOfName = "DoubleNoOf";//NoSave when adding a surface to autogrid, double the rows or columns
		public const string TotalSegmentInfoName = "TotalSegmentInfo"; //In instruction we should check data after instruction for all segments in all surfaces
		public const string BoxGeometryName = "BoxGeometry";
		public const string SurfaceModeName = "SurfaceMode";
		#endregion

		#region Protected methods

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}

		#endregion

	
		#region Public methods

		/// <summary>
		/// Parameter construction
		/// </summary>
        public SINoSaveParameterGroup(ILocalizationManager lm)
            : base(lm)
        {
            // With a null localization manager no parameters are created, and also no GroupId or
            // Version is set.
            if (lm != null)
            {
                // The group id must stay distinct from every other group, such as the 34 used by
                // the NMT group.
                GroupId = 57;
                IParameter parameter;
                Version = 0;
                //NoSave
                
                //Selected frequency
                parameter = ParameterFactory.CreateScalarParameter(FrequencySelectorName,
                    ParameterDataType.String, FrequencyList);
                lm.Localize(parameter, parameter.Name);
                Parameters.Add(parameter);
                // The default is set after the parameter is added; it takes the first list entry,
                // "25 Hz".
                parameter.DefaultValue = FrequencyList[0];

                parameter = ParameterFactory.CreateScalarParameter(SelectedParameterName, ParameterDataType.String, true);
                lm.Localize(parameter, parameter.Name);
                Parameters.Add(parameter);

                parameter = ParameterFactory.CreateScalarParameter(SelectedParameterResultName, ParameterDataType.String, true);
                lm.Localize(parameter, parameter.Name);
                Parameters.Add(parameter);

                parameter = ParameterFactory.CreateScalarParameter(SelectedCalibrationParameterGraph0Name, ParameterDataType.String, true);
                lm.Localize(parameter, parameter.Name);
                Parameters.Add(parameter);

                parameter = ParameterFactory.CreateScalarParameter(SelectedCalibrationParameterGraph1Name, ParameterDataType.String, true);
                lm.Localize(parameter, parameter.Name);
                Parameters.Add(parameter);

                //Selected frequency SI data
                //Frequency list should be set to frequency list of the result, options: 25 - 8kHz, 31 - 8k, jan2revH
                string[] f = {"- - -"};
                parameter = ParameterFactory.CreateScalarParameter(SIFrequencySelectorName,
                    ParameterDataType.String, f); //NoSave set from instruction or SI. For SI-measuremrnts this is selected, but not for reaf
                parameter.DefaultValue = f[0];
                parameter.UndefinedValue = f[0];
                parameter.Undefined = true;
                Parameters.Add(parameter);

                //State of current segment   
                parameter = ParameterFactory.CreateScalarParameter(SegmentStateName, ParameterDataType.Boolean);
                parameter.UserObject = null; //[0] description image, [1]detailed description ,  byte yOffsetSpeech
                lm.Localize(parameter, parameter.Name);
                parameter.Enabled = true;
                parameter.AlwaysUpdate = true;
                Parameters.Add(parameter);

                // Starts false both through the factory argument and through ValueBoolean, so it
                // reads false before any measurement data exists.
                parameter = ParameterFactory.CreateScalarParameter(SIAverageDataAvailableName, ParameterDataType.Boolean, false);
                parameter.ValueBoolean = false;
                parameter.AlwaysUpdate = true;
                Parameters.Add(parameter);

                //NoSave

                //Name of current surface
                parameter = ParameterFactory.CreateScalarParameter(SurfaceNameName, ParameterDataType.String, "");
                lm.Localize(parameter, parameter.Name);
                parameter.Enabled = true;
                Parameters.Add(parameter);

                //Current total rows of current surface
                parameter = ParameterFactory.CreateScalarParameter(RowsName, ParameterDataType.Int32, 1, 15);
                parameter.ValueDomain.EnableLocalization = false;
                lm.Localize(parameter, parameter.Name);
                parameter.DefaultValue = 1;
                parameter.Enabled = true;
                Parameters.Add(parameter);

                //Current total columns of current surface
                parameter = ParameterFactory.CreateScalarParameter(ColumnsName, ParameterDataType.Int32, 1, 15);
                parameter.ValueDomain.EnableLocalization = false;
                lm.Localize(parameter, parameter.Name);
                parameter.DefaultValue = 1;
                parameter.Enabled = true;
                Parameters.Add(parameter);

                //Annotation for current surface
                parameter = ParameterFactory.CreateScalarParameter(SurfaceImageAnnotationName, ParameterDataType.String);
                parameter.Enabled = true;
                parameter.AlwaysUpdate = true;
                Parameters.Add(parameter);

                parameter = ParameterFactory.CreateVectorParameter(SurfaceImageSelectionName, ParameterDataType.Int32);
                parameter.Enabled = true;
                Parameters.Add(parameter);

                //Height of current surface
                parameter = ParameterFactory.CreateScalarParameter(SurfaceHeightName, ParameterDataType.Single, 0.01f, 500.0f);
                lm.Localize(parameter, parameter.Name);
                parameter.Unit = ModelUnits.Unitm;
                parameter.UnitOutput = ModelUnits.Unitm;
                parameter.DefaultValue = 1.0f;
                parameter.Enabled = true;
                parameter.UserObject = new UserObject();
                ((UserObject)parameter.UserObject).AffixDDNotRequired = true;
                ((UserObject)parameter.UserObject).DigitsAfterDecimal = 3;
                Parameters.Add(parameter);

                //Width of current surface
                parameter = ParameterFactory.CreateScalarParameter(SurfaceWidthName, ParameterDataType.Single, 0.01f, 500.0f);
                lm.Localize(parameter, parameter.Name);
                parameter.Unit = ModelUnits.Unitm;
                parameter.UnitOutput = ModelUnits.Unitm;
                parameter.DefaultValue = 1.0f;
                parameter.Enabled = true;
                parameter.UserObject = new UserObject();
                ((UserObject)parameter.UserObject).AffixDDNotRequired = true;
                ((UserObject)parameter.UserObject).DigitsAfterDecimal = 3;
                Parameters.Add(parameter);

                //Height of current segment
                parameter = ParameterFactory.CreateScalarParameter(SegmentHeightName, ParameterDataType.Single, 1.0f);
                lm.Localize(parameter, parameter.Name);
                parameter.Unit = ModelUnits.Unitm;
                parameter.UnitOutput = ModelUnits.Unitm;
                parameter.Enabled = true;
                parameter.UserObject = new UserObject();
                ((UserObject)parameter.UserObject).AffixDDNotRequired = true;
                ((UserObject)parameter.UserObject).DigitsAfterDecimal = 3;
                Parameters.Add(parameter);

                //Width of current segment
                parameter = ParameterFactory.CreateScalarParameter(SegmentWidthName, ParameterDataType.Single, 1.0f);
                lm.Localize(parameter, parameter.Name);
                parameter.Unit = ModelUnits.Unitm;
                parameter.UnitOutput = ModelUnits.Unitm;
                parameter.Enabled = true;
                parameter.UserObject = new UserObject();
                ((UserObject)parameter.UserObject).AffixDDNotRequired = true;
                ((UserObject)parameter.UserObject).DigitsAfterDecimal = 3;
                Parameters.Add(parameter);

                //Surface type of project model box or grid
                object[] total = {TotalSurfaceType.Custom, TotalSurfaceType.Box};
                parameter = ParameterFactory.CreateScalarParameter(TotalSurfaceTypeName, ParameterDataType.Enum, total);
                lm.Localize(parameter, parameter.Name);
                parameter.DefaultValue = TotalSurfaceType.Custom;
                Parameters.Add(parameter);

                //Number of surfaces in total model
                parameter = ParameterFactory.CreateScalarParameter(NumberOfSurfacesName, ParameterDataType.Int32, 1, 25);
                lm.Localize(parameter, parameter.Name);
                parameter.DefaultValue = 1;
                Parameters.Add(parameter);

                //Current number of surface
                object[] numbers = {
                        1};
                parameter = ParameterFactory.CreateScalarParameter(SurfaceNumberName, ParameterDataType.Int32, numbers);
                lm.Localize(parameter, parameter.Name);
                parameter.DefaultValue = numbers[0];
                Parameters.Add(parameter);
                IParameter surfaceNumberParameter = parameter;

                //All surface names in the model
                string currentText = lm.GetString("GUI.SI.Plane"); //"Plane "
                string blank = " ";
                string tmp = currentText + blank + 1;
                string[] SurfaceNames = { tmp };

                parameter = ParameterFactory.CreateScalarParameter(SurfaceNamesName, ParameterDataType.String, SurfaceNames);
                lm.Localize(parameter, parameter.Name);
                parameter.DefaultValue = SurfaceNames[0];
                parameter.UserObject = new UserObject();
                // The UserObject set on the line before is replaced at once; what is kept is the
                // SurfaceNumber parameter, so code that reads UserObject gets that parameter to
                // compare surface names with surface numbers.
                parameter.UserObject = surfaceNumberParameter; //For comparision
                Parameters.Add(parameter);

                //Indicates if inc/dec surface is done
                parameter = ParameterFactory.CreateScalarParameter(ChangingSurfaceName, ParameterDataType.Boolean, false);
                Parameters.Add(parameter);

                //Indicates if inc/dec segment is done, ChangingSurface or ChangingGridCursor = true, GUI copy current app glob param to active app glob param
                parameter = ParameterFactory.CreateScalarParameter(ChangingGridCursorName, ParameterDataType.Boolean, false);
                Parameters.Add(parameter);

                //Input signal from instruction device
                object[] TVInput = {TVinputs.reset, TVinputs.start, TVinputs.presetTimExp};
                parameter = ParameterFactory.CreateScalarParameter(TempVarInputsName, ParameterDataType.Enum, TVInput);
                parameter.DefaultValue = TVinputs.reset;
                Parameters.Add(parameter);

                parameter = ParameterFactory.CreateScalarParameter(BoxGeometryName, ParameterDataType.Boolean);
                parameter.DefaultValue = false;
                parameter.AlwaysUpdate = true;
                Parameters.Add(parameter);

                parameter = ParameterFactory.CreateScalarParameter(TotalSegmentInfoName, ParameterDataType.Boolean);
                parameter.DefaultValue = false;
                parameter.AlwaysUpdate = true;
                Parameters.Add(parameter);


                //Indicate if rows or columns should be doubled for auto grid
                object[] doubling = {DoubleWhat.Rows, DoubleWhat.Columns};
                parameter = ParameterFactory.CreateScalarParameter(DoubleNoOfName, ParameterDataType.Enum, doubling);
                lm.Localize(parameter, parameter.Name);
                // Columns is the default so the row layout is kept when the grid is doubled; the
                // parameter is disabled, so this default applies as long as it stays so.
                parameter.DefaultValue = DoubleWhat.Columns;//Set to column to keep row layout
                parameter.Enabled = false;//Will be disabble for the moment, could be readded if needed
                Parameters.Add(parameter);

                // The blend modes get no range and no default here, so any Short value is
                // accepted.
                parameter = ParameterFactory.CreateScalarParameter(SurfaceMeasurementImageBlendModeName, ParameterDataType.Int16);
                parameter.Enabled = true;
                Parameters.Add(parameter);

                parameter = ParameterFactory.CreateScalarParameter(SurfaceResultImageBlendModeName, ParameterDataType.Int16);
                parameter.Enabled = true;
                Parameters.Add(parameter);

                parameter = ParameterFactory.CreateScalarParameter(SurfaceMeasurementImageVisibleName, ParameterDataType.Boolean, false);
                parameter.DefaultValue = false;
                Parameters.Add(parameter);

                parameter = ParameterFactory.CreateScalarParameter(SurfaceResultImageVisibleName, ParameterDataType.Boolean, false);
                parameter.DefaultValue = false;
                Parameters.Add(parameter);
            }
        }

		#endregion

		#region Protected methods

		~SINoSaveParameterGroup()
		{
			Dispose(false);
		}

        /// <summary>
        /// Empty, so no value from a saved setup is migrated; the parameters of this group are
        /// working state and keep their defaults.
        /// </summary>
        protected override void SetupLoaded(int savedVersion)
        {
        }

		#endregion		
    }
}
