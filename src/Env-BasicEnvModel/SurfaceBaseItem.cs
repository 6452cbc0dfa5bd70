/*
 * Surface item that adds no data of its own to BaseItem. Its constructors set only name and type,
 * Update does nothing, and its XML is built and read by BaseItem's GetXml and SetXml.
 */
using System;
using System.Xml;
using PRIROLOR.BasicEnv.Application;
using PRIROLOR.Platform.Data;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    [CLSCompliant(false)]
    public class SurfaceBaseItem : BaseItem, ISurfaceBaseItem
    {
        public SurfaceBaseItem()
        {
        }

        /// <summary>
        /// Unlike SolidBaseItem's constructor, this one takes no tag, so tag is not set here.
        /// </summary>
        public SurfaceBaseItem(string name, string type)
        {
            this.name = name;
            this.type = type;
        }

        protected override void Update()
        {
        }

        /// <summary>
        /// Reloads the base element; appending it again leaves the output the same as BaseItem's.
        /// </summary>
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
            // A malformed string throws XmlException.
            xmlDocument.InnerXml = xml;
            // The first child is read and discarded; base.SetXml has already read the fields.
            _ = xmlDocument.FirstChild;
        }
    }
}
