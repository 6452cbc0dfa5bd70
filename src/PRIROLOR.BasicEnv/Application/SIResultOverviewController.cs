/*
 * Reads an Overview element's Location text as a column,row pair into two fields and writes the
 * same pair back out as an Overview element with a Location child. The constructor parses the XML
 * first and then passes the controller to the model's localization. The Localize callback fetches
 * source/receiver prefixes and calls the value-domain update for slot 0. Value updates only look
 * up the parameter at the given index. Connect, disconnect and selection calls pass straight to
 * the base controller.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using System.Collections;
using System.Reflection;
using System.Resources;
using PRIROLOR.Platform.Utility;
using PRIROLOR.BasicEnv.DataDescriptors;
using PRIROLOR.BasicEnv.Presentation;

namespace PRIROLOR.BasicEnv.Application
{
	public class SIResultOverviewControllerEventArgs : EventArgs
	{
		public	SIResultOverviewControllerEventArgs() {}
	}

	public class SIResultOverviewController : ParameterController, ILocalizable
	{
		private ViewController viewController;
		private Int32 row;
		private Int32 column;
		#region Public Methods

		public SIResultOverviewController(IModel model, CppControl parent, DynamicForm form, ArrayList selectionCollections, 
			ViewController viewController, BKXmlTextReader xmlReader) : base(model, parent, form)
		{
			this.viewController = viewController;
			// Parsing happens here, before the controller is handed to localization.
			ParseObject(xmlReader, "Overview");
			model.Localization.Localize(this, "");
		}

		public override void UpdateValue(int index)
		{
			IParameter parameter = parameters[index];
			if (parameter == null) return;
		}

		public override void UpdateValueDomain(int index)
		{
		}
		#endregion public methods

		#region Protected methods

		protected override void SelectedItem(bool ok)
		{
			base.SelectedItem(ok);
		}

		#endregion protected methods


		
		protected override void Dispose(bool disposing)
		{
			// Base Dispose sits in finally, so it runs even if the block above throws.
			if (!this.disposed)
			{
				try
				{
					lock(this)
					{
					}
				}
				finally
				{
					//Call base class
					base.Dispose(disposing);
				}
			}
		}

		#region Public methods
		public override void DeConnect()
		{
			base.DeConnect();
		}

		public override void ReConnect()
		{
			base.ReConnect();
		}
		#endregion Public methods

		#region Protected methods
		protected override void ParseElement(BKXmlTextReader xmlReader)
        {
			string name = xmlReader.Name;
			switch(name)
			{
				case "Location":
					xmlReader.Read();
					if (xmlReader.NodeType == XmlNodeType.Text)
					{
						string locStr = xmlReader.Value;						
						// Location text is column first, then row: "3,7" gives column 3 and row 7.
						ParseLocation(locStr, out this.row, out this.column);
					}
					break;

					default:
						DiscardTag(xmlReader, name);
						break;
			}
		}

		private void ParseLocation(string location, out int row, out int column)
		{
			char[] chars = new char[]{ ',' };
			string[] locationStrings = location.Split(chars);
			// Only the first two comma-separated parts are read, using the invariant culture.
			// Fewer than two parts throws IndexOutOfRangeException, and non-numeric text throws
			// FormatException.
			column = int.Parse(locationStrings[0], System.Globalization.CultureInfo.InvariantCulture);
			row = int.Parse(locationStrings[1], System.Globalization.CultureInfo.InvariantCulture);
		}

		public override void BKXmlSerialize(System.Xml.XmlTextWriter xmlTextWriter)
		{
			xmlTextWriter.WriteStartElement("Overview");

			xmlTextWriter.WriteStartElement("Location");
			// Written in the same column-first order that ParseLocation reads, so column 3, row 7
			// round-trips as "3,7".
			xmlTextWriter.WriteString(this.column.ToString() + "," + this.row.ToString());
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
			GetSourceReceiverPrefixes(lm);
			UpdateValueDomain(0);
			return true;
		}
		#endregion ILocalizable
	}
}
