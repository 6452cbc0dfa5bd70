/*
 * Shows a result spectrum with two curves. Graph 0 carries a reduction spectrum and its status,
 * and graph 1 carries a reference-curve reduction spectrum. The controller keeps seven named setup
 * parameters and reacts to them in UpdateValue by relabelling the view, moving the cursor or
 * re-zooming. Clicks on the two parameter labels open an enum choice for the two selection
 * parameters. Each nested graph controller binds model parameters and pushes their values into the
 * shared spectrum view by slot: 0 is the curve, 1 the cursor value and 2 the status. Initialize
 * must run after construction so that both graphs get connected.
 */
using System;
using System.Xml;
using System.Collections;
using PRIROLOR.BasicEnv.Calculations;
using PRIROLOR.BasicEnv.DebugTraces;
using PRIROLOR.BasicEnv.Presentation;
using static PRIROLOR.BasicEnv.Presentation.CppExternal;
using PRIROLOR.BasicEnv.Utility;
using PRIROLOR.Platform.Utility;

using IPARAMETER = PRIROLOR.Platform.Utility.IParameter;

namespace PRIROLOR.BasicEnv.Application
{
	public class BAResultSpectrumController : BaseSpectrumController
	{
		/// <summary>
		/// Positions of the two selection parameters in parameters. The label click handlers use
		/// them directly, and Connect and Disconnect get them through indices.
		/// </summary>
		private const int selectedReductionParameter = 1;
		private const int selectedRefCurveReductionSpectrum = 2;
		/// <summary>
		/// Guards Dispose so the click handlers are removed and base.Dispose runs only once.
		/// </summary>
		private bool BAResultSpectrumControllerDisposed;

		public BAResultSpectrumController (IModel model, 
		                               CppControl parent, 
		                               DynamicForm form, 
		                               ArrayList parameterGroups,
		                               ArrayList selectionCollections,
		                               bool fixedBB, 
		                               bool smileys, 
		                               bool valueEdit,
		                               bool xAxisSelectable,
		                               BKXmlTextReader xmlReader) : 
			base (model, parent, form, parameterGroups, selectionCollections, fixedBB, smileys, valueEdit, xAxisSelectable)
		{
			this.spectrum.Bandwidth = CppSpectrumView.AllBandWidths.OneThird;
			this.spectrum.SetFreqWeights ("- - -", "- - -");
			tableType = CppTableView.SpectrumTableType.twoWithoutStatus;
			// Child elements are dispatched to ParseElement below, so graph controllers from
			// "Graph" elements are created during this call.
			ParseObject (xmlReader, "Spectrum");

			// The order of these names sets the index UpdateValue receives; entries 1 and 2 must
			// stay in step with the two constants above.
			noOfParameters = 7;
			parameterNames = new string[noOfParameters];
			parameters = new IParameter[noOfParameters];
			parameterNames [0] = "DecimalPoint";
			parameterNames [1] = "SelectedReductionParameter";
			parameterNames [2] = "SelectedRefCurveReductionSpectrum";
			parameterNames [3] = "FrequencySelector";
			parameterNames [4] = "HigherFrequency";
			parameterNames [5] = "LowerFrequency";
            parameterNames[6] = "CPBBandwidth";
			indices = new int[] {
				selectedReductionParameter, selectedRefCurveReductionSpectrum
			};

			((CppControl)spectrum.GetParameterLabel(0)).Click += BAReductionParameterLabel_Click;
			((CppControl)spectrum.GetParameterLabel(1)).Click += BARefCurveReductionParameterLabel_Click;
		}

