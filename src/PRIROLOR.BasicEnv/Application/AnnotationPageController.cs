/*
 * Controls the annotations page. It builds one or two tabbed views, reads its view type from an
 * "Annotations" XML element and writes the same element back. Entering the page takes the viewer
 * mode, single-page mode and annotation container from the enter arguments, reselects the
 * remembered view, and shows the tab panel only when there are several views. Leaving clears the
 * viewer mode and container. Switching tabs exits one view and enters another with arguments
 * rebuilt from the stored state.
 */
using System;
using System.Xml;
using System.Xml.XPath;
using System.Windows.Forms;
using PRIROLOR.Platform.Utility;
using PRIROLOR.BasicEnv.Presentation;

namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// Page controller for the annotation page.
	/// </summary>
	public class AnnotationPageController : PageController
	{
		public bool viewerMode = false;

		public IPersistentDataAnnotationContainer container;

		private bool singlePageMode = false;

		/// <summary>
		/// Remembered view index. It is kept across page exits, so entering the page again reopens
		/// the last selected view.
		/// </summary>
		protected int currentViewIndex = 0;

		public AnnotationPageController(IModel model, DynamicForm parent, Platform.Utility.BKXmlTextReader xmlReader) : 
			base(model, parent)
		{
			if( xmlReader != null )
			{
				// Parsing runs before Initialize so that the view type read from the XML reaches
				// every view controller.
				ParseObject(xmlReader, "Annotations");
			}

			Initialize();
		}

		/// <summary>
		/// Virtual so that a subclass can build its own view list. It runs from this class's
		/// constructor, before any subclass constructor body.
		/// </summary>
		protected virtual void Initialize()
		{
			viewList.Add(new AnnotationViewController(model, (DynamicForm)parent, this, type));
			if (this.model.InstrumentType == InstrumentTypes.Type2270 ||
				this.model.InstrumentType == InstrumentTypes.Type2250)
			{
				viewList.Add(new MetaDataViewController(model, (DynamicForm)parent, this, type));
			}
			// With two views, each one is marked as tabbed; a lone view gets TabbedView false.
			for(int i = viewList.Count, j = 0; j < i; j++)
				((ViewController)viewList[j]).TabbedView = (i > 1);

			// Starts on index 1 when the metadata view was added, otherwise on index 0.
			this.currentViewIndex = (viewList.Count > 1) ? 1 : 0;

			Enter += new PageController.EnterPageHandler(EnterAnnotationPage);
			Exit += new System.EventHandler(ExitAnnotationPage);

			LocalTitle = "GUI.ANNOTATIONS";
			ConnectToLocalization();

			Controller.pageName = "";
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
							Enter -= new PageController.EnterPageHandler(EnterAnnotationPage);
							Exit -= new System.EventHandler(ExitAnnotationPage);
						}
					}
				}
				finally
				{
					base.Dispose(disposing);
				}
			}
		}

		public IPersistentDataAnnotationContainer Container
		{
			get { return container; }
		}

		public bool ViewerMode
		{
			get { return viewerMode; }
		}

		public bool SinglePageMode
		{
			get { return singlePageMode; }
		}

		protected void EnterAnnotationPage(object sender, Application.PageEnterArgs e)
		{
			// disable callback, as it will fire every time we enter a page
			form.ViewTabPanel.Selected -= new CppViewTabPanel.OnSelected(ViewTabPanel_Selected);

			// Ignore history, when entering the page
			if (e.BackPage == false && e is AnnotationPageEnterEventArgs)
			{
				// Only forward entries that carry annotation arguments update the state; a back
				// navigation keeps whatever the previous entry set.
				viewerMode = ((AnnotationPageEnterEventArgs)e).ViewerMode;
				singlePageMode = e.SinglePageMode;
				// A null container in the arguments keeps the current one.
				if (((AnnotationPageEnterEventArgs)e).container != null)
					this.container = ((AnnotationPageEnterEventArgs)e).container;
			}

			CurrentViewIndex = currentViewIndex;

			UpdateViewTabs(true);

			// re-enable callback.
			form.ViewTabPanel.Selected += new CppViewTabPanel.OnSelected(ViewTabPanel_Selected);

			form.TitlePanel.ChangeApplicationPossible(false, false);
			form.StatusPanel.Visible = false;

			// With one view there are no tabs to show, so the panel is hidden.
			form.ViewTabPanel.Visible = viewList.Count > 1;

			form.ViewTabPanel.SelectedIndex = currentView;

			((ViewController)viewList[currentView]).OnEnter(e);
			
			((ViewController)viewList[currentView]).activeElementManager.SetActive(form.TitlePanel.ReturnButton);
		}

		protected void ExitAnnotationPage(object sender, System.EventArgs e)
		{
			this.viewerMode = false;
			// Because back entries ignore their arguments, a back entry after this exit runs with
			// no container.
			this.container = null;

			form.ViewTabPanel.Selected -= new CppViewTabPanel.OnSelected(ViewTabPanel_Selected);
			((ViewController)viewList[currentView]).OnExit();
		}

		public override void SwitchView(int viewNumber)
		{
			// Selecting the view that is already shown does nothing.
			if (viewNumber != currentView)
			{
				((ViewController)viewList[currentView]).OnExit();

				CurrentViewIndex = viewNumber;
				// The index is copied into the field so that EnterAnnotationPage restores this
				// view on the next entry.
				this.currentViewIndex = CurrentViewIndex;

				// The new view receives the container and viewer mode through fresh enter
				// arguments, as though the page were being entered again.
				AnnotationPageEnterEventArgs newValue = new AnnotationPageEnterEventArgs();
				newValue.container = container;
				newValue.ViewerMode = viewerMode;

				// save last element with focus
				((ViewController)viewList[currentView]).activeElementManager.savedActive = form.ViewTabPanel.SelectedControl;

				((ViewController)viewList[currentView]).OnEnter(newValue);
			}
		}

		protected override void ParseElement(BKXmlTextReader xmlReader)
		{
			string tag = xmlReader.Name;

			switch (tag)
			{
				// type of view
				case "Type":
					xmlReader.Read();
					type = xmlReader.Value;

					// Currently, only the Standard Page type is supported
					if (type != "Standard")
					{
						type = "Standard";
					}
					break;

				default:
					// Every other child element is skipped.
					DiscardTag(xmlReader, tag);
					break;
			}
		}

		public override void BKXmlSerialize(XmlTextWriter xmlTextWriter)
		{
			// Annotations page
			xmlTextWriter.WriteStartElement("Annotations");

			// Write type
			xmlTextWriter.WriteElementString("Type",type);

			// This writes the same Annotations/Type structure that the constructor parses.
			xmlTextWriter.WriteEndElement();
		}
	}
}
