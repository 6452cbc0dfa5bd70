/*
 * Provides a small minimized pop-up bar, 60 by 23 pixels at (158,0), holding maximize and return
 * buttons that draw a thicker border while active. The bar raises its events only when called:
 * Cancel raises Closing(false) and Apply raises Applying. Once a parameter is assigned, Up and
 * Down on either button step its value by the SetLimits step, clamped to the limits, and pass the
 * result through Apply. A latch then blocks further steps until the owner calls UpdateDone.
 */
using System;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Drawing;
using System.Windows.Forms;
using PRIROLOR.Platform.Utility;



namespace PRIROLOR.BasicEnv.Presentation
{
	public class CppPopUpMinimized : CppCompositeControl, IMessageBox, IModalControl
	{
		// Fields
		public event OnClosing Closing;
		public event OnApplying Applying;

		public delegate void OnApplying(float fValue);

		private IParameter parameter = null;
		/// <summary>
		/// Spin latch: set by Spin and cleared only by UpdateDone.
		/// </summary>
		bool hasSpinned = false;
		private float fLowest, fHighest, fStep;


		//Controls
		private CppButton maximizeButton;
		private CppButton returnButton;
		private CppPopUpPanel popupPanel;

		private bool disposed = false;
		/// <summary>
		/// Always reports 0 buttons, and assignments are ignored.
		/// </summary>
		public int Buttons
		{
			set	{}
			get
			{
				return 0;
			}
		}

		public void Cancel()
		{
			// Raises Closing with false when there is a subscriber; no other member of this class
			// raises it.
			if (Closing != null)
				Closing(false);
		}

		// Constructor
		public CppPopUpMinimized(CppControl parent)
			: base (parent)
		{
			// Common attributes for all the constructors
			Row = 0;
			Column = 0;
			Height = 23;
			Width = 60;
			Location = new System.Drawing.Point(158,0);
			Border = BorderStyle.BorderAll;
			BorderWidth = 1;


			this.returnButton = new CppButton(this);
			this.CppControls.Add(this.returnButton);
			this.returnButton.Row = 0;
			this.returnButton.Column = 1;
			this.returnButton.Height = 18;
			this.returnButton.Width = 17;
			// Right-aligned with a 4-pixel gap; with the constructor's values, x = 60 - 4 - 17 =
			// 39 and y = 0 + (23 - 18) / 2 = 2.
			this.returnButton.Location = new System.Drawing.Point(Width - 4 - this.returnButton.Width, Location.Y + (Height - this.returnButton.Height)/2);
			this.returnButton.ImageName = "RETURN";
			this.returnButton.Border = BorderStyle.BorderAll;
			this.returnButton.GotActive += new EventHandler(returnButton_GotActive);
			this.returnButton.LostActive += new EventHandler(returnButton_LostActive);
			this.returnButton.BorderWidth = 1;
			this.returnButton.Visible = true;
			this.returnButton.ActivePossible = true;

			this.maximizeButton = new CppButton(this);
			this.CppControls.Add(this.maximizeButton);
			this.maximizeButton.Row = 0;
			this.maximizeButton.Column = 0;
			this.maximizeButton.Height = 18;
			this.maximizeButton.Width = 17;
			// Placed left of the return button with the same gap: x = 39 - 4 - 17 = 18.
			this.maximizeButton.Location = new System.Drawing.Point(returnButton.Location.X - 4 - this.maximizeButton.Width, Location.Y + (Height - this.maximizeButton.Height)/2);
			this.maximizeButton.ImageName = "MAXIMIZE";
			this.maximizeButton.Border = BorderStyle.BorderAll;
			this.maximizeButton.GotActive += new EventHandler(maximizeButton_GotActive);
			this.maximizeButton.LostActive += new EventHandler(maximizeButton_LostActive);
			this.maximizeButton.BorderWidth = 1;
			this.maximizeButton.Visible = true;
			this.maximizeButton.ActivePossible = true;
		}

		public override Color BackColor
		{
			get
			{
				return base.BackColor;
			}
			set
			{
				base.BackColor = value;
				returnButton.BackColor = value;
				maximizeButton.BackColor = value;
			}
		}
		public override Color ForeColor
		{
			get
			{
				return base.ForeColor;
			}
			set
			{
				// The foreground color also becomes the border color of the bar and of both
				// buttons.
				base.BorderColor = value;
				base.ForeColor = value;
				returnButton.BorderColor = value;
				returnButton.ForeColor = value;
				maximizeButton.BorderColor = value;
				maximizeButton.ForeColor = value;
			}
		}

