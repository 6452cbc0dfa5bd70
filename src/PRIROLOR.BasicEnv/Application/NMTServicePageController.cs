using System;
using PRIROLOR.Platform.Utility;
using PRIROLOR.BasicEnv.Presentation;
using System.Collections;

namespace PRIROLOR.BasicEnv.Application 
{
    /// <summary>
    /// This class implements the NMT service page
    /// </summary>
    public class NMTServicePageController: PageController
	{
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="model"></param>
		/// <param name="parent"></param>
        /// <param name="parameterGroups"></param>
        public NMTServicePageController(IModel model, DynamicForm parent, ArrayList parameterGroups) : base(model, parent)
		{
            this.parameterGroups = parameterGroups;

			// Default View
			currentView = 0;

            // Create the Service view
            NMTServiceViewController serviceViewController = new NMTServiceViewController(model, parent, parameterGroups);

            // Add and Name views
            viewList.Add(serviceViewController);

            ((NMTServiceViewController)viewList[0]).Name = model.Localization.GetString("GUI.NMT.Service.ServiceTitle");

			Enter += new EnterPageHandler(EnterServicePage);
			Exit += new EventHandler(ExitServicePage);
			LocalTitle = "GUI.NMTService";
			ConnectToLocalization();

			// Parameters
			int numParameters = 0;

			// With zero parameters both arrays are empty, so this page exposes no parameters of
			// its own; the view receives the groups directly.
			parameterNames = new String[numParameters];
			parameters = new IParameter[numParameters];

            Controller.pageName = "";
        }


		/// <summary>
		/// Destructor (but not really)
		/// </summary>
		protected override void Dispose(bool disposing) 
		{
			if (!disposed)
			{
				try 
				{
					lock(this)
					{
						if (disposing)
						{
							// Clean up timers, events, and other stuff here...
							form.ViewTabPanel.Selected -= new CppViewTabPanel.OnSelected(ViewTabPanel_Selected);
							// Detaching the page handlers here pairs with the subscriptions made
							// in the constructor.
							Enter -= new EnterPageHandler(EnterServicePage);
							Exit -= new EventHandler(ExitServicePage);
                            cppControls.Clear();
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
		/// Called when NMTService page is entered
		/// </summary>
		private void EnterServicePage(object sender, PageEnterArgs e)
		{
			// Removes the handler before adding it again below, so entering the page twice never
			// leaves two subscriptions and a tab change is never handled twice.
			form.ViewTabPanel.Selected -= new CppViewTabPanel.OnSelected(ViewTabPanel_Selected);
            // if not going back, connect the parameters
			if (!e.BackPage)
                Connect();

			form.TitlePanel.ChangeApplicationPossible(false, false);
			form.StatusPanel.Visible = false;
			UpdateViewTabs(false);
			form.ViewTabPanel.Selected += new CppViewTabPanel.OnSelected(ViewTabPanel_Selected);
			form.TitlePanel.TitleText = model.Localization.GetString("GUI.NMT.Service.ServiceTitle");

            form.ViewTabPanel.Visible = true;

			// Restores the tab that was active when the page was last left, so the tab panel and
			// the view shown below stay in step.
			form.ViewTabPanel.SelectedIndex = currentView;

            // display the proper view
            ((NMTServiceViewController)viewList[currentView]).OnEnter();
		}


		/// <summary>
		/// Called when NMTService page is exited
		/// </summary>
		private void ExitServicePage(object sender, EventArgs e)
		{
			// Unsubscribe first so the OnExit and Disconnect calls below cannot be answered by a
			// tab selection on this page.
			form.ViewTabPanel.Selected -= new CppViewTabPanel.OnSelected(ViewTabPanel_Selected);
			((NMTServiceViewController)viewList[currentView]).OnExit();

            // disconnect any parameters
			Disconnect();
		}


        /// <summary>
        /// This page has no elements to parse
        /// </summary>
        /// <param name="xmlReader"></param>
        protected override void ParseElement(BKXmlTextReader xmlReader)
        {
        }


        public ArrayList ViewList
        {
            get
            {
                return viewList;
            }
        }


        public override void BKXmlSerialize(System.Xml.XmlTextWriter xmlTextWriter)
        {
        }
        
    }
}
