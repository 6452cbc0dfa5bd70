/*
 * Holds an item's name, type and area and writes them to and reads them from one XML element,
 * whose tag falls back to "BaseItem". Derived classes extend GetXml and SetXml by reparsing the
 * base markup and adding or reading their own attributes. They also override Update, which the
 * explicit interface setters for Name, Type, Tag and Xml call after each change. Setting Area does
 * not call Update.
 */
using System;
using System.Xml;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    [CLSCompliant(false)]
    public class BaseItem : IBaseItem
    {
        protected double area;
        protected string name;
        protected string type;
        /// <summary>
        /// Element name used by GetXml. When it is null or empty, the first GetXml call stores
        /// "BaseItem" here, so that default stays afterward.
        /// </summary>
        protected string tag;

        public BaseItem()
        {
        }

        public BaseItem(string name, string type)
        {
            this.name = name;
            this.type = type;
        }

        /// <summary>
        /// Hook run after Name, Type, Tag or Xml is set; it does nothing here, so derived classes
        /// can react to those changes.
        /// </summary>
        protected virtual void Update()
        {
        }

        /// <summary>
        /// Builds a fresh XmlDocument with one element carrying name, type and area attributes and
        /// returns its markup. Derived overrides load this string and add their own attributes to
        /// its first node.
        /// </summary>
        protected virtual string GetXml()
        {
            if (string.IsNullOrEmpty(tag))
            {
                tag = "BaseItem";
            }
            XmlDocument baseItemNode = new XmlDocument();
            XmlNode ret = baseItemNode.CreateElement(tag);
            Utility.CreateAttribute(ret, "name", name, ref baseItemNode);
            Utility.CreateAttribute(ret, "type", type, ref baseItemNode);
            Utility.CreateAttribute(ret, "area", area, ref baseItemNode);

            baseItemNode.AppendChild(ret);
            return baseItemNode.InnerXml;
        }

        /// <summary>
        /// Reads name, type and area from the first node of the given markup and leaves tag
        /// unchanged; the Xml setter runs Update afterward.
        /// </summary>
        protected virtual void SetXml(string xml)
        {
            XmlDocument baseItemNode = new XmlDocument();
            baseItemNode.InnerXml = xml; 
            XmlNode ret = baseItemNode.FirstChild;
            name = Utility.GetAttributeString(ret, "name");
            type = Utility.GetAttributeString(ret, "type");
            area = Utility.GetAttributeDouble(ret, "area");
        }

        double IBaseItem.Area
        {
            get
            {
                return this.area;
            }
            set
            {
                this.area = value;
            }
        }

        string IBaseItem.Name
        {
            get
            {
                return name;
            }
            set
            {
                this.name = value;
                Update();
            }
        }

        string IBaseItem.Type
        {
            get
            {
                return type;
            }
            set
            {
                this.type = value;
                Update();
            }
        }

        string IBaseItem.Tag
        {
            get
            {
                return tag;
            }
            set
            {
                this.tag = value;
                Update();
            }
        }

        /// <summary>
        /// Goes through the virtual GetXml and SetXml, so the derived overrides decide what is
        /// written and read.
        /// </summary>
        string IBaseItem.Xml
        {
            get
            {
                return GetXml();
            }
            set
            {
                SetXml(value);
                Update();
            }
        }
    }
}
