/*
 * Represents one curved slice of a cylinder wall and derives its area from radius, height and the
 * angle it spans. Constructors and every property setter call Update, and the Xml setter reads the
 * dimensions and then calls Update, so area follows the current dimensions.
 */
using System;
using System.Xml;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
	/// --------------------------------------------------------------------
	/// <summary>
	/// This class implements the ICylinderSegment interface, which supports work
	/// with a segmented and measured cylinder surface.
	/// </summary>
	[CLSCompliant(false)]
	public class CylinderSegment : Segment, ICylinderSegment
	{
		#region Private data members
		private double radius = 1;
		private double height = 1;
		/// <summary>
		/// Angle is in degrees; the default 360 makes one segment cover the whole circumference.
		/// </summary>
		private double angle = 360;
		#endregion

		#region Spacial area - Contractors

		public CylinderSegment()
			:
			base("Segment", "cylinder_segment")
		{
			Update();
		}

		public CylinderSegment(string name, double radius, double height, double angle)
			:
			base(name, "cylinder_segment")
		{
			this.radius = radius;
			this.height = height;
			this.angle = angle;
			Update();
		}

		public CylinderSegment(string name, double radius, double height, double angle, int row, int column)
			:
			base(name, "cylinder_segment")
		{
			this.radius = radius;
			this.height = height;
			this.angle = angle;
			// Row and column record the segment's position in the surface grid that created it.
			this.row = row;
			this.column = column;
			Update();
		}
		#endregion

		#region Spacial area - Public Members

		protected override void Update()
		{
			// Lateral area of a cylinder scaled by the fraction of a full turn: with radius 1,
			// height 2 and angle 90, the result is 2·π·1·2·90/360 = π, about 3.14.
			area = 2 * Math.PI * radius * height * angle / 360;
		}

		#endregion

		#region Spacial area - Serialization

		protected override string GetXml()
		{
			XmlDocument xmldoc = new XmlDocument();
			xmldoc.LoadXml(base.GetXml());
			XmlNode baseItem = xmldoc.FirstChild;

			Utility.CreateAttribute(baseItem, "radius", radius, ref xmldoc);
			Utility.CreateAttribute(baseItem, "height", height, ref xmldoc);
			Utility.CreateAttribute(baseItem, "angle", angle, ref xmldoc);

			return xmldoc.InnerXml;
		}

		protected override void SetXml(string xml)
		{
			// The base attributes are read first, then the dimensions; area is not recomputed here
			// but by the Update that the Xml setter runs afterwards.
			base.SetXml(xml);
			XmlDocument xmldoc = new XmlDocument();
			xmldoc.InnerXml = xml;
			XmlNode baseItem = xmldoc.FirstChild;

			radius = Utility.GetAttributeDouble(baseItem, "radius");
			height = Utility.GetAttributeDouble(baseItem, "height");
			angle = Utility.GetAttributeDouble(baseItem, "angle");
		}
		#endregion

		#region ICylinderSegment Members

		double ICylinderSegment.Radius
		{
			get
			{
				return radius;
			}
			set
			{
				radius = value;
				Update();
			}
		}

		double ICylinderSegment.Height
		{
			get
			{
				return height;
			}
			set
			{
				height = value;
				Update();
			}
		}

		double ICylinderSegment.Angle
		{
			get
			{
				return angle;
			}
			set
			{
				angle = value;
				Update();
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
