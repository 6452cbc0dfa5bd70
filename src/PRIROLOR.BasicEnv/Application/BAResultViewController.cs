/*
 * Builds a result page: it sizes the view panel, picks a help key by instrument type, and creates
 * one child controller for each Spectrum, ValuePanel or Overview element of the XML "View".
 * Lifecycle calls fan out to the children in the order they were parsed: Connect runs the base
 * first, Disconnect runs it last, and page enter and exit run ReConnect and DeConnect.
 * Serialization writes the view name and then each serializable child, in the same order.
 */
namespace PRIROLOR.BasicEnv.Application
{
	using System.Drawing;
	using System.Reflection;
	using System.Xml;

	using PRIROLOR.Platform;
	using PRIROLOR.BasicEnv.Presentation;
	using PRIROLOR.BasicEnv.Calculations;
	using PRIROLOR.Platform.Utility;

	/// <summary>
	/// With this controller you can display the results provided by the
	/// BACalculation, together with a spectrum view.
	/// </summary>
	public class BAResultViewController : ViewController
	{
		#region Construction

		public BAResultViewController(IModel model, DynamicForm parent, BKXmlTextReader xmlReader) : base(model, parent)
		{
			// The panel is 220 pixels high and as wide as the form, placed 60 pixels down in row
			// 3.
			theViewPanel.HeightWidth(220, parent.Width);
			theViewPanel.Location = new Point(0, 60);
			theViewPanel.Row = 3;
			theViewPanel.Column = 0;

			// Other instrument types leave LocalHelp unchanged.
			switch(model.InstrumentType)
			{
				case InstrumentTypes.Type2250:
					LocalHelp = "Help.BAResult";
					break;
				case InstrumentTypes.Type2270:
					LocalHelp = "Help2270.BAResult";
					break;
			}


			ParseObject(xmlReader, "View");
			// Runs after parsing, so the child controllers and their controls exist when the
			// active-element manager is set up.
			InitActiveElementManager(form.TitlePanel.ReturnButton);

			Controller.viewName = "";
		}

		#endregion

		#region base overrides

		public override bool Visible
		{
			get
			{
				return base.Visible;
			}
			set
			{
				// Sets the field and the panel directly instead of calling the base setter.
				visible = value;
				theViewPanel.Visible = value;
			}
		}
		public override void Connect()
		{
			base.Connect();

			int count = controllers.Count;

			for(int i = 0; i < count; i++)
			{
				((Controller) controllers[i]).Connect();
			}
		}
		public override void Disconnect()
		{
			int count = controllers.Count;
			for(int i = 0; i < count; i++)
			{
				((Controller) controllers[i]).Disconnect();
			}

			// Children disconnect before the base, the reverse of Connect.
			base.Disconnect();
		}
		public override void ReConnect()
		{
			int count = controllers.Count;

			for(int i = 0; i < count; i++)
			{
				((Controller) controllers[i]).ReConnect();
			}
		}
		public override void DeConnect()
		{
			int count = controllers.Count;

			for(int i = 0; i < count; i++)
			{
				((Controller) controllers[i]).DeConnect();
			}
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
							cppControls.Clear();
							int count1 = controllers.Count;
							for(int i = 0; i < count1; i++)
							{
								((Controller) controllers[i]).Dispose();
							}
						}
					}
				}
				finally
				{
					base.Dispose(disposing);
				}
			}
		}

		public override void OnEnter()
		{
			base.OnEnter();
			ReConnect();
		}
		public override void OnEnter(PageEnterArgs e)
		{
			// Ignores the arguments and behaves like the parameterless overload.
			base.OnEnter();
			ReConnect();
		}
		public override void OnExit()
		{
			base.OnExit();
			DeConnect();
		}

		protected override void ParseElement(BKXmlTextReader xmlReader)
		{
			switch(xmlReader.Name)
			{
				case "LocalName":
					LocalName = ParseNode(xmlReader);
					break;

				case "Name":
					Name = ParseNode(xmlReader);
					break;

				case "Spectrum":
					// Each recognized element appends a controller, so XML order becomes both the
					// lifecycle order and the serialization order.
					controllers.Add(new BAResultSpectrumController(model, theViewPanel, form, parameterGroups, selectionCollections, true, true, false, true, xmlReader));
					break;

				case "ValuePanel":
					controllers.Add(new BAResultValuePanelController(model, theViewPanel, form, xmlReader));
					break;

				case "Overview":
					controllers.Add(new BAResultOverviewController(model, theViewPanel, form, selectionCollections, this, xmlReader));
					break;

				default:
					DiscardTag(xmlReader, xmlReader.Name);
					break;
			}
		}

		public override void BKXmlSerialize(XmlTextWriter xmlTextWriter)
		{
			xmlTextWriter.WriteStartElement("View");
			
			// Name is written only when there is no LocalName, so a view read with both elements
			// writes back only LocalName.
			if(LocalName != null)
			{
				xmlTextWriter.WriteStartElement("LocalName");
				xmlTextWriter.WriteString(LocalName);
				xmlTextWriter.WriteEndElement();
			}		
			else
			{
				xmlTextWriter.WriteStartElement("Name");
				xmlTextWriter.WriteString(Name);
				xmlTextWriter.WriteEndElement();
			}

			int count = controllers.Count;
			for(int i = 0; i < count; i++)
			{
				// Children that do not implement IBKXmlSerializable are left out of the output.
				if(controllers[i] is IBKXmlSerializable)
					((IBKXmlSerializable) controllers[i]).BKXmlSerialize(xmlTextWriter);
			}
			
			xmlTextWriter.WriteEndElement();
		}

		public override bool Localize(ILocalizationManager lm, Assembly assembly, string contextName, string componentName)
		{
			return base.Localize(lm, assembly, contextName, componentName);
		}

		#endregion
	}
}
