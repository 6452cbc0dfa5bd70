/*
 * Builds the explorer page with one explorer view and forwards the page's enter and exit events to
 * it. The constructor parses an Explorer element when a reader is given, creates the view with the
 * parsed type and adds it as the first entry of viewList. It then subscribes the enter and exit
 * handlers, which Dispose removes. The handlers and SafeMode reach the view as viewList[0], cast
 * to ExplorerViewController.
 */
using System;
using System.Xml;
using System.Windows.Forms;
using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// Carries extra enter options; EnterExplorerPage passes it to the view as PageEnterArgs, so
    /// the view has to cast it to read these fields.
    /// </summary>
    public class ExplorerPageEnterEventArgs : PageEnterArgs
    {
        public bool ViewerMode;
        public IPersistentDataProject ViewerProject;
        public bool UseAlternativeProject;
        public IPersistentDataProject AlternativeProject;
        public bool FromAnnotationsPage;
    }

    public class ExplorerPageController : PageController
	{
		public ExplorerPageController(IModel model, DynamicForm parent, BKXmlTextReader xmlReader): 
											base(model, parent)																					
		{
			if (xmlReader!=null)
			{
				ParseObject(xmlReader, "Explorer");
			}
            // Created after parsing so the view receives the parsed type; with no reader, type
            // keeps whatever value it already had.
            ExplorerViewController exviewctr = new ExplorerViewController(model, parent, this, type);

            viewList.Add(exviewctr);

			Enter+=new PRIROLOR.BasicEnv.Application.PageController.EnterPageHandler(EnterExplorerPage);
			Exit+=new EventHandler(ExitExplorerPage);

            this.LocalTitle = "GUI.EXPLORER";
            ConnectToLocalization();
            Controller.pageName = "";
		}
        /// <summary>
        /// Ignored while viewList is empty.
        /// </summary>
        public bool SafeMode
        {
            set
            {
                if (viewList.Count > 0)
                    ((ExplorerViewController)viewList[0]).SafeMode = value;
            }
        }

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if(!disposed)
			{
				try
				{
					lock(this)
					{
						if(disposing)
						{
							// New delegates for the same methods and target compare equal, so
							// these remove the constructor's subscriptions.
							Enter-=new PRIROLOR.BasicEnv.Application.PageController.EnterPageHandler(EnterExplorerPage);
							Exit-=new EventHandler(ExitExplorerPage);
						}
					}
				}
				finally
				{
					base.Dispose(disposing);
				}
			}
		}

		private void EnterExplorerPage(object sender, PageEnterArgs e)
		{
            ((ExplorerViewController)viewList[0]).OnEnter(e);
		}

		private void ExitExplorerPage(object sender, EventArgs e)
		{
            ((ExplorerViewController)viewList[0]).OnExit();
		}

        protected override void ParseElement(BKXmlTextReader xmlReader)
        {
            string element = xmlReader.Name;
            switch(element)
            {
                case "Type":
                    xmlReader.Read();
                    type = xmlReader.Value;
                    // Any other value, including an empty one, is replaced with "Standard", so
                    // only that type reaches the view and gets serialized.
                    if (type != "Standard")
                        type = "Standard";
                    break;
                default:
                    DiscardTag(xmlReader, element);
                    break;
            }
	
        }

		/// <summary>
		/// Writes an Explorer element with a single Type child, the form that ParseElement reads
		/// back.
		/// </summary>
		public override void BKXmlSerialize(System.Xml.XmlTextWriter xmlTextWriter)
		{
			xmlTextWriter.WriteStartElement("Explorer");
			xmlTextWriter.WriteElementString("Type", this.type);
			xmlTextWriter.WriteEndElement();
		}
	}

}
