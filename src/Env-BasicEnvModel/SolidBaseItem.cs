/*
 * A base item for solids that adds no fields of its own: its XML is the BaseItem markup passed
 * through a new document. It can be built with a tag, name and type.
 */
using System;
using System.Xml;
using PRIROLOR.BasicEnv.Application;
using PRIROLOR.Platform.Data;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    [CLSCompliant(false)]
    public class SolidBaseItem : BaseItem, ISolidBaseItem
    {
        public SolidBaseItem()
        {
        }

        /// <summary>
        /// Setting tag here makes GetXml use it as the element name instead of the "BaseItem"
        /// default.
        /// </summary>
        public SolidBaseItem(string tag, string name, string type)
        {
            this.tag = tag;
            this.name = name;
            this.type = type;
        }

        protected override void Update()
        {
        }

        protected override string GetXml()
        {
            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.LoadXml(base.GetXml());
            XmlNode ret = xmlDocument.FirstChild;
            xmlDocument.AppendChild(ret);
            return xmlDocument.InnerXml;
        }

        protected override void SetXml(string xml)
        {
            base.SetXml(xml);
            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.InnerXml = xml;
            _ = xmlDocument.FirstChild;
        }
    }
}
