/*
 * Declares the fields and constants of a partial composite control that the names tie to an FFT
 * spectrum display; no methods appear here, only the state they share. It holds child controls
 * (axes, panels, labels, buttons), untyped lists of labels and spectrum values, one field per
 * cursor kind plus a selection field, and arrays grouped under tone assessment. Public delegate
 * fields let outside code hook into the control, and transient flags track mouse interaction.
 */
using System;
using System.Collections;
using System.Windows.Forms;

using PRIROLOR.Platform.Utility;
using PRIROLOR.BasicEnv.Utility;

namespace PRIROLOR.BasicEnv.Presentation {
	public partial class CppFFTSpectrumView : CppCompositeControl, ILocalizable {
		private const int cursorLineHeight = 20;
		private const int graphs = 2;
		/// <summary>
		/// Line counts and positions are typed short, so they must stay within 32767; 6401 and 200
		/// both fit.
		/// </summary>
		private const short noOfPositions = 200;
		private const short maxNoOfLines = 6401;
		private const short _MAX_WINDOWS = 10;
		/// <summary>
		/// ON is 0 and OFF is 1, so a check must compare against these constants rather than treat
		/// a nonzero value as on.
		/// </summary>
		private const short TOLERANCE_WINDOW_CHECK_ON = 0;
		private const short TOLERANCE_WINDOW_CHECK_OFF = 1;
		/// <summary>
		/// Public const values are copied into calling assemblies when they compile, so changing
		/// this number means rebuilding every assembly that uses it.
		/// </summary>
		public const short OBSERVATION_TIME = 1;
		#region Private Resources

		CppFFTSpectrum fftSpectrum;
		CppFFTYAxis fftYAxis;
		CppFFTXAxis fftXAxis;
		CppCompositeControl cursorPanel;
		CppCompositeControl backPanel;
		CppCompositeControl parameterPanel;
		CppLabel averagingType;
		CppLabel avgNumberLabel;
		CppLabel triggerNumberLabel;
		CppLabel postWeighing;
		CppLabel scalingType;
		CppLabel spectrumDisplay;
		CppLabel frequencyCorrection;
		short dragLineEndX;

		/// <summary>
		/// ArrayList stores elements as object, so each read needs a cast, and value types such as
		/// float or short are boxed on insert.
		/// </summary>
		ArrayList graphLabels;
		ArrayList valueLabels;
		ArrayList frequencyLabels;
		ArrayList signatureLabels;
		ArrayList totalLabels;
		ArrayList totalTitleLabels;
		//For AWSpectrumViewer additional lables
		CppLabel auxCursorLabel;
		CppLabel auxCursorFrequencyLabel;
		CppLabel auxCursorValueLabel;	
		CppLabel auxCursorParameterLabel;
		CppLabel auxCursorParameterTitleLabel;
		CppLabel auxHarmonicIndexLabel;
		//For Tones
		CppLabel toneNameLabel;
		CppLabel toneCursorFreqLabel;
		CppLabel toneParamsLabel;
		CppLabel toneParamValueLabel;
       
		/// <summary>
		/// Indexed per graph; its size is set wherever it is allocated, and that size should match
		/// the graphs constant.
		/// </summary>
		bool[] isGraphOff;
		short noOfLines;
		
		ArrayList parameters; // contain array of string parameters
		ArrayList fftValues;
		ArrayList fftRawValues;
		ArrayList fftPositions;
		ArrayList fftPixelValues;

		string separator; // used for parameter values
		string parameterGroup;

		CursorProperties cursorProperties;

		// Determine the selected cursor
		Cursor selectedCursor;
		MainCursor    mainCursor;
		DeltaCursor   deltaCursor;
		ReferenceCursor referenceCursor;
		SymmetricDeltaCursor symmetricDeltaCursor;
		HarmonicCursor harmonicCursor;
		ToneCursor	  toneCursor;
		
		ArrayList cursorPixelValues;
		float	  cursorFrequency;
		bool isMainCursorSelected;
		bool isToneCursorSelected;
		string unitString;
		CppButton nextImage;
		CppButton previousImage;
		CppLabel CursorLabel;
		CppCompositeControl cursorSelectionPanel;
		UnitsPrefix unitsPrefix;

		string selectedCursorName;
		CppButton expandLeft;
		CppButton expandRight;

		CppButton jumpLeftImage;
		CppButton jumpRightImage;

		//variables for Tone Assessment
		short[] tonePixelPosition;	
		// These are all the ToneAssessment variables
		float[] toneFreq;
		float[] toneLevel;
		float[] toneAudibility;
		float[] maskingNoiseLevel;
		float[] criticalStartFreq;
		float[] criticalEndFreq;
		float toneAdjustment;		//used for 1/24th

		// this is used in grid calculations
		double  lowerLimitValue;
		double  upperLimitValue;

		short lowerLimitLevel;
		short upperLimitLevel;

		bool isXaxisLogScale;
		bool isAccSelected;

		string	dBref;

		// This is used in converting between values between engg and dB
		short AmplOffset;

		// This is used in converting between values between engg and dB
		double FreqOffset;
		short Graph0FFTLineNo;
		bool isFrequencyCorrectionOn;

		bool isHanning;
		string averagingText;
		string averagingValue;
		string triggerText;
		string triggerValue;
		string frequencyCorrectionText;
		string frequencyCorrectionValue;
		string postweightingText;
		string postweightingValue;
		bool isLeftSoftKeyPressed;
		CppButton activeSoftKey;
		/// <summary>
		/// These initializers only repeat the default of false; they set no other state.
		/// </summary>
		bool isToneAssessmentOn = false;
		bool toneAtCursorOn = false;
		string selectedToneParam;

		//variable containing the most prominent tone frequency
		float mostPromToneFreq;
		int mostPromToneIndex;	        // index at which most prominent tone occurs
		#endregion Private Resources
		#region Transient Variables

		bool mouseDownFlag;
		bool mouseDragFlag;
		bool firstDraw;
		short dragLineX;
		short dragLineY;
		/// <summary>
		/// The only transient flag here that starts as true rather than false.
		/// </summary>
		bool showTonesAndCursor = true;
		
		short[] toneLines;
		#endregion Transient Variables
		// events
		public EventHandler StylusDragStarted;
		public EventHandler StylusDragEnded;
		public EventHandler YaxisClick;
		public EventHandler XaxisClick;
		public EventHandler CursorSelectionLabelClick;
		public EventHandler SpectrumDisplayLabelClick;
		public EventHandler FrequencyCorrectionLabelClick;
		public EventHandler AveragingTypeClick;
		public EventHandler ScalingTypeClick;
		public EventHandler PostWeighingClick;
		public EventHandler GotCorrectedFrequency;
		public EventHandler GetValue;
		public EventHandler ConvertDBtoEngg;
		public EventHandler ConvertEnggToDb;
		public EventHandler ConvertSpecDisplay;
		public EventHandler DensityCorrection;
		public EventHandler ToneParamsClick;
		/// <summary>
		/// A plain public field with no validation, so any caller can set it to any short value,
		/// including zero or a negative number.
		/// </summary>
		public short noOfTones;
		public EventHandler ToneGeneratorFrequency;
		public EventHandler ToneParametersValue;
		public EventHandler ToneParametersResetValue;
		public bool isViewerOpened;
		private short mainCursorFFTLineNo;

		private float frequencyValue;
		public short mostPromToneLine;
		int auxCurFreqLabelLeft;
		int auxCurValueLabelWidth;
		int auxCurValueLabelLeft;
 
		bool disposed;
	}
}
