/*
 * Wraps a native button created through CppExternal and keeps a managed copy of each setting it
 * pushes to it. Each setter first calls the native side and throws InvalidOperationException when
 * that call returns 0; stored fields change only after the call succeeds. ImageName, ImageScheme
 * and ImageVariant are combined into one image identifier, which goes to the native control
 * through ImageID. GotActive and LostActive swap the border between the active-element style and
 * the stored border values.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Runtime.InteropServices;
using PRIROLOR.BasicEnv.Hardware;

namespace PRIROLOR.BasicEnv.Presentation
{
	/// <summary>
	/// Derived from CppControl this control offers a button showing an image or a text.
	/// </summary>
	public class CppButton : CppControl
	{
		/// <summary>
		/// Each constructor must create the native control before calling InitializeInput and
		/// hooking the events. If creation fails, the exception leaves no handlers attached.
		/// </summary>
		public CppButton (Form parent) : base(parent)
		{
			if (CppExternal.CppCreateControl (hWndParent, "BasicEnvCppButton", out cppControl) == 0)
			{
				throw new InvalidOperationException ("Could not create C++ button control");
			}
			this.InitializeInput ();
			this.GotActive += new EventHandler(CppButton_GotActive);
			this.LostActive += new EventHandler(CppButton_LostActive);
		}

		public CppButton (CppControl parent) : base(parent)
		{
			if (CppExternal.CppCreateControl (hWndParent, "BasicEnvCppButton", out cppControl) == 0)
			{
				throw new InvalidOperationException ("Could not create C++ button control");
			}
            this.InitializeInput ();
			this.GotActive += new EventHandler(CppButton_GotActive);
			this.LostActive += new EventHandler(CppButton_LostActive);
		}

		/// <summary>
		/// Unlike the other constructors, this one creates the control with CppCreateButton and
		/// passes the given name along.
		/// </summary>
		public CppButton (CppControl parent, String name) : base(parent)
		{
			if (CppExternal.CppCreateButton (hWndParent, "BasicEnvCppButton", name, out cppControl) == 0)
			{
				throw new InvalidOperationException ("Could not create C++ button control");
			}
            this.InitializeInput ();
			this.GotActive += new EventHandler(CppButton_GotActive);
			this.LostActive += new EventHandler(CppButton_LostActive);
		}
  
        private bool disposed = false;
        /// <summary>
        /// The lock and the disposed flag turn a repeated call into a no-op, so base.Dispose runs
        /// at most once.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            lock(this)
            {
                if (disposed)
                {
                    return;
                }
                if (disposing)
                {
                    // Removing a newly built delegate works because delegate equality compares
                    // target and method, so it matches the instance added in the constructor.
                    this.GotActive -= new EventHandler (CppButton_GotActive);
                    this.LostActive -= new EventHandler (CppButton_LostActive);
                }
                disposed = true;
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// These start as empty strings rather than null, because UpdateImage compares them against
        /// "" and concatenates them.
        /// </summary>
        private string imageName = "";
		private string imageScheme = "";
		private string imageVariant = "";
		
		/// <summary>
		/// Returns/sets a string containing image name for the control
		/// </summary>
		public override string ImageName
		{
			get
			{
				return this.imageName;
			}
			set
			{
				this.imageName = value;
				this.UpdateImage ();
			}
		}

		/// <summary>
		/// Return/set imageSheme in order to make exchange an image easier
		/// </summary>
		public override string ImageScheme
		{
			get
			{
				return this.imageScheme;
			}
			set
			{
				this.imageScheme = value;
				this.UpdateImage ();
			}
		}

		/// <summary>
		/// Return/set imageVariant in order to make exchange an image easier
		/// </summary>
		public override string ImageVariant
		{
			get
			{
				return this.imageVariant;
			}
			set
			{
				this.imageVariant = value;
				this.UpdateImage ();
			}
		}

        /// <summary>
		/// Sets the imageID
		/// </summary>
		private void UpdateImage()
		{
            // For example, name "OK", variant "DOWN" and scheme "DAY" give "OK_DOWN_DAY". With an
            // empty variant the result is "OK_DAY", because the variant and its underscore are
            // skipped.
            string imageID = this.imageName;
            if (this.imageVariant != "")
            {
                imageID = imageID + "_" + this.imageVariant;
            }
            imageID = imageID + "_" + this.imageScheme;

            // The ID is pushed only once both name and scheme are non-empty. Before that, a setter
            // only stores its part and the native image stays as it was.
            if ((this.imageName != "") && (this.imageScheme != ""))
            {
                this.ImageID = imageID;
            }
		}

		private string imageID = "";

		/// <summary>
		/// Returns/sets a string containing the image ID for the control
		/// </summary>
		public override string ImageID
		{
			get
			{
				return this.imageID;
			}
			set
			{
				// If the native call fails, imageID keeps its previous value, so the getter never
				// reports an image the control did not accept.
				if (CppExternal.CppSetImageID(this.cppControl, value) == 0)
				{
					throw new InvalidOperationException ("Could not set image of CppButton control");
				}
				this.imageID = value;
			}
		}

		private BorderStyle border;

		/// <summary>
		/// Border style
		/// </summary>
		public BorderStyle Border
		{
			get
			{
				return this.border;
			}
			set
			{
				// CppSetBorder takes style, width, color and 3D color together, so every border
				// setter resends the current values of the other three along with its new one.
				// Masking ToArgb with 0x00FFFFFF drops alpha and keeps 24-bit RGB. For example,
				// opaque red 0xFFFF0000 becomes 0x00FF0000.
				if (CppExternal.CppSetBorder (this.cppControl, (int)value, this.borderWidth, this.borderColor.ToArgb() & 0x00FFFFFF, this.borderColor3D.ToArgb() & 0x00FFFFFF) == 0)
				{
					throw new InvalidOperationException ("Could not set border of CppButton control");
				}
				this.border = value;
			}
		}

		/// <summary>
		/// These defaults are what the first border call sends for any value not yet set.
		/// </summary>
		private int borderWidth = 1;

		/// <summary>
		/// Border width in pixels
		/// </summary>
		public int BorderWidth
		{
			get
			{
				return this.borderWidth;
			}
			set
			{
				if (CppExternal.CppSetBorder (this.cppControl, (int)this.border, value, this.borderColor.ToArgb() & 0x00FFFFFF, this.borderColor3D.ToArgb() & 0x00FFFFFF) == 0)
				{
					throw new InvalidOperationException ("Could not set border width of CppButton control");
				}
				this.borderWidth = value;
			}
		}

		private Color borderColor = System.Drawing.Color.Black;

		/// <summary>
		/// Border color
		/// </summary>
		public System.Drawing.Color BorderColor
		{
			get
			{
				return this.borderColor;
			}
			set
			{
				if (CppExternal.CppSetBorder (this.cppControl, (int)this.border, this.borderWidth, value.ToArgb() & 0x00FFFFFF, this.borderColor3D.ToArgb() & 0x00FFFFFF) == 0)
				{
					throw new InvalidOperationException ("Could not set border color of CppButton control");
				}
				this.borderColor = value;
			}
		}

		private Color borderColor3D = System.Drawing.Color.Black;

		/// <summary>
		/// 3D border color
		/// </summary>
		public System.Drawing.Color BorderColor3D
		{
			get
			{
				return this.borderColor3D;
			}
			set
			{
				if (CppExternal.CppSetBorder (this.cppControl, (int)this.border, this.borderWidth, this.borderColor.ToArgb() & 0x00FFFFFF, value.ToArgb() & 0x00FFFFFF) == 0)
				{
					throw new InvalidOperationException ("Could not set border color 3D of CppButton control");
				}
				this.borderColor3D = value;
			}
		}

		/// <summary>
		/// Inverts the colors when the button is clicked.
		/// </summary>
		public bool InvertAtClick
		{
			// This property is write-only. The value is handed to the native control and not kept
			// here, and the same holds for InvertColors.
			set
			{
				if (CppExternal.CppSetInvertAtClick (this.cppControl, value) == 0)
				{
					throw new InvalidOperationException ("Could not set invert at click of CppButton control");
				}
			}
		}

		/// <summary>
		/// Inverts the colors.
		/// </summary>
		public bool InvertColors
		{
			set
			{
				if (CppExternal.CppSetInvertColors (this.cppControl, value) == 0)
				{
					throw new InvalidOperationException ("Could not set invert colors of CppButton control");
				}
			}
		}

		/// <summary>
		/// Horizontal and vertical image aligment
		/// </summary>
		public new CppTextAlign ImageAlign
		{
			set
			{
				// Both axes start at center, so a value not matched by the switch centers the
				// image.
				CppExternal.EnumTextAlignment hAlign = CppExternal.EnumTextAlignment.AlignCenter;
				CppExternal.EnumTextAlignment vAlign = CppExternal.EnumTextAlignment.AlignCenter;

				switch (value)
				{
				// The vertical axis reuses the horizontal enum: AlignLeft stands for top,
				// AlignCenter for middle and AlignRight for bottom.
				case CppTextAlign.TopLeft:
					hAlign = CppExternal.EnumTextAlignment.AlignLeft;
					vAlign = CppExternal.EnumTextAlignment.AlignLeft;
					break;
				case CppTextAlign.TopCenter:
					hAlign = CppExternal.EnumTextAlignment.AlignCenter;
					vAlign = CppExternal.EnumTextAlignment.AlignLeft;
					break;
				case CppTextAlign.TopRight:
					hAlign = CppExternal.EnumTextAlignment.AlignRight;
					vAlign = CppExternal.EnumTextAlignment.AlignLeft;
					break;
				case CppTextAlign.MiddleLeft:
					hAlign = CppExternal.EnumTextAlignment.AlignLeft;
					vAlign = CppExternal.EnumTextAlignment.AlignCenter;
					break;
				case CppTextAlign.MiddleCenter:
					hAlign = CppExternal.EnumTextAlignment.AlignCenter;
					vAlign = CppExternal.EnumTextAlignment.AlignCenter;
					break;
				case CppTextAlign.MiddleRight:
					hAlign = CppExternal.EnumTextAlignment.AlignRight;
					vAlign = CppExternal.EnumTextAlignment.AlignCenter;
					break;
				case CppTextAlign.BottomLeft:
					hAlign = CppExternal.EnumTextAlignment.AlignLeft;
					vAlign = CppExternal.EnumTextAlignment.AlignRight;
					break;
				case CppTextAlign.BottomCenter:
					hAlign = CppExternal.EnumTextAlignment.AlignCenter;
					vAlign = CppExternal.EnumTextAlignment.AlignRight;
					break;
				case CppTextAlign.BottomRight:
					hAlign = CppExternal.EnumTextAlignment.AlignRight;
					vAlign = CppExternal.EnumTextAlignment.AlignRight;
					break;
				}
				if (CppExternal.CppSetImageAlignment (this.cppControl, hAlign, vAlign) == 0)
				{
					throw new InvalidOperationException ("Could not set the text alignment for the C++ control");
				}
			}
		}

		/// <summary>
		///  Sets the image for a notification level status button
		/// </summary>
		/// <param name="category"> notification level status </param>
		/// <param name="small"> normal size true or false </param>
		public void SetSmiley (CppExternal.StatusCategory category, bool small)
		{
			// Setting ImageName here goes through UpdateImage, so the smiley appears only if
			// ImageScheme is already non-empty. Green and any unlisted category just hide the
			// button.
			switch (category)
			{
				case CppExternal.StatusCategory.green:
					this.Visible = false;
					break;
				case CppExternal.StatusCategory.yellow:
					this.Visible = true;
					this.ImageName = (small ? "SMILEY_NEUTRALSMALL" : "SMILEY_NEUTRAL");
					break;
				case CppExternal.StatusCategory.red:
					this.Visible = true;
					this.ImageName = (small ? "SMILEY_UNHAPPYSMALL" : "SMILEY_UNHAPPY");
					break;
				case CppExternal.StatusCategory.exclude:
					this.Visible = true;
					this.ImageName = (small ? "SMILEY_EXCLUDESMALL" : "SMILEY_EXCLUDE");
					break;
				default:
					this.Visible = false;
					break;
			}
		}

		/// <summary>
		/// Sets the border width and color of the focussed control to the active values
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void CppButton_GotActive(object sender, EventArgs e)
		{
			// A fixed style value and ActiveElementWidth are sent instead of the stored border.
			// ActiveElementColor is used for both color slots. The stored border fields stay
			// untouched, so LostActive can restore them later.
			if (CppExternal.CppSetBorder (this.cppControl, 0xFFFF, this.ActiveElementWidth, this.ActiveElementColor.ToArgb() & 0x00FFFFFF, this.ActiveElementColor.ToArgb() & 0x00FFFFFF) == 0)
			{
				throw new InvalidOperationException ("CppButton_GotActive: Could not set border for the C++ control");
			}
		}

		/// <summary>
		/// Sets the border width and color of the focussed control to the inactive values
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void CppButton_LostActive(object sender, EventArgs e)
		{
			// This restores the stored style and width, but sends ForeColor for both colors rather
			// than borderColor and borderColor3D.
			if (CppExternal.CppSetBorder (this.cppControl, (int)this.border, this.borderWidth, this.ForeColor.ToArgb() & 0x00FFFFFF, this.ForeColor.ToArgb() & 0x00FFFFFF) == 0)
			{
				throw new InvalidOperationException ("CppButton_LostActive: Could not set border for the C++ control");
			}
		}

		/// <summary>
		/// Returns the name of the control
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			// For example, if the base text is "CppButton" and no image name is set, the result is
			// "CppButton(" plus Text plus ")". Otherwise the image name goes inside the brackets.
			string name = base.ToString();
			if (this.imageName == "")
			{
				name = name + "(" + this.Text + ")";
			}
			else
			{
				name = name + "(" + this.imageName + ")";
			}
			return name;
		}
    }
}
