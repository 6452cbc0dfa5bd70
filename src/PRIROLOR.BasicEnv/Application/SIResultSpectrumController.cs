/*
 * Drives a spectrum view holding two nested graph controllers, reads its Location from a Spectrum
 * element, and reacts to a DecimalPoint parameter by setting the spectrum's separator. Initialize
 * sets up the base spectrum and then re-points graphs 0 and 1 at the given model and parameter
 * groups. Those graphs are disconnected there if needed but are not reconnected. Disconnect
 * releases parameter slot 0 and then each graph, while ReConnect reconnects only the graphs. The
 * nested graph controller overrides naming, value updates, parameter connection and serialization
 * with empty bodies and discards all of its XML child elements.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using System.Collections;
using System.Resources;
using PRIROLOR.Platform.Utility;
using PRIROLOR.BasicEnv.DataDescriptors;
using PRIROLOR.BasicEnv.Presentation;

namespace PRIROLOR.BasicEnv.Application
{
    public class SIResultSpectrumController : BaseSpectrumController
	{
		/// <summary>
		/// Own disposal flag, kept apart from the base class and set only after the base Dispose
		/// has run.
		/// </summary>
		private bool SIResultSpectrumControllerDisposed;

		#region Public methods

		public SIResultSpectrumController(IModel model, CppControl parent, DynamicForm form, ArrayList parameterGroups, ArrayList selectionCollections, bool fixedBB, bool smileys, bool valueEdit, bool xAxisSelectable, BKXmlTextReader xmlReader)
			: base(model, parent, form, parameterGroups, selectionCollections, fixedBB, smileys, valueEdit, xAxisSelectable)
		{
			ParseObject(xmlReader, "Spectrum");
		}

		public SIResultSpectrumController(IModel model, CppControl parent, DynamicForm form, bool fixedBB, bool smileys, bool valueEdit)
			: base(model, parent, form, fixedBB, smileys, valueEdit)
		{
		}

		internal void Initialize(IModel model, int column, int row, int noOfDecimals)
		{
			// Null is passed for the last two base arguments. Graphs 0 and 1 must exist and be
			// SIResultGraphController instances, or the index or the cast throws.
			Initialize(model, column, row, noOfDecimals, parameterGroups, selectionCollections, null, null);
			((SIResultGraphController) graphs[0]).Initialize(model, parameterGroups, 0);
			((SIResultGraphController) graphs[1]).Initialize(model, parameterGroups, 1);
		}
		#endregion public methods

		#region Protected methods
		protected override void Dispose(bool disposing)
		{
			if (!SIResultSpectrumControllerDisposed)
			{
				try
				{
					lock(this)
					{
					}
				}
				finally
				{
					//Call base class
					base.Dispose(disposing);

					// Set inside finally, after base.Dispose, so a second call skips both the lock
					// and the base Dispose.
					SIResultSpectrumControllerDisposed = true;
				}
			}
		}

		public override void BKXmlSerialize(System.Xml.XmlTextWriter xmlTextWriter)
		{
			xmlTextWriter.WriteStartElement("Spectrum");

			xmlTextWriter.WriteStartElement("Location");
			// A fixed location "0,4" is written, not the one parsed from the XML.
			xmlTextWriter.WriteString(0.ToString()+ "," + 4.ToString());
			xmlTextWriter.WriteEndElement();

			xmlTextWriter.WriteEndElement();
		}
		protected override void ParseElement(BKXmlTextReader xmlReader)
		{
			string name = xmlReader.Name;
			switch(name)
			{
				case "Location":
					xmlReader.Read();
					if (xmlReader.NodeType == XmlNodeType.Text)
					{
						string locStr = xmlReader.Value;						
						// The Location text goes to the base ParseLocation together with the
						// spectrum view and parent control; any other child element is discarded.
						ParseLocation(locStr, this.spectrum, this.parent);
					}
					break;

				default:
					DiscardTag(xmlReader, name);
					break;
			}
		}

		protected override void SelectedItem(bool ok)
		{
			// Selection is always reported for slot 0.
			SelectedItem(ok, 0);
		}

		#endregion Protected methods

		#region Public methods
		public override void Disconnect()
		{
			// Slot 0 is disconnected first, then each graph in list order.
			Disconnect(new int[] { 0 });
			for(int i = 0; i < graphs.Count; i++)
			{
				((SIResultGraphController) graphs[i]).Disconnect();
			}
		}

		public override void ReConnect()
		{
			// Only the graphs are reconnected; base ReConnect is not called here.
			for(int i = 0; i < graphs.Count; i++)
			{
				((SIResultGraphController) graphs[i]).ReConnect();
			}
		}

		public override void UpdateValue(int index)
		{
			IParameter parameter = parameters[index];
			if (parameter == null) return;

			try
			{
				switch (parameter.Name)
				{
					case "DecimalPoint":
						// An undefined DecimalPoint leaves the current separator as it is; other
						// parameter names fall through with no effect.
						if ( !parameter.Undefined )
							spectrum.Separator = parameter.ValueString;
						break;
				}
			}
			catch
			{
				// Any exception from the update is traced with the parameter name. Development
				// builds then throw InvalidOperationException, and other builds carry on.
				string msg = "SIResultSpectrumController.UpdateValue: Parameter "
					+ parameter.Name;
				DebugTraces.DebugPrint.Trace(msg, true);
				if (isDevelopmentBuild)
					throw new InvalidOperationException(msg);
			}
		}
		#endregion Public methods

		#region SIResultGraphController
		protected class SIResultGraphController : BaseGraphController
		{
			#region Public methods

			public SIResultGraphController(IModel model, Object parent, DynamicForm form, ArrayList parameterGroups, ArrayList selectionCollections, BKXmlTextReader xmlReader, CppSpectrumView spectrum, int graphNumber)
				: base(model, parent, form, parameterGroups, selectionCollections, xmlReader, spectrum, graphNumber)
			{
			}
			public SIResultGraphController(IModel model, Object parent, DynamicForm form, CppSpectrumView spectrum, int graphNumber)
				: base(model, parent, form, spectrum, graphNumber)
			{
			}

			#endregion public methods

			#region Protected methods

			internal void Initialize(IModel model, ArrayList parameterGroups, int graphNumber)
			{
				// A connected graph is disconnected before its model and parameter groups are
				// replaced. It is left disconnected, so connecting again is up to the caller.
				if (this.connected)
				{
					Disconnect(); 
					this.connected = false;	
				}
				this.model = model;
				this.parameterGroups = parameterGroups;
			}

			protected override void Dispose(bool disposing)
			{
				if (!this.disposed)
				{
					try
					{
						lock(this)
						{
						}
					}
					finally
					{
						//Call base class
						base.Dispose(disposing);
					}
				}
			}

			/// <summary>
			/// Empty override: no parameters are connected through this step for these graphs.
			/// </summary>
			protected override void ConnectAllParameters(string parameter)
			{
			}


			public void ReDraw()
			{
				if (this.parameters != null)
				{
					// Calls UpdateValue for each non-null slot; a null parameters array makes this
					// do nothing.
					for(int i = 0; i < this.parameters.Length; i++)
					{
						if (this.parameters[i] != null)
						{
							this.UpdateValue(i);
						}
					}
				}
			}
			
			public override void UpdateName(int index)
			{
			}

			public override void UpdateValue(int index)
			{
			}

			protected override void ParseElement(BKXmlTextReader xmlReader)
			{
				string name = xmlReader.Name;
				switch(name)
				{
					default:
						DiscardTag(xmlReader, name);
						break;
				}
			}

			public override void BKXmlSerialize(System.Xml.XmlTextWriter xmlTextWriter)
			{
			}

			#endregion Protected methods
		}
		#endregion SIResultGraphController
	}
}