		/// <summary>
		/// Builds the two graph controllers directly instead of reading them from XML; graphNumber
		/// is post-incremented, so they get consecutive numbers.
		/// </summary>
		public BAResultSpectrumController (IModel model, CppControl parent, DynamicForm form, bool fixedBB, bool smileys, bool valueEdit) :
			base (model, parent, form, fixedBB, smileys, valueEdit)
		{
			this.spectrum.Bandwidth = CppSpectrumView.AllBandWidths.OneThird;
			this.spectrum.SetFreqWeights ("- - -", "- - -");
			tableType = CppTableView.SpectrumTableType.twoWithoutStatus;
			this.graphs.Add (new BAResultGraphController (model, parent, form, spectrum, this.graphNumber++));
			this.graphs.Add (new BAResultGraphController (model, parent, form, spectrum, this.graphNumber++));
			// Clears the broadband value and broadband cursor value of both graph slots.
			spectrum.ResetBroadBandValue (0, 0);
			spectrum.ResetBroadBandValue (1, 0);
			spectrum.ResetBroadBandCursorValue (0, 0);
			spectrum.ResetBroadBandCursorValue (1, 0);

			noOfParameters = 7;
			parameterNames = new string[noOfParameters];
			parameters = new IParameter[noOfParameters];
			parameterNames [0] = "DecimalPoint";
			parameterNames [1] = "SelectedReductionParameter";
			parameterNames [2] = "SelectedRefCurveReductionSpectrum";
			parameterNames [3] = "FrequencySelector";
			parameterNames [4] = "HigherFrequency";
			parameterNames [5] = "LowerFrequency";
            parameterNames[6] = "CPBBandwidth";

			((CppControl)spectrum.GetParameterLabel(0)).Click += BAReductionParameterLabel_Click;
			((CppControl)spectrum.GetParameterLabel(1)).Click += BARefCurveReductionParameterLabel_Click;
		}

		/// <summary>
		/// The casts require graphs[0] and graphs[1] to exist and to be BAResultGraphController
		/// instances. Initializing graph 0 also forces a refresh of SelectedReductionParameter.
		/// </summary>
		internal void Initialize (IModel model, int column, int row, int noOfDecimals)
		{
			base.Initialize (model, column, row, noOfDecimals, parameterGroups, selectionCollections, null, null);
			((BAResultGraphController)this.graphs [0]).Initialize (model, this.parameterGroups, 0);
			((BAResultGraphController)this.graphs [1]).Initialize (model, this.parameterGroups, 1);
		}

		protected override void Dispose (bool disposing)
		{
			if (!BAResultSpectrumControllerDisposed) {
				try {
					lock (this) {
						if (disposing) {
							// Dispose managed resources.
							((CppControl)spectrum.GetParameterLabel(0)).Click -= BAReductionParameterLabel_Click;
							((CppControl)spectrum.GetParameterLabel(1)).Click -= BARefCurveReductionParameterLabel_Click;
						}
					}
				} finally {
					// Call base class implementation
					base.Dispose (disposing);
					// Indicates that the object is disposed
					BAResultSpectrumControllerDisposed = true;
				}
			}
		}

		/// <summary>
		/// Stores parameters of the object in the XML structure
		/// </summary>
		public override void BKXmlSerialize (System.Xml.XmlTextWriter xmlTextWriter)
		{
			// Writes under the element name "Spectrum", the same name the XML constructor passes
			// to ParseObject.
			BKXmlSerialize (xmlTextWriter, "Spectrum", false);
		}
		#region Parsing
		protected override void ParseElement (BKXmlTextReader xmlReader)
		{
			string nodeName = xmlReader.Name;
			switch (nodeName) {
			case "Cursor":
				// Moves to the element's text node. The cursor frequency is mirrored into
				// FrequencySelector with the locale separator replaced by '.', and only when the
				// domain accepts it.
				xmlReader.Read ();
				if (xmlReader.NodeType == XmlNodeType.Text) {
					this.spectrum.CursorFrequency = xmlReader.Value;
					IPARAMETER parameter = GetParameter ("FrequencySelector");
					if (parameter.ValueDomain.Validate (this.spectrum.CursorFrequency.Replace (this.spectrum.Separator, "."))) {
						parameter.ValueString = this.spectrum.CursorFrequency.Replace (this.spectrum.Separator, ".");
					}
				}
				break;
			case "Graph":
				// Each "Graph" element adds one graph controller, numbered in order of appearance.
				this.graphs.Add (
					new BAResultGraphController (model, parent, form, this.parameterGroups, this.selectionCollections, xmlReader, spectrum,
						this.graphNumber++));
				break;
			default:
				// Other elements go to the base overload that takes the node name.
				ParseElement (xmlReader, nodeName);
				break;
			}
		}
		#endregion
		void BAReductionParameterLabel_Click (object sender, EventArgs e)
		{
			var label = (CppControl)sender;
			// Opens the enum choice for SelectedReductionParameter at the screen position of the
			// clicked label.
			HandleEnumSetup (label.GlobalLocation, parameters [selectedReductionParameter]);
		}
		void BARefCurveReductionParameterLabel_Click (object sender, EventArgs e)
		{
			var label = (CppControl)sender;
			// Same as above for SelectedRefCurveReductionSpectrum.
			HandleEnumSetup (label.GlobalLocation, parameters [selectedRefCurveReductionSpectrum]);
		}

		#region Parameter handling

