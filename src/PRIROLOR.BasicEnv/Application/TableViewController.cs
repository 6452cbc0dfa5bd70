using System;
using System.Drawing;
using PRIROLOR.BasicEnv.Presentation;
using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// The view of the Table page: the values of a spectrum as a table, one row per frequency band
	/// and one column per parameter. Entered from a spectrum with TablePageEnterArgs; when the page
	/// is left, TableExit tells the spectrum which parameters the table showed.
	/// </summary>
	public class TableViewController : ViewController
	{
		/// <summary>
		/// Raised when the table is left, with TableExitArgs.
		/// </summary>
		public static event EventHandler TableExit;

		protected PageController pageController;
		protected string type;
		protected CppTableView table;
		protected CppTableView.SpectrumTableType tableType;
		protected bool open;
		private TablePageEnterArgs enterArgs;

		public TableViewController(IModel model, DynamicForm parent, PageController pageController, string type)
			: base(model, parent)
		{
			this.pageController = pageController;
			this.type = type;

			theViewPanel.Location = new Point(0, 3 * CppControlStyle.LineHeight);

			table = new CppTableView(theViewPanel);
			table.Location = new Point(0, 0);
			table.Row = 3;
			table.ElementClass = ElementClass.Table;
			table.ScrollLabel.SmileyClicked += new CppColumnLabel.OnSmileyClicked(ScrollLabel_SmileyClicked);
			theViewPanel.CppControls.Add(table);

			parameterNames = new string[0];
			parameters = new IParameter[0];

			LocalName = "GUI.Table";
			InitActiveElementManager();
			this.TabbedView = false;
			this.Visible = false;
			Controller.viewName = "";
		}

		public void OnEnter(TablePageEnterArgs e)
		{
			enterArgs = e;
			tableType = e.TableType;
			SetTableParameters(e.TableParameters);
			base.OnEnter();

			string[] colTexts = new string[parameters.Length + 1];
			colTexts[0] = model.Localization.GetString("GUI.Table.Frequency");
			for (int i = 0; i < parameters.Length; i++)
				colTexts[i + 1] = parameters[i] != null ? parameters[i].LocalName : parameterNames[i];
			IScrollable scrollable = table.EnterTableView(tableType, colTexts, e.Spectrum);
			if (scrollable != null)
				Scrollable = scrollable;
			open = true;
			for (int i = 0; i < parameters.Length; i++)
				UpdateValue(i);
		}

		public override void OnExit()
		{
			if (open)
			{
				open = false;
				table.ExitTableView();
				Disconnect();
				if (TableExit != null)
					TableExit(this, new TableExitArgs(tableType, enterArgs.TableParameters));
			}
			base.OnExit();
		}

		/// <summary>
		/// The spectrum changed the parameters it shows: the table shows the same ones.
		/// </summary>
		public void UpdateConnectedParameters(string[] connectedParameters)
		{
			if (enterArgs == null)
				return;
			int count = Math.Min(connectedParameters.Length, enterArgs.TableParameters.Length);
			for (int i = 0; i < count; i++)
				enterArgs.TableParameters[i] = connectedParameters[i];
			if (open)
			{
				Disconnect();
				SetTableParameters(enterArgs.TableParameters);
				for (int i = 0; i < parameters.Length; i++)
					UpdateValue(i);
			}
		}

		private void SetTableParameters(string[] names)
		{
			Disconnect();
			parameterNames = (string[])names.Clone();
			parameters = new IParameter[names.Length];
			Connect();
		}

		public override void UpdateValue(int index)
		{
			if (!open || index >= parameters.Length)
				return;
			IParameter parameter = parameters[index];
			if (parameter == null || parameter.Undefined)
			{
				table.ResetTableValues(index + 1);
				return;
			}
			if (parameter.Value is short[])
				table.SetTableValues(index + 1, (short[])parameter.Value);
		}

		/// <summary>
		/// A status mark of a band was clicked; tables with status override this.
		/// </summary>
		protected virtual void ScrollLabel_SmileyClicked(int x, int y, int frequencyIndex, string frequencyText)
		{
		}

		/// <summary>
		/// The status parameter that belongs to a value parameter.
		/// </summary>
		protected virtual IParameter GetStatusParameter(IParameter parameter)
		{
			return GetParameter(parameter.Name + "Status");
		}

		// The view is built in code; the page writes and reads its own element.
		protected override void ParseElement(BKXmlTextReader xmlReader)
		{
		}

		public override void BKXmlSerialize(System.Xml.XmlTextWriter xmlTextWriter)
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
						table.ScrollLabel.SmileyClicked -= new CppColumnLabel.OnSmileyClicked(ScrollLabel_SmileyClicked);
						theViewPanel.CppControls.Remove(table);
						table.Dispose();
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
