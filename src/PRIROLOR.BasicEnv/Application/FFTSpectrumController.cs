/*
 * Binds a spectrum view (CppFFTSpectrumView) to the model. UpdateValue receives changes to 42
 * setup and output parameters, identified by index, and pushes span, lines, centre frequency,
 * scaling, weighting, tone-assessment and y-axis state into the view. Two nested
 * FFTGraphController objects each tie one graph slot of the same view to a spectrum parameter and
 * feed it processed and raw values. Gestures and label clicks on the view open dropdown lists.
 * Their entries are action strings, parameter names, parameters or Command delegates, and
 * SelectedItem either routes or invokes each one. The XML constructor connects at once and creates
 * one graph controller per parsed Graph element; the other constructor creates two graph
 * controllers and waits for Initialize, which switches into viewer mode and connects. Fields such
 * as graphs, the drag coordinates, selectedToleranceWindow and the cursor and tone flags carry
 * state from the moment a menu opens to the selection that follows.
 */
using System;
using System.Xml;
using System.Collections;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using PRIROLOR.BasicEnv;
using PRIROLOR.BasicEnv.Calculations;
using PRIROLOR.BasicEnv.Hardware;
using PRIROLOR.BasicEnv.Presentation;
using PRIROLOR.Platform.Data;
using EventHandler = System.EventHandler;
using PRIROLOR.Platform.Utility;
using PRIROLOR.BasicEnv.DebugTraces;

namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// Owns the spectrum view, its event subscriptions and the list of graph controllers. Index
	/// constants below address slots of the inherited parameters and parameterNames arrays, and
	/// UpdateValue switches on the same numbers.
	/// </summary>
	public class FFTSpectrumController : ParameterController
	{
		#region Private constants

		/// <summary>
		/// Full-scale values used for the Accelerometer transducer family. MaxFullScale receives
		/// guiAccMaxFullScale as is, while FullScale receives guiAccFullScale / 100, which gives
		/// 280 in integer arithmetic.
		/// </summary>
		const int guiAccFullScale = 28000;
		const int guiAccMaxFullScale = 35000;

		//Number of tolerance windows provided
		const int _MAX_WINDOWS = 10;

		//Parameter definitions
		const byte CENTRE_FREQ = 3;
		/// <summary>
		/// Each byte constant is a slot index. Both constructors write a parameter name at that
		/// index before Connect, and UpdateValue receives the same index when that parameter
		/// changes. The highest index is 41, which is why the arrays are sized 42.
		/// </summary>
		const byte TOLERANCE_CHECK = 7;
		const byte LOWER_TOLERANCE_LIMIT = 8;
		const byte UPPER_TOLERANCE_LIMIT = 9;
		const byte FREQUENCY_RANGE_UPPER_LIMIT = 10;
		const byte FREQUENCY_RANGE_LOWER_LIMIT = 11;
		const byte TOLERANCE_WINDOW_NUMBER = 39;
		const byte TOLERANCE_SETUP_CHANGED_FROM_MEAS_PAGE = 40;
		const byte TOLERANCE_FOR = 41;

		const byte SPECTRUM_DISPLAY = 12;
		const byte FREQUENCY_CORRECTION = 14;
		const byte SCALING = 19;
		const byte POSTWEIGHTING = 20;
		/// <summary>
		/// WEIGHTING and VIEWERWEIGHTING share index 33, so both names address the single slot that
		/// is registered as "Weighting".
		/// </summary>
		const byte WEIGHTING = 33;
		const byte VIEWERWEIGHTING = 33;

		/// <summary>
		/// Averaging type also decides whether Proc_TW spectra can be shown. A change to Linear
		/// disconnects any graph that shows one.
		/// </summary>
		const byte AVERAGING_TYPE = 17;

		const byte TRANSDUCER_ID = 23;

		/// <summary>
		/// DECIMAL_POINT is slot 0, the first of the display-related slots. In viewer mode
		/// Initialize leaves slots 30, 31, 32 and 37 (pre-weighting, tone at cursor, channel-2
		/// transducer and save y-axis) without a name.
		/// </summary>
		const byte DECIMAL_POINT = 0;
		const byte FREQUENCYSPAN = 1;
		const byte FREQUENCYLINES = 2;
		const byte YAXISDISPLAY = 4;
		const byte MAXFULLSCALE = 5;
		const byte FULLSCALE = 6;
		const byte DECIBELREFERENCE = 13;
		const byte UNIT = 15;
		const byte WINDOWTYPE = 16;
		const byte AVERAGE_NUMBERS = 18;
		const byte TRIGGER = 21;
		const byte SET_YAXIS_PARAM = 22;
		/// <summary>
		/// MEAS_STATE is registered so the controller stays connected to the measurement state, but
		/// UpdateValue has no case for it. OnSetLimit and checkAlign read the state directly when
		/// they need it.
		/// </summary>
		const byte MEAS_STATE = 24;
		const byte SUSPEND_YAXIS_UPDATE = 25;
		const byte TONE_ASSESSMENT_STATUS = 26;
		const byte IS_TONE_DETECTED = 27;
		const byte TONEGENERATORFREQ = 28;
		const byte IS_TONE_CURSOR_SELECTED = 29;
		const byte PRE_WEIGHTING = 30;
		const byte TONE_AT_CURSOR = 31;
		const byte TRANSDUCER_ID_CHANNEL_2 = 32;
		const byte TONE_ASSESSMENT_PROGRESS = 34;
		const byte SET_X_AXIS = 35;
		const byte FULLSCALEACC = 36;
		const byte SAVE_YAXIS_PARAM = 37;
		const byte TOLERANCE_CAPTION = 38;

		/// <summary>
		/// Written in place of a zero tolerance level in SetWindowLimit, so a level of exactly 0 is
		/// never sent; 1e-24 goes out instead.
		/// </summary>
		const double ONE_YOCTO_VALUE = 1e-24;

		#endregion

		#region Internal implementation
		//FFT SPECTRUM Controls
		public CppFFTSpectrumView spectrum = null;

		//List of FFTGraphControllers
		ArrayList graphs = new ArrayList();
		/// <summary>
		/// Name of the cursor last chosen through CheckCursorSelection. ShowToneParametersValue
		/// publishes tone values only while it is "Tone" or "Tone Move".
		/// </summary>
		string newCursorSelected = "Main";
		/// <summary>
		/// Running counter used when graph controllers are created. The first graph receives 0 and
		/// the second 1, and graph 0 is the one that reports "SpectrumType" commands.
		/// </summary>
		int graphNumber = 0;
		/// <summary>
		/// Set only by the XML constructor after it subscribes to NoOfDecimals. Dispose removes
		/// that handler only when this flag is set.
		/// </summary>
		bool connectedToPreferences;
		/// <summary>
		/// Set by viewer Initialize. A second Initialize call first disconnects everything before
		/// reconnecting with new parameters.
		/// </summary>
		bool connected = false;
		/// <summary>
		/// Pixel coordinates of a stylus drag within the spectrum area. Spectrum_stylusDragStarted
		/// records the start, and Spectrum_stylusDragEnded records and clamps the end. The values
		/// then feed zooming, expanding and tolerance-window placement after a menu choice.
		/// </summary>
		short dragStartX;
		short dragStartY;
		short dragEndX;
		short dragEndY ;
		string channelName;
		/// <summary>
		/// Transducer-family parameter of the channel in use. It is looked up anew in each
		/// full-scale case and cleared on Dispose.
		/// </summary>
		IParameter family;
		/// <summary>
		/// Screen position of the menu opened at the end of a drag. ShowCursorMenu and
		/// ShowWindowMenu place their sub menus relative to this point.
		/// </summary>
		Point dragDropdownLocation;
		/// <summary>
		/// True only after viewer Initialize. It switches menus to their shorter viewer variants
		/// and routes "SpectrumType" commands through the viewer dispatcher.
		/// </summary>
		bool isViewer = false;
		/// <summary>
		/// True while the XML constructor runs Connect and ParseObject. The initial transducer
		/// updates then do not mark the y-axis as needing a new range.
		/// </summary>
		bool isConnecting = false;
		/// <summary>
		/// Static lock shared by all instances. Tone-assessment progress updates from different
		/// controllers cannot interleave their message-box calls.
		/// </summary>
		private static object noisySignalObject = new object();
		/// <summary>
		/// Moves the main cursor to the neighbouring tone on the left, but only while graph 0 shows
		/// a parameter. JumpRight does the same to the right.
		/// </summary>
		private void JumpLeft(object sender, EventArgs jumpLe)
		{			
			if(((FFTGraphController)graphs[0]).ParameterName != noParameterName)
				spectrum.SetMainAtTone("Left");
		}
		private void JumpRight(object sender, EventArgs jumpLe)
		{		
			if(((FFTGraphController)graphs[0]).ParameterName != noParameterName)
				spectrum.SetMainAtTone("Right");		
		}
		/// <summary>
		/// Highlighted row for the cursor menu in CursorLabel_Click. CheckCursorSelection sets it
		/// from the row that was picked, and each path that returns to the Main cursor resets it to
		/// 0.
		/// </summary>
		int cursorPriorSelectedIndex = 0;
		/// <summary>
		/// Graph 1's parameter, saved when the cursor leaves Main for another cursor type (graph 1
		/// is then switched off). It is reconnected when Main is selected again.
		/// </summary>
		private IParameter previousCursorGraph = null;
		/// <summary>
		/// Graph 0's parameter before selecting the tone cursor forced graph 0 to Proc_FFT. It is
		/// restored when the tone cursor is deselected.
		/// </summary>
		private IParameter previousToneGraph = null;
		/// <summary>
		/// Graph 1's parameter as it was at the last cursor selection. Graph 1 returns to it when
		/// tone assessment stops or is cancelled.
		/// </summary>
		private IParameter graphOnTonePanel = null;

		/// <summary>
		/// Unit-conversion helper shared with the model under "VUCS_PRIMARY_KEY", or under
		/// "VUCS_VIEW_KEY" in a viewer. It supplies scaling compensation, dB conversions, noise
		/// bandwidth, averaging time and effective time to the view's callbacks.
		/// </summary>
		VibrationUnitConversionScaled vibrationUnitConversionScaled = null;

		/// <summary>
		/// Tone results taken from graph 0's user object when a tone is detected.
		/// ShowToneParametersValue reads the tone list from here by the column index that the view
		/// reports.
		/// </summary>
		ToneObject toneSpecificUserObject = null;
		/// <summary>
		/// Set just before this controller changes IsToneCursorSelected. The
		/// IS_TONE_CURSOR_SELECTED case reacts only while the flag is set, then clears it.
		/// </summary>
		bool onCursorSelection = false;
		bool saveNotReset = false;
		bool openStartReset = false;
		/// <summary>
		/// The same form passed to the constructors, kept to show message boxes and to dispose the
		/// viewer dispatcher in Dispose's finally block.
		/// </summary>
		DynamicForm dynamicForm;
		/// <summary>
		/// Set when the user cancels a running tone assessment. The next progress update above zero
		/// then reactivates the main cursor.
		/// </summary>
		bool onAssessmentCancelled = false;
		/// <summary>
		/// Transducer id as a string at the last transducer or suspend update. When y-axis updates
		/// resume and the id has not changed (outside construction), the y-axis restore is skipped.
		/// </summary>
		private string prev_Transducer = null;
		bool isXAxisLogScale = false;
		string action = null;
		/// <summary>
		/// Tolerance window chosen in the window menus, counted from 1. It forms setup keys such as
		/// "ToleranceValue3", and minus one it is the zero-based window index used in drawing.
		/// </summary>
		int selectedToleranceWindow;
		/// <summary>
		/// Controls one graph slot of the shared view. parameters[0] is the spectrum shown in the
		/// slot and is chosen from a dropdown list. The class pairs that spectrum with a raw
		/// companion parameter, validates reference spectra against the current setup and pushes
		/// values into the view on each update.
		/// </summary>
		private class FFTGraphController : ParameterController
		{
			#region Constructor

			/// <summary>
			/// Measurement-page constructor. ParseObject reads the Graph element's Parameter name,
			/// then the "_INTERNAL_ FFT Display Parameters" group is taken as the list offered in
			/// the dropdown.
			/// </summary>
			public FFTGraphController(IModel model, object parent, DynamicForm form, 
				ArrayList parameterGroups, BKXmlTextReader xmlReader, 
				CppFFTSpectrumView fftSpectrum, int graphNumber):base(model, parent, form)
			{
				this.parameterGroups = parameterGroups;
				this.graphNumber = graphNumber;
				this.fftSpectrum = fftSpectrum;
				
				// The label click opens this graph's parameter menu. Dispose removes the same
				// handler; that works with a new delegate because delegates compare equal by
				// target and method.
				fftSpectrum.GetGraphLabel(graphNumber).Click += new EventHandler(GraphLabel_Click);
			
				// False makes Parameter_AfterChange stop after the first slot that matches the
				// sender.
				allowMultiRegistration = false;

				// Fills parameterNames[0] through ParseElement. That name is what ReConnect and
				// serialization use later.
				ParseObject(xmlReader, "Graph");
				
				//Set the connection status of the parameter group(s) for the main graph
				for (int i = 0, cnt = parameterGroups.Count; i < cnt; ++i)
				{
					if (((UserInterfaceParameterCollection)parameterGroups[i]).Name == "_INTERNAL_ FFT Display Parameters")
					{
						availableParameters = (UserInterfaceParameterCollection)parameterGroups[i];
					}

					if (((UserInterfaceParameterCollection)parameterGroups[i]).Name == groupName)
					{
						((UserInterfaceParameterCollection)parameterGroups[i]).InUse = true;
					}
				}

				// The rollback target starts as the "none" parameter, so a declined alignment
				// falls back to Off until a real selection has been made.
				previousSelectedGraph = form.GUIParameters[noParameterName];
				currentRawParameter = null;

				// Only graph 0 tells the dispatcher which spectrum type is shown, here using the
				// name read from XML.
				if (graphNumber == 0)
				{
					form.Dispatcher.PutCommand("SpectrumType", parameterNames[0], true);
				}
			}
			#endregion

			/// <summary>
			/// Viewer constructor. No XML is read and no group is attached; Initialize supplies the
			/// model, groups, available parameters and the starting parameter later.
			/// </summary>
			public FFTGraphController(IModel model, object parent, DynamicForm form, CppFFTSpectrumView fftSpectrum, int graphNumber) : base(model, parent, form)
			{
				this.model = model;
				this.graphNumber = graphNumber;
				this.fftSpectrum = fftSpectrum;
				allowMultiRegistration = true;	
				fftSpectrum.GetGraphLabel(graphNumber).Click += new EventHandler(GraphLabel_Click);
				
				currentRawParameter = null;
			}

			int graphNumber;
	
			CppFFTSpectrumView	fftSpectrum;

			bool connected = false;
			string groupName = "";
			bool isReferenceSpectrum = false;

			bool isViewer = false;

			private bool isConnected = false;
			private bool isAignmentInProgress = false;

			private IParameter previousSelectedGraph = null;
			private bool isSelectionDone = false;
			private bool isReferenceSpectrumValid = false;
			private bool alignMessageDisplayed = false;
			private int numberOfWindowsInDD = 0;

			/// <summary>
			/// Connects the graph for viewer mode. It disconnects any earlier binding first,
			/// connects to the given parameter (or to the localized "None" name when null), and for
			/// graph 0 reports the spectrum type through the viewer dispatcher.
			/// </summary>
			internal void Initialize (IModel model, ArrayList parameterGroups, int graphNumber, UserInterfaceParameterCollection availableParameters, IParameter parameter)
			{
				if (connected)
				{
					Disconnect();
					connected = false;
				}
				this.isViewer = true;
				this.model = model;
				this.parameterGroups = parameterGroups;
				this.graphNumber = graphNumber;
				this.availableParameters = availableParameters;
				
				if (parameter != null)
				{
					// ConnectAllParameters may fall back to "none" for a reference spectrum that
					// does not match the setup. isConnected must therefore be read after this
					// call, not assumed.
					ConnectAllParameters(parameter.Name);
					if (graphNumber == 0)
					{
						if (isConnected)
						{
							if (parameter.Name == "Proc_RefSpectrum")
							{
								// A reference spectrum is reported only once it has been accepted;
								// isReferenceSpectrumValid starts false and is set true in
								// SelectedItem.
								if(this.isReferenceSpectrumValid)
								{
									form.ViewerCommandDispatcher.PutCommand("SpectrumType", parameter.Name, true);
								}
							}
							else
							{
								form.ViewerCommandDispatcher.PutCommand("SpectrumType", parameter.Name, true);
							}
						}
						else
						{
							// When connecting ended unconnected, graph 0 reports "none" so the
							// dispatcher does not keep an earlier spectrum type.
							form.ViewerCommandDispatcher.PutCommand("SpectrumType", noParameterName, true);
						}
					}
				}
				else
				{
					ConnectAllParameters(model.Localization.GetString("GUI.Graph.None"));
				}
				connected = true;

			}				
			public IParameter PreviousSelectedGraph 
			{
				set {previousSelectedGraph = value; }
			}

			public bool IsGraphConnected
			{
				get{return isConnected;}
			}

			public bool IsReferenceSpectrum
			{
				get{return isReferenceSpectrum;}
			}

			/// <summary>
			/// Null until the base class has allocated parameters. Otherwise it returns slot 0, the
			/// spectrum currently shown in this graph.
			/// </summary>
			public IParameter MainParameter
			{
				get
				{
					IParameter param = null;

					if (parameters != null)
					{
						param = parameters[0];
					}

					return param;
				}
			}

			/// <summary>
			/// Marks the label active and allows the Off entry before building the menu anchored at
			/// the label. The width passed on is 0.
			/// </summary>
			private void GraphLabel_Click(object sender, EventArgs e)
			{
				int width = 0;
				CppControl so = (CppControl)sender;
				so.IsActive = true;
				allowNoneParameter = true;
				ShowParameters(so.GlobalLocation, width, parameters[0]);
			}

			/// <summary>
			/// Builds the graph's dropdown. It lists the available parameters, then "Save as
			/// reference", then "Off", plus a "Delta sum spectrum" submenu entry when exponential
			/// averaging has Sum windows with the check off. With 5 available parameters and
			/// allowNoneParameter set there are 7 rows: 0–4 parameters, 5 save, 6 Off. With
			/// allowNoneParameter false, noOfInternalParameters becomes Count − 1, so the last
			/// available parameter is not listed.
			/// </summary>
			public override void ShowParameters(Point location, int width, IParameter parameter)
			{
				if (availableParameters == null)
				{
					return;
				}
				bool[] subMenuFlags = null;
				string[] parameterNameStrings;
				object[]	command;
				int activeIndex = -1;
				bool isAverageTypeExponential = false;
				ToleranceCheck toleranceCheck;
				ToleranceValue toleranceType;

				int	noOfParameters = availableParameters.Count;
				int noOfInternalParameters = 0;
				
				ILocalizationManager lm = model.Localization;
				
				noOfParameters = availableParameters.Count + 1;

				if (allowNoneParameter)
				{
					noOfParameters++;
				}

				noOfInternalParameters = noOfParameters - 2;

				// Viewers do not offer the tolerance-window submenu; numberOfWindowsInDD keeps its
				// last value there.
				if (isViewer)
				{
					isAverageTypeExponential = false;
				}
				else
				{
					numberOfWindowsInDD = 0;
					// Counts windows whose check is Off and whose value type is Sum.
					// ShowGroupsForLimitExceedenceSpectrum sizes its arrays from this count and
					// must keep the same test.
					if ((AveragingType)model.SetupParameters["AveragingType"].Value == AveragingType.Exponential)
					{
						for (short i = 0; i < _MAX_WINDOWS; i++)
						{
							toleranceCheck = (ToleranceCheck)model.SetupParameters["ToleranceCheck"+ (i+1)].Value;
							toleranceType = (ToleranceValue)model.SetupParameters["ToleranceValue"+ (i+1)].Value;
							if((toleranceCheck == ToleranceCheck.Off)
								&& (toleranceType == ToleranceValue.Sum))
							{
								isAverageTypeExponential = true;
								numberOfWindowsInDD++;
							}
						}
					}
				}

				// The extra row is added after noOfInternalParameters was derived, so the submenu
				// entry lands at noOfInternalParameters + 2, the last row.
				if (isAverageTypeExponential)
				{
					noOfParameters++;
				}

				subMenuFlags = new bool[noOfParameters];

				parameterNameStrings = new string[noOfParameters];
				command = new object[noOfParameters];

				for (short i = 0; i < noOfInternalParameters; i++)
				{
					parameterNameStrings[i] = availableParameters[i].LocalName;
					command[i] = availableParameters[i].Name;
				}

				// Highlights the row of the parameter currently shown. It stays −1 when none of
				// the listed names matches.
				for (short i = 0; i < noOfInternalParameters; i++)
				{
					if (MainParameter.Name == command[i].ToString())
						activeIndex = i;
				}

				parameterNameStrings[noOfInternalParameters] = lm.GetString("GUI.FFTSpectrum.Graph.SaveAsRef");
				// A Command object is run directly by SelectedItem instead of being treated as a
				// parameter name.
				command[noOfInternalParameters] = new Command(SaveAsReference_Click);

				parameterNameStrings[noOfInternalParameters + 1] = lm.GetString("GUI.DropDownList.Off");
				// The Off row carries a null object. SelectedItem treats a null selection as the
				// request to disconnect the graph.
				command[noOfInternalParameters + 1] = null;

				if (MainParameter.Name == noParameterName)
				{
					activeIndex = noOfInternalParameters + 1;
				}

				if (isAverageTypeExponential)
				{
					parameterNameStrings[noOfInternalParameters + 2] = lm.GetString("GUI.FFTSpectrum.Graph.DeltaSumSpectrum");
					command[noOfInternalParameters + 2] = new Command(ShowGroupsForLimitExceedenceSpectrum);
					subMenuFlags[noOfParameters - 1] = true;
				}

				// With no current parameter the last row is highlighted, which is Off, or the
				// submenu entry when that is present.
				if (parameter == null)
				{
					activeIndex = noOfParameters - 1;
				}

				CppDropDownList.DropDownContents details = new CppDropDownList.DropDownContents();
				details.Indentation = null;
				details.SelectionNames = parameterNameStrings;
				details.SelectionObjects = command;
				details.PriorIndex = activeIndex; 
				if (isAverageTypeExponential)
				{
					details.SubMenuIndication = subMenuFlags;
				}

				ShowDropDownList(details, location, true);
			}

			/// <summary>
			/// Opens the submenu of Sum windows with the check off. Each row shows the window
			/// caption plus the TWMAX suffix and carries its Proc_TWn parameter. The submenu opens
			/// beside the row that was picked in the active list.
			/// </summary>
			private void ShowGroupsForLimitExceedenceSpectrum()
			{
				ToleranceCheck toleranceCheck;
				ToleranceValue toleranceType;
				int activeIndex = -1;

				string[] parameterNameStrings = null;
				object[] command = null;
				// Arrays are sized from the count made in ShowParameters. The loop below applies
				// the same Off and Sum test, so j ends at that count when the setup has not
				// changed in between.
				bool[] subMenuFlags = new bool[numberOfWindowsInDD];

				parameterNameStrings = new string[numberOfWindowsInDD];
				command = new object[numberOfWindowsInDD];
				int j = 0;

				for (short i = 0; i < _MAX_WINDOWS; i++)
				{
					toleranceCheck = (ToleranceCheck)model.SetupParameters["ToleranceCheck"+ (i+1)].Value;
					toleranceType = (ToleranceValue)model.SetupParameters["ToleranceValue"+ (i+1)].Value;
					if((toleranceCheck == ToleranceCheck.Off)
						&& (toleranceType == ToleranceValue.Sum))
					{
						parameterNameStrings[j] = (string)model.SetupParameters["ToleranceCaption"+ (i+1)].Value +
							model.Localization.GetString("GUI.FFTSpectrum.Graph.TWMAX");
						command[j] = GetParameter("Proc_TW" + (i+1).ToString());
						subMenuFlags[j++] = false;
					}
				}

				// Defaults to one past the last row, so nothing is highlighted unless the current
				// spectrum is one of the listed windows.
				activeIndex = numberOfWindowsInDD;

				for (short i = 0; i < j; i++)
				{
					if (MainParameter.Name == ((IParameter)command[i]).Name)
					{
						activeIndex = i;
					}
				}

				CppDropDownList so = form.DropDownLists[form.ActiveDropDown];
				// x is the right edge of the open list less 10 (_MAX_WINDOWS is reused as the
				// offset), and y is the top of the selected row: list top + SelectedIndex ×
				// LineHeight.
				Point location = new Point(so.Location.X + so.Width - _MAX_WINDOWS, so.Location.Y + so.SelectedIndex * CppControlStyle.LineHeight);

				CppDropDownList.DropDownContents details = new CppDropDownList.DropDownContents();
				details.Indentation = null;
				details.SelectionNames = parameterNameStrings;
				details.SelectionObjects = command;
				details.PriorIndex = activeIndex; 
				details.SubMenuIndication = subMenuFlags;

				ShowDropDownList(details, location, false);
			}

			/// <summary>
			/// Closes the menu, then asks the dispatcher to store the current spectrum as the
			/// reference, unless the graph is Off or already shows the reference.
			/// </summary>
			private void SaveAsReference_Click()
			{
				Closed();
				if (MainParameter.Name != noParameterName && MainParameter.Name != "Proc_RefSpectrum" )
				{
					form.Dispatcher.PutParameter(GetParameter("SaveAsRef"), MainParameter.Name);
				}
			}

			/// <summary>
			/// Applies a choice from this graph's menus. Commands run directly. A parameter picked
			/// from a submenu (ActiveDropDown other than 0) connects and closes every list. A name
			/// from the top list notifies the group, then connects. A null object switches the
			/// graph off. Graph 0 then reports the new spectrum type, except for the reference
			/// spectrum, which is reported after alignment.
			/// </summary>
			protected override void SelectedItem(bool ok)
			{		
				IParameter[] param = new IParameter[1];
				// Set before anything else so a reference spectrum chosen now is treated as valid
				// until checkAlign finds otherwise.
				isReferenceSpectrumValid = true;
				base.SelectedItem(ok);
				if (!ok)
				{
					return;
				}

				if (form.DropDownLists[form.ActiveDropDown].SelectedObject is Command)
				{
					Command command = (Command) form.DropDownLists[form.ActiveDropDown].SelectedObject;
					
					if (command != null)
					{
						command();
					}
					else
					{
						Closed();
					}

					return;
				}
				if (dropDownSelectedObject != null)
				{
					if (form.ActiveDropDown != 0)
					{
						param[0] = (IParameter) form.DropDownLists[form.ActiveDropDown].SelectedObject;
						ConnectAllParameters(param[0].Name);
						CloseAll();
					}
					else
					{
						// The current spectrum becomes the rollback target in case the new choice
						// is a reference spectrum that the user then declines to align.
						previousSelectedGraph = MainParameter;
						param[0] = GetParameter((string) dropDownSelectedObject);
						availableParameters.OnParameterChanged(parameters[0], param[0]);
						// Suppresses ConnectAllParameters' reference-spectrum mismatch check
						// during this connect. The mismatch is then handled by checkAlign, with
						// its prompts, when the value arrives.
						isSelectionDone = true;
						ConnectAllParameters(param[0].Name);
						isSelectionDone = false;
						Closed();
					}
				}
				else
				{
					previousSelectedGraph = MainParameter;
					param[0] = form.GUIParameters[noParameterName];
					ConnectAllParameters(param[0].Name);
					previousSelectedGraph = form.GUIParameters[noParameterName];
					Closed();
				}

				if (("Proc_RefSpectrum" != param[0].Name) && (graphNumber == 0))
				{
					if (isViewer)
					{
						form.ViewerCommandDispatcher.PutCommand("SpectrumType", param[0].Name, true);
					}
					else
					{
						form.Dispatcher.PutCommand("SpectrumType", param[0].Name, true);
					}	
				}
			}
			/// <summary>
			/// Validates the reference spectrum against the live FFT setup. A different non-empty
			/// transducer rejects it through OnTransducerChange. A changed span, lines, centre or
			/// pre-weighting leads to an alignment prompt, or in a viewer to a warning and a
			/// revert. A matching setup draws it with the stored raw reference.
			/// </summary>
			private void checkAlign()
			{
				// Raised for the duration of the call, so that UpdateValue triggered by the resets
				// and reconnects below does not enter checkAlign again.
				alignMessageDisplayed = true;
				string xducer = "";
				ConstantBandwidthAxisDescriptor fftDescriptor = (ConstantBandwidthAxisDescriptor) GetParameter("Proc_FFT").Descriptors[ConstantBandwidthAxisDescriptor.DescriptorType];
				ConstantBandwidthAxisDescriptor mainParamDescriptor;

				xducer = fftDescriptor.Transducer;
			
				mainParamDescriptor = (ConstantBandwidthAxisDescriptor) MainParameter.Descriptors[ConstantBandwidthAxisDescriptor.DescriptorType];
				
				if (mainParamDescriptor != null)
				{
					// A reference without a recorded transducer counts as compatible with any
					// transducer.
					if ((!String.IsNullOrEmpty(mainParamDescriptor.Transducer)) && (xducer != mainParamDescriptor.Transducer))
					{
						ShowMessageBox(model.Localization.GetString("GUI.Warning.AlignReferenceSpectrumTransducersDifferent"), 
							PopUpButtons.Cancel, 
							PopUpSeverity.Information,
							new MessageBoxClass.OnAnswered(this.OnTransducerChange));
						isReferenceSpectrumValid = false;
					}
					else
					{
						if (IsSetupChanged(mainParamDescriptor))
						{
							// Viewers cannot realign. The graph returns to the previously selected
							// spectrum, or to Off when none was recorded, and a warning is shown.
							if (isViewer)
							{
								IParameter[] temp = new IParameter[parameters.Length];
								//FFT parameters
								if (previousSelectedGraph == null)
								{
									previousSelectedGraph = form.GUIParameters[noParameterName];
								}
							
								temp[0] = previousSelectedGraph;

								if (noParameterName != temp[0].Name)
								{
									availableParameters.OnParameterChanged(parameters[0], temp[0]);
								}
								ConnectAllParameters(temp[0].Name);
								previousSelectedGraph = form.GUIParameters[noParameterName];

							ShowMessageBox(model.Localization.GetString("GUI.Warning.AlignReferenceSpectrumViewer"), 
								PopUpButtons.Cancel, 
								PopUpSeverity.Warning, null);

							isReferenceSpectrumValid = false;
							alignMessageDisplayed = false;
								return;
							}
							// While a measurement runs, the graph is cleared and the
							// running-measurement wording of the alignment question is used. Both
							// prompts answer into OnAlign.
							if ((States)(int)GetParameter("MeasState").Value == States.Running)
							{
								fftSpectrum.ResetGraph(graphNumber);

							ShowMessageBox(model.Localization.GetString("GUI.Warning.AlignReferenceSpectrumMeasStopped"), 
								PopUpButtons.OkAndCancel, 
								PopUpSeverity.Information,
								new MessageBoxClass.OnAnswered(this.OnAlign));
							isReferenceSpectrumValid = false;
							alignMessageDisplayed = false;
								return;
							}
							else
							{
								fftSpectrum.ResetGraph(graphNumber);

							ShowMessageBox(model.Localization.GetString("GUI.Warning.AlignReferenceSpectrum"), 
								PopUpButtons.OkAndCancel, 
								PopUpSeverity.Information,
								new MessageBoxClass.OnAnswered(this.OnAlign));
							isReferenceSpectrumValid = false;
							alignMessageDisplayed = false;
								return;
							}
						}
						else
						{
							// The raw companion of a reference spectrum is kept in the model under
							// "REFSPECTRUM_KEY" rather than as a named parameter.
							currentRawParameter = (IParameter) model.RetriveValue("REFSPECTRUM_KEY");

							fftSpectrum.SetSpectrumValue((double[]) MainParameter.Value, (short[]) currentRawParameter.Value, graphNumber);

							if (mainParamDescriptor != null)
							{
								fftSpectrum.SetGraphTotal(mainParamDescriptor.Total, graphNumber);
							}					
							// With the tone cursor active, a valid reference on graph 0 resets
							// tone detection and reports the reference as the spectrum type.
							if(fftSpectrum.IsToneCursorSelected )
							{
								model.OutputParameters["IsToneDetected"].ValueBoolean = false;
								if ((graphNumber == 0) && (isReferenceSpectrumValid))
								{
									if(isViewer)
									{
										form.ViewerCommandDispatcher.PutCommand("SpectrumType", "Proc_RefSpectrum", true);
									}
									else
									{
										form.Dispatcher.PutCommand("SpectrumType", "Proc_RefSpectrum", true);
									}
								}
							}
						}
						
						previousSelectedGraph = form.GUIParameters[noParameterName];
					}
				}
				alignMessageDisplayed = false;
			}
			/// <summary>
			/// Runs for either answer: clears the graph and returns to the spectrum shown before
			/// the reference was picked, then resets the rollback target to "none".
			/// </summary>
			void OnTransducerChange (PopUpAnswer answer)
			{			
				fftSpectrum.ResetGraph(graphNumber);
				IParameter[] temp = new IParameter[parameters.Length];
				//FFT parameters
				temp[0] = previousSelectedGraph;
				if (noParameterName != temp[0].Name)
				{		
					availableParameters.OnParameterChanged(parameters[0], temp[0]);
				}
				ConnectAllParameters(temp[0].Name);
				previousSelectedGraph = form.GUIParameters[noParameterName];
			}

			/// <summary>
			/// Returns true when any descriptor field differs from the current view setup. A field
			/// of −1 in the descriptor matches anything. Example: span −1, pre-weighting 2 against
			/// setup 2, equal centre, but 400 lines against the view's 800 gives true. A missing
			/// PreWeighting setup parameter compares as 0.
			/// </summary>
			bool IsSetupChanged(ConstantBandwidthAxisDescriptor dataDescriptor)
			{
			short weightingType = 0; 
			if ((model.SetupParameters["PreWeighting"] != null))
			{
                weightingType = (short)(PreWeighting)model.SetupParameters["PreWeighting"].Value;
			}

				if (
					(fftSpectrum.FrequencySpan == dataDescriptor.Span ||
					dataDescriptor.Span == -1) &&
					(weightingType == dataDescriptor.PreWeightingType ||
					dataDescriptor.PreWeightingType == -1) &&
					(fftSpectrum.CentreFrequency == dataDescriptor.CenterFrequency ||
					dataDescriptor.CenterFrequency == -1f) &&
					(fftSpectrum.TotalNoOfFFTLines == dataDescriptor.FFTLines ||
					dataDescriptor.FFTLines == -1))
				{
					return false;
				}
				return true;
			}

			/// <summary>
			/// A Cancel answer starts alignment: an "AlignCurrent" command whose completion
			/// callback redraws the data; graph 0 reports the reference type and the total is
			/// refreshed. Any other answer returns the graph to the previous spectrum and reports
			/// that spectrum through the measurement dispatcher.
			/// </summary>
			void OnAlign(PopUpAnswer answer)
			{
				ConstantBandwidthAxisDescriptor dataDescriptor;
				if (answer == PopUpAnswer.Cancel)
				{
					form.Dispatcher.PutCommand("AlignCurrent", (string) null, true, true, null, new CommandDispatcher.CommandDelegate(SetSpectrumValueAfterAlign), null, null, null, null, Int32.MinValue, Int32.MinValue);
					// Marked after queuing. While set, span, lines, centre and pre-weighting
					// updates in the outer controller leave this reference graph connected.
					isAignmentInProgress = true;
					if (graphNumber == 0)
					{
						if (isViewer)
						{

							form.ViewerCommandDispatcher.PutCommand("SpectrumType", "Proc_RefSpectrum", true);
						}
						else
						{
							form.Dispatcher.PutCommand("SpectrumType", "Proc_RefSpectrum", true);
						}
					}
					dataDescriptor = (ConstantBandwidthAxisDescriptor) MainParameter.Descriptors[ConstantBandwidthAxisDescriptor.DescriptorType];
					if (dataDescriptor != null)
					{
						fftSpectrum.SetGraphTotal(dataDescriptor.Total, graphNumber);
					}
					previousSelectedGraph = form.GUIParameters[noParameterName];
				}
				else
				{
					IParameter[] temp = new IParameter[parameters.Length];
					//FFT parameters
					temp[0] = previousSelectedGraph;
					if (noParameterName != temp[0].Name)
					{
					availableParameters.OnParameterChanged(parameters[0], temp[0]);
					}
					ConnectAllParameters(temp[0].Name);
					form.Dispatcher.PutCommand("SpectrumType", temp[0].Name, true);
					previousSelectedGraph = form.GUIParameters[noParameterName];
				}
			}

			/// <summary>
			/// Completion callback of "AlignCurrent". It picks the raw companion (Proc_FFT →
			/// Raw_FFT, Proc_MAX → Raw_MAX, anything else → the stored reference raw data),
			/// refreshes the total and values, then clears the in-progress flag even when the graph
			/// is Off.
			/// </summary>
			private void SetSpectrumValueAfterAlign()
			{
				if (MainParameter.Name != noParameterName)
				{
					if (MainParameter.Name == "Proc_FFT")
					{
						currentRawParameter = GetParameter("Raw_FFT");
					}
					else if (MainParameter.Name == "Proc_MAX")
					{
						currentRawParameter = GetParameter("Raw_MAX");
					}
					else
					{
						currentRawParameter = (IParameter) model.RetriveValue("REFSPECTRUM_KEY");
					}

					ConstantBandwidthAxisDescriptor dataDescriptor = (ConstantBandwidthAxisDescriptor) MainParameter.Descriptors[ConstantBandwidthAxisDescriptor.DescriptorType];
					fftSpectrum.SetGraphTotal(dataDescriptor.Total, graphNumber);
					if (currentRawParameter != null && MainParameter != null)
					{
						fftSpectrum.SetSpectrumValue((double[]) MainParameter.Value, (short[]) currentRawParameter.Value, graphNumber);
					}
				}
				isAignmentInProgress = false;
			}

			/// <summary>
			/// Drops the current registration, then connects to the "none" parameter. The outer
			/// controller uses this to invalidate reference graphs after setup changes.
			/// </summary>
			public void ConnectToNoneParameter()
			{
				Disconnect();
				IParameter[] temp = new IParameter[1];
				temp[0] = form.GUIParameters[noParameterName];
				ConnectAllParameters(temp[0].Name);
			}

			/// <summary>
			/// Blanks the slot: the label shows "None" and the values are cleared. For graph 0 it
			/// also reports "none", marks every tone result output undefined and sets the tone
			/// indicator to OffSelected. parameterNames is cleared, so ParameterName returns null
			/// and ReConnect does nothing until a new name is set.
			/// </summary>
			private void ResetGraph()
			{
				fftSpectrum.GetGraphLabel(graphNumber).Text = model.Localization.GetString("GUI.Graph.None");
				fftSpectrum.ResetSpectrumValues(graphNumber);
				if (graphNumber == 0)
				{
					if (isViewer)
					{
						form.ViewerCommandDispatcher.PutCommand("SpectrumType", noParameterName, true);
					}
					else
					{
						form.Dispatcher.PutCommand("SpectrumType", noParameterName, true);
					}

					model.OutputParameters["Lpn"].Undefined = true;
					model.OutputParameters["Lpti"].Undefined = true;
					model.OutputParameters["SCB-ECB"].Undefined = true;
					model.OutputParameters["Lta"].Undefined = true;
					model.OutputParameters["Adjustment"].Undefined = true;
					model.OutputParameters["Lpt"].Undefined = true;
					model.OutputParameters["CFCB"].Undefined = true;
					model.OutputParameters["IsToneDetected"].SetValue(false);
					model.OutputParameters["ToneStatusIndicator"].SetValue((short)StatusCodeIndicators.OffSelected);
				}

				parameterNames = null;
			}

			/// <summary>
			/// Reconnects by the stored name. The outer controller sets ParameterName first and
			/// then calls this to switch a graph to another spectrum.
			/// </summary>
			public override void ReConnect()
			{
				if (parameterNames != null)
				{
					if (parameterNames.Length > 0)
					{
						ConnectAllParameters(parameterNames[0]);
					}
				}
			}

			public override void Disconnect()
			{
				base.Disconnect();
				isConnected = false;
				isAignmentInProgress = false;
			}

			public bool IsAlignmentInProgress
			{
				get
				{
					return isAignmentInProgress;
				}
			}

			/// <summary>
			/// The setter writes into the existing array and requires parameterNames to be
			/// non-null; after ResetGraph cleared it, the write throws.
			/// </summary>
			public string ParameterName
			{
				get 
				{
					if (parameterNames != null)
					{
						return parameterNames[0];
					}

					return null;
				}
				set { parameterNames[0] = value; }
			}

			public void SelectOff()
			{
				IParameter[] temp = new IParameter[1];
				temp[0] = form.GUIParameters[noParameterName];
				ConnectAllParameters(temp[0].Name);
			}

			/// <summary>
			/// Under the instance lock, a unit change on slot 0 updates the view's unit text. With
			/// allowMultiRegistration false, handling stops after the first slot that matches the
			/// sender.
			/// </summary>
			protected override void Parameter_AfterChange(object sender, ParameterEventArgs eventArgs)
			{
				lock (this)
				{
					base.Parameter_AfterChange (sender, eventArgs);
					IParameter param = (IParameter) sender;

					for (int i = 0, count = parameters.Length; i < count; ++i)
					{
						if (parameters[i] == param)
						{
							ParameterChange part = eventArgs.Part;

							if (part == ParameterChange.Unit)
							{
								UpdateUnit(i);
							}

							if (!allowMultiRegistration)
							{
								return;
							}
						}
					}
				}
			}
			

			/// <summary>
			/// Connects by name under the lock. A reference spectrum from outside a menu selection
			/// falls back to "none" when its transducer or setup differs. "none" blanks and
			/// disables the graph. Proc_TW spectra connect only with the window's check Off, its
			/// value Sum and Exponential averaging. currentRawParameter is cleared so UpdateValue
			/// resolves the matching raw parameter again.
			/// </summary>
			protected override void ConnectAllParameters(string parameter)
			{
				lock(this)
				{
					IParameter param = GetParameter(parameter);
					if ("Proc_RefSpectrum" == param.Name && !isSelectionDone)
					{
						ConstantBandwidthAxisDescriptor fftDescriptor = (ConstantBandwidthAxisDescriptor) GetParameter("Proc_FFT").Descriptors[ConstantBandwidthAxisDescriptor.DescriptorType];
						ConstantBandwidthAxisDescriptor testDescriptor = (ConstantBandwidthAxisDescriptor) param.Descriptors[ConstantBandwidthAxisDescriptor.DescriptorType];
						if (((fftDescriptor.Transducer != testDescriptor.Transducer) && ("" != testDescriptor.Transducer)) || (IsSetupChanged(testDescriptor)))
						{
							ResetGraph();
							fftSpectrum.DisableGraph(graphNumber);
							isConnected = false;
							isReferenceSpectrum = false;
							currentRawParameter = null;
							ConnectToNoneParameter();
							return;
						}
					}
					if (param.Name == noParameterName)
					{
						ResetGraph();
						IParameter[] temp = new IParameter[1];
						temp[0] = param;
						fftSpectrum.DisableGraph(graphNumber);
						ConnectToParameter(temp);
						isConnected = false;
					}
					else if (param.Name.Contains("Proc_TW"))
					{
						// Takes everything after the seven characters of "Proc_TW" as the window
						// number, for example "Proc_TW10" → "10", to build the setup keys.
						string  toleranceWindowNumber = param.Name.Substring(7);
						ToleranceCheck toleranceCheck =	ToleranceCheck.Off;
						ToleranceValue toleranceValue = ToleranceValue.Sum;
						toleranceCheck = (ToleranceCheck)model.SetupParameters["ToleranceCheck"
							+ toleranceWindowNumber].Value;
						toleranceValue = (ToleranceValue)model.SetupParameters["ToleranceValue"
							+ toleranceWindowNumber].Value;
						if ((toleranceCheck == ToleranceCheck.On)
							|| (toleranceValue == ToleranceValue.Peak)
							|| ((AveragingType) model.SetupParameters["AveragingType"].Value ==
							AveragingType.Linear))
						{
							ConnectToNoneParameter();
						}
						else
						{
							ConnectToSelectedParameter(param);
						}
					}
					else
					{
						ConnectToSelectedParameter(param);
					}
					currentRawParameter = null;
				}
			}
			
			/// <summary>
			/// Enables the slot, registers the parameter and marks the graph connected. A pending
			/// log-to-dB transition (logToDbFlag 2) triggers a y-axis auto zoom before the flag is
			/// reset. An undefined parameter leaves the slot empty.
			/// </summary>
			private void ConnectToSelectedParameter(IParameter mainParameter)
			{					
				fftSpectrum.EnableGraph(graphNumber);
				IParameter[] temp = new IParameter[1];
				temp[0] = mainParameter;
				ConnectToParameter(temp);
				isConnected = true;

				if (fftSpectrum.FFTYaxis.logToDbFlag == 2)
				{
					fftSpectrum.YAxisOperations("YAxis AutoZoom");
				}
				fftSpectrum.FFTYaxis.logToDbFlag = 0;				
				if (mainParameter.Undefined)
				{
					fftSpectrum.ResetGraph(graphNumber);
				}
			}

			#region Protoneac Property Udpate methods

			/// <summary>
			/// Sets the graph label to the parameter's local name and records whether it is the
			/// reference spectrum. That flag decides which branch UpdateValue takes and how the
			/// outer controller treats the graph on setup changes.
			/// </summary>
			public override void UpdateName(int index)
			{
				IParameter param = parameters[index];
				if (param == null)
				{
					return;
				}

				try
				{
					switch (index)
					{
						case 0:
						{
							fftSpectrum.GetGraphLabel(graphNumber).Text = param.LocalName;
							if ("Proc_RefSpectrum" == param.Name)
							{
								isReferenceSpectrum = true;
							}
							else 
							{
								isReferenceSpectrum = false;
							}
							break;
						}
					}
				}
				catch
				{
					string message = "FFTSCtrl." + Controller.UN + Controller.colon + param.Name;
					DebugPrint.Trace(message, true);
					
					if (isDevelopmentBuild)
					{
						throw new InvalidOperationException(message);
					}
				}
			}

			public override void UpdateUnit(int index)
			{
				IParameter param = parameters[index];
				if (param == null)
				{
					return;
				}

				try
				{
					switch (index)
					{
						case 0:
						{
							fftSpectrum.UnitString = param.UnitOutput.UnitText;
							break;
						}
					}
				}
				catch
				{
					string message = "FFTSCtrl." + Controller.UU + Controller.colon + param.Name;
					DebugPrint.Trace(message, true);

					if (isDevelopmentBuild)
					{
						throw new InvalidOperationException(message);
					}
				}
			}

			/// <summary>
			/// Pushes a new spectrum to the view. A reference spectrum goes through checkAlign
			/// instead and returns. Other spectra whose descriptor differs from the view setup make
			/// the view adopt the descriptor's span, centre and lines, and move the cursor to the
			/// centre if the cursor is unset. The raw companion is then resolved by name, and the
			/// total and both value arrays are set.
			/// </summary>
			public override void UpdateValue(int index)
			{
				IParameter param = parameters[index];
				try
				{
					switch (index)
					{
						case 0:
						{
							if (param != null)
							{
								if (!param.Undefined && param.Enabled)
								{
									ConstantBandwidthAxisDescriptor dataDescriptor;
									dataDescriptor = (ConstantBandwidthAxisDescriptor) param.Descriptors[ConstantBandwidthAxisDescriptor.DescriptorType];
									if (dataDescriptor != null)
									{
										if (isReferenceSpectrum)
										{
											if (!alignMessageDisplayed)
											{
												checkAlign();
											}							
											return;
										}
										else
										{
                                            if(IsSetupChanged(dataDescriptor))
												{
													fftSpectrum.FrequencySpan = (short) dataDescriptor.Span;
													fftSpectrum.CentreFrequency = dataDescriptor.CenterFrequency;
													// float.MinValue in CursorFrequency marks a cursor
													// that has never been placed.
													if ((float)fftSpectrum.CursorFrequency == float.MinValue)
													{
														fftSpectrum.CursorFrequency = (float)dataDescriptor.CenterFrequency;
													}
													fftSpectrum.TotalNoOfFFTLines = (short) dataDescriptor.FFTLines;
													fftSpectrum.UpdateCursorOnSetupChange();
												}
										}
									}
								
									if (noParameterName != param.Name)
									{
										// Raw companion parameters by spectrum name: Proc_FFT →
										// Raw_FFT, Proc_MAX → Raw_MAX, Proc_RefSpectrum → the
										// stored reference raw data, Proc_TWn → Raw_TWn. Each is
										// reassigned only when it differs from the current one.
										if (MainParameter.Name == "Proc_FFT")
										{
											if (currentRawParameter != GetParameter("Raw_FFT"))
											{
												currentRawParameter = GetParameter("Raw_FFT");
											}
										}
										else if (MainParameter.Name == "Proc_MAX")
										{
											if (currentRawParameter != GetParameter("Raw_MAX"))
											{
												currentRawParameter = GetParameter("Raw_MAX");
											}
										}
										else if (MainParameter.Name == "Proc_RefSpectrum")
										{
											if (currentRawParameter != (IParameter) model.RetriveValue("REFSPECTRUM_KEY"))
											{
												currentRawParameter = (IParameter) model.RetriveValue("REFSPECTRUM_KEY");
											}
										}
										else if (MainParameter.Name.Contains("Proc_TW"))
										{
											string  toleranceWindowNumber = MainParameter.Name.Substring(7);
											if (currentRawParameter != GetParameter("Raw_TW" + toleranceWindowNumber))
											{
												currentRawParameter = GetParameter("Raw_TW" + toleranceWindowNumber);
											}
										}

										if (dataDescriptor != null)
										{
											fftSpectrum.SetGraphTotal(dataDescriptor.Total, graphNumber);
										}
										
										// The processed values are doubles and the raw values are
										// shorts. Both arrays go to the same graph slot in one
										// call.
										fftSpectrum.SetSpectrumValue((double[]) param.Value, (short[]) currentRawParameter.Value, graphNumber);
									}
								
								}
							}
							break;
						}
					}
				}
				catch
				{
					string message = "FFTGCtrl." + Controller.UV + Controller.colon + ((param != null) ? param.Name : index.ToString());
					DebugPrint.Trace(message, true);
					
					if (isDevelopmentBuild)
					{
						throw new InvalidOperationException(message);
					}
				}
			}
			#endregion

			/// <summary>
			/// A Graph element holds only a Parameter text node. It becomes a one-element
			/// parameterNames array, and any other tag is skipped.
			/// </summary>
			protected override void ParseElement(BKXmlTextReader xmlReader)
			{
				string name = xmlReader.Name;

				switch (name)
				{
					case "Parameter":
					{
						xmlReader.Read();
						if (xmlReader.NodeType == XmlNodeType.Text)
						{
							parameterNames = new string[1];
							parameterNames[0] = xmlReader.Value;
						}
						break;
					}

					default:
					{
						DiscardTag(xmlReader, name);
						break;
					}
				}
			}
			
			#region IBKSerializable Members
			/// <summary>
			/// Writes the Graph and Parameter element pair that ParseElement reads back. When no
			/// name is stored it writes the "none" parameter name.
			/// </summary>
			public override void BKXmlSerialize(XmlTextWriter xmlTextWriter)
			{
				xmlTextWriter.WriteStartElement("Graph");
				xmlTextWriter.WriteStartElement("Parameter");
				if (parameterNames != null && parameterNames[0] != null)
				{
					xmlTextWriter.WriteString(parameterNames[0]);	
				}
				else
				{
					xmlTextWriter.WriteString(noParameterName);	
				}
				xmlTextWriter.WriteEndElement();
				xmlTextWriter.WriteEndElement();
			}
			#endregion

			#region IDisposable Members

			/// <summary>
			/// Runs once per instance. The label handler is removed under the lock before the view
			/// reference is dropped, and base disposal runs in finally even if unsubscribing
			/// throws.
			/// </summary>
			protected override void Dispose (bool disposing)
			{
				if (!disposed)
				{
					try
					{
						lock (this)
						{
							if (disposing && fftSpectrum != null)
							{
								fftSpectrum.GetGraphLabel(graphNumber).Click -= new EventHandler(GraphLabel_Click);
								fftSpectrum = null;
							}
						}
					}
					finally
					{
						base.Dispose (disposing);
					}
				}
			}

			#endregion

		}
		#endregion

		#region ICTIControl Members

		/// <summary>
		/// Entry point for every registered parameter change. The index names the changed slot, and
		/// each case copies the value into the view or adjusts graphs. A failure in any case is
		/// traced and, in development builds only, rethrown.
		/// </summary>
		public override void UpdateValue(int index)
		{
			IParameter param = parameters[index];
			if (param == null)
			{
				return;
			}
			ChannelUsed channelUsed = ChannelUsed.Channel1;
			int nReturn;
			ConstantBandwidthAxisDescriptor dataDescriptor = null;
			bool graphExtist;
			int scaleCompFactor = 0;

			try
			{
				switch (index)
				{
					#region Decimal Point
					case DECIMAL_POINT:
					{
						if (!param.Undefined)
						{
							spectrum.Separator = param.ValueString;
						}
						break;
					}
					#endregion
					#region Frequency Span
					// A span change is applied to the view only when no graph shows live,
					// non-reference data; such a graph adopts the span from its own data
					// descriptor instead. Each reference graph that is not mid-alignment is
					// switched to "none" when the span differs or the graph is connected, unless
					// its descriptor has span −1. In a viewer the descriptor is not looked up.
					case FREQUENCYSPAN:
					{
						if (!param.Undefined)
						{
						graphExtist = true;
						for (int i = 0; i < graphs.Count; i++)
						{
							dataDescriptor = null;
							if (!isViewer)
							{
								if (((FFTGraphController)graphs[i]).ParameterName != noParameterName)
								{
									dataDescriptor = (ConstantBandwidthAxisDescriptor) model.OutputParameters[((FFTGraphController)graphs[i]).ParameterName].Descriptors[ConstantBandwidthAxisDescriptor.DescriptorType];
								}
							}
							if (((FFTGraphController)graphs[i]).IsGraphConnected && !((FFTGraphController)graphs[i]).IsReferenceSpectrum)
							{
								graphExtist = false;
							}
							else if (!((FFTGraphController)graphs[i]).IsAlignmentInProgress && ((FFTGraphController)graphs[i]).IsReferenceSpectrum)
							{
								if (dataDescriptor != null)
								{
									if ((spectrum.FrequencySpan != (short) param.ValueInt32 || ((FFTGraphController)graphs[i]).IsGraphConnected)
										&& dataDescriptor.Span != -1)
									{
										((FFTGraphController)graphs[i]).ConnectToNoneParameter();
									}
								}
								else if (spectrum.FrequencySpan != (short) param.ValueInt32 || ((FFTGraphController)graphs[i]).IsGraphConnected)
								{
									((FFTGraphController)graphs[i]).ConnectToNoneParameter();
								}
							}
						}
							
						if (graphExtist)
						{
							// The old span is kept so the cursor is recalculated only on a real
							// change; the same pattern follows for lines and centre frequency.
							short currentSpan = (short) (spectrum != null ? spectrum.FrequencySpan : 0);
							(spectrum).FrequencySpan = (short) param.ValueInt32;
										
							//The cursor is only updated when the span itself has changed.
							if (currentSpan != (short) param.ValueInt32)
							{
		                        spectrum.UpdateCursorOnSetupChange();
							}
						}
						}
						break;
					}
					#endregion
					#region Frequency Lines
					// Same rules as the span case, applied to the number of FFT lines and the
					// descriptor's FFTLines.
					case FREQUENCYLINES:
					{
						if (!param.Undefined)
						{
						graphExtist = true;
						for (int i = 0; i < graphs.Count; i++)
						{
							dataDescriptor = null;
							if (!isViewer)
							{
								if (((FFTGraphController)graphs[i]).ParameterName != noParameterName)
								{
									dataDescriptor = (ConstantBandwidthAxisDescriptor) model.OutputParameters[((FFTGraphController)graphs[i]).ParameterName].Descriptors[ConstantBandwidthAxisDescriptor.DescriptorType];
								}
							}
							if (((FFTGraphController)graphs[i]).IsGraphConnected && !((FFTGraphController)graphs[i]).IsReferenceSpectrum)
							{
								graphExtist = false;
							}
							else if (!((FFTGraphController)graphs[i]).IsAlignmentInProgress && ((FFTGraphController)graphs[i]).IsReferenceSpectrum)
							{
								if (dataDescriptor != null)
								{
									if ((spectrum.TotalNoOfFFTLines != (short) param.ValueInt32|| ((FFTGraphController)graphs[i]).IsGraphConnected)
										&& dataDescriptor.FFTLines != -1)
									{
										((FFTGraphController)graphs[i]).ConnectToNoneParameter();
									}
								}
								else if (spectrum.TotalNoOfFFTLines != (short) param.ValueInt32 || ((FFTGraphController)graphs[i]).IsGraphConnected)
								{
									((FFTGraphController)graphs[i]).ConnectToNoneParameter();
								}
							}
						}
						if (graphExtist)
						{
							short currentNoOfFFTLines = (short) (spectrum != null ? spectrum.TotalNoOfFFTLines : 0);
							(spectrum).TotalNoOfFFTLines = (short) param.ValueInt32;
							//The cursor is only updated when the number of lines itself has changed.
							if (currentNoOfFFTLines != (short) param.ValueInt32)
							{
		                        spectrum.UpdateCursorOnSetupChange();
							}
						}
						}
						break;
					}
					#endregion
					#region Centre Frequency
					// Same rules as the span case, applied to the centre frequency, except that on
					// a logarithmic x-axis live graphs do not block applying it.
					case CENTRE_FREQ:
					{
						if (!param.Undefined)
						{
						graphExtist = true;
						for (int i = 0; i < graphs.Count; i++)
						{
							dataDescriptor = null;
							if (!isViewer)
							{
								if (((FFTGraphController)graphs[i]).ParameterName != noParameterName)
								{
									dataDescriptor = (ConstantBandwidthAxisDescriptor) model.OutputParameters[((FFTGraphController)graphs[i]).ParameterName].Descriptors[ConstantBandwidthAxisDescriptor.DescriptorType];
								}
							}
							if (((FFTGraphController)graphs[i]).IsGraphConnected && !((FFTGraphController)graphs[i]).IsReferenceSpectrum &&  !spectrum.IsXaxisLogScale)
							{
								graphExtist = false;
							}
							else if (!((FFTGraphController)graphs[i]).IsAlignmentInProgress && ((FFTGraphController)graphs[i]).IsReferenceSpectrum)
							{
								if (dataDescriptor != null)
								{
									if((spectrum.CentreFrequency != (float) param.Value || ((FFTGraphController)graphs[i]).IsGraphConnected)
										&& dataDescriptor.CenterFrequency != -1f)
									{
										((FFTGraphController)graphs[i]).ConnectToNoneParameter();
									}
								}
								else if(spectrum.CentreFrequency != (float) param.Value || ((FFTGraphController)graphs[i]).IsGraphConnected)
								{
									((FFTGraphController)graphs[i]).ConnectToNoneParameter();
								}
							}
						}

						if (graphExtist)
						{
							float  currentCenterFreq = spectrum == null ? 0f : spectrum.CentreFrequency;
							(spectrum).CentreFrequency = (float) param.Value;

							// An unset cursor (float.MinValue) is placed at the new centre
							// frequency.
							if ((spectrum).CursorFrequency == float.MinValue)
							{
								(spectrum).CursorFrequency = (float) param.Value;
							}

							//The cursor is only updated when the centre frequency itself has changed.
							if (currentCenterFreq != (float) param.Value)
							{
		                        spectrum.UpdateCursorOnSetupChange();
							}
						}
						}
						break;
					}
					#endregion
					#region Y-Axis Display
					case YAXISDISPLAY:
					{
						if (!param.Undefined)
						{
							scaleCompFactor = 0;
							// The scaling compensation factor is set before the dB or engineering
							// flag, so the view converts with the current factor. The spectrum
							// display, full scale, unit and scaling cases refresh it the same way.
							scaleCompFactor = vibrationUnitConversionScaled.ScalingCompensationFactor;
							(spectrum).ScalingCompensationFactor = scaleCompFactor;
								
							if ((YaxisDisplay) param.Value == YaxisDisplay.dB)
							{
								spectrum.YaxisInDb = true;
							}
							else if (YaxisDisplay.Engineering == (YaxisDisplay) param.Value)
							{
								spectrum.YaxisInDb = false;
							}
						}
						break;
					}
					#endregion
					#region Max Full Scale Level
					// The channel name comes from ChannelUsed: Channel1 maps to Ch1 and every
					// other value to Ch2. An undefined transducer family leaves the view
					// unchanged. Accelerometers get the fixed maximum instead of the parameter
					// value.
					case MAXFULLSCALE:
					{
						channelUsed = (ChannelUsed)model.SetupParameters["ChannelUsed"].Value;
						channelName = Model.ChannelName(channelUsed == ChannelUsed.Channel1 ? TChannels.Ch1 : TChannels.Ch2);
						family = model.SystemParameters["TransducerFamily" + channelName];
						
						if (family.Undefined)
						{
							return;
						}
						
						if (FamilyEnum.Accelerometer == (FamilyEnum)family.Value)
						{
							spectrum.MaxFullScale = guiAccMaxFullScale;
						}
						else
						{
							spectrum.MaxFullScale = param.ValueDouble;
						}
						break;
					}
					#endregion
					#region Full Scale Level
					// FullScaleLevel belongs to channel 1 and FullScaleLevel-Ch2 to channel 2.
					// Only the one matching ChannelUsed is applied, and with both channels neither
					// is. Example: with Channel2 active, a FULLSCALE change returns at once, while
					// a FULLSCALEACC change proceeds.
					case FULLSCALE:
					case FULLSCALEACC :
					{
						channelUsed = (ChannelUsed)model.SetupParameters["ChannelUsed"].Value;
						switch (channelUsed)
						{
							case ChannelUsed.Channel1:
							{
								if (index == FULLSCALEACC)
								{
									return;
								}
								break;
							}
							case ChannelUsed.Channel2:
							{
								if (index == FULLSCALE)
								{
									return;
								}
								break;
							}
							case ChannelUsed.BothChannels:
							{
								return;
							}
						}
				
						channelName = Model.ChannelName(channelUsed == ChannelUsed.Channel1 ? TChannels.Ch1 : TChannels.Ch2);
						family = model.SystemParameters["TransducerFamily" + channelName];
						
						if (family.Undefined)
						{
							return;
						}
						scaleCompFactor = 0;
						scaleCompFactor = vibrationUnitConversionScaled.ScalingCompensationFactor;
						(spectrum).ScalingCompensationFactor = scaleCompFactor;
						if (FamilyEnum.Accelerometer == (FamilyEnum)family.Value)
						{
							spectrum.MaxFullScale = guiAccMaxFullScale;
							spectrum.FullScale = guiAccFullScale / 100;
						}
						else
						{
							// Non-accelerometer transducers take the maximum from the model's
							// MaxFullScaleLevel output and the level from the changed parameter.
							IParameter maxFullScaleLevelParameter = model.OutputParameters["MaxFullScaleLevel"];
							spectrum.MaxFullScale = maxFullScaleLevelParameter.ValueDouble;
							spectrum.FullScale = param.ValueDouble;
						}
						break;
					}
					#endregion
					#region Spectrum Display
					// Acceleration, displacement and velocity set IsAccSelected and a quantity
					// label. That also enables the spectrum-display menu in SpectrumDisplay_Click.
					// Sound and voltage clear both.
					case SPECTRUM_DISPLAY:
					{
						scaleCompFactor = 0;
						scaleCompFactor = vibrationUnitConversionScaled.ScalingCompensationFactor;
						(spectrum).ScalingCompensationFactor = scaleCompFactor;

						if ((SpectrumDisplay) param.Value == SpectrumDisplay.Acceleration)
						{
							spectrum.IsAccSelected = true;
							spectrum.SpectrumDisplayText = model.Localization.GetString("GUI.FFTSpectrum.Graph.Acc");
						}
						else if (((SpectrumDisplay) param.Value == SpectrumDisplay.Sound) ||
							((SpectrumDisplay) param.Value == SpectrumDisplay.Voltage))
						{
							spectrum.IsAccSelected = false;
							spectrum.SpectrumDisplayText = null;
						}
						else if ((SpectrumDisplay) param.Value == SpectrumDisplay.Displacement)
						{
							spectrum.IsAccSelected = true;
							spectrum.SpectrumDisplayText = model.Localization.GetString("GUI.FFTSpectrum.Graph.Dis");
						}
						else if ((SpectrumDisplay) param.Value == SpectrumDisplay.Velocity)
						{
							spectrum.IsAccSelected = true;
							spectrum.SpectrumDisplayText = model.Localization.GetString("GUI.FFTSpectrum.Graph.Vel");
						}

						(spectrum).ScalingCompensationFactor = scaleCompFactor;

						// Tolerance windows are redrawn in full (−1 skips none) whenever
						// ToleranceDisplay is on, or hidden when it is off.
						DrawWindows(model.OutputParameters["ToleranceDisplay"].ValueBoolean, -1);
						break;
					}
					
					#endregion
					#region Reference String
					case DECIBELREFERENCE:
					{
						spectrum.dBReference = param.ValueString;
						break;
					}
					#endregion
					#region Frequency Correction
					case FREQUENCY_CORRECTION:
					{
							if ((FrequencyCorrection) param.Value == FrequencyCorrection.On)
							{
								spectrum.ISFrequencyCorrectionOn = true;
								// The localization key is built from the enum name, for example
								// "GUI.FFTSpectrum.Graph.FC" + "On". The cursor labels are
								// refreshed afterwards to show the new text.
								spectrum.CorrectedFrequency = model.Localization.GetString("GUI.FFTSpectrum.Graph.FC" + FrequencyCorrection.On.ToString());
							}
							else
							{
								spectrum.ISFrequencyCorrectionOn = false;
								spectrum.CorrectedFrequency = model.Localization.GetString("GUI.FFTSpectrum.Graph.FC" + FrequencyCorrection.Off.ToString());
							}
							spectrum.UpdateCursorLabels();
						break;
					}
					#endregion
					#region Unit
					case UNIT:
					{
						scaleCompFactor = 0;
						scaleCompFactor = vibrationUnitConversionScaled.ScalingCompensationFactor;
						spectrum.ScalingCompensationFactor = scaleCompFactor;
						spectrum.FFTYaxis.PhysicalUnit = param.Value.ToString();
						break;
					}
					#endregion
					#region Window Type
					case WINDOWTYPE:
					{
						if (!param.Undefined)
						{
							if ((WindowType) param.Value == WindowType.Hanning)
							{
								spectrum.IsHanning = true;
							}
							else if ((WindowType) param.Value == WindowType.Rectangular)
							{
								spectrum.IsHanning = false;
							}
						}
						break;
					}
					#endregion
					#region Averaging Type
					// Linear averaging cannot show Proc_TW spectra (ConnectAllParameters rejects
					// them), so any graph currently showing one is switched to "none" here.
					case AVERAGING_TYPE:
					{
						if (!param.Undefined)
						{
							if ((AveragingType) param.Value == AveragingType.Exponential)
							{
								spectrum.Averaging = model.Localization.GetString("GUI.FFTSpectrum.Graph.AveragingExponential");
							}
							else
							{
								spectrum.Averaging = model.Localization.GetString("GUI.FFTSpectrum.Graph.AveragingLinear");
								for (int i = 0; i < graphs.Count; i++)
								{
									if ((((FFTGraphController)graphs[i]).MainParameter != null) && ((((FFTGraphController)graphs[i]).MainParameter).Name.Contains("Proc_TW")))
									{
										((FFTGraphController)graphs[i]).ConnectToNoneParameter();
									}
								}
							}
						}
						break;
					}
					#endregion
					#region Average Numbers
					// −32768 (short.MinValue) and undefined values show "---". With exponential
					// averaging, a count equal to NumberOfAverageSpectra is prefixed " >".
					// Example: both 64 gives " >64". The comparison is made on the string forms.
					case AVERAGE_NUMBERS:
					{
						if (!param.Undefined)
						{
							if (param.ValueInt32 == -32768)
							{
								spectrum.AvgerageNumberLabel = "---";
							}
							else
							{
							spectrum.AvgerageNumberLabel = param.Value.ToString();
							if ((AveragingType)model.SetupParameters["AveragingType"].Value == AveragingType.Exponential)
							{
								if (param.ValueInt32.ToString() == model.SetupParameters["NumberOfAverageSpectra"].Value.ToString())
								{
									spectrum.AvgerageNumberLabel = " >" + param.Value.ToString();
								}
							}
							}
						}
						else
						{
							spectrum.AvgerageNumberLabel = "---";
						}
						break;
					}
					#endregion
					#region Scaling
					// Each scaling value sets a localized label and the enum name. The
					// compensation factor and tolerance windows are refreshed even when the
					// parameter is undefined.
					case SCALING:
					{
						if (!param.Undefined)
						{
							if ((Scaling) param.Value == Scaling.ESD)
							{
								spectrum.ScalingLocalName = model.Localization.GetString("GUI.FFTSpectrum.Graph.ESD");
								spectrum.Scaling = Scaling.ESD.ToString();
							}
							else if ((Scaling) param.Value == Scaling.Peak)
							{
								spectrum.ScalingLocalName = model.Localization.GetString("GUI.FFTSpectrum.Graph.Peak");
								spectrum.Scaling = Scaling.Peak.ToString();
							}
							else if ((Scaling) param.Value == Scaling.PeakPeak)
							{
								spectrum.ScalingLocalName = model.Localization.GetString("GUI.FFTSpectrum.Graph.PeakPeak");
								spectrum.Scaling = Scaling.PeakPeak.ToString();
							}
							else if ((Scaling) param.Value == Scaling.PSD)
							{
								spectrum.ScalingLocalName = model.Localization.GetString("GUI.FFTSpectrum.Graph.PSD");
								spectrum.Scaling = Scaling.PSD.ToString();
							}
							else if ((Scaling) param.Value == Scaling.RMS)
							{
								spectrum.ScalingLocalName = model.Localization.GetString("GUI.FFTSpectrum.Graph.RMS");
								spectrum.Scaling = Scaling.RMS.ToString();
							}
							else if ((Scaling) param.Value == Scaling.Pwr)
							{
								spectrum.ScalingLocalName = model.Localization.GetString("GUI.FFTSpectrum.Graph.PWR");
								spectrum.Scaling = Scaling.Pwr.ToString();
							}
						}
						scaleCompFactor = 0;
						scaleCompFactor = vibrationUnitConversionScaled.ScalingCompensationFactor;
						(spectrum).ScalingCompensationFactor = scaleCompFactor;
						DrawWindows(model.OutputParameters["ToleranceDisplay"].ValueBoolean, -1);
						break;
					}
					#endregion  
					#region Trigger
					case TRIGGER:
					{
						if (!param.Undefined)
						{
							// As in the average-number case, short.MinValue stands for no trigger
							// count and is shown with the localized "undefined" text.
							if (param.ValueInt32 == -32768)
							{
								spectrum.TriggerNumberLabel = model.Localization.GetString("GUI.Undefined");
							}
							else
							{
								spectrum.TriggerNumberLabel = param.Value.ToString();
							}
						}
						else
						{
							spectrum.TriggerNumberLabel = model.Localization.GetString("GUI.Undefined");
						}
						break;
					}
					#endregion
					#region SetYaxisParam
					// Viewer only. Restores the stored y-axis zoom and scale counters, auto flags
					// and auto-zoom range, then applies them. IsFFTYAxisLinear code 1 means
					// linear, 2 logarithmic, and 0 linear with the axis opened in dB. These match
					// the codes written by the SAVE_YAXIS_PARAM case.
					case SET_YAXIS_PARAM:
					{
						if (!param.Undefined && param.ValueBoolean && isViewer)
						{
							spectrum.FFTYaxis.ZoomCounter = (int)model.SetupParameters["FFTYAxisZoominCounter"].Value;
							spectrum.FFTYaxis.ScaleCounter = (int)model.SetupParameters["FFTYAxisScaleCounter"].Value;
							spectrum.FFTYaxis.IsAutoZoom = model.SetupParameters["FFTYAxisAutoZoomed"].ValueBoolean;
							spectrum.FFTYaxis.IsAutoScale = model.SetupParameters["FFTYAxisAutoScaled"].ValueBoolean;
							nReturn = (int)model.SetupParameters["IsFFTYAxisLinear"].Value;
							if (nReturn == 1)
							{
								spectrum.FFTYaxis.IsScaleLinear = true;
							}
							else if (nReturn == 2)
							{
								spectrum.FFTYaxis.IsScaleLinear = false;
							}
							else if (nReturn == 0)
							{
								spectrum.FFTYaxis.IsScaleLinear = true;
								spectrum.FFTYaxis.IsYaxisInDbOnOpen = true;
							}
							spectrum.FFTYaxis.MaxValueOnAutoZoom = (double)model.SetupParameters["YAxisMaxValueOfBothGraphs"].Value;
							spectrum.FFTYaxis.MinValueOnAutoZoom = (double)model.SetupParameters["YAxisMinValueOfBothGraphs"].Value;
							spectrum.YAxisOperationsOnOpen();
						}
						break;
					}
					#endregion
					#region Transducer changed
					// On the measurement page and outside construction, marks the y-axis for a new
					// range and remembers the id, which SUSPEND_YAXIS_UPDATE compares against
					// later.
					case TRANSDUCER_ID:
						if (!param.Undefined && !isViewer && !isConnecting)
						{
							spectrum.FFTYaxis.TransducerChanged = true;
							prev_Transducer = parameters[TRANSDUCER_ID].Value.ToString();
						}
					break;
					#endregion
					#region Suspend y-axis update
					// True suspends range setting. False resumes it and then chooses how to range.
					// If the transducer id is unchanged (outside construction) nothing more
					// happens. Without a transducer change, stored y-axis settings are restored
					// when they are defined, otherwise the axis auto-ranges. After a transducer
					// change the axis auto-ranges.
					case SUSPEND_YAXIS_UPDATE:
					if(!param.Undefined )
					{
						if (param.ValueBoolean == true)
						{
							spectrum.StopSetRange = true;
						}
						else
						{				
							spectrum.StopSetRange = false;							
							if (prev_Transducer == parameters[TRANSDUCER_ID].Value.ToString() && !isConnecting)
							{
								// Leaves the switch, so prev_Transducer is not rewritten; it
								// already holds this id.
								break;
							}
							if (!spectrum.FFTYaxis.TransducerChanged)
							{
							if(!model.OutputParameters["SetYAxisParameters"].Undefined && !model.SetupParameters["FFTYAxisZoominCounter"].Undefined)
							{
								spectrum.FFTYaxis.ZoomCounter = (int)model.SetupParameters["FFTYAxisZoominCounter"].Value;
								spectrum.FFTYaxis.ScaleCounter = (int)model.SetupParameters["FFTYAxisScaleCounter"].Value;
								spectrum.FFTYaxis.IsAutoZoom = model.SetupParameters["FFTYAxisAutoZoomed"].ValueBoolean;
								spectrum.FFTYaxis.IsAutoScale = model.SetupParameters["FFTYAxisAutoScaled"].ValueBoolean;
								nReturn = (int)model.SetupParameters["IsFFTYAxisLinear"].Value;
								if (nReturn == 1)
								{
									spectrum.FFTYaxis.IsScaleLinear = true;
								}
								else if (nReturn == 2)
								{
									spectrum.FFTYaxis.IsScaleLinear = false;
								}
								else if (nReturn == 0)
								{
									spectrum.FFTYaxis.IsScaleLinear = true;
									spectrum.FFTYaxis.IsYaxisInDbOnOpen = true;
								}
								spectrum.FFTYaxis.MaxValueOnAutoZoom = (double)model.SetupParameters["YAxisMaxValueOfBothGraphs"].Value;
								spectrum.FFTYaxis.MinValueOnAutoZoom = (double)model.SetupParameters["YAxisMinValueOfBothGraphs"].Value;
								spectrum.YAxisOperationsOnOpen();	
							}
							else
							{
								spectrum.FFTYaxis.SetYaxisRange();	//Auto set of non-viewers
							}
							}
							else
							{
								spectrum.FFTYaxis.SetYaxisRange();		//Auto Set of viewers.
							}
						}
					}
						// Records the id for the next comparison, including when the parameter was
						// undefined.
						prev_Transducer = parameters[TRANSDUCER_ID].Value.ToString();
					break;
					#endregion
					#region Tone assessment status
					// On: flags the view, and sets the tone indicator to OffSelected unless the
					// tone cursor is already chosen. Off: clears the tone cursor, returns to the
					// Main cursor and reconnects graph 1 to the spectrum it showed before.
					case TONE_ASSESSMENT_STATUS:
					if(!param.Undefined )
					{
						if (param.ValueBoolean == true)
						{
							spectrum.IsToneAssessmentOn = true;
							if (!spectrum.IsToneCursorSelected)
							{
								model.OutputParameters["ToneStatusIndicator"].ValueByte = (byte)StatusCodeIndicators.OffSelected;
							}
						}
						else
						{
							// Raised before IsToneCursorSelected is written, so the
							// IS_TONE_CURSOR_SELECTED case handles the resulting change.
							onCursorSelection = true;
							model.OutputParameters["IsToneCursorSelected"].ValueBoolean = false;
							spectrum.IsToneAssessmentOn = false;
							if (spectrum.IsToneCursorSelected)
							{
								string cursorLabelText =model.Localization.GetString("GUI.FFTSpectrum.Cursor.CurMain");
								string auxCursorLabelText = model.Localization.GetString("GUI.FFTSpectrum.Cursor.AuxMain");
								spectrum.SetCursorType("Main",cursorLabelText,auxCursorLabelText); 
								cursorPriorSelectedIndex = 0;
								((FFTGraphController)graphs[1]).ParameterName = graphOnTonePanel.Name;
								((FFTGraphController)graphs[1]).ReConnect();
							}
						}
					}
					break;
					#endregion
					#region Tone present
					// When a tone is reported, graph 0's user object supplies the tone list,
					// unless the assessment was aborted. Each tone's frequency, levels, audibility
					// and critical-band edges are copied into parallel arrays, the most prominent
					// tone is marked, and the set goes to the view; an empty list gives a warning.
					// The tone status bits are then updated from elapsed time.
					case IS_TONE_DETECTED:
						if(!param.Undefined )
						{
							if (param.ValueBoolean == true)
							{
								if ((graphs.Count != 0) && (((FFTGraphController)graphs[0]).ParameterName != null) && (((FFTGraphController)graphs[0]).ParameterName != noParameterName))
								{
									UserObject tUserObj = (UserObject)model.OutputParameters[((FFTGraphController)graphs[0]).ParameterName].UserObject;
									if (tUserObj != null)
									{
										toneSpecificUserObject = (ToneObject) tUserObj.SpecificUserObject;
										if( toneSpecificUserObject != null  && (bool)model.OutputParameters["IsToneAssessmentAborted"].Value == false)
										{
											if(toneSpecificUserObject.ToneCount != 0)
											{
												float toneAdjustment = toneSpecificUserObject.ToneAdjustment;
												ArrayList toneResultData = toneSpecificUserObject.ToneResultData;
												short ToneCount = toneSpecificUserObject.ToneCount;
												// One entry per tone, filled by index in the loop.
												// All six arrays and the tone count are passed
												// together to ShowToneData.
												var toneFreqsInPixels = new float[toneSpecificUserObject.ToneCount];
												var purtoneLvlinPixels = new float[toneSpecificUserObject.ToneCount];
												var toneAudiblinPixels = new float[toneSpecificUserObject.ToneCount];
												var maskingNoiseLvlinPixels = new float[toneSpecificUserObject.ToneCount];
												var crtclBndLowFrqPixels = new float[toneSpecificUserObject.ToneCount];
												var crtclBndHighFrqPixels = new float[toneSpecificUserObject.ToneCount];
												for (int i = 0; i < ToneCount; i++)
												{
													FFTToneData valueObject = (FFTToneData)toneResultData[i];
													toneFreqsInPixels[i] = valueObject.ToneFrequency;
													purtoneLvlinPixels[i] = valueObject.PureToneLevel;
													toneAudiblinPixels[i] = valueObject.Audibility;
													maskingNoiseLvlinPixels[i] = valueObject.MaskingNoiseLevel;
													crtclBndLowFrqPixels[i] = valueObject.CriticalBandStartFrequency;
													crtclBndHighFrqPixels[i] = valueObject.CriticalBandEndFrequency;
													// When several tones carry the flag, the last one
													// wins because each match overwrites the index and
													// frequency.
													if (valueObject.IsMostProminentTone == true)
													{
														spectrum.MostPromToneIndex = i;
														spectrum.MostPromToneFreq = valueObject.ToneFrequency ;
													}													
												}
												spectrum.ShowToneData(ToneCount, toneFreqsInPixels, purtoneLvlinPixels, toneAudiblinPixels,
													maskingNoiseLvlinPixels, crtclBndLowFrqPixels, crtclBndHighFrqPixels, toneAdjustment);
											}
											else
											{
												ShowMessageBox(model.Localization.GetString("GUI.ToneAssessmentMessages.NoTonesFound"),
													PopUpButtons.Cancel, 
													PopUpSeverity.Warning, null);
											}
										}
									}
								}
								IParameter toneStatusIndicator =  model.OutputParameters["ToneStatusIndicator"];
								int toneStatus = (int) toneStatusIndicator.ValueInt16;
								// Unless the tone is flagged no longer calculable, the "might be
								// improved" bit is set during the first minute, unless the "less
								// averaging" bit is already set. It is cleared from one minute on.
								// toneStatus != (toneStatus | X) holds exactly when bit X is
								// clear.
								if ((toneStatus & (int)bkToneStatuses.ToneClaculationRunning) != (int)bkToneStatuses.ToneClaculationRunning)
								{
									// Example: with neither bit set and 30 s elapsed,
									// UnableToAssectYet is set. At 75 s, with that bit set, it is
									// cleared again.
									TimeSpan timeSpan = GetParameter("ElapsedTime").ValueTimeSpan;

									if (timeSpan.TotalMinutes < 1 && toneStatus != (toneStatus | (int)bkToneStatuses.RestartCalClicked))
									{										
										toneStatus = toneStatus | (int) bkToneStatuses.UnableToAssectYet;
										toneStatusIndicator.SetValue((short)toneStatus);
									}
									else if (GetParameter("ElapsedTime").ValueTimeSpan.TotalMinutes >= 1 && (toneStatus & (int)bkToneStatuses.UnableToAssectYet) != 0)
									{										
										toneStatus = toneStatus & (~(int)bkToneStatuses.UnableToAssectYet);
										toneStatusIndicator.SetValue((short)toneStatus);
									}
								}
							}
							else
							{
								spectrum.ShowTonesAndCursor = false;
							}
							//Reset the content of the tone panel after the measurement.
							spectrum.ToneFrequencyText =  model.Localization.GetString("GUI.FFTSpectrum.Graph.Tone");
							// The panel caption and the selected tone value revert to their
							// localized defaults on every defined update, detected or not.
							spectrum.SelectedToneParam = model.Localization.GetString("GUI.FFTSpectrum.Graph.Audibility");
						}
					break;
					#endregion
					#region Tone cursor selected
					// Reacts only to changes this controller started (onCursorSelection).
					// Selecting the tone cursor saves graph 0's spectrum, forces Proc_FFT and
					// reports it; deselecting restores the saved spectrum and resets tone
					// detection. The gate is cleared afterwards.
					case IS_TONE_CURSOR_SELECTED:
						if(graphs.Count != 0)
						{
						if(onCursorSelection)
						{
							bool propertyChange = false;
							model.OutputParameters["ToneStatusIndicator"].ValueByte = (byte)StatusCodeIndicators.OffSelected;

							if (model.OutputParameters["IsToneCursorSelected"].ValueBoolean)
							{
								previousToneGraph = ((FFTGraphController)graphs[0]).MainParameter;
								((FFTGraphController)graphs[0]).ParameterName = "Proc_FFT"; 
								((FFTGraphController)graphs[0]).ReConnect();
								propertyChange = true;
								form.OnCursorChanged(propertyChange);
								if ((((FFTGraphController)graphs[0]).MainParameter)!= null)
								{
									if(isViewer)
									{
										form.ViewerCommandDispatcher.PutCommand("SpectrumType", ((FFTGraphController)graphs[0]).ParameterName, true);
									}
									else
									{
										form.Dispatcher.PutCommand("SpectrumType", ((FFTGraphController)graphs[0]).ParameterName, true);
									}
								}
							}
							else if(previousToneGraph != null)
							{
								propertyChange = false;
								((FFTGraphController)graphs[0]).ParameterName = previousToneGraph.Name;
								((FFTGraphController)graphs[0]).ReConnect();
								if(form.ActiveFFTValueLabel != null)
								{
									form.OnCursorChanged(propertyChange);
								}
								model.OutputParameters["IsToneDetected"].ValueBoolean = false;
							}
							onCursorSelection = false;
						}
						}
					break;
					#endregion
					#region Pre-Weighting
					// Viewers show the weighting label from this parameter. In both modes,
					// reference graphs not mid-alignment go to "none" when the pre-weighting
					// differs, unless the descriptor ignores it (−1). Values are compared through
					// GetHashCode of the enum value, the same number stored in
					// spectrum.PreWeighting.
					case PRE_WEIGHTING: 
						if(isViewer)
						{
							if(!param.Undefined)
							{
								
								if ((Weighting)param.Value == Weighting.Z)
								{
									spectrum.Weighting = model.Localization.GetString("GUI.FFTSpectrum.Graph.Z");
								}
								if ((Weighting)param.Value == Weighting.PreA)
								{
									spectrum.Weighting = model.Localization.GetString("GUI.FFTSpectrum.Graph.A");
								}
								if ((Weighting)param.Value == Weighting.PreA)
								{
									spectrum.Weighting = model.Localization.GetString("GUI.FFTSpectrum.Graph.A");
								}
								if ((Weighting)param.Value == Weighting.PreB)
								{
									spectrum.Weighting = model.Localization.GetString("GUI.FFTSpectrum.Graph.PreB");
								}
								if ((Weighting)param.Value == Weighting.PreC)
								{
									spectrum.Weighting = model.Localization.GetString("GUI.FFTSpectrum.Graph.PreC");
								}
								if ((Weighting)param.Value == Weighting.PostA)
								{
									spectrum.Weighting = model.Localization.GetString("GUI.FFTSpectrum.Graph.PostA");
								}
								
							}
							else
							{
								spectrum.Weighting = "- -";
							}
						}

						if (!param.Undefined)
						{
							for (int i = 0; i < graphs.Count; i++)
							{
								dataDescriptor = null;
								if (!isViewer)
								{
									if (((FFTGraphController)graphs[i]).ParameterName != noParameterName)
									{
										dataDescriptor = (ConstantBandwidthAxisDescriptor) model.OutputParameters[((FFTGraphController)graphs[i]).ParameterName].Descriptors[ConstantBandwidthAxisDescriptor.DescriptorType];
									}
								}
								if (!((FFTGraphController)graphs[i]).IsAlignmentInProgress && ((FFTGraphController)graphs[i]).IsReferenceSpectrum)
								{
									if (dataDescriptor != null)
									{
										if(spectrum.PreWeighting != (short) param.Value.GetHashCode() && dataDescriptor.PreWeightingType !=-1)
										{
											((FFTGraphController)graphs[i]).ConnectToNoneParameter();
										}
									}
									else if (spectrum.PreWeighting != (short) param.Value.GetHashCode())
									{
										((FFTGraphController)graphs[i]).ConnectToNoneParameter();
									}
								}
							}
							if (spectrum.PreWeighting != (short) param.Value.GetHashCode())
							{
								spectrum.PreWeighting = (short) param.Value.GetHashCode();
							}
						}
						break;
                    #endregion
					#region Tone At Cursor
					case TONE_AT_CURSOR:
						if(!param.Undefined )
						{
							if (param.ValueBoolean == true)
							{
								spectrum.ToneAtCursorOn = true;
							}
							else
							{
								spectrum.ToneAtCursorOn = false;
							}
						}
					break;
					#endregion
					#region Transducer changed on channel 2
					// With both channels in use this update is ignored. Otherwise, on the
					// measurement page and outside construction, it marks the y-axis for a new
					// range.
					case TRANSDUCER_ID_CHANNEL_2:
						channelUsed = (ChannelUsed)model.SetupParameters["ChannelUsed"].Value;
						switch (channelUsed)
						{
							case ChannelUsed.Channel1:
							{
								if (index == TONE_AT_CURSOR)
								{
									return;
								}
								break;
							}
							case ChannelUsed.Channel2:
							{
								if (index == TRANSDUCER_ID)
								{
									return;
								}
								break;
							}
							case ChannelUsed.BothChannels:
							{
								return;
							}
						}
				
						if (!param.Undefined)
						{
							if (!isViewer && !isConnecting)
							{
								spectrum.FFTYaxis.TransducerChanged = true;
							}
						}
					break;
					#endregion
					#region Weighting
					// Maps each weighting value to its localized label. An undefined weighting
					// shows "- -".
					case WEIGHTING:
						if (!param.Undefined)
						{
							if((Weighting)param.Value == Weighting.Z)
							{
								spectrum.Weighting = model.Localization.GetString("GUI.FFTSpectrum.Graph.Z");
							}
							if((Weighting)param.Value == Weighting.PreA)
							{
								spectrum.Weighting = model.Localization.GetString("GUI.FFTSpectrum.Graph.A");
							}
							if((Weighting)param.Value == Weighting.PreB)
							{
								spectrum.Weighting = model.Localization.GetString("GUI.FFTSpectrum.Graph.PreB");
							}
							if((Weighting)param.Value == Weighting.PreC)
							{
								spectrum.Weighting = model.Localization.GetString("GUI.FFTSpectrum.Graph.PreC");
							}
							if((Weighting)param.Value == Weighting.PostA)
							{
								spectrum.Weighting = model.Localization.GetString("GUI.FFTSpectrum.Graph.PostA");
							}
						}
						else
						{
							spectrum.Weighting = "- -";
						}
						break;
					#endregion
					#region Tone assessment progress
					// Progress −1 opens a cancellable "in progress" message, with the viewer
					// wording in viewers, and clears the cancel flag. Positive values update the
					// message with the percentage. At 100 or more the message closes and the
					// progress output returns to 0. After a cancel, each update reactivates the
					// main cursor.
					case TONE_ASSESSMENT_PROGRESS :
					{
						lock(noisySignalObject)
						{
							if(!param.Undefined)
							{
								if ((short) param.Value == -1)
								{
									if (!isViewer)
									{
										dynamicForm.ShowMessage(string.Format(model.Localization.GetString("GUI.ToneAssessmentMessages.ToneAssessmentInProgress"),0),PopUpButtons.Cancel,
											PopUpSeverity.Warning, ToneAssessmentCancelClicked);
									}
									else
									{
										dynamicForm.ShowMessage(string.Format(model.Localization.GetString("GUI.ToneAssessmentMessages.ToneAssessmentInProgressViewer"),0),
											PopUpButtons.Cancel,
											PopUpSeverity.Warning, ToneAssessmentCancelClicked);
									}
									onAssessmentCancelled = false;
								}
								else if((short) param.Value > 0)
								{
									if (!isViewer)
									{
										dynamicForm.NewMessageBox(String.Format(model.Localization.GetString("GUI.ToneAssessmentMessages.ToneAssessmentInProgress"), param.Value.ToString()));
									}
									else
									{
									dynamicForm.NewMessageBox(String.Format(model.Localization.GetString("GUI.ToneAssessmentMessages.ToneAssessmentInProgressViewer"),param.Value.ToString()));
									}
									if ((short) param.Value >= 100)
									{
										dynamicForm.ClearMessage();
										IParameter toneAssessmentStatus =  model.OutputParameters["ToneAssessmentProgress"];
										toneAssessmentStatus.SetValue ((short)0);

									}
									if (onAssessmentCancelled)
									{
										spectrum.ActivateMainCursor();
									}
								}				
							}
						}
					}
					break;
					#endregion
					#region Set X-axis
					// One-shot trigger: applies the stored linear or log x-axis setting, then
					// writes false back so the next true triggers again.
					case SET_X_AXIS:
					if(!param.Undefined )
					{
						if (param.ValueBoolean == true)
						{
							isXAxisLogScale = model.SetupParameters["IsFFTXAxisLog"].ValueBoolean;
							if (isXAxisLogScale)
							{
								action = "Log X axis";
							}
							else
							{
								action = "Linear X axis";
							}
							spectrum.XaxisLog(action);
							model.OutputParameters["SetXAxis"].SetValue(false);
						}
					}
					break;
					#endregion
					#region FFTYaxis parameters 
					// Stores the current y-axis counters, auto flags, auto-zoom range and x-axis
					// scale through the "SaveYaxisParameters" command. Outside dB display it also
					// stores 1 for a linear scale or 2 for a logarithmic one; in dB no lin/log
					// code is written.
					case SAVE_YAXIS_PARAM:
					if(!param.Undefined && param.ValueBoolean == true )
					{
						model.Commands["SaveYaxisParameters"].Execute("FFTYAxisZoomInCounterName", spectrum.FFTYaxis.ZoomCounter);
						model.Commands["SaveYaxisParameters"].Execute("FFTYAxisScaleCounterName", spectrum.FFTYaxis.ScaleCounter);
						model.Commands["SaveYaxisParameters"].Execute("FFTYAxisAutoZoomedName", spectrum.FFTYaxis.IsAutoZoom);
						model.Commands["SaveYaxisParameters"].Execute("FFTYAxisAutoScaledName", spectrum.FFTYaxis.IsAutoScale);
						model.Commands["SaveYaxisParameters"].Execute("FFTYAxisMaxValName", (double)spectrum.FFTYaxis.MaxValueOnAutoZoom);
						model.Commands["SaveYaxisParameters"].Execute("FFTYAxisMinValName", (double)spectrum.FFTYaxis.MinValueOnAutoZoom);

						model.Commands["SaveYaxisParameters"].Execute("IsFFTXAxisLogName", spectrum.IsXaxisLogScale);

						nReturn = 0;
						if (!spectrum.YaxisInDb)
						{
							if (spectrum.IsScaleLinear)
							{
								nReturn = 1;
								model.Commands["SaveYaxisParameters"].Execute("FFTYAxisLinLogName",nReturn);
							}
							else
							{
								nReturn = 2;
								model.Commands["SaveYaxisParameters"].Execute("FFTYAxisLinLogName",nReturn);
							}
						}
					}
					break;
					#endregion
					#region Tolerance Window Text
					// A caption change renames every tolerance-window result parameter to match.
					case TOLERANCE_CAPTION :
					if(!param.Undefined)
					{
						InitializeLocalNames();
					}
					break;
					#endregion
			}
				
			}
			catch
			{
				string message = "FFTSCtrl." + Controller.UV + Controller.colon + param.Name;
				DebugPrint.Trace(message, true);
				
				if (isDevelopmentBuild)
				{
					throw new InvalidOperationException(message);
				}
			}
		}

		/// <summary>
		/// For windows 1 to 10, prefixes each result parameter's local name with the window caption
		/// plus a fixed suffix (RMS, MAX, RPM). TW_LAF keeps whichever of the LAF and LBF suffixes
		/// its current name already contains; when it contains neither, it receives LBF.
		/// </summary>
		private void InitializeLocalNames()
		{
			for (int i = 1; i <= _MAX_WINDOWS; i++)
			{
				GetParameter("ToleranceResult" + i).LocalName = GetParameter("ToleranceCaption" + i).ValueString;

				GetParameter("TOTAL_RMS" + i).LocalName = GetParameter("ToleranceCaption" + i).ValueString +
					model.Localization.GetString("GUI.FFTSpectrum.Graph.TWRMS");
					
				GetParameter("MAX_RMS" + i).LocalName =  GetParameter("ToleranceCaption" + i).ValueString + 
					model.Localization.GetString("GUI.FFTSpectrum.Graph.TWMAX");

				GetParameter("TW_RPM" + i).LocalName = GetParameter("ToleranceCaption" + i).ValueString + 
					model.Localization.GetString("GUI.FFTSpectrum.Graph.TWRPM");
					
				string LafString = model.Localization.GetString("GUI.FFTSpectrum.Graph.TWLAF");
				string LbfString = model.Localization.GetString("GUI.FFTSpectrum.Graph.TWLBF");
					
				string LafStringLocal = GetParameter("TW_LAF" + i).LocalName;

				if (LafStringLocal.Contains(LafString))
				{
					GetParameter("TW_LAF" + i).LocalName =  GetParameter("ToleranceCaption" + i).ValueString + LafString;
				}
				else
				{
					GetParameter("TW_LAF" + i).LocalName =  GetParameter("ToleranceCaption" + i).ValueString + LbfString;
				}
			}
		}

		/// <summary>
		/// Only while progress is below 100 and the tone cursor is active: flags the assessment as
		/// aborted, deselects the tone cursor (with the gate raised), returns to the Main cursor
		/// and restores graph 1's previous spectrum.
		/// </summary>
		private void ToneAssessmentCancelClicked(object sender, EventArgs args)
		{			
			short progressVal = (short) model.OutputParameters["ToneAssessmentProgress"].Value;
			if(progressVal < 100)
			{
				if (spectrum.IsToneCursorSelected)
				{
					model.OutputParameters["IsToneAssessmentAborted"].SetValue(true);
					onCursorSelection = true;
					model.OutputParameters["IsToneCursorSelected"].SetValue(false);
					onAssessmentCancelled = true;
					string cursorLabelText =model.Localization.GetString("GUI.FFTSpectrum.Cursor.CurMain");
					string auxCursorLabelText = model.Localization.GetString("GUI.FFTSpectrum.Cursor.AuxMain");
					spectrum.SetCursorType("Main",cursorLabelText,auxCursorLabelText); 
					cursorPriorSelectedIndex = 0;
					((FFTGraphController)graphs[1]).ParameterName = graphOnTonePanel.Name;
					((FFTGraphController)graphs[1]).ReConnect();
				}
			}
		}

		#endregion

		#region Protoneac Action methods
		/// <summary>
		/// Writes tolerance window selectedToleranceWindow from the dragged rectangle and draws it.
		/// It first sends the FFT target, the batch flag, the window number and the value type. The
		/// x extent becomes frequency limits and the y extent becomes levels, each taken from the
		/// smaller and larger coordinate, then the window check is set Off.
		/// </summary>
		private void SetWindowLimit()
		{
			float dragUpperLimit =  0f;
			float dragLowerLimit =  0f;
			double upperFreqLimit = 0;
			double lowerFreqLimit = 0;
			form.Dispatcher.PutParameter(parameters[TOLERANCE_FOR], ToleranceFor.FFT);
			form.Dispatcher.PutParameter(parameters[TOLERANCE_SETUP_CHANGED_FROM_MEAS_PAGE], true);
			form.Dispatcher.PutParameter(parameters[TOLERANCE_WINDOW_NUMBER], (ToleranceWindowNumber) selectedToleranceWindow);
			form.Dispatcher.PutParameter(GetParameter("ToleranceValue"), (ToleranceValue) model.SetupParameters["ToleranceValue"+ selectedToleranceWindow].Value);

			// Either drag direction gives the same frequencies. Example: a start at x 120 and end
			// at x 40 read the lower limit from pixel 40.
			if (dragStartX <= dragEndX)
			{
				dragLowerLimit = spectrum.GetFrequencyFromPixel(dragStartX);
				dragUpperLimit = spectrum.GetFrequencyFromPixel(dragEndX);
			}
			else
			{
				dragLowerLimit = spectrum.GetFrequencyFromPixel(dragEndX);
				dragUpperLimit = spectrum.GetFrequencyFromPixel(dragStartX);
			}

			if (dragStartY <= dragEndY)
			{
				upperFreqLimit = spectrum.GetValueFromPosition(dragEndY, true);
				lowerFreqLimit = spectrum.GetValueFromPosition(dragStartY, false);
			}
			else
			{
				upperFreqLimit = spectrum.GetValueFromPosition(dragStartY, true);
				lowerFreqLimit = spectrum.GetValueFromPosition(dragEndY, false);
			}

			form.Dispatcher.PutParameter(parameters[TOLERANCE_CHECK], ToleranceCheck.Off);
			//The frequency limits are sent in an order that keeps the lower limit below the upper limit
			//at every step, so that the other parameters stay primed.
			if (dragLowerLimit > parameters[FREQUENCY_RANGE_UPPER_LIMIT].ValueSingle)
			{
				if(parameters[FREQUENCY_RANGE_UPPER_LIMIT].ValueSingle != dragUpperLimit)
					form.Dispatcher.PutParameter(parameters[FREQUENCY_RANGE_UPPER_LIMIT], dragUpperLimit);
				if(parameters[FREQUENCY_RANGE_LOWER_LIMIT].ValueSingle != dragLowerLimit)
					form.Dispatcher.PutParameter(parameters[FREQUENCY_RANGE_LOWER_LIMIT], dragLowerLimit);
			}
			else
			{
				if(parameters[FREQUENCY_RANGE_LOWER_LIMIT].ValueSingle != dragLowerLimit)
					form.Dispatcher.PutParameter(parameters[FREQUENCY_RANGE_LOWER_LIMIT], dragLowerLimit);
				if(parameters[FREQUENCY_RANGE_UPPER_LIMIT].ValueSingle != dragUpperLimit)
					form.Dispatcher.PutParameter(parameters[FREQUENCY_RANGE_UPPER_LIMIT], dragUpperLimit);
			}

			// A level of exactly 0 is replaced by 1e-24 so that a non-zero level is sent. The same
			// substitution follows for the other level.
			if (lowerFreqLimit == 0)
			{
				lowerFreqLimit = ONE_YOCTO_VALUE;
			}

			// The value stored in ToleranceWindowUpperLimit is the one DrawWindows and ReConnect
			// pass in the second level position, just as this method passes lowerFreqLimit there
			// below.
			AssignDoubleParameter(parameters[UPPER_TOLERANCE_LIMIT], lowerFreqLimit);


			if (upperFreqLimit == 0)
			{
				upperFreqLimit = ONE_YOCTO_VALUE;
			}
			// The lower-limit parameter is written first at one below the target and then at the
			// target, with the batch flag re-sent in between, so that the final write changes the
			// value.
			AssignDoubleParameter(parameters[LOWER_TOLERANCE_LIMIT], upperFreqLimit -1);

			form.Dispatcher.PutParameter(parameters[TOLERANCE_SETUP_CHANGED_FROM_MEAS_PAGE], true);
			AssignDoubleParameter(parameters[LOWER_TOLERANCE_LIMIT], upperFreqLimit);

			IParameter  toleranceCaptionPar = model.SetupParameters["ToleranceCaption" + selectedToleranceWindow];
			string toleranceCaption = (string) toleranceCaptionPar.Value;

			if((ToleranceValue.Sum == (ToleranceValue)model.SetupParameters["ToleranceValue" + selectedToleranceWindow].Value))
			{	
				toleranceCaption = toleranceCaption + model.Localization.GetString("GUI.FFTSpectrum.Graph.TWRMS");
			}
			// Windows are numbered from 1 in the setup but drawn by zero-based index.
			short dragEndPoint = (short)(selectedToleranceWindow - 1);
			spectrum.DrawToleranceWindow(dragEndPoint, true, dragLowerLimit, 
								lowerFreqLimit, dragUpperLimit, upperFreqLimit, 
								toleranceCaption);

		}

		/// <summary>
		/// With exponential averaging and a Sum window, relocating the window needs confirmation
		/// when the measurement is stopped, or running with zero elapsed time; the answer goes to
		/// OnRMSWindowRelocation. When running with time elapsed, and in every other case, the
		/// limits are written at once.
		/// </summary>
		private void OnSetLimit()
		{
			AveragingType averagingType = (AveragingType) GetParameter("AveragingType").Value;
			bool isRMSOfSpectrum = false;

			if (averagingType == AveragingType.Exponential)
			{
				if ((ToleranceValue.Sum == (ToleranceValue)model.SetupParameters["ToleranceValue" + selectedToleranceWindow].Value))
				{
					if ((States)model.OutputParameters["MeasState"].Value == States.Running
						&& GetParameter("ElapsedTime").ValueTimeSpan.Ticks != 0)
					{
						isRMSOfSpectrum = false;
					}
					else if((States)model.OutputParameters["MeasState"].Value == States.Stopped ||
						(States)model.OutputParameters["MeasState"].Value == States.Running)
					{
						isRMSOfSpectrum = true;
					}
				}
			}
			 
			if (isRMSOfSpectrum )
			{				
				string dlgText = model.Localization.GetString("GUI.Warning.RMSWindowRelocation");
				
				ShowMessageBox(dlgText, 
					PopUpButtons.OkAndCancel, 
					PopUpSeverity.Information,
					new MessageBoxClass.OnAnswered(OnRMSWindowRelocation));
				return;
			}
			
			SetWindowLimit();
		}

		/// <summary>
		/// A Cancel answer applies the new limits. Any other answer only clears the batch flag,
		/// leaving the window where it was.
		/// </summary>
		void OnRMSWindowRelocation(PopUpAnswer answer)
		{
			if (answer == PopUpAnswer.Cancel)
			{
				SetWindowLimit();
				return;
			}
			
			form.Dispatcher.PutParameter(parameters[TOLERANCE_SETUP_CHANGED_FROM_MEAS_PAGE], false);
		}
		

		/// <summary>
		/// Makes the main cursor's frequency the new centre frequency through the dispatcher. The
		/// CENTRE_FREQ update then moves the view.
		/// </summary>
		private void SetCentreFrequencyAtMain()
		{
			form.Dispatcher.PutParameter(parameters[CENTRE_FREQ], spectrum.CursorFrequency);
		}


		/// <summary>
		/// Hides every window, or redraws each window whose check is Off, skipping the zero-based
		/// indexNotForDrawing (−1 skips none). Example: after placing window 3 it is called with 2,
		/// because SetWindowLimit already drew that one. Drawing is disabled during the loop and
		/// re-enabled afterwards.
		/// </summary>
		private void DrawWindows (bool showWindows, int indexNotForDrawing)
		{
			if (!(showWindows))
			{
				spectrum.ResetToleranceWindows();
			}
			else
			{
				IParameter param = null;
				spectrum.EnableDisableDrawingOfToleranceWindows(false);
				for (short i = (short)(0); i < _MAX_WINDOWS; i++)
				{
					ToleranceCheck toleranceCheck =
						(ToleranceCheck)model.SetupParameters["ToleranceCheck" + (i+1)].Value;
					if (toleranceCheck == ToleranceCheck.Off &&(i != indexNotForDrawing))
					{
						float dragLowerLimit, dragUpperLimit;
						dragLowerLimit = (float)model.SetupParameters["ToleranceFreqRangeLowerLimit" + (i+1)].Value;
						dragUpperLimit = (float)model.SetupParameters["ToleranceFreqRangeUpperLimit" + (i+1)].Value;
						string toleranceCaption = (string) model.SetupParameters["ToleranceCaption" + (i+1)].Value;
				
						if (ToleranceValue.Sum == (ToleranceValue)model.SetupParameters["ToleranceValue" + (i+1)].Value)
						{
							toleranceCaption = toleranceCaption + model.Localization.GetString("GUI.FFTSpectrum.Graph.TWRMS");
						}
						param = model.SetupParameters["ToleranceWindowUpperLimit" + (i+1)];
						// Levels are converted from the parameter's unit to its output unit before
						// drawing.
						double upperFreqLimit = param.Unit.Conversion(param.UnitOutput).ConvertTo((double)param.Value);
			
						param = model.SetupParameters["ToleranceWindowLowerLimit" + (i+1)];
						double lowerFreqLimit = param.Unit.Conversion(param.UnitOutput).ConvertTo((double)param.Value);

						bool isWindowsOn =  (toleranceCheck == ToleranceCheck.Off) ? true : false;

						spectrum.DrawToleranceWindow(i, isWindowsOn, dragLowerLimit,
							upperFreqLimit, dragUpperLimit, lowerFreqLimit,
							toleranceCaption);
					}

				}
				spectrum.EnableDisableDrawingOfToleranceWindows(true);
			}
		}

		/// <summary>
		/// Handles choices from the controller's own menus. Cancelling clears the drag line.
		/// Commands open sub menus. Strings are action names whose first word also names a cursor:
		/// "Delta Move" looks up "GUI.FFTSpectrum.Cursor.CurDelta" and "...AuxDelta". Zoom and
		/// scale steps keep the list open so they can be repeated; other actions close it.
		/// </summary>
		protected override void SelectedItem(bool ok)
		{
			base.SelectedItem(ok);
			if (!ok)
			{
				spectrum.FFTSpectrum.ClearStylusDragLine(0, -1 , 0, -1);
				return;
			}


			if (form.ActiveDropDown != -1)
			{
				if (form.DropDownLists[form.ActiveDropDown].SelectedObject is Command)
				{
					Command command = (Command) form.DropDownLists[form.ActiveDropDown].SelectedObject;
					
					if (command != null)
					{
						command();
					}

					return;
				}
				else
				{
					string actionText = (string) this.dropDownSelectedObject;
				
					// Splitting at spaces leaves multi-word names such as "YAxis ZoomIn" with a
					// first word that is not a cursor. Those lookups are computed but used only
					// when the final else branch treats the string as a cursor name.
					string[] arrStr = actionText.Split(new char[]{' '});
					string key = arrStr[0];

					string localKey = model.Localization.GetString("GUI.FFTSpectrum.Cursor.Cur" + key);
					string auxLocalKey = model.Localization.GetString("GUI.FFTSpectrum.Cursor.Aux" + key);

					bool DisableCommandClosed = true;
					if (actionText == "Close")
					{	
						//Refresh the display
						spectrum.FFTSpectrum.ClearStylusDragLine(0, -1 , 0, -1);
					}
					else if (actionText == "MeasZoom")
					{
						// Actions that change the measurement setup (zoom, zoom out, centre at
						// cursor, tolerance windows) stop here when the setup is locked.
						if (CheckIfSetupLocked())
							return;

						OnZoomIn(dragStartX, dragEndX);

						//Refresh the display
						spectrum.FFTSpectrum.ClearStylusDragLine(0, -1 , 0, -1);
					}
					else if ("DispExpand" == actionText)
					{
						spectrum.OnExpand(dragStartX, dragEndX);
						//Refresh the display
						spectrum.FFTSpectrum.ClearStylusDragLine(0, -1 , 0, -1);
					}
					else if ("NoExpand" == actionText)
					{
						spectrum.OnCompress(actionText);
					}
					else if ("Compress" == actionText)
					{
						spectrum.OnCompress(actionText);
			   	}
					else if ((actionText == "ZoomOut") || (actionText == "NoZoom"))
					{
						if (CheckIfSetupLocked())
							return;

						OnZoomOut(actionText);
					}
					else if (actionText.Substring(0, 2) == "TW")
					{
						selectedToleranceWindow = dropDownSelectedIndex + 1;

						if (CheckIfSetupLocked())
						{
							this.Closed();
							return;
						}
						this.OnSetLimit();
						spectrum.FFTSpectrum.ClearStylusDragLine(0, -1 , 0, -1);
						this.Closed();
						// Placing a window turns tolerance display on if it was off and draws all
						// other windows; the new one was drawn already.
						if (!model.OutputParameters["ToleranceDisplay"].ValueBoolean)
						{
							model.OutputParameters["ToleranceDisplay"].SetValue(true);
							DrawWindows(true, (selectedToleranceWindow - 1));
						}
					}
					else if ("ToleranceWindowOn" == actionText)
					{
						model.OutputParameters["ToleranceDisplay"].SetValue(true);
						DrawWindows(true, -1);
					}
					else if ("ToleranceWindowOff" == actionText)
					{
						model.OutputParameters["ToleranceDisplay"].SetValue(false);
						DrawWindows(false, -1);
					}
					else if ("CentreFreqAtMain" == actionText)
					{
						if (CheckIfSetupLocked())
							return;

						SetCentreFrequencyAtMain();
					}
					else if ("Log X axis" == actionText || "Linear X axis" == actionText)
					{
						spectrum.XaxisLog(actionText);
					}
					// Y Axis Graph PopUp
					else if ("YAxis Linear" == actionText || "YAxis Log" == actionText)
					{
						spectrum.YAxisOperations(actionText);
					}
					else if ("YAxis AutoZoom" == actionText)
					{
						spectrum.YAxisOperations(actionText);
					}
					else if ("YAxis ZoomIn" == actionText)
					{
						spectrum.YAxisOperations(actionText);
						DisableCommandClosed = false;
					}
					else if ("YAxis ZoomOut" == actionText)
					{
						spectrum.YAxisOperations(actionText);
						DisableCommandClosed = false;
					}
					else if ("YAxis AutoScale" == actionText)
					{
						spectrum.YAxisOperations(actionText);
					}
					else if ("YAxis ScaleUp" == actionText)
					{
						spectrum.YAxisOperations(actionText);
						DisableCommandClosed = false;
					}
					else if ("YAxis ScaleDown" == actionText)
					{
						spectrum.YAxisOperations(actionText);
						DisableCommandClosed = false;
					}
					else if ("AutoPeak" == actionText)
					{
						// Auto peak needs graph 0 connected and data present. It first switches to
						// the Main cursor, with the menu row reset to 0, if another cursor is
						// active.
						if (!((FFTGraphController)graphs[0]).IsGraphConnected || !spectrum.IsDataPresent)
						{
							ShowMessageBox(model.Localization.GetString("GUI.Warning.AutoPeakFindNotPossible"),
								PopUpButtons.Cancel, 
								PopUpSeverity.Warning, null);
						}
						else
						{
							if (!spectrum.IsMainCursorSelected)
							{
								actionText = "Main";
								key  = "Main";
								localKey = model.Localization.GetString("GUI.FFTSpectrum.Cursor.Cur" + key);
								auxLocalKey = model.Localization.GetString("GUI.FFTSpectrum.Cursor.Aux" + key);
								CheckCursorSelection(actionText,localKey,auxLocalKey); 
								cursorPriorSelectedIndex = 0;
							}
							spectrum.HandleAutoPeakFind();
						}
					}
					else if ("Peak" == actionText)
					{
						SetToleranceWindowType(ToleranceValue.Peak);
					}
					else if("Sum" == actionText)
					{
						SetToleranceWindowType(ToleranceValue.Sum);
						
					}
					else
					{
						CheckCursorSelection(actionText,localKey,auxLocalKey);
					}

					if (DisableCommandClosed)
					{
						this.Closed();
					} 

					// These actions leave the main cursor active, including after auto peak or an
					// x-axis scale change.
					if (("Main" == actionText) || ("AutoPeak" == actionText) || ("Log X axis" == actionText) || ("Linear X axis" == actionText))
					{
						spectrum.ActivateMainCursor();
					}
				}
			}
		}



		/// <summary>
		/// Sets the Peak or Sum type for the window picked in ShowWindowTypeMenu, then places the
		/// window like a "TWn" choice. With tolerance display off it is switched on and the other
		/// windows are drawn.
		/// </summary>
		private void SetToleranceWindowType(ToleranceValue value)
		{
			if (CheckIfSetupLocked())
			{
				this.Closed();
				this.Closed();
				return;
			}
			model.SetupParameters["ToleranceValue" + selectedToleranceWindow].SetValue(value);
			this.OnSetLimit();
			spectrum.FFTSpectrum.ClearStylusDragLine(0, -1 , 0, -1);
			this.Closed();
			this.Closed();
			if (!model.OutputParameters["ToleranceDisplay"].ValueBoolean)
			{
				model.OutputParameters["ToleranceDisplay"].SetValue(true);
				DrawWindows(true, (selectedToleranceWindow - 1));
			}
		}



		/// <summary>
		/// When SetupLockedMode is on, shows the lock warning, clears the drag line, closes the
		/// menu and returns true so the caller aborts.
		/// </summary>
		private bool CheckIfSetupLocked()
		{
			if (model.SetupParameters["SetupLockedMode"].ValueBoolean)
			{
				ShowMessageBox(model.Localization.GetString("GUI.General.LockSetupInfo"), 
					PopUpSeverity.Warning);
				spectrum.FFTSpectrum.ClearStylusDragLine(0, -1 , 0, -1);
				this.Closed();
				
				return true;
			}
			return false;
		}

		/// <summary>
		/// Applies a cursor type. Any cursor other than Main saves graph 1's spectrum (when leaving
		/// Main) and switches graph 1 off; Tone sets IsToneCursorSelected, and leaving Tone clears
		/// it. Main reconnects graph 1 to the saved spectrum and clears the tone cursor. The drag
		/// line is cleared and the menu closed for every name, recognised or not.
		/// </summary>
		private void CheckCursorSelection(string selectedAction, string cursorLabelText,string auxCursorLabelText)
		{
			if (selectedAction == "Main" || selectedAction == "Delta" || selectedAction == "Harmonic"
				|| selectedAction == "Reference" || selectedAction == "Main Move" || selectedAction ==
				"Delta Move" || selectedAction == "Harmonic Move"||selectedAction == "Reference Move"
				|| selectedAction == "SymmetricDelta" || selectedAction == "SymmetricDelta Move"
				||selectedAction == "Tone" || selectedAction == "Tone Move")
			{
				newCursorSelected = selectedAction;
				// Raised so the IS_TONE_CURSOR_SELECTED handler acts on the flag writes below.
				onCursorSelection = true;
				//second graph is FFTGraphController[1]
				graphOnTonePanel = ((FFTGraphController)graphs[1]).MainParameter;
				//Change the graph connections
				if (selectedAction != "Main" && selectedAction != "Main Move")
				{
					// Only the first switch away from Main saves graph 1. Switching between
					// non-main cursors keeps the spectrum saved the first time.
					if (spectrum.IsMainCursorSelected)
					{
						previousCursorGraph = ((FFTGraphController)graphs[1]).MainParameter;
					}
					((FFTGraphController)graphs[1]).PreviousSelectedGraph = form.GUIParameters[noParameterName];
					((FFTGraphController)graphs[1]).SelectOff();

					if ((selectedAction == "Tone") || (selectedAction == "Tone Move" ))
					{
						model.OutputParameters["IsToneCursorSelected"].SetValue(true);
					}
					else if(spectrum.SelectedCursorName == "Tone" || spectrum.SelectedCursorName == "Tone Move")
					{
						model.OutputParameters["IsToneCursorSelected"].SetValue(false);
					}

				}
					//Main cursor is selected
				else
				{

					// Graph 1 is restored only when coming from another cursor. Reselecting Main
					// leaves it as it is.
					if (!spectrum.IsMainCursorSelected)
					{
						((FFTGraphController)graphs[1]).ParameterName = previousCursorGraph.Name;
						((FFTGraphController)graphs[1]).ReConnect();
					}

					if (spectrum.IsToneCursorSelected)
					{
						model.OutputParameters["IsToneCursorSelected"].SetValue(false);
					}
				}
				spectrum.SetCursorType(selectedAction, cursorLabelText,auxCursorLabelText);
				if (noParameterName == ((FFTGraphController)graphs[1]).ParameterName)
				{
					spectrum.DisableGraph(1);
				}

				// Remembers the picked row so CursorLabel_Click highlights it next time.
				cursorPriorSelectedIndex = form.DropDownLists[form.ActiveDropDown].SelectedIndex;
			}
			// ShowCursorMenu has no AutoPeak row, so from SymmetricDelta on its rows sit one above
			// CursorLabel_Click's. Example: "Tone Move" is row 5 there and row 6 in the label
			// menu, so the index is raised by one.
			if(selectedAction == "Tone Move" || selectedAction == "SymmetricDelta Move")
			{
				cursorPriorSelectedIndex++;
			}

			// Choosing any cursor other than the tone cursor during assessment clears the
			// published tone values.
			if (spectrum.IsToneAssessmentOn && selectedAction != "Tone Move" && selectedAction != "Tone")
			{
				ShowToneParametersResetValue(null, null);
			}
			spectrum.FFTSpectrum.ClearStylusDragLine(0, -1 , 0, -1);
			this.Closed();
		}
		#endregion

		#region Overridden methods

		/// <summary>
		/// Parses the FFTSpectrum element. Location positions the view; each Graph element creates
		/// the next graph controller, numbered 0, 1, … in document order.
		/// </summary>
		protected override void ParseElement(BKXmlTextReader xmlReader)
		{
			openStartReset = true;
			string name = xmlReader.Name;

			switch (name)
			{
				case "Location":
				{
					xmlReader.Read();
					if (xmlReader.NodeType == XmlNodeType.Text)
					{
						string location = xmlReader.Value;
						ParseLocation(location, spectrum, parent);
					}
					break;
				}
				case "Graph":
				{
					graphs.Add(new FFTGraphController(model, parent, form,
						parameterGroups, xmlReader, spectrum, graphNumber++));
					break;
				}
				default:
				{
					DiscardTag(xmlReader, name);
					break;
				}
			}							
		}

		#endregion

		#region IBKSerializable Member

		/// <summary>
		/// Builds the x-axis menu. On the measurement page a span other than 20000 adds ZoomOut and
		/// NoZoom, CentreFreqAtMain is always listed, an expanded axis adds NoExpand and Compress,
		/// and the last row toggles log or linear. That gives 6, 2 or 4 rows; for example, expanded
		/// with span 20000: 1 + 2 + 1 = 4. Viewers list only the expand rows and the toggle: 3 or
		/// 1.
		/// </summary>
		void Xaxis_Click(object sender, EventArgs e)
		{
			int noOfItems = 0;
			byte index = 0;

			if (IsViewer)
			{
				noOfItems = 1;
				if (spectrum.FFTXaxis.IsExpanded)
				{
					noOfItems = 3;
				}
			}
			else
			{
				if (spectrum.FFTXaxis.IsExpanded && 20000 != spectrum.FrequencySpan)
				{
					noOfItems = 6;
				}
				else if (!(spectrum.FFTXaxis.IsExpanded) && 20000 == spectrum.FrequencySpan)
				{
					noOfItems = 2;
				}
				else
				{
					noOfItems = 4;
				}
			}


			string[] parameterNameStrings = new string[noOfItems];
			object[] command = new object[noOfItems];
			bool[] subMenuFlags = new bool[noOfItems];
			int activeIndex = -1;

			if (!IsViewer)
			{
				if (20000 != spectrum.FrequencySpan)
				{
					parameterNameStrings[index] = model.Localization.GetString("GUI.FFTSpectrum.Graph.ZoomOut");
					command[index++] = "ZoomOut";

					parameterNameStrings[index] = model.Localization.GetString("GUI.FFTSpectrum.Graph.NoZoom");
					command[index++] = "NoZoom";
				}

				parameterNameStrings[index] = model.Localization.GetString("GUI.FFTSpectrum.Graph.CentreFreqAtMain");
				command[index++] = "CentreFreqAtMain";

				if (spectrum.FFTXaxis.IsExpanded)
				{
					parameterNameStrings[index] = model.Localization.GetString("GUI.FFTSpectrum.Graph.NoExpand");
					command[index++] = "NoExpand";

					parameterNameStrings[index] = model.Localization.GetString("GUI.FFTSpectrum.Graph.Compress");
					command[index++] = "Compress";
				}
				if(spectrum.IsXaxisLogScale)
				{
					parameterNameStrings[index] = model.Localization.GetString("GUI.FFTSpectrum.Graph.LinearXaxis");
					command[index++] = "Linear X axis";
				}
				else
				{
					parameterNameStrings[index] = model.Localization.GetString("GUI.FFTSpectrum.Graph.XLog");
					command[index++] = "Log X axis";
				}
				
			}
			else
			{
				if (spectrum.FFTXaxis.IsExpanded)
				{
					parameterNameStrings[index] = model.Localization.GetString("GUI.FFTSpectrum.Graph.NoExpand");
					command[index++] = "NoExpand";

					parameterNameStrings[index] = model.Localization.GetString("GUI.FFTSpectrum.Graph.Compress");
					command[index++] = "Compress";
				}

				if(spectrum.IsXaxisLogScale)
				{
					parameterNameStrings[index] = model.Localization.GetString("GUI.FFTSpectrum.Graph.LinearXaxis");
					command[index++] = "Linear X axis";
				}
				else
				{
					parameterNameStrings[index] = model.Localization.GetString("GUI.FFTSpectrum.Graph.XLog");
					command[index++] = "Log X axis";
				}
				
			}
			// No row is highlighted (PriorIndex −1). The menu opens 2 pixels right of the view's
			// left edge, at the height of the clicked axis.
			if (noOfItems != 0)
			{	
				CppDropDownList.DropDownContents details = new CppDropDownList.DropDownContents();
				details.Indentation = null;
				details.SelectionNames = parameterNameStrings;
				details.SelectionObjects = command;
				details.PriorIndex = activeIndex; 
				details.SubMenuIndication = subMenuFlags;

				Point location;
				location = new Point();
				location.X = spectrum.GlobalLocation.X + 2;
				location.Y = ((CppFFTXAxis)sender).GlobalLocation.Y;
				this.ShowDropDownList(details, location, false);
			}
		}

		/// <summary>
		/// Converts both drag pixels to FFT line numbers and then to frequencies, orders them, and
		/// sends them as XMin and XMax followed by BatchMode. Example: pixels 300 and 100 send the
		/// frequency at pixel 100 as XMin.
		/// </summary>
		private void OnZoomIn(short minFreqPixel, short maxFreqPixel)
		{
			short lineNoFromFrequency = 0;
			float frequency = 0;

			lineNoFromFrequency = spectrum.FFTXaxis.GetFFTLineNoFromPixel(minFreqPixel);
			frequency = spectrum.FFTXaxis.GetFrequency(lineNoFromFrequency);

			short lineNoToFrequency = 0;
			lineNoToFrequency = spectrum.FFTXaxis.GetFFTLineNoFromPixel(maxFreqPixel);
			float toFrequency = 0;
			toFrequency = spectrum.FFTXaxis.GetFrequency(lineNoToFrequency);

			if (!(toFrequency > frequency))
			{
				float temp = 0;
				temp = frequency;
				frequency = toFrequency;
				toFrequency = temp;
			}

			form.Dispatcher.PutParameter(GetParameter("XMin"), frequency);
			form.Dispatcher.PutParameter(GetParameter("XMax"), toFrequency);

			form.Dispatcher.PutParameter(GetParameter("BatchMode"), true);
		}

		/// <summary>
		/// Records where the drag began. Drag end uses it for both the menu and the drawn range.
		/// </summary>
		void Spectrum_stylusDragStarted(object sender, EventArgs e)
		{
			dragStartX = (short)((MouseEventArgs)e).X;
			dragStartY = (short)((MouseEventArgs)e).Y;
		}

		/// <summary>
		/// Cursor submenu with the "Move" variants, including Tone Move only during tone
		/// assessment. It opens right of the drag menu at dragDropdownLocation.Y + (4 − rows) × 20
		/// − 2: 5 rows give −22, 6 rows give −42.
		/// </summary>
		private void ShowCursorMenu()
		{
			int noOfItems = 0;
			if (spectrum.IsToneAssessmentOn)
			{
				noOfItems = 6;
			}
			else 
			{
				noOfItems = 5;
			}
			string[] parameterNameStrings = new string[noOfItems];
			object[] command = new object[noOfItems];
			bool[] subMenuFlags = new bool[noOfItems];
			int activeIndex = -1;

			parameterNameStrings[0] = model.Localization.GetString("GUI.FFTSpectrum.Cursor.Main");
			command[0] = "Main Move";

			parameterNameStrings[1] = model.Localization.GetString("GUI.FFTSpectrum.Cursor.Delta");
			command[1] = "Delta Move";

			parameterNameStrings[2] = model.Localization.GetString("GUI.FFTSpectrum.Cursor.Reference");
			command[2] = "Reference Move";

			parameterNameStrings[3] = model.Localization.GetString("GUI.FFTSpectrum.Cursor.Harmonic");
			command[3] = "Harmonic Move";

			parameterNameStrings[4] = model.Localization.GetString("GUI.FFTSpectrum.Cursor.SymmetricDelta");
			command[4] = "SymmetricDelta Move";

			if (spectrum.IsToneAssessmentOn)
			{
				parameterNameStrings[5] = model.Localization.GetString("GUI.FFTSpectrum.Cursor.Tone");
				command[5] = "Tone Move";
			}
			CppDropDownList.DropDownContents details = new CppDropDownList.DropDownContents();
			details.Indentation = null;
			details.SelectionNames = parameterNameStrings;
			details.SelectionObjects = command;
			details.PriorIndex = activeIndex; 
			details.SubMenuIndication = subMenuFlags;

			Point location;
			location = new Point(dragDropdownLocation.X + form.DropDownLists[form.ActiveDropDown].Width, 
				dragDropdownLocation.Y + ((4 - noOfItems) * 20 - 2));
			ShowDropDownList(details, location, true);

		}

		/// <summary>
		/// Peak and Sum submenu for a window whose check is On. Opening it records the window (row
		/// + 1) in selectedToleranceWindow, which SetToleranceWindowType uses.
		/// </summary>
		private void ShowWindowTypeMenu()
		{
			int noOfItems = 2;
			string[] parameterNameStrings = new string[noOfItems];
			object[] command = new object[noOfItems];
			bool[] subMenuFlags = new bool[noOfItems];
			int activeIndex = -1;

			selectedToleranceWindow = form.DropDownLists[form.ActiveDropDown].SelectedIndex +1;

			parameterNameStrings[0] = model.Localization.GetString("ToleranceValue.Enum.Peak");
			command[0] = "Peak";

			parameterNameStrings[1] = model.Localization.GetString("ToleranceValue.Enum.Sum");
			command[1] = "Sum";

			CppDropDownList.DropDownContents details = new CppDropDownList.DropDownContents();
			details.Indentation = null;
			details.SelectionNames = parameterNameStrings;
			details.SelectionObjects = command;
			details.PriorIndex = activeIndex; 
			details.SubMenuIndication = subMenuFlags;
			CppDropDownList so = form.DropDownLists[form.ActiveDropDown];
			//The sub menu appears next to the selected window entry, but never beyond eight columns.
			int menuX = so.Location.X + so.Width;
			menuX = (menuX > 8 * CppControlStyle.ColumnWidth) ? 8 * CppControlStyle.ColumnWidth : (menuX - 12);
			Point location = new Point(menuX, so.Location.Y + so.SelectedIndex * CppControlStyle.LineHeight);
			ShowDropDownList(details, location, true);

		}

		/// <summary>
		/// Lists all ten window captions. A window whose check is On opens the Peak/Sum submenu,
		/// and one with the check Off carries "TWn" for direct placement. With ten rows the offset
		/// is (4 − 10) × 20 − 2 = −122.
		/// </summary>
		private void ShowWindowMenu()
		{
			int noOfItems = _MAX_WINDOWS;
			string[]	parameterNameStrings = new string[noOfItems];
			object[] command = new object[noOfItems];
			bool[] subMenuFlags = new bool[noOfItems];
			int activeIndex = -1;

			for (short i = 1; i <= noOfItems; i++)	
			{
				parameterNameStrings[i - 1] = (string) model.SetupParameters["ToleranceCaption" + i].Value;
				if((ToleranceCheck)model.SetupParameters["ToleranceCheck" + i].Value == ToleranceCheck.On)
				{
					command[i - 1] = new Command(ShowWindowTypeMenu);
					subMenuFlags[i -1] = true;
				}
				else
				{
					command[i - 1] = "TW" + i;
					subMenuFlags[i - 1] = false ;
				}
			}

			CppDropDownList.DropDownContents details = new CppDropDownList.DropDownContents();
			details.Indentation = null;
			details.SelectionNames = parameterNameStrings;
			details.SelectionObjects = command;
			details.PriorIndex = activeIndex; 
			details.SubMenuIndication = subMenuFlags;
			Point location = new Point(dragDropdownLocation.X + form.DropDownLists[form.ActiveDropDown].Width, 
				dragDropdownLocation.Y + ((4 - noOfItems) * 20 - 2));
			ShowDropDownList(details, location, true);			
		}

		/// <summary>
		/// Records the drag end, clamps the coordinates, and opens the drag menu: zoom, expand,
		/// cursors, tolerance window and close on the measurement page, or expand, cursors and
		/// close in a viewer. x is clamped to 0 and to width − 1 once it exceeds the width; the end
		/// y is clamped to 0…height.
		/// </summary>
		private void Spectrum_stylusDragEnded(object sender, EventArgs e)
		{
			int noOfItems = 5;
			if (IsViewer)
			{
				noOfItems = 3;
			}
			bool[] subMenuFlags = new bool[noOfItems];

			string[] parameterNameStrings = new string[noOfItems];
			object[] command = new object[noOfItems];
			int activeIndex = -1;
			if (!IsViewer)
			{
				parameterNameStrings[0] = model.Localization.GetString("GUI.FFTSpectrum.Graph.MeasZoom");
				command[0] = "MeasZoom";

				parameterNameStrings[1] = model.Localization.GetString("GUI.FFTSpectrum.Graph.DispExpand");
				command[1] = "DispExpand";

				parameterNameStrings[2] = model.Localization.GetString("GUI.FFTSpectrum.Graph.Cursors");
				command[2] = new Command(ShowCursorMenu);
				subMenuFlags[2] = true;
				

				parameterNameStrings[3] = model.Localization.GetString("GUI.FFTSpectrum.Graph.ToleranceWindow");
				command[3] = new Command(ShowWindowMenu);
				subMenuFlags[3] = true  ;
				

				parameterNameStrings[4] = model.Localization.GetString("GUI.FFTSpectrum.Graph.Close");
				command[4] = "Close";
			}
			else
			{
				parameterNameStrings[0] = model.Localization.GetString("GUI.FFTSpectrum.Graph.DispExpand");
				command[0] = "DispExpand";

				parameterNameStrings[1] = model.Localization.GetString("GUI.FFTSpectrum.Graph.Cursors");
				command[1] = new Command(ShowCursorMenu);
				subMenuFlags[1] = true;

				parameterNameStrings[2] = model.Localization.GetString("GUI.FFTSpectrum.Graph.Close");
				command[2] = "Close";
			}

			CppDropDownList.DropDownContents details = new CppDropDownList.DropDownContents();
			details.Indentation = null;
			details.SelectionNames = parameterNameStrings;
			details.SelectionObjects = command;
			details.PriorIndex = activeIndex; 
			details.SubMenuIndication = subMenuFlags;

			dragEndX = (short)((MouseEventArgs)e).X;
			dragEndY = (short)((MouseEventArgs)e).Y;
			if (dragStartX < 0)
			{
				dragStartX = 0;
			}
			if (dragEndX < 0)
			{
				dragEndX = 0;
			}
			if (dragStartX > spectrum.FFTSpectrum.Width)
			{
				dragStartX = (short)(spectrum.FFTSpectrum.Width -1);
			}

			if (dragEndX > spectrum.FFTSpectrum.Width)
			{
				dragEndX = (short)(spectrum.FFTSpectrum.Width - 1);
			}
			if (dragEndY < 0)
			{
				dragEndY = 0;
			}
			if (dragEndY > spectrum.FFTSpectrum.Height)
			{
				dragEndY = (short) spectrum.FFTSpectrum.Height;
			}

			dragDropdownLocation.X = spectrum.FFTSpectrum.GlobalLocation.X + dragEndX;
			short y = (short)(spectrum.FFTSpectrum.GlobalLocation.Y + dragEndY + 2);
			// Rows are taken as 20 pixels. If the menu would pass the bottom of the main panel it
			// opens above the point. Example: y 300, 5 rows, panel height 380 gives 400 > 380, so
			// y becomes 300 − 109 = 191.
			if ((y + 20 * noOfItems) > form.mainPanel.Height)
			{
				dragDropdownLocation.Y = y - ((20 * noOfItems) + 9);
				
			}
			else
			{
				dragDropdownLocation.Y = spectrum.FFTSpectrum.GlobalLocation.Y + dragEndY + 1;
			}

			ShowDropDownList(details, dragDropdownLocation, true);
		}

		/// <summary>
		/// Converts the view's corrected amplitude to an absolute engineering value for the graph's
		/// label. Amplitudes exchanged with the view carry a factor of 100: they are divided here
		/// and in ConvertEnggToDb and multiplied in ConvertSpecDisplay.
		/// </summary>
		void GotCorrectedFrequency(object sender, EventArgs e)
		{
			double amplitude = ((CorrectedFrequencyEventArgs)e).correctedAmplitude;
			int graphNumber = ((CorrectedFrequencyEventArgs)e).GraphNumber;
			float frequency = ((CorrectedFrequencyEventArgs)e).correctedFrequencyValue;
			double absVal = 0;
			absVal = vibrationUnitConversionScaled.UpdateSingleValue(amplitude / 100, frequency, true);
			absVal = vibrationUnitConversionScaled.GetAbsValue(absVal);
			spectrum.UpdateCorrectedEngineeringValueLabel(absVal, graphNumber);
		}

		/// <summary>
		/// Converts the y-axis dB values to absolute values in place and hands them back to the
		/// axis. Without a conversion helper the values pass back unchanged.
		/// </summary>
		private void ConvertDbToEngg(object sender, EventArgs e)
		{
			double[] values = ((ConvertValuesArgs)e).Values;
			if (vibrationUnitConversionScaled != null)
			{
				vibrationUnitConversionScaled.ConvertdBToAbsValues(values);
			}
			spectrum.FFTYaxis.ConvertedValues(values);
		}

		/// <summary>
		/// Fills the callback's array: element 0 receives the noise bandwidth and element 1 the
		/// averaging time divided by 1000 (for example 2000 → 2). The caller must supply at least
		/// two elements.
		/// </summary>
		private void DensityCorrection(object sender, EventArgs e)
		{
			double[] values = ((ConvertValuesArgs)e).Values;
			if (vibrationUnitConversionScaled != null)
			{
				values[0] = vibrationUnitConversionScaled.NoiseBandwidth;
				values[1] = vibrationUnitConversionScaled.AvgTime / 1000;
			}
		}

		/// <summary>
		/// Converts the first value from engineering to dB, then divides it by 100 to match the
		/// view's scaling.
		/// </summary>
		private void ConvertEnggToDb(object sender, EventArgs e)
		{
			((ConvertValuesArgs)e).Values[0] =
				vibrationUnitConversionScaled.ConvertAbsTodBValue(((ConvertValuesArgs)e).Values[0]);
			((ConvertValuesArgs)e).Values[0] = ((ConvertValuesArgs)e).Values[0] / 100; 

		}
		
		/// <summary>
		/// Converts every value to its dB display form and multiplies it by 100, the reverse of
		/// ConvertEnggToDb's scaling.
		/// </summary>
		private void ConvertSpecDisplay(object sender, EventArgs e)
		{
			double[] values = ((ConvertValuesArgs)e).Values;
			int noOfCols = values.Length;

			for (int k = 0; k < noOfCols; k++)
			{
				((ConvertValuesArgs)e).Values[k] =
					vibrationUnitConversionScaled.GetdBSpecDisplayValue(((ConvertValuesArgs)e).Values[k]);
				((ConvertValuesArgs)e).Values[k] = ((ConvertValuesArgs)e).Values[k] * 100;
			}
		}

		/// <summary>
		/// Answers the view's value requests. Only number 1 is known; it returns the effective time
		/// as a string, and other numbers are ignored.
		/// </summary>
		private void	GetValue(object sender, EventArgs e)
		{
			double measLtVal = 0;
			short parameterNum = ((GetValueEventArgs)e).parameterNumber;
			switch (parameterNum)
			{
				case 1:
					
					measLtVal = vibrationUnitConversionScaled.EffectiveTime;
					spectrum.SetValue(parameterNum, measLtVal.ToString());
					break;

				default:
					return;
			}
		}
	
	
		private void ConvertDbToAbs(object sender, EventArgs e)
		{
			double[] values = ((ConvertValuesArgs)e).Values;
			if (vibrationUnitConversionScaled != null)
			{
				vibrationUnitConversionScaled.ConvertdBToAbsValues(values);
			}
		}


		/// <summary>
		/// Cursor-type menu from the cursor label: six rows, or seven with Tone during assessment.
		/// The previous choice is highlighted, and y is snapped down to the line grid, for example
		/// 47 → 40 with a 20-pixel line height.
		/// </summary>
		private void CursorLabel_Click(object sender, EventArgs e)
		{
			int noOfItems = 0;
			if (spectrum.IsToneAssessmentOn)
			{
				noOfItems = 7;
			}
			else 
			{
				noOfItems = 6;
			}

			string[] parameterNameStrings = new string[noOfItems];
			object[] command = new object[noOfItems];
			bool[] subMenuFlags = new bool[noOfItems];

			parameterNameStrings[0] = model.Localization.GetString("GUI.FFTSpectrum.Cursor.Main");
			command[0] = "Main";

			parameterNameStrings[1] = model.Localization.GetString("GUI.FFTSpectrum.Cursor.Delta");
			command[1] = "Delta";

			parameterNameStrings[2] = model.Localization.GetString("GUI.FFTSpectrum.Cursor.Reference");
			command[2] = "Reference";

			parameterNameStrings[3] = model.Localization.GetString("GUI.FFTSpectrum.Cursor.Harmonic");
			command[3] = "Harmonic";

			parameterNameStrings[4] = model.Localization.GetString("GUI.FFTSpectrum.Cursor.AutoPeak");
			command[4] = "AutoPeak";

			parameterNameStrings[5] = model.Localization.GetString("GUI.FFTSpectrum.Cursor.SymmetricDelta");
			command[5] = "SymmetricDelta";

			if (spectrum.IsToneAssessmentOn)
			{
				parameterNameStrings[6] = model.Localization.GetString("GUI.FFTSpectrum.Cursor.Tone");
				command[6] = "Tone";
			}
			CppDropDownList.DropDownContents details = new CppDropDownList.DropDownContents();
			details.Indentation = null;
			details.SelectionNames = parameterNameStrings;
			details.SelectionObjects = command;
			details.PriorIndex = cursorPriorSelectedIndex; 
			details.SubMenuIndication = subMenuFlags;

			Point location;
			Point p = ((CppControl)sender).GlobalLocation;
			location = new Point(p.X, ((CppControl)sender).GlobalLocation.Y);
			location.Y -= location.Y % CppControlStyle.LineHeight;
			ShowDropDownList(details, location, true);
		}

		/// <summary>
		/// Forwards only KeyEventArgs to the view. Other event argument types from the form are
		/// ignored.
		/// </summary>
		void form_keyReleased(object sender, EventArgs e)
		{
			if(e.GetType().Name.Equals("KeyEventArgs"))
			{
				spectrum.KeyReleased((KeyEventArgs)e);
			}
		}

		void OnZoomOut(string action)
		{
			if (action == "NoZoom")
			{
				form.Dispatcher.PutCommand("NoZoom");
			}
			else if (action == "ZoomOut")
			{
				form.Dispatcher.PutCommand("ZoomOut");
			}
		}
		#endregion

		#region IDisposable Implementation

		/// <summary>
		/// Besides the base registrations, disposes and clears the form's viewer dispatcher and
		/// disconnects both graphs.
		/// </summary>
		public override void Disconnect()
		{
			base.Disconnect();

			if (form.ViewerCommandDispatcher!= null)
			{
				form.ViewerCommandDispatcher.Dispose();
				form.ViewerCommandDispatcher = null;
			}

			for(int i = 0; i < graphs.Count; i++)
			{
				((FFTGraphController)graphs[i]).Disconnect();
			}
		}
		public override void DeConnect()
		{
			for(int i = 0; i < graphs.Count; i++)
			{
				((FFTGraphController)graphs[i]).DeConnect();
			}
		}
		/// <summary>
		/// Reconnects each graph by its stored name, then rebuilds all ten tolerance windows from
		/// setup when ToleranceDisplay is on. Unlike DrawWindows, windows whose check is On are
		/// also passed, with isWindowsOn false.
		/// </summary>
		public override void ReConnect()
		{
			IParameter toleranceFlag = null;
			IParameter param = null;
			for(int i = 0; i < graphs.Count; i++)
			{
				((FFTGraphController)graphs[i]).ReConnect();
			}
			
			toleranceFlag = model.OutputParameters["ToleranceDisplay"];

			spectrum.ResetToleranceWindows();
			if (toleranceFlag != null)
			{
				if( toleranceFlag.ValueBoolean == true)
				{
					float dragLowerLimit, dragUpperLimit;
					double upperFreqLimit, lowerFreqLimit;

					spectrum.EnableDisableDrawingOfToleranceWindows(false);
					for (short i = 0; i < _MAX_WINDOWS; i++)
					{
						ToleranceCheck toleranceCheck =
							(ToleranceCheck)model.SetupParameters["ToleranceCheck" + (i+1)].Value;


						string toleranceCaption = model.SetupParameters["ToleranceCaption" + (i+1)].ValueString;

						if (ToleranceValue.Sum == (ToleranceValue) model.SetupParameters["ToleranceValue" + (i+1)].Value)
						{
							toleranceCaption = toleranceCaption + model.Localization.GetString("GUI.FFTSpectrum.Graph.TWRMS");
						}
						dragLowerLimit = (float)model.SetupParameters["ToleranceFreqRangeLowerLimit" + (i+1)].Value;
					    dragUpperLimit = (float)model.SetupParameters["ToleranceFreqRangeUpperLimit" + (i+1)].Value;
					
						param = model.SetupParameters["ToleranceWindowUpperLimit" + (i+1)];
						upperFreqLimit = param.Unit.Conversion(param.UnitOutput).ConvertTo((double)param.Value);
					
						param = model.SetupParameters["ToleranceWindowLowerLimit" + (i+1)];
						lowerFreqLimit = param.Unit.Conversion(param.UnitOutput).ConvertTo((double)param.Value);
						bool isWindowsOn = (toleranceCheck == ToleranceCheck.Off) ? true : false;

						spectrum.DrawToleranceWindow(i, isWindowsOn, dragLowerLimit,
							upperFreqLimit, dragUpperLimit, lowerFreqLimit,
							toleranceCaption);
					}
					spectrum.EnableDisableDrawingOfToleranceWindows(true);
				}
			}
		}
		/// <summary>
		/// Spectrum shown in graph slot 0 or 1, or null if that graph has not allocated parameters.
		/// </summary>
		public IParameter MainParameter(int graph)
		{
			return ((FFTGraphController)graphs[graph]).MainParameter;
		}

		public float Cursor
		{
			get 
			{
				return spectrum.CursorFrequency;
			}
			set
			{
				spectrum.CursorFrequency = value;
			}
		}

		public double XMin
		{
			get 
			{
				return spectrum.XMinValue;
			}
			set
			{
				spectrum.XMinValue = value;
			}
		}

		public double XMax
		{
			get 
			{
				return spectrum.XMaxValue;
			}
			set
			{
				spectrum.XMaxValue = value;
			}
		}

		/// <summary>
		/// The setter forwards to the view only when it exists. The constructors set 1 before the
		/// view is created.
		/// </summary>
		public override int NoOfDecimals
		{
			get
			{
				return base.NoOfDecimals;
			}
			set
			{
				base.NoOfDecimals = value;
				if (spectrum != null)
				{
					spectrum.NoOfDecimals = NoOfDecimals;
				}
			}
		}

		#endregion

		#region IDisposable Members
		/// <summary>
		/// The view passes the cursor frequency as a boxed float in sender. It is forwarded only
		/// while ToneGeneratorFrequency is defined.
		/// </summary>
		public void ToneGenerator(object sender, EventArgs e)
		{
			float currentFreq = (float)sender;
			if (!GetParameter("ToneGeneratorFrequency").Undefined)
			{
				form.Dispatcher.PutParameter(GetParameter("ToneGeneratorFrequency"), currentFreq, false);
			}
		}

		/// <summary>
		/// The view passes a boxed short tone column in sender, with −1 for none. For the tone
		/// cursor, that tone's levels, audibility, critical-band range (formatted "start - end"),
		/// centre frequency and the overall adjustment are published as outputs.
		/// </summary>
		public void ShowToneParametersValue(object sender, EventArgs e)
		{
			if (newCursorSelected == "Tone" || newCursorSelected == "Tone Move")
			{
				short columnIndex = (short)sender;
				string scbStartFrq = "";
				string scbEndFrq = "";
				string scbFrqRange = "";
				if(columnIndex != -1)
				{
					ArrayList toneData = toneSpecificUserObject.ToneResultData;
					FFTToneData tval = (FFTToneData)toneData[(int)columnIndex];
					scbStartFrq = spectrum.SCB_ECBFrequencyToKHz(tval.CriticalBandStartFrequency);
					scbEndFrq = spectrum.SCB_ECBFrequencyToKHz(tval.CriticalBandEndFrequency);
					scbFrqRange = scbStartFrq + " - " + scbEndFrq;
					model.OutputParameters["Lpn"].SetValue(tval.MaskingNoiseLevel);
					model.OutputParameters["Lpti"].SetValue(tval.PureToneLevel);
					model.OutputParameters["SCB-ECB"].SetValue(scbFrqRange);
					model.OutputParameters["Lta"].SetValue(tval.Audibility);
					model.OutputParameters["Adjustment"].SetValue(toneSpecificUserObject.ToneAdjustment);
					model.OutputParameters["Lpt"].SetValue(tval.TotalToneLevel);
					model.OutputParameters["CFCB"].SetValue(tval.CriticalBandCentreFrequency);
				}
			}
		}

		/// <summary>
		/// Marks all seven tone result outputs undefined. The view calls it, and so does
		/// CheckCursorSelection when leaving the tone cursor during assessment.
		/// </summary>
		public void ShowToneParametersResetValue(object sender, EventArgs e)
		{
			model.OutputParameters["Lpn"].Undefined = true;
			model.OutputParameters["Lpti"].Undefined = true;
			model.OutputParameters["SCB-ECB"].Undefined = true;
			model.OutputParameters["Lta"].Undefined = true;
			model.OutputParameters["Adjustment"].Undefined = true;
			model.OutputParameters["Lpt"].Undefined = true;
			model.OutputParameters["CFCB"].Undefined = true;
		}
		/// <summary>
		/// Runs once. It unsubscribes every view event with matching delegates, disconnects,
		/// removes the preference and key handlers, disposes and clears both graph controllers, and
		/// detaches and disposes the view. The viewer dispatcher and base disposal follow in
		/// finally even if an earlier step throws.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (!disposed)
			{
				try
				{
					lock (this)
					{
						if (disposing)
						{
							spectrum.XaxisClick -= new EventHandler(Xaxis_Click);
							spectrum.SpectrumDisplayLabelClick -= new EventHandler(SpectrumDisplay_Click);
							spectrum.FrequencyCorrectionLabelClick -= new EventHandler(FrequencyCorrection_Click);
							spectrum.StylusDragStarted -= new EventHandler(Spectrum_stylusDragStarted);
							spectrum.StylusDragEnded -= new EventHandler(Spectrum_stylusDragEnded);
							spectrum.YaxisClick -= new EventHandler(Yaxis_Click);
							spectrum.CursorSelectionLabelClick -= new EventHandler(CursorLabel_Click);
							spectrum.GotCorrectedFrequency -= new EventHandler(GotCorrectedFrequency);
							spectrum.FFTYaxis.ConvertDbToEngg -= new EventHandler(ConvertDbToEngg);
							spectrum.ConvertDBtoEngg -= new EventHandler(ConvertDbToAbs);
							spectrum.DensityCorrection -= new EventHandler(DensityCorrection);
							spectrum.ConvertEnggToDb -= new EventHandler(ConvertEnggToDb);
							spectrum.AveragingTypeClick -= new EventHandler(AveragingType_Click);
							spectrum.ScalingTypeClick -= new EventHandler(ScalingType_click);
							spectrum.PostWeighingClick -= new EventHandler(PostWeighing_click);
							spectrum.GetValue -= new EventHandler(GetValue);
							spectrum.ConvertSpecDisplay -= new EventHandler(ConvertSpecDisplay);

							spectrum.ToneGeneratorFrequency -= new EventHandler(ToneGenerator);
							spectrum.ToneParametersValue -= new EventHandler(ShowToneParametersValue);
							spectrum.ToneParametersResetValue -= new EventHandler(ShowToneParametersResetValue);
                            
							Disconnect();
							if (connectedToPreferences)
							{
								GetParameter("NoOfDecimals").AfterChange -= new ParameterEventHandler(NoOfDecimals_AfterChange);
							}
							
							form.keyReleased -= new EventHandler(form_keyReleased);

							int size = 0;
							size = graphs.Count;
							for (int i = 0; i < size; i++)
							{
								((FFTGraphController)graphs[i]).Dispose();
								graphs[i] = null;
							}
							graphs.Clear();
							if (spectrum != null)
							{
								model.Localization.RemoveAutoLocalization(spectrum);
								((CppControl)parent).CppControls.Remove(spectrum);
								((CppControl)spectrum).Dispose();
								spectrum = null;
							}
							family = null;
						}
					}
				}
				finally
				{
					if (dynamicForm.ViewerCommandDispatcher!= null)
					{
						dynamicForm.ViewerCommandDispatcher.Dispose();
						dynamicForm.ViewerCommandDispatcher = null;
					}
					base.Dispose (disposing);
				}
			}
		}
		#endregion

		#region IBKSerializable Members
		/// <summary>
		/// Writes an FFTSpectrum element holding Location as "column,row" followed by each graph's
		/// Graph element, the layout that ParseElement reads back.
		/// </summary>
		public override void BKXmlSerialize(XmlTextWriter xmlTextWriter)
		{
			saveNotReset = true;
			if (xmlTextWriter != null)
			{
				xmlTextWriter.WriteStartElement("FFTSpectrum");
				xmlTextWriter.WriteStartElement("Location");
				xmlTextWriter.WriteString((spectrum).Column + "," + (spectrum).Row);
				xmlTextWriter.WriteEndElement();
				int size = 0;
				size = graphs.Count;
				for (int i = 0; i < size; i++)
				{
					((FFTGraphController)graphs[i]).BKXmlSerialize(xmlTextWriter);
				}
				xmlTextWriter.WriteEndElement();
			}
		}


		#endregion

		#region Constructor V0.3

		/// <summary>
		/// Measurement-page construction in a fixed order. The view is created, localized and added
		/// to the parent, and the conversion helper comes from the model or is new. Parameter names
		/// and view events are set up before Connect, so the first values land in the view. Graph
		/// controllers are created afterwards by ParseObject; during Connect the graphs list is
		/// still empty and the per-graph loops in UpdateValue do nothing.
		/// </summary>
		public FFTSpectrumController(IModel model, CppControl parent, DynamicForm form, 
			ArrayList parameterGroups, BKXmlTextReader xmlReader) : base(model, parent, form)
		{
			dynamicForm = form;
			this.parameterGroups = parameterGroups;
			NoOfDecimals = 1;
			ILocalizationManager lm = null;
			if(model != null)
			{
				lm = model.Localization;
			}
			spectrum = new CppFFTSpectrumView(parent);
			if(lm != null)
			{
				lm.Localize(spectrum, "GUI.FFTSpectrum");
			}
			spectrum.ElementClass = ElementClass.FFTSpectrum;
			if (model != null)
			{
				vibrationUnitConversionScaled = (VibrationUnitConversionScaled)model.RetriveValue("VUCS_PRIMARY_KEY");
				if (vibrationUnitConversionScaled == null)
				{
					vibrationUnitConversionScaled = new VibrationUnitConversionScaled();
				}
			}
			if (parent != null)
			{
				parent.CppControls.Add(spectrum);
			}
			// 42 slots match the highest index constant, 41.
			parameterNames = new string[42];
			parameters = new IParameter[42];

			parameterNames[DECIMAL_POINT] = "DecimalPoint";
			parameterNames[FREQUENCYSPAN] = "Span";
			parameterNames[FREQUENCYLINES] = "Lines";
			parameterNames[CENTRE_FREQ] = "CentreFrequency";
			parameterNames[YAXISDISPLAY] = "YaxisDisplay";
			parameterNames[MAXFULLSCALE] = "MaxFullScaleLevel";
			parameterNames[FULLSCALE] = "FullScaleLevel";
			parameterNames[TOLERANCE_CHECK] = "ToleranceCheck";
			parameterNames[LOWER_TOLERANCE_LIMIT] = "ToleranceWindowLowerLimit";
			parameterNames[UPPER_TOLERANCE_LIMIT] = "ToleranceWindowUpperLimit";
			parameterNames[FREQUENCY_RANGE_UPPER_LIMIT] = "ToleranceFreqRangeUpperLimit";
			parameterNames[FREQUENCY_RANGE_LOWER_LIMIT] = "ToleranceFreqRangeLowerLimit";
			parameterNames[SPECTRUM_DISPLAY] = "SpectrumDisplay";
			parameterNames[DECIBELREFERENCE] = "ReferenceString";
			parameterNames[FREQUENCY_CORRECTION] = "FrequencyCorrection";
			parameterNames[UNIT] = "PhysicalUnit";
			parameterNames[WINDOWTYPE] = "WindowType";
			parameterNames[AVERAGING_TYPE] = "AveragingType";
			parameterNames[AVERAGE_NUMBERS] = "CurrentAverageNumber";
			parameterNames[SCALING] = "Scaling";
			parameterNames[POSTWEIGHTING] = "PostWeighting";
			parameterNames[TRIGGER] = "CurrentTrigger";
			parameterNames[SET_YAXIS_PARAM] = "SetYAxisParameters";
			parameterNames[TRANSDUCER_ID] = "TransducerId";
			parameterNames[MEAS_STATE] = "MeasState";
			parameterNames[SUSPEND_YAXIS_UPDATE] = "SuspendYaxisUpdate";
			parameterNames[TONE_ASSESSMENT_STATUS] = "ToneAssessmentStatus";
			parameterNames[IS_TONE_DETECTED] = "IsToneDetected";
			parameterNames[TONEGENERATORFREQ] = "ToneGeneratorFrequency";
			parameterNames[IS_TONE_CURSOR_SELECTED] = "IsToneCursorSelected";
			parameterNames[PRE_WEIGHTING] = "PreWeighting";
			parameterNames[TONE_AT_CURSOR] = "ToneAtCursorStatus";
			parameterNames[TRANSDUCER_ID_CHANNEL_2] = "TransducerId-Ch2";
			parameterNames[WEIGHTING] = "Weighting";
			parameterNames[TONE_ASSESSMENT_PROGRESS] = "ToneAssessmentProgress";
			parameterNames[SET_X_AXIS] = "SetXAxis";
			parameterNames[FULLSCALEACC] = "FullScaleLevel-Ch2";
			parameterNames[SAVE_YAXIS_PARAM] = "SaveYAxisParameters";
			parameterNames[TOLERANCE_CAPTION] = "ToleranceCaption";
			parameterNames[TOLERANCE_WINDOW_NUMBER] = "ToleranceWindowNumber";
			parameterNames[TOLERANCE_SETUP_CHANGED_FROM_MEAS_PAGE] = "ToleranceSetupBatchMode";
			parameterNames[TOLERANCE_FOR] = "ToleranceFor";


			spectrum.XaxisClick += new EventHandler(Xaxis_Click);
			spectrum.SpectrumDisplayLabelClick += new EventHandler(SpectrumDisplay_Click);
			spectrum.FrequencyCorrectionLabelClick += new EventHandler(FrequencyCorrection_Click);
			spectrum.StylusDragStarted += new EventHandler(Spectrum_stylusDragStarted);
			spectrum.StylusDragEnded += new EventHandler(Spectrum_stylusDragEnded);
			spectrum.YaxisClick += new EventHandler(Yaxis_Click);
			spectrum.CursorSelectionLabelClick += new EventHandler(CursorLabel_Click);
			spectrum.GotCorrectedFrequency += new EventHandler(GotCorrectedFrequency);
			spectrum.FFTYaxis.ConvertDbToEngg += new EventHandler(ConvertDbToEngg);
			spectrum.ConvertDBtoEngg += new EventHandler(ConvertDbToAbs);
			spectrum.DensityCorrection += new EventHandler(DensityCorrection);
			spectrum.ConvertEnggToDb += new EventHandler(ConvertEnggToDb);
			spectrum.AveragingTypeClick += new EventHandler(AveragingType_Click);
			spectrum.ScalingTypeClick += new EventHandler(ScalingType_click);
			spectrum.PostWeighingClick += new EventHandler(PostWeighing_click);
			spectrum.GetValue += new EventHandler(GetValue);
			spectrum.ConvertSpecDisplay += new EventHandler(ConvertSpecDisplay);

			spectrum.ToneGeneratorFrequency += new EventHandler(ToneGenerator);
			spectrum.isViewerOpened = false;
			// Raised across Connect and ParseObject, so the initial transducer updates do not mark
			// the y-axis for a new range.
			isConnecting = true;
			spectrum.ToneParametersValue += new EventHandler(ShowToneParametersValue);
			spectrum.ToneParametersResetValue += new EventHandler(ShowToneParametersResetValue);
			form.keyReleased += new EventHandler(form_keyReleased);
			onCursorSelection = false;
			Connect();
			ParseObject(xmlReader, "FFTSpectrum");
			connectedToPreferences = true;
			dragDropdownLocation = new Point();
			GetParameter("NoOfDecimals").AfterChange += new ParameterEventHandler(NoOfDecimals_AfterChange);
			isConnecting = false;
			// Slot 28 is TONEGENERATORFREQ. The main cursor starts at the stored tone-generator
			// frequency.
			spectrum.MainToToneAtCursorFreq((float)parameters[28].Value);
		}

		/// <summary>
		/// Viewer construction. It creates the view and two empty graph controllers without
		/// connecting any parameter; Initialize completes the setup.
		/// </summary>
		public FFTSpectrumController(IModel model, CppControl parent, DynamicForm form) : base(model, parent, form)
		{
			dynamicForm = form;
			NoOfDecimals = 1;
			ILocalizationManager lm = null;
			if(model != null)
			{
				lm = model.Localization;
			}
			spectrum = new CppFFTSpectrumView(parent);
			if(lm != null)
			{
				lm.Localize(spectrum, "GUI.FFTSpectrum");
			}
			spectrum.ElementClass = ElementClass.FFTSpectrum;
			if (parent != null)
			{
				parent.CppControls.Add(spectrum);
			}

			spectrum.XaxisClick += new EventHandler(Xaxis_Click);
			spectrum.SpectrumDisplayLabelClick += new EventHandler(SpectrumDisplay_Click);
			spectrum.FrequencyCorrectionLabelClick += new EventHandler(FrequencyCorrection_Click);
			spectrum.StylusDragStarted += new EventHandler(Spectrum_stylusDragStarted);
			spectrum.StylusDragEnded += new EventHandler(Spectrum_stylusDragEnded);
			spectrum.YaxisClick += new EventHandler(Yaxis_Click);
			spectrum.CursorSelectionLabelClick += new EventHandler(CursorLabel_Click);
			spectrum.GotCorrectedFrequency += new EventHandler(GotCorrectedFrequency);
			spectrum.FFTYaxis.ConvertDbToEngg += new EventHandler(ConvertDbToEngg);
			spectrum.ConvertDBtoEngg += new EventHandler(ConvertDbToAbs);
			spectrum.DensityCorrection += new EventHandler(DensityCorrection);
			spectrum.ConvertEnggToDb += new EventHandler(ConvertEnggToDb);
			spectrum.AveragingTypeClick += new EventHandler(AveragingType_Click);
			spectrum.ScalingTypeClick += new EventHandler(ScalingType_click);
			spectrum.PostWeighingClick += new EventHandler(PostWeighing_click);
			spectrum.GetValue += new EventHandler(GetValue);
			spectrum.ConvertSpecDisplay += new EventHandler(ConvertSpecDisplay);
			
			dragDropdownLocation = new Point();
			graphs.Add(new FFTGraphController(model, parent, form,  this.spectrum, graphNumber++));
			graphs.Add(new FFTGraphController(model, parent, form, this.spectrum, graphNumber++));
		}

		
		/// <summary>
		/// Connects a viewer: a fresh viewer dispatcher, position, conversion helper
		/// ("VUCS_VIEW_KEY") and parameter names, then Connect, then both graphs. The view's
		/// Location is its cell offset from the parent; for example, column 5 under a parent at
		/// column 2 gives 3 × ColumnWidth.
		/// </summary>
		internal void Initialize(IModel model, int column, int row, ArrayList parameterGroups,
			UserInterfaceParameterCollection availableParameters, IParameter parameter, IParameter parameter2, int noOfDecimals)
		{
			// Allows repeated calls: the previous connection is removed before the new model and
			// names are applied.
			if (connected)
			{
				Disconnect();
				connected = false;
			}

			form.ViewerCommandDispatcher = new CommandDispatcher(model, dynamicForm);
			NoOfDecimals = noOfDecimals;

			this.model = model;
			isViewer = true;
			spectrum.Column = column;
			spectrum.Row = row;
			spectrum.Location = new Point(CppControlStyle.ColumnWidth * (spectrum.Column - ((CppControl)parent).Column),
				CppControlStyle.LineHeight * (spectrum.Row - ((CppControl)parent).Row));
			vibrationUnitConversionScaled = (VibrationUnitConversionScaled)model.RetriveValue("VUCS_VIEW_KEY");

			parameterNames = new string[42];

			parameters = new IParameter[42];

			parameterNames[DECIMAL_POINT] = "DecimalPoint";
			parameterNames[FREQUENCYSPAN] = "Span";
			parameterNames[FREQUENCYLINES] = "Lines";
			parameterNames[CENTRE_FREQ] = "CentreFrequency";
			parameterNames[YAXISDISPLAY] = "YaxisDisplay";
			parameterNames[MAXFULLSCALE] = "MaxFullScaleLevel";
			parameterNames[FULLSCALE] = "FullScaleLevel";
			parameterNames[TOLERANCE_CHECK] = "ToleranceCheck";
			parameterNames[LOWER_TOLERANCE_LIMIT] = "ToleranceWindowLowerLimit";
			parameterNames[UPPER_TOLERANCE_LIMIT] = "ToleranceWindowUpperLimit";
			parameterNames[FREQUENCY_RANGE_UPPER_LIMIT] = "ToleranceFreqRangeUpperLimit";
			parameterNames[FREQUENCY_RANGE_LOWER_LIMIT] = "ToleranceFreqRangeLowerLimit";
			parameterNames[SPECTRUM_DISPLAY] = "SpectrumDisplay";
			parameterNames[DECIBELREFERENCE] = "ReferenceString";
			parameterNames[FREQUENCY_CORRECTION] = "FrequencyCorrection";
			parameterNames[UNIT] = "PhysicalUnit";
			parameterNames[WINDOWTYPE] = "WindowType";
			parameterNames[AVERAGING_TYPE] = "AveragingType";
			parameterNames[AVERAGE_NUMBERS] = "CurrentAverageNumber";
			parameterNames[SCALING] = "Scaling";
			parameterNames[POSTWEIGHTING] = "PostWeighting";
			parameterNames[TRIGGER] = "CurrentTrigger";
			parameterNames[SET_YAXIS_PARAM] = "SetYAxisParameters";
			parameterNames[TRANSDUCER_ID] = "TransducerId";
			parameterNames[MEAS_STATE] = "MeasState";
			parameterNames[SUSPEND_YAXIS_UPDATE] = "SuspendYaxisUpdate";
			parameterNames[TONE_ASSESSMENT_STATUS] = "ToneAssessmentStatus";
			parameterNames[IS_TONE_DETECTED] = "IsToneDetected";
			parameterNames[TONEGENERATORFREQ] = "ToneGeneratorFrequency";
			parameterNames[IS_TONE_CURSOR_SELECTED] = "IsToneCursorSelected";
			parameterNames[WEIGHTING] = "Weighting";
			parameterNames[TONE_ASSESSMENT_PROGRESS] = "ToneAssessmentProgress";
			parameterNames[SET_X_AXIS] = "SetXAxis";
			parameterNames[FULLSCALEACC] = "FullScaleLevel-Ch2";
			parameterNames[TOLERANCE_CAPTION] = "ToleranceCaption";
			parameterNames[TOLERANCE_WINDOW_NUMBER] = "ToleranceWindowNumber";
			parameterNames[TOLERANCE_SETUP_CHANGED_FROM_MEAS_PAGE] = "ToleranceSetupBatchMode";
			parameterNames[TOLERANCE_FOR] = "ToleranceFor";

			spectrum.ToneParametersValue += new EventHandler(ShowToneParametersValue);
			spectrum.ToneParametersResetValue += new EventHandler(ShowToneParametersResetValue);

			// isViewerOpened is true only while Connect delivers the initial values.
			spectrum.isViewerOpened = true;
			form.ActiveFFTValueLabel = null;
			
			onCursorSelection = false;
			Connect();
			spectrum.isViewerOpened = false;
			connected = true;
			spectrum.StopSetRange = false;
			// The full scale is taken directly from the FullScaleLevel slot.
			spectrum.FullScale = parameters[FULLSCALE].ValueDouble;

			//Connect to the main parameter at the first place.
			((FFTGraphController)graphs[0]).Initialize(model, parameterGroups, 0, availableParameters, parameter);
			((FFTGraphController)graphs[1]).Initialize(model, parameterGroups, 1, availableParameters, parameter2);
		}
		#endregion
		public bool IsViewer
		{
			get
			{
				return isViewer;
			}
		}

		#region Protoneac Action/Event methods

		/// <summary>
		/// The spectrum-display menu is offered only while acceleration, displacement or velocity
		/// is shown.
		/// </summary>
		private void SpectrumDisplay_Click(object sender, EventArgs e)
		{
			if (spectrum.IsAccSelected)
			{
				HandleEnumSetup(((CppLabel)sender).GlobalLocation, parameters[SPECTRUM_DISPLAY]);
			}
		}

		/// <summary>
		/// The menu opens one and a half label widths right of the label's left edge, for example
		/// p.X + 60 for a 40-pixel label.
		/// </summary>
		private void FrequencyCorrection_Click(object sender, EventArgs e)
		{
			Point location;
			location = new Point();
			CppLabel label = (CppLabel) sender;
			Point p = label.GlobalLocation;
			location.X = p.X + (((CppLabel) sender).Width) + ((CppLabel) sender).Width / 2;
			location.Y = ((CppLabel)sender).GlobalLocation.Y;

			HandleEnumSetup(location, parameters[FREQUENCY_CORRECTION]);
		}

		private void ScalingType_click(object sender, EventArgs e)
		{

			Point location;
			location = new Point();
			CppLabel label = (CppLabel) sender;
			Point p = label.GlobalLocation;
			location.X = p.X + label.Width + label.Width / 2;
			location.Y = ((CppLabel) sender).GlobalLocation.Y;

			HandleEnumSetup(location, parameters[SCALING]);
		}

		/// <summary>
		/// Opens the weighting menu when Weighting is defined. In a viewer no menu appears while a
		/// pre-weighting is set. Otherwise the entries at 3, 2 and 1 of the setup list are removed
		/// from this controller's weighting list before showing it, but only while the setup list
		/// has more than two entries.
		/// </summary>
		private void PostWeighing_click(object sender, EventArgs e)
		{
			if(!(GetParameter("Weighting")).Undefined)
			{
				Point location;
				location = new Point();
				CppLabel label = (CppLabel) sender;
				Point p = label.GlobalLocation;
				location.X = p.X + label.Width + label.Width / 2;
				location.Y = ((CppLabel) sender).GlobalLocation.Y;
				if(isViewer)
				{
					if ((Weighting.PreC == (Weighting)model.SetupParameters["Weighting"].Value)
						|| (Weighting.PreB == (Weighting) model.SetupParameters["Weighting"].Value) || (Weighting.PreA == (Weighting) model.SetupParameters["Weighting"].Value))
					{
						return;
					}
					else
					{
						IParameter weightingParameter = model.SetupParameters["Weighting"];
						if (weightingParameter.List.Count > 2)
						{
							IValueDomainListCollection weightingProName = parameters[WEIGHTING].ValueDomain.List;
							ValueDomainListRecord item;
							item = weightingParameter.List[3];
							weightingProName.Remove(item);
							item = weightingParameter.List[2];
							weightingProName.Remove(item);
							item = weightingParameter.List[1];
							weightingProName.Remove(item);
						}
						HandleEnumSetup(location, parameters[WEIGHTING]);
						return;
					}
				}
				HandleEnumSetup(location, parameters[WEIGHTING]);
			}

		}

		/// <summary>
		/// The averaging type can be changed only on the measurement page and in triggered
		/// measurement mode.
		/// </summary>
		private void AveragingType_Click(object sender, EventArgs e)
		{
			Point location;
			location = new Point();
			CppLabel label = (CppLabel) sender;
			Point p = label.GlobalLocation;
			location.X = p.X + label.Width + label.Width / 2;
			location.Y = ((CppLabel)sender).GlobalLocation.Y;
			if (!IsViewer && (MeasMode)GetParameter("MeasurementMode").Value == MeasMode.Triggered)
			{
				HandleEnumSetup(location, parameters[AVERAGING_TYPE]);
			}
		}

		/// <summary>
		/// Builds the y-axis menu. Seven fixed rows (auto zoom, zoom in/out, auto scale, scale
		/// up/down, close) are preceded by a linear/log toggle outside dB display, and on the
		/// measurement page by a tolerance-display toggle. Example: measurement page in dB gives 8
		/// rows. The menu opens at the label's lower right corner, snapped to the line grid.
		/// </summary>
		private void Yaxis_Click(object sender, EventArgs e)
		{
			int noOfItems = 7;
			short index = 0;
			if (IsViewer)
			{
				if ( ! spectrum.YaxisInDb)
				{
					noOfItems++;
				}
			}
			else
			{
				noOfItems++;
				if (!spectrum.YaxisInDb)
				{
					noOfItems++;
				}
			}
			string[] parameterNameStrings = new string[noOfItems];
			object[] command = new object[noOfItems];
			bool[] subMenuFlags = new bool[noOfItems];
			int activeIndex = -1;
			if (! spectrum.YaxisInDb)
			{
				if (spectrum.IsScaleLinear)
				{
					parameterNameStrings[index] = model.Localization.GetString("GUI.FFTSpectrum.Graph.Log");
					command[index++] = "YAxis Log";

				}
				else
				{
					parameterNameStrings[index] = model.Localization.GetString("GUI.FFTSpectrum.Graph.Linear");
					command[index++] = "YAxis Linear";
				}
			}

			if(!IsViewer)
			{
			IParameter toleranceDisplay = model.OutputParameters["ToleranceDisplay"];
			if (toleranceDisplay.ValueBoolean)
			{
					parameterNameStrings[index] = model.Localization.GetString("GUI.FFTSpectrum.Graph.ToleranceWindowOff");
				command[index++] = "ToleranceWindowOff";
			}
			else
			{
				parameterNameStrings[index] = model.Localization.GetString("GUI.FFTSpectrum.Graph.ToleranceWindowOn");
				command[index++] = "ToleranceWindowOn";
			}
			}
			parameterNameStrings[index] = model.Localization.GetString("GUI.FFTSpectrum.Graph.AutoZoom");
			command[index++] = "YAxis AutoZoom";

			parameterNameStrings[index] = model.Localization.GetString("GUI.FFTSpectrum.Graph.ZoomIn");
			command[index++] = "YAxis ZoomIn";


			parameterNameStrings[index] = model.Localization.GetString("GUI.FFTSpectrum.Graph.ZoomOut");
			command[index++] = "YAxis ZoomOut";

			parameterNameStrings[index] = model.Localization.GetString("GUI.FFTSpectrum.Graph.AutoScale");
			command[index++] = "YAxis AutoScale";


			parameterNameStrings[index] = model.Localization.GetString("GUI.FFTSpectrum.Graph.ScaleUp");
			command[index++] = "YAxis ScaleUp";

			parameterNameStrings[index] = model.Localization.GetString("GUI.FFTSpectrum.Graph.ScaleDown");
			command[index++] = "YAxis ScaleDown";

			parameterNameStrings[index] = model.Localization.GetString("GUI.FFTSpectrum.Graph.Close");
			command[index++] = "Close";
			

			CppDropDownList.DropDownContents details = new CppDropDownList.DropDownContents();
			details.Indentation = null;
			details.SelectionNames = parameterNameStrings;
			details.SelectionObjects = command;
			details.PriorIndex = activeIndex; 
			details.SubMenuIndication = subMenuFlags;
			Point location;
			Point p = ((CppControl)sender).GlobalLocation;
			location = new Point((p.X + ((CppControl) sender).Width),
				((CppControl)sender).GlobalLocation.Y + ((CppControl) sender).Height);
			location.Y -= location.Y % CppControlStyle.LineHeight;
			ShowDropDownList(details, location, true);
		}



		#endregion
	}
}
