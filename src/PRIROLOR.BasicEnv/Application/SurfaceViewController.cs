using System;
using System.Collections;
using System.Drawing;
using System.Xml;
using PRIROLOR.BasicEnv.Presentation;
using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// A sound intensity surface: the grid of segments (Rows x Columns of the setup) under the SI
	/// tool bar. The value of the parameter chosen in the tool bar is shown in the segment under
	/// the grid cursor; clicking a segment moves the grid cursor there.
	/// </summary>
	public class SurfaceViewController : SIViewController
	{
		protected CppSurfaceView surface;
		protected ViewController viewController;
		protected string elementName;

		public SurfaceViewController(IModel model, CppControl parent, DynamicForm form, ViewController viewController,
			ArrayList selectionCollections, BKXmlTextReader xmlReader, string name, string elementName)
			: base(model, parent, form, lastIndexSIViewController + 1, name)
		{
			this.viewController = viewController;
			this.selectionCollections = selectionCollections;
			this.elementName = elementName;

			surface = new CppSurfaceView(parent);
			surface.ElementClass = ElementClass.Surface;
			surface.Location = new Point(0, CppControlStyle.LineHeight);
			surface.Size = new Size(parent.Width, 10 * CppControlStyle.LineHeight);
			surface.Row = 4;
			surface.Column = 0;
			parent.CppControls.Add(surface);
			surface.SegmentClicked += new CppSurfaceView.OnSegmentClicked(surface_SegmentClicked);

			if (xmlReader != null)
				ParseObject(xmlReader, elementName);
			DefineGrid();
		}

		/// <summary>
		/// Lays the grid out from the setup: the surface size and its rows and columns.
		/// </summary>
		protected void DefineGrid()
		{
			IParameter rows = model.SetupParameters["Rows"];
			IParameter columns = model.SetupParameters["Columns"];
			IParameter width = model.SetupParameters["SurfaceWidth"];
			IParameter height = model.SetupParameters["SurfaceHeight"];
			if (rows == null || columns == null)
				return;
			float w = width != null ? Convert.ToSingle(width.Value) : 1f;
			float h = height != null ? Convert.ToSingle(height.Value) : 1f;
			surface.DefineGrid(w, columns.ValueInt32, h, rows.ValueInt32);
		}

		private void surface_SegmentClicked(int cursorPos, int x, int y)
		{
			IParameter gridCursor = model.SetupParameters["GridCursor"];
			if (gridCursor != null)
				form.Dispatcher.PutParameter(gridCursor, cursorPos);
		}

		/// <summary>
		/// The displayed value goes into the segment under the grid cursor as well.
		/// </summary>
		protected override void FinishUpdateDisplayedValue(short currentCursorValue)
		{
			int cursor = 0;
			surface.GetGridCursor(ref cursor);
			string text = currentCursorValue == unchecked((short)0x8000) ? undefValueText
				: (currentCursorValue / 100.0).ToString("f1");
			surface.SetMeasurementValue(cursor, text, CppExternal.StatusCategory.none);
		}

		protected override void ParseElement(BKXmlTextReader xmlReader)
		{
			string tagName = xmlReader.Name;
			switch (tagName)
			{
				case "Location":
					xmlReader.Read();
					if (xmlReader.NodeType == XmlNodeType.Text)
						ParseLocation(xmlReader.Value, surface, parent);
					break;
				default:
					DiscardTag(xmlReader, tagName);
					break;
			}
		}

		public override void BKXmlSerialize(XmlTextWriter xmlTextWriter)
		{
			xmlTextWriter.WriteStartElement(elementName);
			xmlTextWriter.WriteElementString("Location", surface.Column.ToString() + "," + surface.Row.ToString());
			xmlTextWriter.WriteEndElement();
		}

		protected override void Dispose(bool disposing)
		{
			if (!disposed)
			{
				try
				{
					if (disposing)
					{
						surface.SegmentClicked -= new CppSurfaceView.OnSegmentClicked(surface_SegmentClicked);
						((CppControl)parent).CppControls.Remove(surface);
						surface.Dispose();
					}
				}
				finally
				{
					base.Dispose(disposing);
				}
			}
		}
	}
}
