/*
 * Builds and runs a settings page that lists the transducers in the persistent transducer database
 * as a tree. Each transducer gets a node, and valid transducers get leaves of locally created
 * parameters plus a calibration-history link. Parameters are stored in a hashtable keyed by
 * transducer Id plus parameter name. Their AfterChange handler redraws the leaf and writes the
 * edited value back into the transducer, and database change events copy transducer values back
 * into the parameters. A status panel shows the current transducer, input socket and channel, and
 * its buttons open drop-downs that add, delete or switch transducers. The page hooks model events
 * in Connect and the constructor and unhooks them in Disconnect and Dispose.
 */
namespace PRIROLOR.BasicEnv.Application {
	using System;
	using System.Collections;
	using System.Reflection;
	using System.Xml;
	using System.Drawing;

	using PRIROLOR.Platform.Utility;

	using PRIROLOR.BasicEnv.Presentation;
	using PRIROLOR.BasicEnv.Hardware;

	public class TransducersViewController : ViewController
	{
		#region Nested Types

		/// <summary>
		/// Attached to each parameter leaf as its user object. The leaf-click handler reads only
		/// the parameter back from it to decide which editor to open. Calibration-history leaves
		/// carry the transducer itself instead, which is how the two kinds of click are told apart.
		/// </summary>
		private struct TreeViewUserObject {
			public IParameter parameter;
			public string transducerId;
			public string modelParameterName;

			public TreeViewUserObject(IParameter parameter, string transducerId, string modelParameterName)
			{
				this.parameter = parameter;
				this.transducerId = transducerId;
				this.modelParameterName = modelParameterName;
			}
		}

		/// <summary>
		/// Records which drop-down or setup list is open, so the shared SelectedItem callback knows
		/// whether to confirm a delete or an add. It is reset to None after each selection.
		/// </summary>
		enum DropDowns {
			DeleteTransducer = 0,
			CurrentTransducer = 1,
			Input = 2,
			None = 3,
			AddTransducer = 4,
			Channel = 5
		}
		#endregion

	#region Data Members

		/// <summary>
		/// Holds one node per listed transducer. Nodes are looked up by transducer Id, never by
		/// database index, because temporary and filtered-out transducers have no node.
		/// </summary>
		private CppTreeView2 myTreeView;

		/// <summary>
		/// Maps transducer Id + parameter name to the local IParameter; for example, Id "abc" gives
		/// the key "abcTransducerName". Some parameters are stored here even when no leaf is shown
		/// for them (such as TransducerIsFreeField on an accelerometer), so that UpdateEnabled and
		/// TransducerChanged always find their keys.
		/// </summary>
		private Hashtable myParameters = new Hashtable();

		private IParameter myParameterPartMicrophoneTypeCh1;
		private IParameter myParameterPartMicrophoneTypeCh2;

		private IParameter myParameterMicrophoneTypeCh1;
		private IParameter myParameterMicrophoneTypeCh2;

		private CppTransducerStatusPanel myStatusPanel;

		private TransducersPageController myPageController;

		// Create a list of controllers connected to a model
		private ArrayList myLinkControllers = new ArrayList();
		// Contains a reference to the TransducerDatabase instance
		private IPersistentDataTransducerDatabase myDatabase;

		/// <summary>
		/// Set just before a drop-down is shown and read in SelectedItem.
		/// </summary>
		private DropDowns currentDropDown = DropDowns.None;

		/// <summary>
		/// Transducer chosen in the delete drop-down. It is kept here until the Yes/No confirmation
		/// arrives in OnDeleteTransducer.
		/// </summary>
		private IPersistentDataTransducer deleteTransducer;
		/// <summary>
		/// Parameter being edited through the on-screen keyboard. KeyBoardInputPanelClosed reads it
		/// to check length limits and to dispatch the new text.
		/// </summary>
		private IParameter keyBoardParameter;
		/// <summary>
		/// At most one of these three flags is set, by the instrument-type switch in the
		/// constructor. Many later branches choose value lists, leaves and leaf positions by these
		/// flags.
		/// </summary>
		private bool instrumentIsFull = false;
		private bool instrumentIsLight = false;
		private bool instrumentIsMatron = false;

		#endregion

		/// <summary>
		/// Creates every per-channel helper parameter and the tree, then adds a node for each
		/// eligible transducer. The instrument flags must be settled first, because the microphone
		/// lists, the node filter and AddTransducer all read them.
		/// </summary>
		public TransducersViewController(
			IModel model, DynamicForm parent,
			CppTransducerStatusPanel statusPanel, TransducersPageController pageController, string type)
			: base(model, parent)
		{
			NoOfDecimals = 4;

			myPageController = pageController;
			myStatusPanel = statusPanel;
			cppControls.Add(statusPanel);
			instrumentIsFull = false;
			instrumentIsLight = false;
			instrumentIsMatron = false;
			// Type2250, Type2270 and TypeUnknown count as full instruments. Only Type2270 shows
			// the channel selector on the status panel.
			if (null != this.model) {
				switch (this.model.InstrumentType)
				{
					case InstrumentTypes.Type2250:
						myStatusPanel.channel.Visible = false;
						instrumentIsFull = true;
						break;
					case InstrumentTypes.Type2270:
						myStatusPanel.channel.Visible = true;
						instrumentIsFull = true;
						break;
					case InstrumentTypes.TypeUnknown:
						myStatusPanel.channel.Visible = false;
						instrumentIsFull = true;
						break;
					case InstrumentTypes.Type2250Light:
						myStatusPanel.channel.Visible = false;
						instrumentIsLight = true;
						break;
					case InstrumentTypes.Type2250MatronLight:
						myStatusPanel.channel.Visible = false;
						instrumentIsMatron = true;
						break;
					default:
						break;
				}
			}

			// The part lists are the same for every instrument type. The normal lists below
			// differ: full instruments get ten entries, Light G3 and later six, older Light and
			// Matron four.
			myParameterPartMicrophoneTypeCh1 = ParameterFactory.CreateScalarParameter(
				"MicrophoneType" + Model.ChannelName(TChannels.Ch1),
				ParameterDataType.Enum,
				new object[] {
								 MicrophoneType.Unknown, MicrophoneType.M4181, MicrophoneType.M4939, MicrophoneType.M4197
							 });
			myParameterPartMicrophoneTypeCh1.AfterChange += new ParameterEventHandler(myParameterMicrophoneTypeAfterChangeHandler);
			model.Localization.Localize(myParameterPartMicrophoneTypeCh1, "MicrophoneType");

			myParameterPartMicrophoneTypeCh2 = ParameterFactory.CreateScalarParameter(
				"MicrophoneType" + Model.ChannelName(TChannels.Ch2),
				ParameterDataType.Enum,
				new object[] {
								 MicrophoneType.Unknown, MicrophoneType.M4181, MicrophoneType.M4939, MicrophoneType.M4197
							 });
			myParameterPartMicrophoneTypeCh2.AfterChange += new ParameterEventHandler(myParameterMicrophoneTypeAfterChangeHandler);
			model.Localization.Localize(myParameterPartMicrophoneTypeCh2, "MicrophoneType");

			if (instrumentIsFull) {
				myParameterMicrophoneTypeCh1 = ParameterFactory.CreateScalarParameter(
					"MicrophoneType" + Model.ChannelName(TChannels.Ch1),
					ParameterDataType.Enum,
					new object[] {
									 MicrophoneType.Unknown, MicrophoneType.M4189, MicrophoneType.M4191, MicrophoneType.M4193,
									 MicrophoneType.M49520, MicrophoneType.M495290, MicrophoneType.M4950, MicrophoneType.M4190, MicrophoneType.M4184A0,
									 MicrophoneType.M4197
								 });
				myParameterMicrophoneTypeCh2 = ParameterFactory.CreateScalarParameter(
					"MicrophoneType" + Model.ChannelName(TChannels.Ch2),
					ParameterDataType.Enum,
					new object[] {
									 MicrophoneType.Unknown, MicrophoneType.M4189, MicrophoneType.M4191, MicrophoneType.M4193,
									 MicrophoneType.M49520, MicrophoneType.M495290, MicrophoneType.M4950, MicrophoneType.M4190, MicrophoneType.M4184A0,
									 MicrophoneType.M4197
								 });
			} else if (instrumentIsLight) {
				if (model.SlmGeneration >= SlmGeneration.G3) {
					myParameterMicrophoneTypeCh1 = ParameterFactory.CreateScalarParameter(
						"MicrophoneType" + Model.ChannelName(TChannels.Ch1),
						ParameterDataType.Enum,
						new object[] {
										 MicrophoneType.Unknown, MicrophoneType.M4939, MicrophoneType.M4181, MicrophoneType.M4184A90, MicrophoneType.M4189,
										 MicrophoneType.M4197
									 });
					myParameterMicrophoneTypeCh2 = ParameterFactory.CreateScalarParameter(
						"MicrophoneType" + Model.ChannelName(TChannels.Ch2),
						ParameterDataType.Enum,
						new object[] {
										 MicrophoneType.Unknown, MicrophoneType.M4939, MicrophoneType.M4181, MicrophoneType.M4184A90, MicrophoneType.M4189,
										 MicrophoneType.M4197
									 });
				}
				else {
					myParameterMicrophoneTypeCh1 = ParameterFactory.CreateScalarParameter(
						"MicrophoneType" + Model.ChannelName(TChannels.Ch1),
						ParameterDataType.Enum,
						new object[] {
										 MicrophoneType.Unknown, MicrophoneType.M4939, MicrophoneType.M4181, MicrophoneType.M4184A90
									 });
					myParameterMicrophoneTypeCh2 = ParameterFactory.CreateScalarParameter(
						"MicrophoneType" + Model.ChannelName(TChannels.Ch2),
						ParameterDataType.Enum,
						new object[] {
										 MicrophoneType.Unknown, MicrophoneType.M4939, MicrophoneType.M4181, MicrophoneType.M4184A90
									 });
				}
			} else if (instrumentIsMatron) {
				myParameterMicrophoneTypeCh1 = ParameterFactory.CreateScalarParameter(
					"MicrophoneType" + Model.ChannelName(TChannels.Ch1),
					ParameterDataType.Enum,
					new object[] {
										 MicrophoneType.Unknown, MicrophoneType.M4939, MicrophoneType.M4181, MicrophoneType.M4184A90
									 });
				myParameterMicrophoneTypeCh2 = ParameterFactory.CreateScalarParameter(
					"MicrophoneType" + Model.ChannelName(TChannels.Ch2),
					ParameterDataType.Enum,
					new object[] {
										 MicrophoneType.Unknown, MicrophoneType.M4939, MicrophoneType.M4181, MicrophoneType.M4184A90
									 });


			}



			myParameterMicrophoneTypeCh1.AfterChange += new ParameterEventHandler(myParameterMicrophoneTypeAfterChangeHandler);
			model.Localization.Localize(myParameterMicrophoneTypeCh1, "MicrophoneType");
			myParameterMicrophoneTypeCh2.AfterChange += new ParameterEventHandler(myParameterMicrophoneTypeAfterChangeHandler);
			model.Localization.Localize(myParameterMicrophoneTypeCh2, "MicrophoneType");

			// Enhance controller
			//
			// Set the size of the panel.
			theViewPanel.HeightWidth(240, 240);
			// Position it under the top dialog box.
			theViewPanel.Location = new Point(0, 60);

			#region TreeView Panel
			// The tree fills the panel width minus 15 pixels, which leaves room for a scroll bar,
			// and is registered with the panel's control list so styling and disposal reach it.
			TabbedView = false;

			// Add the tree view.
			this.myTreeView = new CppTreeView2(theViewPanel);
			myTreeView.Location = new Point(0, 0);
			myTreeView.Size = new Size(theViewPanel.Width - 15, 0);
			myTreeView.Row = 3;
			myTreeView.Column = 0;
			myTreeView.LeafClick += new EventHandler(myTreeView_LeafClick);
			myTreeView.HeightWidth(240, 225);
			myTreeView.ElementClass = ElementClass.TreeView;
			theViewPanel.CppControls.Add(myTreeView);
			#endregion

			// Help topics are only assigned for the "Standard" page type; other types keep the
			// inherited help.
			if (type == "Standard") {
				switch (this.model.InstrumentType) {
					case InstrumentTypes.Type2270:
						this.LocalHelp = "Help2270.Transducers";
						break;
					case InstrumentTypes.Type2250:
						this.LocalHelp = "Help.Transducers";
						break;
					case InstrumentTypes.Type2250Light:
						this.LocalHelp = "HelpLight.Transducers";
						break;
					case InstrumentTypes.Type2250MatronLight:
						this.LocalHelp = "HelpMatronLight.Transducers";
						break;
					default:
						break;
				}

			}



			// The database reference is kept for later node building, Localize and new
			// transducers.
			myDatabase = model.PersistentData.TransducerDatabase;

			int count = myDatabase.Transducers.Count;
			int nodeIndex = 0;

			// Changing the physical unit system relabels accelerometer sensitivities between SI
			// and US/UK output units.
			IParameter module = model.SystemParameters["PhysicalUnit"];
			if (null != module) {
				module.AfterChange += new ParameterEventHandler(physicalUnitparameter_AfterChange);
			}

			// Only the first 20 database entries are considered. This matches the 20-transducer
			// ceiling enforced when adding, and Localize scans the same range.
			for (int i = 0; i < count && i < 20; i++) {
				IPersistentDataTransducer checkTransducer = myDatabase.Transducers[i];

				// Temporary transducers never get a node.
				if (false == myDatabase.Transducers[i].IsTemporaryTransducer) {
					// Accelerometers are always listed. On Light and Matron instruments,
					// microphones are listed only when their type is one of the six shown, or when
					// the entry is a direct transducer. Full instruments list every non-temporary
					// entry.
					if (myDatabase.Transducers[i].Family == Hardware.FamilyEnum.Accelerometer) {
						AddTransducer(myDatabase.Transducers[i], nodeIndex++);
					}
					else if (instrumentIsLight || instrumentIsMatron) {
						if (checkTransducer is IPersistentDataMicrophoneTransducer
							&& (((IPersistentDataMicrophoneTransducer)checkTransducer).MicrophoneType == MicrophoneType.M4939
							|| ((IPersistentDataMicrophoneTransducer)checkTransducer).MicrophoneType == MicrophoneType.M4181
							|| ((IPersistentDataMicrophoneTransducer)checkTransducer).MicrophoneType == MicrophoneType.M4184A90
							|| ((IPersistentDataMicrophoneTransducer)checkTransducer).MicrophoneType == MicrophoneType.M4189
							|| ((IPersistentDataMicrophoneTransducer)checkTransducer).MicrophoneType == MicrophoneType.M4197
							|| ((IPersistentDataMicrophoneTransducer)checkTransducer).MicrophoneType == MicrophoneType.Unknown)
							|| checkTransducer is IPersistentDataDirectTransducer) {

							AddTransducer(checkTransducer, nodeIndex++);
						}
					}
					else {
						AddTransducer(checkTransducer, nodeIndex++);
					}
				}
			}


			// The tree is the scrollable element of this page, and active-element navigation
			// starts on the title panel's return button.
			Scrollable = myTreeView;

			InitActiveElementManager();
			activeElementManager.SetActive(form.TitlePanel.ReturnButton);

			// Set styles for all controls
			StyleManager.theManager.UpdateStyle(theViewPanel.CppControls);

			// Localizing the controller itself runs the Localize override below, which fills in
			// the calibration-link text and invalid-node labels.
			model.Localization.Localize(this, "");

			model.CultureChanged += new CultureEventHandler(Model_CultureChanged);

			// The page stays hidden until OnEnter.
			Visible = false;
			Controller.viewName = "";

		}

