using System;
using System.Xml;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
	/// <summary>
	/// Summary description for SphereSegment.
	/// </summary>
	[CLSCompliant(false)]
	public class SphereSegment : Segment, ISphereSegment
	{
		#region private declarations

		/// <summary>
		/// Defaults give a full ring of radius 1 and height 1, area 2π.
		/// </summary>
		private double radius = 1;
		private double height = 1;
		private double angle = 360;

		#endregion 

		#region public constructors

		/// <summary>
		/// Standard constructor without parameters.
		/// </summary>
		public SphereSegment() : base("Segment", "sphere_segment")
		{
			// Update computes area from the fields, so it must run after they are set in every
			// constructor.
			Update();
		}
		/// <summary>
		/// A constructor with four parameters.
		/// </summary>
		/// <param name="name"></param>
		/// <param name="radius"></param>
		/// <param name="height"></param>
		/// <param name="angle"></param>
		public SphereSegment(string name, double radius, double height, double angle) : base(name, "sphere_segment")
		{
			// Fields are assigned before Update so the area matches the arguments.
			this.radius = radius;
			this.height = height;
			this.angle = angle;

			Update();
		}
		/// <summary>
		/// A constructor with six parameters.
		/// </summary>
		/// <param name="name"></param>
		/// <param name="radius"></param>
		/// <param name="height"></param>
		/// <param name="angle"></param>
		/// <param name="row"></param>
		/// <param name="column"></param>
		public SphereSegment(string name, double radius, double height, double angle, int row, int column) : base(name, "sphere_segment")
		{
			this.radius = radius;
			this.height = height;
			this.angle = angle;
			// row and column are base fields; Update does not use them.
			this.row = row;
			this.column = column;
		
			Update();
		}

		#endregion

		#region protected methods

		/// <summary>
		/// The specific update method (sets area) for a sphere segment.
		/// </summary>
		protected override void Update()
		{
			// Zone area 2πrh scaled by angle/360; r=1, h=1, angle=90 gives π/2 ≈ 1.571.
			this.area = 2*Math.PI*radius*height*angle/360;
		}

		/// <summary>
		/// Create the total XML when the base item is saved through a measurement. This method
		/// must be overridden with the specific attributes.
		/// </summary>
		/// <returns>The base item as an XML string.</returns>
		protected override string GetXml()
		{
			XmlDocument document = new XmlDocument();
			// Base XML carries the common attributes; the sphere values are added to its root
			// element.
			document.LoadXml(base.GetXml());

			XmlNode node = document.FirstChild;
			Utility.CreateAttribute(node, "radius", radius, ref document);
			Utility.CreateAttribute(node, "height", height, ref document);
			Utility.CreateAttribute(node, "angle", angle, ref document);

			return document.InnerXml;
		}
		/// <summary>
		/// Sets the XML for this sphere segment.
		/// </summary>
		/// <param name="xml"></param>
		protected override void SetXml(string xml)
		{
			// The base part is read first; the fields set here are used by the area only after
			// Update runs.
			base.SetXml(xml);

			XmlDocument document = new XmlDocument();
			// The radius, height and angle attributes must exist, or reading them throws.
			document.InnerXml = xml;

			XmlNode node = document.FirstChild;
			this.radius = Utility.GetAttributeDouble(node, "radius");
			this.height = Utility.GetAttributeDouble(node, "height");
			this.angle = Utility.GetAttributeDouble(node, "angle");
		}

		#endregion

		#region ISphereSegment implementation

		/// <summary>
		/// Sets/gets the radius 
		/// </summary>
		double ISphereSegment.Radius
		{
			set
			{
				this.radius = value;
				// Every setter calls Update so the area never lags behind the geometry.
				Update();
			}
			get
			{
				return this.radius;
			}
		}

		/// <summary>
		/// Sets/gets the height
		/// </summary>
		double ISphereSegment.Height
		{
			set
			{
				this.height = value;
				Update();
			}
			get
			{
				return this.height;
			}
		}

		/// <summary>
		/// Sets/gets the angle
		/// </summary>
		double ISphereSegment.Angle
		{
			set
			{
				this.angle = value;
				Update();
			}
			get
			{
				return this.angle;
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
				// SetXml leaves the area stale, so Update recomputes it after loading.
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
