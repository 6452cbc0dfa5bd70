/*
 * Represents one rectangular cell of a plane's grid, holding its width, height and grid position
 * and deriving its area as width times height. Each constructor and each dimension setter calls
 * Update, and the Xml setter calls it after reading, so area follows the dimensions.
 */
using System;
using System.Xml;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
	/// --------------------------------------------------------------------
	/// <summary>
	/// This class implements the IRectangleSegment interface, which supports work
	/// with a segmented and measured plane surface.
	/// </summary>
	[CLSCompliant(false)]
	public class RectangleSegment : Segment, IRectangleSegment
	{
		#region Data members
		private double width = 1;
		private double height = 1;
		#endregion

		#region Spacial area - Contractors

		public RectangleSegment()
			:
			base("Segment", "rectangle_segment")
		{
			Update();
		}

		public RectangleSegment(string name, double width, double height)
			:
			base(name, "rectangle_segment")
		{
			this.width = width;
			this.height = height;
			Update();
		}
		public RectangleSegment(string name, double width, double height, int row, int column)
			:
			base(name, "rectangle_segment")
		{
			this.width = width;
			this.height = height;
			// Row and column give the cell's zero-based position in the plane grid that built it.
			this.row = row;
			this.column = column;
			Update();
		}
		#endregion
		#region Spacial area - Public Members

		protected override void Update()
		{
			// A 0.5 by 2 segment gets area 1.
			area = width * height;
		}

		#endregion

		#region Spacial area - Serialization

		protected override string GetXml()
		{
			XmlDocument xmldoc = new XmlDocument();
			xmldoc.LoadXml(base.GetXml());
			XmlNode baseItem = xmldoc.FirstChild;

			Utility.CreateAttribute(baseItem, "width", width, ref xmldoc);
			Utility.CreateAttribute(baseItem, "height", height, ref xmldoc);

			return xmldoc.InnerXml;
		}

		protected override void SetXml(string xml)
		{
			// Base attributes are read first; area is recomputed from the loaded width and height
			// not here but by the Update that the Xml setter runs afterwards.
			base.SetXml(xml);
			XmlDocument xmldoc = new XmlDocument();
			xmldoc.InnerXml = xml;
			XmlNode baseItem = xmldoc.FirstChild;

			width = Utility.GetAttributeDouble(baseItem, "width");
			height = Utility.GetAttributeDouble(baseItem, "height");
		}
		#endregion

		#region IRectangleSegment Members

		/// <summary>
		/// Setting either dimension recomputes area immediately.
		/// </summary>
		double IRectangleSegment.Width
		{
			get
			{
				return width;
			}
			set
			{
				width = value;
				Update();
			}
		}

		double IRectangleSegment.Height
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
