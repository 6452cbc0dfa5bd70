/*
 * Divides a cylinder wall into a grid of CylinderSegment objects: rows split the height and
 * columns split the 360 degrees of the circumference. Update rebuilds the whole segment array from
 * radius, height, rows and columns, and runs from the constructors, the radius and height setters,
 * the Xml setter and, through the gridChanged subscription, whenever Rows or Columns is set.
 * Segment height, last segment height and delta angle are recomputed by each rebuild.
 */
using System;
using System.Xml;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
	/// --------------------------------------------------------------------
	/// <summary>
	/// This class implements the CylinderSurface interface, which supports work
	/// with a segmented and measured cylinder surface.
	/// </summary>
	[CLSCompliant(false)]
	public class CylinderSurface : Surface, ICylinderSurface
	{
		#region Private data members
		protected double segmentHeight = 0;
		protected double lastSegmentHeight = 0;
		protected double deltaAngle = 0;
		protected double segmentArea = 0;
		protected double lastSegmentArea = 0;

		protected double radius = 1;
		protected double height = 1;
		#endregion

		#region Spacial area - Contractors

		public CylinderSurface()
			:
			base("CylinderSurface", "cylinder_surface")
		{
			// Subscribing here makes a change to Rows or Columns rebuild the segments right away.
			gridChanged += new SurfaceGrid.SurfaceGridChangedEventHandler(CylinderSurface_gridChanged);
			Update();
		}

		public CylinderSurface(string name, double radius, double height)
			: base(name, "cylinder_surface")
		{
			this.radius = radius;
			this.height = height;
			gridChanged += new SurfaceGrid.SurfaceGridChangedEventHandler(CylinderSurface_gridChanged);
			Update();
		}
		#endregion

		#region Spacial area - Grid events

		protected void CylinderSurface_gridChanged()
		{
			Update();
		}

		#endregion

		#region Spacial area - Public Members

		protected override void Update()
		{
			double totalDeltaAngle = 360;
			int height1 = 0;
			int height2 = 0;

			// Height is passed as whole hundredths, truncated, and both results are scaled back by
			// 0.01; a height of 2.5 is passed as 250.
			Utility.CalculateSegment(rows, (int)(height * 100), ref height1, ref height2);
			segmentHeight = height1 * 0.01;
			lastSegmentHeight = height2 * 0.01;
			// When the second result is zero, the last row reuses the regular segment height.
			if (height2 == 0)
			{
				lastSegmentHeight = segmentHeight;
			}

			// Columns split the full turn evenly: 4 columns give 90 degrees per segment.
			deltaAngle = totalDeltaAngle / columns;

			size = rows * columns;
			// A fresh array replaces the previous segments on every rebuild, so a reference held
			// to the old array does not see the new segments.
			segments = new ISegment[size];
			string objectName = null;

			int count = 0;
			if (size > 1)
			{
				// A single column: every row but the last gets the regular height and the last row
				// gets lastSegmentHeight, named R1 to Rn.
				if (rows > 1 && columns == 1)
				{
					int row = 0;
					for (; row < rows - 1; row++)
					{
						objectName = name + " Segment R" + (row+1).ToString();
						segments[count++] = new CylinderSegment(
							objectName, radius, segmentHeight, deltaAngle, row, 0);
					}
					objectName = name + " Segment R" + (row+1).ToString();
					segments[count++] = new CylinderSegment(
						objectName, radius, lastSegmentHeight, deltaAngle, row, 0);
				}

				// A single row: all columns get the regular segment height and are named C1 to Cn.
				if (rows == 1 && columns > 1)
				{
					int column = 0;
					for (; column < columns; column++)
					{
						objectName = name + " Segment C" + (column+1).ToString();
						segments[count++] = new CylinderSegment(
							objectName, radius, segmentHeight, deltaAngle, 0, column);
					}
				}

				if (rows > 1 && columns > 1)
				{
					int row = 0;
					for (; row < rows - 1; row++)
					{
						int column = 0;
						for (; column < columns; column++)
						{
							objectName = name + " Segment R" + (row+1).ToString() + "C" + (column+1).ToString();
							segments[count++] = new CylinderSegment(
								objectName, radius, segmentHeight, deltaAngle, row, column);
						}
					}

					// After the loop above, row equals rows - 1, so this pass fills the last row
					// with lastSegmentHeight.
					int col = 0;
					for (; col < columns; col++)
					{
						objectName = name + " Segment R" + (row+1).ToString() +
							"C" + (col+1).ToString();
						segments[count++] = new CylinderSegment(
							objectName, radius, lastSegmentHeight, deltaAngle, row, col);
					}
				}
			}
			else
			{
				// A 1 by 1 grid yields one segment with no row or column passed, named after the
				// surface alone.
				objectName = name + " Segment";
				segments[0] = new CylinderSegment(
					objectName, radius, segmentHeight, deltaAngle);
			}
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

			return xmldoc.InnerXml;
		}

		protected override void SetXml(string xml)
		{
			// Rows and columns come back through the base call; segments are not read from the XML
			// but rebuilt by the Update that the Xml setter runs after this method.
			base.SetXml(xml);
			XmlDocument xmldoc = new XmlDocument();
			xmldoc.InnerXml = xml;
			XmlNode baseItem = xmldoc.FirstChild;

			radius = Utility.GetAttributeDouble(baseItem, "radius");
			height = Utility.GetAttributeDouble(baseItem, "height");

		}
		#endregion

		#region ICylinderSurface Members

		double ICylinderSurface.Radius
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

		double ICylinderSurface.Height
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
		/// These setters store the value without a rebuild, and Update overwrites segment height,
		/// last segment height and delta angle the next time it runs.
		/// </summary>
		double ICylinderSurface.SegmentHeight
		{
			get
			{
				return segmentHeight;
			}
			set
			{
				segmentHeight = value;
			}
		}

		double ICylinderSurface.LastSegmentHeight
		{
			get
			{
				return lastSegmentHeight;
			}
			set
			{
				lastSegmentHeight = value;
			}
		}

		double ICylinderSurface.DeltaAngle
		{
			get
			{
				return deltaAngle;
			}
			set
			{
				deltaAngle = value;
			}
		}

		double ICylinderSurface.SegmentArea
		{
			get
			{
				return segmentArea;
			}
			set
			{
				segmentArea = value;
			}
		}

		double ICylinderSurface.LastSegmentArea
		{
			get
			{
				return lastSegmentArea;
			}
			set
			{
				lastSegmentArea = value;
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
