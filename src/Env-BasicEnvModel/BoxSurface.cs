using System;
using System.Xml;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    /// --------------------------------------------------------------------
    /// <summary>
    /// This class implements the BoxSurface interface, which supports work
    /// with a plane segmented and measured as part of a box geometry
    /// </summary>
    [CLSCompliant(false)]
    public class BoxSurface : Plane, IBoxSurface
    {
        #region Private data members
        /// <summary>
        /// The face this surface plays on its box; set once in the constructor.
        /// </summary>
        private BoxSurfaceType boxSurfaceType;
        #endregion
        #region Spacial area - Contractors

        public BoxSurface(BoxSurfaceType boxSurfaceType)
            :
            base()
        {
            // The face type is stored before Update runs so it is in place for the first layout.
            this.boxSurfaceType = boxSurfaceType;
            // Overrides the type the Plane constructor set, so this surface is written out as a
            // box surface.
            type = "box_surface";
            // Lays out the segment grid for the default size; the owning box resizes it later.
            Update();

        }
        #endregion
        #region Spacial area - Public Members

        /// --------------------------------------------------------------------
        /// <summary>
        /// This is called to update the box surface
        /// </summary>
        public void UpdateBoxSurface()
        {
            // Lets the owning box rebuild this face's segments when its grid changes, since Update
            // itself is protected.
            base.Update();

        }

        /// --------------------------------------------------------------------
        /// <summary>
        /// This is called to Update properties and fields within a surface
        /// </summary>
        protected override void  Update()
        {
            base.Update();

        }

        #endregion
        #region Spacial area - Serialization

        /// --------------------------------------------------------------------
        /// <summary>
        /// This method serializes this instance of a box surface to an XML string.
        /// </summary>
        /// <returns>the surface serialized to an XML string.</returns>
        protected override string GetXml()
        {
            XmlDocument xmldoc = new XmlDocument();
            // Starts from the plane's XML so width, height and segments are kept; nothing is added
            // for the face type.
            xmldoc.LoadXml(base.GetXml());
            XmlNode baseItem = xmldoc.FirstChild;
            return xmldoc.InnerXml;

        }

        /// --------------------------------------------------------------------
        /// <summary>
        /// This method deserializes an instance of a box surface from an XML string.
        /// </summary>
        /// <param name="xml">the XML string to deserialize.</param>
        protected override void SetXml(string xml)
        {
            XmlDocument xmldoc = new XmlDocument();
            xmldoc.InnerXml = xml;
            XmlNode surface = xmldoc.FirstChild;
            // All the state read back comes from the plane's SetXml.
            base.SetXml(xml);

        }

        #endregion

    }
}