		protected override void SelectedItem (bool ok)
		{
			// The base overload runs first. A cancelled choice ends here, and an X-axis choice is
			// fully handled by xAxisSelectedItem.
			SelectedItem (ok, 0);
			if (!ok) {
				return;
			}
			if (xAxisSelectedItem ()) {
				return; // does the selection of X-Axis, if
			}
			var selection = this.dropDownSelectedObject as string;
			if (selection == null) {
				return;
			}
			switch (selection) {
			case "Close":
				Closed ();
				break;
			// Table mode is given the two selection parameters as its selection collection.
			case "Table":
				Closed ();
				selectionCollections = new ArrayList(2);
				selectionCollections.Add ("SelectedReductionParameter");
				selectionCollections.Add ("SelectedRefCurveReductionSpectrum");
				TableEnter (false);
				break;
			default:
				// Any other string is taken as a y-axis command; AutoZoom and AutoScale also close
				// the child.
				this.spectrum.yAxisOperations (selection);
				if (selection == "AutoZoom" ||
				    selection == "AutoScale") {
					Closed (); // destroy child after any axes operation: Autozoom, AutoScale
				}
				break;
			}
			spectrum.Redraw ();
		}
		public override void DeConnect ()
		{
			Disconnect (this.indices);
		}
		/// <summary>
		/// The reconnecting flag stays set while the graphs and this controller reconnect, then the
		/// view is auto-zoomed once.
		/// </summary>
		public override void ReConnect ()
		{
			reconnecting = true;
			for (int i = 0; i < this.graphs.Count; i++) {
				((BAResultGraphController)this.graphs [i]).ReConnect ();
			}
			Connect (this.indices);
			this.spectrum.yAxisOperations ("AutoZoom");
			reconnecting = false;
		}
		public override void UpdateValue (int index)
		{
			IPARAMETER parameter = this.parameters [index];
			if (parameter == null) {
				return;
			}
			try {
				// Dispatch is by parameter name, not by index.
				switch (parameter.Name) {
				case "DecimalPoint":
					if (!parameter.Undefined) {
						this.spectrum.Separator = parameter.ValueString;
					}
					break;
				// The numeric value is read as a formula enum chosen by the BATask type. The
				// localized text comes from "BAFormulars." plus the enum member name. A task value
				// outside the three cases leaves the text empty.
				case "SelectedReductionParameter":
					var bATask = GetParameter ("BATask");
					var task = (BACalculation.SuppTask)bATask.Value;
					string text = "";
					switch (task) {
					case BACalculation.SuppTask.Airborne:
						var ba = (BACalculation.Airb_Formula)parameter.ValueInt32;
						text = model.Localization.GetString ("BAFormulars." + ba.ToString ());
						break;
					case BACalculation.SuppTask.Facade:
						var facade = (BACalculation.Facade_Formula)parameter.ValueInt32;
						text = model.Localization.GetString ("BAFormulars." + facade.ToString ());
						break;
					case BACalculation.SuppTask.Impact:
						var impact = (BACalculation.Impact_Formula)parameter.ValueInt32;
						text = model.Localization.GetString ("BAFormulars." + impact.ToString ());
						break;
					}
					((CppControl)spectrum.GetParameterLabel (0)).Text = text;
					// The same text becomes the LocalName of ReductionSpectrum, the parameter
					// graph 0 is bound to.
					var reductionSpectrum = GetParameter ("ReductionSpectrum");
					reductionSpectrum.LocalName = text;
					spectrum.yAxisOperations ("AutoZoom");
					break;
				case "SelectedRefCurveReductionSpectrum":
					// Value is cast to string and used as the suffix of the "BARefCurve."
					// localization key.
					text = model.Localization.GetString ("BARefCurve." + (string)parameter.Value);
					((CppControl)spectrum.GetParameterLabel(1)).Text = text;
					reductionSpectrum = GetParameter ("RefCurveReductionSpectrum");
					reductionSpectrum.LocalName = text;
					spectrum.yAxisOperations ("AutoZoom");
					break;
				// Searches the view's frequency names with ',' treated as '.', so "31,5" matches
				// "31.5". The index where the loop stops becomes the cursor; with no match that
				// index is strings.Length.
				case "FrequencySelector":
					var value = parameter.Value.ToString ();
					if (value != null) {
						var strings = this.spectrum.FrequencyNames ();
						int i = 0;
						for (; i < strings.Length; i++) {
							if (value.Replace (",", ".") == strings [i].ToString ().Replace (",", ".")) {
								break;
							}
						}
						this.spectrum.Cursor = i;
					}
					break;
				// Any change of the displayed frequency range or bandwidth makes graph 0 recompute
				// the x-axis adjustment from CPBLACZF and the display limits. A non-empty result
				// moves the cursor.
				case "HigherFrequency":
				case "LowerFrequency":
				case "CPBBandwidth":
					IPARAMETER param = GetParameter ("CPBLACZF");
					string adjust = ((BAResultGraphController)this.graphs [0]).XAxisAdjust (
						param, this.lowDispFreq, this.hghDispFreq);
					if (adjust != null && adjust != String.Empty) {
						this.spectrum.CursorFrequency = adjust;
					}
					break;
				}
			} catch {
				var message = "BAResultSpectrumController.UpdateValue: Parameter " + parameter.Name;
				DebugPrint.Trace (message, true);
				if (isDevelopmentBuild) {
					throw new InvalidOperationException (message);
				}
			}
		}
		#endregion

