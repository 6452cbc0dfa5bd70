using System;
using System.Windows.Forms;
using System.Drawing;
using PRIROLOR.BasicEnv.Hardware;

namespace PRIROLOR.BasicEnv.Presentation
{
	/// <summary>
	/// The CppG4Camera class controls the window into which the image is drawn.
	/// </summary>
	public class CppG4Camera : CppControl
	{
		private bool disposed = false;
		private PRIROLOR.BasicEnv.Hardware.Camera camera;

		public CppG4Camera (Form parent) : base(parent)
		{
			// Uses the same native class as CppCamera, but the capture work goes through a
			// separate Camera object.
			if (CppExternal.CppCreateControl (hWndParent, "BasicEnvCppCamera", out cppControl) == 0)
			{
				throw new InvalidOperationException ("Could not create C++ Camera");
			}
			this.InitializeInput();
		}
  
		public CppG4Camera (CppControl parent) : base(parent)
		{
			if (CppExternal.CppCreateControl (hWndParent, "BasicEnvCppCamera", out cppControl) == 0)
			{
				throw new InvalidOperationException ("Could not create C++ Camera control");
			}
			this.InitializeInput();
		}

		/// <summary>
		/// Releases the memory used to contain the OEM DIB.
		/// </summary>
		public void DeleteDIB()
		{
			if (CppExternal.CppDeleteDIB (this.cppControl) == 0)
			{
				throw new InvalidOperationException ("Could not delete device independent section");
			}
		}

		/// <summary>
		/// Delivers an actual contents of display
		/// </summary>
		public void SetDoPaint()
		{
			if (CppExternal.CppDoPaint (this.cppControl) == 0)
			{
				throw new InvalidOperationException ("Could not create device independent section");
			}
		}

		/// <summary>
		/// Obtain a handle to the bitmap describing this DIB section.
		/// </summary>
		public void DrawImage(object sender, System.EventArgs e)
		{
			if (CppExternal.CppSetHandle (this.cppControl) == 0)
			{
				throw new InvalidOperationException ("Could not draw image");
			}
		}

		/// <summary>
		/// Shows a still image.
		/// </summary>
		/// <param name="hbitmap"> Handle to the bitmap that frames the image </param>
		/// <param name="width"> The width, in pixels, of the bitmap </param>
		/// <param name="height"> The height, in pixels, of the bitmap </param>
		public void ShowImage(IntPtr hbitmap, int width, int height)
		{
			if (CppExternal.CppShowImage (this.cppControl, hbitmap, width, height) == 0)
			{
				throw new InvalidOperationException ("Could not show image");
			}
		}

		/// <summary>
		/// Forces a redraw of the window's entire client area.
		/// </summary>
		public void InvalidateBitmap()
		{
			if (CppExternal.CppInvalidateBitmap (this.cppControl) == 0)
			{
				throw new InvalidOperationException ("Could not show image");
			}
		}

		/// <summary>
		/// Sets the draw enable
		/// </summary>
		/// <param name="draw"> draw true or false</param>
		public void SetDrawEnable (bool draw)
		{
			if (draw)
			{
				if (CppExternal.CppSetDrawEnable (this.cppControl, -1) == 0)
				{
					throw new InvalidOperationException ("Could not set the draw enable for the camera");
				}
			}
			else
			{
				if (CppExternal.CppSetDrawEnable (this.cppControl, 0) == 0)
				{
					throw new InvalidOperationException ("Could not set the draw enable for the camera");
				}
			}
		}

		/// <summary>
		/// Obtains the selection rectangle for a preview with aspect ration which does not match the display window ratio 
		/// </summary>
		/// <param name="top"></param>
		/// <param name="left"></param>
		/// <param name="bottom"></param>
		/// <param name="right"></param>
		public void GetSelectionRectangle (out int left, out int top, out int right, out int bottom)
		{
			if (CppExternal.CppGetSelectionRectangle (this.cppControl, out left, out top, out right, out bottom) == 0)
			{
				throw new InvalidOperationException ("Could not CppCamera . CppGetSelectionRectangle");
			}
		}

		/// <summary>
		/// Initializes the Camera object
		/// </summary>
		public void Initialize()
		{
			// Initialize camera
			if (this.camera == null)
			{
				// Walks up to the top CppControl, whose NonCppFormParent is handed to the camera
				// together with this window's handle.
				CppControl cpp = this;
				while (cpp.Parent != null)
				{
					cpp = cpp.Parent;
				}
				IntPtr parent = cpp.NonCppFormParent;
				this.camera = new Camera ();
				this.camera.Initialize (this.Handle, parent);
			}
		}

		public void DeInitialize ()
		{
			// Deactivate camera
			if (this.camera != null)
			{
				// After this the preview and capture methods do nothing until Initialize is called
				// again.
				this.camera.Dispose();
				this.camera = null;
			}
		}

		public void StartPreview (Point upperLeft)
		{
			// Every camera method does nothing when the camera is not initialized, so calls before
			// Initialize or after DeInitialize are ignored without an error.
			if (this.camera != null)
			{
				this.camera.StartPreview (upperLeft);
			}
		}

		public void StopPreview ()
		{
			if (this.camera != null)
			{
				this.camera.StopPreview();
			}
		}

		public void SetPreviewResolution (Resolution resolution)
		{
			if (this.camera != null)
			{
				this.camera.SetPreviewResolution (resolution);
			}
		}

		public void SetStillResolution (Resolution resolution)
		{
			if (this.camera != null)
			{
				this.camera.SetStillResolution (resolution);
			}
		}

		public void CaptureStill(string fileName)
		{
			if (this.camera != null)
			{
				this.camera.CaptureStill (fileName);
			}
		}

		protected override void Dispose (bool disposing)
		{
			// Returns early on a repeated call, so the camera and base are released only once.
			if (disposed)
			{
				return;
			}
			if (disposing)
			{
				if (this.camera != null)
				{
					this.camera.Dispose();
					this.camera = null;
				}
			}
			this.disposed = true;
			base.Dispose(disposing);
		}
	}
}
