/*
 * Drives a compass-style measurement view: a bar graph showing the current cursor value, and a
 * compass panel whose loudspeaker image is placed left or right from the value's sign and the
 * probe orientation. The constructor builds both panels, parses the saved "TaskCompassView" XML,
 * connects parameters and hooks the owning measurement view's Enter and Exit events. Enter and
 * Exit show or hide the panel buttons, attach or detach the probe click handler and toggle
 * updating. The selected intensity parameter is chosen from a drop-down opened by the parameter
 * label. It is written back to XML by BKXmlSerialize.
 */
using System;
using PRIROLOR.Platform.Utility;
using PRIROLOR.BasicEnv.Presentation;
using System.Xml;
using System.Drawing;
using PRIROLOR.BasicEnv.Hardware;
using PRIROLOR.BasicEnv.DebugTraces;

namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// The constructor must run before any of the event handlers, since it creates the panels and
	/// the selected-parameter object they all use.
	/// </summary>
	public class CompassViewController : SIViewController
	{
        /// <summary>
        /// Set from the view controller passed to the constructor. Its Enter and Exit events decide
        /// when this view updates, so a controller of another type leaves this null and the
        /// constructor's subscription to them fails.
        /// </summary>
        private MeasurementViewController measViewCtrl;
        private CppSIBarGraphPanel barGraphPanel;
        private CppSICompassPanel compassPanel;
        /// <summary>
        /// Scalar parameter restricted to two intensity parameter names. Its string value is the
        /// name that is shown, offered in the drop-down and saved to XML.
        /// </summary>
        private IParameter mySelectedParameter;

        
        /// <summary>
        /// Initializes a new instance of the CompassViewController class.
        /// </summary>
        /// <param name="model"></param>
        /// <param name="parent"></param>
        /// <param name="form"></param>
        /// <param name="viewCtrl"></param>
        /// <param name="xmlReader"></param>
        public CompassViewController(IModel model,
                                CppControl parent,
                                DynamicForm form,
                                ViewController viewCtrl,
                                BKXmlTextReader xmlReader) :
            base(model, parent, form, 8, null)
		{
            measViewCtrl = viewCtrl as MeasurementViewController;
            NoOfDecimals = 1;

            // The value domain built from this object array is what tbpParamLabel_Click later
            // lists in the drop-down, in this order.
            mySelectedParameter = ParameterFactory.CreateScalarParameter("CompassSelected", ParameterDataType.UInt32,
                new object[] {"IntensityCPBZInst100ms", "IntensityCPBAInst100ms"});
            mySelectedParameter.DefaultValue = "IntensityCPBAInst100ms";

            // The bar graph sits at row 3, column 0 of the parent's layout grid.
            barGraphPanel = new CppSIBarGraphPanel(parent);
            barGraphPanel.ElementClass = ElementClass.SIBarGraph;
            barGraphPanel.Location = new Point(0, 0);
            barGraphPanel.Row = 3;
            barGraphPanel.Column = 0;
            parent.CppControls.Add(barGraphPanel);
            // Brings the toolbar back to the front after the bar graph is added, so the new panel
            // does not cover it.
            toolBarPanel.BringToFront();

            compassPanel = new CppSICompassPanel(parent);
            compassPanel.ElementClass = ElementClass.Form;
            parent.CppControls.Add(compassPanel);
            // Parsing comes after both panels exist, because ParseElement writes the saved name
            // into mySelectedParameter.
            ParseObject(xmlReader, "TaskCompassView");
            // Slots 6 and 7 are overwritten after parsing and before Connect, so these two Y-axis
            // names are in place whatever the XML held. UpdateValue recognises them by name.
            parameterNames[6] = "SIYAxisMax";
            parameterNames[7] = "SIYAxisMin";
            Connect();
            StyleManager.theManager.UpdateStyle(parent.CppControls);
            // The view only reacts while its measurement view is entered; Dispose removes these
            // same handlers.
            measViewCtrl.Enter += new EventHandler(CompassViewController_Enter);
            measViewCtrl.Exit += new EventHandler(CompassViewController_Exit);
            mySelectedParameter.AfterChange += new ParameterEventHandler(mySelectedParameter_AfterChange); 
            model.PersistentData.Changed+=new PersistentDataChangedEventHandler(PersistentData_Changed);
        }


        /// <summary>
        /// Shows the compass buttons and attaches the probe click handler only while the view is
        /// active. Exit detaches the handler again, so Enter and Exit must stay paired or the
        /// handler would run more than once per click.
        /// </summary>
        private void CompassViewController_Enter(object sender, EventArgs e)
        {
            compassPanel.LoudspeakerButton.Visible = true;
            compassPanel.ProbeButton.Visible = true;
            compassPanel.ProbeButton.Click += new EventHandler(ProbeButtonClick);
            // Turns on display updates, then announces the view to the dispatcher.
            doUpdate = true;
            form.Dispatcher.PutCommand("CompassEnter");
        }

        private void CompassViewController_Exit(object sender, EventArgs e)
        {
            // Stops updates first, so no value reaches the panels while they are being hidden.
            doUpdate = false;
            compassPanel.LoudspeakerButton.Visible = false;
            compassPanel.ProbeButton.Visible = false;
            compassPanel.ProbeButton.Click -= new EventHandler(ProbeButtonClick);
            form.Dispatcher.PutCommand("CompassExit");
        }

        /// <summary>
        /// Toggles the probe image between the left and right names; any other current name becomes
        /// SI_PROBE_LEFT. The loudspeaker is then repositioned to match the new orientation.
        /// </summary>
        private void ProbeButtonClick(object sender, EventArgs e)
        {
            compassPanel.ProbeButton.IsActive = true;
            if (compassPanel.ProbeButton.ImageName == "SI_PROBE_LEFT")
                compassPanel.ProbeButton.ImageName = "SI_PROBE_RIGHT";
            else
                compassPanel.ProbeButton.ImageName = "SI_PROBE_LEFT";
            UpdateBitMapsOnDirection();
        }

        /// <summary>
        /// Detaches every handler this object put on longer-lived objects (the measurement view,
        /// persistent data, the selected parameter) before disposing the owned panels. The disposed
        /// flag makes a second call do nothing. base.Dispose sits in finally so the base cleanup
        /// runs even if one of these steps throws.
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
                            measViewCtrl.Enter -= new EventHandler(CompassViewController_Enter);
                            measViewCtrl.Exit -= new EventHandler(CompassViewController_Exit);
                            measViewCtrl = null;
                            model.PersistentData.Changed -= new PersistentDataChangedEventHandler(PersistentData_Changed);
                            model.Localization.RemoveAutoLocalization(this, "");
                            if (mySelectedParameter != null)
                            {
                                mySelectedParameter.AfterChange-=new ParameterEventHandler(mySelectedParameter_AfterChange); 
                                IDisposable disposableParam = mySelectedParameter as IDisposable;
                                disposableParam.Dispose();
                                mySelectedParameter = null;
                            }
                            if (barGraphPanel != null)
                            {
                                barGraphPanel.Dispose();
                                barGraphPanel = null;
                            }
                            if (compassPanel != null)
                            {
                                compassPanel.Dispose();
                                compassPanel = null;
                            }
                        }
                    }
                }
                finally
                {
                    base.Dispose(disposing);
                }
            }
        }

        public override void ReConnect()
        {
            // Reconnects using the indices already held, instead of resolving names again as
            // Connect does.
            Connect(indices);
        }

        /// <summary>
        /// Update the parameter in index.
        /// </summary>
        /// <param name="index"></param>
        public override void UpdateValue(int index)
        {
            // A null slot, for example a name that did not resolve, is skipped silently.
            IParameter param = parameters[index];

            if (param == null)
                return;

            switch (param.Name)
            {
                case "SIYAxisMax":
                    // The Y-axis limits are read again from the model's output parameters by name
                    // as Int16, rather than from the slot's parameter object.
                    barGraphPanel.YMax = model.OutputParameters["SIYAxisMax"].ValueInt16;
                    break;

                case "SIYAxisMin":
                    barGraphPanel.YMin = model.OutputParameters["SIYAxisMin"].ValueInt16;
                    break;

                default:
                    base.UpdateValue(index);
                    break;
            }
        }

        /// <summary>
        /// Pushes the cursor value and its sign into the bar graph. The loudspeaker is repositioned
        /// only when the sign differs from the previous one, not on every value.
        /// </summary>
        protected override void FinishUpdateDisplayedValue(short currentCursorValue)
        {            
            barGraphPanel.ValueSI(currentCursorValue, isPositive);
            if (wasPositive != isPositive)
                UpdateBitMapsOnDirection();
        }

        /// <summary>
        /// Places the 50x49 loudspeaker at x=0 (left) or x=140 (right). A positive value with the
        /// probe on the left, or a negative value with the probe on the right, gives the left
        /// position; the other two cases give the right. For example, a negative value with
        /// SI_PROBE_LEFT puts LOUDSPEAKER_RIGHT at (140,0).
        /// </summary>
        private void UpdateBitMapsOnDirection()
        {
            if (isPositive)
            {
                if (compassPanel.ProbeButton.ImageName == "SI_PROBE_LEFT")
                {
                    compassPanel.LoudspeakerButton.Bounds = new Rectangle(0, 0, 50, 49);
                    compassPanel.LoudspeakerButton.ImageName = "LOUDSPEAKER_LEFT";
                }
                else
                {
                    compassPanel.LoudspeakerButton.Bounds = new Rectangle(140, 0, 50, 49);
                    compassPanel.LoudspeakerButton.ImageName = "LOUDSPEAKER_RIGHT";
                }
            }
            else
            {
                if (compassPanel.ProbeButton.ImageName == "SI_PROBE_LEFT")
                {
                    compassPanel.LoudspeakerButton.Bounds = new Rectangle(140, 0, 50, 49);
                    compassPanel.LoudspeakerButton.ImageName = "LOUDSPEAKER_RIGHT";
                }
                else
                {
                    compassPanel.LoudspeakerButton.Bounds = new Rectangle(0, 0, 50, 49);
                    compassPanel.LoudspeakerButton.ImageName = "LOUDSPEAKER_LEFT";
                }
            }
        }
        /// <summary>
        /// Handler for any change in Persistent Data.
        /// </summary>
        /// <param name="objectType"></param>
        /// <param name="changedObject"></param>
        /// <param name="eventType"></param>
        /// <param name="oldFullPath"></param>
        /// <param name="userObject"></param>
        void PersistentData_Changed(PersistentDataObjectType objectType, object changedObject, object eventType, string oldFullPath, object userObject)
        {
        }

        /// <summary>
        /// Event handler for when the parameter label gets clicked.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected override void tbpParamLabel_Click(object sender, EventArgs e)
        {
            // Opens a drop-down of the selected parameter's allowed names. Reason code 2 tags it
            // so SelectedItem knows which choice is being returned.
            CppControl control = (CppControl)sender;
            control.IsActive = true;
            // The drop-down offers no "none" entry, so one of the listed parameters must be
            // chosen.
            allowNoneParameter = false;
            if (mySelectedParameter != null)
            {
                String paramName = mySelectedParameter.ValueString;
                dropdownReason = 2;
                int noOfParams = mySelectedParameter.ValueDomain.ListSize;

                ValueDomainListCollection validValues = (ValueDomainListCollection)mySelectedParameter.ValueDomain.List;
                CppDropDownList.DropDownContents dropDownContents = new CppDropDownList.DropDownContents(noOfParams);
                dropDownContents.Indentation = null;
                dropDownContents.SubMenuIndication = null;
                for (int i = 0; i < noOfParams; i++)
                {
                    String tempParamName = validValues[i].ToString();
                    IParameter param = GetParameter(tempParamName);
                    // Each entry shows the parameter's localized name but carries the parameter
                    // object itself, which SelectedItem reads back.
                    dropDownContents.SelectionNames[i] = param.LocalName;
                    dropDownContents.SelectionObjects[i] = param;
                    // PriorIndex marks the current selection, found by comparing names, so the
                    // list opens on it.
                    if (paramName == tempParamName)
                        dropDownContents.PriorIndex = i;
                }
                ShowDropDownList(dropDownContents, control.GlobalLocation, false);
            }
        }

        /// <summary>
        /// Update local variable on changes of backup or current Value field
        /// of Parameter and update the Curve Parameter Name Label when different 
        /// Curve Parameter is chosen.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eventArgs"></param>
        private void mySelectedParameter_AfterChange(object sender, ParameterEventArgs eventArgs)
		{
			IParameter param=sender as IParameter;
            if (param == null)
                return;

		    // Only changes to the value or default value refresh the selection; other kinds of
		    // change are ignored.
		    switch(eventArgs.Part)
			{
				case PRIROLOR.Platform.Utility.ParameterChange.Value:
                case PRIROLOR.Platform.Utility.ParameterChange.DefaultValue:
					UpdateSelectedParameter(param, parameterName);
					break;
			}
		}

        /// <summary>
        /// The base class handles the selection first. On a confirmed reason-2 selection, the
        /// chosen parameter's name becomes the new selection and the drop-down is closed. A
        /// selection that is not a parameter resets the value to the default instead.
        /// </summary>
        protected override void SelectedItem(bool ok)
        {
            base.SelectedItem(ok);

            if (ok)
            {
                switch (dropdownReason)
                {
                    case 2:
                        if (dropDownSelectedObject != null && dropDownSelectedObject is IParameter)
                        {
                            mySelectedParameter.ValueString = ((IParameter)dropDownSelectedObject).Name;
                            Closed();
                        }
                        else
                        {
                            mySelectedParameter.Value = mySelectedParameter.DefaultValue;
                        }
                        break;
                } 
            }
        }

        #region IPersistable Members
        /// <summary>
        /// Parses the delimited xml string for tag "Parameter"
        /// and displays the stored curve parameter.
        /// </summary>
        /// <param name="xmlReader"></param>
        protected override void ParseElement(BKXmlTextReader xmlReader)
        {
			// Only a "Parameter" element is read; any other tag is passed to DiscardTag.
			String tag = xmlReader.Name;
            switch (tag)
            {
                case "Parameter" :
                    try
					{
						xmlReader.Read();
						if(xmlReader.NodeType == XmlNodeType.Text)
						{
							mySelectedParameter. ValueString = xmlReader.Value;
						}
                    }
					catch
					{
						// If reading or assigning the saved name throws, for example because the
						// name is outside the allowed list, the default intensity parameter is
						// used.
						mySelectedParameter.Value = mySelectedParameter.DefaultValue;
    
					}
                    break;
                default :
                    DiscardTag(xmlReader, tag);
                    break;
            }
        }


        /// <summary>
        /// Saves the current curve selected.
        /// </summary>
        /// <param name="xmlTextWriter"></param>
        public override void BKXmlSerialize(XmlTextWriter xmlTextWriter)
        {
            // Writes the same element names that the constructor's ParseObject and ParseElement
            // read back, so a saved view restores its selection.
            xmlTextWriter.WriteStartElement("TaskCompassView");         
            xmlTextWriter.WriteStartElement("Parameter");
			xmlTextWriter.WriteString(mySelectedParameter.ValueString);
			xmlTextWriter.WriteEndElement();
            xmlTextWriter.WriteEndElement();
        }
        #endregion
    }
}