		#region Connections

		/// <summary>
		/// Subscribes to database changes and, for both channels, to the Input and TransducerId
		/// parameters and the channel-used parameter. Disconnect removes exactly the same set.
		/// </summary>
		public override void Connect()
		{
			base.Connect();

			model.PersistentData.Changed += new PersistentDataChangedEventHandler(PersistentData_Changed);

			// Loops i = 0 and 1, cast to TChannels, so it relies on Ch1 and Ch2 having those
			// values.
			for (int i = 0; i < 2; i++) {
				String strChannel = Model.ChannelName((TChannels)i);

				IParameter inputParameter = model.SetupParameters["Input" + strChannel];

				if (inputParameter != null) {
					inputParameter.AfterChange += new ParameterEventHandler(input_AfterChange);
				}

				// TransducerId parameters are used without a null check, unlike Input; both
				// channels are expected to have one.
				IParameter transducerNoParam = model.SystemParameters["TransducerId" + strChannel];
				transducerNoParam.AfterChange += new ParameterEventHandler(TransducerId_AfterChange);
			}

			IParameter channel = model.SystemParameters["TransducerChannelUsed"];

			if (null != channel) {
				channel.AfterChange += new ParameterEventHandler(channel_AfterChange);
			}
		}

		public override void Disconnect()
		{
			base.Disconnect();

			model.PersistentData.Changed -= new PersistentDataChangedEventHandler(PersistentData_Changed);

			for (int i = 0; i < 2; i++) {
				String strChannel = Model.ChannelName((TChannels)i);

				// Input
				IParameter inputParameter = model.SetupParameters["Input" + strChannel];

				if (inputParameter != null) {
					inputParameter.AfterChange -= new ParameterEventHandler(input_AfterChange);
				}

				IParameter transducerNoParam = model.SystemParameters["TransducerId" + strChannel];
				transducerNoParam.AfterChange -= new ParameterEventHandler(TransducerId_AfterChange);
			}

			IParameter channel = model.SystemParameters["TransducerChannelUsed"];

			if (null != channel) {
				channel.AfterChange -= new ParameterEventHandler(channel_AfterChange);
			}
		}


		#endregion


		/// <summary>
		/// Relabels the calibration-history link leaf of each transducer, and appends the invalid
		/// marker to invalid transducers' node text. It returns true on every path.
		/// </summary>
		public override bool Localize(ILocalizationManager lm, System.Reflection.Assembly assembly, string contextName, string componentName)
		{
			int fieldNr = 0;
			if (myDatabase == null || myTreeView == null) {
				return true;
			}
			for (int i = 0; i < myDatabase.Transducers.Count && i < 20; i++) {

				// fieldNr is the leaf index of the link, equal to the number of parameter leaves
				// AddTransducer creates before it. Example, full-instrument microphone: leaves 0
				// to 3 are serial, name, description and preamp; 4 is the type; 5 is sensitivity;
				// 6 to 9 follow; so the link is at 10. A full-instrument accelerometer has type 4,
				// sensitivity 5, CCLD 6 and weight 7, so its link is at 8.
				switch (myDatabase.Transducers[i].Family) {
					case Hardware.FamilyEnum.Accelerometer:
						if (instrumentIsFull) {
							fieldNr = 8;
						} else {

							fieldNr = 6;
						}
						break;
					case Hardware.FamilyEnum.Microphone:
						if (instrumentIsFull) {
							fieldNr = 10;
						} else if (instrumentIsLight && model.SlmGeneration >= SlmGeneration.G3) {
							fieldNr = 9;
						} else {
							fieldNr = 8;
						}
						break;
					case Hardware.FamilyEnum.Auxiliary:
						if (instrumentIsFull) {
							fieldNr = 6;
						}
						else {
							fieldNr = 5;
						}
						break;
				}
				// Only transducers that got parameter leaves have a link; their node is looked up
				// by Id.
				if (myParameters.ContainsKey(myDatabase.Transducers[i].Id + "TransducerSerialNo")) {
					myTreeView.SetLeafText(
						myTreeView.GetNodeIndex(myDatabase.Transducers[i].Id), fieldNr, "",
									model.Localization.GetString("GUI.Transducers.CalibrationHistoryLink"));
				}

				// An invalid transducer gets a node but no parameter leaves, so only its node text
				// needs the marker.
				if (false == myDatabase.Transducers[i].IsValid) {

					//not a very fast way to find the node index, but it is
					//an exceptional case that a transducer is invalid
					myTreeView.SetNodeText(
						myTreeView.GetNodeIndex(myDatabase.Transducers[i].Id),
						myDatabase.Transducers[i].FriendlyName + ": " + model.Localization.GetString("GUI.Transducers.IsInvalid"),
						"");
				}
			}
			return true;
		}

