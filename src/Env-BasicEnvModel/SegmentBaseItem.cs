/*
 * Adds a grid position to the base item: row and column attributes are added to BaseItem's XML and
 * read back after the base fields. Serialization reparses the base markup into a new document,
 * adds attributes to its root element and returns that document's markup. Update is an empty
 * override, so property changes trigger nothing at this level.
 */
using System;
using System.Xml;
using PRIROLOR.BasicEnv.Application;
using PRIROLOR.Platform.Data;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    [CLSCompliant(false)]
    public class SegmentBaseItem : BaseItem, ISegmentBaseItem
    {
        protected int row;
        protected int column;

        public SegmentBaseItem()
        {
        }

        /// <summary>
        /// Constructors without a tag leave it null, so GetXml names the element "BaseItem" unless
        /// a derived class sets tag.
        /// </summary>
        public SegmentBaseItem(string name, string type)
        {
            this.name = name;
            this.type = type;
        }

        public SegmentBaseItem(string name, string type, int row, int column)
        {
            this.name = name;
            this.type = type;
            this.row = row;
            this.column = column;
        }

        public SegmentBaseItem(string tag, string name, string type)
        {
            this.tag = tag;
            this.name = name;
            this.type = type;
        }

        public SegmentBaseItem(string tag, string name, string type, int row, int column)
        {
            this.tag = tag;
            this.name = name;
            this.type = type;
            this.row = row;
            this.column = column;
        }

        protected override void Update()
        {
        }

        /// <summary>
        /// Adds row and column to the root element of the base markup, next to name, type and area.
        /// </summary>
        protected override string GetXml()
        {
            XmlDocument baseItemNode = new XmlDocument();
            baseItemNode.LoadXml(base.GetXml());
            XmlNode ret = baseItemNode.FirstChild;

            Utility.CreateAttribute(ret, "row", row, ref baseItemNode);
            Utility.CreateAttribute(ret, "column", column, ref baseItemNode);            

            baseItemNode.AppendChild(ret);
            return baseItemNode.InnerXml;
        }

        /// <summary>
        /// The same string is parsed twice: BaseItem reads name, type and area, and this method
        /// reads row and column from the same first node.
        /// </summary>
        protected override void SetXml(string xml)
        {
            base.SetXml(xml);
            XmlDocument baseItemNode = new XmlDocument();
            baseItemNode.InnerXml = xml; 
            XmlNode ret = baseItemNode.FirstChild;
            row = Utility.GetAttributeInt(ret, "row");
            column = Utility.GetAttributeInt(ret, "column");
        }

        /// <summary>
        /// The Row and Column setters do not call Update, unlike the Name, Type and Tag setters.
        /// </summary>
        int ISegmentBaseItem.Row
        {
            get
            {
                return row;
            }
            set
            {
                this.row = value;
            }
        }

        int ISegmentBaseItem.Column
        {
            get
            {
                return column;
            }
            set
            {
                this.column = value;
            }
        }
    }
}
