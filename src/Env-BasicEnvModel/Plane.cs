/*
 * Divides a rectangular plane into a grid of RectangleSegment objects and tracks its area as width
 * times height. Update rebuilds the segment array from width, height, rows and columns, and runs
 * from the constructors, the width and height setters, the Xml setter and, through the gridChanged
 * subscription, whenever Rows or Columns is set. There are two division modes: an even split, and
 * a nice-numbers mode whose sizes come from Utility.CalculateSegment in hundredths, with separate
 * sizes for the last row and column. Serialization writes each segment as a child element but
 * reads back only the dimensions and grid, rebuilding the segments afterwards.
 */
using System;
using System.Xml;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
	/// --------------------------------------------------------------------
	/// <summary>
	/// This class implements the IPlane interface, which supports work
	/// with a segmented and mesaured plane surface.
	/// </summary>
	[CLSCompliant(false)]
	public class Plane : Surface, IPlane
	{
		#region Protected data members
		protected double width = 1;
		protected double height = 1;
		protected double lastSegmentWidth = 0;
		protected double lastSegmentHeight = 0;
		protected double segmentWidth = 1;
		protected double segmentHeight = 1;
		protected string measurementDataPath = null;
		/// <summary>
		/// Selects the division mode in Update; false, the default, splits the plane evenly.
		/// </summary>
		protected bool niceNumbers = false;
		#endregion

		#region Spacial area - Contractors

		public Plane()
			:
			base("Plane", "plane")
		{
			gridChanged += new SurfaceGrid.SurfaceGridChangedEventHandler(Plane_gridChanged);
			Update();
		}

		public Plane(string name, double width, double height)
			:
			base(name, "plane")
		{
			this.width = width;
			this.height = height;
			gridChanged += new SurfaceGrid.SurfaceGridChangedEventHandler(Plane_gridChanged);

			Update();
		}
		#endregion

		#region Spacial area - Grid events

		protected void Plane_gridChanged()
		{
			Update();
		}

		#endregion

		#region Spacial area - Public Members

		protected override void Update()
		{
			// Area uses the full width and height, independent of how the grid divides them.
			area = width * height;
			size = rows * columns;
			segments = new ISegment[size];
			string objectName = null;
			int row;
			int col;

			int count = 0;
			if (niceNumbers)
			{
				int segmentWidth1 = 0;
				int segmentWidth2 = 0;
				int segmentHeight1 = 0;
				int segmentHeight2 = 0;

				// Dimensions go in as whole hundredths, truncated, and results are scaled back by
				// 0.01; a zero second result makes the last column or row reuse the regular size.
				Utility.CalculateSegment(columns, (int)(width * 100), ref segmentWidth1, ref segmentWidth2);
				Utility.CalculateSegment(rows, (int)(height * 100), ref segmentHeight1, ref segmentHeight2);
				segmentWidth = segmentWidth1 * 0.01;
				segmentHeight = segmentHeight1 * 0.01;
				lastSegmentWidth = segmentWidth2 * 0.01;
				lastSegmentHeight = segmentHeight2 * 0.01;
				if (segmentWidth2 == 0)
				{
					lastSegmentWidth = segmentWidth;
				}
				if (segmentHeight2 == 0)
				{
					lastSegmentHeight = segmentHeight;
				}

				if (size > 1)
				{
					if (rows > 1 && columns == 1)
					{
						row = 0;
						for (; row < rows - 1; row++)
						{
							objectName = name + " Segment R" + (row+1).ToString();
							segments[count++] = new RectangleSegment(
								objectName, segmentWidth, segmentHeight, row, 0);
						}
						objectName = name + " Segment R" + (row+1).ToString();
						segments[count++] = new RectangleSegment(
							objectName, segmentWidth, lastSegmentHeight, row, 0);
					}

					if (rows == 1 && columns > 1)
					{
						col = 0;
						// All columns but the last get segmentWidth; the loop leaves col at
						// columns - 1 for the final segment, which gets lastSegmentWidth.
						for (; col < columns - 1; col++)
						{
							objectName = name + " Segment C" + (col+1).ToString();
							segments[count++] = new RectangleSegment(
								objectName, segmentWidth, segmentHeight, 0, col);
						}
						objectName = name + " Segment C" + (col+1).ToString();
						segments[count++] = new RectangleSegment(
							objectName, lastSegmentWidth, segmentHeight, 0, col);
					}

					if (rows > 1 && columns > 1)
					{
						row = 0;
						// Each row except the last ends with a lastSegmentWidth cell; the last row
						// is filled below with lastSegmentHeight, and its final cell takes both
						// last sizes. For 3 rows and 3 columns this writes 6 cells here and 3 more
						// below, 9 in all.
						for (; row < rows - 1; row++)
						{
							col = 0;
							for (; col < columns - 1; col++)
							{
								objectName = name + " Segment R"+ (row+1).ToString()+
									"C" + (col+1).ToString();
								segments[count++] = new RectangleSegment(
									objectName, segmentWidth, segmentHeight, row, col);
							}
							objectName = name + " Segment R" + (row+1).ToString() +
								"C" + (col+1).ToString();
							segments[count++] = new RectangleSegment(
								objectName, lastSegmentWidth, segmentHeight, row, col);
						}

						col = 0;
						for (; col < columns - 1; col++)
						{
							objectName = name + " Segment R" + (row+1).ToString() +
								"C" + (col+1).ToString();
							segments[count++] = new RectangleSegment(
								objectName, segmentWidth, lastSegmentHeight, row, col);
						}

						objectName = name + " Segment R" + (row+1).ToString() +
							"C" + (col+1).ToString();
						segments[count++] = new RectangleSegment(
							objectName, lastSegmentWidth, lastSegmentHeight, row, col);
					}
				}
				else
				{
					objectName = name + " Segment";
					segments[0] = new RectangleSegment(
						objectName, segmentWidth, segmentHeight);
				}
			}
			else
			{
				// Even split: width 3 with 2 columns gives 1.5 and height 2 with 4 rows gives 0.5;
				// the last-segment fields keep whatever values they had before.
				segmentWidth = width / columns;
				segmentHeight = height / rows;
				// Segments are stored row by row, so the cell at row r and column c sits at index
				// r * columns + c.
				for (row = 0; row < rows; row++)
				{
					for (col = 0; col < columns; col++)
					{
						objectName = name + " Segment R" + (row+1).ToString() +
							"C" + (col+1).ToString();
						segments[count++] = new RectangleSegment(
							objectName, segmentWidth, segmentHeight, row, col);
					}
				}
			}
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

			// Each segment's XML is parsed, and only the attributes of its root element are copied
			// onto a new Segment element under the plane's root.
			for (int i = 0; i < segments.Length; i++)
			{
				ISegment segment = segments[i];
				XmlDocument item = new XmlDocument();
				item.LoadXml(segment.Xml);
				XmlNode parent = xmldoc.CreateElement("Segment");
				foreach (XmlAttribute attribute in item.FirstChild.Attributes)
				{
					XmlAttribute temp = xmldoc.CreateAttribute(attribute.Name);
					temp.Value = attribute.Value;
					parent.Attributes.Append(temp);
				}
				baseItem.AppendChild(parent);
			}

			return xmldoc.InnerXml;
		}

		protected override void SetXml(string xml)
		{
			XmlDocument xmldoc = new XmlDocument();
			xmldoc.InnerXml = xml;
			XmlNode baseItem = xmldoc.FirstChild;

			// Width and height are read before the base call; segments in the XML are ignored and
			// rebuilt by the Update that the Xml setter runs afterwards.
			width = Utility.GetAttributeDouble(baseItem, "width");
			height = Utility.GetAttributeDouble(baseItem, "height");

			base.SetXml(xml);
		}
		#endregion

		#region IPlane Members

		double IPlane.Width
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

		double IPlane.Height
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

		/// <summary>
		/// The segment size getters are read-only and reflect the most recent Update.
		/// </summary>
		double IPlane.SegmentHeight
		{
			get
			{
				return segmentHeight;
			}
		}

		double IPlane.LastSegmentHeight
		{
			get
			{
				return lastSegmentHeight;
			}
		}

		double IPlane.SegmentWidth
		{
			get
			{
				return segmentWidth;
			}
		}

		double IPlane.LastSegmentWidth
		{
			get
			{
				return lastSegmentWidth;
			}
		}

		string IPlane.MeasurementDataPath
		{
			get
			{
				return measurementDataPath;
			}
			set
			{
				measurementDataPath = value;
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
