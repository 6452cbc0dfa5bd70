using System;
using System.Xml;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
	/// <summary>
	/// Summary description for SphereSurface.
	/// </summary>
	[CLSCompliant(false)]
    public class SphereSurface : Surface, ISphereSurface
	{
		#region private declarations

		/// <summary>
		/// Only the radius is saved to XML; the segment sizes and areas are set by callers and are
		/// not persisted.
		/// </summary>
		private double radius = 1;
		private double segmentHeight = 0;
		private double lastSegmentHeight = 0;
		private double deltaAngle = 0;
		private double segmentArea = 0;
		private double capArea = 0;

		#endregion 

		#region public constructors

		/// <summary>
		/// Standard constructor without parameters.
		/// </summary>
		public SphereSurface() : base("SphereSurface", "sphere_surface")
		{
			// A grid change calls Update; Update is empty here, so this does nothing at present.
			gridChanged += new SurfaceGrid.SurfaceGridChangedEventHandler(
				SphereSurface_gridChanged);

			Update();
		}
		/// <summary>
		/// Constructor with one parameter.
		/// </summary>
		/// <param name="radius">Radius of a sphere surface.</param>
		public SphereSurface(double radius) : base("SphereSurface", "sphere_surface")
		{
			this.radius = radius;
			gridChanged += new SurfaceGrid.SurfaceGridChangedEventHandler(
				SphereSurface_gridChanged);

			Update();
		}
		/// <summary>
		/// Constructor with two parameters.
		/// </summary>
		/// <param name="name">Name of the surface.</param>
		/// <param name="radius">Radius of the surface.</param>
		public SphereSurface(string name, double radius) : base(name, "sphere_surface")
		{
			this.radius = radius;
			gridChanged += new SurfaceGrid.SurfaceGridChangedEventHandler(
				SphereSurface_gridChanged);

			Update();
		}

		#endregion

		#region private methods

		/// <summary>
		/// The sphere surface grid has changed.
		/// </summary>
		protected void SphereSurface_gridChanged()
		{
			Update();
		}

		#endregion

		#region protected methods

		/// <summary>
		/// The specific update method for a sphere surface.
		/// </summary>
		protected override void Update()
		{
		}

		/// <summary>
		/// Create the total XML when the base item is saved through a measurement. This method
		/// must be overridden with the specific attributes.
		/// </summary>
		/// <returns>The base item as an XML string.</returns>
		protected override string GetXml()
		{
			XmlDocument document = new XmlDocument();
			// Only the radius is added to the base XML.
			document.LoadXml(base.GetXml());

			XmlNode node = document.FirstChild;
			Utility.CreateAttribute(node, "radius", radius, ref document);

			return document.InnerXml;
		}
		/// <summary>
		/// Sets the XML for this segment.
		/// </summary>
		/// <param name="xml"></param>
		protected override void SetXml(string xml)
		{
			base.SetXml(xml);

			XmlDocument document = new XmlDocument();
			document.InnerXml = xml;

			XmlNode node = document.FirstChild;
			// A missing radius attribute makes the load throw.
			this.radius = Utility.GetAttributeDouble(node, "radius");
		}

		#endregion

		#region ISphereSurface implementation

		/// <summary>
		/// Sets/gets the radius of the surface.
		/// </summary>
		double ISphereSurface.Radius
		{
			set
			{
				// Setting the radius does not call Update; the derived sizes and areas are set
				// separately.
				this.radius = value;
			}
			get
			{
				return this.radius;
			}
		}

		/// <summary>
		/// Sets or gets the height per segment.
		/// </summary>
		double ISphereSurface.SegmentHeight
		{
			set
			{
				this.segmentHeight = value;
			}
			get
			{
				return this.segmentHeight;		
			}
		}
		/// <summary>
		/// Sets or gets the height of the last segment per surface row.
		/// </summary>
		double ISphereSurface.LastSegmentHeight
		{
			set
			{
				lastSegmentHeight = value;
			}
			get
			{
				return this.lastSegmentHeight;
			}
		}
		/// <summary>
		/// Sets or gets the delta angle. It's the angle of the surface surface per row.
		/// </summary>
		double ISphereSurface.DeltaAngle
		{
			set
			{
				this.deltaAngle = value;
			}
			get
			{
				return this.deltaAngle;
			}
		}
		/// <summary>
		/// Sets or gets the segment area.
		/// </summary>
		double ISphereSurface.SegmentArea
		{
			set
			{
				this.segmentArea = value;
			}
			get
			{
				return this.segmentArea;
			}
		}
		/// <summary>
		/// Sets or gets the cap area (the area enclosed by a single plane.
		/// </summary>
		double ISphereSurface.CapArea
		{
			set
			{
				this.capArea = value;
			}
			get
			{
				return this.capArea;
			}
		}
		#endregion
	
		#region IBaseItem implementation

		/// <summary>
		/// Sets or gets the XML that represents this base item.
		/// </summary>
		string IBaseItem.Xml
		{
			set
			{
				SetXml(value);
				Update();
			}
			get
			{
				return this.GetXml();
			}
		}
		#endregion
	}
}
