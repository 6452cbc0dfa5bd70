/*
 * Runs the calibration page of one channel: the constructor builds three views and the status
 * panel, registers the enter and exit handlers and names the two parameters it follows. Entering
 * the page turns the CalibrationMode system parameter on and resets userState to Enter, unless the
 * page is being returned to from another page. UpdateValue then moves userState as
 * CalibrationState changes and copies the state text to the status panel. Leaving the page stops a
 * calibration that is still Calibrating or Wait, sends CalibrationPageExit and turns
 * CalibrationMode off.
 */
using System;
using System.Collections;
using System.Xml;
using PRIROLOR.Platform.Utility;
using PRIROLOR.BasicEnv.Presentation;

namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// The calibration page of a task (the Calibration element of UI.xml): calibration details,
	/// charge injection calibration and the calibration reminder, with the calibration status
	/// panel. Built like SICalibrationPageController, for one channel.
	/// </summary>
	public class CalibrationPageController : PageController
	{
		/// <summary>
		/// Tracks how far the user is through one calibration, as the page sees it. UpdateUIState
		/// moves it to Calibrating or Done, and entering the page resets it to Enter. Nothing in
		/// this class sets Wait; ExitCalibrationPage only reads it.
		/// </summary>
		public enum userStates
		{
			Enter,
			Calibrating,
			Wait,
			Done,
		};

		private userStates userState;

		public userStates UserState
		{
			get { return userState; }
			set { userState = value; }
		}

		public CppCalibrationStatusPanel calibrationStatusPanel;

		private bool isCalibrationPageOpen = false;

		public bool IsCalibrationPageOpen
		{
			get { return isCalibrationPageOpen; }
		}

		public CalibrationPageController(IModel model, DynamicForm parent, ArrayList parameterGroups, BKXmlTextReader xmlReader)
			: base(model, parent)
		{
			this.parameterGroups = parameterGroups;

			if (xmlReader != null)
				ParseObject(xmlReader, "Calibration");

			viewList.Add(new CalibrationDetailsViewController(model, parent, this));
			viewList.Add(new CICCalibrationController(model, parent, this));
			viewList.Add(new AccreditedCalibrationController(model, parent, this));

			// The panel sits on the form's main panel, outside the page, so it is added there as
			// well as to cppControls; Dispose removes it from the main panel again.
			this.calibrationStatusPanel = new CppCalibrationStatusPanel(parent.mainPanel);
			this.calibrationStatusPanel.ElementClass = ElementClass.Status;
			parent.MainPanel.CppControls.Add(this.calibrationStatusPanel);
			cppControls.Add(calibrationStatusPanel);

			InitViewController();
			Enter += new EnterPageHandler(EnterCalibrationPage);
			Exit += new EventHandler(ExitCalibrationPage);
			Visible = false;

			this.LocalTitle = "GUI.CALIBRATION";
			ConnectToLocalization();

			// Index 0 is CalibrationState, 1 is MeasState.
			this.parameterNames = new string[2];
			this.parameters = new IParameter[2];
			this.parameterNames[0] = "CalibrationState";
			this.parameterNames[1] = "MeasState";

			Controller.pageName = "";
		}

		/// <summary>
		/// A change of either parameter, CalibrationState or MeasState, refreshes the whole UI
		/// state, which reads only CalibrationState.
		/// </summary>
		public override void UpdateValue(int index)
		{
			UpdateUIState();
		}

		/// <summary>
		/// Shows the text of the calibration state in the status panel and follows the state:
		/// a calibration that runs is Calibrating, one that has ended is Done.
		/// </summary>
		public void UpdateUIState()
		{
			// Until the parameters are attached, index 0 is null and nothing changes.
			if (parameters[0] == null)
				return;
			CalibrationState calibrationState = (CalibrationState)parameters[0].Value;
			switch (calibrationState)
			{
				// Stopped leaves both userState and the panel message as they were.
				case CalibrationState.Stopped:
					break;
				case CalibrationState.Success:
				case CalibrationState.Failed:
				case CalibrationState.UserReject:
				case CalibrationState.CICSuccess:
				case CalibrationState.CICAutoSuccess:
				case CalibrationState.CICFailed:
					// A result only ends a calibration this page saw running: Success arriving
					// while userState is Enter keeps Enter.
					if (userState == userStates.Calibrating)
						userState = userStates.Done;
					break;
				// Any state not listed counts as a running calibration.
				default:
					userState = userStates.Calibrating;
					break;
			}
			if (calibrationState != CalibrationState.Stopped)
				this.calibrationStatusPanel.Message = parameters[0].Text();
		}

		/// <summary>
		/// Shows and hides the status panel, which lies outside the page, together with the page.
		/// </summary>
		public override bool Visible
		{
			get { return base.Visible; }
			set
			{
				base.Visible = value;
				calibrationStatusPanel.Visible = value;
			}
		}

		private void EnterCalibrationPage(object sender, PageEnterArgs e)
		{
			isCalibrationPageOpen = true;
			// Removing before adding keeps a single subscription when the page is entered again
			// without an exit in between.
			form.ViewTabPanel.Selected -= new CppViewTabPanel.OnSelected(ViewTabPanel_Selected);
			// A null argument counts as a fresh entry; only a return from a later page keeps
			// userState and the mode as they were.
			if (e == null || e.BackPage == false)
			{
				UserState = userStates.Enter;
				model.SystemParameters["CalibrationMode"].SetValue(true);
			}

			UpdateViewTabs(false);
			form.ViewTabPanel.Selected += new CppViewTabPanel.OnSelected(ViewTabPanel_Selected);
			this.form.TitlePanel.ChangeApplicationPossible(false, false);
			this.form.StatusPanel.Visible = false;
			form.ViewTabPanel.Visible = viewList.Count > 1;
			// Reopens the view that was current and makes the return button its active element.
			form.ViewTabPanel.SelectedIndex = this.currentView;
			((ViewController)(viewList[currentView])).OnEnter();
			((ViewController)(viewList[currentView])).activeElementManager.SetActive(form.TitlePanel.ReturnButton);

			this.calibrationStatusPanel.Visible = true;
			this.calibrationStatusPanel.BringToFront();
			UpdateUIState();
		}

		private void ExitCalibrationPage(object sender, EventArgs e)
		{
			isCalibrationPageOpen = false;
			form.ViewTabPanel.Selected -= new CppViewTabPanel.OnSelected(ViewTabPanel_Selected);
			((ViewController)(viewList[currentView])).OnExit();

			// A calibration still in progress is stopped first, so the dispatcher gets
			// StopCalibration before CalibrationPageExit.
			if (userState == userStates.Calibrating || userState == userStates.Wait)
				form.Dispatcher.PutCommand("StopCalibration");
			form.Dispatcher.PutCommand("CalibrationPageExit");
			model.SystemParameters["CalibrationMode"].SetValue(false);
		}

		protected override void ParseElement(BKXmlTextReader xmlReader)
		{
			string tagName = xmlReader.Name;
			switch (tagName)
			{
				// Any Type value that is read is replaced by Standard, so BKXmlSerialize then
				// writes Standard.
				case "Type":
					xmlReader.Read();
					this.type = xmlReader.Value;
					if (this.type != "Standard")
						this.type = "Standard";
					break;
				default:
					DiscardTag(xmlReader, tagName);
					break;
			}
		}

		public override void BKXmlSerialize(XmlTextWriter xmlTextWriter)
		{
			xmlTextWriter.WriteStartElement("Calibration");
			xmlTextWriter.WriteElementString("Type", type);
			xmlTextWriter.WriteEndElement();
		}

		protected override void Dispose(bool disposing)
		{
			if (!disposed)
			{
				try
				{
					if (disposing)
					{
						// Undoes the registrations made by the constructor and
						// EnterCalibrationPage; the finally disposes the base even if this throws.
						this.Enter -= new EnterPageHandler(EnterCalibrationPage);
						this.Exit -= new EventHandler(ExitCalibrationPage);
						form.ViewTabPanel.Selected -= new CppViewTabPanel.OnSelected(ViewTabPanel_Selected);
						form.MainPanel.CppControls.Remove(this.calibrationStatusPanel);
						this.calibrationStatusPanel.Dispose();
					}
				}
				finally
				{
					base.Dispose(disposing);
				}
			}
		}
	}
}
