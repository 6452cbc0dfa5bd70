/*
 * Holds a grid of rows and columns plus a row and column position, and notifies subscribers
 * through gridChanged when Rows or Columns is set. Subclasses such as Plane and CylinderSurface
 * subscribe in order to rebuild their segments; changes to Row and Column and XML loading raise no
 * notification. The grid values are written to and read from the XML as four integer attributes.
 */
using System;
using System.Xml;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
	/// --------------------------------------------------------------------
	/// <summary>
	/// This class implements the ISurfaceGrid interface, which supports work
	/// with a mesaured surface grid.
	/// </summary>
	[CLSCompliant(false)]
	public class SurfaceGrid : BaseItem, ISurfaceGrid
	{
		#region Public structures, enums and delegates
		public delegate void SurfaceGridChangedEventHandler();
		#endregion

		#region Private events
		private SurfaceGridChangedEventHandler gridChangedEvent;
		#endregion

		#region Public events
		public event SurfaceGridChangedEventHandler gridChanged
		{
			// The synchronized accessors lock on the instance, so concurrent subscribe and
			// unsubscribe calls on one grid do not interleave.
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add
			{
				gridChangedEvent += value;
			}

			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{
				gridChangedEvent -= value;
			}
		}
		#endregion

		#region Private methods
		private void CheckValue(string name, int value)
		{
			// Zero and negative counts are rejected before assignment, so a failed set leaves the
			// previous value in place.
			if (value < 1)
			{
				throw new Exception(name + " must be greater than 0!");
			}
		}
		#endregion

		#region Protected data members
		protected int rows = 1;
		protected int columns = 1;
		protected int row = 0;
		protected int column = 0;
		/// <summary>
		/// Size is set by subclasses when they rebuild; the Size property computes rows times
		/// columns directly instead.
		/// </summary>
		protected int size = 1;
		#endregion

		public SurfaceGrid()
		{
		}

		public SurfaceGrid(string name, string type)
			:
			base(name, type)
		{
		}

		#region Surface grid events

		protected virtual void GridChanged()
		{
			// Does nothing when no handler is subscribed.
			if (gridChangedEvent != null)
			{
				gridChangedEvent();
			}
		}

		#endregion

		#region Public Members

		protected override void Update()
		{
			base.Update();
		}

		#endregion

		#region Spacial area - Serialization

		protected override string GetXml()
		{
			XmlDocument xmldoc = new XmlDocument();
			xmldoc.LoadXml(base.GetXml());
			XmlNode baseItem = xmldoc.FirstChild;

			Utility.CreateAttribute(baseItem, "rows", rows, ref xmldoc);
			Utility.CreateAttribute(baseItem, "columns", columns, ref xmldoc);
			Utility.CreateAttribute(baseItem, "row", row, ref xmldoc);
			Utility.CreateAttribute(baseItem, "column", column, ref xmldoc);

			return xmldoc.InnerXml;
		}

		protected override void SetXml(string xml)
		{
			base.SetXml(xml);
			XmlDocument xmldoc = new XmlDocument();
			xmldoc.InnerXml = xml;
			XmlNode baseItem = xmldoc.FirstChild;

			// Values are loaded without the range check and without raising gridChanged; the
			// Update in the Xml setter is what brings dependents in step.
			rows = Utility.GetAttributeInt(baseItem, "rows");
			columns = Utility.GetAttributeInt(baseItem, "columns");
			row = Utility.GetAttributeInt(baseItem, "row");
			column = Utility.GetAttributeInt(baseItem, "column");
		}
		#endregion

		#region ISurfaceGrid Members

		int ISurfaceGrid.Rows
		{
			get
			{
				return rows;
			}
			set
			{
				// Setting Rows to 3 stores 3 and fires gridChanged, which in a Plane rebuilds the
				// segments; setting 0 throws and changes nothing.
				CheckValue("rows", value);
				rows = value;
				GridChanged();
			}
		}

		int ISurfaceGrid.Columns
		{
			get
			{
				return columns;
			}
			set
			{
				CheckValue("columns", value);
				columns = value;
				GridChanged();
			}
		}

		int ISurfaceGrid.Row
		{
			get
			{
				return row;
			}
			set
			{
				row = value;
			}
		}

		int ISurfaceGrid.Column
		{
			get
			{
				return column;
			}
			set
			{
				column = value;
			}
		}

		int ISurfaceGrid.Size
		{
			get
			{
				return rows * columns;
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
