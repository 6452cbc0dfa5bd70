using System.Collections;
using System.Drawing;
using PRIROLOR.Platform.Utility;
using System.Xml;


namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// This controller shows a fixed pair of texts, name on the left and value on the right, on its
    /// own setup panel. It can round-trip them as a TextPanel XML element.
    /// </summary>
    public class TextPanelController : ParameterController
    {
        #region members
        internal PRIROLOR.BasicEnv.Presentation.CppSetupPanel panel;
        private string leftText;
        private string rightText;    
        #endregion


        public TextPanelController(IModel model, PRIROLOR.BasicEnv.Presentation.CppControl parent, DynamicForm form, ArrayList parameterGroups,
        int column, int row, string leftText, string rightText)
            : base(model, parent, form)
        {

            // Both constructors create and attach the panel first. The property setters and
            // parsing write into the panel, so it must exist before them.
            panel = new PRIROLOR.BasicEnv.Presentation.CppSetupPanel(parent);
            parent.CppControls.Add(panel);
            panel.Row = row;
            panel.Column = column;
            // Column units are 15 pixels and rows are one line high, relative to the parent. For
            // example, column 3 and row 2 under a parent at column 1, row 0 place the panel at
            // (30, 2 × LineHeight).
            panel.Location = new Point(15 * (panel.Column - parent.Column), PRIROLOR.BasicEnv.Presentation.CppControlStyle.LineHeight * (panel.Row - parent.Row));
            
            this.LeftText = leftText;
            this.RightText = rightText;

        }

        public TextPanelController(IModel model, PRIROLOR.BasicEnv.Presentation.CppControl parent, DynamicForm form, ArrayList parameterGroups,
            BKXmlTextReader xmlReader)
            : base(model, parent, form)
        {
            panel = new PRIROLOR.BasicEnv.Presentation.CppSetupPanel(parent);
            parent.CppControls.Add(panel);

            // When loading, position and texts come only from the XML. A missing tag leaves that
            // value unset, and missing texts stay null.
            ParseObject(xmlReader, "TextPanel");
        }

        /// <summary>
        /// Implement IDispose.
        /// </summary>
        /// <param name="disposing">True if explicit disposal</param>
        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                try
                {
                    lock (this)
                    {
                        if (disposing)
                        {
                            ((PRIROLOR.BasicEnv.Presentation.CppControl)parent).CppControls.Remove(this.panel);
                            panel.Dispose();
                            panel = null;
                        }
                    }
                }
                finally
                {
                    base.Dispose(disposing);
                }
            }
        }


        /// <summary>
        /// Updates the name of the parameter on the panel.
        /// </summary>
        /// <param name="index">For use in multiple value parameters (only single value implemented). For single values this parameter is ignored.</param>
        public override void UpdateName(int index)
        {
            panel.ParamText = this.LeftText;
        }

        /// <summary>
        /// Updates the value of the parameter on the panel.
        /// </summary>
        /// <param name="index">For use in multiple value parameters (only single value implemented). For single values this parameter is ignored.</param>
        public override void UpdateValue(int index)
        {
            panel.ValueText = this.RightText;
        }

        /// <summary>
        /// Get or set the texts.
        /// </summary>
        public string RightText
        {
            get
            {
                return rightText; 
            }
            // The setter pushes the value to the panel at once, so it must not run before the
            // panel exists.
            set
            {
                rightText = value; 
                UpdateValue(0);
            }
        }
        public string LeftText
        {
            get
            {
                return leftText; 
            }
            set
            {
                leftText = value; 
                UpdateName(0);
            }
        }

        /// <summary>
        /// Implement java style serialization
        /// </summary>
        /// <param name="xmlReader">The reader instance to parse from</param>
        protected override void ParseElement(BKXmlTextReader xmlReader)
        {
            string tagName = xmlReader.Name;
            switch (tagName)
            {
                case "Location":
                    // Read moves into the element content. An empty element yields no Text node
                    // and leaves the previous value in place.
                    xmlReader.Read();
                    if (xmlReader.NodeType == XmlNodeType.Text)
                    {
                        string locationString = xmlReader.Value;
                        ParseLocation(locationString, panel, parent);
                    }
                    break;

                case "LeftText":
                    xmlReader.Read();
                    if (xmlReader.NodeType == XmlNodeType.Text)
                    {
                        LeftText = xmlReader.Value;
                        //The panel object doesn't have an event to notify that the attribute changed. The panel
                        //object knows it attribute value is changed (so it can repaint itself) but it doesn't 
                        //have a way to inform the outside world. So we have to set the attributes of the panel
                        //here.
                        panel.ParamText = LeftText;
                    }
                    break;
                case "RightText":
                    xmlReader.Read();
                    if (xmlReader.NodeType == XmlNodeType.Text)
                    {
                        RightText = xmlReader.Value;
                        panel.ValueText = RightText;
                    }
                    break;

                default:
                    DiscardTag(xmlReader, tagName);
                    break;
            }
        }

        public override void BKXmlSerialize(System.Xml.XmlTextWriter xmlTextWriter)
        {
            xmlTextWriter.WriteStartElement("TextPanel");

            xmlTextWriter.WriteStartElement("Location");
            // This writes the format "column,row", which ParseLocation reads back from the
            // Location tag.
            xmlTextWriter.WriteString(panel.Column.ToString() + "," + panel.Row.ToString());
            xmlTextWriter.WriteEndElement();

            xmlTextWriter.WriteStartElement("LeftText");
            xmlTextWriter.WriteString(LeftText);
            xmlTextWriter.WriteEndElement();

            xmlTextWriter.WriteStartElement("RightText");
            xmlTextWriter.WriteString(RightText);
            xmlTextWriter.WriteEndElement();

            xmlTextWriter.WriteEndElement();

        }


    }
}
