using System;
using System.Xml;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
	/// --------------------------------------------------------------------
	/// <summary>
	/// This class implements the Box interface, which supports work
	/// with a parallelepiped object.
	/// </summary>
	[CLSCompliant(false)]
	public class Box : Solid, IBox
	{
		#region Private data members
        /// <summary>
        /// The five faces are created in Setup and never replaced, so the null checks in the face
        /// getters never fire after construction.
        /// </summary>
        protected BoxSurface front = null;
        protected BoxSurface back = null;
        protected BoxSurface left = null;
        protected BoxSurface right = null;
        protected BoxSurface top = null;
        /// <summary>
        /// Width is shared by front, back and top; depth by left, right and top; height by the four
        /// sides.
        /// </summary>
        private double width = 1;
        private double height = 1;
        private double depth = 1;
		#endregion

		#region Spacial area - Contractors

		public Box()
			:
			base("Box", "box")
		{
			Setup();
		}

		public Box(string name)
			:
			base (name, "box")
		{
			Setup();
		}

		/// <summary>
		/// Shared by both constructors so each box owns its own five faces with handlers attached.
		/// </summary>
		private void Setup()
		{
            front = new BoxSurface(BoxSurfaceType.Front);
            back = new BoxSurface(BoxSurfaceType.Back);
            left = new BoxSurface(BoxSurfaceType.Left);
            right = new BoxSurface(BoxSurfaceType.Right);
            top = new BoxSurface(BoxSurfaceType.Top);

            // Each face rebuilds its own segments when its rows or columns change; the box area is
            // not recalculated here, which is fine as long as only the segment split changes and
            // not the face size.
            front.gridChanged += new SurfaceGrid.SurfaceGridChangedEventHandler(front_gridChanged);
            back.gridChanged += new SurfaceGrid.SurfaceGridChangedEventHandler(back_gridChanged);
            left.gridChanged += new SurfaceGrid.SurfaceGridChangedEventHandler(left_gridChanged);
            right.gridChanged += new SurfaceGrid.SurfaceGridChangedEventHandler(right_gridChanged);
            top.gridChanged += new SurfaceGrid.SurfaceGridChangedEventHandler(top_gridChanged);
            // Must run after the faces exist, since Update writes through them.
            Update();
		}

		#endregion

		#region Spacial area - Grid events

        /// <summary>
        /// Called by the front face's grid event after its rows or columns are set.
        /// </summary>
        protected void front_gridChanged()
        {
            front.UpdateBoxSurface();
        }

        protected void back_gridChanged()
        {
            back.UpdateBoxSurface();
        }

        protected void left_gridChanged()
        {
            left.UpdateBoxSurface();
        }

        protected void right_gridChanged()
        {
            right.UpdateBoxSurface();
        }

        protected void top_gridChanged()
        {
            top.UpdateBoxSurface();

        }

		#endregion
		#region Spacial area - Public Members

		/// <summary>
		/// Pushes the box size onto each face, then sums the five face areas. For a 2 x 3 x 4 box
		/// (width x height x depth) this gives 6 + 6 + 12 + 12 + 8 = 44. There is no bottom face,
		/// so the sum covers five faces, not six.
		/// </summary>
		protected override void Update()
		{
            IBoxSurface frontInterface = front;
            IBoxSurface backInterface = back;
            IBoxSurface leftInterface = left;
            IBoxSurface rightInterface = right;
            IBoxSurface topInterface = top;

            // Face names follow the box name, so renaming the box and calling Update renames the
            // faces.
            frontInterface.Name = name + " Front";
            frontInterface.Width = width;
			frontInterface.Height = height;

			backInterface.Name = name + " Back";
            backInterface.Width = width;
			backInterface.Height = height;

			leftInterface.Name = name + " Left";
            leftInterface.Width = depth;
			leftInterface.Height = height;

			rightInterface.Name = name + " Right";
            rightInterface.Width = depth;
			rightInterface.Height = height;

			topInterface.Name = name + " Top";
            topInterface.Width = width;
			topInterface.Height = depth;

			// Face areas are read after every face is resized, so the total always matches the
			// current width, height and depth.
			surfaceArea = frontInterface.Area + backInterface.Area +
				leftInterface.Area + rightInterface.Area + topInterface.Area;

		}

		#endregion

		#region Spacial area - Serialization

		protected override string GetXml()
		{
			// Sets the element name used by the base serializer for this box.
			tag = "Box";
			XmlDocument xmldoc = new XmlDocument();
			xmldoc.LoadXml(base.GetXml());
			XmlNode box = xmldoc.FirstChild;

			// Area is written again here on top of what Solid already writes for the same value.
			Utility.CreateAttribute(box, "area", surfaceArea, ref xmldoc);
			Utility.CreateAttribute(box, "width", width, ref xmldoc);
			Utility.CreateAttribute(box, "height", height, ref xmldoc);
			Utility.CreateAttribute(box, "depth", depth, ref xmldoc);

			string xmlString = "";
            IBoxSurface frontSurface = front;
            xmlString += frontSurface.Xml;
            IBoxSurface backSurface = back;
            xmlString += backSurface.Xml;
            IBoxSurface leftSurface = left;
            xmlString += leftSurface.Xml;
            IBoxSurface rightSurface = right;
            xmlString += rightSurface.Xml; ;
            IBoxSurface topSurface = top;
            xmlString += topSurface.Xml;
			// Replacing the inner XML with the face XML drops any child nodes the base XML had put
			// in.
			box.InnerXml = xmlString;
			return xmldoc.InnerXml;
		}

		protected override void SetXml(string xml)
		{
			// Only the box attributes are read back; face XML in the string is ignored, and the
			// faces are rebuilt from the size when Update runs.
			base.SetXml(xml);
			XmlDocument xmldoc = new XmlDocument();
			xmldoc.InnerXml = xml;
			XmlNode box = xmldoc.FirstChild;

			// The stored area is read back but is recalculated from the faces by the Update that
			// follows in the Xml setter.
			surfaceArea = Utility.GetAttributeDouble(box, "area");
			width = Utility.GetAttributeDouble(box, "width");
			height = Utility.GetAttributeDouble(box, "height");
			depth = Utility.GetAttributeDouble(box, "depth");
		}
		#endregion

		#region IBox Members

		double IBox.Width
		{
			get
			{
				return width;
			}
			set
			{
				// Every size change redoes the layout of all five faces.
				width = value;
				Update();
			}
		}

		double IBox.Height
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

		double IBox.Depth
		{
			get
			{
				return depth;
			}
			set
			{
				depth = value;
				Update();
			}
		}

		/// --------------------------------------------------------------------
		/// <summary>
		/// This property supports obtaining an object reference that
		/// provides some level of machine independance in providing access
		/// to the front surface.
		/// </summary>
		/// <value>The front surface.</value>
		/// <remarks>
		/// The classes that use the interface do not need to know about the
		/// actual surface implementation
		/// </remarks>
		IBoxSurface IBox.Front
		{
			get
			{
                if (front == null)
                    return null;
                else
                    return front;
			}
		}

		/// --------------------------------------------------------------------
		/// <summary>
		/// This property supports obtaining an object reference that
		/// provides some level of machine independance in providing access
		/// to the back surface.
		/// </summary>
		/// <value>The back surface.</value>
		/// <remarks>
		/// The classes that use the interface do not need to know about the
		/// actual surface implementation
		/// </remarks>
		IBoxSurface IBox.Back
		{
			get
			{
                if (back == null)
                    return null;
                else
                    return back;
			}
		}

		/// --------------------------------------------------------------------
		/// <summary>
		/// This property supports obtaining an object reference that
		/// provides some level of machine independance in providing access
		/// to the left surface.
		/// </summary>
		/// <value>The left surface.</value>
		/// <remarks>
		/// The classes that use the interface do not need to know about the
		/// actual surface implementation
		/// </remarks>
		IBoxSurface IBox.Left
		{
			get
			{
                if (left == null)
                    return null;
                else
                    return left;
			}
		}

		/// --------------------------------------------------------------------
		/// <summary>
		/// This property supports obtaining an object reference that
		/// provides some level of machine independance in providing access
		/// to the right surface.
		/// </summary>
		/// <value>The right surface.</value>
		/// <remarks>
		/// The classes that use the interface do not need to know about the
		/// actual surface implementation
		/// </remarks>
		IBoxSurface IBox.Right
		{
			get
			{
                if (right == null)
                    return null;
                else
                    return right;

			}
		}

		/// --------------------------------------------------------------------
		/// <summary>
		/// This property supports obtaining an object reference that
		/// provides some level of machine independance in providing access
		/// to the top surface.
		/// </summary>
		/// <value>The top surface.</value>
		/// <remarks>
		/// The classes that use the interface do not need to know about the
		/// actual surface implementation
		/// </remarks>
		IBoxSurface IBox.Top
		{
			get
			{
                if (top == null)
                    return null;
                else
                    return top;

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
				// Update after SetXml resizes the faces to the loaded width, height and depth.
				Update();
			}
		}
		#endregion
	}
}
