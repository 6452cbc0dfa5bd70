/*
 * Lets the user type or edit a text note for an annotation container, using an on-screen keyboard
 * panel. On Enter it either loads an existing annotation's file into the keyboard panel or
 * prepares a new, empty note after a free-space check. On Exit it writes the typed text back to
 * the annotation's storage file. Between Enter and Exit it listens to the container's persistent
 * data, so that a deleted job whose device is gone sends the user to the explorer page. The
 * container, createAnnotation, currentAnnotation and spaceAvailable fields carry state from Enter
 * to Exit.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Text;
using PRIROLOR.BasicEnv.Application;
using PRIROLOR.BasicEnv.Presentation;
using PRIROLOR.BasicEnv.Storage;
using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Application
{
	public class NotesViewController : ViewController
	{
		private PageController pageController;
		private CppKeyboardPanel keyBoardPanel;
		/// <summary>
		/// Set on Enter for new notes; when false, Exit shows a disk-full message instead of
		/// writing.
		/// </summary>
		private bool spaceAvailable = true;

		private IPersistentDataAnnotation currentAnnotation;
		/// <summary>
		/// True from entering for a new note until Exit, which then creates the annotation unless
		/// the typed text is empty.
		/// </summary>
		private bool createAnnotation;

		/// <summary>
		/// Taken from the page controller, or from the model when that is null; its Changed event
		/// is subscribed on Enter and removed on Exit or Dispose.
		/// </summary>
		private IPersistentDataAnnotationContainer container;

		public NotesViewController(IModel model, DynamicForm parent, PageController pageController, string type) : base(model, parent)
		{
			this.pageController = pageController;

			keyBoardPanel = new CppKeyboardPanel(theViewPanel, true);
			keyBoardPanel.ElementClass = ElementClass.InputPanel;
			theViewPanel.CppControls.Add(keyBoardPanel);

			// Help topics are chosen only for the "Standard" type; other types and unlisted
			// instruments leave LocalHelp unchanged.
			if (type == "Standard")
			{
				switch (model.InstrumentType)
				{
					case InstrumentTypes.Type2270:
						LocalHelp = "Help2270.Notes"; break;
					case InstrumentTypes.Type2250:
						LocalHelp = "Help.Notes"; break;
					case InstrumentTypes.Type2250Light:
						LocalHelp = "HelpLight.Notes"; break;
					case InstrumentTypes.Type2250MatronLight:
						LocalHelp = "HelpMatronLight.Notes"; break;
				}
			}

			Scrollable = keyBoardPanel.InputLabel;

			InitActiveElementManager();			

			// Events are added	, and the stuff is filled, that has to updated always
			//
			Enter += new EventHandler(NotesViewController_Enter);
			// These handlers and the form handler below are removed again in Dispose.
			Exit += new EventHandler(NotesViewController_Exit);

			form.ExternalLockBegin += new EventHandler(form_ExternalLockBegin);

            Controller.viewName = "";
		}

		#region Dispose
		protected override void Dispose( bool disposing )
		{
			if (disposed)
				return;

			try
			{
				lock (this)
				{
					if (disposing)
					{
						theViewPanel.CppControls.Remove(keyBoardPanel);
						keyBoardPanel.Dispose();

						Enter -= new EventHandler(NotesViewController_Enter);
						Exit -= new EventHandler(NotesViewController_Exit);

						form.ExternalLockBegin -= new EventHandler(form_ExternalLockBegin);
				  
						// container is only set once Enter has run, so only then is there a
						// Changed handler to remove.
						if (container != null)
							container.PersistentData.Changed -= new PersistentDataChangedEventHandler(PersistentData_Changed);
					}
				}
			}
			finally
			{
				// Runs in finally so the base class is disposed even if removing a handler throws.
				base.Dispose( disposing );
			}
		}
		#endregion

		#region Parsing
		protected override void ParseElement(PRIROLOR.Platform.Utility.BKXmlTextReader xmlReader)
		{
			// no additional fields in derived controller
		}

		#region Xml serialization
		public override void BKXmlSerialize(System.Xml.XmlTextWriter xmlTextWriter)
		{
			// stub
		}
		#endregion
		#endregion

		private void PersistentData_Changed(PersistentDataObjectType objectType, object changedObject, object eventType, string oldFullPath, object userObject)
		{
			// Events that arrive while another page is shown are ignored.
			if (pageController != PageController.CurrentPageController)
				return;

			// Deletion
			if (objectType == PersistentDataObjectType.Job && (PersistentDataJobEventType)eventType == PersistentDataJobEventType.JobDeleted && container != null && container is IPersistentDataNode)
			{
				// On a job deletion, the container's device is looked up again among its user's
				// devices; if it no longer resolves, the explorer page is entered.
				IPersistentDataDevice device = ((IPersistentDataNode) container).Device;

				// Container has disappeared
				if (device.User.Devices[device.Guid] == null)
					applicationController.EnterExplorerPage(new ExplorerPageEnterEventArgs());
			}
		}

		#region Form event handling
		private void form_ExternalLockBegin(object sender, EventArgs e)
		{
			// An external lock that starts while this page is shown switches to the measurement
			// page.
			if (PageController.CurrentPageController == pageController)
				applicationController.OnEnterMeasurementPage();
		}

		private void NotesViewController_Enter(object sender, EventArgs e)
		{
			// Check for back presentation
			if (e is PageEnterArgs && (e as PageEnterArgs).BackPage)
			{
				// Returning here as a back page only re-shows the panel, keeping the typed text
				// and all state.
				theViewPanel.BringToFront();
				return;
			}

			createAnnotation = false;
			activeElementManager.SetActive(form.TitlePanel.ReturnButton);

			// Get inital values
			container = ((NotesPageController) pageController).Container;

			if (container == null)
				container = model.CurrentAnnotationContainer;

			// Subscribed on every Enter that is not a back presentation, and removed on Exit.
			container.PersistentData.Changed += new PersistentDataChangedEventHandler(PersistentData_Changed);

			// reuse
			if (((NotesPageController) pageController).Annotation != null)
			{
				currentAnnotation = ((NotesPageController) pageController).Annotation;

				IStorageFile file;
				string path = null;
				string data = "";

				file = currentAnnotation.StorageFile;

				try
				{
					// EndDiskAccess runs only when BeginDiskAccess returned a path; false passes
					// no written changes.
					path = file.BeginDiskAccess(FileAccess.Read);

					using (StreamReader sr = new StreamReader(path))
					{
						data = sr.ReadToEnd();
					}
				}
				finally
				{
					if (path != null)
						file.EndDiskAccess(false);
				}

				// The keyboard is placed 20 pixels below the panel top, filled with the file's
				// text, in the user's preferred keyboard.
				keyBoardPanel.Initialize(new Point(0, 20), data, (CppKeyboardPanel.Keyboards) model.CurrentUser.Preferences.Keyboard);
			}
			// Create new
			else
			{
				// Check for enough space to create a valid annotation
				spaceAvailable = container.AvailableSpace > model.PersistentData.MinFreeDeviceSpace;

				// The space check above is strict, so space exactly equal to MinFreeDeviceSpace
				// counts as full; pressing the return button then leaves without preparing a note.
				if (!spaceAvailable)
				{
					form.TitlePanel.ReturnButton.PerformClick();
					return;
				}

				if (!((PageEnterArgs) e).BackPage)
				{
					createAnnotation = true;
					// A new note starts empty; the annotation itself is only created on Exit.
					keyBoardPanel.Initialize(new Point(0, 20), "", (CppKeyboardPanel.Keyboards) model.CurrentUser.Preferences.Keyboard);
				}
			}

			theViewPanel.BringToFront();
		}

		private void NotesViewController_Exit(object sender, EventArgs e)
		{			
			// Check for back presentation
			if (e is PageEnterArgs && (e as PageEnterArgs).BackPage)
				return;

			if (createAnnotation)
			{
				// For a new note, nothing is created or written if the text is empty.
				if (keyBoardPanel.OutputString == string.Empty)
				{
					// don't create annotation if it's empty
					return;
				}

				// This sets currentAnnotation, so the write below takes the reuse branch for the
				// newly created annotation.
				currentAnnotation = model.CreateAnnotation(PersistentDataAnnotationType.Text, container, null);
				createAnnotation = false;
			}

            if (container == null)
                throw new ArgumentNullException("NoteCtrl." + Controller.colon + "Container is null");


			container.PersistentData.Changed -= new PersistentDataChangedEventHandler(PersistentData_Changed);

			// Device validity decides below whether write errors are rethrown or dropped.
			IPersistentDataDevice device = model.CurrentDevice;

			if (!device.IsValid)
			{
				ShowMessageBox(model.Localization.GetString("GUI.DeviceRemoved"), PopUpButtons.Ok, PopUpSeverity.Warning, null);
				return;
			}

			if (!spaceAvailable)
			{
				ShowMessageBox(model.Localization.GetString("GUI.DiskFull"), PopUpButtons.Ok, PopUpSeverity.Warning, null);
				return;
			}

			// create new anotation
			IPersistentDataAnnotation annotation;
			IStorageFile file;

			if (currentAnnotation == null)
			{
				// A missing annotation gets a generated name and is begun in the container;
				// CreateAnnotationEnd below finishes it.
				string newAnnotationName = container.GenerateAnnotationName(PersistentDataAnnotationType.Text);

				annotation = container.CreateAnnotationBegin(newAnnotationName, PersistentDataAnnotationType.Text);
				file = annotation.StorageFile;
			}
			// reuse existing annotation
			else
			{
				// Reading StorageFile of an annotation removed in the meantime throws, and a fresh
				// annotation is begun instead.
				try
				{
					annotation = currentAnnotation;
					file = currentAnnotation.StorageFile;
				}
				catch
				{
					// Current annotation has been deleted because of expired quarantine period
					string newAnnotationName = container.GenerateAnnotationName(PersistentDataAnnotationType.Text);
					
					annotation = container.CreateAnnotationBegin(newAnnotationName, PersistentDataAnnotationType.Text);
					file = annotation.StorageFile;
				}
			}

			StreamWriter sw = null;

			try
			{
				string path = file.BeginDiskAccess(FileAccess.ReadWrite);

				// Append is false, so the file is overwritten, and the text is written as UTF-16.
				sw = new StreamWriter(path, false, Encoding.Unicode);
				
				try
				{
					sw.Write(keyBoardPanel.OutputString);
				}
				catch (Exception)
				{
					// Errors while the device is still valid are rethrown; errors after the device
					// was removed are ignored, so leaving the page still completes.
					if (device.IsValid)
						throw;
				}

				try
				{
					sw.Close();
				}
				catch (Exception)
				{
					// The same rule as for the write: only a still-valid device turns a failed
					// close into an exception.
					if (device.IsValid)
						throw;

					// Prevent the finalizer from writing to the memory stream
					// that is invalid by the time that it is finalized.
					GC.SuppressFinalize(sw.BaseStream);	
				}

				try
				{
					// Ends disk access with true to keep the written data, then finishes the
					// annotation and touches the container's storage folder.
					file.EndDiskAccess(true);
					annotation.CreateAnnotationEnd();
					
					container.StorageFolder.Touch();
				}
				catch (Exception)
				{
					if (device.IsValid)
						throw;
				}

				file = null;
			}
			catch
			{
				// Applies the same device-validity rule to BeginDiskAccess and to opening the
				// writer.
				if (device.IsValid)
					throw;
			}
		}
		#endregion
	}
}
