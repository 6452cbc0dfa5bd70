/*
 * Manages a clickable link label inside a setup panel. The label can be built from a "SetupLink"
 * XML element, whose Location and Text children are read by ParseElement, or from explicit row,
 * column, text ID and target values. A click marks the label active, then calls target if one was
 * given and otherwise applicationController.OnEnterSetupPage. The text ID is kept, not the
 * displayed text, so that Localize can relabel the link and BKXmlSerialize can write the ID back
 * out.
 */
using System;
using System.Xml;
using System.Reflection;
using System.Drawing;

using PRIROLOR.BasicEnv.Presentation;
using PRIROLOR.BasicEnv.Application;
using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Application
{
	public class SetupLinkController : Controller, ILocalizable
	{
		#region Initialized
		/// <summary>
		/// The label belongs to this controller; Dispose detaches it, removes it from the parent
		/// and disposes it.
		/// </summary>
		internal CppLabel label = null;
		/// <summary>
		/// When null, a click goes to applicationController.OnEnterSetupPage instead.
		/// </summary>
		EventHandler target = null;
		internal object Tag;
		/// <summary>
		/// This is a localization key; while it is null, Localize leaves the label text unchanged.
		/// </summary>
		string textID = null;
		#endregion

		#region Construction
        public SetupLinkController(IModel model, CppControl parent, DynamicForm form, BKXmlTextReader xmlReader) 
			:base (model, parent, form)
        {
			label = new CppLabel (parent);
			label.Size = new System.Drawing.Size(100, 20);
			label.ActivePossible = true;
			label.ElementClass = ElementClass.Link;
			parent.CppControls.Add(label);
			label.Click +=new EventHandler(label_Click);			

			ParseObject(xmlReader, "SetupLink");

            model.Localization.Localize(this, "");
        }
		
		/// <summary>
		/// Places the label relative to the parent: x is Margin plus 15 per column past the
		/// parent's column, and y is LineHeight per row past the parent's row. For example, with
		/// parent column 1 and label column 3, x is Margin + 30.
		/// </summary>
		public SetupLinkController(IModel model, CppControl parent, DynamicForm form, int row, int column, string textID, EventHandler target) 
			:base (model, parent, form)
		{
			this.textID = textID;
			label = new CppLabel (parent);
			label.Size = new System.Drawing.Size(100, 20);
			label.ActivePossible = true;
			label.ElementClass = ElementClass.Link;
			label.Click +=new EventHandler(label_Click);			

			this.applicationController = null;
			label.Row = row;
			label.Column = column;
			label.Text = model.Localization.GetString(textID);
			label.Location = new Point(CppControlStyle.Margin + 15 * (label.Column - parent.Column), CppControlStyle.LineHeight * (label.Row - parent.Row));
			this.target = target;

            model.Localization.Localize(this, "");
		}
		#endregion

		#region ILocalizable
		/// <summary>
		/// Re-reads the text for the stored key each time localization runs; it returns true in
		/// every case.
		/// </summary>
		public bool Localize (ILocalizationManager lm, Assembly assembly, string contextName, string componentName)
		{
			if (this.textID != null)
                label.Text = model.Localization.GetString(textID);
			return true;
		}
		#endregion	

		#region Connect/Disconnect
		public override void Connect()
		{
			base.Connect ();
		}

		public override void Disconnect ()
		{
			base.Disconnect ();
		}
		#endregion

		#region Dispose
		/// <summary>
		/// Runs only once, guarded by disposed; managed cleanup happens under lock(this), and the
		/// finally makes base.Dispose run even if that cleanup throws.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
            if (!disposed)
            {
                try
                {
                    lock (this)
                    {
                        if (disposing) 
                        {
                    		label.Click -=new EventHandler(label_Click);			

                            model.Localization.RemoveAutoLocalization(this, "");

                            ((CppControl)parent).CppControls.Remove(label);
                            label.Dispose();
                            label = null;
                        }
                    }
                }
                finally
                {
	                base.Dispose( disposing );
                }
            }
		}
		#endregion

		#region ParseElement

		protected override void ParseElement (BKXmlTextReader xmlReader)
		{
			string elementType = xmlReader.Name;
			string s;

			switch (elementType)
			{
				case "Location":
				{
					// Read moves to the element's content; an empty or non-text element is
					// skipped.
					xmlReader.Read();
					if (xmlReader.NodeType != XmlNodeType.Text)
					{
						break;
					}
					s = xmlReader.Value;
					ParseLocation(s, label, parent);
					// ParseLocation sets the position, and the label is then shifted right by
					// Margin to match the offset the explicit constructor uses.
					label.Location = new System.Drawing.Point(CppControlStyle.Margin + label.Location.X, label.Location.Y);
					break;
				}

				case "Text":
				{
					xmlReader.Read();
					// The element text is stored as the localization key, and the label shows the
					// looked-up string.
					this.textID = xmlReader.Value;
					label.Text = model.Localization.GetString(textID);
					break;
				}

				default:
				{
					// Unknown child elements are discarded, so extra XML does not stop the parse.
					DiscardTag(xmlReader, elementType);
					break;
				}
			}
		} // end ParseElement 
		#endregion

		#region BKXmlSerializeTag
		public override void BKXmlSerialize(System.Xml.XmlTextWriter xmlTextWriter) 
		{
			// Writes the same element names that ParseElement reads: Location and Text inside
			// SetupLink.
			xmlTextWriter.WriteStartElement("SetupLink");

			xmlTextWriter.WriteStartElement("Location");
			// The location is written as "column,row". Text writes the text ID, not the localized
			// label text.
			xmlTextWriter.WriteString(label.Column.ToString() + "," + label.Row.ToString());
			xmlTextWriter.WriteEndElement();
			
			xmlTextWriter.WriteStartElement("Text");
			xmlTextWriter.WriteString(textID);
			xmlTextWriter.WriteEndElement();

			xmlTextWriter.WriteEndElement();
		}
		#endregion
		
		private void label_Click(object sender, System.EventArgs e)
		{
			// The sender is cast to CppControl, so this handler expects to be attached only to
			// CppControl events such as the label's Click.
			CppControl control = (CppControl)sender;
			control.IsActive = true;
			if (target == null) this.applicationController.OnEnterSetupPage();
			else target (this,PageEnterArgs.Empty);
		}
	}
}
