/*
 * Drives a two-graph CPB spectrum display. The outer controller maps setup parameters such as
 * frequency weighting, full scale, bandwidth and tone settings onto the shared spectrum view. Each
 * nested GraphController binds one graph to a main parameter plus its broadband and cursor
 * companions. Graph 0 can host the tone view, while tone assessment runs only on graph 1's data.
 * The graphs reach the outer controller only through delegate fields it subscribes to, which
 * switch graph 0 to Tone or rename graph 1's parameter with or without the result suffix.
 * Reconnects are bracketed by each graph's isReconnected parameter, and tone and noise conditions
 * end up as a bit mask in the CPBStatusIndication output.
 */
using System;
using System.Collections;
using System.Threading;
using System.Data;
using System.Xml;

using PRIROLOR.BasicEnv.DebugTraces;
using PRIROLOR.BasicEnv.Hardware;
using PRIROLOR.BasicEnv.Calculations;
using PRIROLOR.BasicEnv.Presentation;
using static PRIROLOR.BasicEnv.Presentation.CppTableView;
using PRIROLOR.BasicEnv.Application;
using System.Diagnostics;
using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// Adds a parameter list, tone and noise wiring between the two graphs, and XML parsing of
	/// cursor and graph elements. The graphs, spectrum view, model and form come from the base
	/// class.
	/// </summary>
	public class SpectrumController : BaseSpectrumController
	{
		private const int noOfBands = 36;
		/// <summary>
		/// Appended by AddResultNameSuffix and stripped by RemoveResultNameSuffix. The cut happens
		/// at the first occurrence, so "CPBLACZeq-Result" becomes "CPBLACZeq" again.
		/// </summary>
		private const string ResultNameSuffix = "-Result";
		/// <summary>
		/// Compared with the event's Part in ExtendedLowFrequency_AfterChange, so notifications
		/// carrying any other part value leave the x axis alone.
		/// </summary>
		private const int ValueChangedPart = 0x20000;
		/// <summary>
		/// Guards Dispose, so handler removal and base disposal are attempted once even if Dispose
		/// is called again.
		/// </summary>
		private bool SpectrumControllerDisposed;

		/// <summary>
		/// Builds the controller from a Spectrum XML element. The graph casts that follow index
		/// graphs[0] and graphs[1], so the element must hold at least two Graph children. It then
		/// connects and wires graph 1's tone request to SetGraphZeroTone, and both graphs'
		/// tone-parameter and halted delegates to SetGraphOneParameter and
		/// SetGraphOneParameterinHaltedStated.
		/// </summary>
		public SpectrumController(IModel model, CppControl parent, DynamicForm form,
		                          ArrayList parameterGroups, ArrayList selectionCollections,
		                          bool fixedBB, bool smileys, bool valueEdit, bool xAxisSelectable,
		                          BKXmlTextReader xmlReader)
			: base(model, parent, form, parameterGroups, selectionCollections, fixedBB, smileys, valueEdit, xAxisSelectable)
		{
			tableType = SpectrumTableType.twoWithoutStatus;
			// ParseObject drives ParseElement below, which stores the Cursor text and adds one
			// GraphController per Graph element. ArrayList indexing throws
			// ArgumentOutOfRangeException if fewer than two graphs were added.
			ParseObject(xmlReader, "Spectrum");
			// parameterNames and the same-sized parameters array are filled by position.
			// UpdateValue looks up parameters[index] and then switches on the parameter's Name, so
			// this order fixes the indices but not how each one is handled.
			noOfParameters = 18;
			parameterNames = new string[noOfParameters];
			parameters = new IParameter[noOfParameters];
			parameterNames[0] = "BroadBandFreqWeight";
			parameterNames[1] = "GuiFullScale";
			parameterNames[2] = "DecimalPoint";
			parameterNames[3] = "NumberOfTones";
			parameterNames[4] = "CPBToneStandard";
			parameterNames[5] = "ToneAdjustment";
			parameterNames[6] = "CPBToneAssessmentStatus";
			parameterNames[7] = "IsRestoreDefaultAccepted";
			parameterNames[8] = "ToneOptionSelected";
			parameterNames[9] = "CPBBandwidth";
			parameterNames[10] = "TransducerFamily";
			parameterNames[11] = "ISOLowMidFrequency";
			parameterNames[12] = "ISOMidHighFrequency";
			parameterNames[13] = "ISOLowBandCriteria";
			parameterNames[14] = "ISOMidBandCriteria";
			parameterNames[15] = "ISOHighBandCriteria";
			parameterNames[16] = "MicrophoneType";
			parameterNames[17] = "NoiseSelection";
			((BaseSpectrumController.BaseGraphController)graphs[0]).UpdateDisplayRange(lowDispFreq, hghDispFreq, dispRangeOk);
			((BaseSpectrumController.BaseGraphController)graphs[1]).UpdateDisplayRange(lowDispFreq, hghDispFreq, dispRangeOk);
			// reconnecting is held true only for this first Connect and cleared right after, the
			// same bracketing ReConnect uses.
			reconnecting = true;
			Connect();
			reconnecting = false;
			((GraphController)graphs[1]).GraphOneToneHandler += new EventHandler(SetGraphZeroTone);
			((GraphController)graphs[0]).GraphToneParameterHandler += new EventHandler(SetGraphOneParameter);
			((GraphController)graphs[1]).GraphToneParameterHandler += new EventHandler(SetGraphOneParameter);
			((GraphController)graphs[0]).GraphToneParameterHandlerOnHalted += new EventHandler(SetGraphOneParameterinHaltedStated);
			((GraphController)graphs[1]).GraphToneParameterHandlerOnHalted += new EventHandler(SetGraphOneParameterinHaltedStated);
			// AlwaysUpdate is set before SetValue writes the parameter's current value back. If
			// that write reaches UpdateValue, its CPBToneAssessmentStatus case moves graph 0 off
			// Tone when assessment is Off.
			if (model.SetupParameters["CPBToneAssessmentStatus"] != null)
			{
				model.SetupParameters["CPBToneAssessmentStatus"].AlwaysUpdate = true;
				model.SetupParameters["CPBToneAssessmentStatus"].SetValue(model.SetupParameters["CPBToneAssessmentStatus"].Value);
			}
			// The subscription exists only when the setup has ExtendedLowFrequency; Dispose tests
			// the same condition before unsubscribing.
			if (model.SetupParameters["ExtendedLowFrequency"] != null)
			{
				model.SetupParameters["ExtendedLowFrequency"].AfterChange += new ParameterEventHandler(ExtendedLowFrequency_AfterChange);
			}
		}

		/// <summary>
		/// Viewer-style constructor. It creates exactly two graphs through the viewer
		/// GraphController constructor, which sets isInViewer, and wires the same delegates as the
		/// XML constructor. It does not parse XML and does not call Connect.
		/// </summary>
		public SpectrumController(IModel model, CppControl parent, DynamicForm form, bool fixedBB, bool smileys, bool valueEdit)
			: base(model, parent, form, fixedBB, smileys, valueEdit)
		{
			tableType = SpectrumTableType.twoWithoutStatus;
			// graphNumber is post-incremented, so the two graphs take consecutive numbers.
			// GraphController branches on the values 0 and 1, so the counter has to start at 0
			// here.
			graphs.Add(new GraphController(model, parent, form, spectrum, graphNumber++));
			graphs.Add(new GraphController(model, parent, form, spectrum, graphNumber++));
			((GraphController)graphs[1]).GraphOneToneHandler += new EventHandler(SetGraphZeroTone);
			((GraphController)graphs[0]).GraphToneParameterHandler += new EventHandler(SetGraphOneParameter);
			((GraphController)graphs[1]).GraphToneParameterHandler += new EventHandler(SetGraphOneParameter);
			((GraphController)graphs[0]).GraphToneParameterHandlerOnHalted += new EventHandler(SetGraphOneParameterinHaltedStated);
			((GraphController)graphs[1]).GraphToneParameterHandlerOnHalted += new EventHandler(SetGraphOneParameterinHaltedStated);
		}

		/// <summary>
		/// Stores availableParameters before the base initialisation runs. If assessment is Off
		/// while graph 0 shows Tone and the licence is available, graph 0 falls back to the form's
		/// none parameter. If graph 0 still shows Tone afterwards, graph 1's name is normalised and
		/// both graphs reconnect.
		/// </summary>
		internal virtual void Initialize(IModel model, int column, int row, int noOfDecimals, ArrayList parameterGroups,
		                                 UserInterfaceParameterCollection availableParameters, IParameter parameter0, IParameter parameter1)
		{
			this.availableParameters = availableParameters;
			base.Initialize(model, column, row, noOfDecimals, parameterGroups, null, parameter0, parameter1);
			IParameter toneAssessment = model.SetupParameters["CPBToneAssessmentStatus"];
			if (toneAssessment != null && (CPBToneAssessmentState)toneAssessment.Value == CPBToneAssessmentState.Off
				&& ((GraphController)graphs[0]).MainParameterName == "Tone" && IsToneAssessmentLicenseAvailable())
			{
				IParameter noParameter = form.GUIParameters[noParameterName];
				((GraphController)graphs[0]).ParameterName = noParameter.Name;
				((GraphController)graphs[0]).ReConnect();
			}
			// Calling graph 0's halted delegate runs SetGraphOneParameterinHaltedStated, which
			// rewrites graph 1's parameter name. Both graphs then reconnect so the new names take
			// effect.
			if (((GraphController)graphs[0]).MainParameterName == "Tone")
			{
				((GraphController)graphs[0]).GraphToneParameterHandlerOnHalted(this, null);
				((GraphController)graphs[0]).ReConnect();
				((GraphController)graphs[1]).ReConnect();
			}
			// Same write-back of the assessment status as in the XML constructor, repeated now
			// that initialisation has settled the graphs.
			if (model.SetupParameters["CPBToneAssessmentStatus"] != null)
			{
				model.SetupParameters["CPBToneAssessmentStatus"].AlwaysUpdate = true;
				model.SetupParameters["CPBToneAssessmentStatus"].SetValue(model.SetupParameters["CPBToneAssessmentStatus"].Value);
			}
		}

		/// <summary>
		/// Overrides the base hook with a 7-name subset that has no assessment status, ISO
		/// criteria, transducer or noise entries. Index 6 here is ToneOptionSelected, unlike the
		/// 18-name list.
		/// </summary>
		internal override void InitializeSpectrumParameters()
		{
			noOfParameters = 7;
			parameterNames = new string[noOfParameters];
			parameters = new IParameter[noOfParameters];
			parameterNames[0] = "BroadBandFreqWeight";
			parameterNames[1] = "GuiFullScale";
			parameterNames[2] = "DecimalPoint";
			parameterNames[3] = "NumberOfTones";
			parameterNames[4] = "CPBToneStandard";
			parameterNames[5] = "ToneAdjustment";
			parameterNames[6] = "ToneOptionSelected";
		}

		/// <summary>
		/// Runs when graph 1 raises GraphOneToneHandler. Graph 0 is moved to the Tone parameter and
		/// reconnected, so the tone view is drawn on graph 0 whichever graph the user chose tone
		/// from.
		/// </summary>
		private void SetGraphZeroTone(object sender, EventArgs e)
		{
			((GraphController)graphs[0]).ParameterName = "Tone";
			((GraphController)graphs[0]).ReConnect();
		}

		/// <summary>
		/// Stripping and then re-adding the suffix keeps the name from being suffixed twice. For a
		/// LoggingCPB template "CPBLACZeq-Result" becomes "CPBLACZeq" and then "CPBLACZeq-Result"
		/// again. For a CPB template it stays "CPBLACZeq".
		/// </summary>
		private void SetGraphOneParameterinHaltedStated(object sender, EventArgs e)
		{
			string parameterName = RemoveResultNameSuffix(((GraphController)graphs[1]).MainParameterName);
			parameterName = AddResultNameSuffix(parameterName);
			((GraphController)graphs[1]).ParameterName = parameterName;
			((GraphController)graphs[1]).ReConnect();
		}

		/// <summary>
		/// Acts only while graph 0 shows Tone. Graph 1 is then moved to the spectrum that tone
		/// assessment reads: CPBLACZeq by default, or CPBLACZFmin when the standard is DM. A
		/// missing CPBToneStandard parameter keeps the default.
		/// </summary>
		private void SetGraphOneParameter(object sender, EventArgs e)
		{
			if (((GraphController)graphs[0]).MainParameterName == "Tone")
			{
				IParameter cpbToneStandard = model.SetupParameters["CPBToneStandard"];
				string parameterName = "CPBLACZeq";
				if (cpbToneStandard != null && (CPBToneStandard)cpbToneStandard.Value == CPBToneStandard.DM)
				{
					parameterName = "CPBLACZFmin";
				}
				parameterName = AddResultNameSuffix(parameterName);
				((GraphController)graphs[1]).ParameterName = parameterName;
				((GraphController)graphs[1]).ReConnect();
			}
		}

		/// <summary>
		/// Names on the two fixed lists are returned unchanged for every template. Any other name
		/// gets the suffix only under the five logging templates. For example, "Tone" stays "Tone",
		/// "CPBLACZeq" becomes "CPBLACZeq-Result" under EnhancedLoggingCPB, and it is unchanged
		/// under CPBLight1_3.
		/// </summary>
		private string AddResultNameSuffix(string parameter)
		{
			if (parameter == "TimeRemaining" || parameter == noParameterName || parameter == "Tone" || parameter == "AdjustmentKt" || parameter == "CPBToneStandard"
				|| parameter == "NC_Curve" || parameter == "NR_Curve" || parameter == "NCB_Reference" || parameter == "NCB_Rumbly" || parameter == "NCB_Hissy" || parameter == "NCB_RV1" || parameter == "NCB_RV2"
				|| parameter == "RC_Reference" || parameter == "RC_Rumbly" || parameter == "RC_Hissy" || parameter == "RC_RV1" || parameter == "RC_RV2")
			{
				return parameter;
			}
			// The 100 ms parameters are never suffixed either.
			if (parameter == "LACF(100ms)" || parameter == "LACS(100ms)" || parameter == "LCZF(100ms)" || parameter == "LCZS(100ms)" || parameter == "CPBLACZF(100ms)" || parameter == "CPBLACZS(100ms)")
			{
				return parameter;
			}
			if (templateTypeName == "LoggingCPB" || templateTypeName == "EnhancedLoggingCPB" || templateTypeName == "LoggingCPB-M1_3" || templateTypeName == "LoggingCPBLight1_3" || templateTypeName == "LoggingCPBLight1_1")
			{
				return parameter + ResultNameSuffix;
			}
			return parameter;
		}

		/// <summary>
		/// Everything from the first occurrence of the suffix onward is dropped; a name without it
		/// is returned as is.
		/// </summary>
		private string RemoveResultNameSuffix(string parameter)
		{
			int index = parameter.IndexOf(ResultNameSuffix);
			if (index != -1)
			{
				return parameter.Substring(0, index);
			}
			return parameter;
		}

		/// <summary>
		/// isReconnected is false on both graphs during Connect and the per-graph reconnects, so
		/// GraphController.UpdateValue draws nothing outside the viewer until it becomes true again
		/// at the end.
		/// </summary>
		public override void ReConnect()
		{
			reconnecting = true;
			((BaseSpectrumController.BaseGraphController)graphs[0]).isReconnected.ValueBoolean = !reconnecting;
			((BaseSpectrumController.BaseGraphController)graphs[1]).isReconnected.ValueBoolean = !reconnecting;
			// The outer setup parameters are rebound first, then each graph reconnects to its own
			// stored main parameter.
			Connect(indices);
			for (int i = 0; i < graphs.Count; i++)
			{
				((GraphController)graphs[i]).ReConnect();
			}
			// If graph 0's last connect selected a noise curve, it connects once more; the second
			// ConnectAllParameters goes through the noise branch again with wasNoiseSelected
			// already true.
			if (((GraphController)graphs[0]).wasNoiseSelected)
			{
				((GraphController)graphs[0]).ReConnect();
			}
			// Writing true raises isReconnected's AfterChange, which each GraphController
			// constructor subscribed to Reconnected_AfterChange.
			reconnecting = false;
			((BaseSpectrumController.BaseGraphController)graphs[0]).isReconnected.ValueBoolean = !reconnecting;
			((BaseSpectrumController.BaseGraphController)graphs[1]).isReconnected.ValueBoolean = !reconnecting;
		}

		/// <summary>
		/// Handlers are unhooked under a lock on this. base.Dispose sits in the outer finally, so
		/// it still runs if entering the lock or unhooking throws.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (!SpectrumControllerDisposed)
			{
				try
				{
					Monitor.Enter(this);
					try
					{
						if (disposing)
						{
							// Removing a freshly created delegate works because delegates compare
							// equal by target and method.
							if (model.SetupParameters["ExtendedLowFrequency"] != null)
							{
								model.SetupParameters["ExtendedLowFrequency"].AfterChange -= new ParameterEventHandler(ExtendedLowFrequency_AfterChange);
							}
							((GraphController)graphs[1]).GraphOneToneHandler -= new EventHandler(SetGraphZeroTone);
							((GraphController)graphs[0]).GraphToneParameterHandler -= new EventHandler(SetGraphOneParameter);
							((GraphController)graphs[1]).GraphToneParameterHandler -= new EventHandler(SetGraphOneParameter);
							((GraphController)graphs[0]).GraphToneParameterHandlerOnHalted -= new EventHandler(SetGraphOneParameterinHaltedStated);
							((GraphController)graphs[1]).GraphToneParameterHandlerOnHalted -= new EventHandler(SetGraphOneParameterinHaltedStated);
						}
					}
					finally
					{
						Monitor.Exit(this);
					}
				}
				finally
				{
					base.Dispose(disposing);
					// The flag is set only after base.Dispose returns. If base.Dispose throws, the
					// exception leaves before this line and the flag stays false.
					SpectrumControllerDisposed = true;
				}
			}
		}

		/// <summary>
		/// Handles a change of one of the listed setup parameters by name. A null or undefined slot
		/// is skipped. Any exception is traced, and it is rethrown as InvalidOperationException
		/// only in development builds.
		/// </summary>
		public override void UpdateValue(int index)
		{
			IParameter parameter = parameters[index];
			if (parameter == null || parameter.Undefined)
				return;

			try
			{
				switch (parameter.Name)
				{
					// Each broadband weighting pair is passed to the view as two letters. A value
					// not listed here leaves the view's weights unchanged.
					case "BroadBandFreqWeight":
						switch ((BroadBandFreqWeight)parameter.Value)
						{
							case BroadBandFreqWeight.AZ:
								spectrum.SetFreqWeights("A", "Z");
								break;
							case BroadBandFreqWeight.AC:
								spectrum.SetFreqWeights("A", "C");
								break;
							case BroadBandFreqWeight.CZ:
								spectrum.SetFreqWeights("C", "Z");
								break;
							case BroadBandFreqWeight.BZ:
								spectrum.SetFreqWeights("B", "Z");
								break;
							case BroadBandFreqWeight.BC:
								spectrum.SetFreqWeights("B", "C");
								break;
						}
						break;
					// The view's FullScale is written only when it differs from the new value.
					case "GuiFullScale":
						short fullScale = parameter.ValueInt16;
						if (spectrum.FullScale != fullScale)
							spectrum.FullScale = fullScale;
						break;
					case "DecimalPoint":
						spectrum.Separator = parameter.ValueString;
						break;
					// A non-negative count with graph 0 on Tone hands graph 1's tone flags to the
					// view. -2 is the value ResetGraph and the tone shutdown write. It sends a
					// zero-filled array of the same length, so no band stays marked. -1, written
					// while assessment runs, matches neither branch.
					case "NumberOfTones":
						if (graphs.Count == 0)
							break;
						if (((GraphController)graphs[0]).MainParameterName == "Tone" && (int)parameter.Value >= 0)
						{
							spectrum.SetNumberOfTones(((GraphController)graphs[1]).toneResult);
						}
						else if ((int)parameter.Value == -2 && ((GraphController)graphs[1]).toneResult != null)
						{
							// A new short array is zero-filled, so every band is unflagged.
							short[] noTones = new short[((GraphController)graphs[1]).toneResult.Length];
							spectrum.SetNumberOfTones(noTones);
						}
						break;
					// The user's tone adjustment goes into AdjustmentKt only for the ISO standard.
					// DM uses the fixed ADJUSTMENT_FOR_DM set in the graph controller.
					case "ToneAdjustment":
						IParameter cpbToneStandard = model.SetupParameters["CPBToneStandard"];
						if (cpbToneStandard != null && (CPBToneStandard)cpbToneStandard.Value == CPBToneStandard.ISO)
						{
							model.OutputParameters["AdjustmentKt"].SetValue(parameter.ValueDouble);
						}
						break;
					// Turning assessment Off while graph 0 shows Tone drops graph 0 to the form's
					// none parameter and reconnects it.
					case "CPBToneAssessmentStatus":
						if (graphs.Count > 0 && (CPBToneAssessmentState)parameter.Value == CPBToneAssessmentState.Off
							&& ((GraphController)graphs[0]).MainParameterName == "Tone")
						{
							IParameter noParameter = form.GUIParameters[noParameterName];
							((GraphController)graphs[0]).ParameterName = noParameter.Name;
							((GraphController)graphs[0]).ReConnect();
						}
						break;
					// Works as a one-shot trigger: after acting, false is written back, so a later
					// true is seen as a new request. With the table view active, the table also
					// receives both graphs' current main names.
					case "IsRestoreDefaultAccepted":
						if (parameter.ValueBoolean)
						{
							((GraphController)graphs[0]).RestoreDefaultParameter();
							if (isTableViewSelected)
							{
								string[] connectedParameters = new string[2];
								connectedParameters[0] = ((GraphController)graphs[0]).MainParameterName;
								connectedParameters[1] = ((GraphController)graphs[1]).MainParameterName;
								applicationController.UpdateConnectedParameterOnTable(connectedParameters);
							}
							parameter.SetValue(false);
						}
						break;
					case "ToneOptionSelected":
						if (parameter.ValueBoolean)
							form.OnToneClicked(true);
						break;
					// A bandwidth change rebuilds the x axis from CPBLACZF. A cursor position
					// parsed from XML is applied once, after the display range is set, and is then
					// cleared so later bandwidth changes do not reapply it.
					case "CPBBandwidth":
						XAxisReset(model.OutputParameters["CPBLACZF"]);
						if (uiCursorPos != string.Empty)
						{
							spectrum.SetDisplayRange(lowDispFreq, hghDispFreq);
							spectrum.CursorFrequency = uiCursorPos;
							uiCursorPos = string.Empty;
						}
						// Graph 1's status indication is refreshed when a NoiseSelection output
						// exists. It is refreshed again when tone is selected outside the viewer,
						// so both conditions can trigger two refreshes.
						bool hasGraphOne = graphs != null && graphs.Count > 1;
						if (hasGraphOne && model.OutputParameters["NoiseSelection"] != null)
						{
							((GraphController)graphs[1]).SetStatusIndication();
						}
						IParameter toneOption = model.SetupParameters["ToneOptionSelected"];
						if (!isInViewer && toneOption != null && hasGraphOne && toneOption.ValueBoolean && ((GraphController)graphs[1]).MainParameterName != null)
						{
							((GraphController)graphs[1]).SetStatusIndication();
						}
						break;
					// All of these settings feed SetStatusIndication, so any change refreshes
					// graph 1's status while tone is selected. TransducerFamily additionally
					// updates the accelerometer flag.
					case "ISOLowMidFrequency":
					case "ISOMidHighFrequency":
					case "ISOLowBandCriteria":
					case "ISOMidBandCriteria":
					case "ISOHighBandCriteria":
					case "TransducerFamily":
					case "MicrophoneType":
					case "CPBToneStandard":
						if (parameter.Name == "TransducerFamily")
						{
							accelerometer = (FamilyEnum)parameter.Value == FamilyEnum.Accelerometer;
						}
						IParameter toneOptionSelected = model.SetupParameters["ToneOptionSelected"];
						if (!isInViewer && toneOptionSelected != null && graphs != null && graphs.Count > 1 && toneOptionSelected.ValueBoolean && ((GraphController)graphs[1]).MainParameterName != null)
						{
							((GraphController)graphs[1]).SetStatusIndication();
						}
						break;
					// Noise status is shown on graph 0 here, unlike the tone-related cases, which
					// refresh graph 1.
					case "NoiseSelection":
						if (model.OutputParameters["NoiseSelection"] != null && graphs != null && graphs.Count > 0)
						{
							((GraphController)graphs[0]).SetStatusIndication();
						}
						break;
				}
			}
			catch
			{
				String message = "SpectrumController.UpdateValue: Parameter " + parameter.Name;
				DebugPrint.Trace(message, true);
				if (isDevelopmentBuild)
					throw new InvalidOperationException(message);
			}
		}

		/// <summary>
		/// The x axis is rebuilt from CPBLACZF only when the event's part equals ValueChangedPart.
		/// </summary>
		protected void ExtendedLowFrequency_AfterChange(object sender, ParameterEventArgs eventArgs)
		{
			if ((int)eventArgs.Part == ValueChangedPart)
			{
				IParameter cpbParameter = model.OutputParameters["CPBLACZF"];
				XAxisReset(cpbParameter);
			}
		}

		/// <summary>
		/// Handles the Spectrum element's children. Cursor text is kept until the CPBBandwidth case
		/// uses it, each Graph element adds a GraphController that parses its own subtree, and
		/// other names go to the base overload.
		/// </summary>
		protected override void ParseElement(PRIROLOR.Platform.Utility.BKXmlTextReader xmlReader)
		{
			string name = xmlReader.Name;

			switch (name)
			{
				case "Cursor":
					// Read steps into the element, and only a text node is taken, so an empty
					// Cursor element leaves uiCursorPos as it was.
					xmlReader.Read();
					if (xmlReader.NodeType == XmlNodeType.Text)
					{
						uiCursorPos = xmlReader.Value;
					}
					break;
				case "Graph":
					graphs.Add(new GraphController(model, parent, form, parameterGroups, selectionCollections, xmlReader, spectrum, graphNumber++));
					break;
				default:
					ParseElement(xmlReader, name);
					break;
			}
		}

		/// <summary>
		/// Writes under the same Spectrum element name that the XML constructor parses.
		/// </summary>
		public override void BKXmlSerialize(XmlTextWriter xmlTextWriter)
		{
			BKXmlSerialize(xmlTextWriter, "Spectrum", false);
		}

		/// <summary>
		/// One graph of the spectrum view. It holds the main parameter plus up to five companions
		/// in parameters, runs tone assessment when it is graph 1, and reaches the outer controller
		/// only through its three public delegate fields.
		/// </summary>
		protected class GraphController : BaseSpectrumController.BaseGraphController
		{
			private const int noOfBands = 36;
			/// <summary>
			/// Recomputed in each UpdateValue call. When false, the broadband and broadband-cursor
			/// slots draw short.MinValue instead of the parameter value.
			/// </summary>
			private  bool showBroadbandValue = true;
			/// <summary>
			/// AdjustmentKt value used whenever DM assessment finds a tonal band. ISO uses the
			/// ToneAdjustment setting instead.
			/// </summary>
			private const double ADJUSTMENT_FOR_DM = 3.0;
			/// <summary>
			/// Set only by the viewer constructor. When true, values are drawn without waiting for
			/// isReconnected, and the label click does not offer the tone parameter.
			/// </summary>
			private bool isInViewer;
			
			/// <summary>
			/// Set by Tone_Click. SelectedItem clears it once graph 0's label no longer shows the
			/// localized tone text.
			/// </summary>
			private bool wasToneSelected;
			
			/// <summary>
			/// The XML constructor takes these from Instance(); Initialize replaces them with
			/// ViewerInstance().
			/// </summary>
			CPBToneDM cpbToneDM;
			CPBToneISO cpbToneISO;
			/// <summary>
			/// Raised by graph 1's ToneSelected so the outer controller puts Tone on graph 0.
			/// </summary>
			public EventHandler     GraphOneToneHandler;

			/// <summary>
			/// Raised to ask the outer controller to move graph 1 to the spectrum that tone
			/// assessment reads.
			/// </summary>
			public EventHandler     GraphToneParameterHandler;
			
			
			/// <summary>
			/// Raised to have the outer controller rewrite graph 1's result suffix.
			/// </summary>
			public EventHandler     GraphToneParameterHandlerOnHalted;
			
			/// <summary>
			/// One flag per band, filled by tone assessment, where 1 marks a tonal band. It is read
			/// by UpdateAdjustmentValuePanel, SetStatusIndication and the outer NumberOfTones case.
			/// Assessment reallocates it to the spectrum's length.
			/// </summary>
			public short[] toneResult;
			
			/// <summary>
			/// True while this graph shows a noise curve. The outer ReConnect reads it to reconnect
			/// graph 0 a second time.
			/// </summary>
			public bool wasNoiseSelected=false;

			/// <summary>
			/// Builds a graph from its XML subtree, sets up the assessors and a zeroed 36-band tone
			/// array, and wires the label click and the view's adjustment event. Graph 1 in a
			/// CPB-family template that has ToneOptionSelected gets an initial status indication.
			/// </summary>
			public GraphController(IModel model, object parent, DynamicForm form, 
			                       ArrayList parameterGroups, ArrayList selectionCollections,
			                       BKXmlTextReader xmlReader, CppSpectrumView spectrum, int graphNumber) 
				: base(model, parent, form, parameterGroups, selectionCollections, xmlReader, spectrum, graphNumber)
			{
				cpbToneDM = CPBToneDM.Instance() ;
				cpbToneISO = CPBToneISO.Instance() ;
				// A new array is already zero-filled, so ResetToneResult only repeats that here.
				toneResult = new short[noOfBands];
				ResetToneResult();
				((CppControl)spectrum.GetParameterLabel(graphNumber)).Click += new EventHandler(ParameterLabel_Click);
				spectrum.UpdateAdjustment += new EventHandler(UpdateAdjustmentValuePanel);

				IParameter ToneOptionSelected = model.SetupParameters["ToneOptionSelected"];
				if ((templateTypeName == "CPB" || templateTypeName == "LoggingCPB" || templateTypeName == "EnhancedLoggingCPB" || templateTypeName == "LoggingCPB-M1_3" || templateTypeName=="LoggingCPBLight1_3" || templateTypeName == "CPBLight1_3"))
				{
                    if (ToneOptionSelected != null && graphNumber == 1)
                    {
                           SetStatusIndication();
                    }
				}
			    // isReconnected changes, written by the outer ReConnect, reach
			    // Reconnected_AfterChange.
			    isReconnected.AfterChange+=new ParameterEventHandler(Reconnected_AfterChange);
            }
            
            /// <summary>
            /// Viewer graph: no XML, no assessors and no tone array here; Initialize creates those
            /// afterwards.
            /// </summary>
            public GraphController(IModel model, object parent, DynamicForm form,
                       CppSpectrumView spectrum, int graphNumber)
                : base(model, parent, form, spectrum,graphNumber)
            {
                isInViewer = true;
                ((CppControl)spectrum.GetParameterLabel(graphNumber)).Click += new EventHandler(ParameterLabel_Click);
                spectrum.UpdateAdjustment += new EventHandler(UpdateAdjustmentValuePanel);
                isReconnected.AfterChange += new ParameterEventHandler(Reconnected_AfterChange);
            }
			
			/// <summary>
			/// Runs after the base initialisation. It swaps in the viewer assessor instances and a
			/// fresh 36-band tone array, then repeats the CPB-family status check of the XML
			/// constructor.
			/// </summary>
			internal override void Initialize(ArrayList parameterGroups, UserInterfaceParameterCollection availableParameters, IParameter parameter)
			{
				base.Initialize (parameterGroups,  availableParameters, parameter);
				cpbToneDM = CPBToneDM.ViewerInstance();
				cpbToneISO = CPBToneISO.ViewerInstance();
				toneResult = new short[noOfBands];
				
				ResetToneResult();
				IParameter ToneOptionSelected = model.SetupParameters["ToneOptionSelected"];
				if ((templateTypeName == "CPB" || templateTypeName == "LoggingCPB" || templateTypeName == "EnhancedLoggingCPB" || templateTypeName == "LoggingCPB-M1_3" || templateTypeName=="LoggingCPBLight1_3" || templateTypeName == "CPBLight1_3"))
				{
                         if (ToneOptionSelected != null && graphNumber == 1)
                         {
                            SetStatusIndication();
                         }
                }
			}
			
			
			protected override void Dispose(bool disposing)
			{
				// disposed is the base's flag; this override relies on base.Dispose to set it.
				if (!disposed)
				{  
				    Monitor.Enter(this);
					try 
					{				
						if (disposing)
						{
							((CppControl)spectrum.GetParameterLabel(graphNumber)).Click -= new EventHandler(ParameterLabel_Click);
							spectrum.UpdateAdjustment -= new EventHandler(UpdateAdjustmentValuePanel);
						}
					} 
					finally 
					{
					  Monitor.Exit(this);
						// base.Dispose runs after the lock is released, still inside finally, so
						// it runs even if unhooking throws.
						base.Dispose(disposing);
					}
				}			
			}

			/// <summary>
			/// Before the base opens the drop-down, allowToneParameter is true only with assessment
			/// On, the licence present and outside the viewer. For NMT templates the flag is left
			/// as it was.
			/// </summary>
			protected override void ParameterLabel_Click(object sender, EventArgs eventArgs)
			{
					
				if (templateTypeName != "NMT")
				{
					IParameter toneAssessment = model.SetupParameters["CPBToneAssessmentStatus"];
					if (toneAssessment != null && ((CPBToneAssessmentState)toneAssessment.Value == CPBToneAssessmentState.On) && IsToneAssessmentLicenseAvailable() && !isInViewer) 
					{
						allowToneParameter=true;
					}
					else
					{
						allowToneParameter=false;
					}
				}
				base.ParameterLabel_Click (sender, eventArgs);
			}

			/// <summary>
			/// Marks tone as chosen so SelectedItem can later undo the tone option. It then closes
			/// the drop-down, puts tone on the graph (which may raise the outer delegates) and
			/// switches assessment On.
			/// </summary>
			protected override void Tone_Click()
			{
				wasToneSelected = true;
				Closed();
				SetToneOnGraph();
				IParameter toneAssessment = model.SetupParameters["CPBToneAssessmentStatus"];
				if(toneAssessment != null)
				toneAssessment.SetValue(CPBToneAssessmentState.On);
			}
			
			/// <summary>
			/// ToneSelectedStatus becomes 1 in the viewer or while a measurement is not Stopped,
			/// and 0 only when MeasState is Stopped. RestoreDefaultParameter reads it back.
			/// </summary>
			public void SetToneOnGraph()
			{
                if (isInViewer == true)
                {
                    model.OutputParameters["ToneSelectedStatus"].SetValue(1);
                }
                else if ((States)model.OutputParameters["MeasState"].Value == States.Stopped)
                {
                    model.OutputParameters["ToneSelectedStatus"].SetValue(0);
                }
                else
                {
                    model.OutputParameters["ToneSelectedStatus"].SetValue(1);
                }
				ToneSelected();
			}
			
			/// <summary>
			/// Called from the outer IsRestoreDefaultAccepted case. Outside the viewer and with
			/// ToneSelectedStatus 1, it asks the outer controller to move graph 1 to the tone
			/// source spectrum. Without a template model nothing happens.
			/// </summary>
			public void RestoreDefaultParameter()
			{
				if (model.TemplateModel == null)
					return;
                int toneSelectedStatus = (int)model.OutputParameters["ToneSelectedStatus"].ValueInt64;
				if ( (isInViewer==false) && (toneSelectedStatus==1))
						GraphToneParameterHandler(this, null);
			}

			/// <summary>
			/// Sets ToneOptionSelected, then connects graph 0 to Tone itself or, on graph 1, asks
			/// the outer controller to do so. The halted delegate then fixes graph 1's suffix.
			/// ToneOptionSelected, CPBToneStandard and the weighting parameters are read without
			/// null checks, so they must exist in the setup.
			/// </summary>
			public void ToneSelected()
			{
				if (model.TemplateModel == null)
					return;
				model.SetupParameters["ToneOptionSelected"].SetValue(true);
				if (graphNumber == 0)
				{
					IParameter  p = null;
					p = this.GetParameter("Tone");

					p.LocalName = model.Localization.GetString("GUI.DropDownList.CPBTone");
					ConnectAllParameters(p.Name);
				}
				else
				{
					GraphOneToneHandler(this, null);
				}
				GraphToneParameterHandlerOnHalted(this,null);
				IParameter cpbToneStandard = model.SetupParameters["CPBToneStandard"];
				// Graph 1 is moved to the tone source spectrum only for ISO with AZ or AC
				// broadband weighting and A CPB weighting, or, for any other standard, with Z CPB
				// weighting.
				if((CPBToneStandard)cpbToneStandard.Value == CPBToneStandard.ISO)
				{
					if((((BroadBandFreqWeight)model.SetupParameters["BroadBandFreqWeight"].Value == BroadBandFreqWeight.AZ) ||
						  ((BroadBandFreqWeight)model.SetupParameters["BroadBandFreqWeight"].Value == BroadBandFreqWeight.AC))
						&& ((FreqWeight)model.SetupParameters["CpbFreqWeight"].Value == FreqWeight.A))
						GraphToneParameterHandler(this,null);
				}
				else if(((FreqWeight)model.SetupParameters["CpbFreqWeight"].Value == FreqWeight.Z))
				{
					GraphToneParameterHandler(this,null);
				}
			}

			/// <summary>
			/// Raised by the view's UpdateAdjustment event. AdjustmentKt is written only when some
			/// band is flagged tonal and the cursor index lies inside toneResult. With 36 flags, a
			/// cursor of 36 leaves it unchanged. ISO uses ToneAdjustment, and anything else uses
			/// the DM constant.
			/// </summary>
			private void UpdateAdjustmentValuePanel(object sender, EventArgs e)
			{
				bool toneAvailable = false;
				IParameter cpbToneStandard = model.SetupParameters["CPBToneStandard"];
				for (int i = 0; i < toneResult.Length; i++)
				{
					if (1 == toneResult[i])
					{
						toneAvailable = true;
					    break;
					}
				}

				if (toneAvailable && (spectrum.Cursor < toneResult.Length))
				{					
					if (cpbToneStandard != null && (CPBToneStandard)cpbToneStandard.Value == CPBToneStandard.ISO)
					{
						model.OutputParameters["AdjustmentKt"].SetValue(model.SetupParameters["ToneAdjustment"].ValueDouble);
					}
					else 
					{
						model.OutputParameters["AdjustmentKt"].SetValue(ADJUSTMENT_FOR_DM);
					}
				}
			}

			/// <summary>
			/// A selected Command runs directly. A parameter or name becomes the new main
			/// parameter, and no selection means the form's none parameter. Afterwards, leaving
			/// tone clears the tone option.
			/// </summary>
			protected override void SelectedItem(bool ok)
			{
				SelectedItem(ok,0);

				if(!ok) // if user pressed escape or enter with nothing
					return;

				if (dropDownSelectedObject != null && dropDownSelectedObject is ParameterController.Command)
				{
					ParameterController.Command command = ((ParameterController.Command)dropDownSelectedObject);
					if (command != null)
					{
						command();
					}
				}
				else
				{
					IParameter newMainParameter = null;
					if (dropDownSelectedObject != null)
					{
						// A non-zero ActiveDropDown means the selected object is an IParameter,
						// reported as replacing the collection's last entry. Otherwise it is a
						// name resolved through GetParameter and reported as replacing
						// parameters[0].
						if(form.ActiveDropDown != 0)
						{
							
							
							newMainParameter= (IParameter)dropDownSelectedObject;
                            // With a noise curve shown before, the view's noise curve is reset and
                            // the flag cleared before the new parameter connects.
                            if (wasNoiseSelected)
                            {
                                if (newMainParameter.Name != "NC_Curve" || newMainParameter.Name != "NR_Curve" || newMainParameter.Name != "RC_Reference" || newMainParameter.Name != "RC_Rumbly" || newMainParameter.Name != "RC_Hissy" || newMainParameter.Name != "RC_RV1" || newMainParameter.Name != "RC_RV2" || newMainParameter.Name != "NCB_Reference" || newMainParameter.Name != "NCB_Rumbly" || newMainParameter.Name != "NCB_Hissy" || newMainParameter.Name != "NCB_RV1" || newMainParameter.Name != "NCB_RV2")
                                {
                                    spectrum.ResetNoiseCurve();
                                    wasNoiseSelected = false;
                                }
                            }

							availableParameters.OnParameterChanged(availableParameters[availableParameters.Count - 1], newMainParameter);

							ConnectAllParameters(newMainParameter.Name);
							CloseAll();
						}
						else
						{
							newMainParameter= GetParameter((string)dropDownSelectedObject); 								
                            if (wasNoiseSelected)
                            {
                                if (newMainParameter.Name != "NC_Curve" || newMainParameter.Name != "NR_Curve" || newMainParameter.Name != "RC_Reference" || newMainParameter.Name != "RC_Rumbly" || newMainParameter.Name != "RC_Hissy" || newMainParameter.Name != "RC_RV1" || newMainParameter.Name != "RC_RV2" || newMainParameter.Name != "NCB_Reference" || newMainParameter.Name != "NCB_Rumbly" || newMainParameter.Name != "NCB_Hissy" || newMainParameter.Name != "NCB_RV1" || newMainParameter.Name != "NCB_RV2")
                                {
                                    spectrum.ResetNoiseCurve();
                                    wasNoiseSelected = false;
                                }
                            }
							availableParameters.OnParameterChanged(parameters[0], newMainParameter);

							ConnectAllParameters(newMainParameter.Name);
							Closed();
						}
						
					}
					else
					{
						
						// A null selection connects the form's none parameter.
						newMainParameter = form.GUIParameters[noParameterName];
						ConnectAllParameters(newMainParameter.Name);
						Closed();
					}
					// Once graph 0's label no longer reads the localized CPBTone text, the tone
					// option is switched off on the form and in the setup. BA, DUALCHBA and NMT
					// templates are excluded.
					if(wasToneSelected && templateTypeName != "BA" && templateTypeName != "DUALCHBA" && templateTypeName != "NMT" && model.Localization.GetString("GUI.DropDownList.CPBTone") != ((CppControl)spectrum.GetParameterLabel(0)).Text )
					{
						form.OnToneClicked(false);
						wasToneSelected = false;
						model.SetupParameters["ToneOptionSelected"].SetValue(false);
					}
				}
			}

			/// <summary>
			/// Clears the label, the view's graph and parameterNames, so ReConnect does nothing
			/// until names are set again. NumberOfTones -2 makes the outer controller clear the
			/// tone marks.
			/// </summary>
			protected override void ResetGraph()
			{
				((CppControl)spectrum.GetParameterLabel(graphNumber)).Text = model.Localization.GetString("GUI.Graph.None");
				spectrum.ResetGraph(graphNumber);
				parameterNames = null;
				model.OutputParameters["NumberOfTones"].SetValue(-2);
			}
		

			/// <summary>
			/// Clears the flags in place and keeps the array length.
			/// </summary>
			public void ResetToneResult()
			{
				if (toneResult != null)
				{
					for (int i = 0; i < toneResult.Length; i++)
					{
							toneResult[i] = 0;
					}
				}
			}
			
			/// <summary>
			/// Reconnects to the first stored name. After ResetGraph, or when no Parameter element
			/// was parsed, it does nothing.
			/// </summary>
			public override void ReConnect()
			{
				if (parameterNames != null && parameterNames.Length > 0)
				{
					ConnectAllParameters(parameterNames[0]);
				}
			}

			/// <summary>
			/// Central connect path; every drop-down choice and reconnect goes through here. Slot
			/// order for ordinary parameters matches UpdateValue's cases: 0 is the main spectrum, 1
			/// and 2 are broadband, 3 is the spectrum cursor, and 4 and 5 are the broadband
			/// cursors.
			/// </summary>
			protected override void ConnectAllParameters(string parameter)
			{
				IParameter selectedParameter = GetParameter(parameter);
				selectedParameterName = selectedParameter.Name;
				IParameter cpbToneStandard = model.SetupParameters["CPBToneStandard"];
				IParameter toneOptionSelected = model.SetupParameters["ToneOptionSelected"];

				// Runs before the name tests because it also clears a previous noise curve when
				// the new name is not a noise name.
				bool noiseParameterSelected = ConnectNoiseParameters(selectedParameter);

				
				// For the none parameter, graph 0 also undefines AdjustmentKt and clears the tone
				// option, while graph 1 records the name in GraphOneParameter.
				if (selectedParameter.Name == noParameterName)
				{
					IParameter[] parameters = new IParameter[1];
					parameters[0] = selectedParameter;
					ResetGraph();
					spectrum.DisableGraph(graphNumber);
					if (graphNumber == 0)
					{
						model.OutputParameters["AdjustmentKt"].Undefined = true;
						if (toneOptionSelected != null)
							toneOptionSelected.SetValue(false);
					}
					else
					{
						model.OutputParameters["GraphOneParameter"].SetValue(selectedParameter.Name);
					}
					ConnectToParameter(parameters);
				}
				else if (selectedParameter.Name == "Tone")
				{
					// Only graph 0 hosts the tone view. Tone chosen for graph 1 connects nothing
					// in this method.
					if (graphNumber == 0)
					{
						IParameter[] parameters = new IParameter[1];
						parameters[0] = selectedParameter;
						parameters[0].LocalName = model.Localization.GetString("GUI.DropDownList.CPBTone");
						spectrum.ResetGraph(0);
						spectrum.DisableGraph(0);
						spectrum.InitializeToneLabels();
						ConnectToParameter(parameters);
						if (toneOptionSelected != null && IsToneAssessmentLicenseAvailable())
						{
							toneOptionSelected.SetValue(true);
						}
					}
				}
				else if (!noiseParameterSelected)
				{
					if (graphNumber == 1)
						model.OutputParameters["GraphOneParameter"].SetValue(selectedParameter.Name);
					
					ResetGraph();
					spectrum.DisableGraph(graphNumber);
					spectrum.EnableGraph(graphNumber);

					int noOfParameters = 6;
					IParameter[] parameters = new IParameter[noOfParameters];
					parameters[0] = selectedParameter;
					// Companions are named by the main parameter's UserObject. A missing cursor
					// parameter falls back to the main parameter itself. A missing broadband
					// parameter leaves its cursor slot null, which UpdateValue skips.
					parameters[1] = GetParameter(((UserObject)parameters[0].UserObject).BroadBandParameterAC);
					parameters[2] = GetParameter(((UserObject)parameters[0].UserObject).BroadBandParameterCZ);
					parameters[3] = GetParameter(((UserObject)parameters[0].UserObject).CursorParameter);
					if (parameters[3]== null)
						parameters[3] = selectedParameter;

					if (parameters[1] == null)
						parameters[4] = null;
					else
						parameters[4] = GetParameter(((UserObject)parameters[1].UserObject).CursorParameter);

					if (parameters[2] == null)
						parameters[5] = null;
					else
						parameters[5] = GetParameter(((UserObject)parameters[2].UserObject).CursorParameter);

					// Choosing an ordinary parameter on graph 0 turns the tone option off and
					// refreshes the status; graph 1 publishes its name instead.
					if (templateTypeName != "NMT")
					{
						if (graphNumber == 0)
						{
							if (toneOptionSelected != null)
							{
								toneOptionSelected.SetValue(false);
								SetStatusIndication();
							}
						}
						else
						{
							model.OutputParameters["GraphOneParameter"].SetValue(selectedParameter.Name);
						}
					}
					ConnectToParameter(parameters);	
				}
			}


			/// <summary>
			/// Only slot 0 sets the label. Noise names get fixed localized texts, NCBRumblyValue
			/// reuses the NCB_Rumbly text, and anything else shows its LocalName.
			/// </summary>
			public override void UpdateName(int index)
			{
				IParameter p = parameters[index];
				if (p == null) return;
				try
				{
					if (index == 0)
					{
						switch (p.Name)
						{
							case "NC_Curve":
								((CppControl)spectrum.GetParameterLabel(graphNumber)).Text = model.Localization.GetString("GUI.FrequencyAnalyzer.NC");
								break;
							case "NR_Curve":
								((CppControl)spectrum.GetParameterLabel(graphNumber)).Text = model.Localization.GetString("GUI.FrequencyAnalyzer.NR");
								break;
							case "RC_Reference":
								((CppControl)spectrum.GetParameterLabel(graphNumber)).Text = model.Localization.GetString("GUI.FrequencyAnalyzer.RC_Reference");
								break;
							case "RC_Rumbly":
								((CppControl)spectrum.GetParameterLabel(graphNumber)).Text = model.Localization.GetString("GUI.FrequencyAnalyzer.RC_Rumbly");
								break;
							case "RC_Hissy":
								((CppControl)spectrum.GetParameterLabel(graphNumber)).Text = model.Localization.GetString("GUI.FrequencyAnalyzer.RC_Hissy");
								break;
							case "RC_RV1":
								((CppControl)spectrum.GetParameterLabel(graphNumber)).Text = model.Localization.GetString("GUI.FrequencyAnalyzer.RC_RV1");
								break;
							case "RC_RV2":
								((CppControl)spectrum.GetParameterLabel(graphNumber)).Text = model.Localization.GetString("GUI.FrequencyAnalyzer.RC_RV2");
								break;
							case "NCB_Reference":
								((CppControl)spectrum.GetParameterLabel(graphNumber)).Text = model.Localization.GetString("GUI.FrequencyAnalyzer.NCB_Reference");
								break;
							case "NCB_Rumbly":
								((CppControl)spectrum.GetParameterLabel(graphNumber)).Text = model.Localization.GetString("GUI.FrequencyAnalyzer.NCB_Rumbly");
								break;
							case "NCB_Hissy":
								((CppControl)spectrum.GetParameterLabel(graphNumber)).Text = model.Localization.GetString("GUI.FrequencyAnalyzer.NCB_Hissy");
								break;
							case "NCB_RV1":
								((CppControl)spectrum.GetParameterLabel(graphNumber)).Text = model.Localization.GetString("GUI.FrequencyAnalyzer.NCB_RV1");
								break;
							case "NCB_RV2":
								((CppControl)spectrum.GetParameterLabel(graphNumber)).Text = model.Localization.GetString("GUI.FrequencyAnalyzer.NCB_RV2");
								break;
							case "NCBRumblyValue":
								((CppControl)spectrum.GetParameterLabel(graphNumber)).Text = model.Localization.GetString("GUI.FrequencyAnalyzer.NCB_Rumbly");
								break;
							default:
								((CppControl)spectrum.GetParameterLabel(graphNumber)).Text = p.LocalName;							
								break;
						}
					}

				}	
				catch
				{
					String message = "GCtrl." + Controller.UN + Controller.colon + p.Name;
					DebugPrint.Trace( message, true);
					if (isDevelopmentBuild)
						throw new InvalidOperationException(message);
				}
			}

			/// <summary>
			/// Sends one slot of parameters to the view, with the index choosing the drawing call.
			/// For LANCPB names the broadband display depends on the statistics bases. Leq or LAF
			/// shows it with Fast, LAS or LBeq show it with Slow, and any other base hides it.
			/// Other names always show it.
			/// </summary>
			public override void UpdateValue(int index)
			{
				if (parameters == null) return;

				IParameter parameter = parameters[index];

				if (parameter == null) return;

				// Contains is a substring test, so any name holding LANCPB takes this path.
				if (parameter.Name.Contains("LANCPB"))
				{
				      switch ((StatisticsBase)model.SetupParameters["StatisticsBase"].Value)
				      {
				      	case StatisticsBase.Leq:
				      	case StatisticsBase.LAF:
				      	    {
				      	    	StatisticsBaseCpb BaseValue = (StatisticsBaseCpb)model.SetupParameters["StatisticsBaseCpb"].Value;
				      	    	switch(BaseValue)
				      	    	{
				      	    		case StatisticsBaseCpb.Fast:
				      	    			showBroadbandValue=true;
				      	    			break;
				      	    		
				      	    		case StatisticsBaseCpb.Slow:
				      	    			showBroadbandValue=false;
				      	    			break;
				      	    	}
				      	    	break;
				      	    }
				      	case StatisticsBase.LAS:
				      	case StatisticsBase.LBeq:
				      	    {
				      	    	switch((StatisticsBaseCpb)model.SetupParameters["StatisticsBaseCpb"].Value)
				      	    	{
				      	    		
				      	    		case StatisticsBaseCpb.Fast:
				      	    			showBroadbandValue=false;
				      	    			break;
				      	    			
				      	    		case StatisticsBaseCpb.Slow:
				      	    			showBroadbandValue=true;
				      	    			break;
				      	    	}
				      	    	break;
				      	    }
				      	default:
				      	        showBroadbandValue=false;
				      	        break;
				      }
				}
				else
					showBroadbandValue=true;

				// Values are drawn only after the outer ReConnect has set isReconnected true, or
				// at any time in the viewer.
				if (isReconnected.ValueBoolean || isInViewer)
				{
					try
					{
                        switch (index)
                        {
                            case 0:
					    {
						// For slot 0, a noise curve is drawn by SetCurve instead of the spectrum.
						// Otherwise an enabled, defined spectrum may be tone-assessed before it is
						// drawn.
						XAxisAdjust(parameter, null, null);
						bool isCurveTrue=SetCurve(parameter, false);
						if (isCurveTrue == false)
						{
							if (parameter != null && !parameter.Undefined && parameter.Enabled)
							{
								if (templateTypeName != "NMT")
								{
									// Assessment runs only when CheckConditionsToPerformTA allows
									// it. NumberOfTones reads -1 while it runs and then the band
									// count found. A count above zero sets AdjustmentKt from
									// ToneAdjustment (ISO) or the DM constant, and zero sets it to
									// 0.0.
									if (CheckConditionsToPerformTA())
									{
										spectrum.EnableToneGraph = true;
										model.OutputParameters["NumberOfTones"].SetValue(-1);
										IParameter ParameterCPBToneStandard = model.SetupParameters["CPBToneStandard"];
										int ToneBandcount = 0;
										short[] 
		                            		 results = (short[])parameter.Value;
										// toneResult is reallocated to the spectrum's length, so
										// its size follows the data rather than the initial 36.
										toneResult = new short[results.Length];
										if(ParameterCPBToneStandard != null && (CPBToneStandard)ParameterCPBToneStandard.Value == CPBToneStandard.ISO)
										{
											ToneBandcount = cpbToneISO.DoToneAssessment(ref toneResult,results);
											if(ToneBandcount > 0)
											{
												model.OutputParameters["AdjustmentKt"].SetValue(model.SetupParameters["ToneAdjustment"].ValueDouble);
											}
											else
											{
												model.OutputParameters["AdjustmentKt"].SetValue(0.0);
											}
										}
										else if(ParameterCPBToneStandard != null && (CPBToneStandard)ParameterCPBToneStandard.Value == CPBToneStandard.DM)
										{
											ToneBandcount = cpbToneDM.DoToneAssessment(ref toneResult,results);
											if(ToneBandcount > 0)
											{
												model.OutputParameters["AdjustmentKt"].SetValue(ADJUSTMENT_FOR_DM);
											}
											else
											{
												model.OutputParameters["AdjustmentKt"].SetValue(0.0);
											}
										}
											
										// If the standard is missing or neither ISO nor DM,
										// ToneBandcount stays 0, so NumberOfTones becomes 0 and
										// AdjustmentKt is left unchanged.
										model.OutputParameters["NumberOfTones"].SetValue(ToneBandcount);
										SetStatusIndication();
									}
									else if (spectrum.EnableToneGraph)
									{
										spectrum.EnableToneGraph = false;
										model.OutputParameters["NumberOfTones"].SetValue(-2);
										model.OutputParameters["AdjustmentKt"].Undefined= true;
										SetStatusIndication();
									}
								}
								spectrum.SetSpectrumValue((short[])parameter.Value, graphNumber);
							}
							else //parameter == undefined
							{
								// For an undefined or disabled spectrum, the tone flags and every
								// drawn value of this graph are cleared; NMT templates skip the
								// tone parts.
								if (templateTypeName != "NMT")
								{
									ResetToneResult();
									SetStatusIndication();
								}
								spectrum.ResetSpectrumValues(graphNumber);
								spectrum.ResetStatusValues(graphNumber);

								if (templateTypeName != "NMT")
								{
									spectrum.EnableToneGraph = false;
									model.OutputParameters["NumberOfTones"].SetValue(-2);
									model.OutputParameters["AdjustmentKt"].Undefined = true;
									SetStatusIndication();
								}
							}
						}
                    }
					    break;
				    // Broadband slots 1 and 2 map to view columns 0 and 1. When hidden,
				    // short.MinValue is drawn in place of the value.
				    case 1:
					    if (parameter != null && !parameter.Undefined && parameter.Enabled)
					    {
						    if (showBroadbandValue == true)
							    spectrum.SetBroadBandValue((short)parameter.Value,0, graphNumber);
						    else
							    spectrum.SetBroadBandValue(short.MinValue, 0, graphNumber);
					    }
					    else
					    {
						    spectrum.ResetBroadBandValue(graphNumber, 0);
					    }
                        break;
				    case 2:
					    if (parameter != null && !parameter.Undefined && parameter.Enabled)
					    {
						    if (showBroadbandValue == true)
							    spectrum.SetBroadBandValue((short)parameter.Value, 1, graphNumber);
						    else
							   spectrum.SetBroadBandValue(short.MinValue, 1, graphNumber);
					    }
					    else
					    {
						    spectrum.ResetBroadBandValue(graphNumber, 1);
					    }
                        break;
				    // Slot 3 carries the spectrum cursor array.
				    case 3:
					    if (parameter != null && !parameter.Undefined && parameter.Enabled)
					    {
						    spectrum.SetSpectrumCursorValue((short[])parameter.Value, graphNumber);
					    }
					    else
					    {
						    spectrum.ResetCursorValues(graphNumber);
					    }
                        break;
				    // Slots 4 and 5 are the broadband cursor values, hidden in the same way.
				    case 4:
					    if (parameter != null && !parameter.Undefined && parameter.Enabled)
					    {
						    if (showBroadbandValue == true)
							    spectrum.SetBroadBandCursorValue((short)parameter.Value, 0, graphNumber);
						    else
							    spectrum.SetBroadBandCursorValue(short.MinValue, 0, graphNumber);
					    }
					    else
					    {
						    spectrum.ResetBroadBandCursorValue(graphNumber, 0);
                        }
                        break;
                    case 5:
                        if (parameter != null && !parameter.Undefined && parameter.Enabled)
                        {
                            if (showBroadbandValue == true)
                                spectrum.SetBroadBandCursorValue((short)parameter.Value, 1, graphNumber);
                            else 
                                spectrum.SetBroadBandCursorValue(short.MinValue, 1, graphNumber);
                        }
                        else
                        {
                            spectrum.ResetBroadBandCursorValue(graphNumber, 1);
                        }
                        break;
                        }
				    }
				    catch
				    {
					    String message = "GCtrl." + Controller.UV + Controller.colon + ((parameter!=null) ? parameter.Name : index.ToString());
					    DebugPrint.Trace( message, true);
					    if (isDevelopmentBuild)
						    throw new InvalidOperationException(message);
				    }
            }
			}

			/// <summary>
			/// For one of the twelve noise names, connects only that parameter, labels it, enables
			/// the matching NC, NR, NCB or RC view mode and returns true. For any other name it
			/// resets a previously shown noise curve and returns false.
			/// </summary>
			private bool ConnectNoiseParameters(IParameter mainParameter)
			{
				string paramName = mainParameter.Name;
				bool noiseParameterSelected = false;
				IParameter[] noiseParameters = null;

				if (paramName == "NC_Curve" || paramName == "NR_Curve" || paramName == "NCB_Reference" || paramName == "NCB_Rumbly" || paramName == "NCB_Hissy" || paramName == "NCB_RV1" || paramName == "NCB_RV2" || paramName == "RC_Reference" || paramName == "RC_Rumbly" || paramName == "RC_Hissy" || paramName == "RC_RV1" || paramName == "RC_RV2")				
				{
					
					// Graph 1 publishes its noise name to GraphOneParameter before the graph is
					// reset.
					if (graphNumber == 1)
						model.OutputParameters["GraphOneParameter"].SetValue(paramName);
					
					ResetGraph();
					spectrum.DisableGraph(graphNumber);
					spectrum.EnableGraph(graphNumber);

					int noOfParameters = 1;
					noiseParameters = new IParameter[noOfParameters];
					noiseParameters[0] = mainParameter;
					switch (paramName)
					{
						case "NC_Curve":
							noiseParameters[0].LocalName = model.Localization.GetString("GUI.FrequencyAnalyzer.NC");
							spectrum.EnableNC(graphNumber);
							break;
						case "NR_Curve":
							noiseParameters[0].LocalName = model.Localization.GetString("GUI.FrequencyAnalyzer.NR");
							spectrum.EnableNR(graphNumber);
							break;
						case "NCB_Reference":
							noiseParameters[0].LocalName = model.Localization.GetString("NCB_Reference.LocalName");
							spectrum.EnableNCB(graphNumber);
							break;
						case "NCB_Rumbly":
							noiseParameters[0].LocalName = model.Localization.GetString("NCB_Rumbly.LocalName");
							spectrum.EnableNCB(graphNumber);
							break;
						case "NCB_Hissy":
							noiseParameters[0].LocalName = model.Localization.GetString("NCB_Hissy.LocalName");
							spectrum.EnableNCB(graphNumber);
							break;
						case "NCB_RV1":
							noiseParameters[0].LocalName = model.Localization.GetString("NCB_RV1.LocalName");
							spectrum.EnableNCB(graphNumber);
							break;
						case "NCB_RV2":
							noiseParameters[0].LocalName = model.Localization.GetString("NCB_RV2.LocalName");
							spectrum.EnableNCB(graphNumber);
							break;
						case "RC_Reference":
							noiseParameters[0].LocalName = model.Localization.GetString("RC_Reference.LocalName");
							spectrum.EnableRC(graphNumber);
							break;
						case "RC_Rumbly":
							noiseParameters[0].LocalName = model.Localization.GetString("RC_Rumbly.LocalName");
							spectrum.EnableRC(graphNumber);
							break;
						case "RC_Hissy":
							noiseParameters[0].LocalName = model.Localization.GetString("RC_Hissy.LocalName");
							spectrum.EnableRC(graphNumber);
							break;
						case "RC_RV1":
							noiseParameters[0].LocalName = model.Localization.GetString("RC_RV1.LocalName");
							spectrum.EnableRC(graphNumber);
							break;
						case "RC_RV2":
							noiseParameters[0].LocalName = model.Localization.GetString("RC_RV2.LocalName");
							spectrum.EnableRC(graphNumber);
							break;
					}
					ConnectToParameter(noiseParameters);
					wasNoiseSelected = true;
					SetCurve(MainParameter, false);
					noiseParameterSelected = true;
				}
				else if (wasNoiseSelected)
				{
					// Leaving noise resets the overlay, and SetCurve is called with resetCurve
					// true to blank the curve.
					spectrum.ResetNoiseCurve();
					wasNoiseSelected = false;
					SetCurve(MainParameter, true);
				}
				return noiseParameterSelected;	
			}
			
			/// <summary>
			/// Returns true only for a noise name, after sending the matching NC, NR, NCB or RC
			/// output value to the view and setting wasNoiseSelected. The curve is drawn only when
			/// NoiseSelection has any of 0x4, 0x8, 0x10 or 0x20 and CPB weighting is Z with octave
			/// bandwidth.
			/// </summary>
			private bool SetCurve(IParameter parameter, bool resetCurve)
			{
				bool wasNoiseCurveSet = false;
				if (parameter != null)
				{
					switch (parameter.Name)
					{
						case "NC_Curve":
							spectrum.SetNCValue((short)model.OutputParameters["NC"].Value, graphNumber);
							wasNoiseCurveSet = wasNoiseSelected = true;
							break;
						case "NR_Curve":
							spectrum.SetNRValue((short)model.OutputParameters["NR"].Value, graphNumber);
							wasNoiseCurveSet = wasNoiseSelected = true;
							break;
						case "NCB_Reference":
						case "NCB_Rumbly":
						case "NCB_Hissy":
						case "NCB_RV1":
						case "NCB_RV2":
							spectrum.SetNCBValue((short)model.OutputParameters["NCB"].Value, graphNumber);
							wasNoiseCurveSet = wasNoiseSelected = true;
							break;
						case "RC_Reference":
						case "RC_Rumbly":
						case "RC_Hissy":
						case "RC_RV1":
						case "RC_RV2":
							spectrum.SetRCValue((short)model.OutputParameters["RC"].Value, graphNumber);
							wasNoiseCurveSet = wasNoiseSelected = true;
							break;
						}
					if (wasNoiseCurveSet)
					{
						// Without any of those four bits, or with an undefined or disabled
						// parameter, the curve is blanked. If the bits are set but the weighting
						// or bandwidth differ, nothing is drawn or blanked unless resetCurve was
						// passed true.
						if (!parameter.Undefined && parameter.Enabled)
						{
							if (model.OutputParameters["NoiseSelection"] != null)
							{
								int noiseVal = model.OutputParameters["NoiseSelection"].ValueInt32;
								if ((noiseVal & 0x4) == 0x4 || (noiseVal & 0x8) == 0x8 || (noiseVal & 0x10) == 0x10 || (noiseVal & 0x20) == 0x20)
								{
									if ((FreqWeight)model.SetupParameters["CpbFreqWeight"].Value == FreqWeight.Z && (CpbBandwidth)model.SetupParameters["CPBBandwidth"].Value == CpbBandwidth.Octaves)
									{
										spectrum.SetDrawCurveNoise(true, (short[])parameter.Value, graphNumber);
									}
								}
								else
									resetCurve = true;
							}
						}
						else
						{
							resetCurve = true;
						}
						
						if (resetCurve)
						{
							// The length of the blanking array depends on the instrument: 11 by
							// default, 12 on Type2270 with ExtendedLowFrequency active, and 10 on
							// Type2250. Every entry is short.MinValue.
							int lengthCurveArray = 11;
							bool ExtendedLowFrequency_Active = false;
							if (model.SetupParameters["ExtendedLowFrequency"] != null)
								ExtendedLowFrequency_Active = model.SetupParameters["ExtendedLowFrequency"].ValueBoolean;
							if (model.InstrumentType == InstrumentTypes.Type2270 || model.InstrumentType == InstrumentTypes.Type2270)
							{
								if (ExtendedLowFrequency_Active)
									lengthCurveArray = 12;
							}
							else if (model.InstrumentType == InstrumentTypes.Type2250)
							{
								lengthCurveArray = 10;
							}
							
							short [] array = new short[lengthCurveArray];
							for (int j = 0; j < lengthCurveArray; j++)
								array[j] = short.MinValue;
							spectrum.SetDrawCurveNoise(false, array, graphNumber);
						}
					}
				}
				return wasNoiseCurveSet;
			}

		/// <summary>
		/// Reads a Graph subtree. A Parameter text becomes the single stored name that ReConnect
		/// uses, and other tags are discarded.
		/// </summary>
		protected override void ParseElement(PRIROLOR.Platform.Utility.BKXmlTextReader xmlReader)
		{
			string name = xmlReader.Name;

			switch (name)
			{
				
				case "Parameter":
					xmlReader.Read();
					if (xmlReader.NodeType == XmlNodeType.Text)
					{
						// Each Parameter element replaces the array, so only the last one is kept.
						parameterNames = new string[1];
						parameterNames[0] = xmlReader.Value;
					}
					break;
				case "ParameterGroup":
					xmlReader.Read();
					if (xmlReader.NodeType == XmlNodeType.Text)
					{
						groupName = xmlReader.Value;
						
						// If several groups share the name, the last match wins and every match is
						// marked in use. With no match, availableParameters stays unchanged.
						int noOfGroups = parameterGroups.Count;
						for (int i = 0; i < noOfGroups; i++)
						{
							if (((UserInterfaceParameterCollection)parameterGroups[i]).Name == groupName)
							{
								availableParameters = (UserInterfaceParameterCollection)parameterGroups[i];
								availableParameters.InUse = true;
							}
						}
					}
					break;
				
				default:
					DiscardTag(xmlReader, name);
					break;
			}
		}

            /// <summary>
            /// Same cut-at-first-suffix logic as the outer controller's, used on
            /// selectedParameterName in SetStatusIndication.
            /// </summary>
            private string RemoveResultNameSuffix(string parameter)
            {

                int index = parameter.IndexOf(ResultNameSuffix);
                if (index != -1)
                {
                    return parameter.Substring(0, index);
                }
                return parameter;
            }
            
			/// <summary>
			/// Every check must pass: graph 1, graph 0's label shows the localized tone text,
			/// third-octave bandwidth, a main parameter other than the 100 ms ones, both assessors
			/// present, assessment not Off, some defined value in parameters[0], and the licence. A
			/// missing assessment status parameter does not block assessment.
			/// </summary>
			private bool CheckConditionsToPerformTA()
			{
				if (graphNumber != 1)
				{
					return false;
				}
				if (((CppControl)spectrum.GetParameterLabel(0)).Text != model.Localization.GetString("GUI.DropDownList.CPBTone"))
				{
					return false;
				}
				IParameter ParameterCPBBandwidth = model.SetupParameters["CPBBandwidth"];
				if((CpbBandwidth)ParameterCPBBandwidth.Value != CpbBandwidth.ThirdOctaves)
				{
					return false;
				}
				if(this.MainParameter.Name == "LACF(100ms)" || this.MainParameter.Name == "LACS(100ms)" || this.MainParameter.Name == "LCZF(100ms)" || this.MainParameter.Name == "LCZS(100ms)" || this.MainParameter.Name == "CPBLACZF(100ms)" || this.MainParameter.Name == "CPBLACZS(100ms)")
				{
					return false;
				}
				if(cpbToneDM == null)
				{
					return false;
				}
				if(cpbToneISO == null)
				{
					return false;
				}
				IParameter toneAssessment = model.SetupParameters["CPBToneAssessmentStatus"];
				if(toneAssessment != null && ((CPBToneAssessmentState)toneAssessment.Value == CPBToneAssessmentState.Off))
				{
					return false;
				}
				// Data that is all short.MinValue counts as empty. For example, {MinValue,
				// MinValue} returns false, while {MinValue, 42} passes this check.
				short[] ComputedResultsOfGraphOne = (short[])parameters[0].Value;
				bool allValuesUndefined = true;
				for(int i = 0; i < ComputedResultsOfGraphOne.Length; i++)
				{
					if (ComputedResultsOfGraphOne[i] != short.MinValue)
					{
						allValuesUndefined = false;
						break;
					}
				}
				if (allValuesUndefined == true)
				{
					return false;
				}
	
				if (!IsToneAssessmentLicenseAvailable()) 
				{
					return false ;
				}
				
				return true;
			}
			
			/// <summary>
			/// Rebuilds an int bit mask for CPBStatusIndication from tone and noise conditions. The
			/// channel name suffix selects which transducer, microphone and sound-field parameters
			/// are read. Ch2 is used only when ChannelUsed is Channel2, otherwise Ch1.
			/// </summary>
			public void SetStatusIndication()
			{
				if (model != null)
				{
				bool transducerIsFreeField = false;
				IParameter parameterCpbBandwidth = model.SetupParameters["CPBBandwidth"];
				IParameter parameterCPBStatusIndication = model.OutputParameters["CPBStatusIndication"];
				IParameter parameterToneOptionSelected = model.SetupParameters["ToneOptionSelected"];
				ChannelUsed channelUsed = (ChannelUsed)model.SetupParameters["ChannelUsed"].Value;
				string chUsed = "";
				if (channelUsed == ChannelUsed.Channel1 || channelUsed == ChannelUsed.Channel2)
				{
					chUsed = Model.ChannelName((channelUsed == ChannelUsed.Channel1)? TChannels.Ch1 : TChannels.Ch2);
						
				}
				else
				{
					chUsed = Model.ChannelName(TChannels.Ch1);
				}
				IParameter parameterTransducerFamily = model.SystemParameters["TransducerFamily" + chUsed];
				IParameter parameterMicrophoneType = model.SystemParameters["MicrophoneType" + chUsed];
				SoundField soundfield = (SoundField)model.SetupParameters["SoundField" + chUsed].Value;
				// Loudness defaults to FreeField when the setup has no CPBLoudness parameter.
				Loudness loudness = Loudness.FreeField;
				if (model.SetupParameters["CPBLoudness"] != null)
					loudness = (Loudness)model.SetupParameters["CPBLoudness"].Value;
				bool transducerParameterIsFreeField = model.SystemParameters["TransducerIsFreeField" + chUsed].ValueBoolean;			
				FreqWeight freqWeight = (FreqWeight)model.SetupParameters["CpbFreqWeight"].Value;
				double LowBandValue = 0.0;
				double HighBandValue = 0.0;
				double ToneNoOfBand = 0.0;
				short BandVal = 8;
				if (parameterCPBStatusIndication != null)
				{
					int result = 0;
					int statusResult = 0;
					// Tone bits are evaluated only with ToneOptionSelected true. Bit 0 marks
					// non-third-octave bandwidth, bit 1 an accelerometer, bit 4 a microphone and
					// bit 3 a 100 ms parameter.
					if (parameterToneOptionSelected != null && parameterToneOptionSelected.ValueBoolean)
					{
						if ((CpbBandwidth)parameterCpbBandwidth.Value != CpbBandwidth.ThirdOctaves)
						{
							result = result | (1 << 0);
						}
						if ((FamilyEnum)parameterTransducerFamily.Value == FamilyEnum.Accelerometer)
						{
							result = result | (1 << 1);
						}
						else if ((FamilyEnum)parameterTransducerFamily.Value == FamilyEnum.Microphone)
						{
							result = result | (1 << 4);
						}
						if (selectedParameterName == "LACF(100ms)" || selectedParameterName == "LACS(100ms)" || selectedParameterName == "LCZF(100ms)" || selectedParameterName == "LCZS(100ms)" || selectedParameterName == "CPBLACZF(100ms)" || selectedParameterName == "CPBLACZS(100ms)")
						{
							result = result | (1 << 3);
						}

						// For ISO, bit 5 is set when any of the five ISO settings differs from its
						// default, compared as strings. Bit 7 is set for a tonal band outside the
						// id range bounded by the lookups below, and bit 6 for the CPBLACZ min and
						// max names.
						IParameter CPBToneStandard = model.SetupParameters["CPBToneStandard"];
						if (CPBToneStandard != null && (PRIROLOR.BasicEnv.Application.CPBToneStandard)CPBToneStandard.Value == PRIROLOR.BasicEnv.Application.CPBToneStandard.ISO)
						{
							IParameter ParameterISOLowBand = GetParameter("ISOLowMidFrequency");
							IParameter ParameterISOHighBand = GetParameter("ISOMidHighFrequency");
							IParameter ParameterISOLowBandCriteria = GetParameter("ISOLowBandCriteria");
							IParameter ParameterISOMidBandCriteria = GetParameter("ISOMidBandCriteria");
							IParameter ParameterISOHighBandCriteria = GetParameter("ISOHighBandCriteria");
							BandVal = (short)cpbToneISO.BandValue;
							// BandVal is passed by ref, so the second lookup receives it as the
							// first one left it.
							LowBandValue = LookUpTable.FrequencyToId(25.0, ref BandVal);
							HighBandValue = LookUpTable.FrequencyToId(10000.0, ref BandVal);
							if (ParameterISOLowBand.Value.ToString() != ParameterISOLowBand.DefaultValue.ToString())
							{
								result = result | (1 << 5);
							}
							if (ParameterISOHighBand.Value.ToString() != ParameterISOHighBand.DefaultValue.ToString())
							{
								result = result | (1 << 5);
							}
							if (ParameterISOLowBandCriteria.Value.ToString() != ParameterISOLowBandCriteria.DefaultValue.ToString())
							{
								result = result | (1 << 5);
							}
							if (ParameterISOMidBandCriteria.Value.ToString() != ParameterISOMidBandCriteria.DefaultValue.ToString())
							{
								result = result | (1 << 5);
							}
							if (ParameterISOHighBandCriteria.Value.ToString() != ParameterISOHighBandCriteria.DefaultValue.ToString())
							{
								result = result | (1 << 5);
							}
							for (int ToneCount = 0 ; ToneCount < toneResult.Length; ToneCount++)
							{
								if (ToneCount < LowBandValue || ToneCount > HighBandValue)
								{
									if (1 == toneResult[ToneCount])
									{
										result = result | (1 << 7);
										break;
									}
								}
							}
							if (RemoveResultNameSuffix(selectedParameterName) == "CPBLACZFmin" || RemoveResultNameSuffix(selectedParameterName) == "CPBLACZFmax" || RemoveResultNameSuffix(selectedParameterName) == "CPBLACZSmin" || RemoveResultNameSuffix(selectedParameterName) == "CPBLACZSmax")
							{
								result = result | (1 << 6);
							}
						}
						// For DM, with GraphOneParameter present, bit 2 is set unless the name is
						// CPBLACZFmin with Z weighting. Bit 8 is set when a tonal band has an
						// index below the id returned for 20.0, since the loop's inner test
						// excludes the last pass.
						if (CPBToneStandard != null && (PRIROLOR.BasicEnv.Application.CPBToneStandard)CPBToneStandard.Value == PRIROLOR.BasicEnv.Application.CPBToneStandard.DM)
						{
							BandVal = (short)cpbToneDM.BandValue;
							ToneNoOfBand = LookUpTable.FrequencyToId(20.0, ref BandVal);
							if (model.OutputParameters["GraphOneParameter"] != null)
							{
								if (RemoveResultNameSuffix(selectedParameterName) != "CPBLACZFmin" || freqWeight != FreqWeight.Z)
								{
									result = result | (1 << 2);					
								}
								for (int ToneCount = 0; ToneCount < ToneNoOfBand + 1; ToneCount++)
								{
									if (ToneCount < ToneNoOfBand)
									{
										if (1 == toneResult[ToneCount])
										{
											result = result | (1 << 8);
											break;
										}
									}
								}
							}
						}
					}
                        // Noise bits are computed whether or not tone is selected. NoiseSelection
                        // is read without a null check here, so that output must exist. Any of
                        // 0x2, 0x4, 0x8, 0x10, 0x20 or 0x200 enters the first block. There, bit 10
                        // marks a non-microphone, bit 13 comes from 0x80, bit 9 from 0x2, and bit
                        // 15 from 0x100.
                        statusResult = model.OutputParameters["NoiseSelection"].ValueInt32;
                        if ((statusResult & 0x4) == 0x4 || (statusResult & 0x8) == 0x8 || (statusResult & 0x10) == 0x10 || (statusResult & 0x20) == 0x20 || (statusResult & 0x200) == 0x200 || (statusResult & 0x2) == 0x2)
						{
							if ((FamilyEnum)parameterTransducerFamily.Value != FamilyEnum.Microphone)
							{
								result = result | (1 << 10);
							}
							if ((statusResult & 0x80) == 0x80)
							{
								result = result | (1 << 13);
							}
							if ((statusResult & 0x2) == 0x2)
							{
								result = result | (1 << 9);
							}
							if ((statusResult & 0x100) == 0x100)
							{
								result = result | (1 << 15);
							}
							// For the 0x4 to 0x20 selections, bit 9 is also set without Z
							// weighting, and bit 12 with third-octave bandwidth.
							if ((statusResult & 0x4) == 0x4 || (statusResult & 0x8) == 0x8 || (statusResult & 0x10) == 0x10 || (statusResult & 0x20) == 0x20)
							{
								if (freqWeight != FreqWeight.Z)
								{
									result = result | (1 << 9);
								}
								if ((CpbBandwidth)parameterCpbBandwidth.Value == CpbBandwidth.ThirdOctaves)
								{
									result = result | (1 << 12);
								}
							}
						}
						// For 0x40, bit 10 marks a non-microphone, bit 15 comes from 0x100 and bit
						// 14 from non-third-octave bandwidth. Bit 11 is set for a known microphone
						// type when loudness and sound field agree. For any other transducer it is
						// set when loudness disagrees with TransducerIsFreeField. For example,
						// FreeField loudness with a DifuseField sound field and a known microphone
						// leaves bit 11 clear.
						if ((statusResult & 0x40) == 0x40)
						{
                            if ((FamilyEnum)parameterTransducerFamily.Value != FamilyEnum.Microphone)
							{
								result = result | (1 << 10);
							}
							if ((statusResult & 0x100) == 0x100)
							{
								result = result | (1 << 15);
							}
							if ((CpbBandwidth)parameterCpbBandwidth.Value != CpbBandwidth.ThirdOctaves)
							{
								result = result | (1 << 14);
							}
							if ((FamilyEnum)parameterTransducerFamily.Value == FamilyEnum.Microphone && (MicrophoneType)parameterMicrophoneType.Value != MicrophoneType.Unknown)
							{
								transducerIsFreeField = true;
							}
							if (transducerIsFreeField)
							{ 
								if ((loudness == Loudness.FreeField && soundfield == SoundField.FreeField) || (loudness == Loudness.DifuseField && soundfield == SoundField.DifuseField))
								{
									result = result | (1 << 11);
								}
							}
							else if ((loudness == Loudness.DifuseField && transducerParameterIsFreeField) || (loudness == Loudness.FreeField && !transducerParameterIsFreeField))
							{
								result = result | (1 << 11);
							}
						}
						// The mask starts from 0 on every call, so a condition that no longer
						// holds drops its bit. For example, tone selected with octave bandwidth
						// and an accelerometer, with no standard-specific or noise bits, writes 1
						// | 2 = 3.
						parameterCPBStatusIndication.SetValue(result);
					}
				}
			}
		}
	}
}
