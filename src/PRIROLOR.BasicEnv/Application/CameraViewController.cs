/*
 * Shows either the live camera picture or a stored image annotation, and turns a grabbed frame
 * into a new JPEG annotation. OnEnter picks the mode: when the page controller carries an
 * annotation, that image is drawn once and the preview never starts. Otherwise StartPreview
 * connects the camera wrapper to the view's bitmap and starts recording. The button handlers act
 * only while previewRunning is set: Grab captures a still, Reject goes back to recording, and
 * Accept saves the still into the page's container before recording again. StopPreview, on exit
 * and on disposal, releases the bitmap.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using PRIROLOR.BasicEnv.Hardware;
using PRIROLOR.BasicEnv.Presentation;
using PRIROLOR.BasicEnv.Storage;
using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// The view of the Images page: the live camera picture, Grab freezes it, Accept stores it as
	/// an image annotation of the page's container, Reject returns to the live picture. An
	/// annotation handed to the page is shown instead of the live picture.
	/// </summary>
	public class CameraViewController : ViewController
	{
		protected CameraPageController pageController;
		protected string type;
		protected CppCameraView cameraView;
		private CameraWrapper cameraWrapper;
		/// <summary>
		/// Set by StartPreview and cleared by StopPreview; while an annotation is shown it stays
		/// false, so Grab and Accept do nothing.
		/// </summary>
		private bool previewRunning;

		public CameraViewController(IModel model, DynamicForm parent, CameraPageController pageController, string type)
			: base(model, parent)
		{
			this.pageController = pageController;
			this.type = type;
			theViewPanel.Location = new Point(0, 2 * CppControlStyle.LineHeight);
			cameraView = CreateCameraView(theViewPanel, (int)model.SlmGeneration >= 4);
			cameraView.ElementClass = ElementClass.CppCameraView;
			theViewPanel.CppControls.Add(cameraView);
			cameraView.ButtonGrabClick += new EventHandler(cameraView_ButtonGrabClick);
			cameraView.ButtonAcceptClick += new EventHandler(cameraView_ButtonAcceptClick);
			cameraView.ButtonRejectClick += new EventHandler(cameraView_ButtonRejectClick);

			LocalName = "GUI.IMAGES";
			InitActiveElementManager();
			this.TabbedView = false;
			this.Visible = false;
			Controller.viewName = "";
		}

		/// <summary>
		/// Virtual so a derived view can supply its own camera control; the flag is passed through
		/// unchanged.
		/// </summary>
		protected virtual CppCameraView CreateCameraView(CppControl parent, bool g4)
		{
			return new CppCameraView(parent, g4);
		}

		public override void OnEnter(PageEnterArgs e)
		{
			base.OnEnter(e);
			if (pageController.Annotation != null)
				ShowAnnotation(pageController.Annotation);
			else
				StartPreview();
		}

		public override void OnExit()
		{
			StopPreview();
			base.OnExit();
		}

		private void StartPreview()
		{
			// The wrapper is created and wired to the view's draw and still callbacks once, then
			// reused on later entries. Each start makes a fresh DIB and hands it to the wrapper,
			// because StopPreview deletes it.
			if (cameraWrapper == null)
			{
				cameraWrapper = new CameraWrapper();
				cameraWrapper.InitialiseCamera();
				cameraWrapper.FrameGrabbed = new EventHandler(cameraView.Camera.DrawImage);
				cameraWrapper.FrameStillGrabbed = new EventHandler(cameraView.Camera.SetHandleStill);
			}
			cameraView.Camera.CreateDIB();
			cameraWrapper.AssignBitmapToCamera(cameraView.Camera.Data);
			cameraView.Camera.EnableDisplay(true);
			cameraWrapper.RecordImage();
			previewRunning = true;
			cameraView.HelpPanel1Visible = true;
		}

		private void StopPreview()
		{
			// The guard stops a second call, or a call before any preview, from touching a wrapper
			// that may be null.
			if (previewRunning)
			{
				cameraWrapper.FreezeImage();
				cameraView.Camera.EnableDisplay(false);
				cameraView.Camera.DeleteDIB();
				previewRunning = false;
			}
		}

		private void ShowAnnotation(IPersistentDataAnnotation annotation)
		{
			IStorageFile file = annotation.StorageFile;
			// Opened for reading; EndDiskAccess(false) in the finally ends the access on every
			// path, and the bitmap is disposed right after its handle goes to the camera control.
			string path = file.BeginDiskAccess(FileAccess.Read);
			try
			{
				using (Bitmap bitmap = new Bitmap(path))
				{
					cameraView.Camera.ShowImage(bitmap.GetHbitmap(), bitmap.Width, bitmap.Height);
				}
			}
			finally
			{
				file.EndDiskAccess(false);
			}
			cameraView.AnnotationName = annotation.Name;
			cameraView.HelpPanelInvisible = true;
		}

		private void cameraView_ButtonGrabClick(object sender, EventArgs e)
		{
			if (!previewRunning)
				return;
			cameraWrapper.CaptureImage();
			cameraView.HelpPanel2Visible = true;
		}

		private void cameraView_ButtonRejectClick(object sender, EventArgs e)
		{
			if (previewRunning)
				cameraWrapper.RecordImage();
			cameraView.HelpPanel1Visible = true;
		}

		/// <summary>
		/// Stores the grabbed picture as an image annotation of the page's container.
		/// </summary>
		private void cameraView_ButtonAcceptClick(object sender, EventArgs e)
		{
			// Accept does nothing without a running preview or without a container to hold the
			// image.
			IPersistentDataAnnotationContainer container = pageController.Container;
			if (!previewRunning || container == null)
				return;
			// The annotation is opened under a generated image name and its file is written as
			// JPEG from the still's handle. The disk access is then ended with true, and only
			// after that does CreateAnnotationEnd complete the annotation.
			IPersistentDataAnnotation annotation = container.CreateAnnotationBegin(
				container.GenerateAnnotationName(PersistentDataAnnotationType.Image), PersistentDataAnnotationType.Image);
			IStorageFile file = annotation.StorageFile;
			string path = file.BeginDiskAccess(FileAccess.ReadWrite);
			try
			{
				using (Bitmap bitmap = Image.FromHbitmap(cameraView.Camera.HData))
				{
					bitmap.Save(path, ImageFormat.Jpeg);
				}
			}
			finally
			{
				file.EndDiskAccess(true);
			}
			annotation.CreateAnnotationEnd();
			cameraView.AnnotationName = annotation.Name;
			// Live recording resumes right after the save, while the view keeps showing the new
			// annotation's name.
			cameraWrapper.RecordImage();
			cameraView.HelpPanel3Visible = true;
		}

		// The view is built in code; the page writes and reads its own element.
		protected override void ParseElement(BKXmlTextReader xmlReader)
		{
		}

		public override void BKXmlSerialize(System.Xml.XmlTextWriter xmlTextWriter)
		{
		}

		/// <summary>
		/// StopPreview runs before the wrapper is disposed, so the freeze and the DIB release still
		/// have a wrapper to work with.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (!disposed)
			{
				try
				{
					if (disposing)
					{
						StopPreview();
						if (cameraWrapper != null)
						{
							cameraWrapper.Dispose();
							cameraWrapper = null;
						}
						cameraView.ButtonGrabClick -= new EventHandler(cameraView_ButtonGrabClick);
						cameraView.ButtonAcceptClick -= new EventHandler(cameraView_ButtonAcceptClick);
						cameraView.ButtonRejectClick -= new EventHandler(cameraView_ButtonRejectClick);
						theViewPanel.CppControls.Remove(cameraView);
						cameraView.Dispose();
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
