using System;
using System.Windows.Forms;
using System.Drawing;

using Microsoft.Win32;

namespace PRIROLOR.BasicEnv.Presentation
{

	/// <summary>
	/// Color scale control drawn by the C++ control library.
	/// </summary>
	[CLSCompliant(false)]	
	public class CppColorScale : CppControl, IColorScale
	{
		public CppColorScale (Form parent) : base(parent)
		{
			if (CppExternal.CppCreateControl (hWndParent, "BasicEnvCppColorScale", out cppControl) == 0)
			{
				throw new InvalidOperationException ("Could not create C++ color scale control");
			}
			this.Initialize();
		}

		public CppColorScale (CppControl parent) : base(parent)
		{
			if (CppExternal.CppCreateControl (hWndParent, "BasicEnvCppColorScale", out cppControl) == 0)
			{
				throw new InvalidOperationException ("Could not create C++ color scale control");
			}
			this.Initialize();
		}

		/// <summary>
		/// Default initialization of the control
		/// </summary>
		/// <returns></returns>
		private void Initialize()
		{
			// Default grid of 5 rows and 16 columns, set before the event handlers and input are
			// attached.
			this.Row = 5;
			this.Column = 16;
			
			this.Click += new EventHandler(CppColorScale_Click);
			this.GotActive += new EventHandler(CppColorScale_GotActive);
			this.LostActive += new EventHandler(CppColorScale_LostActive);
			this.InitializeInput();
		}

		/// <summary>
		/// The ColorScaleClickedEventHandler delegate type is used to hook up a
		/// ColorScaleClicked method that is called when the user clicks on the
		/// CppColorScale control.
		/// </summary>
		public delegate void ColorScaleClickedEventHandler (int x, int y);

		private ColorScaleClickedEventHandler ColorScaleClickedEvent;
        
		/// <summary>
		/// The ColorScaleClicked event occurs when the user has clicked on the
		/// CppColorScale (a segment). This is implemented by handling the Click event.
		/// Coordinates of the last click are included (at the bottom of the screen).
		/// </summary>
		public event ColorScaleClickedEventHandler ColorScaleClicked
		{
			add
			{
				// Adding and removing take the same lock, so they do not race when called from
				// different threads.
				lock(this)
				{
					this.ColorScaleClickedEvent += value;
				}
			}
			remove
			{
				lock(this)
				{
					this.ColorScaleClickedEvent -= value;
				}
			}
		}

		private void CppColorScale_Click(object sender, EventArgs e)
		{
			int xpos, ypos;
			Point p = GlobalLocation;
			xpos = p.X;
			// X is always the control's global left edge; only Y includes the click offset. The
			// cast requires the Click arguments to be MouseEventArgs.
			ypos = this.GlobalLocation.Y + ((MouseEventArgs)e).Y;
			// With no subscriber the click is ignored.
			if (this.ColorScaleClickedEvent != null)
			{
				this.ColorScaleClickedEvent(xpos, ypos);
			}
		}

		private bool DrawEnable { get; set; }

		protected float maximumLevel;

		protected DynamicRange dynamicRange;

		protected FieldType fieldType;

		protected bool drawEnable = true;

		private BorderStyle border;

		private int borderWidth = 1;

		private Color borderColor = System.Drawing.Color.Black;

		/// <summary>
		/// Border width in pixels
		/// </summary>
		public int BorderWidth
		{
			set
			{
				this.borderWidth = value;
				// While active the active-element border is on screen, so the width is only stored
				// and takes effect at LostActive.
				if (! this.IsActive)
					if (CppExternal.CppSetBorder (this.cppControl, (int)border, this.borderWidth, this.borderColor.ToArgb() & 0x00FFFFFF, this.borderColor.ToArgb() & 0x00FFFFFF) == 0)
					{
						throw new InvalidOperationException ("Could not set border of C++ panel control");
					}
			}
		}

		/// <summary>
		/// Sets the border to designate the active element
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void CppColorScale_GotActive(object sender, EventArgs e)
		{
			if (! this.IsActive)
				this.IsActive = true;

			// 0xFFFF selects the active border, drawn in the active-element width and color.
			if (CppExternal.CppSetBorder (this.cppControl, 0xFFFF, this.ActiveElementWidth, this.ActiveElementColor.ToArgb() & 0x00FFFFFF, this.ActiveElementColor.ToArgb() & 0x00FFFFFF) == 0)
			{
				throw new InvalidOperationException ("Could not set border of C++ panel control");
			}
		}

		/// <summary>
		/// Sets the border to designate an inactive element
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void CppColorScale_LostActive(object sender, EventArgs e)
		{
			if (this.IsActive)
				this.IsActive = false;

			if (CppExternal.CppSetBorder (this.cppControl, (int)border, this.borderWidth, this.borderColor.ToArgb() & 0x00FFFFFF, this.borderColor.ToArgb() & 0x00FFFFFF) == 0)
			{
				throw new InvalidOperationException ("Could not set border of C++ panel control");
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

		#region Implementation of IColorScale ------------------------------------------------------------------
		
		/// <summary>
		/// Sets the drawEnable.
		/// </summary>
		bool IColorScale.DrawEnable
		{
			get 
			{
				return this.drawEnable;
			}
			set 
			{ 
				this.SetDrawEnable (value);
			}
		}
		#endregion
		
		/// <summary>
		/// Sets the draw enable
		/// </summary>
		/// <param name="draw"> draw true or false</param>
		private void SetDrawEnable (bool draw)
		{
			// True is sent as -1 and false as 0, as in the camera controls.
			short v = 0;
			if (draw)
			{
				v = -1;
			}
			if (CppExternal.CppSetDrawEnable (this.cppControl, v) == 0)
			{
				throw new InvalidOperationException ("Could not set segment active");
			}
			// The stored flag changes only after the native call succeeds, so the getter reports
			// the last state that was applied.
			this.drawEnable = draw;
		}

		private bool disposed = false;
        protected override void Dispose(bool disposing)
        {
            if (disposed)
            {
                return;
            }

            // The disposed check sits outside the lock, so it is not protected against two threads
            // disposing at once.
            lock(this)
            {
                if (disposing)
                {
                    this.Click -= new EventHandler(CppColorScale_Click);
                    this.GotActive -= new EventHandler(CppColorScale_GotActive);
                    this.LostActive -= new EventHandler(CppColorScale_LostActive);
                }
                disposed = true;
                base.Dispose(disposing);
            }
        }
	}
}