		/// <summary>
		/// Binds one graph slot of the shared spectrum view to a spectrum parameter, its cursor and
		/// optionally its status.
		/// </summary>
		protected class BAResultGraphController : BaseSpectrumController.BaseGraphController
		{
			public BAResultGraphController (IModel model, 
			                                object parent, 
			                                DynamicForm form,
		                                ArrayList parameterGroups, 
		                                ArrayList selectionCollections,
		                                BKXmlTextReader xmlReader,
		                                CppSpectrumView spectrum,
			                                int graphNumber) :
					base (model, parent, form, parameterGroups, selectionCollections, xmlReader, spectrum, graphNumber)
			{
				// Graph 0 binds the reduction spectrum plus its status, and statusIndex 2 matches
				// the status case in UpdateValue. Graph 1 binds only the reference curve and has
				// no status slot (-1). Other numbers keep the names from the base constructor.
				if (graphNumber == 0) {
					this.parameterNames = new string[2];
					this.parameterNames [0] = "ReductionSpectrum";
					this.parameterNames [1] = "ReductionSpectrumStatus";
					this.statusIndex = 2;
				}
				if (graphNumber == 1) {
					this.parameterNames = new string[1];
					this.parameterNames [0] = "RefCurveReductionSpectrum";
					this.statusIndex = -1;
				}
			}

