using System;
using System.Xml;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
	/// <summary>
	/// Summary description for Sphere.
	/// </summary>
	[CLSCompliant(false)]
	public class Sphere : Solid, ISphere
	{
		#region private declarations

		/// <summary>
		/// The surface receives this radius through Update, so both always hold the same value.
		/// </summary>
		private SphereSurface surface;
		private double radius = 1;

		#endregion 

		#region public constructors

		/// <summary>
		/// Standard constructor without parameters.
		/// </summary>
		public Sphere() : base("Sphere", "sphere")
		{
			// The surface is created before Update, because Update writes to it.
			surface = new SphereSurface();

			Update();
		}
		/// <summary>
		/// Constructor with two parameters.
		/// </summary>
		/// <param name="name"></param>
		/// <param name="radius"></param>
		public Sphere(string name, double radius) : base(name, "sphere")
		{
			this.radius = radius;
			// The surface gets the same name as the sphere.
			surface = new SphereSurface(name, radius);

			Update();
		}

		#endregion

		#region protected methods

		/// <summary>
		/// The specific update method for a sphere.
		/// </summary>
		protected override void Update()
		{
			// pass the radius down to the sphere surface
			((ISphereSurface)surface).Radius = radius;
		}

		/// <summary>
		/// Create the total XML when the base item is saved through a measurement. This method
		/// must be overridden with the specific attributes.
		/// </summary>
		/// <returns>The base item as an XML string.</returns>
		protected override string GetXml()
		{
			XmlDocument document = new XmlDocument();
			document.LoadXml(base.GetXml());

			XmlNode node = document.FirstChild;
			Utility.CreateAttribute(node, "radius", radius, ref document);

			return document.InnerXml;
		}
		/// <summary>
		/// Sets the XML for this sphere.
		/// </summary>
		/// <param name="xml"></param>
		protected override void SetXml(string xml)
		{
			base.SetXml(xml);

			XmlDocument document = new XmlDocument();
			document.InnerXml = xml;

			XmlNode node = document.FirstChild;
			// The loaded radius is pushed to the surface by the Update call at the end.
			this.radius = Utility.GetAttributeDouble(node, "radius");
			Update();
		}

		#endregion

		#region ISphere Implementation

		/// <summary>
		/// Sets/gets the radius of the sphere surface.
		/// </summary>
		double ISphere.Radius
		{
			set
			{
				this.radius = value;
				// Update copies the new radius to the surface.
				Update();
			}
			get
			{
				return this.radius;
			}
		}

		/// <summary>
		/// Reference to the surface of the sphere.
		/// </summary>
		ISphereSurface ISphere.Surface
		{
			get
			{
				return this.surface;
			}
		}

		#endregion	
	
		#region Implementation IBaseItem

		/// <summary>
		/// Sets or gets the XML that represents this base item.
		/// </summary>
		string IBaseItem.Xml
		{
			set
			{
				// SetXml ends with Update, so the surface takes the loaded radius.
				SetXml(value);
			}
			get
			{
				return this.GetXml();
			}
		}
		#endregion
	}
}
