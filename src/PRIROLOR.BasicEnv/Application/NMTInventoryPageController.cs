/*
 * Controls the NMT inventory page. The constructor creates a hidden status panel, registers it
 * with the form and parses the NMTInventory XML into view controllers and a local name. Entering
 * the page hides the form's own status panel in favour of this one, wires the view tab and Update
 * button, and enters the current view. Exiting reverses these steps. The Update button queues an
 * "NMTInventoryUpdate" command and records the time shown on the panel. BKXmlSerialize writes the
 * local name and views back in the same element layout that parsing reads.
 */
using System;
using System.Collections;
using System.Xml;
using System.Text;

using PRIROLOR.Platform.Utility;
using PRIROLOR.BasicEnv.Presentation;


namespace PRIROLOR.BasicEnv.Application
{
	public class NMTInventoryPageController : PageController
	{
		/// <summary>
		/// The statuspanel of the page
		/// </summary>
		private CppNMTInventoryStatusPanel statusPanel;

		private string localName;

		/// <summary>
		/// DateTime.MinValue marks "never updated" and is shown as "- - -"; real values are stored
		/// in UTC.
		/// </summary>
		private DateTime m_updateTime = DateTime.MinValue;

		public NMTInventoryPageController(IModel model, DynamicForm parent, BKXmlTextReader xmlReader, ArrayList parameterGroups) : base(model, parent)
		{
			this.parameterGroups = parameterGroups;

			// create the CppStatusPanel object
			this.statusPanel = new CppNMTInventoryStatusPanel(parent.mainPanel);
			this.statusPanel.Visible = false;
			statusPanel.ElementClass = ElementClass.Status;
			cppControls.Add(statusPanel);
			parent.MainPanel.CppControls.Add(statusPanel);
			parent.NMTInventoryStatusPanel = statusPanel;

			// first we set the properties for this page, then pick information from the config file
			currentView = 0;

			// Without a reader no views are parsed, yet the line after the parse indexes
			// viewList[0], so at least one View element is required.
			if (xmlReader != null)
			{
				ParseObject(xmlReader, "NMTInventory");
			}

			((NMTInventoryViewController)viewList[0]).Name = model.Localization.GetString("GUI.NMT.InventoryTitle");
			this.Enter += new EnterPageHandler(this.EnterNMTInventoryPage);
			this.Exit += new System.EventHandler(this.ExitNMTInventoryPage);
			this.LocalTitle = "GUI.NMTInventory";
			this.ConnectToLocalization();

			// Only these four parameters are connected for the page; the views' value panels
			// handle their own.
			int nrOfParameters = 4;
			parameterNames = new string[nrOfParameters];
			parameters = new IParameter[nrOfParameters];
			parameterNames[0] = "ProjectDirty";
			parameterNames[1] = "ProjectName";
			parameterNames[2] = "Job";
			parameterNames[3] = "Device";
			
			pageName = "";
		}

		protected override void Dispose(bool disposing)
		{
			if(!disposed)
			{
				try
				{
					lock(this)
					{
						if(disposing)
						{
							// Detaches every handler this controller attached before releasing the
							// status panel and clearing the form's reference to it.
							form.ViewTabPanel.Selected -= new PRIROLOR.BasicEnv.Presentation.CppViewTabPanel.OnSelected(ViewTabPanel_Selected);
							this.Enter -= new EnterPageHandler(this.EnterNMTInventoryPage);
							this.Exit -= new System.EventHandler(this.ExitNMTInventoryPage);

							this.cppControls.Clear();
							((DynamicForm)this.parent).MainPanel.CppControls.Remove(statusPanel);
							((DynamicForm)this.parent).NMTInventoryStatusPanel = null;
							statusPanel.Dispose();
							statusPanel = null;									
						}
					}
				}
				finally
				{
					base.Dispose(disposing);
				}
			}
		}

