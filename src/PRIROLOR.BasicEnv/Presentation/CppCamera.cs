using System;
using System.Windows.Forms;

namespace PRIROLOR.BasicEnv.Presentation
{
	/// <summary>
	/// The CppCamera class controls the window into which the image is drawn.
	/// </summary>
	public class CppCamera : CppControl
	{
		public CppCamera (Form parent) : base(parent)
		{
			// A zero return means failure; no camera control is created.
			if (CppExternal.CppCreateControl (hWndParent, "BasicEnvCppCamera", out cppControl) == 0)
			{
				throw new InvalidOperationException ("Could not create C++ Camera");
			}
			this.InitializeInput();
		}
  
		public CppCamera (CppControl parent) : base(parent)
		{
			if (CppExternal.CppCreateControl (hWndParent, "BasicEnvCppCamera", out cppControl) == 0)
			{
				throw new InvalidOperationException ("Could not create C++ Camera control");
			}
			this.InitializeInput();
		}

		/// <summary>
		/// Reserves memory for an OEM DIB.
		/// </summary>
		public void CreateDIB()
		{
			// The DIB methods throw on failure, so calls that use bitmap data should come after
			// CreateDIB has succeeded.
			if (CppExternal.CppCreateDIB (this.cppControl) == 0)
			{
				throw new InvalidOperationException ("Could not create device independent section");
			}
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
		/// Has an event-handler signature so it can be subscribed directly to an event; the
		/// arguments are ignored.
		/// </summary>
		public void SetHandleStill(object sender, System.EventArgs e)
		{
			if (CppExternal.CppSetHandleStill (this.cppControl) == 0)
			{
				throw new InvalidOperationException ("Could not create device independent section");
			}
		}

		/// <summary>
		/// Turns on or off the display.
		/// </summary>
		public void EnableDisplay(bool enableDisplay)
		{
			if (CppExternal.CppEnableDisplay (this.cppControl, enableDisplay) == 0)
			{
				throw new InvalidOperationException ("Could not turn ON / OFF video");
			}
		}

		/// <summary>
		/// Delivers an actual content of display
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
			// Also has an event-handler signature so it can be hooked to an event.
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
		/// Obtain a handle to a block of memory associated with this DIB section.
		/// </summary>
		public IntPtr Data
		{
			get
			{
				IntPtr data = CppExternal.CppGetData (this.cppControl);
				// A null pointer from the native side means there is no bitmap data, so this
				// throws rather than returning zero.
				if (data == IntPtr.Zero)
				{
					throw new InvalidOperationException ("Could not get bitmap data");
				}
				return data;
			}
		}

		/// <summary>
		/// Obtain a handle to the bitmap describing this DIB section.
		/// </summary>
		public IntPtr HData
		{
			get
			{
				// Throws on a null handle, like Data; callers never receive IntPtr.Zero.
				IntPtr handle = CppExternal.CppGetHData (this.cppControl);
				if (handle == IntPtr.Zero)
				{
					throw new InvalidOperationException ("Could not get bitmap data");
				}
				return handle;
			}
		}

		/// <summary>
		/// Obtains a handle to the bitmap describing the thumbnail data.
		/// </summary>
		public IntPtr HDataThumbnail 
		{
			get 
			{
				IntPtr handle = CppExternal.CppGetThumbnailHData (this.cppControl);
				if (handle == IntPtr.Zero)
				{
					throw new InvalidOperationException ("Could not get bitmap data");
				}
				return handle;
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
				// True is sent as -1, every bit set, and false as 0.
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
			// The out values come only from the native call; when it fails the method throws.
			if (CppExternal.CppGetSelectionRectangle (this.cppControl, out left, out top, out right, out bottom) == 0)
			{
				throw new InvalidOperationException ("Could not CppCamera . CppGetSelectionRectangle");
			}
		}
	}
}
