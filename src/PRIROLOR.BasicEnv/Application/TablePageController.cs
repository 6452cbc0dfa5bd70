/*
 * Shows the loaded template's spectrum as a table on its own page, using one view controller that
 * is rebuilt for each template. The constructor builds the view, hooks page enter and exit, and
 * starts hidden. Entering hides the title, tab and status panels' functions and forwards to the
 * view; exiting forwards too. The page keeps no settings of its own in XML.
 */
using System;
using System.Xml;
using PRIROLOR.BasicEnv.Presentation;
using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// The Table page: the values of a spectrum as a table. Reverberation-time templates get the
	/// table with the decay status (RTTableViewController); TableViewCtrl builds the view again
	/// when another template is loaded.
	/// </summary>
	public class TablePageController : PageController
	{
		public TablePageController(IModel model, DynamicForm parent)
			: base(model, parent)
		{
			TableViewCtrl();

			Enter += new EnterPageHandler(EnterTablePage);
			Exit += new EventHandler(ExitTablePage);
			Visible = false;

			LocalTitle = "GUI.TABLE";
			ConnectToLocalization();
			Controller.pageName = "";
		}

		/// <summary>
		/// Builds the table view for the template loaded now.
		/// </summary>
		public void TableViewCtrl()
		{
			// Old views are disposed before the list is cleared, so a rebuild leaves no view still
			// alive; currentView goes back to the only slot.
			for (int i = 0; i < viewList.Count; i++)
				((ViewController)viewList[i]).Dispose();
			viewList.Clear();
			currentView = 0;

			// With no template loaded the name is empty, which matches neither test and gives the
			// plain table.
			string templateTypeName = model.TemplateModel != null ? model.TemplateModel.TemplateTypeName : "";
			if (templateTypeName == "RT" || templateTypeName.Contains("BA"))
				viewList.Add(new RTTableViewController(model, (DynamicForm)parent, this, type));
			else
				viewList.Add(new TableViewController(model, (DynamicForm)parent, this, type));
			InitViewController();
		}

		public void UpdateConnectedParameterOnTable(string[] connectedParameters)
		{
			((TableViewController)viewList[0]).UpdateConnectedParameters(connectedParameters);
		}

		private void EnterTablePage(object sender, PageEnterArgs e)
		{
			form.TitlePanel.ChangeApplicationPossible(false, false);
			form.ViewTabPanel.Visible = false;
			form.StatusPanel.Visible = false;
			// Table-specific enter arguments reach the view only through the TableViewController
			// overload; any other arguments use the plain OnEnter.
			if (e is TablePageEnterArgs)
				((TableViewController)viewList[0]).OnEnter((TablePageEnterArgs)e);
			else
				((ViewController)viewList[0]).OnEnter();
		}

		private void ExitTablePage(object sender, EventArgs e)
		{
			((ViewController)viewList[0]).OnExit();
		}

		protected override void ParseElement(BKXmlTextReader xmlReader)
		{
			// Every child element is skipped.
			DiscardTag(xmlReader, xmlReader.Name);
		}

		public override void BKXmlSerialize(XmlTextWriter xmlTextWriter)
		{
		}

		protected override void Dispose(bool disposing)
		{
			if (!disposed)
			{
				try
				{
					if (disposing)
					{
						// Unhooked only when disposing explicitly; base disposal runs in the
						// finally even if this throws.
						Enter -= new EnterPageHandler(EnterTablePage);
						Exit -= new EventHandler(ExitTablePage);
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
