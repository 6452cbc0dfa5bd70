/*
 * Builds a hidden page that shows one transducer's calibration history, with its own status panel
 * and a single view controller that fills the list. The constructor creates the status panel,
 * reads an optional "CalibrationHistory" XML block to set `type`, passes both to the view
 * controller and hooks the page's Enter and Exit events. Entering hides the form's usual tab and
 * status panels, shows this page's panel and passes the enter arguments on to the view. Exiting
 * hides the panel again and notifies the view.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using PRIROLOR.Platform.Utility;
using PRIROLOR.BasicEnv.Presentation;

namespace PRIROLOR.BasicEnv.Application {
	public class CalibrationHistoryPageController : PageController {

		private CppCalibrationHistoryStatusPanel myStatusPanel;

		public CalibrationHistoryPageController(IModel model, DynamicForm parent, BKXmlTextReader xmlReader) : base(model, parent) {

			// The panel must exist before the view controller is created, because the controller
			// receives it and adds it to its own controls.
			myStatusPanel = new CppCalibrationHistoryStatusPanel(parent.mainPanel, 2);
			parent.MainPanel.CppControls.Add(myStatusPanel);
			myStatusPanel.Visible = false;

			if (xmlReader != null) {
				ParseObject(xmlReader, "CalibrationHistory");
			}

			// Create View controllers
			viewList.Add(new CalibrationHistoryViewController(model, parent, myStatusPanel, type));

			((CalibrationHistoryViewController)viewList[0]).TabbedView = false;

			Enter += new EnterPageHandler(EnterCalibrationHistoryPage);
			Exit += new EventHandler(ExitCalibrationHistoryPage);

			// Page should be hidden.
			Visible = false;

			LocalTitle = "GUI.CALIBRATIONHISTORY";
			ConnectToLocalization();

			Controller.pageName = "";
		}

		protected override void Dispose(bool disposing) {
			if (!disposed) {
				try {
					lock(this) {
						if (disposing) {
							// These removals mirror the subscriptions in the constructor.
							Enter -= new EnterPageHandler(EnterCalibrationHistoryPage); ;
							Exit -= new System.EventHandler(ExitCalibrationHistoryPage); ;

							((DynamicForm)parent).MainPanel.CppControls.Remove(myStatusPanel);
							myStatusPanel.Dispose();
							// Undoes the auto-localization set up by ConnectToLocalization in the
							// constructor.
							model.Localization.RemoveAutoLocalization(this, "");
						}
					}
				} finally {
					base.Dispose(disposing);
				}
			}
		}

		private void EnterCalibrationHistoryPage(object sender, PageEnterArgs e) {
			form.TitlePanel.ChangeApplicationPossible(false, false);

			form.ViewTabPanel.Visible = false;
			form.StatusPanel.Visible = false;
			myStatusPanel.Visible = true;

			((CalibrationHistoryViewController)viewList[0]).OnEnter(e);
		}

		private void ExitCalibrationHistoryPage(object sender, EventArgs e) {
			myStatusPanel.Visible = false;
			((CalibrationHistoryViewController)viewList[0]).OnExit();
		}

		protected override void ParseElement(BKXmlTextReader xmlReader) {

			string element = xmlReader.Name;
			switch (element) {
				case "Type" :
					xmlReader.Read();
					type = xmlReader.Value;
					// Any other value, including an empty one, is replaced with "Standard", so
					// parsing always leaves `type` as "Standard".
					if(type != "Standard")
					{
						type = "Standard";
					};
					break;
				default :
					// Unknown elements are skipped, so extra tags in the XML are ignored.
					DiscardTag(xmlReader, element);
					break;
			}
		}

		public override void BKXmlSerialize(System.Xml.XmlTextWriter xmlTextWriter) {
			xmlTextWriter.WriteStartElement("CalibrationHistory");
			// Writes the same element and tag names that ParseObject and ParseElement read.
			xmlTextWriter.WriteElementString("Type", type);
			xmlTextWriter.WriteEndElement();
		}

		public override bool Localize(ILocalizationManager lm, Assembly assembly, string contextName, string componentName) {

			myStatusPanel.ParameterText = model.Localization.GetString("GUI.CalibrationHistory.Transducer") + ":";
			myStatusPanel.SetColumnText(model.Localization.GetString("GUI.CalibrationHistory.Date"), 0, 100, 15);
			// The second column's extent uses the panel's current width, so it follows the panel's
			// size at the time of localization.
			myStatusPanel.SetColumnText(model.Localization.GetString("GUI.CalibrationHistory.Deviation"), 1, 120, myStatusPanel.Width - 120, CppTextAlign.MiddleRight);

			return base.Localize(lm, assembly, contextName, componentName);
		}
	}
}
