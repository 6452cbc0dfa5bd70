/*
 * Drives a profile chart view for time-history results. The outer controller binds 26 named
 * parameters to the view's cursor, freeze state, markers, annotations, overload points and bar
 * value. Nested graph controllers feed the plotted samples of a user-chosen parameter; the XML
 * constructor makes one per Graph element and the bare constructor makes a single one. Parameter
 * changes arrive through UpdateValue and UpdateExtended and are applied to the view under
 * lock(profile), the same lock a graph controller takes when it reloads samples. User actions in
 * the view are queued on form.Dispatcher and later write parameters back, mainly FreezeMode (slot
 * 4), CurrentLoggingTime-Set (slot 24) and the marker histories. A drag stores its range in
 * startZone, stopZone and finalZone and the prior freeze state in wasFrozen; the drop-down actions
 * that follow read those fields, and dropDownReason tells SelectedItem which menu a pick came
 * from.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Globalization;
using System.Threading;
using System.Collections.Generic;
using System.Xml;
using PRIROLOR.Platform.Utility;
using PRIROLOR.BasicEnv.Presentation;
using PRIROLOR.BasicEnv.Storage;

namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// Owns the CppProfileView it creates: it adds the view to the parent's controls, and Dispose
	/// removes and disposes it. The GraphController instances in graphs draw into that same view
	/// object.
	/// </summary>
	public class ProfileController : ParameterController
	{
		/// <summary>
		/// Feeds one plotted curve. It keeps a chosen parameter name and an available-parameter
		/// group separately for the Logged, Fast and Report result modes, switches between them
		/// when ResultSelector changes, and copies the chosen parameter's time history into the
		/// view. ConnectAllParameters sets its three slots: 0 the plotted parameter, 1
		/// ResultSelector, 2 UpdateFinished-Result.
		/// </summary>
		private class GraphController : ParameterController
		{
			/// <summary>
			/// Same view instance as the outer controller's profile; both lock it before changing
			/// it.
			/// </summary>
			private CppProfileView profile;
			private int graphNumber;
			private bool connected = false;
			private bool live = false;
			private string loggedParameter;
			private string reportParameter;
			private string fastParameter;
			/// <summary>
			/// Sample buffers reused by every ReloadGraph call; only the first NumberEntries
			/// entries are rewritten, and that count is passed to SetValues alongside them.
			/// </summary>
			private short[] yValues = new short[100];
			private DateTime[] xValues = new DateTime[100];
			/// <summary>
			/// Cast from -1 so that the first ResultSelector value seen by UpdateValue compares
			/// unequal and runs the reconnect branch, as long as the selector never reports -1.
			/// </summary>
			private OutputParameterGroupIndex currentIndex = (OutputParameterGroupIndex) (-1);
			/// <summary>
			/// One parameter group per result mode, filled from the ParameterGroup,
			/// ParameterReportGroup and ParameterGroupFast elements. availableParameters points at
			/// the group for the current mode, and Dispose releases all three.
			/// </summary>
			private UserInterfaceParameterCollection loggedAvailableParameters;
			private UserInterfaceParameterCollection reportAvailableParameters;
			private UserInterfaceParameterCollection fastAvailableParameters;
			/// <summary>
			/// Re-entrancy guards. While either is set, UpdateValue ignores every slot except 1, so
			/// value notifications raised while connecting or while handling a mode change do not
			/// start a nested ReloadGraph.
			/// </summary>
			private bool inUpdate = false;
			private bool inConnect = false;
			/// <summary>
			/// Created disarmed. ReloadGraph arms it at 2000 ms while a measurement is busy and
			/// disarms it once a reload gets past that check, so a postponed reload is retried
			/// until the measurement is no longer busy.
			/// </summary>
			private System.Threading.Timer updateTimer;
			/// <summary>
			/// Set by DeConnect and cleared by ReConnect. While it is set, a ResultSelector change
			/// only records currentIndex and leaves slot 0 on the placeholder parameter.
			/// </summary>
			private bool isDeconnected = false;

			/// <summary>
			/// Builds the graph from a Graph XML element. The groups, profile and timer are
			/// assigned before ParseObject because ParseElement looks groups up by name, and its
			/// ConnectAllParameters calls reach ReloadGraph, which uses both the profile and
			/// updateTimer.
			/// </summary>
			public GraphController(IModel model, object parent, DynamicForm form,
				ArrayList parameterGroups, ArrayList selectionCollections, BKXmlTextReader xmlReader,
				CppProfileView profile, int graphNumber) : base(model, parent, form)
			{
				this.parameterGroups = parameterGroups;
				this.selectionCollections = selectionCollections;
				this.graphNumber = graphNumber;
				this.profile = profile;
				// Clicking the parameter label in the view opens this graph's parameter chooser.
				profile.ParameterClick += new EventHandler(parameterLabel_Click);
				updateTimer = new System.Threading.Timer(new TimerCallback(timerTick), null,
					Timeout.Infinite, Timeout.Infinite);
				// Reads the Graph element's children. Depending on ResultSelector, this may
				// connect slot 0 and then deconnect it straight away.
				ParseObject(xmlReader, "Graph");
			}
			/// <summary>
			/// Builds an unconnected graph for the non-XML path; the model, groups and available
			/// parameters arrive later through Initialize.
			/// </summary>
			public GraphController(IModel model, object parent, DynamicForm form,
				CppProfileView profile, int graphNumber) : base(model, parent, form)
			{
				this.model = model;
				this.graphNumber = graphNumber;
				this.profile = profile;
				profile.ParameterClick += new EventHandler(parameterLabel_Click);
				updateTimer = new System.Threading.Timer(new TimerCallback(timerTick), null,
					Timeout.Infinite, Timeout.Infinite);
			}

			/// <summary>
			/// Disposes the timer and the three per-mode groups only once. base.Dispose runs in
			/// finally, so base cleanup still happens if one of those Dispose calls throws.
			/// </summary>
			protected override void Dispose(bool disposing)
			{
				if (!disposed)
				{
					try
					{
						if (disposing)
						{
							// Taken under lock(this), so disposing the timer does not interleave
							// with other code that locks this controller.
							lock (this)
								updateTimer.Dispose();
							if (loggedAvailableParameters != null)
							{
								loggedAvailableParameters.Dispose();
								loggedAvailableParameters = null;
							}
							if (reportAvailableParameters != null)
							{
								reportAvailableParameters.Dispose();
								reportAvailableParameters = null;
							}
							if (fastAvailableParameters != null)
							{
								fastAvailableParameters.Dispose();
								fastAvailableParameters = null;
							}
						}
					}
					finally
					{
						base.Dispose(disposing);
					}
				}
			}

			/// <summary>
			/// Rebinds the graph for reuse. A graph that is already connected is disconnected first
			/// so its old subscriptions are released. Slot 0 is then connected to the given
			/// parameter, or to the parameter named by the localized GUI.Graph.None text when none
			/// is given.
			/// </summary>
			internal void Initialize(IModel model, ArrayList parameterGroups, ArrayList selectionCollections,
				int graphNumber, UserInterfaceParameterCollection availableParameters, IParameter parameter)
			{
				if (connected)
				{
					Disconnect();
					connected = false;
				}
				this.model = model;
				this.parameterGroups = parameterGroups;
				this.selectionCollections = selectionCollections;
				this.graphNumber = graphNumber;
				this.availableParameters = availableParameters;
				if (parameter != null)
				{
					ConnectAllParameters(parameter.Name);
				}
				else
				{
					ConnectAllParameters(model.Localization.GetString("GUI.Graph.None"));
				}
				connected = true;
			}

			/// <summary>
			/// The plotted parameter in slot 0, or null while the parameters array is unset.
			/// </summary>
			public IParameter MainParameter
			{
				get
				{
					if (parameters != null)
						return parameters[0];
					else
						return null;
				}
			}

			/// <summary>
			/// Write-only. ReloadGraph reads it to place the cursor at the axis end time while
			/// live, and at the current logging time while frozen.
			/// </summary>
			public bool Live
			{
				set { live = value; }
			}

			// Event handlers
			private void parameterLabel_Click(object sender, EventArgs e)
			{
				// Opens the parameter chooser under the clicked label. Beyond marking the label
				// active, nothing happens without an available group, for example in Total mode,
				// where UpdateValue clears it. Group browsing is hidden only in Fast mode, and the
				// None entry is not offered from here. The currently plotted parameter, if any, is
				// passed along.
				CppLabel label = (CppLabel) sender;
				label.IsActive = true;
				if (availableParameters == null)
					return;

				if ((int)GetParameter("ResultSelector").Value == (int) OutputParameterGroupIndex.Fast)
					showGroups = false;
				else
					showGroups = true;

				allowNoneParameter = false;

				if (parameters == null || parameters[0] == null)
					ShowParameters(label.GlobalLocation, label.Width, null);
				else
					ShowParameters(label.GlobalLocation, label.Width, parameters[0]);
			}

			/// <summary>
			/// Handles the pick from the chooser after the base class has processed it; a cancel
			/// returns at once. A Command is invoked and a parameter or group entry is plotted. A
			/// null selection connects by dropDownSelectedItem, which is used as the parameter
			/// name.
			/// </summary>
			protected override void SelectedItem(bool ok) // Change to another parameter or store empty
			{
				base.SelectedItem(ok);
				if (!ok)
					return;

				// it is a command
				if (dropDownSelectedObject != null && dropDownSelectedObject is ParameterController.Command) 
				{
					ParameterController.Command cmd = (ParameterController.Command) dropDownSelectedObject;
					if (cmd != null)
						cmd.Invoke();
				}
				// it is paramater to connect
				else if (dropDownSelectedObject != null)
				{
					if (form.ActiveDropDown != 0)		// It is the ParameterList
					{
						IParameter[] connectParameters = new IParameter[1];
						connectParameters[0] = (IParameter) dropDownSelectedObject;
						// Tells the available group that its last entry is replaced by the new
						// choice. This happens only when something was already plotted.
						if ((parameters != null) && (parameters[0] != null))
							availableParameters.OnParameterChanged(availableParameters[availableParameters.Count - 1],
								connectParameters[0]);
						ConnectAllParameters(connectParameters[0].Name);
						CloseAll();
					}
					else					// It is the ParameterGroupList
					{
						IParameter[] connectParameters = new IParameter[1];
						connectParameters[0] = GetParameter((String) dropDownSelectedObject);
						// In the group-list case, the replaced entry passed along is the currently
						// plotted parameter rather than the group's last entry.
						if ((parameters != null) && (parameters[0] != null))
							availableParameters.OnParameterChanged(parameters[0], connectParameters[0]);

						ConnectAllParameters(connectParameters[0].Name);
						Closed();
					}
				}
				// None Selected
				else
				{
					// With no object behind the row, the row's own item is used as the name to
					// connect, which is how the None entry ends up on the placeholder.
					ConnectAllParameters(dropDownSelectedItem);
					Closed();
				}
			}

			/// <summary>
			/// Connects all three slots in one go and records the plotted name under the current
			/// mode, so a later mode switch can return to it. Example: with ResultSelector at Fast
			/// and parameter X, fastParameter becomes X while loggedParameter and reportParameter
			/// keep their values; in Total none of the three changes. inConnect is held across
			/// ConnectToParameter and ReloadGraph, so notifications for slots 0 and 2 during the
			/// connect are ignored and the graph loads once.
			/// </summary>
			protected override void ConnectAllParameters(string parameter)
			{
				IParameter[] connectParameters = new IParameter[3];
				connectParameters[0] = GetParameter(parameter);
				connectParameters[1] = GetParameter("ResultSelector");
				connectParameters[2] = GetParameter("UpdateFinished-Result");
				if ((int)connectParameters[1].Value == (int) OutputParameterGroupIndex.Fast)
					fastParameter = connectParameters[0].Name;
				else if ((int)connectParameters[1].Value == (int) OutputParameterGroupIndex.Logged)
					loggedParameter = connectParameters[0].Name;
				else if ((int)connectParameters[1].Value == (int)OutputParameterGroupIndex.Report)
					reportParameter = connectParameters[0].Name;
				profile.GraphEnabled = true;

				// Profile drawing is disabled only in Total mode, where ReloadGraph also returns
				// without loading samples.
				profile.ProfileEnabled = !((int)connectParameters[1].Value == (int) (OutputParameterGroupIndex.Total));
				inConnect = true;
				ConnectToParameter(connectParameters);
				ReloadGraph();
				inConnect = false;
			}

			/// <summary>
			/// Swaps only slot 0 for a mode change and leaves the ResultSelector and UpdateFinished
			/// subscriptions in place. The AfterChange handler moves from the old parameter to the
			/// new one, so the old one stops driving this graph, and the name, value, unit and
			/// enabled state are pushed for slot 0. If the name resolves to no parameter or the
			/// slots are not set up yet, only the remembered name and a reload happen.
			/// </summary>
			private void ConnectMainParameter(string parameter)
			{
				IParameter connectParameter = GetParameter(parameter);
				if ((int)GetParameter("ResultSelector").Value == (int) OutputParameterGroupIndex.Fast)
					fastParameter = parameter;
				else if ((int)GetParameter("ResultSelector").Value == (int) OutputParameterGroupIndex.Logged)
					loggedParameter = parameter;
				else if ((int)GetParameter("ResultSelector").Value == (int)OutputParameterGroupIndex.Report)
					reportParameter = parameter;
				profile.GraphEnabled = true;
				inConnect = true;
				if (connectParameter != null && parameters != null && parameters.Length > 0)
				{
					if (parameters[0] != null)
						parameters[0].AfterChange -= afterChange;
					parameters[0] = connectParameter;
					parameters[0].AfterChange += afterChange;
					UpdateName(0);
					UpdateValue(0);
					UpdateUnit(0);
					UpdateEnabled(0);
				}
				ReloadGraph();
				inConnect = false;
			}

			/// <summary>
			/// Restores the plotted parameter remembered for the current mode after DeConnect.
			/// Total matches no case, so slot 0 stays on the placeholder, and isDeconnected is
			/// cleared either way.
			/// </summary>
			public override void ReConnect()
			{
				switch ((OutputParameterGroupIndex) GetParameter("ResultSelector").Value)
				{
					case OutputParameterGroupIndex.Logged:
						ConnectMainParameter(loggedParameter);
						break;
					case OutputParameterGroupIndex.Fast:
						ConnectMainParameter(fastParameter);
						break;
					case OutputParameterGroupIndex.Report:
						ConnectMainParameter(reportParameter);
						break;
				}
				isDeconnected = false;
			}

			/// <summary>
			/// Parks the graph. Slot 0 loses its AfterChange handler and is replaced by the
			/// no-parameter placeholder, while slots 1 and 2 stay connected, so mode changes and
			/// update-finished notifications still arrive. A null slot array makes this a no-op,
			/// and isDeconnected is then not set.
			/// </summary>
			public override void DeConnect()
			{
				if (parameters == null)
					return;
					
				int length = parameters.Length;

				if (length > 0)
				{
					parameters[0].AfterChange -= afterChange;
					parameters[0] = GetParameter(ParameterController.noParameterName);
				}
				isDeconnected = true;
			}

			public override void Disconnect()
			{
				base.Disconnect();
			}

			/// <summary>
			/// Runs on a thread-pool thread. If the measurement is still busy, the timer is left
			/// running and fires again 2000 ms later; otherwise it is disarmed before reloading.
			/// </summary>
			private void timerTick(object state)
			{
				if (!model.TemplateModel.MeasurementBusy)
				{
					updateTimer.Change(Timeout.Infinite, Timeout.Infinite);
					ReloadGraph();
				}
			}

			/// <summary>
			/// Copies the plotted parameter's time history into the view. It returns early in Total
			/// mode, while SettingResultSelector is true, and for a parameter without a time
			/// history; while a measurement is busy it only arms the retry timer. Values are read
			/// under the parameter lock and written to the view under lock(profile), the lock the
			/// outer controller also uses for view changes.
			/// </summary>
			private void ReloadGraph()
			{
				if ((OutputParameterGroupIndex) parameters[1].Value == OutputParameterGroupIndex.Total)
					return;
				if ((bool) GetParameter("SettingResultSelector").Value)
					return;
				if (model.TemplateModel.MeasurementBusy)
				{
					updateTimer.Change(2000, 2000);
					return;
				}
				updateTimer.Change(Timeout.Infinite, Timeout.Infinite);

				DateTimeZone start;
				DateTimeZone stop;
				int loggingPeriod;
				string dateTimeFormatString;
				DateTime currentTime;
				int length;

				IParameter parameter = parameters[0];
				IParameterTimeHistory timeHistory = parameter as IParameterTimeHistory;
				IParameterLock parameterLock = timeHistory as IParameterLock;
				if (timeHistory == null)
					return;

				lock (profile)
				{
					parameterLock.Lock(); // Lock and protect values
					try
				    {
						// Start and stop take their time zone from the history's own bounds,
						// falling back to UtcNow minus 100 s and UtcNow. Their DateTime is then
						// overwritten from LoadLoggingTimeBegin and LoadLoggingTimeEnd when those
						// parameters exist. Example: with neither the bounds nor the load
						// parameters present, the axis covers the last 100 seconds.
						start = timeHistory.StartTime != null ? (DateTimeZone) timeHistory.StartTime.Clone() :
							(DateTimeZone) DateTime.UtcNow.AddSeconds(-100);
						stop = timeHistory.EndTime != null ? (DateTimeZone) timeHistory.EndTime.Clone() : (DateTimeZone) DateTime.UtcNow;
						start.DateTime = GetParameter("LoadLoggingTimeBegin") != null ?
							GetParameter("LoadLoggingTimeBegin").ValueDateTime : DateTime.UtcNow.AddSeconds(-100);
						stop.DateTime = GetParameter("LoadLoggingTimeEnd") != null ?
							GetParameter("LoadLoggingTimeEnd").ValueDateTime : DateTime.UtcNow;
						// Milliseconds per sample; a one-second period gives 1000. The view's
						// period and time format are reassigned only when this differs from the
						// value the view already has.
						loggingPeriod = (int) timeHistory.Period.TotalMilliseconds;
						// The second flag passed to the format lookup is true only in Fast mode,
						// the same choice TimeFormatter and the outer UpdateValue make.
						dateTimeFormatString = form.PreferencesParameters.DateTimeFormat.GetFormatString(false,
							(OutputParameterGroupIndex) GetParameter("ResultSelector").Value == OutputParameterGroupIndex.Fast);
						// Captured inside the lock and used after it as the cursor time when the
						// graph is not live.
						currentTime =
							((DateTimeZone) GetParameter("CurrentLoggingTime-Result").Value).ToLocalTime();
						
						length = timeHistory.NumberEntries;

						// Each sample's time is converted to local time. For a disabled parameter,
						// every value becomes Int16.MinValue instead of being dropped, so x and y
						// stay paired and the count passed to SetValues stays at NumberEntries.
						for (int j = 0; j < length; j++)
						{
							ITimeHistoryRecord thr = timeHistory.Values(j);
							xValues[j] = thr.Time.ToLocalTime();
							//Only show graphs of enabled parameters
							if (parameter.Enabled)
								yValues[j] = thr.ValueInt16;
							else
								yValues[j] = Int16.MinValue;
						}
					}
					finally
					{
						// Released in finally, so a failing record read cannot leave the history
						// locked.
						parameterLock.Unlock();
					}
				
					// The axis and data changes are bracketed by SuspendUpdate and ResumeUpdate,
					// and all of it still runs under lock(profile).
					profile.SuspendUpdate();
					if (profile.LoggingPeriod != loggingPeriod)
					{
						profile.LoggingPeriod = loggingPeriod;
						profile.TimeFormatString = dateTimeFormatString;
					}
					profile.MinTime = start.ToLocalTime();
					profile.MaxTime = stop.ToLocalTime();
					profile.StartTime = start.ToLocalTime();
					profile.SetValues(xValues, yValues, length);
					profile.ResumeUpdate();

					// The cursor goes to the axis end while live, and to
					// CurrentLoggingTime-Result, read earlier under the parameter lock, while
					// frozen.
					if (live)
						profile.CursorTime = stop.ToLocalTime();
					else
						profile.CursorTime = currentTime;
				}
			}

			/// <summary>
			/// Only slot 0 has a view counterpart, the parameter name; other indices do nothing. A
			/// failure is traced with the parameter name and rethrown as InvalidOperationException
			/// only in development builds.
			/// </summary>
			public override void UpdateName(int index)
			{
				if (parameters[index] == null)
					return;
				try
				{
					switch (index)
					{
						case 0:
							profile.ParameterName = parameters[index].LocalName;
							break;
					}
				}
				catch
				{
					string text = "ProfCtrl." + UN + colon + parameters[index].Name;
					DebugTraces.DebugPrint.Trace(text, true);
					if (isDevelopmentBuild)
						throw new InvalidOperationException(text);
				}
			}

			/// <summary>
			/// Follows the same pattern as UpdateName; a null UnitOutput leaves the previous unit
			/// text in place.
			/// </summary>
			public override void UpdateUnit(int index)
			{
				if (parameters[index] == null)
					return;
				try 
				{ 
					switch (index)
					{
						case 0:
							if (parameters[index].UnitOutput != null)
								profile.UnitString = parameters[index].UnitOutput.UnitText;
							break;
					}
				}
				catch 
				{ 
					string text = "ProfCtrl." + UU + colon + parameters[index].Name;
					DebugTraces.DebugPrint.Trace(text, true);
					if (isDevelopmentBuild)
						throw new InvalidOperationException(text);
				}
			}

			/// <summary>
			/// Slot 1 (ResultSelector) is handled even during a connect, because it is what
			/// switches the plotted parameter; slots 0 and 2 are ignored while inUpdate or
			/// inConnect is set. On a mode change, the parameter and group remembered for the new
			/// mode are connected. For example, Logged to Fast connects fastParameter and makes
			/// fastAvailableParameters the chooser source. Total and any other value connect the
			/// placeholder and clear the group. Slot 2 (UpdateFinished-Result) triggers a reload.
			/// </summary>
			public override void UpdateValue(int index)
			{
				if (index != 1)
				{
					if (inUpdate || inConnect)
						return;
				}
				if (parameters[index] == null)
					return;
				base.UpdateValue(index);
				inUpdate = true;
				switch (index)
				{
					case 1:
						if ((OutputParameterGroupIndex) parameters[1].Value != currentIndex)
						{
							if(!isDeconnected)
							{
								// For some strange reason, sometimes name and unit updated not happens
								if ((OutputParameterGroupIndex) parameters[1].Value == OutputParameterGroupIndex.Logged)
								{
									ConnectMainParameter(loggedParameter);
									availableParameters = loggedAvailableParameters;
								}
								else if ((OutputParameterGroupIndex) parameters[1].Value == OutputParameterGroupIndex.Fast)
								{
									ConnectMainParameter(fastParameter);
									availableParameters = fastAvailableParameters;
								}
								else if ((OutputParameterGroupIndex) parameters[1].Value == OutputParameterGroupIndex.Report)
								{
									ConnectMainParameter(reportParameter);
									availableParameters = reportAvailableParameters;
								}
								else
								{
									ConnectMainParameter(noParameterName);
									availableParameters = null;
								}
								lock (profile)
									profile.ProfileEnabled = ((int)parameters[1].Value != (int) OutputParameterGroupIndex.Total);
							}

							// Recorded even while deconnected, so the next notification for the
							// same mode does not redo the switch.
							currentIndex = (OutputParameterGroupIndex) parameters[1].Value;
						}
						break;
					case 2:
						ReloadGraph();
						break;
				}
				inUpdate = false;
			}

			/// <summary>
			/// Reads one child of the Graph element. Parameter names are stored per mode; only the
			/// element that matches the current ResultSelector connects, and it is deconnected
			/// again straight away, so slot 0 holds the placeholder until ReConnect. The Parameter
			/// element also connects the placeholder in Total mode.
			/// </summary>
			protected override void ParseElement(BKXmlTextReader xmlReader)
			{
				string parseObject = xmlReader.Name;
				switch (parseObject)
				{
					case "Parameter":
						xmlReader.Read();
						if (xmlReader.NodeType == XmlNodeType.Text)
                        {
							loggedParameter = xmlReader.Value;
							if ((int)GetParameter("ResultSelector").Value == (int) OutputParameterGroupIndex.Logged)
							{
								ConnectAllParameters(loggedParameter);
								DeConnect();
							}
							else if ((int)GetParameter("ResultSelector").Value == (int) OutputParameterGroupIndex.Total)
							{
								ConnectAllParameters(noParameterName);
								DeConnect();
							}
                        }
						break;
					case "ParameterReport":
						xmlReader.Read();
						if (xmlReader.NodeType == XmlNodeType.Text)
						{
							reportParameter = xmlReader.Value;
							if ((int)GetParameter("ResultSelector").Value == (int)OutputParameterGroupIndex.Report)
							{
								ConnectAllParameters(reportParameter);
								DeConnect();
							}
						}
						break;
					case "ParameterGroup":
						xmlReader.Read();
						if (xmlReader.NodeType == XmlNodeType.Text)
						{
							string groupName = xmlReader.Value;
							// Marks the matching group InUse. The loop does not stop at the first
							// match, so with duplicate group names the last matching group wins.
							for (int j = 0; j < parameterGroups.Count; j++)
							{
								if (((UserInterfaceParameterCollection) parameterGroups[j]).Name ==
									groupName)
								{
									loggedAvailableParameters = (UserInterfaceParameterCollection) parameterGroups[j];
									loggedAvailableParameters.InUse = true;
									if ((int)GetParameter("ResultSelector").Value == (int) OutputParameterGroupIndex.Logged)
										availableParameters = loggedAvailableParameters;
								}
							}
						}
						break;
					case "ParameterReportGroup":
						xmlReader.Read();
						if (xmlReader.NodeType == XmlNodeType.Text)
						{
							string groupName = xmlReader.Value;
							for (int j = 0; j < parameterGroups.Count; j++)
							{
								if (((UserInterfaceParameterCollection)parameterGroups[j]).Name ==
									groupName)
								{
									reportAvailableParameters = (UserInterfaceParameterCollection)parameterGroups[j];
									reportAvailableParameters.InUse = true;
									if ((int)GetParameter("ResultSelector").Value == (int)OutputParameterGroupIndex.Report)
										availableParameters = reportAvailableParameters;
								}
							}
						}
						break;
					case "ParameterFast":
						xmlReader.Read();
						if (xmlReader.NodeType == XmlNodeType.Text)
						{
							fastParameter = xmlReader.Value;
							if ((int)GetParameter("ResultSelector").Value == (int) OutputParameterGroupIndex.Fast)
							{
								ConnectAllParameters(fastParameter);
								DeConnect();
							}
						}
						break;
					case "ParameterGroupFast":
						xmlReader.Read();
						if (xmlReader.NodeType == XmlNodeType.Text)
						{
							string groupName = xmlReader.Value;
							for (int j=0;j<parameterGroups.Count;j++)
							{
								if (((UserInterfaceParameterCollection) parameterGroups[j]).Name ==
									groupName)
								{
									fastAvailableParameters = (UserInterfaceParameterCollection) parameterGroups[j];
									fastAvailableParameters.InUse = true;
									if ((int)GetParameter("ResultSelector").Value == (int) OutputParameterGroupIndex.Fast)
										availableParameters = fastAvailableParameters;
								}
							}
						}
						break;
				}
			}

			/// <summary>
			/// Writes the Graph element that ParseElement reads back. Parameter, ParameterGroup,
			/// ParameterFast and ParameterGroupFast are written unconditionally; the two report
			/// elements are written only when set.
			/// </summary>
			public override void BKXmlSerialize(XmlTextWriter xmlTextWriter)
			{
				xmlTextWriter.WriteStartElement("Graph");
				xmlTextWriter.WriteStartElement("Parameter");
				xmlTextWriter.WriteString(loggedParameter);
				xmlTextWriter.WriteEndElement();

				xmlTextWriter.WriteStartElement("ParameterGroup");
				xmlTextWriter.WriteString(loggedAvailableParameters.Name);
				xmlTextWriter.WriteEndElement();

				xmlTextWriter.WriteStartElement("ParameterFast");
				xmlTextWriter.WriteString(fastParameter);
				xmlTextWriter.WriteEndElement();

				xmlTextWriter.WriteStartElement("ParameterGroupFast");
				xmlTextWriter.WriteString(fastAvailableParameters.Name);
				xmlTextWriter.WriteEndElement();

				if (reportParameter != null)
				{
					xmlTextWriter.WriteStartElement("ParameterReport");
					xmlTextWriter.WriteString(reportParameter);
					xmlTextWriter.WriteEndElement();
				}


				if (reportAvailableParameters != null)
				{
					xmlTextWriter.WriteStartElement("ParameterReportGroup");
					xmlTextWriter.WriteString(reportAvailableParameters.Name);
					xmlTextWriter.WriteEndElement();
				}
				xmlTextWriter.WriteEndElement();
			}			
		}

		/// <summary>
		/// Tick span added to the start of a marker that has no end time, so the marker can be
		/// drawn. SetCursorText treats any marker whose span reaches this value as still open.
		/// </summary>
		private const long infiniteMakerSpan = 432000000000000L;

		private CppProfileView profile;
		/// <summary>
		/// GraphController instances, numbered in creation order through graphNumber. Most of the
		/// code addresses only graphs[0].
		/// </summary>
		private ArrayList graphs = new ArrayList();
		private int graphNumber = 0;
		/// <summary>
		/// Set by Initialize after its Connect, so a second Initialize disconnects first. The XML
		/// constructor does not set it.
		/// </summary>
		private bool connected = false;

		/// <summary>
		/// Width passed to ShowDropDownList for the drag menu. InitDropDownList recomputes it as
		/// the widest row text plus 2.
		/// </summary>
		private int dropDownListWidth = 30;
		/// <summary>
		/// Drag menu contents, built by InitDropDownList and shown by DispatchedCursorDragEnded.
		/// </summary>
		private CppDropDownList.DropDownContents selectMarker;
		/// <summary>
		/// True while ResultSelector is Total. It is kept across changes so that leaving Total can
		/// restore the cursor text.
		/// </summary>
		private bool total = false;
		/// <summary>
		/// The drag range, ordered so that start is not after stop, in local time and as UTC zones.
		/// finalZone is the zone of the point where the drag ended, whichever direction it went,
		/// and a menu action writes it back to CurrentLoggingTime-Set.
		/// </summary>
		private DateTime start, stop;
		private DateTimeZone startZone, stopZone, finalZone, cursorPosZone;
		/// <summary>
		/// FreezeMode as it was before the drag froze the view. Every drop-down action and a cancel
		/// restore it.
		/// </summary>
		private bool wasFrozen;
		/// <summary>
		/// dropDownReason tells SelectedItem which menu is open: -1 none, 0 the y-axis menu, 1 the
		/// drag menu or its submenus, 2 the delete-markers submenu. selectedMarker is a marker
		/// number from 0 to 5 and addresses parameters[10 + selectedMarker].
		/// </summary>
		private int dropDownReason = -1, selectedMarker = -1;
		private DateTime startSoundRecordingDateTime;
		/// <summary>
		/// Overlap tables for the current drag range. isOverlap has one flag per marker,
		/// isAnnotationsOverlap holds annotation ids, myOverlaps maps delete-submenu rows to marker
		/// numbers, and overlaps counts the delete candidates.
		/// </summary>
		private bool[] isOverlap;
		private int[] isAnnotationsOverlap;
		private int[] myOverlaps;
		private int overlaps;
		/// <summary>
		/// Maps a history record's UserObject to the id returned by profile.Add*Annotation, so
		/// deleted or moved records can be removed from the view by id.
		/// </summary>
		private Hashtable annotationLookup = new Hashtable();
		private IPersistentDataAnnotation currentAnnotation = null;
		/// <summary>
		/// Message box shown during playback. playLock serialises clearing it between the answer
		/// callback and the player's finished callback.
		/// </summary>
		private MessageBoxClass playAnnotation;
		private object playLock = new object();
		/// <summary>
		/// Last playback position, in ticks, pushed to the current logging time.
		/// BufferPlayed_EventHandler pushes again only after a bar interval or a backward jump.
		/// </summary>
		private long elapsedPlayingTicks;
		/// <summary>
		/// True only while a marker-range playback started by PlaySound is running; sound
		/// annotations opened through DoOpenAnnotation do not set it.
		/// </summary>
		private bool mySoundIsPlaying;
		/// <summary>
		/// Set when the drag menu opens, so that ExternalLockBegin closes it; cleared when the
		/// top-level list closes.
		/// </summary>
		private bool closeDuringExternalLock = false;
		/// <summary>
		/// The NoOfDecimals subscription exists only if the XML constructor ran, and Dispose checks
		/// this flag before unsubscribing.
		/// </summary>
		private bool connectedToPreferences = false;
		/// <summary>
		/// Local start and end of each playable sound marker, one row per marker. PlayMarkers
		/// rebuilds it and CurrentStartTime reads it during playback.
		/// </summary>
		private DateTime[,] playTimes;
		/// <summary>
		/// Mirrors the MarkersLoaded parameter; a drag opens the marker menu only when it is true.
		/// </summary>
		private bool markersLoaded = false;

		/// <summary>
		/// Builds the controller from a Profile XML element. ParseObject runs after the view exists
		/// because the Location, Range and Graph elements act on it, and the Graph elements create
		/// the graph controllers. The 26-slot name table is filled before Connect.
		/// InitAnnotationLookup loads existing annotations into the view so that later delete and
		/// move events find their ids.
		/// </summary>
		public ProfileController(IModel model, CppControl parent, DynamicForm form,
			ArrayList parameterGroups, ArrayList selectionCollections, BKXmlTextReader xmlReader) :
			base(model, parent, form)
		{
			this.parameterGroups = parameterGroups;
			this.selectionCollections = selectionCollections;
			NoOfDecimals = 1;
			profile = new CppProfileView(parent);
			profile.TimeFormatter = new PRIROLOR.BasicEnv.Presentation.CppProfileView.TimeFormatterDelegate(
				TimeFormatter);
			profile.ElementClass = ElementClass.Profile;
			profile.YaxisClick += new EventHandler(yAxis_Click);

			profile.CursorDragEnded += new CppProfileView.CursorDragEventHandler(profile_CursorDragEnded);
			profile.CursorDragStarted += new CppProfileView.CursorMoveEventHandler(profile_CursorDragStarted);
			profile.MoveTo += new CppProfileView.CursorMoveEventHandler(profile_MoveTo);

			form.StartVoiceAnnotation += new EventHandler(form_startVoiceAnnotation);
			form.StopVoiceAnnotation += new EventHandler(form_stopVoiceAnnotation);
			form.ExternalLockBegin += new EventHandler(form_ExternalLockBegin);

			profile.PrevMarkerClick += new EventHandler(profile_PrevMarker);
			profile.NextMarkerClick += new EventHandler(profile_NextMarker);

			parent.CppControls.Add(profile);
			ParseObject(xmlReader, "Profile");
			profile.MarkersNotShownText = model.Localization.GetString("GUI.MarkersNotShown");
			// Parameter dependencies
			parameterNames = new string[26];
			// The slot order is fixed, because the code indexes parameters by these positions: 4
			// FreezeMode, 8, 9 and 16 the annotation histories, 10 to 15 Marker1 to Marker6, 17
			// CurrentLoggingTime-Result, 18 ResultSelector, 20, 21 and 23 the overload histories,
			// 24 CurrentLoggingTime-Set. Slot 3 holds the placeholder name.
			parameters = new IParameter[26];
			parameterNames[0] = "MeasState";
			parameterNames[1] = "GuiFullScale";
			parameterNames[2] = "DecimalPoint";
			parameterNames[3] = ParameterController.noParameterName;
			parameterNames[4] = "FreezeMode";
			parameterNames[5] = "TimeFormat";
			parameterNames[6] = "DateFormat";
			parameterNames[7] = "LACF(100ms)";
			parameterNames[8] = "VoiceAnnotation";
			parameterNames[9] = "TextAnnotation";
			parameterNames[10] = "Marker1";
			parameterNames[11] = "Marker2";
			parameterNames[12] = "Marker3";
			parameterNames[13] = "Marker4";
			parameterNames[14] = "Marker5";
			parameterNames[15] = "Marker6";
			parameterNames[16] = "ImageAnnotation";
			parameterNames[17] = "CurrentLoggingTime-Result";
			parameterNames[18] = "ResultSelector";
			parameterNames[19] = "LoggingPeriodTimespan-Result";
			parameterNames[20] = "PersistentOverload-Profile";
			parameterNames[21] = "PersistentOverload-ProfileFast";
			parameterNames[22] = "SoundBufferStartTime";
			parameterNames[23] = "PersistentOverload-Report";
			parameterNames[24] = "CurrentLoggingTime-Set";
			parameterNames[25] = "MarkersLoaded";
			InitAnnotationLookup();
			Connect();
			connectedToPreferences = true;
			GetParameter("NoOfDecimals").AfterChange += NoOfDecimals_AfterChange;
		}

		/// <summary>
		/// Builds a bare controller with one graph, to be set up later by Initialize. Unlike the
		/// XML constructor, it hooks neither MoveTo, the marker buttons, the form's annotation and
		/// lock events nor the time formatter, and it fills no parameter table.
		/// </summary>
		public ProfileController(IModel model, CppControl parent, DynamicForm form) :
			base(model, parent, form)
		{
			NoOfDecimals = 1;
			profile = new CppProfileView(parent);
			profile.ElementClass = ElementClass.Profile;
			profile.YaxisClick += new EventHandler(yAxis_Click);

			profile.CursorDragEnded += new CppProfileView.CursorDragEventHandler(profile_CursorDragEnded);
			profile.CursorDragStarted += new CppProfileView.CursorMoveEventHandler(profile_CursorDragStarted);

			parent.CppControls.Add(profile);
			graphs.Add(new GraphController(model, parent, form, profile, graphNumber++));
		}

		/// <summary>
		/// Reconfigures the controller for reuse: it disconnects if connected, places the view,
		/// rebuilds the parameter table, connects, and then initializes graph 0 as graph number 0.
		/// </summary>
		internal void Initialize(IModel model, int column, int row, 
			ArrayList parameterGroups, ArrayList selectionCollections,
			UserInterfaceParameterCollection availableParameters, IParameter parameter, IParameter parameter2,
			int noOfDecimals)
		{
			if (connected)
			{
				Disconnect();
				connected = false;
			}
			this.model = model;
			this.selectionCollections = selectionCollections;
			NoOfDecimals = noOfDecimals;
			// Column and row are assigned first because the location is derived from their offset
			// to the parent, at 15 units per column and 20 per row. For example, column 5 and row
			// 3 under a parent at column 2, row 1 give (45, 40).
			profile.Column = column;
			profile.Row = row;
			// Move to here
			profile.Location = new Point((profile.Column - ((CppControl) parent).Column) * 15,
				(profile.Row - ((CppControl) parent).Row) * 20);
			profile.MarkersNotShownText = model.Localization.GetString("GUI.MarkersNotShown");
			// Parameter dependencies
			parameterNames = new string[26];
			parameters = new IParameter[26];
			parameterNames[0] = "MeasState";
			parameterNames[1] = "GuiFullScale";
			parameterNames[2] = "DecimalPoint";
			parameterNames[3] = ParameterController.noParameterName;
			parameterNames[4] = "FreezeMode";
			parameterNames[5] = "TimeFormat";
			parameterNames[6] = "DateFormat";
			parameterNames[7] = "LACF(100ms)";
			parameterNames[8] = "VoiceAnnotation";
			parameterNames[9] = "TextAnnotation";
			parameterNames[10] = "Marker1";
			parameterNames[11] = "Marker2";
			parameterNames[12] = "Marker3";
			parameterNames[13] = "Marker4";
			parameterNames[14] = "Marker5";
			parameterNames[15] = "Marker6";
			parameterNames[16] = "ImageAnnotation";
			parameterNames[17] = "CurrentLoggingTime-Result";
			parameterNames[18] = "ResultSelector";
			parameterNames[19] = "LoggingPeriodTimespan-Result";
			parameterNames[20] = "PersistentOverload-Profile";
			parameterNames[21] = "PersistentOverload-ProfileFast";
			parameterNames[22] = "SoundBufferStartTime";
			parameterNames[23] = "PersistentOverload-Report";
			parameterNames[24] = "CurrentLoggingTime-Set";
			parameterNames[25] = "MarkersLoaded";
			Connect();
			connected = true;
			((GraphController) graphs[0]).Initialize(model, parameterGroups, selectionCollections, 
				0, availableParameters, parameter);
		}

		/// <summary>
		/// Seeds the view with the sound, text and image annotations already in their histories,
		/// each placed at its local start time. Hashtable.Add throws on a repeated key, so each
		/// record's UserObject must be unique across all three histories.
		/// </summary>
		private void InitAnnotationLookup()
		{
			IParameterTimeHistory annotationParameter = GetParameter("VoiceAnnotation") as IParameterTimeHistory;
			int nofEntries = annotationParameter.NumberEntries;
			for (int j = 0; j < nofEntries; j++)
			{
				ITimeHistoryRecord record = annotationParameter.Values(j);
				annotationLookup.Add(record.UserObject,
					profile.AddSoundAnnotation(record.ValueMarker.StartTime.ToLocalTime(), record));
			}
			annotationParameter = GetParameter("TextAnnotation") as IParameterTimeHistory;
			nofEntries = annotationParameter.NumberEntries;
			for (int j = 0; j < nofEntries; j++)
			{
				ITimeHistoryRecord record = annotationParameter.Values(j);
				annotationLookup.Add(record.UserObject,
					profile.AddTextAnnotation(record.ValueMarker.StartTime.ToLocalTime(), record));
			}
			annotationParameter = GetParameter("ImageAnnotation") as IParameterTimeHistory;
			nofEntries = annotationParameter.NumberEntries;
			for (int j = 0; j < nofEntries; j++)
			{
				ITimeHistoryRecord record = annotationParameter.Values(j);
				annotationLookup.Add(record.UserObject,
					profile.AddImageAnnotation(record.ValueMarker.StartTime.ToLocalTime(), record));
			}
		}
		
		/// <summary>
		/// Rebuilds every overload point for the current result mode: Logged uses slot 20, Fast 21,
		/// Report 23, and Total keeps the default of 20. Times are copied out under the parameter
		/// lock first, with non-overload records marked as DateTime.MinValue, so this method never
		/// holds the parameter lock and the view lock together.
		/// </summary>
		private void RefreshOverload()
		{
			int parameterOverloadNo = 20;
			switch ((OutputParameterGroupIndex) parameters[18].Value)
			{
				case OutputParameterGroupIndex.Logged:
					parameterOverloadNo = 20;
					break;
				case OutputParameterGroupIndex.Fast:
					parameterOverloadNo = 21;
					break;
				case OutputParameterGroupIndex.Report:
					parameterOverloadNo = 23;
					break;
			}

			IParameterTimeHistory timeHistory = parameters[parameterOverloadNo] as IParameterTimeHistory;
			IParameterLock parameterLock = timeHistory;
			parameterLock.Lock();
			int length = timeHistory.NumberEntries;
			DateTime[] overloads = new DateTime[length];
			for (int j = 0; j < length; j++)
			{
				ITimeHistoryRecord record = timeHistory.Values(j);
				overloads[j] = (record.ValueBoolean ? record.Time.ToLocalTime() : DateTime.MinValue);
			}
			parameterLock.Unlock();

			lock (profile)
			{
				// The view's overload list is reset before adding, so after a mode switch only the
				// new history's overloads are shown.
				profile.ResetOverload();
				for (int j = 0; j < length; j++)
				{
					if (overloads[j] != DateTime.MinValue)
						profile.AddOverload(overloads[j]);
				}
			}
		}

		/* The xml-file contains:
		<XML>
			<profile>
				<Size x="x1,x2" y="y1,y2"/>
			</profile>
			<Graph>
				<Parameter>TotalInputPower</Parameter>
				<ParameterGroup>ProfileGroup</ParameterGroup>"
				<ParameterFast>MetricMagnitude(A)Validated</ParameterFast>
				<ParameterGroupFast>MagnitudeAngleGroup</ParameterGroupFast>
				[<ParameterReport>TotalPower(A)Rep</ParameterReport>]
				[<ParameterReportGroup>ReportGroup</ParameterReportGroup>]
			</Graph>
		</XML>
		*/
		
		public override void DeConnect()
		{
			// On leaving the view, the form is told the profile is no longer shown and graph 0
			// parks its plotted parameter. This controller's own 26 slots are not touched here.
			form.isProfileView = false;
			((GraphController) graphs[0]).DeConnect();
		}

		public override void ReConnect()
		{
			// Counterpart of DeConnect: it flags the profile view as shown again and lets graph 0
			// reconnect the parameter remembered for the current mode.
			form.isProfileView = true;
			((GraphController) graphs[0]).ReConnect();
		}

		public override void Disconnect()
		{
			// Disconnects this controller's slots first, then graph 0's.
			base.Disconnect();
			((GraphController) graphs[0]).Disconnect();
		}

		public override void Connect()
		{
			base.Connect();
		}

		public IParameter MainParameter(int graph)
		{
			return ((GraphController) graphs[graph]).MainParameter;
		}
		
		/// <summary>
		/// Axis label callback from the view. The Fast flag follows ResultSelector, and "---" is
		/// returned until slot 18 is connected.
		/// </summary>
		private string TimeFormatter(DateTime dateTime)
		{
			if (parameters != null && parameters[18] != null)
				return form.PreferencesParameters.DateTimeFormat.FormatLocalTime(dateTime, false, (OutputParameterGroupIndex) parameters[18].Value == OutputParameterGroupIndex.Fast);
			else
				return "---";
		}

		// Disposing
		protected override void Dispose(bool disposing)
		{
			// Unhooks the view and form handlers and disposes each graph controller, along with
			// its reload timer, before the view is removed and disposed. The base class finishes
			// in finally. All of this runs under lock(this).
			if (!disposed)
			{
				try
				{
					lock (this)
					{
						if (disposing)
						{
							profile.YaxisClick -= new EventHandler(yAxis_Click);

							profile.CursorDragEnded -= new CppProfileView.CursorDragEventHandler(profile_CursorDragEnded);
							profile.CursorDragStarted -= new CppProfileView.CursorMoveEventHandler(profile_CursorDragStarted);
							profile.MoveTo -= new CppProfileView.CursorMoveEventHandler(profile_MoveTo);
							profile.PrevMarkerClick -= new EventHandler(profile_PrevMarker);
							profile.NextMarkerClick -= new EventHandler(profile_NextMarker);

							int graphCount = graphs.Count;
							for (int j = 0; j < graphCount; j++)
								((GraphController) graphs[j]).Dispose();
							Disconnect();
							((CppControl) parent).CppControls.Remove(profile);
							profile.Dispose();

							form.StartVoiceAnnotation -= new EventHandler(form_startVoiceAnnotation);
							form.StopVoiceAnnotation -= new EventHandler(form_stopVoiceAnnotation);
							form.ExternalLockBegin -= new EventHandler(form_ExternalLockBegin);

							if (connectedToPreferences)
								GetParameter("NoOfDecimals").AfterChange -= NoOfDecimals_AfterChange;
						}
					}
				}
				finally
				{
					base.Dispose(disposing);
				}
			}
		}

		// Event handlers
		private void profile_CursorDragStarted(object sender, CppProfileView.CursorMoveArgs e)
		{
				// View events are not handled in place; the work is queued on the form's
				// dispatcher and done by the Dispatched* methods.
				form.Dispatcher.PutCallback(new CommandDispatcher.CallbackDelegate(DispatchedCursorDragStarted), e, false, false);
		}

		private void profile_CursorDragEnded(object sender, CppProfileView.CursorDragEventArgs e)
		{
			form.Dispatcher.PutCallback(new CommandDispatcher.CallbackDelegate(DispatchedCursorDragEnded), e, false, false);
		}

		private void DispatchedCursorDragStarted(object arg)
		{
			// Records the freeze state from before the drag so that the menu actions or a cancel
			// can restore it.
			wasFrozen = parameters[4].ValueBoolean;	// Should use MeasState-Set
			// Freeze
			parameters[4].ValueBoolean = true;

			// Delete existing result if any
			profile.CursorText = "";
		}

		/// <summary>
		/// Finishes a drag. The end point becomes cursorPosZone, which the add and move annotation
		/// actions use. A real range with markers loaded opens the marker menu; a click, or any
		/// drag while markers are not loaded, just freezes and moves the cursor. Example: dragging
		/// from 10:05 back to 10:02 gives start 10:02, stop 10:05, the cursor at 10:02 and
		/// finalZone at 10:02, the point where the drag ended.
		/// </summary>
		private void DispatchedCursorDragEnded(object arg)
		{
			CppProfileView.CursorDragEventArgs adjust = (CppProfileView.CursorDragEventArgs) arg;
			DateTime start = adjust.StartTime;
			DateTime stop = adjust.EndTime;

			cursorPosZone = convertToUtcDateTimeZone(stop);
			form.cursorPosZone = cursorPosZone;

			if (start != stop && markersLoaded)
			{
				// Settings
				bool isOrderOK = start.CompareTo(stop) <= 0;
				this.start = isOrderOK ? start : stop;
				this.stop = isOrderOK ? stop : start;
				profile.CursorTime = stop;
				this.startZone = convertToUtcDateTimeZone(this.start);
				this.stopZone = convertToUtcDateTimeZone(this.stop);
				this.finalZone = isOrderOK ? stopZone : startZone;
				// Tables
				dropDownReason = 1;
				// The overlap tables and menu contents are computed before MarkerPositions is read
				// and the list is shown. dropDownReason 1 routes the pick to the drag-menu branch
				// of SelectedItem.
				isOverlap = profile.MarkersOverlap(this.start, this.stop);
				isAnnotationsOverlap = profile.AnnotationsOverlap(this.start, this.stop);
				InitDropDownList();
				// The first three entries of MarkerPositions are passed as the list's placement
				// arguments.
				int[] localDropDownPositions = profile.MarkerPositions;
				ShowDropDownList(selectMarker, localDropDownPositions[0],
					localDropDownPositions[1], localDropDownPositions[2], dropDownListWidth);
				closeDuringExternalLock = true;
				return;
			}
			
			// Without loaded markers the drag selection is cleared, since no marker menu is
			// offered for it.
			if (!markersLoaded)
			{
				profile.ClearDragSelect();
			}
			
			FreezeAndSetCursor(arg);
			SetCursorTextAndTime(start);
			
		}

		/// <summary>
		/// Freezes and, unless the start is DateTime.MinValue, writes the start time to
		/// CurrentLoggingTime-Set through SetTime.
		/// </summary>
		private void FreezeAndSetCursor(object arg)
		{
			// Freeze
			parameters[4].ValueBoolean = true;		// Should use MeasState-Set

			// Move cursor to start
			CppProfileView.CursorDragEventArgs adjust = (CppProfileView.CursorDragEventArgs) arg;
			if (adjust.StartTime != DateTime.MinValue)
				SetTime(convertToUtcDateTimeZone(adjust.StartTime));
		}

		// Poll parameter
		public override void UpdateExtended(int index, ParameterEventArgs eventArgs)
		{
			// Applies incremental time-history changes for the annotation histories (8, 9, 16),
			// the marker histories (10 to 15) and the overload histories (20, 21, 23). Undefined
			// parameters and event args without time-history details are ignored. Any exception is
			// traced and rethrown only in development builds.
			IParameter parameter = parameters[index];
			if (parameter == null)
				return;
			try
			{
				switch (index)
				{
					case 8:		// VoiceAnnotation
					case 9:		// TextAnnotation
					case 16:	// ImageAnnotation
						if (!parameter.Undefined)
						{
							ParameterTimeHistoryEventArgs timeHistoryArguments = eventArgs as ParameterTimeHistoryEventArgs;
							if (timeHistoryArguments == null)
								break;
							switch (timeHistoryArguments.PartTimeHistory)
							{
								case ParameterTimeHistoryChange.Delete:
									lock (profile)
									{
										// Deleted annotations are removed from the view by the id
										// stored in annotationLookup and then dropped from the
										// lookup.
										if (annotationLookup.Count > 0)
										{
											int nofEntries = timeHistoryArguments.DeletedRecords.Length;
											for (int j = 0; j < nofEntries; j++)
											{
												object userObject = timeHistoryArguments.DeletedRecords[j].UserObject;
												profile.RemoveAnnotation((int)annotationLookup[userObject]);
												annotationLookup.Remove(userObject);
											}
										}
									}
									break;
								// A move is handled as remove plus re-add. The old view annotation
								// goes, and the record now at the event's index is added at its
								// new start time with the add method that matches the history. The
								// new id is stored under that record's UserObject.
								case ParameterTimeHistoryChange.Move:
									lock (profile)
									{
										object userObject = timeHistoryArguments.MovedRecord.UserObject;
										profile.RemoveAnnotation((int)annotationLookup[userObject]);
										annotationLookup.Remove(userObject);
										IParameterTimeHistory ipth = parameter as IParameterTimeHistory;
										ITimeHistoryRecord thr = ipth.Values(timeHistoryArguments.Index);
										if (index == 8)
											userObject = profile.AddSoundAnnotation(thr.ValueMarker.StartTime.ToLocalTime(), thr);
										else
											if (index == 9)
												userObject = profile.AddTextAnnotation(thr.ValueMarker.StartTime.ToLocalTime(), thr);
											else // index == 16
												userObject = profile.AddImageAnnotation(thr.ValueMarker.StartTime.ToLocalTime(), thr);
										annotationLookup.Add(thr.UserObject, userObject);
									}
									break;
								// Count records starting at the event's Index are new. Each is
								// added to the view and its id recorded, taking the view lock once
								// per record.
								case ParameterTimeHistoryChange.Create:
								case ParameterTimeHistoryChange.Add:
									IParameterTimeHistory timeHistory = parameter as IParameterTimeHistory;
									int length = timeHistoryArguments.Count;
									for (int j = 0; j < length; j++)
									{
										ITimeHistoryRecord record = timeHistory.Values(timeHistoryArguments.Index + j);
										lock (profile)
										{
											int annotationId;
											if (index == 8)
												annotationId = profile.AddSoundAnnotation(record.ValueMarker.StartTime.ToLocalTime(), record);
											else
												if (index == 9)
													annotationId = profile.AddTextAnnotation(record.ValueMarker.StartTime.ToLocalTime(), record);
												else // index == 16
													annotationId = profile.AddImageAnnotation(record.ValueMarker.StartTime.ToLocalTime(), record);
											annotationLookup.Add(record.UserObject, annotationId);
										}
									}
									break;
							}
						}
						break;
					case 10:	// Marker1
					case 11:	// Marker2
					case 12:	// Marker3
					case 13:	// Marker4
					case 14:	// Marker5
					case 15:	// Marker6
						if (!parameter.Undefined)
						{
							ParameterTimeHistoryEventArgs timeHistoryArguments = eventArgs as ParameterTimeHistoryEventArgs;
							if (timeHistoryArguments == null)
								break;
							switch (timeHistoryArguments.PartTimeHistory)
							{
								// The marker number is the slot minus 10, so Marker3 in slot 12 is
								// marker 2. An open marker, with no EndTime, is drawn from its
								// start to start plus infiniteMakerSpan. The cursor text is
								// refreshed after each record.
								case ParameterTimeHistoryChange.Create:
								case ParameterTimeHistoryChange.Add:
									lock (profile)
									{
										IParameterTimeHistory timeHistory = parameter as IParameterTimeHistory;
										ITimeHistoryRecord record = null;
										int length = timeHistoryArguments.Count;
										long start = 0;
										long stop = 0;
										profile.SuspendUpdate();
										for (int j = 0; j < length; j++)
										{
											record = timeHistory.Values(timeHistoryArguments.Index + j);
											start = record.ValueMarker.StartTime.ToLocalTime().Ticks;
											if (record.ValueMarker.EndTime == null)
												profile.NewMarker(index - 10, new DateTime(start),
													new DateTime(start + infiniteMakerSpan));
											else
											{
												stop = record.ValueMarker.EndTime.ToLocalTime().Ticks;
												profile.NewMarker(index - 10, new DateTime(start), new DateTime(stop));
											}
											SetCursorText();
										}
										profile.ResumeUpdate();
									}
									break;
								// Move and Delete both remove the records in DeletedRecords by
								// their start time. When the history is left empty, the whole
								// marker is reset instead.
								case ParameterTimeHistoryChange.Move:
								case ParameterTimeHistoryChange.Delete:
									lock (profile)
									{
										IParameterTimeHistory timeHistory = parameter as IParameterTimeHistory;
										int markerNo = index - 10;
										long start = 0;
										int length = timeHistoryArguments.DeletedRecords.Length;
										if (timeHistory.NumberEntries == 0)
											profile.ResetMarker(markerNo);
										else
										{
											profile.SuspendUpdate();
											for (int j = 0; j < length; j++)
											{
												start = timeHistoryArguments.DeletedRecords[j].ValueMarker.StartTime.
													ToLocalTime().Ticks;
												profile.DeleteMarker(markerNo, new DateTime(start));
											}
											profile.ResumeUpdate();
										}
										SetCursorText();
									}
									break;
							}
						}
						break;
					// Only the overload history of the current result mode updates the view; in
					// Fast mode, for example, a change to slot 20 is ignored. A mode switch
					// rebuilds the list through RefreshOverload instead.
					case 20:
					case 21:
					case 23:
						int parameterOverloadNo = 20;
						switch ((OutputParameterGroupIndex) parameters[18].Value)
						{
							case OutputParameterGroupIndex.Logged:
								parameterOverloadNo = 20;
								break;
							case OutputParameterGroupIndex.Fast:
								parameterOverloadNo = 21;
								break;
							case OutputParameterGroupIndex.Report:
								parameterOverloadNo = 23;
								break;
						}
						if ((!parameter.Undefined) && (index == parameterOverloadNo))
                        {
							ParameterTimeHistoryEventArgs timeHistoryArguments = eventArgs as ParameterTimeHistoryEventArgs;
							if (timeHistoryArguments == null)
								break;
							switch (timeHistoryArguments.PartTimeHistory)
							{
								case ParameterTimeHistoryChange.Create:
								case ParameterTimeHistoryChange.Add:
									lock (profile)
									{
										IParameterTimeHistory timeHistory = parameter as IParameterTimeHistory;
										int length = timeHistoryArguments.Count;
										for (int j = 0; j < length; j++)
										{
											ITimeHistoryRecord record = timeHistory.Values(timeHistoryArguments.Index + j);
											if (record.ValueBoolean)
												profile.AddOverload(record.Time.ToLocalTime());
										}
									}
									break;
								// Only records that were overloads were added to the view, so only
								// those are removed.
								case ParameterTimeHistoryChange.Delete:
									lock (profile)
									{
										int length = timeHistoryArguments.DeletedRecords.Length;
										for (int j = 0; j < length; j++)
										{
											if (timeHistoryArguments.DeletedRecords[j].ValueBoolean)
												profile.RemoveOverload(timeHistoryArguments.DeletedRecords[j].Time.ToLocalTime());
										}
									}
									break;
							}
						}
						break;
				}
			}
			catch
			{
				string text = "ProfileController.UpdateExtended: Parameter " + parameter.Name;
				DebugTraces.DebugPrint.Trace(text, true);
				if (isDevelopmentBuild)
					throw new InvalidOperationException(text);
			}
		}

		// Poll parameters and update dependant variables
		public override void UpdateValue(int index)
		{
			// Applies single-value changes to the view, mostly under lock(profile). Errors are
			// traced and rethrown only in development builds.
			IParameter parameter = parameters[index];
			if (parameter == null)
				return;
			try
			{
				switch (index)
				{
					case 1: // GUIFullScale
						lock (profile)
						{
							// FullScale is reassigned only when the value changes.
							short newFullScale = parameter.ValueInt16;
							if (profile.FullScale != newFullScale)
								profile.FullScale = newFullScale;
						}
						break;
					// Slot 2 (DecimalPoint) and slot 5 (TimeFormat) both rebuild the axis time
					// format, with the Fast flag taken from ResultSelector.
					case 2:
						lock (profile)
							profile.TimeFormatString = form.PreferencesParameters.DateTimeFormat.GetFormatString(false,
								(OutputParameterGroupIndex) GetParameter("ResultSelector").Value == OutputParameterGroupIndex.Fast);
						break;
					case 4: // FreezeMode
						lock (profile)
						{
							// Live is the inverse of FreezeMode and is mirrored to graph 0 for
							// cursor placement. Going live drops any drag selection.
							// SetCursorTextAndTime with MinValue then only refreshes the text,
							// because SetCursorTime does nothing while live.
							profile.Live = !parameter.ValueBoolean;
							((GraphController) graphs[0]).Live = profile.Live;
							if (profile.Live)		// Should use MeasState-Set
								profile.ClearDragSelect();
							SetCursorTextAndTime(DateTime.MinValue);
						}
						break;
					case 5:		// TimeFormat, DateFormat or TimeDateLocation
						lock (profile)
							profile.TimeFormatString = form.PreferencesParameters.DateTimeFormat.GetFormatString(false,
								(OutputParameterGroupIndex) GetParameter("ResultSelector").Value == OutputParameterGroupIndex.Fast);
						break;
					case 7:
						lock (profile)
							profile.SetBarValue(parameter.ValueInt16);
						break;
					// The cursor follows CurrentLoggingTime-Result only while frozen.
					case 17:	// ProfileCursorPosition
						if (!parameter.Undefined)
						{
							IParameter up = parameter;
							DateTimeZone t1 = (DateTimeZone) up.Value;
							DateTime dateTimeValue = t1.ToLocalTime();
							if (parameters[4].ValueBoolean)		// Should use MeasState-Set
							{
								//Only show result if measurement is done
								SetCursorTextAndTime(dateTimeValue);
							}
						}
						break;
					case 18:	//ResultSelector
						// The previous Total state is kept before the update, so the cursor text
						// is rebuilt only when leaving Total. Overload points are rebuilt on every
						// selector change.
						bool wasOverallParameter = total;

						total = (OutputParameterGroupIndex) parameter.Value == OutputParameterGroupIndex.Total;
						RefreshOverload();
						if (total)
						{
							profile.CursorText = "";
							profile.ProfileEnabled = false;
						}
						else
						{
							profile.ProfileEnabled = true;
							// Show cursor values again if there isn't any other parameter selected
							if (wasOverallParameter)		// Should use MeasState-Set
								SetCursorText();
						}
						break;
					// The sound buffer mark is drawn at SoundBufferStartTime. If the value is
					// undefined or the measurement is stopped, DateTime.MinValue is passed
					// instead.
					case 22:
						{
							DateTime offsetTime = DateTime.MinValue;
							if ((!parameter.Undefined) && ((States) parameters[0].Value != States.Stopped))
							{
								IParameter up = parameter;
								DateTimeZone t1 = (DateTimeZone) up.Value;
								offsetTime = t1.ToLocalTime();
							}
							lock (profile)
								profile.SetMark(offsetTime);
						}
						break;
					case 25:	// MarkersLoaded
						// Kept in a field because DispatchedCursorDragEnded checks it.
						markersLoaded = parameter.ValueBoolean;
						profile.MarkersLoaded = markersLoaded;
						break;
				}
			}
			catch
			{
				string text = "ProfileController.UpdateValue: Parameter " + parameter.Name;
				DebugTraces.DebugPrint.Trace(text, true);
				if (isDevelopmentBuild)
					throw new InvalidOperationException(text);
			}
		}

		/// <summary>
		/// Called as playback buffers finish. The position is CurrentStartTime plus ElapsedTime
		/// seconds. It is sent to the current logging time through the dispatcher when it has
		/// advanced by at least one bar interval or moved backwards, as happens when a repeated
		/// selection restarts. Example: with a 1 s interval, start 10:00:00, 3 s elapsed and the
		/// last push at 10:00:02, the position is 10:00:03, which is pushed.
		/// </summary>
		private void BufferPlayed_EventHandler(object sender, EventArgs arg)
		{
			lock (profile)
			{
				if ((model.SoundPlayer != null) && 
					(model.SoundPlayer.PlayingSound) && this.mySoundIsPlaying)
				{
					// Uses the seconds component of LoggingPeriodTimespan-Result; a zero component
					// becomes 1, so the interval is never zero.
					int barInterval = this.parameters[19].ValueTimeSpan.Seconds;
					if (barInterval == 0)
						barInterval = 1;
					
					long currentTicks = CurrentStartTime.Ticks + 
						model.SoundPlayer.ElapsedTime * TimeSpan.TicksPerSecond;
					if (((currentTicks - this.elapsedPlayingTicks) >= (barInterval * TimeSpan.TicksPerSecond)) ||
						 ((currentTicks - this.elapsedPlayingTicks) < 0))
					{
						this.elapsedPlayingTicks = currentTicks;

						DateTime playTime = new DateTime(elapsedPlayingTicks);
						// Inside the view's time range the position is truncated by the view
						// before it is sent; outside the range it is sent unchanged.
						if (playTime > profile.StartTime && playTime < profile.EndTime)
							form.Dispatcher.PutCallback(new CommandDispatcher.CallbackDelegate(DoSetCurrentLoggingTime),
							    profile.TruncateLocalTime(new DateTime(elapsedPlayingTicks)), false, true);
						else
							form.Dispatcher.PutCallback(new CommandDispatcher.CallbackDelegate(DoSetCurrentLoggingTime),
							    new DateTime(elapsedPlayingTicks), false, true);						
					}
				}
			}
		}
		
		/// <summary>
		/// Builds the seven-item y-axis menu. The row objects are fixed strings that SelectedItem
		/// passes to profile.yAxisOperations, and dropDownReason 0 marks this menu.
		/// </summary>
		private void yAxis_Click(object sender, EventArgs e)
		{
			int length = 7;
			string[] dropDownNames = new string[length];
			object[] dropDownObjects = new object[length];
			bool[] subMenuIndication = new bool[length];
			int priorIndex = -1;

			dropDownNames[0] = model.Localization.GetString("GUI.Graph.AutoZoom");
			dropDownObjects[0] = "AutoZoom";
			dropDownNames[1] = model.Localization.GetString("GUI.Graph.ZoomIn");
			dropDownObjects[1] = "ZoomIn";
			dropDownNames[2] = model.Localization.GetString("GUI.Graph.ZoomOut");
			dropDownObjects[2] = "ZoomOut";
			dropDownNames[3] = model.Localization.GetString("GUI.Graph.AutoScale");
			dropDownObjects[3] = "AutoScale";
			dropDownNames[4] = model.Localization.GetString("GUI.Graph.ScaleUp");
			dropDownObjects[4] = "ScaleUp";
			dropDownNames[5] = model.Localization.GetString("GUI.Graph.ScaleDown");
			dropDownObjects[5] = "ScaleDown";
			dropDownNames[6] = model.Localization.GetString("GUI.Graph.Close");
			dropDownObjects[6] = "Close";
			
			CppDropDownList.DropDownContents dd = new PRIROLOR.BasicEnv.Presentation.CppDropDownList.DropDownContents();
			dd.Indentation = null;
			dd.SelectionNames = dropDownNames;
			dd.SelectionObjects = dropDownObjects;
			dd.PriorIndex = priorIndex;
			dd.SubMenuIndication = subMenuIndication;

			Point dropDownPoint;
			Point locationTemp = ((CppControl) sender).GlobalLocation;
			dropDownPoint = new Point(locationTemp.X + ((CppControl) sender).Width,
				((CppControl) sender).GlobalLocation.Y + ((CppControl) sender).Height);
			// Snaps the menu's top to a whole line; with a line height of 20, a Y of 47 becomes
			// 40.
			dropDownPoint.Y = (dropDownPoint.Y - dropDownPoint.Y % CppControlStyle.LineHeight);
			dropDownReason = 0;

			ShowDropDownList(dd, dropDownPoint, true);
		}

		// shared help functions
		private DateTimeZone convertToUtcDateTimeZone(DateTime dateTime)
		{
			DateTimeZone GuiTimeZone = (DateTimeZone) GetParameter("CurrentLoggingTime-Result").Value;
			DateTime GuiDateTimeUtc = dateTime;
			if (dateTime > DateTime.MinValue && dateTime < DateTime.MaxValue)
				GuiDateTimeUtc = GuiTimeZone.TimeZone.ToUniversalTime(dateTime);
			return new DateTimeZone(GuiDateTimeUtc, GuiTimeZone.TimeZone, GuiTimeZone.UseDaylightSaving );
		}

		/// <summary>
		/// Builds the cursor text from the six marker names in the setup parameters. While live,
		/// only open markers are listed, recognised by a span of at least infiniteMakerSpan. While
		/// frozen, the names go to the view, which builds its own text.
		/// </summary>
		private void SetCursorText()
		{
			string tableText = "";
			IParameterCollection setupParameters = model.SetupParameters;
			string[] markerName = {setupParameters["Marker1Name"].ValueString,
					setupParameters["Marker2Name"].ValueString, 
					setupParameters["Marker3Name"].ValueString,
					setupParameters["Marker4Name"].ValueString, 
					setupParameters["Marker5Name"].ValueString, 
					setupParameters["Marker6Name"].ValueString};
			if (profile.Live)
			{
				// Show only open markers
				string separator = ", ";
				for (int j = 0; j < 6; j++)
					if (profile.MarkerStop(j).Ticks - profile.MarkerStart(j).Ticks >= new DateTime(infiniteMakerSpan).Ticks)
						tableText += markerName[j] + separator;	// Name
				// TrimEnd uses the separator's characters as a set, so it strips trailing commas
				// and spaces; "A, B, " becomes "A, B".
				profile.CursorText = tableText.TrimEnd(separator.ToCharArray());
			}
			else
			{
				profile.SetCursorText(markerName);
			}
		}

		private void SetCursorTime(DateTime time)
		{
			if (!profile.Live)
				profile.SetCursorPosition(time);
		}

		private void SetCursorTextAndTime(DateTime time)
		{
			SetCursorTime(time);
			SetCursorText();
		}

		/// <summary>
		/// Forwarded to the view when it exists. Both constructors set NoOfDecimals before creating
		/// profile, hence the null check.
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
				if (profile != null)
				{
					profile.NoOfDecimals = NoOfDecimals;
				}
			}
		}
		
		/// <summary>
		/// Queued so that the cursor time is written from the dispatcher. MinValue means no valid
		/// position and is dropped.
		/// </summary>
		private void profile_MoveTo(object sender, CppProfileView.CursorMoveArgs e)
		{
			if (e.NewTime != DateTime.MinValue)
				form.Dispatcher.PutCallback(new CommandDispatcher.CallbackDelegate(SetTime),
					convertToUtcDateTimeZone(e.NewTime), false, true);
		}

		private void SetTime(object args)
		{
			// Uses the DateTimeZone-to-DateTime conversion, and only values strictly inside the
			// DateTime range are written to CurrentLoggingTime-Set.
			DateTime cursorPos = (DateTime) (DateTimeZone) args;
			if (cursorPos > DateTime.MinValue && cursorPos < DateTime.MaxValue)
				parameters[24].ValueDateTime = cursorPos;	// Might use MeasState-Set at some point, but maybe not
		}

		private void profile_PrevMarker(object sender, EventArgs e)
		{
			form.Dispatcher.PutCommand("PreviousMarker");
		}

		private void profile_NextMarker(object sender, EventArgs e)
		{
			form.Dispatcher.PutCommand("NextMarker");
		}

		// Initializing dropdownlist
		private void InitDropDownList()
		{
			// Builds the drag menu for the current range. The row count is the overlap table
			// length (minus one when sound markers are not allowed), plus one delete row if
			// anything overlaps, one play row when playback is possible, two add rows on
			// InstrumentTypes.Type2270 or three on Type2250Light, and three rows if any annotation
			// overlaps. Example: a six-entry table, sound allowed, two overlapping markers,
			// nothing to play, a Type2270 and one annotation give 6 + 1 + 2 + 3 = 12 rows: markers
			// 0 to 4, sound 5, delete 6, add rows 7 and 8, annotation rows 9 to 11.
			bool playSound = false;
			bool soundMarkerAllowed = (int)model.SetupParameters["SoundRecordingMode"].Value ==
				(int) SoundRecordingMode.Off ? false : true;
			bool anyOverlappingSoundMarkers = false;
			overlaps = 0;

			// Freezed, no sound markers setup
			if ((States) parameters[0].Value == States.Stopped)
				soundMarkerAllowed = false;

			// Check if there exists a sound recording within the drag selection marker
			IParameterTimeHistory soundMarkerParameter = parameters[15] as IParameterTimeHistory;
			// Finds the sound markers in slot 15 inside the drag range. Playing is offered unless
			// the only hit is a single open recording, and only when a player exists, is idle, and
			// the hardware generation or instrument type allows it.
			ITimeHistoryRecordMarker[] recordsInMarker = (ITimeHistoryRecordMarker[])
				soundMarkerParameter.Find(startZone, new ParameterMarkerData(startZone, stopZone));
			if (recordsInMarker.Length > 0)
			{
				if (recordsInMarker.Length != 1 || recordsInMarker[0].ValueMarker.EndTime != null)
				{
					if ((model.SoundPlayer != null) && (!model.SoundPlayer.PlayingSound))
						if (model.SlmGeneration >= PRIROLOR.BasicEnv.Hardware.SlmGeneration.G3 ||
							model.InstrumentType != InstrumentTypes.Type2250)
							playSound = true;
				}
			}

			// A closed last sound marker counts as one more delete candidate.
			if (recordsInMarker.Length > 0 && 
				recordsInMarker[recordsInMarker.Length - 1].ValueMarker.EndTime != null)
				anyOverlappingSoundMarkers = true;

			// Calculate number of rows in table
			int RowNumber = isOverlap.Length - ((soundMarkerAllowed == false) ? 1 : 0);
			// Only the first five flags, Marker1 to Marker5, are counted here; the sound marker is
			// counted through anyOverlappingSoundMarkers.
			for (int i = 0; i < 5; i++)
				overlaps += isOverlap[i] ? 1:0;
			overlaps += anyOverlappingSoundMarkers ? 1:0;
			RowNumber += overlaps > 0 ? 1 : 0;
			RowNumber += playSound ? 1 : 0;
			switch (model.InstrumentType)
			{
				case InstrumentTypes.Type2270:
					RowNumber += 2;
					break;
				case InstrumentTypes.Type2250Light:
					RowNumber += 3;
					break;
				default:
					break;
			}
			
			int anyOverlappingAnnotations = isAnnotationsOverlap.Length >= 1 ? 3 : 0;
			RowNumber += anyOverlappingAnnotations;
			selectMarker = new CppDropDownList.DropDownContents(RowNumber);

			int i2=0;
			selectMarker.SelectionNames[i2] = parameters[10].LocalName;
			selectMarker.SelectionObjects[i2++] = new EventHandler(DoExcludeMarker);
			selectMarker.SelectionNames[i2] = parameters[11].LocalName;
			selectMarker.SelectionObjects[i2++] = new EventHandler(DoEventMarker);
			selectMarker.SelectionNames[i2] = parameters[12].LocalName;
			selectMarker.SelectionObjects[i2++] = new EventHandler(DoMarker3);
			selectMarker.SelectionNames[i2] = parameters[13].LocalName;
			selectMarker.SelectionObjects[i2++] = new EventHandler(DoMarker4);
			selectMarker.SelectionNames[i2] = parameters[14].LocalName;
			selectMarker.SelectionObjects[i2++] = new EventHandler(DoMarker5);

			if (soundMarkerAllowed)
			{
				selectMarker.SelectionNames[i2] = parameters[15].LocalName;
				selectMarker.SelectionObjects[i2++] = new EventHandler(DoSoundMarker);
			}

			// With a single candidate, the delete row names it directly, and selectedMarker is set
			// to the first flagged marker for DoDeleteSelected.
			if (overlaps == 1)
			{
				selectedMarker = 0;
				while (selectedMarker < isOverlap.Length && !isOverlap[selectedMarker])
					selectedMarker ++;
				selectMarker.SelectionNames[i2] =
					model.Localization.GetString("GUI.DropDownList.Delete") + " " +
					parameters[10 + selectedMarker].LocalName;
				selectMarker.SelectionObjects[i2++] = new EventHandler(DoDeleteSelected);
			}
			else if (overlaps > 1)
			{
				// Several candidates get a submenu, opened by the DoDelete command.
				selectMarker.SelectionNames[i2] =
					model.Localization.GetString("GUI.DropDownList.DeleteMarkers");
				selectMarker.SubMenuIndication[i2] = true;
				selectMarker.SelectionObjects[i2++] = new Command(DoDelete);
			}

			if (playSound)
			{
				selectMarker.SelectionNames[i2] = model.Localization.GetString("GUI.DropDownList.Play") + " " + parameters[15].LocalName;
				selectMarker.SubMenuIndication[i2] = true;
				selectMarker.SelectionObjects[i2++] = new Command(DoPlaySound);
			}
			// The add rows are addressed from the end of the table, just before the three
			// annotation rows; InstrumentTypes.Type2250 adds none.
			switch (model.InstrumentType)
			{
				case InstrumentTypes.Type2270:
					selectMarker.SelectionNames[RowNumber - 2 - anyOverlappingAnnotations] =
						model.Localization.GetString("GUI.DropDownList.AddComment");
					selectMarker.SelectionObjects[RowNumber - 2 - anyOverlappingAnnotations] =
						new EventHandler(DoAddVoiceAnnotation);
					selectMarker.SelectionNames[RowNumber - 1 - anyOverlappingAnnotations] =
						model.Localization.GetString("GUI.DropDownList.AddNote");
					selectMarker.SelectionObjects[RowNumber - 1 - anyOverlappingAnnotations] =
						new EventHandler(DoAddTextAnnotation);
					break;
				case InstrumentTypes.Type2250Light:
					selectMarker.SelectionNames[RowNumber - 3 - anyOverlappingAnnotations] =
						model.Localization.GetString("GUI.DropDownList.AddComment");
					selectMarker.SelectionObjects[RowNumber - 3 - anyOverlappingAnnotations] =
						new EventHandler(DoAddVoiceAnnotation);
					selectMarker.SelectionNames[RowNumber - 2 - anyOverlappingAnnotations] =
						model.Localization.GetString("GUI.DropDownList.AddNote");
					selectMarker.SelectionObjects[RowNumber - 2 - anyOverlappingAnnotations] =
						new EventHandler(DoAddTextAnnotation);
					selectMarker.SelectionNames[RowNumber - 1 - anyOverlappingAnnotations] =
						model.Localization.GetString("GUI.DropDownList.AddImage");
					selectMarker.SelectionObjects[RowNumber - 1 - anyOverlappingAnnotations] =
						new EventHandler(DoAddImageAnnotation);
					break;
				case InstrumentTypes.Type2250:
					break;
			}
			// One overlapping annotation gets direct delete, move and open rows labelled with its
			// type. Several get three submenus that list them by time.
			if (isAnnotationsOverlap.Length == 1)
			{
				string annotationPrefix =
					model.Localization.GetString("PersistentData.TextAnnotationPrefix");
				if (profile.IsSoundAnnotation(isAnnotationsOverlap[0]))
					annotationPrefix =
						model.Localization.GetString("PersistentData.SoundAnnotationPrefix");
				else if (profile.IsImageAnnotation(isAnnotationsOverlap[0]))
					annotationPrefix =
						model.Localization.GetString("PersistentData.ImageAnnotationPrefix");
				selectMarker.SelectionNames[RowNumber - 3] =
					model.Localization.GetString("GUI.DropDownList.Delete") + " " + annotationPrefix;
				selectMarker.SelectionObjects[RowNumber - 3] = new AnnotationOperation(
					new AnnotationOperation.OperationCallback(DoDeleteAnnotation),
					isAnnotationsOverlap[0]);
				selectMarker.SelectionNames[RowNumber - 2] =
					model.Localization.GetString("GUI.DropDownList.Move") + " " + annotationPrefix;
				selectMarker.SelectionObjects[RowNumber - 2] = new AnnotationOperation(
					new AnnotationOperation.OperationCallback(DoMoveAnnotation),
					isAnnotationsOverlap[0]);
				selectMarker.SelectionNames[RowNumber - 1] =
					model.Localization.GetString("GUI.DropDownList.Open") + " " + annotationPrefix;
				selectMarker.SelectionObjects[RowNumber - 1] = new AnnotationOperation(
					new AnnotationOperation.OperationCallback(DoOpenAnnotation), 
					isAnnotationsOverlap[0]);
			}
			else if (isAnnotationsOverlap.Length > 1)
			{
				selectMarker.SelectionNames[RowNumber - 3] =
					model.Localization.GetString("GUI.DropDownList.DeleteAnnotations");
				selectMarker.SelectionObjects[RowNumber - 3] = new AnnotationOperation(
					new AnnotationOperation.OperationCallback(DoDeleteAnnotationSelection), 0);
				selectMarker.SubMenuIndication[RowNumber - 3] = true;
				selectMarker.SelectionNames[RowNumber - 2] =
					model.Localization.GetString("GUI.DropDownList.Move");
				selectMarker.SelectionObjects[RowNumber - 2] = new AnnotationOperation(
					new AnnotationOperation.OperationCallback(DoMoveAnnotationSelection), 0);
				selectMarker.SubMenuIndication[RowNumber - 2] = true;
				selectMarker.SelectionNames[RowNumber - 1] =
					model.Localization.GetString("GUI.DropDownList.Open");
				selectMarker.SelectionObjects[RowNumber - 1] = new AnnotationOperation(
					new AnnotationOperation.OperationCallback(DoOpenAnnotationSelection), 0);
				selectMarker.SubMenuIndication[RowNumber - 1] = true;
			}

			dropDownListWidth = 2 + profile.GetMaxTextWidth(selectMarker.SelectionNames);
		}

		/// <summary>
		/// Lets a drop-down row carry both a callback and an annotation id; SelectedItem runs
		/// Execute for such rows.
		/// </summary>
		private class AnnotationOperation
		{
			public delegate void OperationCallback(long identifier);
			private OperationCallback operation;
			private long identifier;

			public AnnotationOperation(OperationCallback cb, long id)
			{
				operation = cb;
				identifier = id;
			}

			public void Execute()
			{
				if (operation != null)
					operation(identifier);
			}
		}

		private void form_startVoiceAnnotation(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Only the stop event clears the form's voice annotation; the start handler is empty.
		/// </summary>
		private void form_stopVoiceAnnotation(object sender, EventArgs e)
		{
			form.VoiceAnnotation = null;
		}

		// A measurement is about to be started
		private void form_ExternalLockBegin(object sender, EventArgs e)
		{
			// When a measurement is about to start, an open drag menu is closed and any playback
			// is stopped.
			if (closeDuringExternalLock)
				CloseAll();
			if (model.SoundPlayer != null)
				model.SoundPlayer.StopPlaying();
		}

		protected override void CloseDropDownList()
		{
			base.CloseDropDownList();
			// After the base close, an active list index of 0 clears the flag, so
			// ExternalLockBegin no longer closes the menus.
			if (form.ActiveDropDown == 0)
				closeDuringExternalLock = false;
		}

		// Drop down operations (per marker)
		private void DoExcludeMarker(object sender, EventArgs e)
		{
			// Each marker action closes the list and queues its edit on the dispatcher.
			CloseDropDownList();
			form.Dispatcher.PutCallback(new CommandDispatcher.CallbackDelegate(DispatchedDoExcludeMarker), null, true, true);
		}
		
		/// <summary>
		/// Creates a Marker1 record spanning the drag range, then restores the prior freeze state
		/// and moves the cursor to the point where the drag ended. DispatchedDoEventMarker and
		/// DispatchedDoMarker3 to DispatchedDoMarker5 do the same for slots 11 to 14.
		/// </summary>
		private void DispatchedDoExcludeMarker(object arg)
		{
			IParameterTimeHistory timeHistory = parameters[10] as IParameterTimeHistory;
			timeHistory.EditCreate(startZone, new ParameterMarkerData(startZone, stopZone), false, null);
			parameters[4].ValueBoolean = wasFrozen;			// Should use MeasState-Set
			parameters[24].Value = finalZone;				// Might use MeasState-Set at some point, but maybe not
		}

		private void DoEventMarker(object sender, EventArgs e)
		{
			CloseDropDownList();
			form.Dispatcher.PutCallback(new CommandDispatcher.CallbackDelegate(DispatchedDoEventMarker), null, true, true);
		}

		private void DispatchedDoEventMarker(object arg)
		{
			IParameterTimeHistory timeHistory = parameters[11] as IParameterTimeHistory;
			timeHistory.EditCreate(startZone, new ParameterMarkerData(startZone, stopZone), false, null);
			parameters[4].ValueBoolean = wasFrozen;			// Should use MeasState-Set
			parameters[24].Value = finalZone;				// Might use MeasState-Set at some point, but maybe not
		}

		private void DoMarker3(object sender, EventArgs e)
		{
			CloseDropDownList();
			form.Dispatcher.PutCallback(new CommandDispatcher.CallbackDelegate(DispatchedDoMarker3), null, true, true);
		}

		private void DispatchedDoMarker3(object arg)
		{
			IParameterTimeHistory timeHistory = parameters[12] as IParameterTimeHistory;
			timeHistory.EditCreate(startZone, new ParameterMarkerData(startZone, stopZone), false, null);
			parameters[4].ValueBoolean = wasFrozen;			// Should use MeasState-Set
			parameters[24].Value = finalZone;				// Might use MeasState-Set at some point, but maybe not
		}

		private void DoMarker4(object sender, EventArgs e)
		{
			CloseDropDownList();
			form.Dispatcher.PutCallback(new CommandDispatcher.CallbackDelegate(DispatchedDoMarker4), null, true, true);
		}

		private void DispatchedDoMarker4(object arg)
		{
			IParameterTimeHistory timeHistory = parameters[13] as IParameterTimeHistory;
			timeHistory.EditCreate(startZone, new ParameterMarkerData(startZone, stopZone), false, null);
			parameters[4].ValueBoolean = wasFrozen;			// Should use MeasState-Set
			parameters[24].Value = finalZone;				// Might use MeasState-Set at some point, but maybe not
		}

		private void DoMarker5(object sender, EventArgs e)
		{
			CloseDropDownList();
			form.Dispatcher.PutCallback(new CommandDispatcher.CallbackDelegate(DispatchedDoMarker5), null, true, true);
		}

		private void DispatchedDoMarker5(object arg)
		{
			IParameterTimeHistory timeHistory = parameters[14] as IParameterTimeHistory;
			timeHistory.EditCreate(startZone, new ParameterMarkerData(startZone, stopZone), false, null);
			parameters[4].ValueBoolean = wasFrozen;			// Should use MeasState-Set
			parameters[24].Value = finalZone;				// Might use MeasState-Set at some point, but maybe not
		}

		private void DoSoundMarker(object sender, EventArgs e)
		{
			CloseDropDownList();
			form.Dispatcher.PutCallback(new CommandDispatcher.CallbackDelegate(DispatchedDoSoundMarker), null, true, true);
		}

		private void DispatchedDoSoundMarker(object arg)
		{
			// The sound marker is not edited directly; the SoundMarker command receives the range
			// zones instead.
			form.Dispatcher.PutCommand("SoundMarker", null, true, true, startZone, stopZone);
			parameters[4].ValueBoolean = wasFrozen;			// Should use MeasState-Set
			parameters[24].Value = finalZone;				// Might use MeasState-Set at some point, but maybe not
		}

		/// <summary>
		/// Opens the delete-markers submenu with one row per flagged marker, capped at overlaps
		/// rows; myOverlaps records which marker each row stands for. The menu is placed 2 units
		/// inside the right edge of the active list, at the selected row (20 per row). leftShift is
		/// passed when its right edge would pass 220; a list at X 100 with width 60 and text width
		/// 70 gives 158 + 70 = 228, so it is set.
		/// </summary>
		private void DoDelete()
		{
			// Make new dropdownlist
			CppDropDownList.DropDownContents dropDownContents = new CppDropDownList.DropDownContents(overlaps);

			myOverlaps = new int[overlaps];
			int j2 = 0;
			for (int j = 0; j < isOverlap.Length; j++)
				if (isOverlap[j] && j2 < overlaps)
				{
					dropDownContents.SelectionNames[j2] = parameters[10 + j].LocalName;
					dropDownContents.SelectionObjects[j2] = new EventHandler(DoDeleteSelected);
					myOverlaps[j2] = j;
					j2++;		
			}
			dropDownReason = 2;

			// x coord to use
			Point location = form.DropDownLists[form.ActiveDropDown].Location;
			Point dropDownPoint = new Point(
				location.X + form.DropDownLists[form.ActiveDropDown].Width - 2,
				form.DropDownLists[form.ActiveDropDown].Location.Y + 
				20 * form.DropDownLists[form.ActiveDropDown].SelectedIndex);

			bool leftShift = (dropDownPoint.X + profile.GetMaxTextWidth(dropDownContents.SelectionNames)) > 
				220;
			ShowDropDownList(dropDownContents, dropDownPoint, leftShift, profile.GetMaxTextWidth(
				dropDownContents.SelectionNames) + 2);
		}

		private void DoDeleteSelected(object sender, EventArgs e)
		{
			CloseAll();
			form.Dispatcher.PutCallback(new CommandDispatcher.CallbackDelegate(DispatchedDoDeleteSelected), null, true, true);
		}

		/// <summary>
		/// Marker numbers below 5 are deleted over the drag range at once. The sound marker asks
		/// for confirmation first and is deleted in OnDeleteSoundMarker. Freeze state and cursor
		/// are restored without waiting for that answer.
		/// </summary>
		private void DispatchedDoDeleteSelected(object arg)
		{
			IParameterTimeHistory timeHistory = parameters[selectedMarker + 10] as IParameterTimeHistory;
			if (selectedMarker < 5)
				timeHistory.EditDelete(startZone, new ParameterMarkerData(startZone, stopZone));
			else
			{
				ShowMessageBox(
					model.Localization.GetString("GUI.General.DeleteSoundMarkerConfirm"),
					PopUpButtons.OkAndCancel, PopUpSeverity.Information, OnDeleteSoundMarker);
			}
			parameters[4].ValueBoolean = wasFrozen;			// Should use MeasState-Set
			parameters[24].Value = finalZone;				// Might use MeasState-Set at some point, but maybe not
		}

		private void OnDeleteSoundMarker(PopUpAnswer answer)
		{
			if (answer == PopUpAnswer.Yes)
			{
				IParameterTimeHistory timeHistory = parameters[selectedMarker + 10] as IParameterTimeHistory;
				ITimeHistoryRecordMarker[] recordsInMarker = (ITimeHistoryRecordMarker[])
					timeHistory.Find(startZone, new ParameterMarkerData(startZone, stopZone));
				// Deletes the run of records starting at the first one found in the range, as many
				// as were found.
				timeHistory.Delete(recordsInMarker[0].Index, recordsInMarker.Length);
			}
		}

		/// <summary>
		/// Opens the play submenu with four modes handled by the DoPlaySound methods.
		/// dropDownReason stays 1, so the pick runs the chosen handler.
		/// </summary>
		private void DoPlaySound()
		{
			// Make new dropdownlist
			CppDropDownList.DropDownContents dropDownContents = new CppDropDownList.DropDownContents(4);

			dropDownContents.SelectionNames[0] = model.Localization.GetString(
				"GUI.DropDownList.RepeatSelection");
			dropDownContents.SelectionObjects[0] = new EventHandler(DoPlaySoundRepeatSelection);
			dropDownContents.SelectionNames[1] = model.Localization.GetString(
				"GUI.DropDownList.Selection");
			dropDownContents.SelectionObjects[1] = new EventHandler(DoPlaySoundSelection);
			dropDownContents.SelectionNames[2] = model.Localization.GetString(
				"GUI.DropDownList.ToEnd");
			dropDownContents.SelectionObjects[2] = new EventHandler(DoPlaySoundToEnd);
			dropDownContents.SelectionNames[3] = model.Localization.GetString(
				"GUI.DropDownList.All");
			dropDownContents.SelectionObjects[3] = new EventHandler(DoPlaySoundAll);

			dropDownReason = 1;

			// x coord to use
			Point location = form.DropDownLists[form.ActiveDropDown].Location;
			Point dropDownPoint = new Point(
				location.X + form.DropDownLists[form.ActiveDropDown].Width - 2,
				form.DropDownLists[form.ActiveDropDown].Location.Y + 
				20 * form.DropDownLists[form.ActiveDropDown].SelectedIndex);

			bool leftShift = (dropDownPoint.X + profile.GetMaxTextWidth(
				dropDownContents.SelectionNames)) > 220;

			ShowDropDownList(dropDownContents, dropDownPoint,
				leftShift, profile.GetMaxTextWidth(dropDownContents.SelectionNames) + 2);
		}

		/// <summary>
		/// Returns the sound markers in the drag range, leaving out a last one that has no end time
		/// yet. As a side effect it rebuilds playTimes with the local start and end of each
		/// returned marker, which CurrentStartTime reads during playback.
		/// </summary>
		private ITimeHistoryRecordMarker[] PlayMarkers
        {
			get
			{
				IParameterTimeHistory soundMarkerHistory = parameters[15] as IParameterTimeHistory;
				ITimeHistoryRecordMarker[] physicalSoundMarkers = (ITimeHistoryRecordMarker[])
				soundMarkerHistory.Find(startZone, new ParameterMarkerData(startZone, stopZone));
				ITimeHistoryRecordMarker[] tempArray;
				if (physicalSoundMarkers[physicalSoundMarkers.Length - 1].ValueMarker.EndTime == null)
				{
					tempArray = new ITimeHistoryRecordMarker[physicalSoundMarkers.Length - 1];
					for (int j = 0; j < tempArray.Length; j++)
						tempArray[j] = physicalSoundMarkers[j];
				}
				else
					tempArray = physicalSoundMarkers;
				playTimes = new DateTime[tempArray.Length, 2];
				for (int j = 0; j < playTimes.GetLength(0); j++)
				{
					playTimes[j, 0] = tempArray[j].ValueMarker.StartTime.ToLocalTime();
					playTimes[j, 1] = tempArray[j].ValueMarker.EndTime.ToLocalTime();
				}
				return tempArray;
			}
		}

		/// <summary>
		/// Clamps the range to the recorded sound: the start is the later of the drag start and the
		/// first marker's start, and the stop is the earlier of the drag stop and the last marker's
		/// end. Example: a drag from 10:00 to 10:10 over markers 10:02–10:05 and 10:06–10:12 plays
		/// 10:02 to 10:10, repeated.
		/// </summary>
		private void DoPlaySoundRepeatSelection(object sender, EventArgs e)
		{
			ITimeHistoryRecordMarker[] markers = PlayMarkers;
			DateTime startTime, stopTime;
			// GUI marker might be outside sound marker. For example, when user drags a marker to
			// the position of measurement freeze.
			DateTime startZoneLocal = startZone.ToLocalTime();
			startTime = new DateTime(Math.Max(startZoneLocal.Ticks, playTimes[0, 0].Ticks));
			stopTime = new DateTime(Math.Min(stopZone.ToLocalTime().Ticks, 
				playTimes[playTimes.GetLength(0) - 1, 1].Ticks));
			PlaySound(markers, startTime, stopTime, true, true);
		}

		/// <summary>
		/// Uses the same clamping as the repeat mode but plays once.
		/// </summary>
		private void DoPlaySoundSelection(object sender, EventArgs e)
		{
			ITimeHistoryRecordMarker[] markers = PlayMarkers;
			DateTime startTime, stopTime;
			// GUI marker might be outside sound marker. For example, when user drags a marker to
			// the position of measurement freeze.
			DateTime startZoneLocal = startZone.ToLocalTime();
			startTime = new DateTime(Math.Max(startZoneLocal.Ticks, playTimes[0, 0].Ticks));
			stopTime = new DateTime(Math.Min(stopZone.ToLocalTime().Ticks,
				playTimes[playTimes.GetLength(0) - 1, 1].Ticks));
			PlaySound(markers, startTime, stopTime, true, false);
		}

		/// <summary>
		/// Starts at the clamped drag start and runs to the end of the last marker.
		/// </summary>
		private void DoPlaySoundToEnd(object sender, EventArgs e)
		{
			ITimeHistoryRecordMarker[] markers = PlayMarkers;
			DateTime startTime, stopTime;
			// GUI marker might be outside sound marker. For example, when user drags a marker to
			// the position of measurement freeze.
			startTime = new DateTime(Math.Max(startZone.ToLocalTime().Ticks, playTimes[0, 0].Ticks));
			stopTime = playTimes[playTimes.GetLength(0) - 1, 1];
			PlaySound(markers, startTime, stopTime, true, false);
		}

		/// <summary>
		/// Plays every marker from start to end. selection is false, so no offsets are computed.
		/// </summary>
		private void DoPlaySoundAll(object sender, EventArgs e)
		{
			ITimeHistoryRecordMarker[] markers = PlayMarkers;
			DateTime startTime, stopTime;
			startTime = playTimes[0, 0];
			stopTime = playTimes[ playTimes.GetLength(0) - 1, 1];
			PlaySound(markers, startTime, stopTime, false, false);
		}

		/// <summary>
		/// Plays a set of sound markers as one sequence. Each marker's annotation is locked shared;
		/// if one cannot be locked, the earlier locks are released and an in-use message names it.
		/// Selection offsets are whole seconds: the start is measured from the first marker's start
		/// and the stop from the last marker's start. Markers at 10:02 and 10:06, playing 10:03 to
		/// 10:10, give 60 and 240. The locks are released in finally once Play has returned.
		/// </summary>
		private void PlaySound(ITimeHistoryRecordMarker[] markers, 
			DateTime startTime, DateTime stopTime, bool selection, bool repeat)
		{
			CloseAll();
			// Save sound annotation start & start time
			this.startSoundRecordingDateTime = startTime;

			if (model.SoundPlayer != null)
			{
				IParameter parameter = GetParameter("HeadphoneGainAnnotation");
				string text = model.Localization.GetString("GUI.Explorer.PlayingSoundRecording");
				string valueText = parameter.ValueSingle.ToString("f", this.numberFormatInfo);
				this.playAnnotation = ShowMessageBox(text, valueText, PopUpButtons.Cancel, 
					PopUpSeverity.Information, parameter, new MessageBoxClass.OnAnswered(
					this.OnPlayAnnotationAnswered), new CppPopUpPanel.OnApplying(
					this.OnPlayAnnotationApply), new CppPopUpMinimized.OnApplying(
					this.OnPlayAnnotationApplyMini));	

				IPersistentDataAnnotation current = null;
				int length = markers.Length;
				IPersistentDataLock[] lockObjectList = new IPersistentDataLock[length];
				IStorageFile[] files = new IStorageFile[length];
				bool success = true;
				for (int i = 0; i < length; ++i)
				{
					current = markers[i].UserObject as IPersistentDataAnnotation;
					lockObjectList[i] = current.Lock(PersistentDataLockType.Shared);
					if (lockObjectList[i] == null)
					{
						success = false;
						for (int k = 0; k < i; ++k)
							lockObjectList[k].Unlock();
						break;
					}
					files[i] = current.StorageFile;
				}

				if (success)
				{				
					try
					{
						// Reset to 0 so the first buffer event pushes a position.
						this.elapsedPlayingTicks = 0;
						model.SoundPlayer.ZeroDigitalGain = new SoundAnnotationPlayer.ZeroDigitalGainEventHandler(
							myPlayer_ZeroGain);
						bool playResult;
						if (selection)
						{
							DateTime offsetTimeStart =  markers[0].ValueMarker.StartTime.
								ToLocalTime();
							long startTicks = offsetTimeStart.Ticks;
							long stopTicks = markers[markers.Length-1].
								ValueMarker.StartTime.ToLocalTime().Ticks;
							long start = (startTime.Ticks - startTicks)/TimeSpan.TicksPerSecond;
							long stop = (stopTime.Ticks - stopTicks)/TimeSpan.TicksPerSecond;
							this.mySoundIsPlaying = true;
							playResult = model.SoundPlayer.Play(files, 
								new SoundAnnotationPlayer.FinishedEventHandler(
								this.mySoundRecordingPlayer_Finished),
								new SoundAnnotationPlayer.PlayingErrorEventHandler(
								this.mySoundRecordingPlayer_Error), (int) start, 
								(int) stop, repeat);
						}
						else
						{
							this.mySoundIsPlaying = true;
							playResult = model.SoundPlayer.Play(files, 
								new SoundAnnotationPlayer.FinishedEventHandler(
								this.mySoundRecordingPlayer_Finished),
								new SoundAnnotationPlayer.PlayingErrorEventHandler(
								this.mySoundRecordingPlayer_Error), repeat);
						}

						// The starting position is sent even if Play failed. On failure the box is
						// cleared; on success, buffer progress is followed.
						form.Dispatcher.PutCallback(new CommandDispatcher.CallbackDelegate(DoSetCurrentLoggingTime),
							startSoundRecordingDateTime, false, true);
						
						if (!playResult)
						{
							this.mySoundIsPlaying = false;
							playAnnotation.ClearMessage();
						}
						else
						{
							model.SoundPlayer.BufferPlayedEvent += new SoundAnnotationPlayer.BufferPlayedEventHandler(BufferPlayed_EventHandler);
						}
					}
					finally
					{
						// Unlock persistent object
						for (int i = 0; i < length; ++i)
						{
							if (lockObjectList[i] != null)	// Not necessary, but maybe it will change
							{
								lockObjectList[i].Unlock();
								lockObjectList[i] = null;
							}
						}
					}
				}
				else
					ShowMessageBox(string.Format(CultureInfo.InvariantCulture,
						model.Localization.GetString("GUI.General.ErrorInUse"), current.Name),
						PopUpButtons.Ok, PopUpSeverity.Information, null);
			}
		}

		/// <summary>
		/// Dispatcher target that moves the current logging time during playback.
		/// </summary>
		private void DoSetCurrentLoggingTime(object args)
		{
			CurrentDateTime = (DateTime) args;
		}
		
		/// <summary>
		/// Lists each overlapping annotation by its formatted time. The rows carry
		/// AnnotationOperation objects, which SelectedItem runs under dropDownReason 1.
		/// DoOpenAnnotationSelection and DoDeleteAnnotationSelection differ only in the callback.
		/// </summary>
		private void DoMoveAnnotationSelection(long id)
		{
			CppDropDownList.DropDownContents selectAnnotation = new CppDropDownList.DropDownContents(
				isAnnotationsOverlap.Length);
			for (int j = 0; j < isAnnotationsOverlap.Length; j++)
			{
				selectAnnotation.SelectionNames[j] = form.PreferencesParameters.DateTimeFormat.FormatLocalTime(
					profile.AnnotationTime(isAnnotationsOverlap[j]), false);
				selectAnnotation.SelectionObjects[j] = new AnnotationOperation(
					new AnnotationOperation.OperationCallback(DoMoveAnnotation), isAnnotationsOverlap[j]);
			}

			Point location = form.DropDownLists[form.ActiveDropDown].Location;
			Point point = new Point(
				location.X + form.DropDownLists[form.ActiveDropDown].Width - 2,
				form.DropDownLists[form.ActiveDropDown].Location.Y +
				20 * form.DropDownLists[form.ActiveDropDown].SelectedIndex);
			bool leftShift = (point.X + profile.GetMaxTextWidth(selectAnnotation.SelectionNames)) >
				220;

			ShowDropDownList(selectAnnotation, point,
				leftShift, profile.GetMaxTextWidth(selectAnnotation.SelectionNames) + 2);
		}

		private void DoOpenAnnotationSelection(long id)
		{
			CppDropDownList.DropDownContents selectAnnotation = new CppDropDownList.DropDownContents(
				isAnnotationsOverlap.Length);
			for (int j = 0; j < isAnnotationsOverlap.Length; j++)
			{
				selectAnnotation.SelectionNames[j] = form.PreferencesParameters.DateTimeFormat.FormatLocalTime(
					profile.AnnotationTime(isAnnotationsOverlap[j]), false);
				selectAnnotation.SelectionObjects[j] = new AnnotationOperation(
					new AnnotationOperation.OperationCallback(DoOpenAnnotation), isAnnotationsOverlap[j]);
			}

			Point location = form.DropDownLists[form.ActiveDropDown].Location;
			Point point = new Point(
				location.X + form.DropDownLists[form.ActiveDropDown].Width - 2,
				form.DropDownLists[form.ActiveDropDown].Location.Y +
				20 * form.DropDownLists[form.ActiveDropDown].SelectedIndex);
			bool leftShift = (point.X + profile.GetMaxTextWidth(selectAnnotation.SelectionNames)) >
				220;

			ShowDropDownList(selectAnnotation, point,
				leftShift, profile.GetMaxTextWidth(selectAnnotation.SelectionNames) + 2);
		}

		private void DoDeleteAnnotationSelection(long id)
		{
			CppDropDownList.DropDownContents selectAnnotation = new CppDropDownList.DropDownContents(
				isAnnotationsOverlap.Length);
			for (int j = 0; j < isAnnotationsOverlap.Length; j++)
			{
				selectAnnotation.SelectionNames[j] = form.PreferencesParameters.DateTimeFormat.FormatLocalTime(
					profile.AnnotationTime(isAnnotationsOverlap[j]), false);
				selectAnnotation.SelectionObjects[j] = new AnnotationOperation(
					new AnnotationOperation.OperationCallback(DoDeleteAnnotation), isAnnotationsOverlap[j]);
			}

			Point location = form.DropDownLists[form.ActiveDropDown].Location;
			Point point = new Point(
				location.X + form.DropDownLists[form.ActiveDropDown].Width - 2,
				form.DropDownLists[form.ActiveDropDown].Location.Y +
				20 * form.DropDownLists[form.ActiveDropDown].SelectedIndex);
			bool leftShift = (point.X + profile.GetMaxTextWidth(selectAnnotation.SelectionNames)) >
				220;

			ShowDropDownList(selectAnnotation, point,
				leftShift, profile.GetMaxTextWidth(selectAnnotation.SelectionNames) + 2);
		}

		/// <summary>
		/// Moves the chosen annotation's record to the drag end point (cursorPosZone) in the
		/// history that matches its type, then queues restoring the freeze state and the cursor.
		/// </summary>
		private void DoMoveAnnotation(long id)
		{
			CloseAll();
			IParameterTimeHistory timeHistory = null;
			if (profile.IsSoundAnnotation(id))
				timeHistory = parameters[8] as IParameterTimeHistory;
			else if (profile.IsTextAnnotation(id))
				timeHistory = parameters[9] as IParameterTimeHistory;
			else
				timeHistory = parameters[16] as IParameterTimeHistory;
			if (timeHistory != null)
				timeHistory.Move(((ITimeHistoryRecord) profile.AnnotationTag(id)).Index, cursorPosZone);
			form.Dispatcher.PutParameter(parameters[4], wasFrozen, false, true);	// Should use MeasState-Set
			form.Dispatcher.PutParameter(parameters[24], finalZone, false, true);	// Might use MeasState-Set at some point, but maybe not
		}
		
		/// <summary>
		/// Opens an annotation according to its type. Text and image annotations get a shared lock
		/// that is handed to the notes or camera page and not released here. A sound annotation is
		/// locked only while playback is started, with a gain box shown. A failed lock shows an
		/// in-use message. Freeze state and cursor are queued for restore in every case.
		/// </summary>
		private void DoOpenAnnotation(long id)
		{
			CloseAll();
			ITimeHistoryRecord thr = (ITimeHistoryRecord)profile.AnnotationTag(id);
			IPersistentDataAnnotation currentAnnotation = (IPersistentDataAnnotation) thr.UserObject;
			this.currentAnnotation = (IPersistentDataAnnotation) thr.UserObject;
			if ((currentAnnotation != null) &&
					(currentAnnotation.Type == PersistentDataAnnotationType.Text))
			{
				IPersistentDataLock lockObject = 
					currentAnnotation.Lock(PersistentDataLockType.Shared);
				if (lockObject != null)
				{
					NotesPageEnterArgs args = new NotesPageEnterArgs();
					args.annotation = currentAnnotation;
					args.container = currentAnnotation.ParentContainer;
					args.ExitPreviousPage = false;
					args.SinglePageMode = false;
					args.lockObject = lockObject;
					applicationController.EnterNotesPage(args);
				}
				else
					ShowMessageBox(string.Format(CultureInfo.InvariantCulture,
						model.Localization.GetString("GUI.General.ErrorInUse"), currentAnnotation.Name),
						PopUpButtons.Ok, PopUpSeverity.Information, null);
			}
			else if ((currentAnnotation != null) &&
				(currentAnnotation.Type == PersistentDataAnnotationType.Image))
			{
				IPersistentDataLock lockObject = 
					currentAnnotation.Lock(PersistentDataLockType.Shared);
				if (lockObject != null)
				{
					CameraPageEnterArgs args = new CameraPageEnterArgs();
					args.annotation = currentAnnotation;
					args.container = currentAnnotation.ParentContainer;
					args.ExitPreviousPage = false;
					args.SinglePageMode = false;
					args.lockObject = lockObject;
					applicationController.EnterCameraPage(args);
				}
				else
					ShowMessageBox(string.Format(CultureInfo.InvariantCulture,
						model.Localization.GetString("GUI.General.ErrorInUse"), currentAnnotation.Name),
						PopUpButtons.Ok, PopUpSeverity.Information, null);
			}
			else if ((currentAnnotation != null) &&
				(currentAnnotation.Type == PersistentDataAnnotationType.Sound))
			{
				IParameter parameter = GetParameter("HeadphoneGainAnnotation");
				string text = model.Localization.GetString("GUI.Explorer.PlayingSound");
				string valueText = parameter.ValueSingle.ToString("f", this.numberFormatInfo);
				this.currentAnnotation = currentAnnotation;
				IPersistentDataLock lockObject = 
					this.currentAnnotation.Lock(PersistentDataLockType.Shared);
				if (lockObject != null)
				{				
					try
					{
						this.playAnnotation = ShowMessageBox(text, valueText, PopUpButtons.Cancel, 
							PopUpSeverity.Information, parameter, new MessageBoxClass.OnAnswered(
							this.OnPlayAnnotationAnswered), new CppPopUpPanel.OnApplying(
							this.OnPlayAnnotationApply), null);	
						
						IStorageFile[] files = new IStorageFile[] {
							 this.currentAnnotation.StorageFile
						};
						if (model.SoundPlayer != null)
						{
							model.SoundPlayer.ZeroDigitalGain = new SoundAnnotationPlayer.ZeroDigitalGainEventHandler(
								myPlayer_ZeroGain);
							if (!model.SoundPlayer.Play(files, 
								new SoundAnnotationPlayer.FinishedEventHandler(
								this.myPlayer_Finished), new SoundAnnotationPlayer.PlayingErrorEventHandler(
								this.myPlayer_Error), false))
							playAnnotation.ClearMessage();
						}
					}
					finally
					{
						if (lockObject != null)	// Not necessary, but maybe it will change
						{
							lockObject.Unlock();
							lockObject = null;
						}
					}
				}
				else
					ShowMessageBox(string.Format(CultureInfo.InvariantCulture,
						model.Localization.GetString("GUI.General.ErrorInUse"), currentAnnotation.Name),
						PopUpButtons.Ok, PopUpSeverity.Information, null);
			}
			form.Dispatcher.PutParameter(parameters[4], wasFrozen, false, true);	// Should use MeasState-Set
			form.Dispatcher.PutParameter(parameters[24], finalZone, false, true);	// Might use MeasState-Set at some point, but maybe not
		}

		/// <summary>
		/// Shows a playback box with a gain value editor. PopUpButtons.None falls back to a plain
		/// message and returns null. Gain limits are set on the panel, and also on the minimized
		/// variant when one exists and a mini callback is given.
		/// </summary>
		private MessageBoxClass ShowMessageBox(string messageText, string valueText, PopUpButtons buttons, 
			PopUpSeverity severity, IParameter parameter, MessageBoxClass.OnAnswered onAnswered,
			CppPopUpPanel.OnApplying onApplying, CppPopUpMinimized.OnApplying onApplyingMini)
		{
			if (buttons == PopUpButtons.None)
			{
				ShowMessageBox(messageText, severity);
				return null;
			}
			else
			{
				MessageBoxClass messageBox = null;
				if (buttons == PopUpButtons.Cancel)
					messageBox = form.GetMessageBox(onAnswered, true);
				else
					messageBox = form.GetMessageBox(onAnswered);
				messageBox.ApplyingCallBack = onApplying;

				SetGainLimits(messageBox.MessageBoxControl, parameter);
				if (onApplyingMini != null && messageBox.MinimizedInstance != null)
				{
					messageBox.UsedNumberFormatInfo = numberFormatInfo;
					messageBox.ApplyingCallBackMini = onApplyingMini;
					SetGainLimits(messageBox.MinimizedInstance, parameter);
				}
				messageBox.ShowMessageBox(messageText, valueText, buttons, severity, parameter);
				return messageBox;
			}
		}

		/// <summary>
		/// On Cancel the player is stopped; a failure while stopping is traced and turned into an
		/// InvalidOperationException. With either answer, the current annotation and the box are
		/// cleared under playLock.
		/// </summary>
		private void OnPlayAnnotationAnswered(PopUpAnswer answer)
		{
			lock(playLock)
			{
				if (answer == PopUpAnswer.Cancel)
				{
					try
					{
						if (model.SoundPlayer != null)
						{
							model.SoundPlayer.StopPlaying();
						}
					}
					catch
					{
						string text = "ProfCtrl.OnPlayAnnAswd";
						DebugTraces.DebugPrint.Trace(text);
						throw new InvalidOperationException(text);
					}
				}
				currentAnnotation = null;
				this.playAnnotation = null;
			}
		}

		/// <summary>
		/// Handles gain edits from the box. A valid, changed value is assigned and echoed with the
		/// controller's number format; anything else just completes the edit.
		/// </summary>
		private void OnPlayAnnotationApply(float inputValue)
		{
			if (this.playAnnotation!= null)
			{
				CppPopUpPanel panel = this.playAnnotation.MessageBoxControl;
				IParameter parameter = panel.Parameter;
				if (parameter.ValueDomain.Validate(inputValue) && parameter.ValueSingle != inputValue)
				{
					AssignSingleParameter(parameter, inputValue);
					panel.UpdateValueText(inputValue.ToString("f", this.numberFormatInfo));
				}
				else
					panel.UpdateDone();
			}
		}

		/// <summary>
		/// In the minimized box, a valid, changed value is assigned, and the edit is completed in
		/// every case.
		/// </summary>
		private void OnPlayAnnotationApplyMini(float inputValue)
		{
			if (this.playAnnotation!= null)
			{
				CppPopUpMinimized minimized = this.playAnnotation.MinimizedInstance;
				IParameter parameter = minimized.Parameter;
				if (parameter.ValueDomain.Validate(inputValue) && parameter.ValueSingle != inputValue)
					AssignSingleParameter(parameter, inputValue);
				minimized.UpdateDone();
			}
		}
		
		/// <summary>
		/// At the end of marker playback, this stops following buffer events and pushes the final
		/// position, truncated when it is inside the view range. It then clears the box with a
		/// Cancel answer under playLock.
		/// </summary>
		private void mySoundRecordingPlayer_Finished(object sender, EventArgs args)
		{
			if (model.SoundPlayer != null)
			{
				model.SoundPlayer.BufferPlayedEvent -= new SoundAnnotationPlayer.BufferPlayedEventHandler(
															BufferPlayed_EventHandler);
				this.mySoundIsPlaying = false;
				DateTime playTime = new DateTime(elapsedPlayingTicks);
				if (playTime > profile.StartTime && playTime < profile.EndTime)
					form.Dispatcher.PutCallback(new CommandDispatcher.CallbackDelegate(DoSetCurrentLoggingTime),
					    profile.TruncateLocalTime(new DateTime(elapsedPlayingTicks)), false, true);
				else
					form.Dispatcher.PutCallback(new CommandDispatcher.CallbackDelegate(DoSetCurrentLoggingTime),
					    new DateTime(elapsedPlayingTicks), false, true);

				lock(playLock)
				{
					if (playAnnotation != null)
					{
						this.playAnnotation.ClearMessage(PopUpAnswer.Cancel);
					}
				}
			}
		}

		/// <summary>
		/// On a playback error, buffer events stop being followed before the error is reported.
		/// </summary>
		private void mySoundRecordingPlayer_Error(string error)
		{
			model.SoundPlayer.BufferPlayedEvent -= new SoundAnnotationPlayer.BufferPlayedEventHandler(
				BufferPlayed_EventHandler);
			ShowMessageBox(error, PopUpSeverity.Error, 4);
		}

		/// <summary>
		/// Start time of the file being played: the marker's start from playTimes for files after
		/// the first, and the clamped playback start for the first file.
		/// </summary>
		private DateTime CurrentStartTime
		{
			get
			{
				if (model.SoundPlayer.CurrentFileNumber > 0)
					return playTimes[model.SoundPlayer.CurrentFileNumber,0];
				else
					return this.startSoundRecordingDateTime;
			}
		}

		private void myPlayer_Error(string error)
		{
			ShowMessageBox(error, PopUpSeverity.Error, 4);
		}

		private void myPlayer_Finished(object sender, EventArgs args)
		{
			lock(playLock)
			{
				if (this.playAnnotation != null)
				{
					this.playAnnotation.ClearMessage(PopUpAnswer.Cancel);
				}
			}
		}

		/// <summary>
		/// When the player reports zero digital gain, a positive headphone gain is set to 0 through
		/// OnPlayAnnotationApply, which does nothing unless a box is open.
		/// </summary>
		private void myPlayer_ZeroGain(object sender)
		{
			IParameter parameter = model.SystemParameters["HeadphoneGainAnnotation"];
			if (parameter.ValueSingle > 0)
				OnPlayAnnotationApply(0.0f);
		}

		/// <summary>
		/// Deletes the single record behind the annotation, then queues restoring the freeze state
		/// and putting the cursor at stopZone, the later end of the range.
		/// </summary>
		private void DoDeleteAnnotation(long id)
		{
			CloseAll();
			IParameterTimeHistory timeHistory = null;
			if (profile.IsSoundAnnotation(id))
				timeHistory = parameters[8] as IParameterTimeHistory;
			else if (profile.IsTextAnnotation(id))
				timeHistory = parameters[9] as IParameterTimeHistory;
			else
				timeHistory = parameters[16] as IParameterTimeHistory;
			if (timeHistory != null)
				timeHistory.Delete(((ITimeHistoryRecord) profile.AnnotationTag(id)).Index, 1);
			form.Dispatcher.PutParameter(parameters[4], wasFrozen, false, true);	// Should use MeasState-Set
			form.Dispatcher.PutParameter(parameters[24], stopZone, false, true);	// Might use MeasState-Set at some point, but maybe not
		}

		/// <summary>
		/// Stores the drag end point and the current container on the form for the voice
		/// annotation, shows the prompt, and queues the usual freeze and cursor restore.
		/// OnAddAnnotationAnswered clears the time again.
		/// </summary>
		private void DoAddVoiceAnnotation(object sender, EventArgs e)
		{
			CloseDropDownList();
			form.annotationTime = cursorPosZone;
			form.SoundAnnotationsContainer = model.CurrentAnnotationContainer;
			ShowMessageBox(model.Localization.GetString("GUI.Explorer.SoundAnnotationPossible"),
				PopUpButtons.Ok, PopUpSeverity.Information,
				new MessageBoxClass.OnAnswered(OnAddAnnotationAnswered));
			form.Dispatcher.PutParameter(parameters[4], wasFrozen, false, true);	// Should use MeasState-Set
			form.Dispatcher.PutParameter(parameters[24], finalZone, false, true);	// Might use MeasState-Set at some point, but maybe not
		}

		protected override void OnAddAnnotationAnswered(PopUpAnswer answer)
		{
			base.OnAddAnnotationAnswered(answer);
			form.annotationTime = null;
		}
		
		private void DoAddTextAnnotation(object sender, EventArgs e)
		{
			CloseDropDownList();
			// Creates a text annotation at the drag end point in the current container and opens
			// the notes page with a shared lock. A null result skips straight to the restore.
			currentAnnotation = model.CreateAnnotation(PersistentDataAnnotationType.Text, 
				model.CurrentAnnotationContainer, cursorPosZone);

			if (currentAnnotation != null)
			{
				IPersistentDataLock lockObject = 
					currentAnnotation.Lock(PersistentDataLockType.Shared);
				if (lockObject != null)
				{
					NotesPageEnterArgs args = new NotesPageEnterArgs();
					args.annotation = currentAnnotation;
					args.container = currentAnnotation.ParentContainer;
					args.ExitPreviousPage = false;
					args.SinglePageMode = false;
					args.lockObject = lockObject;
					applicationController.EnterNotesPage(args);
				}
				else
					ShowMessageBox(string.Format(CultureInfo.InvariantCulture,
						model.Localization.GetString("GUI.General.ErrorInUse"), currentAnnotation.Name),
						PopUpButtons.Ok, PopUpSeverity.Information, null);
			}
			form.Dispatcher.PutParameter(parameters[4], wasFrozen, false, true);	// Should use MeasState-Set
			form.Dispatcher.PutParameter(parameters[24], finalZone, false, true);	// Might use MeasState-Set at some point, but maybe not
		}
		
		private void DoAddImageAnnotation(object sender, EventArgs e)
		{
			CloseDropDownList();
			// Opens the camera page with a null annotation, then queues the restore.
			currentAnnotation = null;
			if (currentAnnotation == null)
			{
				CameraPageEnterArgs args = new CameraPageEnterArgs();
				args.annotation = currentAnnotation;
				args.ExitPreviousPage = false;
				args.SinglePageMode = false;
				applicationController.EnterCameraPage(args);
			}
			else
				ShowMessageBox(string.Format(CultureInfo.InvariantCulture,
					model.Localization.GetString("GUI.General.ErrorInUse"), currentAnnotation.Name),
					PopUpButtons.Ok, PopUpSeverity.Information, null);
			form.Dispatcher.PutParameter(parameters[4], wasFrozen, false, true);	// Should use MeasState-Set
			form.Dispatcher.PutParameter(parameters[24], finalZone, false, true);	// Might use MeasState-Set at some point, but maybe not
		}

		/// <summary>
		/// Routes a drop-down pick by dropDownReason after the base class has processed it,
		/// clearing the drag selection in every case. A cancel on the y-axis menu only resets the
		/// reason. A cancel elsewhere restores the freeze state and, when a range exists, moves the
		/// cursor to stopZone.
		/// </summary>
		protected override void SelectedItem(bool ok)
		{
			base.SelectedItem(ok);
			profile.ClearDragSelect();
			if (!ok)
			{
				if (dropDownReason == 0)
				{
					dropDownReason = -1;
					return;
				}
				dropDownReason = 1;
				form.Dispatcher.PutParameter(parameters[4], wasFrozen, false, true);	// Should use MeasState-Set
				if (stopZone != null)
					form.Dispatcher.PutParameter(parameters[24], stopZone, false, true);	// Might use MeasState-Set at some point, but maybe not
				return;
			}
			switch (dropDownReason)
			{
				// Close, AutoZoom and AutoScale close the menu. The zoom and scale steps keep it
				// open with reason 0, so they can be repeated.
				case 0:				// Yaxis
					string selection = (string) dropDownSelectedObject;
					if (selection == "Close")
						Closed();
					else
					{
						profile.yAxisOperations(selection);
						if (selection == "AutoZoom" || selection == "AutoScale")
							Closed();
						else
							return;			// No need to reset dropDownreason
					}
					break;
				// An EventHandler row acts and the reason is then reset. Command and
				// AnnotationOperation rows may open a submenu, so they return and keep whatever
				// reason the callee leaves; DoDelete sets it to 2.
				case 1:				// Any
					if (dropDownSelectedObject != null)
					{
						if (dropDownSelectedObject is EventHandler)
							((EventHandler) dropDownSelectedObject).Invoke(this, null);
						else if (dropDownSelectedObject is Command)
						{
							Command cmd = (Command) dropDownSelectedObject;
							if (cmd != null)
								cmd.Invoke();
							return;			// No need to reset dropDownreason
						}
						else if (dropDownSelectedObject is AnnotationOperation)
						{
							((AnnotationOperation) dropDownSelectedObject).Execute();
							return;			// No need to reset dropDownreason
						}
					}
					break;
				case 2:				// Any
					// The row index is mapped to a marker number before DoDeleteSelected reads
					// selectedMarker, and myOverlaps is then dropped.
					selectedMarker = myOverlaps[dropDownSelectedIndex];
					if (dropDownSelectedObject != null && dropDownSelectedObject is EventHandler)
							((EventHandler) dropDownSelectedObject).Invoke(this, null);
					myOverlaps = null;
					break;
			}
			dropDownReason = -1;
		}

		/// <summary>
		/// Handles the Location, Range and Graph children of the Profile element. A Graph child
		/// creates a GraphController that reads its own subtree from the same reader. Unknown tags
		/// are discarded.
		/// </summary>
		protected override void ParseElement(BKXmlTextReader xmlReader)
		{
			string parseObject = xmlReader.Name;
			switch (parseObject)
			{
				case "Location":
					xmlReader.Read();
					if (xmlReader.NodeType != XmlNodeType.Text)
						break;
					string location = xmlReader.Value;
					this.ParseLocation(location, profile, parent);
					break;
				case "Range":
					xmlReader.Read();
					if (xmlReader.NodeType != XmlNodeType.Text)
						break;
					string range = xmlReader.Value;
					this.ParseRange(range, profile);
					break;
				case "Graph":
					graphs.Add(new GraphController(model, this.parent, this.form, this.parameterGroups,
						this.selectionCollections, xmlReader, this.profile, graphNumber++));
					break;
				default:
					DiscardTag(xmlReader, parseObject);
					break;
			}
		}

		// XML-Serializable

		public override void BKXmlSerialize(XmlTextWriter xmlTextWriter)
		{
			// Writes the Profile element: the location as column,row, the y range divided by 100
			// as short integers (12000 becomes 120), and then each graph's element.
			xmlTextWriter.WriteStartElement("Profile");
			xmlTextWriter.WriteStartElement("Location");
			xmlTextWriter.WriteString(profile.Column.ToString() + "," + 
			profile.Row.ToString());
			xmlTextWriter.WriteEndElement();
			xmlTextWriter.WriteStartElement("Range");
			short min = (short)(profile.YMinValue / 100);
			short max = (short) (profile.YMaxValue / 100);
			xmlTextWriter.WriteString(min.ToString() + "," + max.ToString());
			xmlTextWriter.WriteEndElement();
			int graphNumber = graphs.Count;
			for (int j = 0; j < graphNumber; j++)
				((GraphController) graphs[j]).BKXmlSerialize(xmlTextWriter);
			xmlTextWriter.WriteEndElement();
		}
	}
}
