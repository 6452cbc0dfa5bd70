/*
 * Wraps a native picture control behind .NET methods. Each constructor creates the native control
 * on its parent's window and then sets up input. Each member forwards to one native call through
 * the handle held in cppControl and turns a zero result into an InvalidOperationException. The two
 * data properties return native pointers and throw when the pointer is zero.
 */
using System;

namespace PRIROLOR.BasicEnv.Presentation
{
	/// <summary>
	/// CppPicture wraps the C++ picture control.
	/// </summary>
	public class CppPicture : CppControl
	{
		#region methods

		public CppPicture(System.Windows.Forms.Form parent)
			: base(parent)
		{
			// The native call fills cppControl through its out parameter, and a zero return aborts
			// construction with an exception.
			if (CppExternal.CppCreateControl(this.hWndParent, "BasicEnvCppPicture", out cppControl) == 0)
			{
				throw new InvalidOperationException("Could not create C++ Picture control");
			}

			// Input setup runs only after native creation has succeeded.
			this.InitializeInput();
		}


        public CppPicture(CppControl parent)
            : base(parent)
		{
			if (CppExternal.CppCreateControl(this.hWndParent, "BasicEnvCppPicture", out cppControl) == 0)
			{
				throw new InvalidOperationException("Could not create C++ Picture control");
			}

			this.InitializeInput();
		}

		public void CreateDIB()
		{
			if (CppExternal.CppCreateDIB(cppControl) == 0)
			{
				throw new InvalidOperationException("Could not create device independent section");
			}
		}

		public void DeleteDIB()
		{
			if (CppExternal.CppDeleteDIB(cppControl) == 0)
			{
				throw new InvalidOperationException("Could not delete device independent section");
			}
		}

		/// <summary>
		/// The sender and EventArgs parameters let this be attached directly as an EventHandler,
		/// and both are ignored.
		/// </summary>
		public void SetHandleStill(object sender, EventArgs e)
		{
			if (CppExternal.CppSetHandleStill(cppControl) == 0)
			{
				throw new InvalidOperationException("Could not create device independent section");
			}
		}

		public void EnableDisplay(bool enableDisplay)
		{
			if (CppExternal.CppEnableDisplay(cppControl, enableDisplay) == 0)
			{
				throw new InvalidOperationException("Could not turn ON / OFF video");
			}
		}

		public void SetDoPaint()
		{
			if (CppExternal.CppDoPaint(cppControl) == 0)
			{
				throw new InvalidOperationException("Could not create device independent section");
			}
		}

		/// <summary>
		/// Despite the name, this forwards to the native handle-setting call rather than a separate
		/// draw call.
		/// </summary>
		public void DrawImage(object sender, EventArgs e)
		{
			if (CppExternal.CppSetHandle(cppControl) == 0)
			{
				throw new InvalidOperationException("Could not draw image");
			}
		}

		/// <summary>
		/// The bitmap handle and size are passed to the native side without any checks here.
		/// </summary>
		public void ShowImage(IntPtr hbmap, int width, int height)
		{
			if (CppExternal.CppShowImage(cppControl, hbmap, width, height) == 0)
			{
				throw new InvalidOperationException("Could not show image");
			}
		}

		public void InvalidateBitmap()
		{
			if (CppExternal.CppInvalidateBitmap(cppControl) == 0)
			{
				throw new InvalidOperationException("Could not show image");
			}
		}

		public IntPtr data
		{
			get
			{
				IntPtr retVal = CppExternal.CppGetData(cppControl);

				// Callers therefore never receive IntPtr.Zero from this property.
				if (retVal == IntPtr.Zero)
				{
					throw new InvalidOperationException("Could not get bitmap data");
				}

				return retVal;
			}
		}

		public IntPtr Hdata
		{
			get
			{
				IntPtr retVal = CppExternal.CppGetHData(cppControl);

				if (retVal == IntPtr.Zero)
				{
					throw new InvalidOperationException(
						"Could not get bitmap data");
				}

				return retVal;
			}
		}

		/// <summary>
		/// The x and y coordinates go to the native side unchanged, and position is only meaningful
		/// when the call returns normally.
		/// </summary>
		public void ClickToPosition(int x, int y, out int position)
		{
			if (CppExternal.CppClickToPosition(cppControl, x, y, out position) == 0)
			{
				throw new InvalidOperationException("Could not show image");
			}
		}
		#endregion methods
	}
}
