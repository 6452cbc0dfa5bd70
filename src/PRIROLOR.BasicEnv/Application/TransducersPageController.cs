/*
 * Builds the Transducers page, which has a status panel in the form's main panel and a single
 * TransducersViewController. That view controller receives the panel, this page and the type read
 * from the optional XML configuration. Entering the page disables application switching, hides the
 * view tabs and status bar, and forwards to the view controller; exiting forwards as well. Dispose
 * removes the panel from the main panel and disposes it.
 */
using System;
using System.Text;
using System.Xml;
using DotNETExtensions = PRIROLOR.Platform.Utility.DotNETExtensions;

using PRIROLOR.Platform.Utility;
using PRIROLOR.BasicEnv.Presentation;
using PRIROLOR.BasicEnv;
using PRIROLOR.Platform.Utility.DotNETExtensions;

namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// This is the controller for the Transducer page. It creates the views and handles the
	/// non-MVC communication.
	/// </summary>
	public class TransducersPageController : PageController
	{
		CppTransducerStatusPanel myStatusPanel;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="model"></param>
		/// <param name="parent"></param>
		public TransducersPageController(IModel model, DynamicForm parent, BKXmlTextReader xmlReader)
			: base(model, parent) 
		{
			parameterGroups = parameterGroups;

			myStatusPanel = new CppTransducerStatusPanel(parent.MainPanel);
			myStatusPanel.Row = 1;
			myStatusPanel.Column = 0;
			myStatusPanel.ElementClass = ElementClass.Status;
			// The panel caption depends on whether the instrument is of the 2270 type.
			if (model.InstrumentType == InstrumentTypes.Type2270)
			{
				myStatusPanel.Name = model.Localization.GetString("GUI.Transducers.Connected2270");
            }
			else
			{
				myStatusPanel.Name = model.Localization.GetString("GUI.Transducers.Connected");
            }
			parent.MainPanel.CppControls.Add(myStatusPanel);

			if (xmlReader != null)
			{
				// Parsing happens before the view controller is built, so a configured type is
				// already set when it is passed on.
				ParseObject(xmlReader,"Transducers");
			}

			// The Enter and Exit handlers reach this controller as viewList[0], so it must stay
			// first in the list.
			TransducersViewController tvc = new TransducersViewController(model, parent, this.myStatusPanel, this,type);
			viewList.Add(tvc);

			Enter += new EnterPageHandler(EnterTransducersPage);
			Exit += new EventHandler(ExitTransducersPage);

			Visible = false;
			LocalTitle = "GUI.TRANSDUCERS";
			ConnectToLocalization();
			Controller.pageName = "";
		}

		protected override void Dispose(bool disposing)
		{
			if(!this.disposed)
			{
				try
				{
					lock(this)
					{
						if(disposing)
						{
							// dispose managed objects
							Enter -= new EnterPageHandler(EnterTransducersPage);
							Exit -= new EventHandler(ExitTransducersPage);

							((DynamicForm)this.parent).MainPanel.CppControls.Remove(myStatusPanel);
							myStatusPanel.Dispose();
							myStatusPanel = null;
						}
					}
				}
				finally
				{
					base.Dispose (disposing);
				}
			}
		}

		/// <summary>
		/// Enters the Transducers page
		/// </summary>
		/// <param name="sender"></param>
		/// <remarks>
		/// Hides tabs and status bar, activates views.
		/// </remarks>
		private void EnterTransducersPage(object sender, PageEnterArgs e)
		{
			this.form.TitlePanel.ChangeApplicationPossible(false,false);
			this.form.ViewTabPanel.Visible = false;
			this.form.StatusPanel.Visible = false;

			((TransducersViewController)viewList[0]).OnEnter(e);
		}

		/// <summary>
		/// Exits the Transducers page
		/// </summary>
		private void ExitTransducersPage(object sender, EventArgs e)
		{
			((TransducersViewController)viewList[0]).OnExit();
		}

		//Parse Element for the Page
		protected override void ParseElement(BKXmlTextReader xmlReader)
		{
			string tag = xmlReader.Name;
			switch (tag)
			{
				case "Type":	
					xmlReader.Read();
					type = xmlReader.Value;
				// Any other value is replaced by Standard, so BKXmlSerialize writes Standard after
				// any load.
				if (type != "Standard")
					{
						type = "Standard";
					}
					break;

				default:
					// Tags other than Type are handed to DiscardTag.
					DiscardTag(xmlReader, tag);
					break;
			}
		}

		public override bool Visible
		{
			get
			{
				return base.Visible;
			}
			set
			{
				base.Visible = value;
				// The status panel is a separate control in the main panel, so its visibility is
				// kept in step with the page here; the constructor sets Visible only after the
				// panel exists.
				myStatusPanel.Visible=value;
			}
		}

		public override void  BKXmlSerialize(XmlTextWriter xmlTextWriter)
		{	
			// Writes a Transducers element with a single Type child, the element that ParseElement
			// reads back.
			xmlTextWriter.WriteStartElement("Transducers");
			xmlTextWriter.WriteElementString("Type", type);
			xmlTextWriter.WriteEndElement();
		}

	} // TransducersPageController
} // PRIROLOR.BasicEnv.Application
