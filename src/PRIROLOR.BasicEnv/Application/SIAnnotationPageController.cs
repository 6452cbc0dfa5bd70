/*
 * Annotations page variant that builds the SI annotation view and the metadata view for every
 * instrument type, so the view tabs are always shown. Its entering, leaving and parsing behaviour
 * comes from the base page.
 */
using System;
using System.Xml.XPath;
using System.Windows.Forms;
using PRIROLOR.Platform.Utility;
using PRIROLOR.BasicEnv.Presentation;

namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// Annotation page controller using the SI annotation view.
	/// </summary>
	public class SIAnnotationPageController : AnnotationPageController
	{
		public SIAnnotationPageController(IModel model, DynamicForm parent, Platform.Utility.BKXmlTextReader xmlReader) : 
			base(model, parent, xmlReader)
		{
		}

		protected override void Initialize()
		{
			// Unlike the base class, the metadata view is added without an instrument-type check.
			viewList.Add(new SIAnnotationViewController(model, (DynamicForm)parent, this, type));
			viewList.Add(new MetaDataViewController(model, (DynamicForm)parent, this, type));
			for(int i = viewList.Count, j = 0; j < i; j++)
				((ViewController)viewList[j]).TabbedView = (i > 1);

			// The page starts on the metadata view, the second entry in the list.
			this.currentViewIndex = 1;

			Enter += new PageController.EnterPageHandler(EnterAnnotationPage);
			Exit += new System.EventHandler(ExitAnnotationPage);

			LocalTitle = "GUI.ANNOTATIONS";
			ConnectToLocalization();

			Controller.pageName = "";
		}
	}
}
