/*
 * Adds a segment array to a surface grid and exposes it through ISurface; subclasses replace the
 * array in their Update.
 */
using System;
using System.Xml;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
	/// --------------------------------------------------------------------
	/// <summary>
	/// This class implements the ISurface interface, which supports work
	/// with a segmented and mesaured surface.
	/// </summary>
	[CLSCompliant(false)]
	public class Surface : SurfaceGrid, ISurface
	{
		#region Protected data members
		protected ISegment[] segments = null;
		#endregion

		#region Spacial area - Contractors

		public Surface()
			:
			base("Surface", "surface")
		{
			// A one-element placeholder keeps Segments non-null until a subclass builds the real
			// array.
			segments = new ISegment[1];
			segments[0] = new Segment();
		}

		public Surface(string name, string type)
			:
			base(name, type)
		{
			segments = new ISegment[1];
			segments[0] = new Segment();
		}
		#endregion

		#region Spacial area - Serialization

		protected override string GetXml()
		{
			// The tag is set before calling the base so that it is in place when the base builds
			// the XML.
			tag = "Surface";
			XmlDocument xmldoc = new XmlDocument();
			xmldoc.LoadXml(base.GetXml());
			XmlNode baseItem = xmldoc.FirstChild;

			return xmldoc.InnerXml;
		}

		protected override void SetXml(string xml)
		{
			base.SetXml(xml);
			XmlDocument xmldoc = new XmlDocument();
			xmldoc.InnerXml = xml;
			XmlNode baseItem = xmldoc.FirstChild;
		}
		#endregion

		#region ISurface Members

		ISegment[] ISurface.Segments
		{
			get
			{
				// Returns the live array, so after a rebuild callers must fetch Segments again to
				// see the new segments.
				return segments;
			}
		}
		#endregion

		#region IBaseItem Members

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
		#endregion
	}
}
