/*
 * Builds a view from a View XML element whose ValuePanel children become ValuePanelController
 * objects on the view panel, and writes the same structure back. Beyond these child controllers
 * the view keeps no state of its own. Connection calls, page entry and exit, and disposal are
 * forwarded to the children, with Connect running the base first and Disconnect running the
 * children first. OnEnter reconnects the children and OnExit deconnects them.
 */
using System.Windows.Forms;
using System.Reflection;
using System.Xml;
using System.Drawing;
using System.Collections;
using PRIROLOR.BasicEnv.Presentation;
using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Application
{
    public class NMTDataStatusViewController : ViewController {
        #region public methods

		/// <summary>
		/// Constructor
		/// </summary>
		public NMTDataStatusViewController(IModel model, DynamicForm parent, BKXmlTextReader xmlReader, ArrayList parameterGroups) : base(model, parent) {
            // Stored before ParseObject because each parsed ValuePanel element passes these groups
            // to its controller.
            this.parameterGroups = parameterGroups;
            theViewPanel.HeightWidth(220, parent.Width);
			theViewPanel.Location = new System.Drawing.Point(0, 60);
			theViewPanel.Row = 3;
			theViewPanel.Column=0;
            switch (model.InstrumentType) {
                case InstrumentTypes.Type2270:
                    LocalHelp = "Help2270.NMT.DataStatus";
                    break;
                case InstrumentTypes.Type2250:
                    LocalHelp = "Help.NMT.DataStatus";
                    break;
                case InstrumentTypes.Type2250Light:
                    LocalHelp = "HelpLight.NMT.DataStatus";
                    break;
            }

			// Reads the View element; ParseElement fills LocalName, Name and the child
			// controllers.
			this.ParseObject(xmlReader, "View");

			InitActiveElementManager();
			activeElementManager.ForceActive(form.TitlePanel.TitleLabel);	
		    Controller.viewName="";
		}

		public override bool Visible {
			get {
				return base.Visible;
			}
            // Sets the field and the view panel directly instead of going through the base setter.
            set {
                visible = value;
                theViewPanel.Visible = value;
            }
		}
		/// <summary>
		/// Conncet
		/// </summary>
        public override void Connect() {
            // The base connects before the children, and Disconnect reverses this order.
            base.Connect ();
            int s = controllers.Count;
            for(int i=0;i<s;i++) {
                ((Controller)controllers[i]).Connect();
            }
        }

		public override void Disconnect() {
            int s = controllers.Count;
            for(int i=0;i<s;i++) {
                ((Controller)controllers[i]).Disconnect();
            }
			base.Disconnect();
		}

		/// <summary>
		/// ReConnect and DeConnect only reach the children; the base is not called.
		/// </summary>
		public override void ReConnect() {
            int s = controllers.Count;
            for(int i=0;i<s;i++) {
                ((Controller)controllers[i]).ReConnect();
            }
		}
		
		public override void DeConnect() {
            int s = controllers.Count;
            for(int i=0;i<s;i++) {
                ((Controller)controllers[i]).DeConnect();
            }
		}

		protected override void Dispose(bool disposing) {
		
			if(!disposed) {
				try {
					lock(this) {
						if (disposing) {
                            // Clears cppControls and disposes each child controller before the
                            // base disposal in finally.
                            cppControls.Clear();
                            int s = controllers.Count;
                            for(int i=0;i<s;i++) {
                                ((Controller)controllers[i]).Dispose();
                            } 
						}
					}
				}
				finally {
					base.Dispose(disposing);
				}
			}
		}

		public override void OnEnter() {
		    // The base entry runs first, then the children are reconnected; OnExit deconnects them
		    // after the base exit.
		    base.OnEnter ();
            ReConnect();
		}

		public override void OnExit() {
			base.OnExit ();
            DeConnect();
		}

		/*---------------------------
		 *  parsing
		 *---------------------------*/
		protected override void ParseElement(BKXmlTextReader xmlReader) {
			string tag= xmlReader.Name;
			switch(tag) {

				case "LocalName":
					this.LocalName = ParseNode(xmlReader);
					break;
				case "Name":
					this.Name = ParseNode(xmlReader);
					break;
							
				case "ValuePanel":
					controllers.Add(new ValuePanelController(model, theViewPanel, form, parameterGroups, selectionCollections, xmlReader));
					break;
				default:
					// Unknown tags are skipped.
					DiscardTag(xmlReader, tag);
					break;
				}
			}
			
		public override void BKXmlSerialize(XmlTextWriter xmlTextWriter) {

			xmlTextWriter.WriteStartElement("View");

			// LocalName is written when set, and Name otherwise. Children that are not
			// IBKXmlSerializable are left out of the output.
			if(LocalName != null) {
				xmlTextWriter.WriteStartElement("LocalName");
				xmlTextWriter.WriteString(LocalName);
				xmlTextWriter.WriteEndElement();
			} else {
				xmlTextWriter.WriteStartElement("Name");
				xmlTextWriter.WriteString(this.Name);
				xmlTextWriter.WriteEndElement();
			}
            int s = controllers.Count;
            for(int i=0;i<s;i++) {
                if(controllers[i] is IBKXmlSerializable) {
                    ((IBKXmlSerializable)controllers[i]).BKXmlSerialize(xmlTextWriter);
                }
            }
			
			xmlTextWriter.WriteEndElement();	
		
		}

        #region ILocalization Members

        public override bool Localize(ILocalizationManager lm, System.Reflection.Assembly assembly, string contextName, string componentName) {
            return base.Localize(lm, assembly, contextName, componentName);
        }

        #endregion

        #endregion
	}
	}
