/*
 * Draws the logging overview from a single parameter whose value is a short array. Every
 * constructor creates the CppLoggingOverview on the parent and names parameter 0 LoggingOverview.
 * The XML constructor may then move the control and rename the parameter, and Initialize rebinds
 * it to another model, position and parameter. UpdateValue either draws the array or resets the
 * drawing.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Xml;
using PRIROLOR.BasicEnv.Presentation;
using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// Panel controller of the logging overview: the maximum/minimum pairs of the whole logging
	/// (parameter "LoggingOverview", a short[] drawn by CppLoggingOverview). Built from a
	/// LoggingOverview element of a view, or in code by the viewer, which binds it with Initialize.
	/// </summary>
	public class LoggingOverviewController : ParameterController
	{
		private const string OverviewParameterName = "LoggingOverview";
		private CppLoggingOverview overview;
		/// <summary>
		/// True once Initialize has connected, so a second Initialize disconnects the first binding
		/// before making a new one.
		/// </summary>
		private bool connected;

		public LoggingOverviewController(IModel model, CppControl parent, DynamicForm form, ArrayList parameterGroups,
			ArrayList selectionCollections, BKXmlTextReader xmlReader)
			: base(model, parent, form)
		{
			this.parameterGroups = parameterGroups;
			this.selectionCollections = selectionCollections;
			CreateOverview(parent);
			ParseObject(xmlReader, "LoggingOverview");
		}

		public LoggingOverviewController(IModel model, CppControl parent, DynamicForm form)
			: base(model, parent, form)
		{
			CreateOverview(parent);
		}

		/// <summary>
		/// The application controller is not used; the call goes to the plain constructor.
		/// </summary>
		public LoggingOverviewController(IModel model, CppControl parent, DynamicForm form, ApplicationController applicationController)
			: this(model, parent, form)
		{
		}

		private void CreateOverview(CppControl parent)
		{
			overview = new CppLoggingOverview(parent);
			overview.ElementClass = ElementClass.LoggingOverview;
			overview.Size = new Size(parent.Width, 3 * CppControlStyle.LineHeight);
			parent.CppControls.Add(overview);
			parameterNames = new string[1];
			parameters = new IParameter[1];
			parameterNames[0] = OverviewParameterName;
		}

		/// <summary>
		/// Binds the overview to a parameter of the given model (the viewer's model of a project)
		/// and places it at column, row.
		/// </summary>
		internal void Initialize(IModel model, int column, int row, IParameter parameter)
		{
			if (connected)
			{
				Disconnect();
				connected = false;
			}
			this.model = model;
			overview.Column = column;
			overview.Row = row;
			// The position is relative to the parent's grid cell: column 5 with a parent at column
			// 2 gives x = 3 column widths, and rows work the same way in line heights.
			overview.Location = new Point(CppControlStyle.ColumnWidth * (column - ((CppControl)parent).Column),
				CppControlStyle.LineHeight * (row - ((CppControl)parent).Row));
			// A null parameter falls back to the default name, which is then looked up in the new
			// model.
			parameterNames[0] = parameter != null ? parameter.Name : OverviewParameterName;
			Connect();
			connected = true;
		}

		public override void UpdateValue(int index)
		{
			if (index != 0)
				return;
			IParameter parameter = parameters[0];
			// Undefined values, other types and arrays shorter than 4 all clear the drawing; an
			// array of 4 or more elements is drawn as it is.
			if (parameter == null || parameter.Undefined || !(parameter.Value is short[]) || ((short[])parameter.Value).Length < 4)
			{
				overview.Reset();
				return;
			}
			overview.Draw((short[])parameter.Value);
		}

		protected override void ParseElement(BKXmlTextReader xmlReader)
		{
			string tagName = xmlReader.Name;
			switch (tagName)
			{
				case "Location":
					xmlReader.Read();
					if (xmlReader.NodeType == XmlNodeType.Text)
						ParseLocation(xmlReader.Value, overview, parent);
					break;
				case "Parameter":
					xmlReader.Read();
					if (xmlReader.NodeType == XmlNodeType.Text)
						parameterNames[0] = xmlReader.Value;
					break;
				default:
					DiscardTag(xmlReader, tagName);
					break;
			}
		}

		public override void BKXmlSerialize(XmlTextWriter xmlTextWriter)
		{
			xmlTextWriter.WriteStartElement("LoggingOverview");
			xmlTextWriter.WriteElementString("Location", overview.Column.ToString() + "," + overview.Row.ToString());
			xmlTextWriter.WriteElementString("Parameter", parameterNames[0]);
			xmlTextWriter.WriteEndElement();
		}

		protected override void Dispose(bool disposing)
		{
			if (!disposed)
			{
				try
				{
					// Removes the overview from the parent that CreateOverview added it to, then
					// disposes it.
					if (disposing)
					{
						((CppControl)parent).CppControls.Remove(overview);
						overview.Dispose();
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
