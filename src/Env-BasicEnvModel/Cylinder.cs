/*
 * Models a cylinder as a solid that owns one CylinderSurface and keeps that surface's radius and
 * height in step with its own. Every change to radius or height, whether from a property setter,
 * the named constructor or deserialization, ends in Update, which writes both values through the
 * surface's interface so the surface rebuilds its segments. Serialization extends the Solid XML
 * with radius and height attributes.
 */
using System;
using System.Xml;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
	/// --------------------------------------------------------------------
	/// <summary>
	/// This class implements the Cylinder interface, which supports work
	/// with a cylinder object.
	/// </summary>
	[CLSCompliant(false)]
	public class Cylinder : Solid, ICylinder
	{
		#region Private data members
		private CylinderSurface surface = null;
		private double radius = 1;
		private double height = 1;
		#endregion

		#region Spacial area - Contractors

		public Cylinder()
			:
			base("Cylinder", "cylinder")
		{
			// The default surface starts with its own name and default size; the Update that
			// follows overwrites its radius and height with this cylinder's values.
			surface = new CylinderSurface();
			Update();
		}

		public Cylinder(string name, double radius, double height)
			:
			base(name, "cylinder")
		{
			this.radius = radius;
			this.height = height;
			// Passing the name on makes the surface's segment names start with the cylinder's
			// name.
			surface = new CylinderSurface(name, radius, height);
			Update();
		}
		#endregion

		#region Spacial area - Public Members

		protected override void Update()
		{
			// Each assignment below triggers the surface's own Update, so the segments are rebuilt
			// twice per call, the second time with both values current.
			ICylinderSurface surfaceInterface = surface;
			surfaceInterface.Radius = radius;
			surfaceInterface.Height = height;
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
			// The loaded radius and height are pushed to the surface by the Update call at the
			// end.
			base.SetXml(xml);
			XmlDocument xmldoc = new XmlDocument();
			xmldoc.InnerXml = xml;
			XmlNode baseItem = xmldoc.FirstChild;

			radius = Utility.GetAttributeDouble(baseItem, "radius");
			height = Utility.GetAttributeDouble(baseItem, "height");
			Update();
		}
		#endregion


		#region ICylinder Members

		double ICylinder.Radius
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

		double ICylinder.Height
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

		ICylinderSurface ICylinder.Surface
		{
			get
			{
				return surface;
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
			}
		}
		#endregion
	}
}
