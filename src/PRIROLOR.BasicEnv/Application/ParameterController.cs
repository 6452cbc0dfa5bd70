/*
 * Binds a set of named parameters to a controller's display and edits them through pop-up panels.
 * A subclass fills parameterNames or parameters; Connect resolves each name with GetParameter,
 * subscribes one shared afterChange handler and pushes an initial Update* round. Later change
 * events are routed by Parameter_AfterChange to the virtual Update* hooks. Editing is two-phase: a
 * Handle*Setup method stores the target in currentParameter and lockUi and opens a keyboard, time,
 * number, gain or drop-down panel. The matching *Closed or SelectedItem override validates the
 * panel result, writes it through form.Dispatcher and clears currentParameter. The remaining
 * members turn status words into red/yellow/green categories and adapt names to the active
 * template.
 */
using System;
using System.Text;
using System.Collections;
using System.Drawing;
using System.Globalization;
using PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading;
using PRIROLOR.Platform.Utility;
using PRIROLOR.BasicEnv.Calculations;
using static PRIROLOR.BasicEnv.Calculations.BACalculation;
using PRIROLOR.BasicEnv.Presentation;
using static PRIROLOR.BasicEnv.Presentation.CppExternal;

namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// Summary description for ParameterController.
	/// </summary>
	public abstract class ParameterController : Controller {

		//unassigned parameters
		protected const string noParameterName = "None";

		//count of parameters
		protected int noOfParameters;

		//array of parameter names
		protected string[] parameterNames;

		//array of a parameters
		protected IParameter[] parameters;

		//any parameter currently being monitored
		protected IParameter currentParameter;	// scaled values are presented in UI, while originalvalues are assigned 
		protected IParameter currentRawParameter;	// to this raw [measured value] parameter.
		
		//number format info
		protected NumberFormatInfo numberFormatInfo;

		//currently displayed message elements
		private ArrayList currentMessageBoxElements;

		//currently displayed message box
		private IDisplayMessage currentMessageBox;

		//valueDomains
		protected ArrayList selectionCollections;

		/// <summary>
		/// Collection listed by ShowParameters. Its Name is matched against the ParameterSelection
		/// entries in selectionCollections to decide whether a "More" entry is offered. Dispose
		/// disposes it and sets it to null.
		/// </summary>
		protected UserInterfaceParameterCollection availableParameters;
		/// <summary>
		/// Holds UserInterfaceParameterCollection entries. Dispose disposes each entry, except in a
		/// MeasurementViewController, where the list is only dropped.
		/// </summary>
		protected ArrayList parameterGroups;

		// Allows the FrontendDisk settings to opt out date/time items from the parameter sel.group display.
		protected bool filterOutDateTimesInSelectionGroups;

		// Specification objects that opt out the cross-referencable params.
		protected Hashtable filterOutParameters;
		/// <summary>
		/// Keyed by parameter name. ParameterIncluded hides any parameter whose name is a key here;
		/// FilterOutputParameters runs just before each lookup, so a subclass can fill it.
		/// </summary>
		protected Hashtable conditionalFilterParameterList;
		/// <summary>
		/// Keyed by group name. ParameterGroupsIncluded hides a group whose name is a key here,
		/// after FilterOutputParameterGroups has run.
		/// </summary>
		protected Hashtable conditionalFilterParameterGroupsList;

		/// <summary>
		/// When set, ShowParameters adds a localized "Off" entry as the last parameter entry. Its
		/// selection object is null.
		/// </summary>
		protected bool allowNoneParameter; 
		/// <summary>
		/// When set, ShowParameters adds an entry whose object is a Command calling Tone_Click. It
		/// sits just before the "Off" entry if that entry is also enabled.
		/// </summary>
		protected bool allowToneParameter;

		/// <summary>
		/// When false, Parameter_AfterChange stops at the first slot holding the sender. When true,
		/// a parameter placed at several indices refreshes every one of them.
		/// </summary>
		protected bool allowMultiRegistration;
		/// <summary>
		/// One delegate instance is shared by every subscription, so the -= before += in Connect
		/// and the -= in Disconnect always address the same handler. Repeated connects therefore
		/// never stack duplicate subscriptions.
		/// </summary>
		protected ParameterEventHandler afterChange;

		//number of decimals to use
		protected int numberDecimalDigits = 1;

		//has the value been updated by the parameter after a change
		protected ParameterChange paramChange = ParameterChange.None;

		//number of decimals used by NumberInputPanel
		protected int numberRoundDigits = 1; 
		
		//show/non-show group menu item
		protected bool showGroups = true;
		/// <summary>
		/// Group list for the level currently shown. GetCurrentSelectionCollection sets it from the
		/// matching ParameterSelection; ShowGroups and ShowGroupMembers read it.
		/// </summary>
		private ArrayList selectionCollection;
		
		//disable updates to certain controls
		protected bool lockUi;
		
		//used to update full datetime
		private bool fullDateTime;

		//skips the check of the selected tone standard while text is updated
		protected bool suspendCommandForToneStandard;

		//unit conversion for scaled vibration values
		private VibrationUnitConversionScaled vibrationUnitConversionScaled;
		
		// Source,Receiver and measurement prefix could be changed by language selection
		protected string sourcePrefix = "S";
		/// <summary>
		/// GetSourceReceiverPrefixes replaces these defaults with localized strings, and
		/// LocalSourceReceiverName substitutes them into relation names.
		/// </summary>
		protected string receiverPrefix = "R";
		protected string measurementPrefix = "Pos";

		//string used to access the parameter which is in question in OnNameInputFailed()
		private string parameterInQuestionName = "";
		
		// RT Red status mask
		private uint RTredmask = (uint)(CalculationSupport.L1L2DIFFSER | CalculationSupport.TASKDIFFSER 
			                | CalculationSupport.REGRESPOINTS | CalculationSupport.POSSLOPE  
												| CalculationSupport.LEVELY2TL | CalculationSupport.Y2LTNOISEFL 
											  | CalculationSupport.LEVELY1TL | CalculationSupport.Y1LTNOISEFL
											  | CalculationSupport.NONOISEFL | CalculationSupport.OVERLOADED);
		
		// RT Yellow status mask
		private uint RTyellowmask = (uint)(CalculationSupport.SERIALMEAS 
			                | CalculationSupport.STANDARDDEVIATIONEXCEEDED | CalculationSupport.VIOLATED6dBRULE 
											| CalculationSupport.T30REPBYT20  
											| CalculationSupport.CORRCOEFTS | CalculationSupport.DIFFGT10PCT 
											| CalculationSupport.BTLT16 | CalculationSupport.SLOPEPOINTS
											| CalculationSupport.Y2LTMIN | CalculationSupport.MISSINGB2
											| CalculationSupport.CORRECTEDVOL  | CalculationSupport.COPIEDAFF
											| CalculationSupport.COPIED  | CalculationSupport.UNDERRANGE
											| CalculationSupport.BACKGRCORR
											| CalculationSupport.BACKGRUNACC | CalculationSupport.MANUAL
											| CalculationSupport.MANUALAFF)
											| CalculationSupport.REFCURVEINCREMENTTENTHDB;

		// SI Red status mask
		private ushort SIredmask = 512;
		
		// SI Yellow status mask
		private ushort SIyellowmask = 52606;

		// SI exluded mask
		private ushort SIexcludemask = 1;

		// Delegate for the command
		protected delegate void Command();


		//forbidden chars in a name
		static char[] invalidChars = new char[] {'*','<','>','[',']','=','+','"','/','\\',',','.',';',':',
															'$','@','¤','£','!'};



		/// <summary>
		/// Constructor with form
		/// </summary>
		protected ParameterController(IModel model,
				                          object parent,
																	DynamicForm form) : base(model, parent, form) {
			// The culture's NumberFormat is cloned, so setting NumberDecimalDigits changes only
			// this controller's copy and never the thread culture's own format object.
			numberFormatInfo = (NumberFormatInfo)Thread.CurrentThread.CurrentCulture.NumberFormat.Clone();
			numberFormatInfo.NumberDecimalDigits = numberDecimalDigits;
			// Culture changes re-render numeric and enum parameters through Model_CultureChanged.
			// Dispose removes this subscription under the same lock used by Connect and
			// Disconnect.
			model.CultureChanged  += new CultureEventHandler(Model_CultureChanged);
			// Created once here, before any Connect, so every later subscribe and unsubscribe uses
			// this one instance.
			afterChange = new ParameterEventHandler(Parameter_AfterChange);
			if (model != null) {
				// Reuses a conversion object stored in the model under this key, if one exists.
				// Otherwise the controller keeps a fresh instance of its own.
				vibrationUnitConversionScaled = (VibrationUnitConversionScaled)model.RetriveValue("VUCS_PRIMARY_KEY");
				if (vibrationUnitConversionScaled == null) {
					vibrationUnitConversionScaled = new VibrationUnitConversionScaled();
				}
			}
		}


		/// <summary>
		/// Constructor with form and name
		/// </summary>
		protected ParameterController(IModel model,
				                          object parent,
																	DynamicForm form,
																	string name) : base(model, parent, form, name) {
			// Same initialisation as the form-only constructor; the two must be kept in step when
			// one of them changes.
			numberFormatInfo = (NumberFormatInfo)Thread.CurrentThread.CurrentCulture.NumberFormat.Clone();
			numberFormatInfo.NumberDecimalDigits = numberDecimalDigits;
			model.CultureChanged  += new CultureEventHandler(Model_CultureChanged);
			afterChange = new ParameterEventHandler(Parameter_AfterChange);
			if (model != null) {
				vibrationUnitConversionScaled = (VibrationUnitConversionScaled)model.RetriveValue("VUCS_PRIMARY_KEY");
				if (vibrationUnitConversionScaled == null) {
					vibrationUnitConversionScaled = new VibrationUnitConversionScaled();
				}
			}
		}

		/// <summary>
		/// Extension point taking an arbitrary object; empty here, so a subclass gives it meaning.
		/// </summary>
		internal virtual void InitializeController(object anObject) {

		}

		/// <summary>
		/// Frees the resources of the controller 
		/// </summary>
		protected override void Dispose(bool disposing) {
			// Cleanup runs only while the base disposed flag is still false, so a second Dispose
			// call releases nothing twice.
			if (!disposed) {
				try {
					if  (disposing)
					{
						// Unsubscribes under lock(this), the same monitor Connect and Disconnect
						// hold while touching subscriptions. Removing a newly built delegate works
						// because delegate equality compares target and method.
						lock (this) {
							model.CultureChanged  -= new CultureEventHandler(Model_CultureChanged);
						}
						
						// The available-parameter collection is owned by this controller, so it is
						// disposed here and not just dropped.
						if  (availableParameters != null)
						{
							availableParameters.Dispose();
							availableParameters = null;
						}

						// A MeasurementViewController only loses its references to the group and
						// selection lists; their entries are neither disposed nor cleared, unlike
						// the branch below.
						if (!(this is MeasurementViewController))
						{
							if (parameterGroups != null)
							{
								for (int i = 0; i < parameterGroups.Count; i++)
								{
									// Each entry is cast to UserInterfaceParameterCollection, so
									// an entry of any other type throws InvalidCastException here.
									UserInterfaceParameterCollection parameters = (UserInterfaceParameterCollection)parameterGroups[i];
									parameters.Dispose();
									parameters = null;

									parameterGroups[i] = null;
								}
								parameterGroups.Clear();
								parameterGroups = null;
							}

							// Selection entries are only nulled and the list cleared; the entries
							// themselves are not disposed.
							if  (selectionCollections != null)
							{
								for (int i = 0; i < selectionCollections.Count; i++)
								{
									selectionCollections[i] = null;
								}
								selectionCollections.Clear();
								selectionCollections = null;
							}
						}
						else
						{
							parameterGroups = null;
							selectionCollections = null;
						}
					}
				}
				finally
				{
					// Runs in finally so the base class cleans up even if disposing one of the
					// collections above throws.
					base.Dispose(disposing);
				}
			}
		}


		/// <summary>
		/// The setter ignores null, so the collection cannot be cleared through this property; only
		/// Dispose resets the field.
		/// </summary>
		public virtual UserInterfaceParameterCollection AvailableParameters {
			get {
				return availableParameters;
			}
			set{
				if(value != null)
				{
					availableParameters = value;
				}
			}
		}

		/// <summary>
		/// UpdateNoOfDecimals
		/// </summary>
		public virtual int NoOfDecimals {
			get {
				return numberDecimalDigits;
			}
			set {
				// Rejects negatives. An accepted value drives three things: the display digits,
				// the rounding digits used when numbers are read back, and the decimals of the
				// cloned format info.
				if (value < 0) {
					throw new ArgumentOutOfRangeException("NoOfDecimals < 0");
				}
				numberDecimalDigits = value;
				numberRoundDigits = value;
				numberFormatInfo.NumberDecimalDigits = value;
			}
		}
		
		/// <summary>
		/// Update parameter name
		/// </summary>
		public virtual void UpdateName(int index) {
		}

		/// <summary>
		/// Update parameter value
		/// </summary>
		public virtual void UpdateValue(int index) {
			
		}

		/// <summary>
		/// Update parameter value
		/// </summary>
		public virtual void UpdateValue(string name) {
			// Linear search by name; only the first matching index is refreshed. An unknown name
			// does nothing. parameterNames must be set, or this throws NullReferenceException.
			for(int i=0; i<parameterNames.Length; i++)
			{
				if(parameterNames[i] == name)
				{
					UpdateValue(i);
					break;
				}
			}
		}

		/// <summary>
		/// Update parameter unit
		/// </summary>
		public virtual void UpdateUnit(int index) {
		}

		/// <summary>
		/// Update parameter disabled state, if disabled, the parameter shuld be grayed out
		/// </summary>
		public virtual void UpdateEnabled(int index) {
		}

		/// <summary>
		/// Update Extended uses by Controllers
		/// </summary>
		public virtual void UpdateExtended(int index, ParameterEventArgs eventArgs) {
		}
		
		/// <summary>
		/// Special connection to the parameter for this controller
		/// </summary>
		/// <param name="parameter"></param>
		protected virtual void ConnectAllParameters(string  parameter) {
		}

		/// <summary>
		/// Update valueDomain uses by Controllers
		/// </summary>
		public virtual void UpdateValueDomain(int index) {
		}
		
		/// <summary>
		/// Update parameter Descriptors
		/// </summary>
		public virtual void UpdateDescriptors(int index) {
		}
		
		/// <summary>
		/// Update Mixed uses by Controllers
		/// </summary>
		public virtual void UpdateText(int index) {
			// Skip check of selected tonestandard...
			suspendCommandForToneStandard = true;

			// The flag is raised around UpdateValue so an override can tell a text-only refresh
			// from a real value change and skip its tone-standard check.
			UpdateValue(index);

			suspendCommandForToneStandard = false;
		}

		/// <summary>
		/// Model_CultureChanged
		/// </summary>
		private void Model_CultureChanged(object sender, CultureEventArgs e) {
			// Splits the change flags three ways: number, decimal point or date format changes; a
			// text-info (language) change; and a compare-info change.
			bool cultureInfoChanged = (e.CultureChanges & (CultureChanges.NumberFormat | CultureChanges.DecimalPoint | CultureChanges.DateFormat)) != 0;
			bool languageChanged = (e.CultureChanges & CultureChanges.TextInfo) != 0;
			bool otherLCIDChanged = (e.CultureChanges & CultureChanges.CompareInfo) != 0;

			if (cultureInfoChanged) {
				// Re-clones the new culture's format but keeps the controller's decimal count, so
				// a culture switch never resets NoOfDecimals.
				numberFormatInfo = (NumberFormatInfo)Thread.CurrentThread.CurrentCulture.NumberFormat.Clone();
				numberFormatInfo.NumberDecimalDigits = numberDecimalDigits;
			}
			// Before any Connect there is no array, so only the format info is refreshed.
			if (parameters == null) {
				return;
			}
			int arrayLength = parameters.Length;
			for (int i = 0;i < arrayLength; i++) {
				IParameter parameter = parameters[i];
				if (parameter != null) {
					ParameterDataType type = parameter.DataType;
					if (cultureInfoChanged) {
						// Number formatting changed, so every integral or floating-point parameter
						// is re-rendered with the new separators.
						if (ParameterUtil.IsFloatingPointDataType(type) || ParameterUtil.IsIntegralDataType(type)) {
							UpdateValue(i);
						}
					}
					if (languageChanged || otherLCIDChanged) {
						// A language or compare-info change re-renders enum parameters, whose
						// texts are localized.
						if (type == ParameterDataType.Enum || type == ParameterDataType.Enum) {
							UpdateValue(i);
						}
					}
				}
			}
		}

		/// <summary>
		/// NoOfDecimals_AfterChange
		/// </summary>
		protected void NoOfDecimals_AfterChange(object sender, ParameterEventArgs e) {
			// Handler for the NoOfDecimals parameter. Its Int32 value goes through the
			// NoOfDecimals setter, which throws for a negative number.
			NoOfDecimals = GetParameter("NoOfDecimals").ValueInt32;
		}

		/// <summary>
		/// Parameter_AfterChange
		/// </summary>
		protected virtual void Parameter_AfterChange(object sender, ParameterEventArgs eventArgs) {

			// A change of part None is ignored entirely and does not overwrite paramChange.
			if (eventArgs.Part == ParameterChange.None) {

				return;
			}
			// Records the part that changed, so Update* overrides can see what triggered them.
			// Connect resets it to None before its own refresh.
			paramChange = eventArgs.Part;
			IParameter parameter = (IParameter)sender;
			// Slots are matched by reference to the sender, so a parameter equal in name but a
			// different instance is not updated.
			int arrayLength = parameters.Length;
			for (int i = 0;i < arrayLength; i++) {
				if (parameters[i] == parameter) {
						
						switch(eventArgs.Part)
						{
							// Name and Owner changes refresh the name; Value and Extension the
							// value; Undefined goes to UpdateExtended with the full event
							// arguments; Unit and UnitOutput refresh the unit. Any part without a
							// case is ignored.
							case ParameterChange.Name:
							case ParameterChange.Owner:
								UpdateName(i);
								break;

							case ParameterChange.Value:
							case ParameterChange.Extension:
								UpdateValue(i);
								break;

							case ParameterChange.Enabled:
								UpdateEnabled(i);
								break;

							case ParameterChange.Undefined:
								UpdateExtended(i, eventArgs);
								break;

							case ParameterChange.ValueDomain:
								UpdateValueDomain(i);
								break;

							case ParameterChange.Descriptors:
								UpdateDescriptors(i);
								break;

							case ParameterChange.Text:
								UpdateText(i);
								break;

							case ParameterChange.Unit:
							case ParameterChange.UnitOutput:
								UpdateUnit(i);
								break;

							default:
								break;
						}
						// Leaves the loop after the first matching slot unless multi-registration
						// is allowed.
						if (!allowMultiRegistration) {
							break;
						}
				}
			}
		}
		
		/// <summary>
		/// Connect
		/// </summary>
		public override void Connect() {

			// No array or an empty one means there is nothing to bind and nothing to refresh.
			if(parameters == null || parameters.Length == 0)
				return;

			int arrayLength = parameters.Length;
			lock (this) {
				// Fills only empty slots from parameterNames, so slots set directly by
				// ConnectToParameter(IParameter[]) are kept. parameterNames must be at least as
				// long as parameters. An empty name yields null, and that slot stays unbound.
				for(int i = 0;i < arrayLength; i++) {
					IParameter parameter = parameters[i];
					if(parameter == null)
					{
						parameter = parameters[i] = GetParameter(parameterNames[i]);
					}
				}
				for (int i = 0; i < arrayLength; i++) {
					IParameter parameter = parameters[i];
					if (parameter != null) {
						// Removing before adding keeps exactly one subscription per parameter,
						// even when Connect runs again without a Disconnect.
						parameter.AfterChange -= afterChange;
						parameter.AfterChange += afterChange;
					}
				}
			}
			// Reset so the initial refresh below is not read by overrides as a reaction to a
			// change event.
			paramChange = ParameterChange.None;
			// Initial push outside the lock, in the order name, value, unit, enabled, for every
			// bound slot.
			for (int i = 0; i < arrayLength; i++) {
				IParameter parameter = parameters[i];
				if (parameter != null) {

					UpdateName(i);
					UpdateValue(i);
					UpdateUnit(i);
					UpdateEnabled(i);
				}
			}
		}

		/// <summary>
		/// Disconnect
		/// </summary>
		public override void Disconnect() {
			// Unsubscribes and empties every slot but keeps parameterNames, so a later Connect
			// resolves the same names again.
			if (parameters == null) {
				return;
			}
			int arrayLength = parameters.Length;
			lock (this) {
				for (int i = 0;i < arrayLength; i++) {
					if (parameters[i] != null) {
						parameters[i].AfterChange -= afterChange;
						parameters[i] = null;
					}
				}
			}
		}
		
		/// <summary>
		/// Connect
		/// </summary>
		protected void Connect(int[] indices) {
			// Binds only the listed slots. Indices outside the array are skipped silently. Unlike
			// Connect(), each listed slot is looked up again even if it is already filled.
			if (indices == null || parameters == null || parameters.Length <= 0) {
				return;
			}

			int index = 0;
			int lenArray = indices.Length;
			IParameter parameter = null;
			
			lock (this) {
				for (int i = 0; i < lenArray; i++) {
					index = indices[i];
					if (index > -1 && index < parameters.Length) {
						// Replaces whatever the slot held. The old parameter is not unsubscribed
						// here, so callers that rebind should use Disconnect(indices) first.
						parameter = parameters[index] = GetParameter(parameterNames[index]);
						if (parameter != null) {
							parameter.AfterChange -= afterChange;
							parameter.AfterChange += afterChange;
						}
					}
				}
			}
			
			// The refresh runs for every in-range index, including slots whose lookup gave null,
			// so Update* overrides must cope with a null slot.
			for (int i = 0; i < lenArray; i++) {
				index = indices[i];
				if (index > -1 && index < parameters.Length) {
					UpdateName(index);
					UpdateValue(index);
					UpdateUnit(index);
					UpdateEnabled(index);
				}
			}
		}
		
		/// <summary>
		/// Disconnect
		/// </summary>
		protected void Disconnect(int[] indices) {
			// Unsubscribes and clears only the listed, in-range, non-null slots; all other slots
			// stay bound.
			if (indices == null || parameters == null || parameters.Length <= 0) {
				return;
			}

			int index = 0;
			int lenArray = indices.Length;
			lock (this) {
				for (int i = 0; i < lenArray; i++) {
					index = indices[i];
					if (index > -1 && index < parameters.Length && parameters[index] != null) {
						parameters[index].AfterChange -= afterChange;
						parameters[index] = null;
					}
				}
			}
		}
		
		/// <summary>
		/// ConnectToParameter
		/// </summary>
		protected virtual void ConnectToParameter(string[] newParameters) {
			// Swaps the names between a full Disconnect and Connect. The existing parameters array
			// is kept, so its length, not the new names' length, decides how many names are
			// resolved.
			Disconnect();
			parameterNames = newParameters;
			Connect();
		}

		/// <summary>
		/// ConnectToParameter
		/// </summary>
		protected virtual void ConnectToParameter(IParameter[] newParameters) {
			// Stores the caller's array itself, not a copy, so a later Disconnect sets that
			// array's entries to null. Names are rebuilt from the parameters, with "" for null
			// entries, which Connect leaves unbound.
			Disconnect();
			lock (this) {
				parameters = newParameters;
				int noOfPars = newParameters.Length;
				parameterNames = new string[noOfPars];
				for (int i = 0;i < noOfPars; i++) {
					if (parameters[i] == null) {
						parameterNames[i] = "";
					} else {
						parameterNames[i] = parameters[i].Name;
					}
				}
			}
			Connect();
		}
		
		/// <summary>
		/// GetParameter
		/// returns null if no parameter is found
		/// </summary>
		protected IParameter GetParameter(string parameter) {
			// Null or empty names resolve to null; every other name goes through the lookup chain
			// below.
			if (parameter == null || parameter == "") {
				return null;
			}
			string parametername = parameter;
			string indexString = null;
			int index = 0;

			// Handles indexed names. For "Levels[3]", splitting on '[' gives "Levels" and "3]",
			// and dropping the last character leaves "3". A non-numeric index makes int.Parse
			// throw FormatException.
			if ((parametername.IndexOf('[') != -1 && parametername.IndexOf(']') != -1)) {
				char[] separators = new char[1];
				separators [0] = '[';
				string[] nameParts = parametername.Split(separators);
				parametername = nameParts [0];
				indexString = nameParts [1].Substring(0, nameParts [1].Length - 1);
				index = int.Parse(indexString);
			}
			IParameter anIParameter = null;

			// Lookup order is setup, system and output parameters of the model, then the form's
			// preference and GUI parameters by stripped name, then GUI parameters by the full
			// text.
			if (anIParameter == null) {
				anIParameter = model.SetupParameters[parametername];
			}
			if (anIParameter == null) {
				anIParameter = model.SystemParameters[parametername];
			}

			if (anIParameter == null) {
				anIParameter = model.OutputParameters[parametername];
			}

			// DigitalInput: & DLInput: didn't find parameter so check in Preferences and
			// GUI parameters

			if (anIParameter == null) {
				anIParameter = form.PreferencesParameters[parametername];
			}
			if (anIParameter == null) {
				anIParameter = form.GUIParameters[parametername];
			}
			if (anIParameter == null) {
				anIParameter = form.GUIParameters[parameter];
			}
			
			if (anIParameter == null) {
				// As a last resort a dummy GUI parameter is registered under the full requested
				// name and returned.
				anIParameter = form.GUIParameters.AddDummyParameter(parameter);
			}

			// Check if we got a parameter array. If we did return only one
			// element not all elements.
			if (anIParameter is IParameterArray) {
				// An array parameter yields one element: the bracketed index, or element 0 when no
				// index was given. For an array, "Levels[2]" returns element 2 and "Levels"
				// returns element 0.
				if (indexString != null) {
					anIParameter = ((IParameterArray)anIParameter) [index];
				} else {
					anIParameter = ((IParameterArray)anIParameter) [0];
				}
			}
			return anIParameter;
		}

		/// <summary>
		/// Let us add additionalText to the Parameter name. It could be accomplished by
		/// first stripping off the channel enumeration string. Then simply concatenate
		/// the channel enumeration string with the additional enumeration string.
		/// </summary>
		protected string GetParameterName(string parameterName, string addToParameterName) {
			// Inserts text before a channel suffix. "LAeq-Ch2" with "Max" gives "LAeqMax-Ch2"; a
			// name without "-Ch" simply gets the text appended.
			string channelString = "";
			string strippedParameterName = parameterName;
			int index = strippedParameterName.IndexOf("-Ch");
			if(index >= 0)
			{
				channelString = strippedParameterName.Substring(index);
				strippedParameterName = strippedParameterName.Remove(index, 
					strippedParameterName.Length - index);
			}
			return strippedParameterName + addToParameterName + channelString;
		}
		
		/// <summary>
		/// HandleStringSetup
		/// </summary>
		protected void HandleStringSetup(IParameter parameter, string text) {
			// Opens the keyboard panel at (-1, -1) with preset text. OnNameInputFailed uses this
			// to reopen the editor holding the rejected input.
			currentParameter = parameter;
			Point location = new Point(-1, -1);
			lockUi = false;
			ShowKeyBoardInputPanel(parameter, location, text);
		}

		/// <summary>
		/// HandleStringSetup
		/// </summary>
		protected virtual void HandleStringSetup(Point location, IParameter parameter) {
			currentParameter = parameter;
			lockUi = false;
			// A string parameter with a value list is edited as a drop-down; any other string gets
			// the keyboard prefilled with its current text.
			if (parameter.ValueDomain.List.Count > 0) {
				HandleEnumSetup(location, parameter);
			} else {
				ShowKeyBoardInputPanel(parameter, location, parameter.Text());
			}
		}

		/// <summary>
		/// HandleTimeSpanSetup
		/// </summary>
		protected virtual void HandleTimeSpanSetup(Point location, IParameter parameter) {
			// The short overloads always pass lockUi false.
			this.HandleTimeSpanSetup(location, parameter, false);
		}
		
		/// <summary>
		/// HandleTimeSpanSetup
		/// </summary>
		protected virtual void HandleTimeSpanSetup(Point location, IParameter parameter, bool lockUi) {
			// Time spans and plain date-times share the time panel with the time-only flag off;
			// TimeInputPanelClosed decides by parameter type how to store the result.
			currentParameter = parameter;
			this.lockUi = lockUi;
			ShowTimeInputPanel(parameter, location, false);
		}

		/// <summary>
		/// HandleDateTimeSetup
		/// </summary>
		protected virtual void HandleDateTimeSetup(Point location, IParameter parameter) {
			this.HandleDateTimeSetup(location, parameter, false);
		}
		
		/// <summary>
		/// HandleDateTimeSetup
		/// </summary>
		protected virtual void HandleDateTimeSetup(Point location, IParameter parameter, bool lockUi) {
			currentParameter = parameter;
			this.lockUi = lockUi;
			ShowTimeInputPanel(parameter, location, false);
		}

		/// <summary>
		/// HandleDateTimeZonerSetup
		/// </summary>
		protected virtual void HandleDateTimeZoneSetup(Point location, IParameter parameter) {
			currentParameter = parameter;
			lockUi = false;
			ShowTimeInputPanel(parameter, location, false);
		}

		/// <summary>
		/// HandleDateTimeZonerSetupAsTimeOnly
		/// </summary>
		protected virtual void HandleDateTimeSetupAsTimeOnly(Point location, IParameter parameter) {
			currentParameter = parameter;
			lockUi = false;
			// Same panel with the time-only flag set; the closing logic is the same as for other
			// date-times.
			ShowTimeInputPanel(parameter, location, true);
		}

		/// <summary>
		/// HandleFullDateTimeSetup
		/// </summary>
		protected void HandleFullDateTimeSetup(Point location, IParameter parameter) {
			currentParameter = parameter;
			lockUi = false;
			// fullDateTime makes TimeInputPanelClosed only unsubscribe on close, because
			// DateTime_Changed writes every live change while the panel is open.
			fullDateTime = true;
			ShowTimeInputPanel(parameter, location, false);
			form.DigitalInputPanel.LocalDateTimeChanged  += 
				new CppDigitalInputPanel.DateTimeChangedEventHandler(this.DateTime_Changed);
		}

		/// <summary>
		/// HandleObjectSetup
		/// </summary>
		protected virtual void HandleObjectSetup(Point location, IParameter parameter) {
			// Reads the value but opens no editor; subclasses override this for object parameters.
			object value = parameter.Value;
		}
		
		/// <summary>
		/// HandleEnumSetup
		/// </summary>
		protected virtual void HandleEnumSetup(Point location, IParameter parameter) {
			
			// A dirty index of -1 never matches a list position, so every entry shows its list
			// text.
			this.HandleEnumSetup(location, parameter, false, -1, "");
		}

		/// <summary>
		/// HandleEnumSetup
		/// </summary>
		protected virtual void HandleEnumSetup(Point location, IParameter parameter, bool lockUi) {
			this.HandleEnumSetup(location, parameter, lockUi, -1, "");
		}


		/// <summary>
		/// HandleEnumSetup
		/// </summary>
		protected virtual void HandleEnumSetup(Point location, IParameter parameter, bool lockUi, int dirtyIndex, string dirtyValue) {

			CppDropDownList.DropDownContents contents;

			// These frequency parameters have the '.' in each list text replaced by the
			// DecimalPoint parameter's text, and the list is flagged as carrying units.
			int decimalPointValuesOnly = parameter.Name.Equals("FrequencySelector") || parameter.Name.Equals("HigherFrequency") 
				|| parameter.Name.Equals("LowerFrequency") || parameter.Name.Equals("WBHigherFrequency")
				|| parameter.Name.Equals("WBLowerFrequency") || parameter.Name.Equals("GeneratorHigherFrequency")
				|| parameter.Name.Equals("GeneratorLowerFrequency") || parameter.Name.Equals("LACZeqHigherFrequency")
				|| parameter.Name.Equals("LACZeqLowerFrequency") ? 1 : 0;
			// Marks the drop-down as a surface selector so SelectedItem also writes the chosen
			// index. The reason is not reset here for other parameters.
			if (parameter.Name.Equals("SurfaceNames")) {
				dropdownReason = DropdownReasons.surfaceSelector;
			}
			// Relation selector entries are rewritten with the template's localized source,
			// receiver or position prefixes.
			bool isRelationSelector = parameter.Name.IndexOf("RelationSelector") >= 0;


			IValueDomainListCollection list = parameter.ValueDomain.List;
			// Transducer choices come from the model's transducer domain instead of the
			// parameter's own list.
			if (parameter.Name.Equals("TransducerId") || parameter.Name.Equals("TransducerId-Ch2")) {
				list = model.TransducerValueDomain();
			}

			// TVShortAvgTime gets " " plus its output unit text appended to each entry; this
			// suffix also counts as units being included.
			string allSelectionsSuffix = parameter.Name.Equals("TVShortAvgTime") ? (" " + parameter.UnitOutput.UnitText): "";
			bool unitsIncluded = decimalPointValuesOnly > 0 || allSelectionsSuffix.Length > 0;

			int count = list.Count;
			contents = new CppDropDownList.DropDownContents(count);
			
			contents.Indentation = null;

			// The entry at dirtyIndex shows dirtyValue instead of its list text. For example,
			// dirtyIndex 2 and dirtyValue "New" make the third entry read "New", plus the unit
			// suffix when one applies. A dirty value is not decimal-converted.
			for (int i = 0;i < count; i++) {
				if (decimalPointValuesOnly > 0) {
					// The decimal separator is read from the DecimalPoint parameter on each pass,
					// not from numberFormatInfo.
					string decimalPoint = this.GetParameter("DecimalPoint").ValueString;
					contents.SelectionNames[i] = dirtyIndex == i ? dirtyValue : list[i].Text.Replace(".", decimalPoint);
				} else {
				contents.SelectionNames[i] = (dirtyIndex == i ? dirtyValue : list[i].Text) + allSelectionsSuffix;
				}
				
				if (isRelationSelector) {
					contents.SelectionNames[i] = LocalSourceReceiverName(contents.SelectionNames[i]);
				}

				contents.SelectionObjects[i] = list[i].Value;
				// PriorIndex ends on the last entry whose value equals the current value. When
				// nothing matches, it keeps the DropDownContents default.
				if (contents.SelectionObjects[i].Equals(parameter.Value)) {
					contents.PriorIndex = i;
				}
			}
			// Only a list with at least two choices becomes the target SelectedItem writes to;
			// otherwise currentParameter keeps its previous value.
			if (count > 1) {
				currentParameter = parameter;
			}
			this.lockUi = lockUi;
			ShowDropDownList(contents, location, false, unitsIncluded, true);
		}
		
		/// <summary>
		/// HandleEnumSetup
		/// </summary>
		protected virtual void HandleEnumImageSetup(Point location, IParameter parameter, bool lockUi, int dirtyIndex, string dirtyValue, string[] imageNames) {

			CppDropDownList.DropDownContents contents;
			IValueDomainListCollection list = parameter.ValueDomain.List;
			int count = list.Count;
			contents = new CppDropDownList.DropDownContents(count, DropDownType.ImageOnly);
			
			contents.Indentation = null;
			// Images are applied only when there is exactly one image name per entry; otherwise
			// the contents keep whatever the constructor set.
			if (imageNames != null && count == imageNames.Length) {
				contents.SelectionImages = imageNames;
			}
			for (int i = 0;i < count; i++) {
				contents.SelectionNames[i] = dirtyIndex == i ? dirtyValue : list[i].Text;

				contents.SelectionObjects[i] = list[i].Value;
				if (contents.SelectionObjects[i].Equals(parameter.Value)) {
					contents.PriorIndex = i;
				}
			}
			if (count > 1) {
				currentParameter = parameter;
			}
			this.lockUi = lockUi;
			ShowDropDownList(contents, location, false, false, true);
		}

		/// <summary>
		/// HandleEnumSetup
		/// </summary>
		protected virtual void HandleEnumSetup(Point location, IParameter parameter, bool lockUi, int dirtyIndex, string dirtyValue, int dirtyIndex2, string dirtyValue2) {

			bool isRelationSelector = parameter.Name.IndexOf("RelationSelector") >= 0;

			CppDropDownList.DropDownContents contents;
			IValueDomainListCollection list = parameter.ValueDomain.List;
			int count = list.Count;
			contents = new CppDropDownList.DropDownContents(count);
			
			contents.Indentation = null;
			for (int i = 0;i < count; i++) {
				// Two entries can be overridden. If both dirty indices are equal, the first dirty
				// value wins.
				if (dirtyIndex == i) {
					contents.SelectionNames[i] = dirtyValue;
				} else if (dirtyIndex2 == i) {
					contents.SelectionNames[i] = dirtyValue2;
				} else {
					contents.SelectionNames[i] = list[i].Text;
				}
				
				if (isRelationSelector) {
					contents.SelectionNames[i] = LocalSourceReceiverName(contents.SelectionNames[i]);
				}
				
				contents.SelectionObjects[i] = list[i].Value;
				if (contents.SelectionObjects[i].Equals(parameter.Value)) {
					contents.PriorIndex = i;
				}
			}
			if (count > 1) {
				currentParameter = parameter;
			}
			this.lockUi = lockUi;
			ShowDropDownList(contents, location, false, false, true);
		}


		/// <summary>
		/// HandleDoubleSingleListSetup
		/// </summary>
		protected virtual void HandleDoubleSingleListSetup(Point location, IParameter parameter) {
			// Uses the list in the first domain element. Each text is parsed with the controller's
			// number format and turned by UnitsPrefix into an engineering-prefix value and prefix,
			// followed by the unit. A text not matching the current format makes double.Parse
			// throw.
			IValueDomainListCollection list = parameter.ValueDomain.Elements[0].List;
			int count = list.Count;
			CppDropDownList.DropDownContents contents = new CppDropDownList.DropDownContents(count);
			contents.Indentation = null;
			string unitText = parameter.UnitOutput.UnitText;

			UnitsPrefix unitsPrefix = new UnitsPrefix();
			for (int i = 0;i < count; i++) {
				double prefixUnitValue = unitsPrefix.ValueToPrefixUnitsValue(double.Parse(list[i].Text, numberFormatInfo), unitsPrefix.precision, FormatType.Eng);
				string prefixUnitText = unitsPrefix.AppendUnit(double.Parse(list[i].Text, numberFormatInfo), unitsPrefix.precision, FormatType.Eng);
				contents.SelectionNames[i] = prefixUnitValue + " " + prefixUnitText + unitText;
				contents.SelectionObjects[i] = list[i].Value;
				if (contents.SelectionObjects[i].Equals(parameter.Value)) {
					contents.PriorIndex = i;
				}
			}
			if (count > 1) {
				currentParameter = parameter;
			}
			lockUi = false;
			ShowDropDownList(contents, location, true, true, true);
		}

		/// <summary>
		/// HandleDoubleSingleListSetup
		/// </summary>
		protected virtual void HandleDoubleSingleListSetup(Point location, IParameter parameter, int decimals) {
			// Values are cast to double and printed with a fixed number of decimals. With decimals
			// 1, a value of 12.345 and unit "Hz", the entry reads "12.3 Hz".
			IValueDomainListCollection list = parameter.ValueDomain.List;
			int count = list.Count;
			CppDropDownList.DropDownContents contents = new CppDropDownList.DropDownContents(count);
			contents.Indentation = null;
			string unitText = " " + parameter.UnitOutput.UnitText;
			string formatString = "f" + decimals.ToString();
			for (int i = 0;i < count; i++) {
				contents.SelectionNames[i] = ((double)list[i].Value).ToString(formatString, numberFormatInfo) + unitText;
				contents.SelectionObjects[i] = list[i].Value;
				if (contents.SelectionObjects[i].Equals(parameter.Value)) {
					contents.PriorIndex = i;
				}
			}
			if (count > 1) {
				currentParameter = parameter;
			}
			lockUi = false;
			ShowDropDownList(contents, location, true, false, true);
		}

		/// <summary>
		/// HandleDoubleSingleSetup
		/// </summary>
		protected virtual void HandleDoubleSingleSetup(Point location, IParameter parameter) {
			this.HandleDoubleSingleSetup(location, parameter, false);
		}

		/// <summary>
		/// HandleDoubleSingleSetup
		/// </summary>
		protected virtual void HandleDoubleSingleSetup(Point location, IParameter parameter, bool lockUi) {
			currentParameter = parameter;
			this.lockUi = lockUi;

			// A NumberUserObject selects the gain panel. For AuralFeedbackGain, GainPanelClick is
			// set true here and set back to false in GainInputPanelClosed.
			if (currentParameter.UserObject != null && currentParameter.UserObject is NumberUserObject){

				IParameter temp = model.OutputParameters["GainPanelClick"];
				if (temp != null && currentParameter.Name.Equals("AuralFeedbackGain")){
					form.Dispatcher.PutParameter( temp, true);
				}
				ShowGainInputPanel(currentParameter, location, numberFormatInfo); 
			} else {
				// The first domain element decides the editor: an interval opens the number panel,
				// a list opens a formatted drop-down, and no elements at all also opens the number
				// panel. Other element types open nothing.
				IValueDomainElementCollection list = currentParameter.ValueDomain.Elements;
				if (list.Count > 0) {
					if (list[0] is IValueDomainInterval) {
						ShowNumberInputPanel(currentParameter, location, numberFormatInfo);
					} else if (list[0] is IValueDomainList) {
						HandleDoubleSingleListSetup(location, parameter);
					}
				} else {
					ShowNumberInputPanel(currentParameter, location, numberFormatInfo);
				}
			}
		}

		/// <summary>
		/// HandleDoubleSingleSetup
		/// </summary>
		protected virtual void HandleDoubleSingleSetup(Point location, IParameter parameter, int decimals) {
			currentParameter = parameter;
			lockUi = false;
			// Same routing as the lockUi overload, but without the GainPanelClick signal, and
			// passing the decimals to the number panel or list.
			if (currentParameter.UserObject != null && currentParameter.UserObject is NumberUserObject){ 
				ShowGainInputPanel(currentParameter, location, numberFormatInfo); 
			} else {
				IValueDomainElementCollection list = currentParameter.ValueDomain.Elements;
				if (list.Count > 0) {
					if (list[0] is IValueDomainInterval) {
						ShowNumberInputPanel(currentParameter, location, numberFormatInfo, decimals);
					} else if (list[0] is IValueDomainList) {
						HandleDoubleSingleListSetup(location, parameter, decimals);
					}
				} else {
					ShowNumberInputPanel(currentParameter, location, numberFormatInfo, decimals);
				}
			}
		}

		/// <summary>
		/// Handles the parameters that are some type whole number into 
		/// either a list setup or an input panel setup. 
		/// </summary>
		/// <param name="location">Location of either CppInput Panel or list control</param>
		/// <param name="parameter">A IParameter</param>
		public void HandleIntegerSetup(Point location, IParameter parameter) {
			// Wide integer intervals get the number panel, narrow ones a list if there is one.
			// With min 0 and max 20, 20 > 14 opens the panel; with max 10 the code falls through
			// to the checks below. lockUi is left unchanged here.
			currentParameter = parameter;
			IValueDomainElementCollection valueDomainElements = parameter.ValueDomain.Elements;
			if (valueDomainElements.Count > 0) {
				if (parameter is IParameterInt32) {
					if (valueDomainElements[0] is IValueDomainInterval) {
						int min = (int)((IValueDomainInterval)valueDomainElements[0]).Min;
						int max = (int)((IValueDomainInterval)valueDomainElements[0]).Max;
						if (max > 14 + min) {
							ShowNumberInputPanel(parameter, location, numberFormatInfo, parameter.Text(), "");

							return;
						}
					}
				} else if (parameter is IParameterInt16) {
					if (valueDomainElements[0] is IValueDomainInterval) {
						short min = (short)((IValueDomainInterval)valueDomainElements[0]).Min;
						short max = (short)((IValueDomainInterval)valueDomainElements[0]).Max;
						IUnit unit = parameter.Unit;

						string formText = parameter.Text();
						if (max > 14 + min) {							
							// For hundredths units the stored short is shown divided by 100: 1234
							// with one decimal is prefilled as "12.3".
							if (unit == ModelUnits.UnitPercent100 || unit == ModelUnits.Units100) {
								formText = ((float)parameter.ValueInt16 / 100).ToString("f" + numberDecimalDigits, numberFormatInfo);
							}
							ShowNumberInputPanel(parameter, location, numberFormatInfo, formText, "");

							return;
						}
					}
				} else if (parameter is IParameterInt64) {
					if (valueDomainElements[0] is IValueDomainInterval) {
						long min = (long)((IValueDomainInterval)valueDomainElements[0]).Min;
						long max = (long)((IValueDomainInterval)valueDomainElements[0]).Max;
						if (max > 14 + min) {
							ShowNumberInputPanel(parameter, location, numberFormatInfo, parameter.Text(), "");

							return;
						}
					}
				}
			}
			// Fallback for narrow ranges and for other integer types: a value list gives a
			// drop-down, otherwise the number panel with the current text.
			if (parameter.ValueDomain.List.Count > 0) {
				HandleEnumSetup(location, parameter);
			} else {
				ShowNumberInputPanel(parameter, location, numberFormatInfo, parameter.Text(), "");
			}
		}

		/// <summary>
		/// GetRelationSelectorParameter
		/// </summary>
		protected IParameter GetRelationSelectorParameter() {
			// BA templates pick the selector matching BAFunction, with L1andL2 mapped to
			// "RelationSelectorL1". RT uses the plain selector. Any other template looks up
			// "None", which goes through the full lookup chain.
			switch(model.TemplateModel.TemplateTypeName) {
				case "BA":
				case "DUALCHBA":
					SuppFunc suppFunc = (SuppFunc)GetParameter("BAFunction").Value;
					if (SuppFunc.L1andL2 == suppFunc) {
						suppFunc = SuppFunc.L1;
					}
					return GetParameter("RelationSelector" + suppFunc.ToString());
				case "RT":
					return GetParameter("RelationSelector");
			}
			return GetParameter(noParameterName);
		}

		/// <summary>
		/// Get prefixes from language strings
		/// </summary>
		protected void GetSourceReceiverPrefixes(ILocalizationManager lm) {
			// Without a template model, or for other template types, the prefixes keep their
			// current values.
			if (model.TemplateModel != null) {
				switch(model.TemplateModel.TemplateTypeName) {
					case "RT":
						sourcePrefix = lm.GetString("PersistentData.SourcePrefix");
						// GetString returns the key itself when no translation exists, so that
						// case restores the built-in default.
						if (sourcePrefix == "PersistentData.SourcePrefix") {
							sourcePrefix = "S";
						}
						receiverPrefix = lm.GetString("PersistentData.ReceiverPrefix");
						if (receiverPrefix == "PersistentData.ReceiverPrefix") {
							receiverPrefix = "R";
						}
						measurementPrefix = lm.GetString("PersistentData.MeasurementPrefix");
						if (measurementPrefix == "PersistentData.MeasurementPrefix") {
							measurementPrefix = "Pos";
						}
						break;
					case "BA":
					case "DUALCHBA":
						sourcePrefix = lm.GetString("PersistentData.SourcePrefix");
						if (sourcePrefix == "PersistentData.SourcePrefix") {
							sourcePrefix = "S";
						}
						// BA templates use the measurement-position text as the receiver prefix,
						// with "Pos" as the default.
						receiverPrefix = lm.GetString("PersistentData.MeasurementPrefix");
						if (receiverPrefix == "PersistentData.MeasurementPrefix") {
							receiverPrefix = "Pos";
						}
						measurementPrefix = lm.GetString("PersistentData.MeasurementPrefix");
						if (measurementPrefix == "PersistentData.MeasurementPrefix") {
							measurementPrefix = "Pos";
						}
						break;
				}
			}
		}

		/// <summary>
		/// LocalSourceReceiverName
		/// </summary>
		protected string LocalSourceReceiverName(string name) {
			// Map-based names have every "S" and every "R" replaced. In BA, with prefixes "S" and
			// "Pos", "S1R2" becomes "S1:Pos2". Otherwise only "Pos" is swapped for the measurement
			// prefix. Other templates get "".
			switch(model.TemplateModel.TemplateTypeName) {
				case "RT":
					if (IsMapBased) {
						return name.Replace("S", sourcePrefix).Replace("R", receiverPrefix);
					}
					return name.Replace("Pos", measurementPrefix);
				case "BA":
				case "DUALCHBA":
					if (IsMapBased) {
						return name.Replace("S", sourcePrefix).Replace("R", ":" + receiverPrefix);
					}
					return name.Replace("Pos", measurementPrefix);
			}
			return "";
		}

		/// <summary>
		/// IsMapBased
		/// </summary>
		protected bool IsMapBased {
			get {
				// RT reads the MapBased switch. BA reads the planned-measurement flag belonging to
				// the current function: level flag for L1, L2 and L1andL2, reverberation flag for
				// T2, and false for B2 or any other value.
				switch(model.TemplateModel.TemplateTypeName) {
					case "RT":
						return (MapBased)GetParameter("MapBased").Value == MapBased.on;
					case "BA":
					case "DUALCHBA":
						bool planned = false;
						SuppFunc suppFunc = (SuppFunc)model.SetupParameters["BAFunction"].Value;
						switch (suppFunc) {
							case SuppFunc.L1:
							case SuppFunc.L2:
							case SuppFunc.L1andL2:
								planned = model.SetupParameters["LevelPlannedMeas"].ValueBoolean;
								break;
							case SuppFunc.B2:
								planned = false;
								break;
							case SuppFunc.T2:
								planned = model.SetupParameters["ReverbPlannedMeas"].ValueBoolean;
								break;
						}
						return planned;
				}
				return false;
			}
		}
		
		/// <summary>
		/// IsValidName
		/// </summary>
		protected bool IsValidName(string name) {
			// Rejects empty and whitespace-only names, and any name containing one of
			// invalidChars. "Room 1" passes; "Room.1" fails. A null name throws
			// NullReferenceException.
			if (name.Trim().Length == 0) {
				return false;
			}
			if (name.IndexOfAny(invalidChars) >= 0) {
				return false;
			}
			return true;
		}

		/// <summary>
		/// KeyBoardInputPanelClosed
		/// </summary>
		protected override void KeyBoardInputPanelClosed(bool ok) {
			// Base handling runs first; nothing is written when no editor target is pending.
			base.KeyBoardInputPanelClosed(ok);
			if (currentParameter == null) {
				return;
			}
			if (ok) {
				// Remembered before validating, so OnNameInputFailed can find the parameter again
				// after the user answers the warning.
				parameterInQuestionName = currentParameter.Name;
				switch(parameterInQuestionName) {
					case "ProjectPrefix":
						// Only leading blanks are removed from a project prefix.
						// ValidateProjectPrefix also stores an accepted prefix in the user
						// preferences.
						keyBoardInputPanelString = keyBoardInputPanelString.TrimStart();
						ok = ValidateProjectPrefix(keyBoardInputPanelString);
						break;
					case "Marker1Name":
					case "Marker2Name":
					case "Marker3Name":
					case "Marker4Name":
					case "Marker5Name":
					case "Marker6Name":
						keyBoardInputPanelString = keyBoardInputPanelString.Trim();
						// Marker names are trimmed and limited to 20 characters, with messages
						// from the "Marker" key family.
						ok = ValidateName(keyBoardInputPanelString, 20, "Marker");
						break;
					case "LocationID":
						keyBoardInputPanelString = keyBoardInputPanelString.Trim();
						// An empty location ID is accepted as is; a non-empty one must pass the
						// 20-character name check.
						if (keyBoardInputPanelString.Equals("")) {
							ok = true;
							break;
						}
						ok = ValidateName(keyBoardInputPanelString, 20, "Location");
						break;
					case "SurfaceNames":
						keyBoardInputPanelString = keyBoardInputPanelString.Trim();
						// Surface names over 8 characters are refused with a Yes/No warning; no
						// character check is made for them.
						if (keyBoardInputPanelString.Length > 8) {
							ShowMessageBox(model.Localization.GetString("IllegalName"), PopUpButtons.YesAndNo, PopUpSeverity.Warning, new MessageBoxClass.OnAnswered(OnNameInputFailed));
							ok = false;
						}
						break;
				}
			}

			if (ok) {
				// The trimmed text is written and the remembered name cleared only on success.
				// After a failure the name stays set for the retry path.
				form.Dispatcher.PutParameter(currentParameter, keyBoardInputPanelString, true, false);
				parameterInQuestionName = "";
			}
			// Every path past the null check ends the edit, so a retry must go through
			// OnNameInputFailed.
			currentParameter = null;
		}

		/// <summary>
		/// Validate whether name string is valid or not
		/// </summary>
		private bool ValidateName(string newName, int max, string errStr) {
			// Message keys come from errStr: invalid characters pick "Illegal"+errStr+"Name0", too
			// long picks "Name1", and "Name2" is always appended. A valid 25-character marker name
			// shows "IllegalMarkerName1" followed by "IllegalMarkerName2".
			bool ok = true;
			bool valid = IsValidName(newName);
			if (!valid || newName.Length > max) {
				ok = false;
				string mess;
				if (!valid) {
					mess = model.Localization.GetString("Illegal" + errStr + "Name0");
				} else {
					mess = model.Localization.GetString("Illegal" + errStr + "Name1");
				}
				mess += model.Localization.GetString("Illegal" + errStr + "Name2");
				ShowMessageBox(mess, PopUpButtons.YesAndNo, PopUpSeverity.Warning, new MessageBoxClass.OnAnswered(OnNameInputFailed));
			}
			return ok;
		}
		
		/// <summary>
		/// Validate project prefix
		/// </summary>
		private bool ValidateProjectPrefix(string projectPrefix) {
			bool ok = true;
			bool valid = IsValidName(projectPrefix);
			// A project prefix must be a valid name of at most 8 characters; only then is it
			// stored in the preferences.
			if (valid && projectPrefix.Length < 9) {
				model.CurrentUser.Preferences.ProjectPrefix = projectPrefix;
			} else {
				ok = false;
				string oldPrefix = model.CurrentUser.Preferences.ProjectPrefix;
				string mess;
				if (!valid) {
					mess = model.Localization.GetString("GUI.Preferences.IllegalProjectName0");
				} else {
					mess = model.Localization.GetString("GUI.Preferences.IllegalProjectName1");
				}
				mess += model.Localization.GetString("GUI.Preferences.IllegalProjectName2");
				ShowMessageBox(mess, PopUpButtons.YesAndNo, PopUpSeverity.Warning, new MessageBoxClass.OnAnswered(OnNameInputFailed));
			}
			return ok;
		}

		/// <summary>
		/// What to do if enter name is not correct, call HandleStringSetup again.
		/// </summary>
		protected void OnNameInputFailed(PopUpAnswer answer) {
			// Yes reopens the keyboard holding the rejected text; any other answer abandons the
			// edit. The remembered name is cleared either way before reopening.
			if (answer == PopUpAnswer.Yes) {
				IParameter parameter = GetParameter(parameterInQuestionName);
				parameterInQuestionName = "";
				HandleStringSetup(parameter, keyBoardInputPanelString);
			}
		}

		/// <summary>
		/// levelFlag_AfterChange
		/// </summary>
		protected override void levelFlag_AfterChange(object sender, ParameterEventArgs e) {
			// The number panel's trigger text follows LevelFlag: triggered or not triggered, from
			// localized strings.
			if ((bool)LevelFlag.Value) {
				form.NumberInputPanel.WillTriggerOccur = model.Localization.GetString("GUI.FFTSpectrum.Graph.Triggered");
			} else {
				form.NumberInputPanel.WillTriggerOccur = model.Localization.GetString("GUI.FFTSpectrum.Graph.NotTriggered");
			}
		}

		/// <summary>
		/// SelectedItem
		/// </summary>
		protected override void SelectedItem(bool ok) {
			// Base handling first. A cancelled selection writes nothing and skips Closed, but
			// still clears the target.
			base.SelectedItem(ok);
			if (currentParameter == null) {
				return;
			}
			if (ok) {
				// A surface selection writes the chosen object, then writes the 1-based position
				// to the parameter held in UserObject: choosing the third entry (index 2) writes
				// 3.
				if (dropdownReason == DropdownReasons.surfaceSelector) {
					form.Dispatcher.PutParameter(currentParameter, dropDownSelectedObject, true, lockUi);

					IParameter createEventIndexedParameter = currentParameter.UserObject as IParameter;
					form.Dispatcher.PutParameter(createEventIndexedParameter, dropDownSelectedIndex + 1, true, lockUi);
				} else {
					// Strings and floating-point values are always written. Booleans, enums and
					// integral values are written only when the parameter carries a value list.
					ParameterDataType datatype = currentParameter.DataType;

					// Integral, enum and boolean values are written only if the parameter has a value
					// list; floating-point and file-name lists are always written.
					if (datatype  == ParameterDataType.String
						|| ParameterUtil.IsFloatingPointDataType(datatype) 
						|| (((datatype == ParameterDataType.Boolean) || (datatype == ParameterDataType.Enum)
							|| (ParameterUtil.IsIntegralDataType(datatype)))
					        && ((currentParameter.ValueDomain.List).Count > 0)))
					{
						form.Dispatcher.PutParameter(currentParameter, dropDownSelectedObject, true, lockUi);
					}

					else if (datatype == ParameterDataType.String) {
						form.Dispatcher.PutParameter(currentParameter, dropDownSelectedObject, true, lockUi);
					}
				}
				// Closed runs only after an accepted selection.
				Closed();
			}
			currentParameter = null;
		}

		/// <summary>
		/// Writes each live change from the digital input panel while a full date-time edit is
		/// open, with the flags false and true, unlike the close-time writes.
		/// </summary>
		protected virtual void DateTime_Changed(DateTime localDateTime) {
			form.Dispatcher.PutParameter(currentParameter, localDateTime, false, true);	
		}

		/// <summary>
		/// TimeInputPanelClosed
		/// </summary>
		protected override void TimeInputPanelClosed(bool ok) {
			// Base handling first; without a pending target nothing is stored.
			base.TimeInputPanelClosed(ok);
			if (currentParameter == null) {
				return;
			}
			if (ok) {
				// Time spans are stored directly. A plain date-time gets a DateTime whose Ticks
				// equal the span's ticks, that is, counted from DateTime.MinValue.
				if (currentParameter is IParameterTimeSpan) {
					
					// Store the TimeSpan to parameter
					form.Dispatcher.PutParameter(currentParameter, timeInputPanelSelectedTimeSpan, true, false);
				
				} else if (currentParameter is IParameterDateTime) {
				
					// A full date-time edit has already written its values live, so accepting only
					// unsubscribes and resets the flag.
					if (fullDateTime) {
						form.DigitalInputPanel.LocalDateTimeChanged  -= 
							new CppDigitalInputPanel.DateTimeChangedEventHandler(this.DateTime_Changed);
						fullDateTime = false;
					} else {
						// Store the TimeSpan to parameter as a DateTime
						form.Dispatcher.PutParameter(currentParameter, new DateTime(timeInputPanelSelectedTimeSpan.Ticks), true, false);
					}	
				}
			} else if (fullDateTime) {
				// A cancelled full date-time edit must also unsubscribe, or later panel changes
				// would still be written.
				form.DigitalInputPanel.LocalDateTimeChanged  -= 
					new CppDigitalInputPanel.DateTimeChangedEventHandler(this.DateTime_Changed);
				fullDateTime = false;
			}
			currentParameter = null;
		}

		/// <summary>
		/// ValidateNumberInputPanel
		/// </summary>
		protected override void ValidateNumberInputPanel(object sender, EventArgs e) {
			// Validates only Double parameters: it parses the panel text, rounds it, applies any
			// unit affix, range-checks and writes it. Other types pass through untouched.
			base.ValidateNumberInputPanel(sender, e);
			string mess = "";
			IParameter parameter = currentParameter;

			if (currentParameter != null)
			{
				IValueDomainElementCollection valueDomainElements = parameter.ValueDomain.Elements;

				if (parameter.DataType == ParameterDataType.Double) {
					double dValue = parameter.ValueDouble;
					try {
						dValue = double.Parse(numberInputPanelString, numberFormatInfo);
						dValue = Math.Round(dValue, numberRoundDigits);
						// With a unit that supports affixes, the text is parsed again, which drops
						// the rounding above, and then scaled. "k" divides by 10^-3, so 2.5
						// becomes 2500; "m" makes 2.5 become 0.0025.
						if (parameter.Unit != null && IsAffixSupported(parameter.UnitOutput.UnitText)) {
							dValue = double.Parse(numberInputPanelString, numberFormatInfo);
							string affix = form.NumberInputPanel.AffixString;
							switch(affix) {
								case "Y":
									dValue = dValue / Math.Pow(10, -24);
									break;
								case "Z":
									dValue = dValue / Math.Pow(10, -21);
									break;
								case "E":
									dValue = dValue / Math.Pow(10, -18);
									break;
								case "P":
									dValue = dValue / Math.Pow(10, -15);
									break;
								case "T":
									dValue = dValue / Math.Pow(10, -12);
									break;
								case "G":
									dValue = dValue / Math.Pow(10, -9);
									break;
								case "M":
									dValue = dValue / Math.Pow(10, -6);
									break;
								case "k":
									dValue = dValue / Math.Pow(10, -3);
									break;
								case "m":
									dValue = dValue / Math.Pow(10, 3);
									break;
								case "µ":
									dValue = dValue / Math.Pow(10, 6);
									break;
								case "n":
									dValue = dValue / Math.Pow(10, 9);
									break;
								case "p":
									dValue = dValue / Math.Pow(10, 12);
									break;
								case "f":
									dValue = dValue / Math.Pow(10, 15);
									break;
								case "a":
									dValue = dValue / Math.Pow(10, 18);
									break;
								case "z":
									dValue = dValue / Math.Pow(10, 21);
									break;
								case "y":
									dValue = dValue / Math.Pow(10, 24);
									break;
								default:
									// Any other non-blank affix has its characters after the first
									// parsed as an exponent n, and the value is multiplied by
									// 10^n. A non-numeric rest throws and is handled by the catch
									// below.
									if (!affix.Equals("") && !affix.Equals(" ")) {
										string powerString = affix.Substring(1); // [1..]
										int powerInt = int.Parse(powerString);
										dValue = dValue / Math.Pow(10, -(powerInt));
									}
									break;
							}
						}
					} catch {
						// Input that cannot be parsed shows an OK-only message with the rejected
						// text and returns without writing anything.
						if (valueDomainElements.Count > 0) {
							if (valueDomainElements[0] is IValueDomainList || valueDomainElements[0] is IValueDomainInterval) {
								if (dLowest != 0 || dHighest != 0) {
									string start = "\n" + model.Localization.GetString("GUI.General.Range") + ": ";
									mess = mess + start + dLowest.ToString("f", numberFormatInfo) + " – " + dHighest.ToString("f", numberFormatInfo);
								}
							}
						}
						ShowMessageBox(model.Localization.GetString("GUI.General.IllegalNumber") + numberInputPanelString, PopUpButtons.Ok, PopUpSeverity.Information, new MessageBoxClass.OnAnswered(OnNumberInputValidateFailed));

						return;
					}
					// The entered value is in the output unit; it is converted to the storage unit
					// only for the range check, while dValue stays in the output unit.
					double newValue = dValue;
					if (parameter.Unit != null && parameter.UnitOutput != null) {
						newValue = parameter.UnitOutput.Conversion(parameter.Unit).ConvertTo(dValue);
					}
					
					if (!parameter.ValueDomain.Validate(newValue)) {
						mess = model.Localization.GetString("GUI.General.NumberOutOfRange") + numberInputPanelString;
						if (valueDomainElements.Count > 0) {
							if (valueDomainElements[0] is IValueDomainInterval) {
								double itemMin = (double)((IValueDomainInterval)valueDomainElements[0]).Min;
								double itemMax = (double)((IValueDomainInterval)valueDomainElements[0]).Max;
								if (parameter.Unit != null && parameter.UnitOutput != null) {
									itemMin = (double)parameter.Unit.Conversion(parameter.UnitOutput).ConvertTo(itemMin);
									itemMax = (double)parameter.Unit.Conversion(parameter.UnitOutput).ConvertTo(itemMax);
								}
								// The range hint converts the interval bounds to the output unit
								// and adjusts them for the panel's affix. A 0-to-0 interval adds
								// no range text.
								GetMinMaxAffixConvertedValues(parameter, form.NumberInputPanel.AffixString, ref itemMin, ref itemMax);
								if (itemMin != 0 || itemMax != 0) {
									string start = "\n" + model.Localization.GetString("GUI.General.Range") + ": ";
									mess = mess + start + itemMin.ToString("f", numberFormatInfo) + " – " + itemMax.ToString("f", numberFormatInfo);
								}
							}
						}
						ShowMessageBox(mess, PopUpButtons.Ok, PopUpSeverity.Information, new MessageBoxClass.OnAnswered(OnNumberInputValidateFailed));
					}
					// Avoid unnecessary parameter setup (and asynchronous progress.) when the
					// original value and the input value are equal.
					
					if (parameter.ValueDomain.Validate(newValue)) {
						if (parameter.ValueDouble != dValue) {
							// Writing goes through AssignDoubleParameter, which does the unit
							// conversion again itself.
							AssignDoubleParameter(parameter, dValue);
						}
					}
				}
			}
		}
		
		/// <summary>
		/// NumberInputPanelClosed
		/// </summary>
		protected override void NumberInputPanelClosed(bool ok) {
			// currentParameter is kept when the value is rejected, so OnNumberInputFailed can
			// reopen the panel for the same parameter.
			base.NumberInputPanelClosed(ok);
			if (ok) {
				double dValue;
				float fValue;
				if (NumberInputValue(true, out dValue, out fValue)) {
					currentParameter = null;
				}
			} else {
				currentParameter = null;
			}
		}

		/// <summary>
		/// GainInputPanelClosed
		/// </summary>
		protected override void GainInputPanelClosed(bool ok) {
			// Ends the GainPanelClick signal raised in HandleDoubleSingleSetup for
			// AuralFeedbackGain. currentParameter must be non-null when this runs.
			IParameter gain = model.OutputParameters["GainPanelClick"];
			if (gain != null && currentParameter.Name.Equals("AuralFeedbackGain")){
				form.Dispatcher.PutParameter( gain, false);
			}
			base.GainInputPanelClosed(ok);
			if (ok) {
				// Snaps the typed value to the step grid before it is validated and written.
				GainAdjust();
				double dValue;
				float fValue;
				if (NumberInputValue(true, out dValue, out fValue)) {
					currentParameter = null;
				}
			} else {
				currentParameter = null;
			}
		}

		/// <summary>
		/// GainInputPanelApply
		/// </summary>
		protected override void GainInputPanelApply(bool ok) {
			// Apply keeps the gain panel open: closed is passed as false, so the range fields are
			// not cleared. On success the panel text is rewritten and the cursor moved to its end.
			double dValue;
			float fValue;
			CppLabel label = form.GainInputPanel.InputLabel;
			base.GainInputPanelApply(ok);
			if (ok) {
				GainAdjust();
				if (NumberInputValue(false, out dValue, out fValue)) {
					if (currentParameter is IParameterDouble) {
						form.GainInputPanel.NumberString = dValue.ToString("f", numberFormatInfo);
					} else if (currentParameter is IParameterSingle) {
						form.GainInputPanel.NumberString = fValue.ToString("f", numberFormatInfo);
					} else {
						// Only Double and Single parameters are supported by the gain panel; any
						// other type throws.
						string mess = "Invalid parameter type " + 1;
						throw new InvalidOperationException(mess);
					}
					label.Cursor = label.Text.Length;
					label.CursorOn = true;
				}
			}
			// Called on every path, accepted or not, so the panel always leaves its update state.
			form.GainInputPanel.UpdateDone();
		}

		/// <summary>
		/// When step equals precision, the result is the current value minus whole steps of the
		/// difference. With current 10.0, step 0.5 and typed 10.7: diff = -0.7, -1.4 rounds to -1,
		/// diff = -0.5, result 10.5. Otherwise the typed value is kept.
		/// </summary>
		protected void GainAdjust() {
			double dd = 0;
			float ff = 0;
			if (currentParameter is IParameterDouble) {
				double jrgdbl = currentParameter.ValueDouble;
				double trnRes = jrgdbl;
				try {
					trnRes = double.Parse(numberInputPanelString, numberFormatInfo);
				} catch {
					// An unparsable entry leaves numberInputPanelString unchanged;
					// NumberInputValue then reports it.
					return;
				}
				if (dStep == dPrecision) {
					double diff = jrgdbl - trnRes;
					diff = dStep * Convert.ToInt32(diff / dStep);
					dd = jrgdbl - diff;
				} else {
					dd = trnRes;
				}
				// "f" takes its decimal count from numberFormatInfo, so with one decimal 10.5 is
				// written back as "10.5".
				numberInputPanelString = dd.ToString("f", numberFormatInfo);
			} else if (currentParameter is IParameterSingle) {
				float jrgflt = currentParameter.ValueSingle;
				float trnRes = jrgflt;
				try {
					trnRes = float.Parse(numberInputPanelString, numberFormatInfo);
				} catch {
					return;
				}
				if (fStep == fPrecision) {
					float diff = jrgflt - trnRes;
					diff = fStep * Convert.ToInt32(diff / fStep);
					ff = jrgflt - diff;
				} else {
					ff = trnRes;
				}
				numberInputPanelString = ff.ToString("f", numberFormatInfo);
			} else {
				// Only Double and Single parameters can be adjusted; any other type throws.
				string mess = "Invalid parameter type " + 2;
				throw new InvalidOperationException(mess);
			}
		}

		/// <summary>
		/// Returns true when the panel text is accepted, writing it only if it differs. Returns
		/// false after showing a Yes/No message answered by OnNumberInputFailed. With closed false,
		/// used by the gain-panel Apply path, a failure also closes the gain panel and the range
		/// fields are kept.
		/// </summary>
		protected bool NumberInputValue(bool closed, out double dValue, out float fValue) {
			string mess = "";
			IParameter parameter = currentParameter;
			dValue = 0;
			fValue = 0;
			if (currentParameter == null) {
				return false;
			}
			IValueDomainElementCollection valueDomainElements = parameter.ValueDomain.Elements;
			if (parameter.DataType == ParameterDataType.Double) {
				double dComing = parameter.ValueDouble;
				try {
					dComing = double.Parse(numberInputPanelString, numberFormatInfo);
					// Rounds to the UserObject's DigitsAfterDecimal unless that equals 1, in which
					// case numberRoundDigits applies: 3.14159 with 3 digits gives 3.142.
					if (currentParameter.UserObject != null && currentParameter.UserObject is UserObject && ((UserObject)currentParameter.UserObject).DigitsAfterDecimal != 1){
						dComing = Math.Round(dComing, ((UserObject)currentParameter.UserObject).DigitsAfterDecimal);
					} else {
					dComing = Math.Round(dComing, numberRoundDigits);
					}
					// Affix handling parses the text again, so the rounding above is lost and the
					// affix scale is applied to the raw input.
					if (parameter.Unit != null && IsAffixSupported(parameter.UnitOutput.UnitText)) {
						dComing = double.Parse(numberInputPanelString, numberFormatInfo);
						string affix = form.NumberInputPanel.AffixString;
						switch(affix) {
							case "Y":
								dComing = dComing / Math.Pow(10, -24);
								break;
							case "Z":
								dComing = dComing / Math.Pow(10, -21);
								break;
							case "E":
								dComing = dComing / Math.Pow(10, -18);
								break;
							case "P":
								dComing = dComing / Math.Pow(10, -15);
								break;
							case "T":
								dComing = dComing / Math.Pow(10, -12);
								break;
							case "G":
								dComing = dComing / Math.Pow(10, -9);
								break;
							case "M":
								dComing = dComing / Math.Pow(10, -6);
								break;
							case "k":
								dComing = dComing / Math.Pow(10, -3);
								break;
							case "m":
								dComing = dComing / Math.Pow(10, 3);
								break;
							case "µ":
								dComing = dComing / Math.Pow(10, 6);
								break;
							case "n":
								dComing = dComing / Math.Pow(10, 9);
								break;
							case "p":
								dComing = dComing / Math.Pow(10, 12);
								break;
							case "f":
								dComing = dComing / Math.Pow(10, 15);
								break;
							case "a":
								dComing = dComing / Math.Pow(10, 18);
								break;
							case "z":
								dComing = dComing / Math.Pow(10, 21);
								break;
							case "y":
								dComing = dComing / Math.Pow(10, 24);
								break;
							default:
								if (!affix.Equals("") && !affix.Equals(" ")) {
									string powerString = affix.Substring(1); // [1..]
									int powerInt = int.Parse(powerString);
									dComing = dComing / Math.Pow(10, -(powerInt));
								}
								break;
						}

					}
				} catch {
					if (!closed) {
						base.GainInputPanelClosed(false);
					}
					if (valueDomainElements.Count > 0) {
						if (valueDomainElements[0] is IValueDomainList || valueDomainElements[0] is IValueDomainInterval) {
							if (dLowest != 0 || dHighest != 0) {
								string start = "\n" + model.Localization.GetString("GUI.General.Range") + ": ";
								mess = mess + start + dLowest.ToString("f", numberFormatInfo) + " – " + dHighest.ToString("f", numberFormatInfo);
							}
						}
					}
					ShowMessageBox(model.Localization.GetString("GUI.General.IllegalNumber") + numberInputPanelString, PopUpButtons.YesAndNo, PopUpSeverity.Information, new MessageBoxClass.OnAnswered(OnNumberInputFailed));

					return false;
				}
				// Validation happens in the storage unit; dComing stays in the output unit for the
				// write and the out value.
				double newValue = dComing;
				if (parameter.Unit != null && parameter.UnitOutput != null) {				
					newValue = parameter.UnitOutput.Conversion(parameter.Unit).ConvertTo(dComing);
				}
				if (parameter.ValueDomain.Validate(newValue)) {
					// The current text is parsed with the thread culture and compared with the
					// input. The write happens only when they differ, and AssignDoubleParameter
					// converts the unit.
					if (double.Parse(parameter.Text()) != dComing) {
						AssignDoubleParameter(parameter, dComing);
					}
				} else {
					mess = model.Localization.GetString("GUI.General.NumberOutOfRange") + numberInputPanelString;
					if (valueDomainElements.Count > 0) {
						if (valueDomainElements[0] is IValueDomainList || valueDomainElements[0] is IValueDomainInterval) {
							double itemMin = (double)((IValueDomainInterval)valueDomainElements[0]).Min;
							double itemMax = (double)((IValueDomainInterval)valueDomainElements[0]).Max;
							if (itemMin != 0 || itemMax != 0) {
								if (parameter.Unit != null && parameter.UnitOutput != null) {
									itemMin = parameter.Unit.Conversion(parameter.UnitOutput).ConvertTo(itemMin);
									itemMax = parameter.Unit.Conversion(parameter.UnitOutput).ConvertTo(itemMax);
								}
								string start = "\n" + model.Localization.GetString("GUI.General.Range") + ": ";
								mess = mess + start + itemMin.ToString("f", numberFormatInfo) + " – " + itemMax.ToString("f", numberFormatInfo);
							}
						}
					}
					if (!closed) {
						base.GainInputPanelClosed(false);
					}
					ShowMessageBox(mess, PopUpButtons.YesAndNo, PopUpSeverity.Information, new MessageBoxClass.OnAnswered(OnNumberInputFailed));

					return false;
				}
				// An accepted value is returned. When the panel is closing, the range and step
				// fields are cleared so the next panel starts from zero.
				dValue = dComing;
				if (closed) {
					dLowest = 0;
					dHighest = 0;
					dStep = 0;
					dPrecision = 0;
				}
			} else if (parameter.DataType == ParameterDataType.Single) {
				// Single values are rounded to DigitsAfterDecimal unless it equals 1, else to
				// numberDecimalDigits, which the NoOfDecimals setter keeps equal to
				// numberRoundDigits.
				float fComing = parameter.ValueSingle;
				try {
					if (currentParameter.UserObject != null && currentParameter.UserObject is UserObject && ((UserObject)currentParameter.UserObject).DigitsAfterDecimal != 1) {
						fComing = float.Parse(numberInputPanelString, numberFormatInfo);
						fComing = (float)Math.Round(fComing, ((UserObject)currentParameter.UserObject).DigitsAfterDecimal);
					} else {
					fComing = float.Parse(numberInputPanelString, numberFormatInfo);
					fComing = (float)Math.Round(fComing, numberDecimalDigits);
					}
				} catch {
					if (!closed) {
						base.GainInputPanelClosed(false);
					}
					if (valueDomainElements.Count > 0) {
						if (valueDomainElements[0] is IValueDomainList || valueDomainElements[0] is IValueDomainInterval) {
							if (fLowest != 0 || fHighest != 0) {
								string start = "\n" + model.Localization.GetString("GUI.General.Range") + ": ";
								mess = mess + start + fLowest.ToString("f", numberFormatInfo) + " – " + fHighest.ToString("f", numberFormatInfo);
							}
						}
					}
					ShowMessageBox(model.Localization.GetString("GUI.General.IllegalNumber") + numberInputPanelString, PopUpButtons.YesAndNo, PopUpSeverity.Information, new MessageBoxClass.OnAnswered(OnNumberInputFailed));

					return false;
				}
				float newValue = fComing;
				if (parameter.Unit != null && parameter.UnitOutput != null) {
					newValue = (float)parameter.UnitOutput.Conversion(parameter.Unit).ConvertTo(fComing);
				}
				if (parameter.ValueDomain.Validate(newValue)) {
					// The stored value is compared in the storage unit, but AssignSingleParameter
					// receives the output-unit value and converts it itself.
					if (parameter.ValueSingle != newValue) {
						AssignSingleParameter(parameter, fComing);
					}
				} else {
					mess = model.Localization.GetString("GUI.General.NumberOutOfRange") + numberInputPanelString;
					if (valueDomainElements.Count > 0) {
						if (valueDomainElements[0] is IValueDomainList || valueDomainElements[0] is IValueDomainInterval) {
							if (fLowest != 0 || fHighest != 0) {
								string start = "\n" + model.Localization.GetString("GUI.General.Range") + ": ";
								mess = mess + start + fLowest.ToString("f", numberFormatInfo) + " – " + fHighest.ToString("f", numberFormatInfo);
							}
						}
					}
					if (!closed) {
						base.GainInputPanelClosed(false);
					}
					ShowMessageBox(mess, PopUpButtons.YesAndNo, PopUpSeverity.Information, new MessageBoxClass.OnAnswered(OnNumberInputFailed));

					return false;
				}
				fValue = fComing;
				if (closed) {
					fLowest = 0;
					fHighest = 0;
					fStep = 0;
					fPrecision = 0;
				}
			} else if (parameter.DataType == ParameterDataType.Int32) {
				// Int32 text is parsed as a double and truncated toward zero: "12.9" gives 12 and
				// "-12.9" gives -12.
				int iComing = 0;
				iComing = parameter.ValueInt32;
				try {
					iComing = (int)double.Parse(numberInputPanelString, numberFormatInfo);
				} catch {
					if (valueDomainElements.Count > 0) {
						if (valueDomainElements[0] is IValueDomainList || valueDomainElements[0] is IValueDomainInterval) {
							if (dLowest != 0 || dHighest != 0) {
								string start = "\n" + model.Localization.GetString("GUI.General.Range") + ": ";
								mess = mess + start + dLowest.ToString("f", numberFormatInfo) + " – " + dHighest.ToString("f", numberFormatInfo);
							}
						}
					}
					ShowMessageBox(model.Localization.GetString("GUI.General.IllegalNumber") + numberInputPanelString, PopUpButtons.YesAndNo, PopUpSeverity.Information, new MessageBoxClass.OnAnswered(OnNumberInputFailed));

					return false;
				}
				int newValue = iComing;
				if (parameter.Unit != null && parameter.UnitOutput != null) {
					newValue = (int)parameter.UnitOutput.Conversion(parameter.Unit).ConvertTo(iComing);
				}
				if (parameter.ValueDomain.Validate(newValue)) {
					if (parameter.ValueInt32 != newValue) {
						// Integer writes go straight to the dispatcher with the value already
						// converted to the storage unit.
						form.Dispatcher.PutParameter(parameter, newValue, true, false);
					}
				} else {
					mess = model.Localization.GetString("GUI.General.NumberOutOfRange") + numberInputPanelString;
					if (valueDomainElements.Count > 0) {
						if (valueDomainElements[0] is IValueDomainList || valueDomainElements[0] is IValueDomainInterval) {
							int itemMin = (int)((IValueDomainInterval)valueDomainElements[0]).Min;
							int itemMax = (int)((IValueDomainInterval)valueDomainElements[0]).Max;
							// The range hint is added only when the value lies outside the first
							// interval, with bounds shown in the output unit.
							if (newValue < itemMin || newValue > itemMax) {
								if (parameter.Unit != null && parameter.UnitOutput != null) {
									itemMin = (int)parameter.Unit.Conversion(parameter.UnitOutput).ConvertTo(itemMin);
									itemMax = (int)parameter.Unit.Conversion(parameter.UnitOutput).ConvertTo(itemMax);
								}
								string start = "\n" + model.Localization.GetString("GUI.General.Range") + ": ";
								mess = mess + start + itemMin.ToString() + " – " + itemMax.ToString();
							}
						}
					}

					ShowMessageBox(mess, PopUpButtons.YesAndNo, PopUpSeverity.Information, new MessageBoxClass.OnAnswered(OnNumberInputFailed));

					return false;
				}
				dValue = iComing;
			} else if (parameter.DataType == ParameterDataType.Int16) {
				short sComing = 0;
				sComing = parameter.ValueInt16;

				try {
					IUnit unit = parameter.Unit;

					// Hundredths units store input times 100, rounded half away from zero: "0.456"
					// gives 45.6 + 0.5, truncated to 46; "-0.456" gives -46.
					if (valueDomainElements.Count > 0 && valueDomainElements[0] is IValueDomainInterval && (unit == ModelUnits.UnitdB100 || unit == ModelUnits.UnitPercent100 || unit == ModelUnits.Units100)){
						// Round up to two digits after decimal 
						sComing = numberInputPanelString.Length > 0 && numberInputPanelString[0] == '-' ? (short) (100f * Convert.ToSingle(numberInputPanelString, numberFormatInfo) - 0.5f) : (short) (100f * Convert.ToSingle(numberInputPanelString, numberFormatInfo) + 0.5f);
					} else {
						// Other Int16 input must be a whole number within the short range; a
						// fraction or an overflow throws and is handled by the catch below.
						sComing = Convert.ToInt16(numberInputPanelString, numberFormatInfo);
					}
				} catch {
					if (valueDomainElements.Count > 0) {
						if (valueDomainElements[0] is IValueDomainList || valueDomainElements[0] is IValueDomainInterval) {
							if (dLowest != 0 || dHighest != 0) {
								string start = "\n" + model.Localization.GetString("GUI.General.Range") + ": ";
								mess = mess + start + dLowest.ToString("f", numberFormatInfo) + " – " + dHighest.ToString("f", numberFormatInfo);
							}
						}
					}
					ShowMessageBox(model.Localization.GetString("GUI.General.IllegalNumber") + numberInputPanelString, PopUpButtons.YesAndNo, PopUpSeverity.Information, new MessageBoxClass.OnAnswered(OnNumberInputFailed));

					return false;
				}
				short newValue = sComing;
				// dB-hundredths values are already in storage form, so they skip the unit
				// conversion.
				if (parameter.Unit != null && parameter.UnitOutput != null && parameter.Unit != ModelUnits.UnitdB100) {
					newValue = (short)parameter.UnitOutput.Conversion(parameter.Unit).ConvertTo(sComing);
				}
				if (parameter.ValueDomain.Validate(newValue)) {
					if (parameter.ValueInt16 != newValue) {
						form.Dispatcher.PutParameter(parameter, newValue, true, false);
					}
				} else {
					mess = model.Localization.GetString("GUI.General.NumberOutOfRange") + numberInputPanelString + "\n"; 
					// The range text for Int16 comes from GetParameterRangeText, not from the
					// interval bounds used by the other types.
					mess += GetParameterRangeText(parameter, numberFormatInfo);

					ShowMessageBox(mess, PopUpButtons.YesAndNo, PopUpSeverity.Information, new MessageBoxClass.OnAnswered(OnNumberInputFailed));

					return false;
				}
				// The out value carries the parsed short, which is in hundredths for the
				// hundredths units.
				dValue = sComing;
			} else if (parameter.DataType == ParameterDataType.Int64) {
				long lComing = 0;
				lComing = parameter.ValueInt64;
				try {
					// Int64 text is parsed as a double and truncated toward zero, the same as
					// Int32.
					lComing = (long)double.Parse(numberInputPanelString, numberFormatInfo);
				} catch {
					if (valueDomainElements.Count > 0) {
						if (valueDomainElements[0] is IValueDomainList || valueDomainElements[0] is IValueDomainInterval) {
							if (dLowest != 0 || dHighest != 0) {
								string start = "\n" + model.Localization.GetString("GUI.General.Range") + ": ";
								mess = mess + start + dLowest.ToString("f", numberFormatInfo) + " – " + dHighest.ToString("f", numberFormatInfo);
							}
						}
					}
					ShowMessageBox(model.Localization.GetString("GUI.General.IllegalNumber") + numberInputPanelString, PopUpButtons.YesAndNo, PopUpSeverity.Information, new MessageBoxClass.OnAnswered(OnNumberInputFailed));

					return false;
				}
				long newValue = lComing;
				if (parameter.Unit != null && parameter.UnitOutput != null) {
					newValue = (long)parameter.UnitOutput.Conversion(parameter.Unit).ConvertTo(lComing);
				}
				if (parameter.ValueDomain.Validate(newValue)) {
					if (parameter.ValueInt64 != newValue) {
						form.Dispatcher.PutParameter(parameter, newValue, true, false);
					}
				} else {
					mess = model.Localization.GetString("GUI.General.NumberOutOfRange") + numberInputPanelString;
					if (valueDomainElements.Count > 0) {
						if (valueDomainElements[0] is IValueDomainList || valueDomainElements[0] is IValueDomainInterval) {
							long itemMin = (long)((IValueDomainInterval)valueDomainElements[0]).Min;
							long itemMax = (long)((IValueDomainInterval)valueDomainElements[0]).Max;
							if (newValue < itemMin || newValue > itemMax) {
								if (parameter.Unit != null && parameter.UnitOutput != null) {
									itemMin = (long)parameter.Unit.Conversion(parameter.UnitOutput).ConvertTo(itemMin);
									itemMax = (long)parameter.Unit.Conversion(parameter.UnitOutput).ConvertTo(itemMax);
								}
								string start = "\n" + model.Localization.GetString("GUI.General.Range") + ": ";
								mess = mess + start + itemMin.ToString() + " – " + itemMax.ToString();
							}
						}
					}
					ShowMessageBox(mess, PopUpButtons.YesAndNo, PopUpSeverity.Information, new MessageBoxClass.OnAnswered(OnNumberInputFailed));

					return false;
				}
				dValue = lComing;
			}
			// Data types not handled above return true without writing anything.
			return true;
		}

		/// <summary>
		/// AssignSingleParameter
		/// </summary>
		protected virtual void AssignSingleParameter(IParameter parameter, float inputValue) {
			// Both units are required; without them this throws, with the parameter name in the
			// message.
			if (parameter.UnitOutput == null || parameter.Unit == null) {
				string mess = "Unit missing " + 1 + colon + parameter.Name;
				throw new InvalidOperationException(mess);
			}
			// Converts from the output unit to the storage unit, then writes the result as a
			// float.
			double newValue = parameter.UnitOutput.Conversion(parameter.Unit).ConvertTo(inputValue);
			form.Dispatcher.PutParameter(parameter, (float)newValue, true, false);
		}

		/// <summary>
		/// AssignDoubleParameter
		/// </summary>
		protected virtual void AssignDoubleParameter(IParameter parameter, double inputValue) {
			// Without both units the value is written as entered.
			if (parameter.UnitOutput == null || parameter.Unit == null) {
				form.Dispatcher.PutParameter(parameter, inputValue, true, false);
			} else {
				// The RMS flags on both units' user objects are raised for this single conversion
				// and lowered right after, so later conversions of the same units are unaffected.
				if (parameter.UnitOutput.UserObject != null && parameter.Unit.UserObject != null) {
					((UnitUserObjectForUnitConversion)parameter.UnitOutput.UserObject).is_RMS_USUK_to_RMS_SI_Conversion = true;
					((UnitUserObjectForUnitConversion)parameter.Unit.UserObject).is_RMS_USUK_to_RMS_SI_Conversion = true;
				}
				double newValue = parameter.UnitOutput.Conversion(parameter.Unit).ConvertTo(inputValue);
				if (parameter.UnitOutput.UserObject != null && parameter.Unit.UserObject != null) {
					((UnitUserObjectForUnitConversion)parameter.UnitOutput.UserObject).is_RMS_USUK_to_RMS_SI_Conversion = false;
					((UnitUserObjectForUnitConversion)parameter.Unit.UserObject).is_RMS_USUK_to_RMS_SI_Conversion = false;
				}
				form.Dispatcher.PutParameter(parameter, newValue, true, false);
			}
		}

		/// <summary>
		/// ShowMessageBox
		/// </summary>
		protected void ShowMessageBox(ArrayList elements, PopUpButtons buttons, PopUpSeverity severity) {
			// The message text is built from live elements. Each IParameter element is subscribed
			// so the open box is re-rendered when it changes; OnElementsAnswered removes these
			// subscriptions.
			this.currentMessageBoxElements = elements;
			string message = GetParameterMessage();
			int elementsCount = elements == null ? 0 : elements.Count;
			for (int i = 0;i < elementsCount; i++) {
				if (elements[i] is IParameter) {
					((IParameter)elements[i]).AfterChange += new ParameterEventHandler(MessageBoxElement_AfterChange);
				}
			}
			currentMessageBox = ShowMessageBox(message, buttons, severity, new MessageBoxClass.OnAnswered(OnElementsAnswered));
		}

		/// <summary>
		/// The text of the open message box: the elements in order, a parameter as its current
		/// text.
		/// </summary>
		private string GetParameterMessage() {
			// Elements are joined in order with no separator; a parameter contributes its current
			// Text() and any other object its Convert.ToString text.
			StringBuilder message = new StringBuilder();
			int elementsCount = currentMessageBoxElements == null ? 0 : currentMessageBoxElements.Count;
			for (int i = 0; i < elementsCount; i++) {
				object element = currentMessageBoxElements[i];
				message.Append(element is IParameter ? ((IParameter)element).Text() : Convert.ToString(element));
			}
			return message.ToString();
		}

		/// <summary>
		/// OnElementsAnswered
		/// </summary>
		protected void OnElementsAnswered(PopUpAnswer answer) {
			// Runs on any answer: it unsubscribes every parameter element and forgets the box, so
			// later changes no longer touch it.
			if (this.currentMessageBoxElements != null) {
				int length = currentMessageBoxElements.Count;
				for (int i = 0; i < length; i++) {
					if (currentMessageBoxElements[i] is IParameter) {
						((IParameter)currentMessageBoxElements[i]).AfterChange -= new ParameterEventHandler(MessageBoxElement_AfterChange);
					}
				}
				this.currentMessageBox = null;
				this.currentMessageBoxElements = null;
			}
		}

		/// <summary>
		/// MessageBoxElement_AfterChange
		/// </summary>
		private void MessageBoxElement_AfterChange(object sender, ParameterEventArgs eventArgs) {
			// Only owner, extension and value changes re-render the box; other parts leave its
			// text as it is.
			if (eventArgs.Part == ParameterChange.Owner || eventArgs.Part == ParameterChange.Extension || eventArgs.Part == ParameterChange.Value) {
				if (this.currentMessageBox != null) {
					currentMessageBox.NewMessage(GetParameterMessage());
				}
			}
		}

		/// <summary>
		///OnNumberInputValidateFailed Range string already displayed , when Ok pressed by the user
		/// </summary>
		protected void OnNumberInputValidateFailed(PopUpAnswer answer) {
			
		}

		/// <summary>
		/// What to do if enter number is not correct, call ShowNumberInputPanel again.
		/// </summary>
		protected void OnNumberInputFailed(PopUpAnswer answer) {
			// Yes reopens the editor; any other answer leaves the edit abandoned. Gain-panel
			// parameters are refilled from their current value; the number panel gets the rejected
			// text back.
			if (answer == PopUpAnswer.Yes) {
				if (currentParameter.UserObject != null && currentParameter.UserObject is NumberUserObject){

					if (currentParameter is IParameterDouble) { 
						numberInputPanelString = currentParameter.ValueDouble.ToString("f", numberFormatInfo); 
					} else if (currentParameter is IParameterSingle) { 
						numberInputPanelString = currentParameter.ValueSingle.ToString("f", numberFormatInfo); 
					} else if (currentParameter is IParameterInt32) { 
						numberInputPanelString = currentParameter.ValueSingle.ToString("f", numberFormatInfo); 
					} else { 
						string mess = "Invalid parameter type " + 3; 
						throw new InvalidOperationException(mess); 
					} 
					ShowGainInputPanel(currentParameter, numberFormatInfo, numberInputPanelString); 
				}else{
					ShowNumberInputPanel(currentParameter, form.NumberInputPanel, numberFormatInfo, numberInputPanelString);
				}
			}
		}

		/// <summary>
		/// ShowParameters
		/// </summary>
		public virtual void ShowParameters(Point location, int width, IParameter parameter) {
			// Without an available collection nothing is shown. Once showGroups turns false it
			// stays false for this controller.
			if (availableParameters == null) {
				return;
			}
			if (showGroups) {
				if (selectionCollections != null) {
					int length = selectionCollections.Count;
					ParameterSelection parameterSelection = null;
					bool found = false;
					for (int i = 0;i < length; i++) {
						parameterSelection = (ParameterSelection)selectionCollections[i];
						if (parameterSelection.collection.Name == availableParameters.Name) {
							found = true;
							break;
						}
					}
					if (!found) {
						showGroups = false;
					}
				} else {
					showGroups = false;
				}
			}
			// Layout: parameters first, then Tone, then Off, then "More". With 3 parameters and
			// both options, indices 0–2 are parameters, 3 is Tone, 4 is Off and 5 is "More".
			int count = availableParameters.Count;
			if (allowNoneParameter) {
				count++;
			}
			if (allowToneParameter) {
				count++;
			}
			string[] allSelectionNames = new string[count + (showGroups ? 1 : 0)];
			object[] allSelectionObjects = new object[count + (showGroups ? 1 : 0)];
			bool[] allSubmenuIndication = new bool[count + (showGroups ? 1 : 0)];
			int allPriorIndex = -1;

			for (int i = 0;i < count; i++) {
				if (allowNoneParameter && i == count - 1) {
					allSelectionNames[i] = model.Localization.GetString("GUI.DropDownList.Off");
					allSelectionObjects[i] = null;
				// When no parameter is current, both Tone and Off claim the prior index; Off comes
				// later in the loop, so it wins.
				if (parameter == null) {
						allPriorIndex = i;
					}
				} else if (allowToneParameter && i == count - (allowNoneParameter ? 2 : 1)) {
					allSelectionNames[i] = model.Localization.GetString("GUI.DropDownList.CPBTone");
					allSelectionObjects[i] = new ParameterController.Command(Tone_Click);
					if (parameter == null) {
						allPriorIndex = i;
					}
				} else {
					allSelectionNames[i] = availableParameters[i].LocalName;
					// Parameter entries carry the parameter name as their object, unlike
					// ShowGroupMembers, which carries the parameter itself.
					allSelectionObjects[i] = availableParameters[i].Name;
					// The prior entry is found by reference equality with the passed parameter.
					if (parameter == availableParameters[i]) {
						allPriorIndex = i;
					}
				}
			}

			if (showGroups) {
				ILocalizationManager lm = model.Localization;
				// "More" opens ShowGroups and is flagged as a submenu.
				allSelectionNames[count] = lm.GetString("GUI.DropDownList.More");
				allSelectionObjects[count] = new ParameterController.Command(this.ShowGroups);
				allSubmenuIndication[count] =true;
			}
			CppDropDownList.DropDownContents contents = new CppDropDownList.DropDownContents();
			contents.Indentation = null;
			contents.SelectionNames = allSelectionNames;
			contents.SelectionObjects = allSelectionObjects;
			contents.PriorIndex = allPriorIndex;
			contents.SubMenuIndication = allSubmenuIndication;
			ShowDropDownList(contents, location, width, true);
		}

		/// <summary>
		/// Tone_Click
		/// </summary>
		protected virtual void Tone_Click() {
		}

		/// <summary>
		/// ShowGroups
		/// </summary>
		private void ShowGroups() {

			// Resolves the groups of the current level, then drops filtered groups. A group that
			// has its own ParameterSelection is localized and reopens ShowGroups; any other group
			// opens ShowGroupMembers.
			GetCurrentSelectionCollection();

			// Resizing parameter list according to child criterias...
			int parCountChildSel = 0;
			// A first pass counts the included groups so the arrays are sized exactly.
			// ParameterGroupsIncluded reruns the subclass filter on each call.
			for(int i=0; i<selectionCollection.Count; i++)
			{
				if(ParameterGroupsIncluded( ((UserInterfaceParameterCollection) selectionCollection[i]).Name ))
				{
					parCountChildSel++;
				}
			}

			string[] names = new string[parCountChildSel];
			object[] objects = new object[parCountChildSel];
			bool[] submenuIndication = new bool[parCountChildSel];

			bool nested = false;
			int src = 0;
			for (int i = 0; i < parCountChildSel; i++) {
				// Filtered groups are skipped, so names[i] comes from the i-th included
				// collection.
				while (!ParameterGroupsIncluded(((UserInterfaceParameterCollection)selectionCollection[src]).Name)) {
					src++;
				}
				UserInterfaceParameterCollection groupCollection = (UserInterfaceParameterCollection)selectionCollection[src++];
				names[i] = groupCollection.Name;
				nested = false;
				for (int j = 0; j < selectionCollections.Count; j++) {
					if (groupCollection.Name == ((ParameterSelection)selectionCollections[j]).collection.Name) {
						ILocalizationManager lm = model.Localization;
						names[i] = lm.GetString(names[i]);
						objects[i] = new ParameterController.Command(this.ShowGroups);
						// An entry that links to a nested collection reopens ShowGroups.
						nested = true;
						break;
					}
				}
				if (!nested) {
					objects[i] = new ParameterController.Command(this.ShowGroupMembers);
				}
				submenuIndication[i] = true;
			}

			CppDropDownList d = form.DropDownLists[form.ActiveDropDown];
			Point p = d.Location;
			int x = p.X + d.Width;
			// The submenu opens at the right edge of the active list, capped at 4 columns; when
			// not capped it overlaps the list by 12 units. It is aligned vertically with the
			// selected row.
			x = x > 4 * CppControlStyle.ColumnWidth ? 4 * CppControlStyle.ColumnWidth : x - 12;
			Point location = new Point(x, d.Location.Y + d.SelectedIndex * CppControlStyle.LineHeight);

			CppDropDownList.DropDownContents contents = new CppDropDownList.DropDownContents();
			contents.Indentation = null;
			contents.SelectionNames = names;
			contents.SelectionObjects = objects;
			contents.SubMenuIndication = submenuIndication;
			ShowDropDownList(contents, location, false);
		}

		/// <summary>
		/// Support removal of Date/Time params from selection groups. Operation is influenced by converging templates.
		/// Each controller has its own filtering responsibility, but here a couple of the superclass methods assist in
		/// multiple driving classes...
		/// NOTE:
		/// Localized names for selection groups and those parameters that are opted out must be identical.
		/// </summary>
		private bool ParameterIncluded(IParameter param)
		{
			// Opt out controller...
			if(filterOutDateTimesInSelectionGroups)
			{
				// Date-time, date-time-zone and time-span parameters are hidden when the
				// controller opts out of them.
				if(param is IParameterDateTime || param is IParameterDateTimeZone || param is IParameterTimeSpan)
				{
					return false;
				}
			}

			// Controller robe...
			if(filterOutParameters != null && filterOutParameters.ContainsKey(param.Name))
			{
				// A controller-level exclusion by name.
				return false;
			}

			// Template robe...
			FilterOutputParameters();
			// FilterOutputParameters runs before this check each time, so the template list can
			// change between calls.
			if(conditionalFilterParameterList != null && conditionalFilterParameterList.ContainsKey(param.Name))
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Copy of ParameterIncluded, but for those cases when the GroupName aspect is not very important!!!
		/// </summary>
		private bool ParameterGroupsIncluded(string parameterGroupName)
		{
			// Template robe...
			FilterOutputParameterGroups();
			// Group names listed by the template filter are hidden; FilterOutputParameterGroups
			// runs first on every call.
			if(conditionalFilterParameterGroupsList != null && conditionalFilterParameterGroupsList.ContainsKey(parameterGroupName))
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// ShowGroupMembers
		/// </summary>
		private void ShowGroupMembers() {
			
			string[] names;
			object[] objects;

			bool nested = false;
			// Looks for the collection whose raw Name equals the selected text in the current
			// level, the last match winning. Without a match, the level is resolved again from the
			// selection and searched once more.
			int length = selectionCollection.Count;
			UserInterfaceParameterCollection parameterCollection = null;
			for (int i = 0; i < length; i++) {
				if (form.DropDownLists[form.ActiveDropDown].SelectedText == ((UserInterfaceParameterCollection)selectionCollection[i]).Name) {
					parameterCollection = (UserInterfaceParameterCollection)selectionCollection[i];
					nested = true;
				}
			}
			if (!nested) {
				GetCurrentSelectionCollection();

				length = selectionCollection.Count;
				for (int i = 0;i < length; i++) {
					if (form.DropDownLists[form.ActiveDropDown].SelectedText == ((UserInterfaceParameterCollection)selectionCollection[i]).Name) {
						parameterCollection = (UserInterfaceParameterCollection)selectionCollection[i];
					}
				}
			}

			length = parameterCollection.Count;

			// Resizing parameter list according to child criterias...
			int parCountFiltered = 0;
			// Two passes, counting then filling, size the arrays exactly; ParameterIncluded and
			// its filter hook run twice per parameter.
			for(int i=0; i<length; i++)
			{
				if(ParameterIncluded(parameterCollection[i]))
				{
					parCountFiltered++;
				}
			}

			names = new string[parCountFiltered];
			objects = new object[parCountFiltered];


			int setIndex = 0;
			for (int i = 0; i < length; i++) {
				if(ParameterIncluded(parameterCollection[i]))
				{
					names[setIndex] = parameterCollection[i].LocalName;
					// Entries carry the IParameter instance itself as their selection object.
					objects[setIndex] = parameterCollection[i];
					setIndex++;
				}
			}

			CppDropDownList.DropDownContents contents = new CppDropDownList.DropDownContents();
			contents.Indentation = null;
			contents.SelectionNames = names;
			contents.SelectionObjects = objects;
			contents.SubMenuIndication = null;
			CppDropDownList d = form.DropDownLists[form.ActiveDropDown];
			Point p = d.Location;
			int x = p.X + d.Width;
			// Member lists may open further right than group lists, capped at 8 columns instead of
			// 4.
			x = x > 8 * CppControlStyle.ColumnWidth ? 8 * CppControlStyle.ColumnWidth : x - 12;
			Point location = new Point(x, d.Location.Y + d.SelectedIndex * CppControlStyle.LineHeight);

			ShowDropDownList(contents, location, false);
		}

		/// <summary>
		/// GetCurrentSelectionCollection
		/// </summary>
		private void GetCurrentSelectionCollection() {
			// When "More" is selected, the level is the available collection itself; otherwise the
			// localized selection is mapped back to a collection name. An unmatched name throws
			// InvalidOperationException.
			bool found = false;
			int length = selectionCollections.Count;
			ParameterSelection parameterSelection = null;
			string collectionName = availableParameters.Name;
			if (!(form.DropDownLists[form.ActiveDropDown].SelectedText == model.Localization.GetString("GUI.DropDownList.More"))) {
				collectionName = GetCollectionName();
			}
			for (int i = 0;i < length; i++) {
				parameterSelection = (ParameterSelection)selectionCollections[i];
				if (parameterSelection.collection.Name == collectionName) {
					found = true;
					break;
				}
			}
			if (!found) {
				string mess = string.Format("{0} not found", collectionName);
				throw new InvalidOperationException(mess);
			}
			// Later ShowGroups and ShowGroupMembers calls read this list.
			selectionCollection = parameterSelection.selectionCollections;
		}

		/// <summary>
		/// GetCollectionName
		/// </summary>
		private string GetCollectionName() {
			// Matches the selected text against each collection name's localized form. When none
			// matches, it falls back to the available collection's name.
			string collectionName = availableParameters.Name;
			for (int i = 0; i < selectionCollections.Count; i++) {
				if (form.DropDownLists[form.ActiveDropDown].SelectedText.Equals(model.Localization.GetString(((ParameterSelection)selectionCollections[i]).collection.Name))) {
					collectionName = ((ParameterSelection)selectionCollections[i]).collection.Name;
					break;
				}
			}
			return collectionName;
		}

		/// <summary>
		/// Opt out method for predetermined parameters - and simultaneously adapt templates.
		/// </summary>
		protected virtual void FilterOutputParameters()
		{
		}

		/// <summary>
		/// Same as FilterOutputParameters, but for those cases when the GroupName aspect is not very important!!!
		/// </summary>
		protected virtual void FilterOutputParameterGroups()
		{
		}

		/// <summary>
		/// CurrentDateTime
		/// </summary>
		protected DateTime CurrentDateTime {
			get {
				// Reads the result parameter's DateTimeZone and returns it as local time.
				IParameter param = GetParameter("CurrentLoggingTime-Result");
				DateTimeZone dateTimeZone = (DateTimeZone)param.Value;
				return dateTimeZone.ToLocalTime();
			}
			set {
				// DateTime.MinValue and MaxValue themselves are ignored. Any other local time is
				// converted to universal time with the set parameter's time zone and assigned
				// directly to ValueDateTime, bypassing the dispatcher.
				if (value > DateTime.MinValue && value < DateTime.MaxValue) {
					IParameter param = GetParameter("CurrentLoggingTime-Set");
					DateTimeZone dateTimeZone = (DateTimeZone)param.Value;
					DateTime theDateTime = dateTimeZone.TimeZone.ToUniversalTime(value);
					param.ValueDateTime = theDateTime;
				}
			}
		}

		/// <summary>
		/// TotalStatus
		/// </summary>
		protected uint TotalStatus(IParameter parameter) {
			// ORs every status word into one mask; an undefined parameter gives 0. Words 1, 4 and
			// 4 give 5.
			uint status = 0;
			if (!parameter.Undefined) {
				int[] statusInts = (int[])parameter.Value;
				for (int i = 0, count = statusInts.Length; i < count; i++) {
					status |= (uint)statusInts[i];
				}
			}
			return status;
		}

		/// <summary>
		/// CurrentFrequency
		/// </summary>
		protected int CurrentFrequency() {
			// Returns the position of FrequencySelector's value in its domain, as computed by
			// ModelParameterGroup.
			IParameter parameter = GetParameter("FrequencySelector");
			return ModelParameterGroup.ValueDomainIndexString(parameter);
		}

		/// <summary>
		/// CurrentFrequency
		/// </summary>
		protected int CurrentFrequency(out int noOfSpectralLines) {
			IParameter parameter = GetParameter("FrequencySelector");
			// Also reports the length of the selector's value list, or 0 when no selector
			// parameter is found.
			noOfSpectralLines = parameter != null ? parameter.ValueDomain.List.Count : 0;
			return CurrentFrequency();
		}

		/// <summary>
		/// EvaluateRTStatus
		/// </summary>
		protected StatusCategory[] EvaluateRTStatus(IParameter RTStatus) {
			// Requires a non-null Int32 parameter, otherwise it throws "RTStatus 2". Undefined
			// gives a single default category; an empty status array throws "RTStatus 1".
			if (RTStatus != null && RTStatus.DataType == ParameterDataType.Int32) {
				StatusCategory[] category = null;
				if (RTStatus.Undefined) {
					StatusCategory[] list = new StatusCategory[1];
					category = list;
				} else {
					uint mask;
					int[] RTstatus = (int[])RTStatus.Value;
					int count = RTstatus.Length;
					category = new StatusCategory[count];
					if (count > 0) {
						for (int i = 0; i < count; i++) {
							mask = (uint)RTstatus[i];

							// Red is tested first, so a word hitting both masks is red; a word
							// hitting neither is green.
							if ((mask & RTredmask) > 0) {
								category[i] = StatusCategory.red;
							} else if ((mask & RTyellowmask) > 0) {
								category[i] = StatusCategory.yellow;
							} else {
								category[i] = StatusCategory.green;
							}
						}
					}else throw new InvalidOperationException ("RTStatus " + 1);
				} 
				return category;
			} 
			throw new InvalidOperationException ("RTStatus " + 2);
		}

		
		/// <summary>
		/// EvaluateRTStatus
		/// </summary>
		protected StatusCategory EvaluateRTStatus(uint RTStatus) {
				// Single-word form of the same red-then-yellow-then-green rule.
				if ((RTStatus & RTredmask) > 0) {
					return StatusCategory.red;
				} else if ((RTStatus & RTyellowmask) > 0) {
					return StatusCategory.yellow;
				}
				return StatusCategory.green;
			}
		
				/// <summary>
		/// EvaluateBAStatus
		/// </summary>
		protected StatusCategory EvaluateBAStatus(uint BAStatus) {
			// A zero word means no status at all and gives none; any other word uses the RT masks.
			if (BAStatus == 0) {
				return StatusCategory.none;
			} 
			
			if ((BAStatus & RTredmask) > 0) {
				return StatusCategory.red;
			} else if ((BAStatus & RTyellowmask) > 0) {
				return StatusCategory.yellow;
			}
			return StatusCategory.green;
		}
		
		/// <summary>
		/// Function
		/// </summary>
		protected string Function {
			// BA gives the BAFunction text. DUALCHBA gives the selected level parameter's text
			// when the function is L1andL2, else the function name. RT always gives "T2". Any
			// other template throws.
			get {
				string currentSuppFunction = null;
				switch (model.TemplateModel.TemplateTypeName) {
					case "BA":
						currentSuppFunction = model.SetupParameters["BAFunction"].Value.ToString();
						break;
					case "DUALCHBA":
						SuppFunc suppFunc = (SuppFunc)model.SetupParameters["BAFunction"].Value;
						if (SuppFunc.L1andL2 == suppFunc) {
							IParameter selectedLevelParameter = model.SetupParameters["SelectedLevelParameter"];
							currentSuppFunction = selectedLevelParameter.Value.ToString();
						} else {
							currentSuppFunction = suppFunc.ToString();
						}
						break;
					case "RT":
						currentSuppFunction = SuppFunc.T2.ToString();
						break;
					default:
						throw new InvalidOperationException("Function called from " + model.TemplateModel.TemplateTypeName);
				}
				return currentSuppFunction;
			}
		}
		
		/// <summary>
		/// IsTraffic
		/// </summary>
		protected bool IsTraffic {
			get {
				bool isTraffic = false;
				switch (model.TemplateModel.TemplateTypeName) {
					case "BA":
						break;
					case "RT":
						break;
					case "DUALCHBA":
						// Only DUALCHBA can be traffic: MeasL1andL2 must equal its zero value, the
						// BAL generator must be external, and the task must be Facade.
						string genChannel = "BAL";
						if (0 == (SimmultaneousSeparate)model.SetupParameters["MeasL1andL2"].Value
							&& (GeneratorType)model.SetupParameters["GeneratorType" + genChannel].Value == GeneratorType.External
							&& (SuppTask)model.SetupParameters["BATask"].Value == SuppTask.Facade) {
							isTraffic = true;
						}
						break;
					default:
						throw new InvalidOperationException("IsTraffic called from " + model.TemplateModel.TemplateTypeName);
				}
				return isTraffic;
			}
		}
		
		/// <summary>
		/// AveragePerSourceNeeded
		/// Average per source should only be used when:
		/// Traffic Sound and either Aircraft, Train or Road noise type is selected.
		/// In BA3 it is already like that and this result in consistency between BAE2.0 and BA3
		/// NOTE: This also n.b. ISO 717-1:2004-12-10 clause 3.2
		/// </summary>
		protected bool AveragePerSourceNeeded {
			get {
				bool determ = false;
				switch (model.TemplateModel.TemplateTypeName) {
					case "BA":
					case "DUALCHBA":
						SuppStd dinSTD = (SuppStd)model.SetupParameters["BAStandard"].Value;
						SuppTask sumTASK = (SuppTask)model.SetupParameters["BATask"].Value;
						// Because the final term accepts DIN on its own, the result is true for
						// every DIN task, and for ISO only with the Airborne task.
						if((dinSTD == SuppStd.ISO && sumTASK == SuppTask.Airborne) 
								|| (dinSTD == SuppStd.DIN 
									&& (sumTASK == SuppTask.Airborne || sumTASK == SuppTask.Facade))
								|| dinSTD == SuppStd.DIN)
						{
						 determ = true;
						}
						break;
					case "RT":
						break;
					default:
						throw new InvalidOperationException("AvgPerSrc called from " + model.TemplateModel.TemplateTypeName);
				}
				return determ;
			}
		}

		/// <summary>
		/// StripChannel
		/// </summary>
		protected string StripChannel(string name) {
			// Removes every occurrence of the channel name found by Model.ChannelName; a name
			// without a channel is returned as it is.
			string channel = Model.ChannelName(name);
			if (channel.Equals("")) {
				return name;
			}
			return name.Replace(channel, "");
		}

		/// <summary>
		/// ExtractCurrentChannel
		/// </summary>
		protected CppDropDownList.DropDownContents ExtractCurrentChannel(IParameter parameter, bool addSoundSwitch, ref int selectedIndex, bool overviewValueList) {
			// Keeps value-list descriptors that end with their channel name, equal "None" or end
			// with "Room". "Room" is rewritten to "RoomAverage" for both the lookup and the stored
			// object.
			ArrayList sels = new ArrayList();
			ArrayList objs = new ArrayList();
			IValueDomainListCollection valueDomain = parameter.ValueDomain.List;
			for (int i = 0;i < valueDomain.Count; i++) {
				string descriptor = (string)valueDomain[i].Value;

				if (descriptor.EndsWith(Model.ChannelName(descriptor)) ||
					descriptor == noParameterName ||
					descriptor.EndsWith("Room"))
				{
					descriptor = descriptor.Replace("Room", "RoomAverage");
					sels.Add(GetParameter(descriptor).LocalName);
					objs.Add(descriptor);
				}
			}
			// Reserves one extra slot at the end for the sound-level switch when asked.
			CppDropDownList.DropDownContents contents = new CppDropDownList.DropDownContents(addSoundSwitch ? sels.Count + 1 : sels.Count);

			for (int i = 0; i < sels.Count; i++)
			{
				contents.SelectionNames[i] = (string)sels[i];
				contents.SelectionObjects[i] = objs[i];
				// Compare intermediate descriptor to calculational parameter to obtain prior index too...
				if( ((string)contents.SelectionObjects[i]).Replace("RoomAverage", "Room") == parameter.ValueString )
				{
					// The mapping is reversed before comparing with the current value.
					// selectedIndex is changed only on a match; otherwise the caller's value is
					// kept.
					selectedIndex = i;
				}
			}
			if (addSoundSwitch) {
				contents.SelectionNames[sels.Count] = model.Localization.GetString("GUI.Graph.SoundLevel");
				contents.SelectionObjects[sels.Count] = "SoundLevel";
			}
			contents.SubMenuIndication = null;

			return contents;
		}

		/// <summary>
		/// Default name is empty; subclasses override it.
		/// </summary>
		protected virtual string NameOfParameter()
		{
			return "";
		}

		/// <summary>
		/// True only for the exact CPB template keys listed.
		/// </summary>
		protected bool IsCPBTemplate(IModel theModel) {
			string templateKey = theModel.TemplateModel.TemplateTypeName;
			return templateKey == "CPB" ||
				templateKey == "CPBLight1_1" ||
				templateKey == "CPBLight1_3" ||
				templateKey == "LoggingCPB" || 
				templateKey == "EnhancedLoggingCPB" || 
				templateKey == "LoggingCPBLight1_1" ||
				templateKey == "LoggingCPB-M1_3" ||
				templateKey == "LoggingCPBLight1_3";
		}

		/// <summary>
		/// True only for the exact logging template keys listed.
		/// </summary>
		protected bool IsLoggingTemplate(IModel theModel) {
			string templateKey = theModel.TemplateModel.TemplateTypeName;
			return templateKey == "EnhancedLoggingSLM" ||
				templateKey == "EnhancedLoggingCPB" ||
				templateKey == "LoggingSLM" ||
				templateKey == "LoggingCPB" ||
				templateKey == "LoggingSLMLight" ||
				templateKey == "LoggingCPBLight1_1" ||
				templateKey == "LoggingCPBLight1_3" ||
				templateKey == "LoggingSLM-M" ||
				templateKey == "LoggingCPB-M1_3";
		}
		
		/// <summary>
		/// Pack two short's into a int.
		/// </summary>
		protected int PackInteger(short upper, short lower) {
			// Places upper in the high 16 bits and adds lower: upper 1 and lower 2 give 65538.
			return (upper << 16) + lower;
		}
		
		/// <summary>
		/// Unpack a int into two short's.
		/// </summary>
		protected void UnpackInteger(int anInt32, out int upper, out int lower) {
			// The arithmetic right shift returns the high half: 65538 gives 1.
			upper = anInt32 >> 16;
			// Shifting left then right sign-extends the low 16 bits: 65538 gives 2, and 0x0001FFFF
			// gives -1.
			lower = anInt32 << 16 >> 16;
		}

		/// <summary>
		/// SmileyHeader
		/// </summary>
		protected string SmileyHeader(string parameterName, string freqParamName) {
			// Defaults to FrequencySelector. With a comma decimal point, "31.5" becomes "31,5",
			// giving for example "LAeq at 31,5"; the word " at " is not localized.
			string freqParamNam = (freqParamName == null || freqParamName.Length == 0) ? "FrequencySelector" : freqParamName;
			string f = GetParameter(freqParamNam).ValueString;
			string dp = GetParameter("DecimalPoint").ValueString;
			if (dp == ",") {
				f = f.Replace(".", ",");
			}
			string s;
			s = parameterName + " at " + f;
			return s;
		}

		/// <summary>
		/// Helper method to avoid violation of DRY 
		/// </summary>
		protected IParameter SIStatusParameter(IParameter parameter)
		{
			// Maps a result parameter name to the name of its status parameter. MinPResIIndexCPB
			// and unknown names give null; FieldCheckDifferenceCPB is handled inside the default
			// branch.
			string pn = parameter.Name;
			switch(pn)
			{
				// Sets of parameter lists aiming at the SIStatus sidebar - both throughout the Graphical overview
				// as well as in the advanced GridControl.
				case "PressureLZeq":
				case "IntensityLZeq":
				case "PIIndexLZeq":
				case "SoundPowerLZeq":
				case "ScanDifferenceZ":
					pn = "SegmentStatusZ";
					break;
				case "PressureLAeq":
				case "IntensityLAeq":
				case "PIIndexLAeq":
				case "SoundPowerLAeq":
				case "ScanDifferenceA":
					pn = "SegmentStatusA";
					break;
				case "PressureCPBLZeq":
				case "IntensityCPBLZeq":
				case "SoundPowerCPBLZeq":
				case "PressureCPBLAeq":
				case "IntensityCPBLAeq":
				case "SoundPowerCPBLAeq":
				case "PIIndexCPBLeq":
				case "ScanDifferenceCPB":
				case "DynamicCapabilityCPB":
					pn = "SegmentStatusCPB";
					break;
				case "PressureSurfaceLZeq":
				case "IntensitySurfaceLZeq":
				case "PIIndexSurfaceLZeq":
				case "SoundPowerSurfaceLZeq":
					pn = "SurfaceStatusZ";
					break;
				case "PressureSurfaceLAeq":
				case "IntensitySurfaceLAeq":
				case "PIIndexSurfaceLAeq":
				case "SoundPowerSurfaceLAeq":
					pn = "SurfaceStatusA";
					break;
				case "PressureSurfaceCPBLZeq":
				case "PressureSurfaceCPBLAeq":
				case "IntensitySurfaceCPBLZeq":
				case "IntensitySurfaceCPBLAeq":
				case "PIIndexSurfaceCPBLeq":
				case "SoundPowerSurfaceCPBLZeq":
				case "SoundPowerSurfaceCPBLAeq":
				case "DynamicCapabilitySurfaceCPB":
					pn = "SurfaceStatusCPB";
					break;
				case "PressureAllLZeq":
				case "IntensityAllLZeq":
				case "PIIndexAllLZeq":
				case "SoundPowerAllLZeq":
					pn = "TotalStatusZ";
					break;
				case "PressureAllLAeq":
				case "IntensityAllLAeq":
				case "PIIndexAllLAeq":
				case "SoundPowerAllLAeq":
				case "FieldNonUniformityA":
					pn = "TotalStatusA";
					break;
				case "PressureAllCPBLZeq":
				case "PressureAllCPBLAeq":
				case "IntensityAllCPBLZeq":
				case "IntensityAllCPBLAeq":
				case "PIIndexAllCPBLeq":
				case "SoundPowerAllCPBLZeq":
				case "SoundPowerAllCPBLAeq":
				case "DynamicCapabilityAllCPB":
				case "ConvergenceIndexCPB":
				case "ExtNoiseCPB":
				case "FieldNonUniformityCPB":
					pn = "TotalStatusCPB";
					break;
				case "PResIIndexCPB":
					pn = "IECComplianceStatusCPB";
					break;
				case "MinPResIIndexCPB":
					return null;
				case "LastPResIIndexCPB":
					pn = "LastIECComplianceStatusCPB";
					break;
				default:
					if(pn == "FieldCheckDifferenceCPB")
					{
						pn = "FieldCheckDifferenceStatusCPB";
						break;
					}
					return null;
			}
			return GetParameter(pn);
		}

		/// <summary>
		/// EvaluateSIStatus (Targeted for SA-1343,51 (and -142) calculation status sidebars.)
		/// </summary>
		protected StatusCategory[] EvaluateSIStatus(short[] SIStatus) {
			// A null or empty input gives one default category. Exclusion is tested before red, so
			// a word of 513 (512 + 1) is excluded even though it also hits the red mask.
			StatusCategory[] category = null;
			if (SIStatus == null || SIStatus.Length < 1) {
				StatusCategory[] list = new StatusCategory[1];
				category = list;
				return category;
			}
			ushort mask = 0;
			int count = SIStatus.Length;
			category = new StatusCategory[count];
			
			for (int i = 0; i < count; i++) {
				mask = (ushort)SIStatus[i];

				if ((mask & SIexcludemask) > 0) {
					category[i] = StatusCategory.exclude;
				} else if ((mask & SIredmask) > 0) {
					category[i] = StatusCategory.red;
				} else if ((mask & SIyellowmask) > 0) {
					category[i] = StatusCategory.yellow;
				} else {
					category[i] = StatusCategory.green;
				}
			}
			
			return category;
		}

		/// <summary>
		/// EvaluateSIStatus
		/// </summary>
		protected StatusCategory EvaluateSIStatus(ushort SIStatus) {
			// Single-word form: exclude, then red, then yellow, otherwise green.
			if ((SIStatus & SIexcludemask) > 0) {
				return StatusCategory.exclude; // Excluded
			} else if ((SIStatus & SIredmask) > 0) {
				return StatusCategory.red;
			} else if ((SIStatus & SIyellowmask) > 0) {
				return StatusCategory.yellow;
			}
			return StatusCategory.green;
		}		

		/// <summary>
		/// Read the Excluded Bands settings from the SetupParameters and write them to the appropriate
		/// index of the StatusWordParameter.
		/// </summary>
		/// <param name="statusWord">Reference to a status word at appropriate index</param>
		/// <param name="index">Index into ExcludedBands and StatusWord</param>
		/// <returns> Returns whether the index was properly excluded </returns>
		protected bool AddExcludedBands(ref short statusWord, int index)
		{
			// The band list follows CPBBandwidth: octave settings for octaves, otherwise
			// fractional-octave settings. An index beyond the list leaves the word untouched and
			// returns false.
			bool excluded = false;

			// Now handle those fractional octave bands that are on the passed index...
			bool isOctave = CpbBandwidth.Octaves == (CpbBandwidth)model.SetupParameters["CPBBandwidth"].Value;
			IParameter excluded_bands = isOctave ? model.SetupParameters["OctExcludedBands"] : model.SetupParameters["ExcludedBands"];

			if (excluded_bands != null)
			{
				bool[] excluded_array = (bool[]) excluded_bands.Value;

				if(index < excluded_array.Length)
				{
					excluded = excluded_array[index];

					// Only bit 0 changes: 6 becomes 7 when excluded, and 7 becomes 6 when not.
					if(excluded)
						statusWord |= 1;		// Excluded bit flag...
					else
					{
						// Ensure that Excluded bit is unset to eventually communicate valid frequency to calculational kernel...
						statusWord &= ~1;
					}
				}
			}

			return excluded;
		}
		
		/// <summary>
		/// Read the Excluded Bands settings from the SetupParameters and write them to the appropriate
		/// index of the StatusWordParameter. Interesting for multiple calls, however it poses some constraints iff
		/// contemplatory status info is held somewhere else...!!! See also comment to AddExcludedBands.
		/// </summary>
		/// <param name="statusWords">Reference to the status words</param>
		protected void AddExcludedBands(ref short[] statusWords)
		{
			// A null array is left alone.
			if(statusWords == null)
				return;

			// Now handle those fractional octave bands that are on the passed index...
			bool isOctave = CpbBandwidth.Octaves == (CpbBandwidth)model.SetupParameters["CPBBandwidth"].Value;
			IParameter excludedBands = isOctave ? model.SetupParameters["OctExcludedBands"] : model.SetupParameters["ExcludedBands"];

			if (excludedBands != null)
			{
				bool[] excludedBool = (bool[]) excludedBands.Value;
				int noOfFields = excludedBool.Length;

				// A one-element array is replaced by a fresh zeroed array with one word per band.
				// Any other length that does not match the band count leaves the array untouched.
				if(statusWords.Length == 1)
					statusWords = new short[noOfFields];
				else if(statusWords.Length != noOfFields)
					return;

				for (int index=0; index < noOfFields; index++)
				{
					if(excludedBool[index])
						statusWords[index] |= 1;		// Excluded bit flag...
					else
					{
						// Ensure that Excluded bit is unset to eventually communicate valid frequency to calculational kernel...
						statusWords[index] &= ~1;
					}
				}
			}
		}

		/// <summary>
		/// Translates band indices to status indication categories.
		/// </summary>
		protected void TestSICategory(int index, ref StatusCategory category)
		{
			// Forces categories for fixed band indices: 2, 11 and 17 are excluded, 7 is yellow and
			// 13 is red. Any other index leaves the category unchanged.
			switch(index)
			{
				case 2:
					category = StatusCategory.exclude;
					return;
				case 7:
					category = StatusCategory.yellow;
					return;
				case 13:
					category = StatusCategory.red;
					return;
				case 11:
				case 17:
					category = StatusCategory.exclude;
					return;
				default:
					return;
			}
		}

		protected void TestSIStatus(int index, ref short status)
		{
			// Produces status words that EvaluateSIStatus maps to the same categories as
			// TestSICategory. Indices 2, 11 and 17 OR in bit 0, giving exclude. Index 7 sets 2,
			// which misses the exclude and red masks but hits SIyellowmask. Index 13 sets 512,
			// which hits SIredmask.
			switch(index)
			{
				case 2:
				case 11:
				case 17:
					status |= 1;
					return;
				case 7:
					status = 2;
					return;
				case 13:
					status = 512;
					return;
				default:
					return;
			}
		}
	}
}