		public override string ImageScheme
		{
			get
			{
				return base.ImageScheme;
			}
			set
			{
				base.ImageScheme = value;
				returnButton.ImageScheme = value;
				maximizeButton.ImageScheme = value;
			}
		}

		public CppButton MaximizeButton
		{
			get
			{
				return maximizeButton;
			}
		}
		public CppButton ReturnButton
		{
			get
			{
				return returnButton;
			}
		}

		public CppPopUpPanel PopUpPanel
		{
			get
			{
				return popupPanel;
			}
			set
			{
				// Only changes from null to a panel or from a panel to null are accepted;
				// assigning a different panel while one is held is ignored, so clear it first.
				if ((popupPanel == null && value != null) || (popupPanel!= null && value == null))
					popupPanel = value;		//So that we dont have to attach and detach all data
			}
		}

		public IParameter Parameter
		{
			get
			{
				return parameter;
			}

			set
			{
				// The first non-null parameter attaches the spin key handler to both buttons;
				// another non-null value while one is held is ignored, so the handlers are never
				// attached twice.
				if(value != null && parameter == null)
				{
					parameter = value;
					returnButton.KeyDown += new KeyEventHandler(popup_KeyDownSpin);
					maximizeButton.KeyDown += new KeyEventHandler(popup_KeyDownSpin);
				}
				// Null detaches the handlers, so spinning stops until a parameter is set again.
				if(value == null)
				{
					parameter = value;
					returnButton.KeyDown -= new KeyEventHandler(popup_KeyDownSpin);
					maximizeButton.KeyDown -= new KeyEventHandler(popup_KeyDownSpin);
				}
			}
		}

		//Implementation IDisposable		
		protected override void Dispose(bool disposing)
		{
			if (disposed)
				return;
			lock (this)
			{
				if (disposing)
				{
                    maximizeButton.GotActive -= new EventHandler(maximizeButton_GotActive);
                    maximizeButton.LostActive -= new EventHandler(maximizeButton_LostActive);
					maximizeButton.KeyDown -= new KeyEventHandler(popup_KeyDownSpin);
                    returnButton.GotActive -= new EventHandler(returnButton_GotActive);
                    returnButton.LostActive -= new EventHandler(returnButton_LostActive);
					returnButton.KeyDown -= new KeyEventHandler(popup_KeyDownSpin);
					parameter = null;
				}
				disposed = true;
				base.Dispose(disposing);
			}
		}

		// EventHandling methods
		private void returnButton_GotActive(object sender, EventArgs e)
		{
			returnButton.BorderWidth = 2;
		}

		private void maximizeButton_GotActive(object sender, EventArgs e)
		{
			maximizeButton.BorderWidth = 2;
		}

		private void returnButton_LostActive(object sender, EventArgs e)
		{
			returnButton.BorderWidth = 1;
		}

		private void maximizeButton_LostActive(object sender, EventArgs e)
		{
			maximizeButton.BorderWidth = 1;
		}

		/// <summary>
		/// Raises Applying only when there is a subscriber; without one the value is dropped, yet
		/// Spin has still set the latch.
		/// </summary>
		public void Apply(float fValue)
		{
			if (Applying != null)
				Applying(fValue);
		}
		public override void SetLimits(float lowest, float highest, float step)
		{
			fLowest = lowest;
			fHighest = highest;
			fStep = step;
		}
		/// <summary>
		/// The owner calls this after handling Applying; without it, only the first Up or Down
		/// press ever takes effect.
		/// </summary>
		public void UpdateDone()
		{
			hasSpinned = false;
		}

		/// <summary>
		/// One step of the spin wheel: the parameter's value moved up or down by the step and kept
		/// within the limits is handed to Applying. Further steps wait until the owner has applied it
		/// and released the latch.
		/// </summary>
		private void Spin(bool up)
		{
			// Example: ValueSingle 2, step 0.5 and lowest 0 give 1.5 on Down; from 0.2, Down gives
			// -0.3, which is clamped to 0.
			float value = parameter.ValueSingle + (up ? fStep : -fStep);
			if (value > fHighest)
				value = fHighest;
			if (value < fLowest)
				value = fLowest;
			hasSpinned = true;
			Apply(value);
		}

		private void popup_KeyDownSpin(object sender, KeyEventArgs e)
		{
			if (parameter != null)
			{
				// Right is listed but does nothing, and keys other than Up and Down are ignored as
				// well.
				switch (e.KeyData)
				{
					case Keys.Right:
						break;

					case Keys.Down:
						if (!hasSpinned)
							Spin(false);
						break;

					case Keys.Up:
						if (!hasSpinned)
							Spin(true);
						break;
				}
			}
		}

	}
}
