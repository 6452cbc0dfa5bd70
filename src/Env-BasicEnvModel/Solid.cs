/*
 * Base for shapes with volume, adding a surface area value that subclasses compute in their own
 * Update and that is written to and read from the XML as the area attribute.
 */
using System;
using System.Xml;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
	/// --------------------------------------------------------------------
	/// <summary>
	/// This class implements the ISolid interface, which supports work
	/// with a shape that has volume.
	/// </summary>
	[CLSCompliant(false)]
	public class Solid : BaseItem, ISolid
	{
		#region Protected data members
		protected double surfaceArea = 0;
		#endregion

		#region Spacial area - Contractors

		public Solid()
			:
			base("Solid", "solid")
		{
		}

		public Solid(string name, string type)
			:
			base(name, type)
		{
		}
		#endregion

		#region Spacial area - Public Members

		/// <summary>
		/// There is nothing to compute here; subclasses such as Box override this and set
		/// surfaceArea there.
		/// </summary>
		protected override void Update()
		{
		}

		#endregion

		#region Spacial area - Serialization

		protected override string GetXml()
		{
			XmlDocument xmldoc = new XmlDocument();
			xmldoc.LoadXml(base.GetXml());
			XmlNode baseItem = xmldoc.FirstChild;

			Utility.CreateAttribute(baseItem, "area", surfaceArea, ref xmldoc);

			return xmldoc.InnerXml;
		}

		protected override void SetXml(string xml)
		{
			XmlDocument xmldoc = new XmlDocument();
			xmldoc.InnerXml = xml;
			XmlNode baseItem = xmldoc.FirstChild;

			// The stored area is taken as it is; the Xml setter's Update then runs and, in a
			// subclass that recomputes area, replaces it.
			surfaceArea = Utility.GetAttributeDouble(baseItem, "area");
			base.SetXml(xml);
		}
		#endregion

		#region ISolid Members

		double ISolid.SurfaceArea
		{
			get
			{
				return surfaceArea;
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
