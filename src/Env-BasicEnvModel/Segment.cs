/*
 * A concrete segment item whose XML element is always named "Segment"; the name, type, area, row
 * and column attributes come from SegmentBaseItem. It reimplements IBaseItem.Xml, so reads and
 * writes through that interface reach these overrides, and each write is followed by Update.
 */
using System;
using System.Xml;
using PRIROLOR.Platform.Utility;
using PRIROLOR.Platform.Data;


namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    [CLSCompliant(false)]
    public class Segment : SegmentBaseItem, ISegment
    {
        public Segment()
            : base("Segment", "segment")
        {
            Update();
        }

        public Segment(string name, string type)
            : base(name, type)
        {
            Update();
        }

        protected override string GetXml()
        {
            // Overwrites any tag set earlier, so a Segment always serializes as a Segment element.
            tag = "Segment";
            XmlDocument segmentNode = new XmlDocument();
            segmentNode.LoadXml(base.GetXml());
            XmlNode ret = segmentNode.FirstChild;           
            return segmentNode.InnerXml;
        }

        protected override void SetXml(string xml)
        {
            XmlDocument segmentNode = new XmlDocument();
            segmentNode.InnerXml = xml;
            XmlNode ret = segmentNode.FirstChild;            
            base.SetXml(xml);
        }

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
