/*
 * Places a value panel control inside a parent control and ties it to a model's parameters. Either
 * constructor creates the panel, adds it to the parent's child controls and then hands the
 * controller to the model's localization. The XML constructor also reads a ValuePanel element,
 * discarding every child. Initialize positions and connects the panel, and first disconnects if an
 * earlier Initialize had connected it. Localize refreshes slot 0 and renames switch-button
 * collections from their local names, and Dispose removes the panel from the parent before
 * disposing it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;
using System.Collections;
using System.Reflection;
using System.Resources;
using System.Text;
using PRIROLOR.Platform.Utility;
using PRIROLOR.BasicEnv.DataDescriptors;
using PRIROLOR.BasicEnv.Presentation;
using PRIROLOR.BasicEnv.DebugTraces;

namespace PRIROLOR.BasicEnv.Application
{
	public class SIResultValuePanelController : ParameterController, ILocalizable
	{
		private CppValuePanel panel;
		/// <summary>
		/// Set at the end of Initialize and cleared by the next Initialize after it disconnects.
		/// </summary>
		private bool connected;

		#region Public methods

		public SIResultValuePanelController(IModel model, CppControl parent, DynamicForm form, CppValuePanel.PanelSizes panelSize, string parameterName)
			: base(model, parent, form)
		{
			// The second constructor argument is true here, unlike in the XML constructor.
			this.panel = new CppValuePanel(parent, true);
			this.panel.PanelSize = panelSize;
			this.panel.ElementClass = ElementClass.ValuePanel;
			parent.CppControls.Add(panel);
			model.Localization.Localize(this, "");
		}

		public SIResultValuePanelController(IModel model, CppControl parent, DynamicForm form, BKXmlTextReader xmlReader)
			: base(model, parent, form)
		{
			this.panel = new CppValuePanel(parent);
			// The XML path starts with panel size 0.
			this.panel.PanelSize = 0;
			this.panel.ElementClass = ElementClass.ValuePanel;
			parent.CppControls.Add(panel);
			ParseObject(xmlReader, "ValuePanel");
			model.Localization.Localize(this, "");
		}

		internal void Initialize(IModel model, int column, int row, int noOfDecimals)
		{
			if (this.connected)
			{
				Disconnect(); 
				this.connected = false;	
			}
			this.model = model;
			this.panel.Column = column;
			this.panel.Row = row;
			// Location is an offset from the parent: 15 units per column and LineHeight per row.
			// With panel column 12 and parent column 10, x is (12-10)*15 = 30.
			panel.Location = new Point((panel.Column - ((CppControl)this.parent).Column)*15,
							  (panel.Row - ((CppControl)this.parent).Row)*CppControlStyle.LineHeight);
			//set parameter references according to current model
			Connect();
			// Assigning PanelSize to itself runs its setter again after Connect, now that row,
			// column and location are set.
			this.panel.PanelSize = this.panel.PanelSize;
			this.connected = true;
		}

		public override Int32 NoOfDecimals
		{
			get {return base.NoOfDecimals;}
			set {
				base.NoOfDecimals = value;
				// Slot 0 is refreshed only if parameters exist and slot 0 is filled, so setting
				// this before Connect only stores the value.
				if (this.parameters != null && this.parameters[0] != null)
					UpdateValue(0);
			}
		}
		#endregion public methods

		#region Protected methods

		protected override void Dispose(bool disposing)
		{
			if (!disposed)
			{
				try
				{
					lock(this)
					{
						// Managed cleanup runs only when disposing is true: auto-localization is
						// removed, the panel leaves the parent's controls and is disposed, then
						// the field is cleared.
						if (disposing)
						{
							model.Localization.RemoveAutoLocalization(this, "");
							((CppControl)parent).CppControls.Remove(this.panel);
							panel.Dispose();
							panel = null;
						}
					}
				}
				finally
				{
					//Call base class
					base.Dispose(disposing);
				}
			}
		}

		public override void UpdateName(int index)
		{
			// Only looks up the slot; an index outside the parameters array throws.
			IParameter parameter = parameters[index];
		}

		public override void UpdateText(int index)
		{
			IParameter parameter = parameters[index];
		}

		public override void UpdateValue(int index)
		{
			IParameter parameter = parameters[index];
			if (parameter == null) return;
		}

		public override void UpdateUnit(int index)
		{
			IParameter parameter = parameters[index];
			if (parameter == null) return;
		}

		public override void UpdateEnabled(int index)
		{
			IParameter parameter = parameters[index];
		}
		#endregion Protected methods

		#region Public methods

		public override void Connect()
		{
			base.Connect();
		}
		#endregion Public methods

		#region Protected methods

		protected override void SelectedItem(bool ok)
		{
			base.SelectedItem(ok);
		}

		protected override void ParseElement(BKXmlTextReader xmlReader)
		{
			string name = xmlReader.Name;
			switch(name)
			{
				default:
					DiscardTag(xmlReader, name);
					break;
			}
		}

		public override void BKXmlSerialize(System.Xml.XmlTextWriter xmlTextWriter)
		{
			xmlTextWriter.WriteStartElement("ValuePanel");

			xmlTextWriter.WriteStartElement("Location");
			// A fixed location "0,12" is written; the panel's Column and Row are not used.
			xmlTextWriter.WriteString(0.ToString()+ "," + 12.ToString());
			xmlTextWriter.WriteEndElement();

			xmlTextWriter.WriteEndElement();
		}

		#endregion Protected methods

		#region ILocalizable
		public bool	Localize(PRIROLOR.Platform.Utility.ILocalizationManager lm, 
			System.Reflection.Assembly assembly,
			string contextName,
			string componentName)
		{
			if (this.parameters != null && this.parameters[0] != null)
				UpdateValue(0);

			// Without selection collections, only the slot 0 refresh above happens.
			if (this.selectionCollections == null)
				return true;
			//Localize switch button texts.
			//selectionCollections contains different switch buttons.
			Int32 numOfParams = selectionCollections.Count;
			for (Int32 i = 0; i < numOfParams; i++)
			{
				ParameterSelection psel = (ParameterSelection)selectionCollections[i];
				ArrayList userinterfaceParameterCollections = psel.selectionCollections;
				Int32 noOfColls = userinterfaceParameterCollections.Count;
				for (Int32 n = 0; n < noOfColls; n++)
				{
					UserInterfaceParameterCollection upc = (UserInterfaceParameterCollection)psel.selectionCollections[n];
					// Collections without a local name keep their current Name.
					if (upc.LocalName != null)
						upc.Name = model.Localization.GetString(upc.LocalName);
				}
			}

			return true;
		}

		#endregion ILocalizable
	}
}