			public BAResultGraphController (IModel model, 
			                                object parent, 
			                                DynamicForm form, 
			                                CppSpectrumView spectrum,
			                                int graphNumber) :
					base (model, parent, form, spectrum, graphNumber)
			{
				if (graphNumber == 0) {
					this.parameterNames = new string[2];
					this.parameterNames [0] = "ReductionSpectrum";
					this.parameterNames [1] = "ReductionSpectrumStatus";
					this.statusIndex = 2;
				}
				if (graphNumber == 1) {
					this.parameterNames = new string[1];
					this.parameterNames [0] = "RefCurveReductionSpectrum";
					this.statusIndex = -1;
				}
			}
			/// <summary>
			/// Drops any existing connection, then connects the first name. For graph 0, assigning
			/// SelectedReductionParameter its own value with AlwaysUpdate set makes the update fire
			/// even though the value is unchanged, so the label and LocalName get filled in.
			/// </summary>
			internal void Initialize (IModel model, ArrayList parameterGroups, int graphNumber)
			{
				if (connected) {
					Disconnect ();
					connected = false;
				}
				this.model = model;
				this.parameterGroups = parameterGroups;
				ConnectAllParameters (parameterNames [0]);
				if (graphNumber == 0) {
					IPARAMETER formulaSelector = model.SetupParameters ["SelectedReductionParameter"];
					int value = (int)formulaSelector.Value;
					formulaSelector.AlwaysUpdate = true;
					formulaSelector.Value = value; // Cause update of gui for spectrum
					formulaSelector.AlwaysUpdate = false;
				}
			}
			/// <summary>
			/// Nothing of its own to release; only forwards to the base class while not yet
			/// disposed.
			/// </summary>
			protected override void Dispose (bool disposing)
			{
				if (!this.disposed) {
					try {
						lock (this) {
						}
					} finally {
						// Call base class implementation
						base.Dispose (disposing);
					}
				}
			}
			/// <summary>
			/// Off connects the GUI placeholder parameter, which disables the graph; on connects
			/// RefCurveReductionSpectrum.
			/// </summary>
			public void RefCurveOn (bool onOff)
			{
				if (!onOff) {
					var list = new IPARAMETER[] { form.GUIParameters [noParameterName] };
					ConnectAllParameters (list[0].Name);
				} else {
					ConnectAllParameters ("RefCurveReductionSpectrum");
				}
			}
			protected override void ConnectAllParameters (string parameter)
			{
				// The graph is reset before rebinding. The placeholder parameter gets a single
				// slot and the graph is disabled. A real parameter fills slots 0 and 1 (curve and
				// cursor) and slot 2 with the parameter named by appending "Status". For example,
				// "RefCurveReductionSpectrum" pairs with "RefCurveReductionSpectrumStatus".
				ResetGraph ();
				IPARAMETER selected = GetParameter (parameter);
				if (selected.Name == noParameterName) {
					spectrum.DisableGraph (graphNumber);
					ConnectToParameter (new IPARAMETER[]{ selected });
				} else {
					spectrum.EnableGraph (graphNumber);
					ConnectToParameter (new IPARAMETER[]{ selected, selected, GetParameter (selected.Name + "Status") });
				}

			}
			/// <summary>
			/// Replays UpdateValue for every bound slot in index order, so the curve is drawn
			/// before its cursor and status.
			/// </summary>
			public void ReDraw ()
			{
				if (parameters != null) {
					for (int i = 0; i < parameters.Length; i++) {
						if (parameters [i] != null) {
							UpdateValue (i);
						}
					}
				}
			}
			/// <summary>
			/// Name changes are deliberately not shown by this graph.
			/// </summary>
			public override void UpdateName (int index)
			{
			}
			public override void UpdateValue (int index)
			{
				IPARAMETER parameter = parameters [index];
				string s;
				StatusCategory[] rTStatus;
				try {
					switch (index) {
					// Slot 0 first applies any x-axis cursor adjustment. It then draws the curve
					// from a short[] value, or clears it when the parameter is missing, undefined
					// or disabled.
					case 0:
						s = XAxisAdjust (parameter, null, null);
						if (s != null && s != String.Empty) {
							spectrum.CursorFrequency = s;
						}
						if (parameter != null && !parameter.Undefined && parameter.Enabled) {
							spectrum.SetDrawCurve (true, (short[])parameter.Value, graphNumber);
						} else {
							spectrum.ResetSpectrumValues (graphNumber);
						}
						break;
					case 1:
						if (parameter != null && !parameter.Undefined && parameter.Enabled) {
							spectrum.SetSpectrumCursorValue ((short[])parameter.Value, graphNumber);
						} else {
							spectrum.ResetCursorValues (graphNumber);
						}
						break;
					case 2:
						if (parameter != null && !parameter.Undefined && parameter.Enabled) {
							rTStatus = EvaluateRTStatus (parameter);
							spectrum.SetSpectrumStatusValue (rTStatus, graphNumber);
						} else {
							spectrum.ResetStatusValues (graphNumber);
						}
						// The cursor value is refreshed after every status change so that it
						// matches the new status.
						UpdateValue (1);
						break;
					}
				} catch {
					var message = "BAResultGraphController.UpdateValue: Parameter " + parameter.Name;
					DebugPrint.Trace (message, true);
					if (isDevelopmentBuild) {
						throw new InvalidOperationException (message);
					}
				}

			}
			#region Parsing
			/// <summary>
			/// "Parameter" text replaces the bound names with that single name. "ParameterGroup"
			/// selects the collection with the matching name and marks it in use; if several
			/// collections match, the last one wins. Other tags are discarded.
			/// </summary>
			protected override void ParseElement (BKXmlTextReader xmlReader)
			{
				string nodeName = xmlReader.Name;
				switch (nodeName) {
				case "Parameter":
					xmlReader.Read ();
					if (xmlReader.NodeType == XmlNodeType.Text) {
						this.parameterNames = new string[1];
						this.parameterNames [0] = xmlReader.Value;
					}
					break;
				case "ParameterGroup":
					xmlReader.Read ();
					if (xmlReader.NodeType == XmlNodeType.Text) {
						this.groupName = xmlReader.Value;
						for (int i = 0; i < this.parameterGroups.Count; i++) {
							if (((UserInterfaceParameterCollection)this.parameterGroups [i]).Name == this.groupName) {
								this.availableParameters = (UserInterfaceParameterCollection)this.parameterGroups [i];
								this.availableParameters.InUse = true;
							}
						}
					}
					break;
				default:
					DiscardTag (xmlReader, nodeName);
					break;
				}
			}
			#endregion
		}
	}	//End Class
}// end of namespace