		#region Dispose
		/// <summary>
		/// Runs only once, because the disposed flag is checked. The lock serialises concurrent
		/// Dispose calls on this instance, and the finally block makes sure the base class is
		/// always disposed, even if unhooking throws.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposed == false) {
				try {
					lock (this) {

						if (disposing) {

							myTreeView.LeafClick -= new EventHandler(myTreeView_LeafClick);

							myStatusPanel.NewButtonClick -= new EventHandler(myStatusPanel_NewButtonClick);
							myStatusPanel.DeleteButtonClick -= new EventHandler(myStatusPanel_DeleteButtonClick);
							myStatusPanel.CurrentClick -= new EventHandler(myStatusPanel_CurrentClick);
							myStatusPanel.InputClick -= new EventHandler(myStatusPanel_InputClick);
							myStatusPanel.ChannelClick -= new EventHandler(myStatusPanel_ChannelClick);

							myParameterMicrophoneTypeCh1.AfterChange -= new ParameterEventHandler(myParameterMicrophoneTypeAfterChangeHandler);
							myParameterMicrophoneTypeCh2.AfterChange -= new ParameterEventHandler(myParameterMicrophoneTypeAfterChangeHandler);

							myParameterPartMicrophoneTypeCh1.AfterChange -= new ParameterEventHandler(myParameterMicrophoneTypeAfterChangeHandler);
							myParameterPartMicrophoneTypeCh2.AfterChange -= new ParameterEventHandler(myParameterMicrophoneTypeAfterChangeHandler);

							model.Localization.RemoveAutoLocalization(myParameterMicrophoneTypeCh1,
											   "TransducerParameterGroup.MicrophoneTypeName");
							model.Localization.RemoveAutoLocalization(myParameterMicrophoneTypeCh2,
											   "TransducerParameterGroup.MicrophoneTypeName");
							model.Localization.RemoveAutoLocalization(myParameterPartMicrophoneTypeCh1,
											   "MicrophoneType");
							model.Localization.RemoveAutoLocalization(myParameterPartMicrophoneTypeCh2,
											   "MicrophoneType");

							model.Localization.RemoveAutoLocalization(this,
											   "");

							model.CultureChanged -= new CultureEventHandler(Model_CultureChanged);

							// Passes false so the hashtable is not changed while being enumerated.
							// It is cleared in one step afterwards.
							foreach (DictionaryEntry entry in myParameters) {
								RemoveParameter((IParameter)entry.Value, (string)entry.Key, false);
							}
							myParameters.Clear();

							for (int i = 0; i < 2; i++) {
								String strChannel = Model.ChannelName((TChannels)i);
								IParameter transducerNoParam = model.SystemParameters["TransducerId" + strChannel];
								transducerNoParam.AfterChange -= new ParameterEventHandler(TransducerId_AfterChange);
								IParameter inputParameter = model.SetupParameters["Input" + strChannel];

								if (inputParameter != null) {
									inputParameter.AfterChange -= new ParameterEventHandler(input_AfterChange);
								}
							}

							IParameter channel = model.SystemParameters["TransducerChannelUsed"];

							if (null != channel) {
								channel.AfterChange -= new ParameterEventHandler(channel_AfterChange);
							}

							IParameter module = model.SystemParameters["PhysicalUnit"];

							if (null != module) {
								module.AfterChange -= new ParameterEventHandler(physicalUnitparameter_AfterChange);
							}


							model.PersistentData.Changed -= new PersistentDataChangedEventHandler(PersistentData_Changed);

							// The tree is taken out of the panel's control list before being
							// disposed, so the panel no longer refers to a disposed control.
							theViewPanel.CppControls.Remove(myTreeView);
							myTreeView.Dispose();

						}
					}
				}
				finally {
					base.Dispose(disposing);
				}
			}
		}
		#endregion

		#region TreeView Panel

		/// <summary>
		/// Unhooks both change handlers and removes the automatic localization set up in
		/// AddTransducer. A null parameter, as happens for a key never added, is ignored.
		/// </summary>
		private void RemoveParameter(IParameter myParameter, string key, bool removeFromCollection)
		{
			if (myParameter == null) {
				return;
			}
			myParameter.AfterChange -= new ParameterEventHandler(myParameter_AfterChange);
			myParameter.BeforeChange -= new ParameterBeforeChangeEventHandler(myParameter_BeforeChange);

			if (removeFromCollection) {
				myParameters.Remove(key);
			}

			// The localization key is the parameter name, matching the Localize call in
			// AddTransducer.
			model.Localization.RemoveAutoLocalization(myParameter, myParameter.Name);

		}

		/// <summary>
		/// Deletes a transducer from the tree and asks for it to be deleted from the database,
		/// unless it is in use. The channel setting decides which current transducers are compared:
		/// one channel, or both.
		/// </summary>
		private void RemoveTransducer(IPersistentDataTransducer myTransducer)
		{
			ChannelUsed channel = (ChannelUsed)model.SetupParameters["ChannelUsed"].Value;
			bool currentTransducer = false;
			switch (channel) {
				case ChannelUsed.Channel1:
					// A transducer counts as current if it is the channel's current object or if
					// its Id equals that object's NotTemporaryTransducerId, so a temporary working
					// copy still protects its original.
					if (myTransducer == model.GetCurrentTransducer(TChannels.Ch1)
						|| (myTransducer.Id == model.GetCurrentTransducer(TChannels.Ch1).NotTemporaryTransducerId)) {
						currentTransducer = true;
					}
					break;
				case ChannelUsed.Channel2:
					if (myTransducer == model.GetCurrentTransducer(TChannels.Ch2)
						|| (myTransducer.Id == model.GetCurrentTransducer(TChannels.Ch2).NotTemporaryTransducerId)) {
						currentTransducer = true;
					}
					break;
				case ChannelUsed.BothChannels:
					if (myTransducer == model.GetCurrentTransducer(TChannels.Ch1)
						|| (myTransducer.Id == model.GetCurrentTransducer(TChannels.Ch1).NotTemporaryTransducerId))
					{
						currentTransducer = true;
					}
					if (myTransducer == model.GetCurrentTransducer(TChannels.Ch2)
						|| (myTransducer.Id == model.GetCurrentTransducer(TChannels.Ch2).NotTemporaryTransducerId))
					{
						currentTransducer = true;
					}
					break;
				default:
					break;
			}


			// A current transducer is never deleted; the user only gets a warning, and the tree
			// and database stay untouched.
			if (currentTransducer) {

				ShowMessageBox(
				   model.Localization.GetString("GUI.Transducers.DeleteCurrentReject"),
				   PopUpButtons.Ok,
				   PopUpSeverity.Warning,
				   null);
				return;

			}

			// The node to delete is looked up by Id: not every transducer before it got a node,
			// so its index is not the transducer index.
			int nodeIndex = myTreeView.GetNodeIndex(myTransducer.Id);
			myTreeView.RemoveNode(nodeIndex);
			// Only valid transducers got parameters in AddTransducer, so the keys are only removed
			// for them. The optional keys follow the same instrument conditions used when they
			// were added.
			if (myTransducer.IsValid) {
				string strKey;

				strKey = myTransducer.Id + "TransducerSerialNo";
				RemoveParameter((IParameter)myParameters[strKey], strKey,
							  true);

				strKey = myTransducer.Id + "TransducerName";
				RemoveParameter((IParameter)myParameters[strKey], strKey,
							  true);


				strKey = myTransducer.Id + "TransducerDescription";
				RemoveParameter((IParameter)myParameters[strKey], strKey,
							  true);

				strKey = myTransducer.Id + "TransducerPreampSerialNo";
				RemoveParameter((IParameter)myParameters[strKey], strKey,
							  true);

				strKey = myTransducer.Id + "TransducerNominalSensitivity";
				RemoveParameter((IParameter)myParameters[strKey], strKey,
							  true);

				if (instrumentIsFull || model.SlmGeneration >= SlmGeneration.G3) {
					strKey = myTransducer.Id + "TransducerUsePolarizationVoltage";
					RemoveParameter((IParameter)myParameters[strKey], strKey,
										  true);
				}

				strKey = myTransducer.Id + "TransducerIsFreeField";
				RemoveParameter((IParameter)myParameters[strKey], strKey,
								  true);

				strKey = myTransducer.Id + "TransducerCapacitance";
				RemoveParameter((IParameter)myParameters[strKey], strKey,
								  true);
				if (instrumentIsFull) {
					strKey = myTransducer.Id + "TransducerIsCCLDPowered";
					RemoveParameter((IParameter)myParameters[strKey],
								  strKey, true);
				}
				if (instrumentIsFull) {
					strKey = myTransducer.Id + "TransducerWeight";
					RemoveParameter((IParameter)myParameters[strKey],
								  strKey, true);
				}

				if (myTransducer.Family == Hardware.FamilyEnum.Microphone) {
					strKey = myTransducer.Id + "MicrophoneType";
					RemoveParameter((IParameter)myParameters[strKey],
								  strKey, true);



				}
				else if (myTransducer.Family == Hardware.FamilyEnum.Accelerometer) {
					strKey = myTransducer.Id + "AccelerometerType";
					RemoveParameter((IParameter)myParameters[strKey],
								  strKey, true);

				}

				strKey = myTransducer.Id + "TransducerFamily";
				RemoveParameter((IParameter)myParameters[strKey],
							  strKey, true);
			}
			// Use the Dispatcher to ensure Ordered transfer of transducer data to the cpp database

			form.Dispatcher.PutCommand("DeleteTransducer", myTransducer.Id, true);
		}

		/// <summary>
		/// Adds one node for the transducer and, when it is valid, one leaf per parameter in a
		/// fixed order, then the calibration link. nodeIndex must be the tree position of the node
		/// being added, because it marks the link leaf. leafNo counts the shown leaves so that the
		/// link lands at the index Localize later recomputes.
		/// </summary>
		private void AddTransducer(IPersistentDataTransducer myTransducer, int nodeIndex)
		{
			bool valid = myTransducer.IsValid;
			string nodeString = myTransducer.FriendlyName;

			if (!valid) {
				nodeString += ": " + model.Localization.GetString("GUI.Transducers.IsInvalid");
			}

			// The node's tag is the transducer Id; every later GetNodeIndex lookup relies on it.
			myTreeView.AddNode(nodeString, myTransducer.Id);

			if (valid) {
				// Add all parameters for a transducer

				int leafNo = 0;
				// Each parameter follows the same order: create, store under Id + name, localize,
				// set Owner to the transducer, load its value, hook handlers, then add a leaf.
				// Owner is what the change handlers use to find the transducer again.
				IParameter myParameter = ParameterFactory.CreateScalarParameter("TransducerSerialNo",
													 ParameterDataType.String);
				myParameters.Add(myTransducer.Id + myParameter.Name,
								  myParameter);

				model.Localization.Localize(myParameter, myParameter.Name);
				myParameter.Owner = myTransducer;
				myParameter.Value = myTransducer.SerialNo;
				myParameter.AfterChange += new ParameterEventHandler(myParameter_AfterChange);
				myParameter.BeforeChange += new ParameterBeforeChangeEventHandler(myParameter_BeforeChange);


				myTreeView.AddLeaf(
					myParameter.LocalName,
					myParameter.Text(),
					new TreeViewUserObject(myParameter, myTransducer.Id, "TransducerSerialNo"),
					myParameter.Name);
				leafNo++;


				myParameter = ParameterFactory.CreateScalarParameter("TransducerName",
													 ParameterDataType.String);
				myParameters.Add(myTransducer.Id + myParameter.Name,
								  myParameter);

				model.Localization.Localize(myParameter, myParameter.Name);
				myParameter.Owner = myTransducer;
				myParameter.Value = myTransducer.Name;
				myParameter.AfterChange += new ParameterEventHandler(myParameter_AfterChange);
				myParameter.BeforeChange += new ParameterBeforeChangeEventHandler(myParameter_BeforeChange);

				myTreeView.AddLeaf(
					myParameter.LocalName,
					myParameter.Text(),
					new TreeViewUserObject(myParameter, myTransducer.Id, "TransducerName"),
					myParameter.Name);
				leafNo++;

				myParameter = ParameterFactory.CreateScalarParameter("TransducerDescription",
													 ParameterDataType.String);
				myParameters.Add(myTransducer.Id + myParameter.Name,
								  myParameter);

				model.Localization.Localize(myParameter, myParameter.Name);
				myParameter.Owner = myTransducer;
				myParameter.Value = myTransducer.Description;
				myParameter.AfterChange += new ParameterEventHandler(myParameter_AfterChange);
				myParameter.BeforeChange += new ParameterBeforeChangeEventHandler(myParameter_BeforeChange);

				myTreeView.AddLeaf(
					myParameter.LocalName,
					myParameter.Text(),
					new TreeViewUserObject(myParameter, myTransducer.Id, "TransducerDescription"),
					myParameter.Name);
				leafNo++;

				myParameter = ParameterFactory.CreateScalarParameter("TransducerPreampSerialNo",
													 ParameterDataType.String);
				myParameters.Add(myTransducer.Id + myParameter.Name,
								  myParameter);

				model.Localization.Localize(myParameter, myParameter.Name);
				myParameter.Owner = myTransducer;
				// Non-microphones have no preamp, so the leaf shows an empty string.
				if (myTransducer is IPersistentDataMicrophoneTransducer) {
					myParameter.Value = ((IPersistentDataMicrophoneTransducer)myTransducer).PreampSerialNo;
				}
				else {
					myParameter.Value = "";
				}
				myParameter.AfterChange += new ParameterEventHandler(myParameter_AfterChange);
				myParameter.BeforeChange += new ParameterBeforeChangeEventHandler(myParameter_BeforeChange);
				myTreeView.AddLeaf(
					myParameter.LocalName,
					myParameter.Text(),
					new TreeViewUserObject(myParameter, myTransducer.Id, "TransducerPreampSerialNo"),
					myParameter.Name);
				leafNo++;

				// Only microphones get a type leaf. On full instruments, part transducers get the
				// short part list; on other instruments the list depends on Light generation. For
				// any other case the parameter is null and no type leaf or key is created.
				if (myTransducer is IPersistentDataMicrophoneTransducer) {
					if (instrumentIsFull) {
						if (myTransducer is IPersistentDataMicrophonePartTransducer) {
							myParameter = ParameterFactory.CreateScalarParameter(
								"MicrophoneType",
								ParameterDataType.Enum,
								new object[] {
												 MicrophoneType.Unknown, MicrophoneType.M4181, MicrophoneType.M4939, MicrophoneType.M4197
											 });
						}
						else {
							myParameter = ParameterFactory.CreateScalarParameter(
								"MicrophoneType",
								ParameterDataType.Enum,
								new object[] {
												 MicrophoneType.Unknown, MicrophoneType.M4189, MicrophoneType.M4191, MicrophoneType.M4193,
									 MicrophoneType.M49520, MicrophoneType.M495290, MicrophoneType.M4950, MicrophoneType.M4190, MicrophoneType.M4184A0,
									 MicrophoneType.M4197
											 });
						}
					}
					else if (instrumentIsLight && model.SlmGeneration >= SlmGeneration.G3) {
						myParameter = ParameterFactory.CreateScalarParameter("MicrophoneType",
													 ParameterDataType.Enum,
													 new object[] { MicrophoneType.Unknown, MicrophoneType.M4939,
																	MicrophoneType.M4181,
																	MicrophoneType.M4184A90, MicrophoneType.M4189, MicrophoneType.M4197});
					}
					else if (instrumentIsLight) {
						myParameter = ParameterFactory.CreateScalarParameter("MicrophoneType",
													 ParameterDataType.Enum,
													 new object[] { MicrophoneType.Unknown, MicrophoneType.M4939,
																	MicrophoneType.M4181,
																	MicrophoneType.M4184A90});
					}
					else if (instrumentIsMatron) {
						myParameter = ParameterFactory.CreateScalarParameter("MicrophoneType",
													 ParameterDataType.Enum,
													 new object[] { MicrophoneType.Unknown, MicrophoneType.M4939,
																	MicrophoneType.M4181,
																	MicrophoneType.M4184A90});
					}
					else {
						myParameter = null;
					}
					if (myParameter != null) {
						myParameters.Add(myTransducer.Id + myParameter.Name,
							  myParameter);

						model.Localization.Localize(myParameter, myParameter.Name);
						myParameter.Owner = myTransducer;
						if (myTransducer is IPersistentDataMicrophoneTransducer) {
							myParameter.Value = ((IPersistentDataMicrophoneTransducer)myTransducer).MicrophoneType;
						}

						myParameter.AfterChange += new ParameterEventHandler(myParameter_AfterChange);
						myParameter.BeforeChange += new ParameterBeforeChangeEventHandler(myParameter_BeforeChange);
						myTreeView.AddLeaf(
							myParameter.LocalName,
							myParameter.Text(),
							new TreeViewUserObject(myParameter, myTransducer.Id, "MicrophoneType"),
							myParameter.Name);
						leafNo++;
					}


				}
				else if (myTransducer is IPersistentDataAccelerometerTransducer) {
					myParameter = ParameterFactory.CreateScalarParameter(
													"AccelerometerType",
													ParameterDataType.Enum,
													new object[] {
										AccelerometerType.Unknown,
										AccelerometerType.A4397A,
										AccelerometerType.A4513,
										AccelerometerType.A4513_001,
										AccelerometerType.A4513_002,

										AccelerometerType.A8324,
										AccelerometerType.A6233C_10,
										AccelerometerType.A4514,
										AccelerometerType.A4514_001,
										AccelerometerType.A4514_002,

										AccelerometerType.A8341
								});
					myParameters.Add(myTransducer.Id + myParameter.Name,
									  myParameter);

					model.Localization.Localize(myParameter, myParameter.Name);
					myParameter.Owner = myTransducer;
					myParameter.Value = ((IPersistentDataAccelerometerTransducer)myTransducer).AccelerometerType;

					myParameter.AfterChange += new ParameterEventHandler(myParameter_AfterChange);
					myParameter.BeforeChange += new ParameterBeforeChangeEventHandler(myParameter_BeforeChange);
					myTreeView.AddLeaf(
						myParameter.LocalName,
						myParameter.Text(),
						new TreeViewUserObject(myParameter, myTransducer.Id, "AccelerometerType"),
						myParameter.Name);
					leafNo++;
				}

				// AffixDDNotRequired is set on the parameter's user object for each Double
				// parameter here (sensitivity, capacitance, weight).
				myParameter = ParameterFactory.CreateScalarParameter(
					"TransducerNominalSensitivity",
					ParameterDataType.Double);

				UserObject uo = new UserObject();
				uo.AffixDDNotRequired = true;
				myParameter.UserObject = uo;
				myParameters.Add(myTransducer.Id + myParameter.Name,
								  myParameter);

				model.Localization.Localize(myParameter, myParameter.Name);
				myParameter.Owner = myTransducer;
				myParameter.Value = myTransducer.NominalSensitivity;
				// Set units
				myParameter.UnitOutput = null;
				// Both units are cleared first, then Unit is set before UnitOutput, the same
				// sequence UpdateUnitTransducer uses. For V_ms2 the output unit depends on the
				// current PhysicalUnit system parameter.
				myParameter.Unit = null;
				myParameter.Unit = Unit(myTransducer.SensitivityUnit);
				myParameter.UnitOutput = UnitOutput(myTransducer.SensitivityUnit);
				myParameter.AfterChange += new ParameterEventHandler(myParameter_AfterChange);
				myParameter.BeforeChange += new ParameterBeforeChangeEventHandler(myParameter_BeforeChange);

				// Double leaves show one decimal followed by the output unit text;
				// Model_CultureChanged and the change handlers reproduce this format when
				// redrawing.
				myTreeView.AddLeaf(
					myParameter.LocalName,
					myParameter.Text("f1") + " " + myParameter.UnitOutput.UnitText,
					new TreeViewUserObject(myParameter, myTransducer.Id, "TransducerNominalSensitivity"),
					myParameter.Name);
				leafNo++;
				// The polarization parameter is always stored when the condition holds, but a leaf
				// is shown only for microphones. Non-microphones get false.
				if (instrumentIsFull || model.SlmGeneration >= SlmGeneration.G3) {
					myParameter = ParameterFactory.CreateScalarParameter(
						"TransducerUsePolarizationVoltage",
						ParameterDataType.Boolean,
						new object[] { false, true });
					myParameters.Add(myTransducer.Id + myParameter.Name,
									  myParameter);

					model.Localization.Localize(myParameter, myParameter.Name);
					myParameter.Owner = myTransducer;
					if (myTransducer is IPersistentDataMicrophoneTransducer) {
						myParameter.ValueBoolean = ((IPersistentDataMicrophoneTransducer)myTransducer).UsePolarizationVoltage;
					}
					else {
						myParameter.ValueBoolean = false;
					}
					myParameter.AfterChange += new ParameterEventHandler(myParameter_AfterChange);
					myParameter.BeforeChange += new ParameterBeforeChangeEventHandler(myParameter_BeforeChange);
					if (myTransducer is IPersistentDataMicrophoneTransducer) {
						myTreeView.AddLeaf(
							myParameter.LocalName,
							myParameter.Text(),
							new TreeViewUserObject(myParameter, myTransducer.Id, "TransducerUsePolarizationVoltage"),
							myParameter.Name);
						leafNo++;
					}
				}
				// Stored for every transducer, shown only for microphones.
				myParameter = ParameterFactory.CreateScalarParameter(
					"TransducerIsFreeField",
					ParameterDataType.Boolean,
					new object[] { false, true });
				myParameters.Add(myTransducer.Id + myParameter.Name,
								  myParameter);

				model.Localization.Localize(myParameter, myParameter.Name);
				myParameter.Owner = myTransducer;
				if (myTransducer is IPersistentDataMicrophoneTransducer) {
					myParameter.Value = ((IPersistentDataMicrophoneTransducer)myTransducer).IsFreeField;
				}
				else {
					myParameter.Value = false;
				}
				myParameter.AfterChange += new ParameterEventHandler(myParameter_AfterChange);
				myParameter.BeforeChange += new ParameterBeforeChangeEventHandler(myParameter_BeforeChange);
				if (myTransducer is IPersistentDataMicrophoneTransducer) {
					myTreeView.AddLeaf(
						myParameter.LocalName,
						myParameter.Text(),
						new TreeViewUserObject(myParameter, myTransducer.Id, "TransducerIsFreeField"),
						myParameter.Name);
					leafNo++;
				}

				// Capacitance is held in farads and shown in picofarads. The leaf appears only for
				// microphones that are not probe parts.
				myParameter = ParameterFactory.CreateScalarParameter(
					"TransducerCapacitance",
					ParameterDataType.Double);
				UserObject cap1uo = new UserObject();
				cap1uo.AffixDDNotRequired = true;
				myParameter.UserObject = cap1uo;
				myParameters.Add(myTransducer.Id + myParameter.Name,
								  myParameter);
				myParameter.UnitOutput = ModelUnits.UnitpF;
				myParameter.Unit = ModelUnits.UnitF;
				model.Localization.Localize(myParameter, myParameter.Name);
				myParameter.Owner = myTransducer;
				if (myTransducer is IPersistentDataMicrophoneTransducer) {
					myParameter.Value = ((IPersistentDataMicrophoneTransducer)myTransducer).Capacitance;
				}
				else {
					myParameter.Value = 0.0;
				}
				myParameter.AfterChange += new ParameterEventHandler(myParameter_AfterChange);
				myParameter.BeforeChange += new ParameterBeforeChangeEventHandler(myParameter_BeforeChange);
				if ((myTransducer.Family == Hardware.FamilyEnum.Microphone) && (false == (myTransducer
								is IPersistentDataMicrophonePartTransducer))) {

					myTreeView.AddLeaf(
						myParameter.LocalName,
						myParameter.Text("f1") + " " + myParameter.UnitOutput.UnitText,
						new TreeViewUserObject(myParameter, myTransducer.Id, "TransducerCapacitance"),
						myParameter.Name);
					leafNo++;
				}

				// CCLD is a full-instrument option; the leaf is hidden for probe parts.
				if (instrumentIsFull) {
					myParameter = ParameterFactory.CreateScalarParameter(
											"TransducerIsCCLDPowered",
											ParameterDataType.Boolean,
											new object[] { false, true });
					myParameters.Add(myTransducer.Id + myParameter.Name,
									  myParameter);
					model.Localization.Localize(myParameter, myParameter.Name);
					myParameter.Owner = myTransducer;
					myParameter.Value = myTransducer.IsCCLDPowered;
					myParameter.AfterChange += new ParameterEventHandler(myParameter_AfterChange);
					myParameter.BeforeChange += new ParameterBeforeChangeEventHandler(myParameter_BeforeChange);
					if (false == (myTransducer
								is IPersistentDataMicrophonePartTransducer)) {
						myTreeView.AddLeaf(
							myParameter.LocalName,
							myParameter.Text(),
							new TreeViewUserObject(myParameter, myTransducer.Id, "TransducerIsCCLDPowered"),
							myParameter.Name);
						leafNo++;
					}
				}
				// Weight is held and shown in grams, and displayed only for accelerometers.
				if (instrumentIsFull) {
					myParameter = ParameterFactory.CreateScalarParameter(
						"TransducerWeight",
						ParameterDataType.Double);
					UserObject weightUo = new UserObject();
					weightUo.AffixDDNotRequired = true;
					myParameter.UserObject = weightUo;
					myParameters.Add(myTransducer.Id + myParameter.Name,
									  myParameter);
					myParameter.UnitOutput = ModelUnits.Unitg;
					myParameter.Unit = ModelUnits.Unitg;
					model.Localization.Localize(myParameter, myParameter.Name);
					myParameter.Owner = myTransducer;
					if (myTransducer is IPersistentDataAccelerometerTransducer) {
						myParameter.Value = ((IPersistentDataAccelerometerTransducer)myTransducer).Weight;
					}
					else {
						myParameter.Value = 0.0;
					}
					myParameter.AfterChange += new ParameterEventHandler(myParameter_AfterChange);
					myParameter.BeforeChange += new ParameterBeforeChangeEventHandler(myParameter_BeforeChange);
					if (myTransducer is IPersistentDataAccelerometerTransducer) {

						myTreeView.AddLeaf(
							myParameter.LocalName,
							myParameter.Text("f1") + " " + myParameter.UnitOutput.UnitText,
							new TreeViewUserObject(myParameter, myTransducer.Id, "TransducerWeight"),
							myParameter.Name);
						leafNo++;
					}
				}

				// Add new parameters for the Microphone Probe
				if (instrumentIsFull && (myTransducer is IPersistentDataMicrophonePartTransducer)) {
					// Probe parts on full instruments get two extra enum leaves for the pair and
					// part. UpdateEnabled always disables both.
					myParameter = ParameterFactory.CreateScalarParameter(
									"MicrophonePair",
									ParameterDataType.Enum,
									new object[] {
												 MicrophonePairType.Type4197,
												 MicrophonePairType.Type4178,
												 MicrophonePairType.Type4181
								});
					myParameters.Add(myTransducer.Id + myParameter.Name,
									  myParameter);
					model.Localization.Localize(myParameter, myParameter.Name);
					myParameter.Owner = myTransducer;
					myParameter.Value = ((IPersistentDataMicrophonePartTransducer)myTransducer).MicrophonePair;
					myParameter.AfterChange += new ParameterEventHandler(myParameter_AfterChange);
					myParameter.BeforeChange += new ParameterBeforeChangeEventHandler(myParameter_BeforeChange);
					myTreeView.AddLeaf(
						myParameter.LocalName,
						myParameter.Text(),
						new TreeViewUserObject(myParameter, myTransducer.Id, "MicrophonePair"),
						myParameter.Name);
					leafNo++;

					myParameter = ParameterFactory.CreateScalarParameter(
												"MicrophonePart",
												ParameterDataType.Enum,
												new object[] {
											MicrophonePartType.Part2,
											MicrophonePartType.Part1
										});
					myParameters.Add(myTransducer.Id + myParameter.Name,
									  myParameter);
					model.Localization.Localize(myParameter, myParameter.Name);
					myParameter.Owner = myTransducer;
					myParameter.Value = ((IPersistentDataMicrophonePartTransducer)myTransducer).Part;
					myParameter.AfterChange += new ParameterEventHandler(myParameter_AfterChange);
					myParameter.BeforeChange += new ParameterBeforeChangeEventHandler(myParameter_BeforeChange);
					myTreeView.AddLeaf(
						myParameter.LocalName,
						myParameter.Text(),
						new TreeViewUserObject(myParameter, myTransducer.Id, "MicrophonePart"),
						myParameter.Name);
					leafNo++;
				}


				// The link leaf carries the transducer as its user object, which makes a click
				// open the calibration history page.
				myTreeView.AddLeaf("", model.Localization.GetString("GUI.Transducers.CalibrationHistoryLink"),
					myTransducer);
				myTreeView.SetLeafLink(nodeIndex, leafNo, true);
				leafNo++;

				// Runs last, after every handler is hooked, so the Enabled changes it makes raise
				// AfterChange and grey out the matching leaves.
				UpdateEnabled(myTransducer);
			}
		}

		/// <summary>
		/// Maps a sensitivity unit to the unit the value is stored in: V/Pa, V/(m/s²), V/V, or dB
		/// for any other value.
		/// </summary>
		private IUnit Unit(SensitivityUnitEnum sensitivityUnit)
		{
			IUnit unit;
			switch (sensitivityUnit) {
				case SensitivityUnitEnum.V_Pa:
					unit = ModelUnits.UnitVPerPa;
					break;
				case SensitivityUnitEnum.V_ms2:
					unit = ModelUnits.UnitVPermPers2;
					break;
				case SensitivityUnitEnum.V_V:
					unit = ModelUnits.UnitVPerV;
					break;
				default:
					unit = ModelUnits.UnitdB;
					break;
			}
			return unit;
		}

		/// <summary>
		/// Maps a sensitivity unit to its display unit. For V_Pa this is mV/Pa. For V_ms2 it is
		/// mV/(m/s²) under SI and mV/g for any other PhysicalUnit. V_V stays V/V and anything else
		/// is dB.
		/// </summary>
		private IUnit UnitOutput(SensitivityUnitEnum sensitivityUnit)
		{
			IUnit unit;
			IParameter param;
			switch (sensitivityUnit) {
				case SensitivityUnitEnum.V_Pa:
					unit = ModelUnits.UnitmVPerPa;
					break;
				case SensitivityUnitEnum.V_ms2:
					param = model.SystemParameters["PhysicalUnit"];
					if ((PhysicalUnit)param.Value == PhysicalUnit.SI) {
						unit = ModelUnits.UnitmVPermPers2;
					}
					else {
						unit = ModelUnits.UnitmVPerg;
					}
					break;
				case SensitivityUnitEnum.V_V:
					unit = ModelUnits.UnitVPerV;
					break;
				default:
					unit = ModelUnits.UnitdB;
					break;
			}
			return unit;
		}
		/// <summary>
		/// Sets which parameters the user may edit. Fields derived from a known type are locked,
		/// and they open only when the type is Unknown or the transducer is direct or auxiliary.
		/// Enabled changes reach the tree through myParameter_AfterChange.
		/// </summary>
		private void UpdateEnabled(
			IPersistentDataTransducer myTransducer)
		{
			IParameter myParameter = null;
			// Temporary transducers have no parameters here, so nothing is changed.
			if (myTransducer.IsTemporaryTransducer) {
				return;
			}
			// local is true for an Unknown-type microphone, an Unknown-type accelerometer, or any
			// direct transducer. Example: a known-type microphone gives false, which locks
			// sensitivity, polarization, free field, capacitance and CCLD.
			bool local = (
						 (myTransducer is
						 IPersistentDataMicrophoneTransducer)
						&& (((IPersistentDataMicrophoneTransducer)myTransducer).
							MicrophoneType == MicrophoneType.Unknown)) ||
						(
						 (myTransducer is
						 IPersistentDataAccelerometerTransducer)
						&& (((IPersistentDataAccelerometerTransducer)myTransducer).
							AccelerometerType == AccelerometerType.Unknown)) ||
						(myTransducer is
						 IPersistentDataDirectTransducer);
			String idstr = myTransducer.Id;

			myParameter = (IParameter)myParameters[idstr +
				"TransducerNominalSensitivity"];
			// This guarded block only runs when parameters exist. The second pass below repeats
			// the same rules by family and returns when the parameters are missing.
			if (myParameter != null) {
				myParameter.Enabled = local;
				myParameter = (IParameter)myParameters[idstr +
					"TransducerPreampSerialNo"];
				// The preamp serial number stays editable for every transducer.
				myParameter.Enabled = true;
				if (myTransducer.Family == Hardware.FamilyEnum.Microphone) {
					if (instrumentIsFull || model.SlmGeneration >= SlmGeneration.G3) {
						myParameter = (IParameter)myParameters[idstr +
						"TransducerUsePolarizationVoltage"];
						myParameter.Enabled = local;
					}
					myParameter = (IParameter)myParameters[idstr +
						"TransducerIsFreeField"];
					myParameter.Enabled = local;
					myParameter = (IParameter)myParameters[idstr +
						"TransducerCapacitance"];
					myParameter.Enabled = local;
				}
				else if ((myTransducer is IPersistentDataAccelerometerTransducer) && instrumentIsFull == true) {
					myParameter = (IParameter)myParameters[idstr +
						"TransducerWeight"];
					if (((IPersistentDataAccelerometerTransducer)myTransducer).AccelerometerType
						== AccelerometerType.Unknown) {
						myParameter.Enabled = true;
					}
					else {
						myParameter.Enabled = false;
					}
				}
				if (instrumentIsFull) {
					myParameter = (IParameter)myParameters[idstr +
						"TransducerIsCCLDPowered"];
					myParameter.Enabled = local;
				}
			}
			// Recomputed from Family: the same Unknown-type checks apply, and the Auxiliary family
			// is always editable. This second result is what the parameters finally hold.
			local = false;
			switch (myTransducer.Family) {
				case Hardware.FamilyEnum.Microphone:
					IPersistentDataMicrophoneTransducer microphone =
						myTransducer as IPersistentDataMicrophoneTransducer;
					if (microphone != null && microphone.MicrophoneType == MicrophoneType.Unknown) {
						local = true;
					}
					break;
				case Hardware.FamilyEnum.Accelerometer:
					if (((IPersistentDataAccelerometerTransducer)
						myTransducer).AccelerometerType == AccelerometerType.Unknown) {
						local = true;
					}
					break;
				case Hardware.FamilyEnum.Auxiliary:
					local = true;
					break;
			}

			myParameter = (IParameter)myParameters[idstr +
				"TransducerNominalSensitivity"];
			// No sensitivity key means AddTransducer created no parameters, as for an invalid
			// transducer, so the lookups below would have nothing to set.
			if (myParameter == null) {
				return;
			}
			myParameter.Enabled = local;
			myParameter = (IParameter)myParameters[idstr +
				"TransducerPreampSerialNo"];
			myParameter.Enabled = true;
			if (myTransducer.Family == Hardware.FamilyEnum.Microphone) {
				if (instrumentIsFull || model.SlmGeneration >= SlmGeneration.G3) {
					myParameter = (IParameter)myParameters[idstr +
					"TransducerUsePolarizationVoltage"];
					myParameter.Enabled = local;
				}

				myParameter = (IParameter)myParameters[idstr +
					"TransducerIsFreeField"];
				myParameter.Enabled = local;
				myParameter = (IParameter)myParameters[idstr +
					"TransducerCapacitance"];
				myParameter.Enabled = local;
			}
			else if ((myTransducer is IPersistentDataAccelerometerTransducer) && instrumentIsFull == true) {
				myParameter = (IParameter)myParameters[idstr +
					"TransducerWeight"];
				if (((IPersistentDataAccelerometerTransducer)myTransducer).AccelerometerType
					== AccelerometerType.Unknown) {
					myParameter.Enabled = true;
				}
				else {
					myParameter.Enabled = false;
				}
			}
			if (instrumentIsFull) {
				myParameter = (IParameter)myParameters[idstr +
					"TransducerIsCCLDPowered"];
				myParameter.Enabled = local;
			}
			// If the transducer is a microphone probe, we disable all parameters instead
			// to be able to instead execute a dedicated dialog box for handling both transducer parts
			if (instrumentIsFull && (myTransducer is IPersistentDataMicrophonePartTransducer)) {
				myParameter = (IParameter)myParameters[idstr +
					"MicrophonePair"];
				myParameter.Enabled = false;
				myParameter = (IParameter)myParameters[idstr +
					"MicrophonePart"];
				myParameter.Enabled = false;
			}
		}

		#endregion
		#region Page Management
		/// <summary>
		/// Hooks the status panel buttons only when entering from above (not BackPage), since
		/// OnExit unhooks them. It then refreshes the input, channel and enabled state before
		/// showing the panel.
		/// </summary>
		public override void OnEnter(PageEnterArgs e)
		{
			if (!e.BackPage) {
				myStatusPanel.NewButtonClick += new EventHandler(myStatusPanel_NewButtonClick);
				myStatusPanel.DeleteButtonClick += new EventHandler(myStatusPanel_DeleteButtonClick);
				myStatusPanel.CurrentClick += new EventHandler(myStatusPanel_CurrentClick);
				myStatusPanel.InputClick += new EventHandler(myStatusPanel_InputClick);
				myStatusPanel.ChannelClick += new EventHandler(myStatusPanel_ChannelClick);
			}

			form.TitlePanel.TitleText = model.Localization.GetString("GUI.TRANSDUCERS");
			form.TitlePanel.ChangeApplicationPossible(false, false);

			form.ViewTabPanel.Visible = false;
			form.StatusPanel.Visible = false;
			// If we enter from above, then update
			UpdateInput();
			// Update channel
			UpdateChannel();

			// BothChannels, or any other value, leaves the channel at Ch1 for the enabled-state
			// refresh and the input label.
			ChannelUsed channelUsed = (ChannelUsed)model.SystemParameters["TransducerChannelUsed"].Value;
			TChannels channel = TChannels.Ch1;

			switch (channelUsed) {
				case ChannelUsed.Channel1:
					channel = TChannels.Ch1;
					break;
				case ChannelUsed.Channel2:
					channel = TChannels.Ch2;
					break;
			}


			UpdateEnabled(model.GetCurrentTransducer(channel));

			base.OnEnter();

			myStatusPanel.Visible = true;

			myStatusPanel.BringToFront();
			theViewPanel.BringToFront();

			// Set after base.OnEnter so the labels show the selected channel's values.
			myStatusPanel.InputValue = model.SetupParameters["Input" + Model.ChannelName(channel)].Text();
			myStatusPanel.ChannelValue = model.SystemParameters["TransducerChannelUsed"].Text();

			if (!e.BackPage) {
				activeElementManager.SetActive(form.TitlePanel.ReturnButton);
			}
		}

		/// <summary>
		/// Removes the five button handlers that OnEnter added on a fresh entry.
		/// </summary>
		public override void OnExit()
		{
			myStatusPanel.NewButtonClick -= new EventHandler(myStatusPanel_NewButtonClick);
			myStatusPanel.DeleteButtonClick -= new EventHandler(myStatusPanel_DeleteButtonClick);
			myStatusPanel.CurrentClick -= new EventHandler(myStatusPanel_CurrentClick);
			myStatusPanel.InputClick -= new EventHandler(myStatusPanel_InputClick);
			myStatusPanel.ChannelClick -= new EventHandler(myStatusPanel_ChannelClick);

			base.OnExit();
		}

		/// <summary>
		/// Full instruments show a type drop-down; the choice is handled in SelectedItem and
		/// CreateNewTransducer. Light and Matron instruments add a microphone directly after
		/// confirmation.
		/// </summary>
		private void myStatusPanel_NewButtonClick(object sender, EventArgs e)
		{
			activeElementManager.SetActive(myStatusPanel.newButton);
			if (instrumentIsFull) {
				int noOfOptions = 3;
				// Probe?
				if (this.UseProbe()) {
					// In probe mode only the microphone pair entry is offered.
					noOfOptions = 1;
				}

				byte i = 0;
				currentDropDown = DropDowns.AddTransducer;
				string[] names = new string[noOfOptions];
				object[] objects = new object[noOfOptions];
				bool[] submenus = new bool[noOfOptions];
				// PriorIndex -1 means no entry is preselected.
				int prior = -1;
				if (this.UseProbe()) {
					names[i] = model.Localization.GetString("GUI.Transducers.MicrophonePair");
					objects[i++] = "MicrophonePair";
				}
				else {
					names[i] = model.Localization.GetString("GUI.Transducers.Microphone");
					objects[i++] = "Microphone";
					names[i] = model.Localization.GetString("GUI.Transducers.Accelerometer");
					objects[i++] = "Accelerometer";
					names[i] = model.Localization.GetString("GUI.Transducers.Auxiliary");
					objects[i++] = "Auxiliary";

				}
				CppDropDownList.DropDownContents dropDownContents =
					new CppDropDownList.DropDownContents();
				dropDownContents.Indentation = null;
				dropDownContents.SelectionNames = names;
				dropDownContents.SelectionObjects = objects;
				dropDownContents.PriorIndex = prior;
				dropDownContents.SubMenuIndication = submenus;

				ShowDropDownList(dropDownContents, myStatusPanel.newButton.GlobalLocation, false);
			}
			else if (instrumentIsLight || instrumentIsMatron) {
				// Light and Matron instruments allow creation only while the database holds fewer
				// than 6 entries. Example: with 6 entries the too-many message is shown instead.
				int noOfTrans = 6;
				if (myDatabase.Transducers.Count < noOfTrans) {
					ShowMessageBox(
							model.Localization.GetString("GUI.Transducers.CreateTransducerConfirm"),
							PopUpButtons.YesAndNo,
							PopUpSeverity.Warning,
							new MessageBoxClass.OnAnswered(OnCreateTransducer));
				}
				else {
					string msg = instrumentIsLight ? "ToManyTransducersLight" : "ToManyTransducersMatron";

					ShowMessageBox(
					   model.Localization.GetString("GUI.Transducers." + msg),
					   PopUpButtons.Ok,
					   PopUpSeverity.Warning,
					   null);

				}
			}
		}
		/// <summary>
		/// Shared Yes/No callback for both the Light/Matron path and the full-instrument drop-down
		/// path; any answer other than Yes does nothing.
		/// </summary>
		protected void OnCreateTransducer(PopUpAnswer answer)
		{
			if (answer == PopUpAnswer.Yes) {
				this.CreateNewTransducer();
			}
		}
		/// <summary>
		/// Creates the transducer chosen earlier, adds its node, then sets the input socket and
		/// transducer Id for the active channel through the dispatcher.
		/// </summary>
		private void CreateNewTransducer()
		{
			ChannelUsed channel = (ChannelUsed)model.SystemParameters["TransducerChannelUsed"].Value;
			string strChannel = "";

			switch (channel) { // if channel both is selected then only left is set in transducer selection
				case ChannelUsed.Channel1:
					strChannel = Model.ChannelName(TChannels.Ch1);
					break;
				case ChannelUsed.Channel2:
					strChannel = Model.ChannelName(TChannels.Ch2);
					break;
			}
			IPersistentDataTransducer transducer = null;
			if (instrumentIsFull) {
				// dropDownSelectedObject still holds the string chosen in the add drop-down,
				// because the confirmation box runs before this method.
				switch ((string)dropDownSelectedObject) {
					case "Microphone":
						transducer = myDatabase.CreateTransducer(MicrophoneType.M4189, MicrophonePartType.NonePart);
						AddTransducer(transducer, myDatabase.Transducers.Count - 1);
						break;
					case "Accelerometer":
						transducer = myDatabase.CreateTransducer(
							AccelerometerType.A4397A);
						AddTransducer(transducer, myDatabase.Transducers.Count - 1);
						break;
					case "Auxiliary":
						transducer = (PersistentDataTransducer)myDatabase.CreateTransducer();
						AddTransducer(transducer, myDatabase.Transducers.Count - 1);
						break;
					// A pair adds two database entries, top then bottom part, so their positions
					// are Count-2 and Count-1.
					case "MicrophonePair":
						IPersistentDataTransducer bottomTransducer = null;
						myDatabase.CreateTransducerPair(MicrophoneType.M4181,
							out transducer, out bottomTransducer);
						AddTransducer(transducer, myDatabase.Transducers.Count - 2);
						AddTransducer(bottomTransducer, myDatabase.Transducers.Count - 1);
						break;
				}
			}

			else {
				// On Light and Matron instruments, a microphone is created while there are fewer
				// than 5 entries or when any auxiliary entry exists; otherwise the default
				// transducer is created.
				bool sherlockConnected = false;

				for (int i = 0; i < myDatabase.Transducers.Count; i++) {
					if (myDatabase.Transducers[i].Family == Hardware.FamilyEnum.Auxiliary) {
						sherlockConnected = true;
					}
				}
				if (myDatabase.Transducers.Count < 5 || sherlockConnected) {
					transducer = (PersistentDataTransducer)myDatabase.CreateTransducer(
						MicrophoneType.M4939, MicrophonePartType.NonePart);


				}
				else {
					transducer = (PersistentDataTransducer)myDatabase.CreateTransducer();
				}
				AddTransducer(transducer, myDatabase.Transducers.Count - 1);
			}

			// changes channel and sets transducer id
			if (instrumentIsFull) {
				// A probe pair takes both channels: both inputs are set to the top socket, Ch1
				// gets the first part's Id and Ch2 gets the other part's Id.
				if (transducer is IPersistentDataMicrophonePartTransducer) {
					form.Dispatcher.PutParameter(
						model.SetupParameters["Input" + Model.ChannelName(TChannels.Ch1)], InputEnum.TopSocket, true, true);
					form.Dispatcher.PutParameter(
						model.SetupParameters["Input" + Model.ChannelName(TChannels.Ch2)], InputEnum.TopSocket, true, true);

					// Set Id of the current transducer
					form.Dispatcher.PutParameter(model.SystemParameters["TransducerId" + Model.ChannelName(TChannels.Ch1)], transducer.Id);
					form.Dispatcher.PutParameter(model.SystemParameters["TransducerId" + Model.ChannelName(TChannels.Ch2)], ((PersistentDataMicrophonePartTransducer)
						transducer).OtherPart.Id);

				}
				else {
					// If we are setting a front-topped microphone transducer, then we should also set the input switch to front
					if (InputEnum.TopSocket == (InputEnum)model.SetupParameters["Input" + strChannel].Value) {
						// Accelerometers and direct transducers use the Direct input, so a
						// top-socket setting is switched over before the Id is set. Microphones
						// need the top socket.
						if (transducer is IPersistentDataAccelerometerTransducer || transducer is
												IPersistentDataDirectTransducer) {// accelerometer needs rear
							form.Dispatcher.PutParameter(
								model.SetupParameters["Input" + strChannel], InputEnum.Direct, true, true);
						}
					}
					else {
						// Switch to front
						if (transducer is IPersistentDataMicrophoneTransducer) {
							form.Dispatcher.PutParameter(
								model.SetupParameters["Input" + strChannel], InputEnum.TopSocket, true, true);
						}
					}

					// Set Id of the current transducer
					form.Dispatcher.PutParameter(
						model.SystemParameters["TransducerId" + strChannel], transducer.Id, true, true);
				}
			}
			else {
				// Set Id of the current transducer
				form.Dispatcher.PutParameter(
					model.SystemParameters["TransducerId" + strChannel], transducer.Id, true, true);
			}
			StyleManager.theManager.UpdateStyle(theViewPanel.CppControls);
		}

		/// <summary>
		/// After a culture change, every shown leaf is redrawn with its new local name and value
		/// text. Parameters stored without a leaf return -1 from GetLeafIndex and are skipped.
		/// </summary>
		void Model_CultureChanged(object sender, CultureEventArgs e)
		{
			IDictionaryEnumerator enumerator = myParameters.GetEnumerator();

			while (enumerator.MoveNext()) {
				IParameter param = (IParameter)enumerator.Value;
				IPersistentDataTransducer transducer = (IPersistentDataTransducer)param.Owner;
				int nodeIndex = myTreeView.GetNodeIndex(transducer.Id);
				int leafIndex = myTreeView.GetLeafIndex(nodeIndex, param.Name);
				if (-1 != leafIndex) {
					string unitText = "";
					if (null != param.UnitOutput && null != param.UnitOutput.UnitText) {
						unitText = " " + param.UnitOutput.UnitText;
					}

					if (param is IParameterDouble || param is IParameterSingle) {
						myTreeView.SetLeafText(nodeIndex, leafIndex, param.LocalName, param.Text("f1") + unitText);
					}
					else {
						myTreeView.SetLeafText(nodeIndex, leafIndex, param.LocalName, param.Text() + unitText);
					}
				}
			}
		}

		/// <summary>
		/// Offers every non-temporary transducer for deletion. The first pass counts them so the
		/// drop-down arrays can be sized, and the second fills names and the transducer objects in
		/// the same order.
		/// </summary>
		private void myStatusPanel_DeleteButtonClick(object sender, EventArgs e)
		{
			activeElementManager.SetActive(myStatusPanel.deleteButton);
			IPersistentDataTransducerCollection transducers = model.PersistentData.TransducerDatabase.Transducers;
			int count = transducers.Count;
			int j = 0;

			for (int i = 0; i < count; i++) {
				if (false
					== transducers[i].IsTemporaryTransducer) {
					j++;
				}
			}

			CppDropDownList.DropDownContents dropDownContents =
				new CppDropDownList.DropDownContents(j);


			int k = 0;
			for (int i = 0; i < count; i++) {
				if (false == transducers[i].IsTemporaryTransducer) {
					dropDownContents.SelectionNames[k] = transducers[i].FriendlyName;
					dropDownContents.SelectionObjects[k] = transducers[i];
					k++;
				}
			}
			currentDropDown = DropDowns.DeleteTransducer;
			ShowDropDownList(dropDownContents, myStatusPanel.deleteButton.GlobalLocation,
				false);
		}

		/// <summary>
		/// Opens the transducer selector for the active channel next to the current-value label.
		/// Channel1 uses the unsuffixed "TransducerId" key; for BothChannels nothing opens.
		/// </summary>
		private void myStatusPanel_CurrentClick(object sender, EventArgs e)
		{
			Point location = myStatusPanel.current.LabelValue.GlobalLocation;
			currentDropDown = DropDowns.CurrentTransducer;

			switch ((ChannelUsed)model.SystemParameters["TransducerChannelUsed"].Value) {
				case ChannelUsed.Channel1:
					HandleEnumSetup(new Point(
						location.X + myStatusPanel.current.LabelValue.Width,
						location.Y),
						model.SystemParameters["TransducerId"], true);
					break;
				case ChannelUsed.Channel2:
					HandleEnumSetup(new Point(
						location.X + myStatusPanel.current.LabelValue.Width,
						location.Y),
						model.SystemParameters["TransducerId" + Model.ChannelName(TChannels.Ch2)], true);
					break;
			}
		}

		/// <summary>
		/// Same pattern for the input socket selector: unsuffixed "Input" for Channel1, the Ch2 key
		/// for Channel2, nothing for BothChannels.
		/// </summary>
		private void myStatusPanel_InputClick(object sender, EventArgs e)
		{
			Point location = myStatusPanel.input.LabelValue.GlobalLocation;
			currentDropDown = DropDowns.Input;
			switch ((ChannelUsed)model.SystemParameters["TransducerChannelUsed"].Value) {
				case ChannelUsed.Channel1:
					HandleEnumSetup(new Point(
						location.X + myStatusPanel.input.LabelValue.Width,
						location.Y),
						model.SetupParameters["Input"], true);
					break;
				case ChannelUsed.Channel2:
					HandleEnumSetup(new Point(
						location.X + myStatusPanel.input.LabelValue.Width,
						location.Y),
						model.SetupParameters["Input" + Model.ChannelName(TChannels.Ch2)], true);
					break;
			}
		}
		private void myStatusPanel_ChannelClick(object sender, EventArgs e) {
			Point location = myStatusPanel.channel.GlobalLocation;
			currentDropDown = DropDowns.Channel;
			HandleEnumSetup(new Point(
				location.X + myStatusPanel.channel.Width,
				location.Y),
				model.SystemParameters["TransducerChannelUsed"], true);
		}

		private void myParameterMicrophoneTypeAfterChangeHandler(object sender, ParameterEventArgs eventArgs) {
			IParameter p = sender as IParameter;
			if (p == null) {
				return;
			}
			switch (eventArgs.Part) {
				case ParameterChange.Value:
					string channel = Model.ChannelName(p.Name);
					model.SystemParameters["MicrophoneType" + channel].Value = p.Value;
					break;
			}
		}

		// We press ok in one of the drop down lists -> 
		protected override void SelectedItem(bool ok)
		{
			// Pop-ups are closed before a confirmation box may be shown.
			base.SelectedItem(ok);
			this.CloseAll();
			switch (currentDropDown) {
				case DropDowns.DeleteTransducer:
					if (ok) {
						deleteTransducer = (IPersistentDataTransducer)this.dropDownSelectedObject;
						ShowMessageBox(
							model.Localization.GetString("GUI.Transducers.DeleteTransducerConfirm"),
							PopUpButtons.YesAndNo,
							PopUpSeverity.Warning,
							new MessageBoxClass.OnAnswered(OnDeleteTransducer));

					}
					break;
				case DropDowns.AddTransducer:
					if (ok) {
						// At most 20 database entries are allowed. A pair needs two places, so
						// fewer than 19 entries are required for it. Example: with 19 entries a
						// single transducer is still allowed, but a pair would make 21 and is
						// refused.
						int x = 20;
						string dropdown = (string)this.dropDownSelectedObject;
						if (dropdown == "MicrophonePair") {
							x = 19;
						}
						if (myDatabase.Transducers.Count < x) {
							ShowMessageBox(
								model.Localization.GetString("GUI.Transducers.CreateTransducerConfirm"),
								PopUpButtons.YesAndNo,
								PopUpSeverity.Warning,
								new MessageBoxClass.OnAnswered(OnCreateTransducer));
						}
						else {
							ShowMessageBox(
							   model.Localization.GetString("GUI.Transducers.ToManyTransducers"),
							   PopUpButtons.Ok,
							   PopUpSeverity.Warning,
							   null);
						}
					}
					break;
				// The channel, current-transducer and input selections need no extra step here;
				// those setup lists apply their values through the base handling.
				case DropDowns.Channel:
					break;
			}
			currentDropDown = DropDowns.None;
		}

		protected void OnDeleteTransducer(PopUpAnswer answer)
		{
			if (answer == PopUpAnswer.Yes) {
				RemoveTransducer(deleteTransducer);
			}
		}
		#endregion

		#region Serialization and Parse

		/// <summary>
		/// This page keeps nothing in its XML state: parsing ignores the element and serialization
		/// writes nothing.
		/// </summary>
		protected override void ParseElement(PRIROLOR.Platform.Utility.BKXmlTextReader xmlReader)
		{
			// Handle nothing
		}

		public override void BKXmlSerialize(
			XmlTextWriter xmlTextWriter)
		{
		}

		#endregion

		#region Status Panel
		/// <summary>
		/// Shows the transducer on the active channel's socket and the socket name. The Direct
		/// input reads the rear-socket transducer and TopSocket reads the top-socket one. Any other
		/// input value, or a missing Input parameter, leaves the panel unchanged.
		/// </summary>
		private void UpdateInput()
		{
			String strChannel = "";

			TChannels channel = TChannels.Ch1;
			ChannelUsed both = (ChannelUsed)model.SystemParameters["TransducerChannelUsed"].Value;
			switch (both) {
				case ChannelUsed.Channel1:
					channel = TChannels.Ch1;
					break;
				case ChannelUsed.Channel2:
					channel = TChannels.Ch2;
					break;
			}

			strChannel = Model.ChannelName(channel);
			IParameter input = model.SetupParameters["Input" + strChannel];

			if (input == null) {
				return;
			}

			switch ((InputEnum)input.Value) {
				default:
					return;
				case InputEnum.Direct:
					myStatusPanel.Value =
						myDatabase.GetRearSocketTransducer(channel, UseProbe()).FriendlyName;
					myStatusPanel.InputValue = input.Text();
					break;
				case InputEnum.TopSocket:
					myStatusPanel.Value =
						myDatabase.GetTopSocketTransducer(channel, UseProbe()).FriendlyName;
					myStatusPanel.InputValue = input.Text();
					break;
			}
		}

		/// <summary>
		/// Probe mode is on only when the template type name is "SI". It decides the add-menu
		/// contents and which socket transducer is looked up.
		/// </summary>
		private bool UseProbe()
		{
			if (model.TemplateModel.TemplateTypeName == "SI") {
				return true;
			}

			return false;
		}

		private void UpdateChannel() {
			myStatusPanel.ChannelValue = model.SystemParameters["TransducerChannelUsed"].Text();
		}

		/// <summary>
		/// Ignores changes on the channel that is not selected; with BothChannels every change
		/// passes. Value and domain changes refresh the panel and the editable state of that
		/// channel's current transducer.
		/// </summary>
		private void TransducerId_AfterChange(object sender, ParameterEventArgs eventArgs) {
			IParameter myParameter = (IParameter)sender;
			TChannels channel = Model.GetChannel(myParameter.Name);
			ChannelUsed both = (ChannelUsed)model.SystemParameters["TransducerChannelUsed"].Value;
			switch (both) {
				case ChannelUsed.Channel1:
					if (channel != TChannels.Ch1) return;
					break;
				case ChannelUsed.Channel2:
					if (channel != TChannels.Ch2) return;
					break;
			}


			switch (eventArgs.Part) {

				case ParameterChange.Name:
					myStatusPanel.Value = myParameter.Text();
					break;
				case ParameterChange.Value:
				case ParameterChange.ValueDomain:
					myStatusPanel.Value = myParameter.Text();
					UpdateEnabled(model.GetCurrentTransducer(channel));
					break;
				case ParameterChange.LocalName:
					myStatusPanel.Name = myParameter.LocalName;
					UpdateEnabled(model.GetCurrentTransducer(channel));
					break;
			}
		}

		#endregion

		#region Parameter and Transducer Events

		/// <summary>
		/// Only local-name changes are handled here. The leaf is redrawn with label and value in
		/// the same format used everywhere else, and parameters without a leaf are skipped.
		/// </summary>
		private void myParameter_BeforeChange(
			object sender, ParameterBeforeChangeEventArgs eventArgs)
		{
			if (eventArgs.Part == ParameterChange.LocalName) {
				IParameter myParameter = (IParameter)sender;
				IPersistentDataTransducer myTransducer =
					(IPersistentDataTransducer)myParameter.Owner;
				string paramName = myParameter.Name;
				if (paramName.EndsWith(Model.ChannelName(TChannels.Ch2)))
				{
					paramName = paramName.Substring(0, paramName.Length -
							Model.ChannelName(TChannels.Ch2).Length);
				}

				int nodeIndex =
					myTreeView.GetNodeIndex(myTransducer.Id);

				int leafIndex =
					myTreeView.GetLeafIndex(nodeIndex,
					myParameter.Name);

				if (leafIndex == -1) {
					return;
				}
				string unitText = "";
				if (null != myParameter.UnitOutput && null != myParameter.UnitOutput.UnitText) {
					unitText = " " + myParameter.UnitOutput.UnitText;
				}

				if (myParameter is IParameterDouble || myParameter is IParameterSingle) {
					myTreeView.SetLeafText(nodeIndex, leafIndex, myParameter.LocalName, myParameter.Text("f1") + unitText);
				}
				else {
					myTreeView.SetLeafText(nodeIndex, leafIndex, myParameter.LocalName, myParameter.Text() + unitText);
				}
			}
		}

		/// <summary>
		/// Copies the transducer's current values back into its parameters after a database event.
		/// Each assignment raises AfterChange, which redraws the leaf. The TransducerName key
		/// serves as a marker that AddTransducer built this transducer's parameters.
		/// </summary>
		private void TransducerChanged(IPersistentDataTransducer myTransducer)
		{
			// Ignore events generated if the transducer is temporary, or not (yet) added by AddTransducer
			if (myTransducer == null || myTransducer.IsTemporaryTransducer == true || !myParameters.Contains(myTransducer.Id + "TransducerName")) {
				return;
			}
			int nodeIndex =
				myTreeView.GetNodeIndex(myTransducer.Id);
			IParameter myParameter = (IParameter)myParameters[myTransducer.Id + "TransducerName"];
			myParameter.Value = myTransducer.Name;
			myParameter = (IParameter)myParameters[
				myTransducer.Id + "TransducerSerialNo"];
			myParameter.Value = myTransducer.SerialNo;
			// Only keys that AddTransducer stores for this transducer kind and instrument are
			// read, for example TransducerWeight only for accelerometers on full instruments.
			if (myTransducer is IPersistentDataMicrophoneTransducer) {
				myParameter = (IParameter)myParameters[
												myTransducer.Id + "MicrophoneType"];
				myParameter.Value = ((IPersistentDataMicrophoneTransducer)myTransducer).MicrophoneType;
			}
			if (myTransducer is IPersistentDataAccelerometerTransducer) {
				myParameter = (IParameter)myParameters[
									myTransducer.Id + "AccelerometerType"];
				myParameter.Value = ((IPersistentDataAccelerometerTransducer)myTransducer).AccelerometerType;
			}
			myParameter = (IParameter)myParameters[
				myTransducer.Id + "TransducerDescription"];
			myParameter.Value = myTransducer.Description;

			// Preamp serial no
			myParameter = (IParameter)myParameters[
								myTransducer.Id + "TransducerPreampSerialNo"];
			if (myTransducer is IPersistentDataMicrophoneTransducer) {
				myParameter.Value =
					((IPersistentDataMicrophoneTransducer)myTransducer).PreampSerialNo;
			}
			else {
				myParameter.Value = "";
			}


			myParameter = (IParameter)myParameters[
				myTransducer.Id + "TransducerNominalSensitivity"];
			myParameter.Value = myTransducer.NominalSensitivity;
			if (myTransducer is IPersistentDataMicrophoneTransducer) {
				myParameter = (IParameter)myParameters[
								myTransducer.Id + "TransducerCapacitance"];
				myParameter.Value =
					((IPersistentDataMicrophoneTransducer)myTransducer).Capacitance;
			}
			if ((myTransducer is IPersistentDataAccelerometerTransducer) && instrumentIsFull) {
				myParameter = (IParameter)myParameters[
								myTransducer.Id + "TransducerWeight"];
				myParameter.Value =
					((IPersistentDataAccelerometerTransducer)myTransducer).Weight;
			}
			if (myTransducer is IPersistentDataMicrophoneTransducer) {
				if (instrumentIsFull || model.SlmGeneration >= SlmGeneration.G3) {
					myParameter = (IParameter)myParameters[
										myTransducer.Id + "TransducerUsePolarizationVoltage"];
					myParameter.Value =
						((IPersistentDataMicrophoneTransducer)myTransducer).UsePolarizationVoltage;
				}
			}
			if (myTransducer is IPersistentDataMicrophoneTransducer) {
				myParameter = (IParameter)myParameters[
									myTransducer.Id + "TransducerIsFreeField"];
				myParameter.Value =
					((IPersistentDataMicrophoneTransducer)myTransducer).IsFreeField;
			}
			if (instrumentIsFull) {
				myParameter = (IParameter)myParameters[
					myTransducer.Id + "TransducerIsCCLDPowered"];
				myParameter.Value = myTransducer.IsCCLDPowered;
			}
		}

		/// <summary>
		/// Routes database events to TransducerChanged. Transducer events pass the changed object,
		/// while socket events on the database pass the transducer in userObject.
		/// </summary>
		void PersistentData_Changed(PersistentDataObjectType objectType,
			object changedObject,
			object eventType,
			string oldFullPath,
			object userObject)
		{
			IPersistentDataTransducer myTransducer = null;
			switch (objectType) {
				case PersistentDataObjectType.Transducer:
					PersistentDataTransducerEventType myTransducerEventType;

					myTransducerEventType = (PersistentDataTransducerEventType)eventType;
					switch (myTransducerEventType) {
						case PersistentDataTransducerEventType.Changed:
						case PersistentDataTransducerEventType.ChangedNominalSensitivity:
							myTransducer = (IPersistentDataTransducer)changedObject;
							TransducerChanged(myTransducer);
							break;
						default:
							break;
					}

					break;

				case PersistentDataObjectType.TransducerDatabase:
					PersistentDataTransducerDatabaseEventType
						myTransducerDatabaseEventType;

					myTransducerDatabaseEventType = (
						PersistentDataTransducerDatabaseEventType)eventType;

					myTransducer = (IPersistentDataTransducer)userObject;
					switch (myTransducerDatabaseEventType) {
						case PersistentDataTransducerDatabaseEventType.TopSocketTransducerChanged:
						case PersistentDataTransducerDatabaseEventType.RearSocketTransducerChanged:
						case PersistentDataTransducerDatabaseEventType.SocketChanged:
							TransducerChanged(myTransducer);
							break;
						default:
							break;
					}
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Handles every change to a local tree parameter. It redraws the leaf, then writes the new
		/// value into the owning transducer by parameter name. Changing a type also reloads the
		/// derived fields from the transducer and refreshes the enabled state.
		/// </summary>
		void myParameter_AfterChange(object sender, ParameterEventArgs eventArgs)
		{
			IParameter myParameter = (IParameter)sender;
			IPersistentDataTransducer myTransducer =
				(IPersistentDataTransducer)myParameter.Owner;
			string paramName = myParameter.Name;
			// If the name ends with Ch2's channel name, that suffix is removed so the switch below
			// matches the plain parameter name.
			if (paramName.EndsWith(Model.ChannelName(TChannels.Ch2)))
			{
				paramName = paramName.Substring(0, paramName.Length - Model.ChannelName(TChannels.Ch2).Length);
			}

			int nodeIndex = myTreeView.GetNodeIndex(myTransducer.Id);

			// A parameter stored without a leaf returns -1 and is ignored entirely, including
			// Enabled changes.
			int leafIndex = myTreeView.GetLeafIndex(nodeIndex, myParameter.Name);

			if (leafIndex == -1) {
				return;
			}

			if (eventArgs.Part == ParameterChange.Value ||
				eventArgs.Part == ParameterChange.ValueDomain ||
				eventArgs.Part == ParameterChange.LocalName ||
				eventArgs.Part == ParameterChange.Unit ||
				eventArgs.Part == ParameterChange.UnitOutput) {

				string unitText = "";
				if (null != myParameter.UnitOutput && null != myParameter.UnitOutput.UnitText) {
					unitText = " " + myParameter.UnitOutput.UnitText;
				}
				if (myParameter is IParameterDouble || myParameter is IParameterSingle) {
					myTreeView.SetLeafText(nodeIndex, leafIndex, myParameter.LocalName, myParameter.Text("f1") + unitText);
				}
				else {
					myTreeView.SetLeafText(nodeIndex, leafIndex, myParameter.LocalName, myParameter.Text() + unitText);
				}

				switch (paramName) {
					case "TransducerName":
						// Name and serial number both feed the transducer's friendly name, so the
						// node text and the status panel are refreshed after them.
						myTransducer.Name = myParameter.Text();
						myTreeView.SetNodeText(
							nodeIndex,
							myTransducer.FriendlyName,
							"");
						UpdateInput();
						break;
					case "TransducerSerialNo":
						myTransducer.SerialNo = myParameter.Text();
						// For a probe part of type M4181 or M4939, the serial number is copied to
						// the other part as well, so both halves of a pair keep the same number.
						if (myTransducer is IPersistentDataMicrophonePartTransducer) {
							if (((IPersistentDataMicrophonePartTransducer)myTransducer).OtherPart != null) {
								if ((((IPersistentDataMicrophoneTransducer)myTransducer).MicrophoneType
									== MicrophoneType.M4181)
									|| (((IPersistentDataMicrophoneTransducer)myTransducer).MicrophoneType
									== MicrophoneType.M4939)) {
									((IPersistentDataMicrophonePartTransducer)myTransducer).OtherPart.SerialNo = myParameter.Text();
								}
							}
						}
						myTreeView.SetNodeText(
							nodeIndex,
							myTransducer.FriendlyName,
							"");
						UpdateInput();
						break;
					case "TransducerFamily":
						myTransducer.Family = (Hardware.FamilyEnum)myParameter.Value;
						UpdateEnabled(myTransducer);
						break;
					// Setting the type changes the transducer's derived data. Name, sensitivity,
					// polarization, free field, capacitance, description and CCLD are read back
					// into their parameters, and each assignment redraws its leaf.
					case "MicrophoneType":
						((IPersistentDataMicrophoneTransducer)myTransducer).MicrophoneType = (MicrophoneType)myParameter.Value;
						((IParameter)myParameters[myTransducer.Id + "TransducerName"]
							).Value = myTransducer.Name;
						((IParameter)myParameters[myTransducer.Id +
							"TransducerNominalSensitivity"]).Value =
							myTransducer.NominalSensitivity;
						if (instrumentIsFull || model.SlmGeneration >= SlmGeneration.G3) {
							((IParameter)myParameters[myTransducer.Id +
							"TransducerUsePolarizationVoltage"]).Value =
							((IPersistentDataMicrophoneTransducer)myTransducer).UsePolarizationVoltage;
						}
						((IParameter)myParameters[myTransducer.Id +
							"TransducerIsFreeField"]).Value =
							((IPersistentDataMicrophoneTransducer)myTransducer).IsFreeField;
						((IParameter)myParameters[myTransducer.Id +
							"TransducerCapacitance"]).Value =
							((IPersistentDataMicrophoneTransducer)myTransducer).Capacitance;
						((IParameter)myParameters[myTransducer.Id +
							"TransducerDescription"]).Value =
							myTransducer.Description;
						if (instrumentIsFull) {
							((IParameter)myParameters[myTransducer.Id +
								"TransducerIsCCLDPowered"]).Value =
								myTransducer.IsCCLDPowered;
						}
						// Also set the transducer parameters for the other microphone transducer part
						if (myTransducer is IPersistentDataMicrophonePartTransducer) {
							// For a probe, the other part gets the same type, and its parameters
							// are refreshed from it the same way.
							if (((IPersistentDataMicrophonePartTransducer)myTransducer).OtherPart != null) {
								IPersistentDataTransducer otherTransducer = ((IPersistentDataMicrophonePartTransducer)myTransducer).OtherPart;
								((IPersistentDataMicrophoneTransducer)otherTransducer).MicrophoneType = (MicrophoneType)myParameter.Value;
								((IParameter)myParameters[otherTransducer.Id + "TransducerName"]
									).Value = otherTransducer.Name;
								((IParameter)myParameters[otherTransducer.Id +
									"TransducerNominalSensitivity"]).Value =
									otherTransducer.NominalSensitivity;
								if (instrumentIsFull) {
									((IParameter)myParameters[otherTransducer.Id +
									"TransducerUsePolarizationVoltage"]).Value =
									((IPersistentDataMicrophoneTransducer)otherTransducer).UsePolarizationVoltage;
								}
								((IParameter)myParameters[otherTransducer.Id +
									"TransducerIsFreeField"]).Value =
									((IPersistentDataMicrophoneTransducer)otherTransducer).IsFreeField;
								((IParameter)myParameters[otherTransducer.Id +
									"TransducerCapacitance"]).Value =
									((IPersistentDataMicrophoneTransducer)otherTransducer).Capacitance;
								((IParameter)myParameters[otherTransducer.Id +
									"TransducerDescription"]).Value =
									otherTransducer.Description;
								if (instrumentIsFull) {
									((IParameter)myParameters[otherTransducer.Id +
										"TransducerIsCCLDPowered"]).Value =
										otherTransducer.IsCCLDPowered;
								}
							}
						}
						if ((myTransducer is IPersistentDataMicrophonePartTransducer) && instrumentIsFull) {
							((IParameter)myParameters[myTransducer.Id +
								"MicrophonePart"]).Value =
								((IPersistentDataMicrophonePartTransducer)myTransducer).Part;
							((IParameter)myParameters[myTransducer.Id +
								"MicrophonePair"]).Value =
								((IPersistentDataMicrophonePartTransducer)myTransducer).MicrophonePair;

						}
						// A type change may switch between Unknown and known, which changes which
						// fields are editable.
						UpdateEnabled(myTransducer);
						break;
					case "AccelerometerType":
						((IPersistentDataAccelerometerTransducer)myTransducer)
							.AccelerometerType = (AccelerometerType)myParameter.Value;
						((IParameter)myParameters[myTransducer.Id +
							"TransducerName"]).Value =
							myTransducer.Name;
						((IParameter)myParameters[myTransducer.Id +
							"TransducerNominalSensitivity"]).Value =
							myTransducer.NominalSensitivity;
						((IParameter)myParameters[myTransducer.Id +
							"TransducerDescription"]).Value =
							myTransducer.Description;
						if (instrumentIsFull) {
							((IParameter)myParameters[myTransducer.Id +
					"TransducerIsCCLDPowered"]).Value =
								myTransducer.IsCCLDPowered;
						}
						if (instrumentIsFull) {
							((IParameter)myParameters[myTransducer.Id +
								"TransducerWeight"]).Value =
								((IPersistentDataAccelerometerTransducer)myTransducer).Weight;
						}
						UpdateEnabled(myTransducer);
						break;
					case "TransducerDescription":
						myTransducer.Description = myParameter.Text();
						break;
					case "TransducerPreampSerialNo":
						if (myTransducer is IPersistentDataMicrophoneTransducer) {
							((IPersistentDataMicrophoneTransducer)
								myTransducer).PreampSerialNo = myParameter.Text();
						}
						// Set preamp serial no for the other transducer if it is a probe
						if (myTransducer is IPersistentDataMicrophonePartTransducer) {
							if (((IPersistentDataMicrophonePartTransducer)myTransducer).OtherPart != null) {
								if ((((IPersistentDataMicrophoneTransducer)myTransducer).MicrophoneType
									== MicrophoneType.M4181)
							   || (((IPersistentDataMicrophoneTransducer)myTransducer).MicrophoneType
									== MicrophoneType.M4939)) {

									((IPersistentDataMicrophoneTransducer)
										((IPersistentDataMicrophonePartTransducer)(myTransducer)).OtherPart).PreampSerialNo
										= myParameter.Text();
								}
							}
						}
						break;
					case "TransducerNominalSensitivity":
						myTransducer.NominalSensitivity = myParameter.ValueDouble;
						break;
					case "TransducerCapacitance":
						if (myTransducer is IPersistentDataMicrophoneTransducer) {
							((IPersistentDataMicrophoneTransducer)
								myTransducer).Capacitance = myParameter.ValueDouble;
						}
						break;
					case "TransducerWeight":
						if (myTransducer is IPersistentDataAccelerometerTransducer) {
							((IPersistentDataAccelerometerTransducer)
								myTransducer).Weight = myParameter.ValueDouble;
						}
						break;
					case "TransducerUsePolarizationVoltage":
						if (myTransducer is IPersistentDataMicrophoneTransducer) {
							((IPersistentDataMicrophoneTransducer)
								myTransducer).UsePolarizationVoltage = myParameter.ValueBoolean;
						}
						break;
					case "TransducerIsFreeField":
						if (myTransducer is IPersistentDataMicrophoneTransducer) {
							((IPersistentDataMicrophoneTransducer)
								myTransducer).IsFreeField = myParameter.ValueBoolean;
						}
						break;
					case "TransducerIsCCLDPowered":
						myTransducer.IsCCLDPowered = myParameter.ValueBoolean;
						break;
					default:
						break;
				}
			}

			// Enabled changes, usually raised by UpdateEnabled, grey or ungrey the leaf.
			if (eventArgs.Part == ParameterChange.Enabled) {
				myTreeView.SetLeafEnabled(nodeIndex, leafIndex, myParameter.Enabled);
			}
		}
		#endregion
		#region Other Events
		/// <summary>
		/// Opens the matching editor for a clicked leaf, or opens the calibration history for a
		/// link leaf. Leaves that belong to a channel's current transducer are redirected to the
		/// model's system parameter of that channel, so the edit goes to the live setup. Other
		/// transducers edit their local parameter.
		/// </summary>
		private void myTreeView_LeafClick(object sender, EventArgs e)
		{
			CppTreeView2.LeafClickEventArgs leafClickEventArgs = (CppTreeView2.LeafClickEventArgs)e;

			if (leafClickEventArgs.disabledLeaf) {
				return;
			}
			object userObject = ((CppTreeView2.LeafClickEventArgs)e).UserObject;
			int lineNumber = ((CppTreeView2.LeafClickEventArgs)
				e).Line - myTreeView.Scroll;
			if (userObject is TreeViewUserObject) {
				TreeViewUserObject toUser = (TreeViewUserObject)userObject;
				IParameter myParameter = toUser.parameter;
				IPersistentDataTransducer myTransducer = (IPersistentDataTransducer)myParameter.Owner;
				ChannelUsed currentChannel = (ChannelUsed)model.SetupParameters["ChannelUsed"].Value;

				bool handle = false;
				string strChannel = "";
				// With BothChannels, a transducer current on both channels ends with the Ch2
				// suffix, because that check runs second.
				switch (currentChannel) {
					case ChannelUsed.Channel1:
						if (myTransducer == model.GetCurrentTransducer(TChannels.Ch1)
							|| (myTransducer.Id == model.GetCurrentTransducer(TChannels.Ch1)
							.NotTemporaryTransducerId)) {
							handle = true;
						}
						strChannel = Model.ChannelName(TChannels.Ch1);

						break;
					case ChannelUsed.Channel2:
						if (myTransducer == model.GetCurrentTransducer(TChannels.Ch2)
							|| (myTransducer.Id == model.GetCurrentTransducer(TChannels.Ch2)
							.NotTemporaryTransducerId)) {
							handle = true;
						}
						strChannel = Model.ChannelName(TChannels.Ch2);
						break;
					case ChannelUsed.BothChannels:
						if (myTransducer == model.GetCurrentTransducer(TChannels.Ch1)
							|| (myTransducer.Id == model.GetCurrentTransducer(TChannels.Ch1)
							.NotTemporaryTransducerId)) {
							handle = true;
							strChannel = Model.ChannelName(TChannels.Ch1);
						}
						if (myTransducer == model.GetCurrentTransducer(TChannels.Ch2)
							|| (myTransducer.Id == model.GetCurrentTransducer(TChannels.Ch2)
							.NotTemporaryTransducerId)) {
							handle = true;
							strChannel = Model.ChannelName(TChannels.Ch2);
						}
						break;
				}

				if (handle) {
					if (myParameter.Name == "MicrophoneType") {
						if (myTransducer is IPersistentDataMicrophonePartTransducer) {
							if (strChannel == Model.ChannelName(TChannels.Ch1)) {
								myParameterPartMicrophoneTypeCh1.Value =
									model.SystemParameters[myParameter.Name + strChannel].Value;
								myParameter = myParameterPartMicrophoneTypeCh1;
							}
							else {
								myParameterPartMicrophoneTypeCh2.Value =
									model.SystemParameters[myParameter.Name + strChannel].Value;
								myParameter = myParameterPartMicrophoneTypeCh2;
							}
						}
						else {
							if (strChannel == Model.ChannelName(TChannels.Ch1)) {
								myParameterMicrophoneTypeCh1.Value =
									model.SystemParameters[myParameter.Name + strChannel].Value;
								myParameter = myParameterMicrophoneTypeCh1;
							}
							else {
								myParameterMicrophoneTypeCh2.Value =
									model.SystemParameters[myParameter.Name + strChannel].Value;
								myParameter = myParameterMicrophoneTypeCh2;
							}
						}
					}
					else {
						// Other parameters are swapped for the system parameter with the same base
						// name plus the channel suffix.
						myParameter = model.SystemParameters[myParameter.Name + strChannel];
					}
				}
				if (myParameter is IParameterTimeSpan) {
					HandleTimeSpanSetup(
						new Point(myTreeView.Width,
						myTreeView.GlobalLocation.Y + CppControlStyle.LineHeight * lineNumber),
						myParameter, true);
				}
				else if (myParameter is IParameterObject) {
					HandleObjectSetup(
						new Point(myTreeView.Width,
						myTreeView.GlobalLocation.Y + (CppControlStyle.LineHeight * lineNumber)),
						myParameter);
				}
				else if ((myParameter is IParameterString &&
					myParameter.ValueDomain.List.Count == 0)) {
					// Only free-text string parameters (no value list) use the keyboard. The
					// parameter is remembered for KeyBoardInputPanelClosed.
					keyBoardParameter = myParameter;
					ShowKeyBoardInputPanel(
						null,
						new Point(0,
						myTreeView.GlobalLocation.Y + (CppControlStyle.LineHeight * lineNumber)),
						myParameter.Text());
				}
				else if (myParameter is IParameterDouble || myParameter is IParameterSingle) {
					HandleDoubleSingleSetup(
						new Point(myTreeView.Width,
						myTreeView.GlobalLocation.Y + (CppControlStyle.LineHeight * lineNumber)),
						myParameter, true);
				}
				else if (myParameter.Name != "TransducerFamily") {
					// TransducerFamily is never editable from the tree; other enum parameters open
					// a selection list.
					HandleEnumSetup(
						new Point(myTreeView.Width,
						myTreeView.GlobalLocation.Y + (CppControlStyle.LineHeight * lineNumber)),
						myParameter, true);
				}

			}
			else if (userObject is IPersistentDataTransducer) {
				// ExitPreviousPage = false keeps this page behind the history page.
				CalibrationHistoryEventArgs ea =
					new CalibrationHistoryEventArgs((IPersistentDataTransducer)userObject);
				ea.ExitPreviousPage = false;
				applicationController.EnterCalibrationHistoryPage(ea);
			}
		}


		/// <summary>
		/// Checks keyboard input before dispatching it. Serial numbers over 7 characters and names
		/// over 10 get an error box instead of being applied. Example: an 8-character serial number
		/// is not dispatched.
		/// </summary>
		protected override void KeyBoardInputPanelClosed(bool ok)
		{
			base.KeyBoardInputPanelClosed(ok);

			if (ok) {
				if (keyBoardParameter.Name == "TransducerSerialNo" && keyBoardInputPanelString.Length > 7) {
					ShowMessageBox(
								model.Localization.GetString("GUI.Transducers.SerialNoWrong"),
								PopUpButtons.YesAndNo,
								PopUpSeverity.Error,
								new MessageBoxClass.OnAnswered(OnRenameAnswered));
				}
				else if (keyBoardParameter.Name == "TransducerName" && keyBoardInputPanelString.Length > 10) {
					ShowMessageBox(
						model.Localization.GetString("GUI.Transducers.NameWrong"),
						PopUpButtons.YesAndNo,
						PopUpSeverity.Error,
						new MessageBoxClass.OnAnswered(OnRenameAnswered));
				}
				else {
					form.Dispatcher.PutParameter(keyBoardParameter, keyBoardInputPanelString);
				}
			}
		}

		#endregion
		/// <summary>
		/// Updates the input label only for the selected channel; with BothChannels every change is
		/// shown.
		/// </summary>
		private void input_AfterChange(object sender, ParameterEventArgs e)
		{
			IParameter myParameter = (IParameter)sender;
			TChannels channel = Model.GetChannel(myParameter.Name);
			ChannelUsed both = (ChannelUsed)model.SystemParameters["TransducerChannelUsed"].Value;
			switch (both) {
				case ChannelUsed.Channel1:
					if (channel != TChannels.Ch1) return;
					break;
				case ChannelUsed.Channel2:
					if (channel != TChannels.Ch2) return;
					break;
			}
			myStatusPanel.InputValue = myParameter.Text();
		}		

		/// <summary>
		/// A channel switch changes which socket and transducer the panel should show, so both
		/// labels are refreshed.
		/// </summary>
		private void channel_AfterChange(object sender, ParameterEventArgs e) {
			UpdateInput();
			myStatusPanel.ChannelValue = ((IParameter)sender).Text();
		}

		/// <summary>
		/// Subscribed to the PhysicalUnit system parameter. On a value change it brings the system
		/// parameter in line with the sender and refreshes accelerometer sensitivity units through
		/// UpdateUnitTransducer.
		/// </summary>
		private void physicalUnitparameter_AfterChange(object sender, ParameterEventArgs e) {
			if (e.Part == ParameterChange.Value) {
				IParameter pu2261_ = (IParameter)sender;
				PhysicalUnit system = (PhysicalUnit)model.SystemParameters["PhysicalUnit"].Value;
				if (system != (PhysicalUnit)pu2261_.Value) {
					model.SystemParameters["PhysicalUnit"].SetValue((PhysicalUnit)pu2261_.Value);
					this.UpdateUnitTransducer();
				}
			}
			if (e.Part == ParameterChange.Value) {
				IParameter param = sender as IParameter;
				if (param == null) {
					return;
				}
				this.UpdateUnitTransducer();
			}
		}

		/// <summary>
		/// Applies the current unit system to the database and to every accelerometer's sensitivity
		/// display. SI shows mV/(m/s²) and USUK shows mV/g; both store V/(m/s²).
		/// </summary>
		private void UpdateUnitTransducer() {
			PhysicalUnit pu = (PhysicalUnit)model.SystemParameters["PhysicalUnit"].Value;
			IPersistentDataTransducerDatabase tdb = model.PersistentData.TransducerDatabase;
			IParameter param; 
			IParameter pNominalSensitivity = null; 
			IParameter pNominalSensitivity2 = null;
			tdb.CurrentPhysicalUnit = pu;
			IUnit unitIn = null;
			IUnit unitOut = null;
			// Any other PhysicalUnit value leaves both units null.
			if (pu == PhysicalUnit.SI) {
				unitIn = ModelUnits.UnitVPermPers2;
				unitOut = ModelUnits.UnitmVPermPers2;
			}
			else if (PhysicalUnit.USUK == pu) {
				unitIn = ModelUnits.UnitVPermPers2;
				unitOut = ModelUnits.UnitmVPerg;
			}

			// Only accelerometers that have parameter leaves are changed; other families keep
			// their units.
			for (int i = 0; i < tdb.Transducers.Count; i++) {
				IPersistentDataTransducer trans = tdb.Transducers[i];
				if (Hardware.FamilyEnum.Accelerometer == trans.Family) {
					param = myParameters[trans.Id + "TransducerNominalSensitivity"] as IParameter;
					if (param != null) {
						param.Unit = null;
						param.UnitOutput = null;
						param.Unit = unitIn;
						param.UnitOutput = unitOut;
					}
				}
				
			}
			// The system sensitivity parameters follow the same rule for each channel. The
			// unsuffixed key and its family are used for the first channel, the Ch2 suffix for the
			// second, and each changes only when that channel's family is Accelerometer.
			pNominalSensitivity = model.SystemParameters["TransducerNominalSensitivity"];
			if (pNominalSensitivity != null) {
				IParameter pFamily = model.SystemParameters["TransducerFamily"];
				if ((FamilyEnum)pFamily.Value == FamilyEnum.Accelerometer) {
					pNominalSensitivity.Unit = null;
					pNominalSensitivity.UnitOutput = null;
					pNominalSensitivity.Unit = unitIn;
					pNominalSensitivity.UnitOutput = unitOut;
				}
			}
			pNominalSensitivity2 = model.SystemParameters["TransducerNominalSensitivity" + Model.ChannelName(TChannels.Ch2)];
			if (pNominalSensitivity2 != null) {
				IParameter pFamily2 = model.SystemParameters["TransducerFamily" + Model.ChannelName(TChannels.Ch2)];
				if ((FamilyEnum)pFamily2.Value == FamilyEnum.Accelerometer) {
					pNominalSensitivity2.Unit = null;
					pNominalSensitivity2.UnitOutput = null;
					pNominalSensitivity2.Unit = unitIn;
					pNominalSensitivity2.UnitOutput = unitOut;
				}
			}



		}
		
	}
}