		private void EnterNMTInventoryPage(object sender, PageEnterArgs e)
		{
			// Removing first keeps a single Selected handler when the page is entered again
			// without an exit in between.
			form.ViewTabPanel.Selected -= new PRIROLOR.BasicEnv.Presentation.CppViewTabPanel.OnSelected(ViewTabPanel_Selected);

			// When returning via the back page the existing connection and Update handler are kept
			// instead of added again.
			if(!e.BackPage)
			{
				Connect();
				statusPanel.Update.Click += new EventHandler(this.Update_Click);
			}

			form.TitlePanel.ChangeApplicationPossible = false;
			form.TitlePanel.ReturnButton.Visible = true;
			form.StatusPanel.Visible = false;
			statusPanel.BringToFront();
			statusPanel.Visible = true;
			UpdateViewTabs(false);
			form.ViewTabPanel.Selected += new PRIROLOR.BasicEnv.Presentation.CppViewTabPanel.OnSelected(ViewTabPanel_Selected);
			form.TitlePanel.TitleText = model.Localization.GetString("GUI.NMT.InventoryTitle");

			form.ViewTabPanel.Visible = true;
			form.ViewTabPanel.SelectedIndex = currentView;

            ((NMTInventoryViewController)viewList[currentView]).OnEnter();

			// Shows the last update time in the user's preferred format, converted from UTC to
			// local time.
			if(m_updateTime == DateTime.MinValue)
			{
				statusPanel.UpdateTime.Text = "- - -";
			}
			else
			{
				statusPanel.UpdateTime.Text = m_updateTime.ToLocalTime().ToString(model.CurrentUser.Preferences.DateTimeFormat);
			}
		}

		private void ExitNMTInventoryPage(object sender, System.EventArgs e)
		{
			statusPanel.Update.Click -= new EventHandler(this.Update_Click);
			statusPanel.Visible = false;
			statusPanel.SendToBack();
			form.ViewTabPanel.Selected -= new PRIROLOR.BasicEnv.Presentation.CppViewTabPanel.OnSelected(ViewTabPanel_Selected);
			((NMTInventoryViewController)viewList[currentView]).OnExit();
			Disconnect();
		}

		private void Update_Click(object sender, EventArgs e)
		{
			this.form.Dispatcher.PutCommand("NMTInventoryUpdate");
			// The time is stamped when the command is queued, not when the update completes.
			m_updateTime = DateTime.UtcNow;
			statusPanel.UpdateTime.Text = m_updateTime.ToLocalTime().ToString(model.CurrentUser.Preferences.DateTimeFormat);
		}

		/// <summary>
		/// Each View element becomes a view controller sharing the page's parameter groups; unknown
		/// tags are skipped.
		/// </summary>
		protected override void ParseElement(BKXmlTextReader xmlReader)
		{
			string name = xmlReader.Name;

			switch (name)
			{
				case "View":
					NMTInventoryViewController newView = new NMTInventoryViewController(model, (DynamicForm)parent, xmlReader, parameterGroups);
					viewList.Add(newView);
					break;
				case "LocalName":
					localName = ParseNode(xmlReader);
					break;
				default:
					DiscardTag(xmlReader, name);
					break;
			}
		}

		public ArrayList ViewList
		{
			get
			{
				return viewList;
			}
		}

		/// <summary>
		/// Only the local name and views are written; the last update time is not persisted.
		/// </summary>
		public override void BKXmlSerialize(XmlTextWriter xmlTextWriter)
		{
			xmlTextWriter.WriteStartElement("NMTInventory");
			if(localName != null)
			{
				xmlTextWriter.WriteStartElement("LocalName");
				xmlTextWriter.WriteString(localName);
				xmlTextWriter.WriteEndElement();
			}

			for(int i = 0; i < viewList.Count; i++)
			{
				((NMTInventoryViewController)viewList[i]).BKXmlSerialize(xmlTextWriter);
			}

			xmlTextWriter.WriteEndElement();
		}
	}
}
