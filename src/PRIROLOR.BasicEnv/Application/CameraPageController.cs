/*
 * Runs an images page built around a camera view. The constructor picks one view controller by
 * template type, can read the page type from an "Images" XML element, and hooks the page's enter
 * and exit events. Entering subscribes to the form's key events, hides the title, tab and status
 * panels, stores the annotation, container and lock from camera-specific arguments, and forwards
 * the arguments to the view. Exiting removes the key handlers, notifies the view and unlocks the
 * stored lock. Dispose removes the enter and exit handlers and also unlocks.
 */
#region Using Directives

using System;
using System.Xml;

using PRIROLOR.BasicEnv.Presentation;
using PRIROLOR.Platform.Utility;

#endregion

namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// Contains arguments for entering the camera page
	/// </summary>
	public class CameraPageEnterArgs: PageEnterArgs
	{
		public IPersistentDataAnnotation annotation = null;

		public IPersistentDataAnnotationContainer container = null;

		public IPersistentDataLock lockObject = null;

		/// <summary>
		/// Defaults to Open, which under the "SI" template turns drawing off when the page is
		/// entered.
		/// </summary>
		public CameraEnterAction cameraEnterAction = CameraEnterAction.Open;
	}


	/// <summary>
	/// Summary description for CameraPageController.
	/// </summary>
	public class CameraPageController : PageController
	{
		#region Constructor & Initialisations helpers

		/// <param name="model">Config data</param>
		/// <param name="parent">View element associated with this view controller</param>
		public CameraPageController( IModel model, DynamicForm parent, BKXmlTextReader xmlReader) : base(model, parent)
		{
			// EnterCameraPage casts viewList[0] to SICameraViewController under this same test, so
			// both checks must stay in step.
			if (model.TemplateModel.TemplateTypeName == "SI")
			{
				// The type passed here is the value held before ParseObject runs below.
				viewList.Add( new SICameraViewController(model, parent, this, type ) );
			}
			else
			{
				viewList.Add( new CameraViewController( model, parent, this, type ) );
			}

			if (xmlReader != null)
			{
				this.ParseObject(xmlReader, "Images");
			}
			// Dispose removes these handlers again.
			this.Enter += new EnterPageHandler(this.EnterCameraPage);
			this.Exit += new EventHandler(this.ExitCameraPage);
			Visible = false;
			LocalTitle = "GUI.IMAGES";
			ConnectToLocalization();
			Controller.pageName = "";
		}

		/// <summary>
		/// Removing a freshly created delegate works because removal matches on target and method,
		/// not instance.
		/// </summary>
		private void ExitCameraPage(object sender, EventArgs e)
		{
			((DynamicForm) parent).SaveKeyPressed -= new EventHandler(this.SaveKeyPressed);
			((DynamicForm) parent).PauseContinueKeyPressed -= new EventHandler(this.PauseContinuePressed);
			((DynamicForm) parent).ResetKeyPressed -= new EventHandler(this.ResetKeyPressed);
			((ViewController)viewList[0]).OnExit();
			if (lockObject != null)
			{
				lockObject.Unlock();
			}
		}

		private void SaveKeyPressed(object sender, EventArgs e)
		{
		}

		private void PauseContinuePressed(object sender, EventArgs e)
		{
		}

		private void ResetKeyPressed(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Initialises the page when it is entered, creates the view controllers for this page
		/// </summary>
		/// <param name="sender">The sender</param>
		/// <param name="e">Event arguments</param>
		private void EnterCameraPage(object sender, PageEnterArgs e)
		{
			// A back-page entry skips these subscriptions.
			if (!e.BackPage)
			{
				((DynamicForm) parent).SaveKeyPressed += new EventHandler(this.SaveKeyPressed);
				((DynamicForm) parent).PauseContinueKeyPressed += new EventHandler(this.PauseContinuePressed);
				((DynamicForm) parent).ResetKeyPressed += new EventHandler(this.ResetKeyPressed);
			}

			form.TitlePanel.ChangeApplicationPossible(false, false);
			form.ViewTabPanel.Visible = false;
			form.StatusPanel.Visible = false;

			// Only camera arguments supply annotation, container and lock. Other arguments clear
			// them on a fresh entry but keep the previous values on a back-page entry.
			if (e is CameraPageEnterArgs)
			{
				annotation = ((CameraPageEnterArgs) e).annotation;
				container = ((CameraPageEnterArgs) e).container;
				lockObject = ((CameraPageEnterArgs) e).lockObject;
				// Open sets DrawEnable to false and SelectForSurface sets it to true. Any other
				// action leaves DrawEnable as it was.
				if ( model.TemplateModel.TemplateTypeName == "SI" )
				{
					switch ( ((CameraPageEnterArgs)e).cameraEnterAction )
					{
						case CameraEnterAction.Open:
							((SICameraViewController)viewList[0]).SICameraView.DrawEnable = false;
							break;
						case CameraEnterAction.SelectForSurface:
							((SICameraViewController)viewList[0]).SICameraView.DrawEnable = true;
							break;
						default: 
							break;
					}
				}			
			}
			else
			{
				if (!e.BackPage)
				{
					annotation = null;
					container = null;
					lockObject = null;
				}
			}

			singlePageMode = e.SinglePageMode;

			((ViewController)viewList[0]).OnEnter( e );
		}

		/// <summary>
		/// Writes &lt;Images&gt;&lt;Type&gt;…&lt;/Type&gt;&lt;/Images&gt;, the same element the
		/// constructor parses.
		/// </summary>
		public override void BKXmlSerialize(XmlTextWriter xmlTextWriter)
		{			
			xmlTextWriter.WriteStartElement("Images");
			xmlTextWriter.WriteElementString("Type", type);
			xmlTextWriter.WriteEndElement();
		}
			
		/// <summary>
		/// Handle the element(s) that describe the images page data
		/// </summary>
		protected override void ParseElement(BKXmlTextReader xmlReader)
		{
			string elementName = xmlReader.Name;
			switch (elementName)
			{
				case "Type":
					// Moves from the element to its text node, whose Value holds the type string.
					xmlReader.Read();
					type = xmlReader.Value;
					// After parsing, type is always "Standard". For example, "Custom" is replaced
					// with "Standard".
					if (type != "Standard")
						type = "Standard";
					break;
				default:
				{
					// Skips unknown elements so that parsing can go on.
					DiscardTag(xmlReader, elementName);
					break;
				}
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// The disposed flag guards this body. The finally block makes sure base cleanup runs
			// even if Unlock throws.
			if (!disposed)
			{
				try 
				{
					lock(this)
					{
						if (disposing)
						{
							this.Enter -= new EnterPageHandler(this.EnterCameraPage);
							this.Exit -= new EventHandler(this.ExitCameraPage);
							if (lockObject != null)
							{
								lockObject.Unlock();
							}
						}
					} 
				} 
				finally 
				{ 
					base.Dispose(disposing);
				}
			}
		}
		#endregion


		#region Accessors

		public IPersistentDataAnnotationContainer Container
		{ 
			get { return container; }
		}

		public IPersistentDataAnnotation Annotation
		{ 
			get
			{
				return annotation;
			}
			set
			{
				annotation = value;
			}
		}
		#endregion

		#region Fields

		private IPersistentDataLock lockObject = null;

		private IPersistentDataAnnotation annotation = null;

		private bool singlePageMode=false;

		/// <summary>
		/// Assigned only in EnterCameraPage, and returned by the read-only Container property.
		/// </summary>
		public IPersistentDataAnnotationContainer container = null;

		#endregion
	}
}
