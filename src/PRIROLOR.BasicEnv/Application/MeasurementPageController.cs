using System;
using System.Collections;
using System.Xml;
using PRIROLOR.Platform.Utility;
using PRIROLOR.BasicEnv.Presentation;

namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// The measurement page of a task: the live views read from the task's Measurement element,
	/// with the status panel and the view tabs. The chosen view is kept in the system parameter
	/// CurrentMeasView; a tab selection goes through that parameter (see PageController).
	/// </summary>
	public class MeasurementPageController : PageController
	{
		/// <summary>
		/// Builds the page from the Measurement element of the task's UI.xml.
		/// </summary>
		public MeasurementPageController(IModel model, DynamicForm parent, string title, string localTitle,
			ArrayList parameterGroups, ArrayList selectionCollections, BKXmlTextReader xmlReader)
			: base(model, parent)
		{
			this.parameterGroups = parameterGroups;
			this.selectionCollections = selectionCollections;

			ParseObject(xmlReader, "Measurement");

			Init(title, localTitle);
		}

		/// <summary>
		/// Builds the default page with one empty view, used by the task without a layout (safe
		/// mode).
		/// </summary>
		public MeasurementPageController(IModel model, DynamicForm parent, string title, string localTitle)
			: base(model, parent)
		{
			viewList.Add(new MeasurementViewController(model, parent));

			Init(title, localTitle);
		}

		private void Init(string title, string localTitle)
		{
			this.parameterNames = new string[1];
			this.parameters = new IParameter[1];
			this.parameterNames[0] = "CurrentMeasView";

			InitViewController();
			Enter += new EnterPageHandler(EnterMeasurementPage);
			Exit += new EventHandler(ExitMeasurementPage);
			Visible = false;

			if (localTitle != null)
				LocalTitle = localTitle;
			else
				Title = title;
			ConnectToLocalization();

			Controller.pageName = "";
		}

		public new string Title
		{
			get { return base.Title; }
			set { base.Title = value; }
		}

		public new string LocalTitle
		{
			get { return base.LocalTitle; }
			set { base.LocalTitle = value; }
		}

		/// <summary>
		/// Removes the view of that name from the page (e.g. the compass view of a sound intensity
		/// task that changes to another mode).
		/// </summary>
		public void RemoveViewController(string viewName)
		{
			for (int i = 0; i < viewList.Count; i++)
			{
				ViewController view = (ViewController)viewList[i];
				if (view.Name == viewName)
				{
					if (i == currentView)
						view.OnExit();
					viewList.RemoveAt(i);
					view.Dispose();
					if (currentView >= viewList.Count)
						currentView = 0;
					break;
				}
			}
		}

		/// <summary>
		/// CurrentMeasView changed: the page shows that view.
		/// </summary>
		public override void UpdateValue(int index)
		{
			if (index != 0 || CurrentPageController != this)
				return;
			int view = parameters[0].ValueInt32;
			if (view != currentView && view >= 0 && view < viewList.Count)
				SwitchView(view);
		}

		private void EnterMeasurementPage(object sender, PageEnterArgs e)
		{
			form.ViewTabPanel.Selected -= new CppViewTabPanel.OnSelected(ViewTabPanel_Selected);
			UpdateViewTabs(true);
			form.ViewTabPanel.Selected += new CppViewTabPanel.OnSelected(ViewTabPanel_Selected);

			form.TitlePanel.ChangeApplicationPossible(true, true);
			form.StatusPanel.Visible = true;
			form.ViewTabPanel.Visible = viewList.Count > 1;

			if (currentView >= viewList.Count)
				currentView = 0;
			CurrentViewIndex = currentView;
			((ViewController)viewList[currentView]).OnEnter();
		}

		private void ExitMeasurementPage(object sender, EventArgs e)
		{
			form.ViewTabPanel.Selected -= new CppViewTabPanel.OnSelected(ViewTabPanel_Selected);
			((ViewController)viewList[currentView]).OnExit();
		}

		protected override void ParseElement(BKXmlTextReader xmlReader)
		{
			string name = xmlReader.Name;
			switch (name)
			{
				case "Type":
					xmlReader.Read();
					type = xmlReader.Value;
					break;
				case "View":
					viewList.Add(new MeasurementViewController(model, (DynamicForm)parent, parameterGroups, selectionCollections, xmlReader));
					break;
				default:
					DiscardTag(xmlReader, name);
					break;
			}
		}

		public override void BKXmlSerialize(XmlTextWriter xmlTextWriter)
		{
			xmlTextWriter.WriteStartElement("Measurement");
			for (int i = 0; i < viewList.Count; i++)
				((ViewController)viewList[i]).BKXmlSerialize(xmlTextWriter);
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
						Enter -= new EnterPageHandler(EnterMeasurementPage);
						Exit -= new EventHandler(ExitMeasurementPage);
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
