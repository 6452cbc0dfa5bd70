/*
 * Builds a fixed-layout status strip with a state button at top left, a large scan number beside
 * it, a scan time beneath both, a one-pixel divider and a multi-line information area on the
 * right. The colour, border and image-scheme setters pass their values on to the child controls,
 * so the panel can be styled as one unit. The text properties can only be set, and they write
 * straight into the labels. MeasState turns a state string into a background colour and image ID
 * on the button.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
namespace PRIROLOR.BasicEnv.Presentation
{
	public class CppSIStatePanel : CppCompositeControl
	{
		/// <summary>
		/// Only stored and handed back through InUse; nothing else in this class reads it.
		/// </summary>
		bool inUse;

		CppButton measstate;
		CppMultiLineLabel information;
		CppLabel scanno;
		CppLabel scantime;
		CppPanel supplement;
		
		/// <summary>
		/// These fonts are given to the labels in the constructor, and the Font override ignores
		/// incoming values, so they stay in force.
		/// </summary>
		Font boldFont = new Font("Tahoma", 14, FontStyle.Bold);
		Font largeFont = new Font("Tahoma", 18, FontStyle.Regular);
		Font xLargeFont = new Font("Tahoma", 32, FontStyle.Bold);
		
		Color borderColor;

		bool disposed;

		public CppSIStatePanel(CppControl parent) : base(parent)
		{
			inUse = false;

			Border=BorderStyle.BorderAll;
			// The panel is 240 by 60 and its children sit inside a one-pixel border: the button at
			// x 1 to 36, the scan number at 36 to 94, the scan time below both at 1 to 94, the
			// divider at 94, and the information area at 95 to 239.
			Bounds = new Rectangle(0, 20, 240, 60);
			Row = 1;
			Column = 0;

			measstate = new CppButton(this);
			measstate.ActivePossible = false;
			measstate.Border = BorderStyle.BorderNone;
			measstate.Bounds = new Rectangle(1, 1, 35, 35);
			measstate.ImageAlign = CppTextAlign.MiddleCenter;
			CppControls.Add(measstate);

			scanno = new CppLabel(this);
			scanno.ActivePossible = false;
			scanno.Border = BorderStyle.BorderRight;
			scanno.Bounds = new Rectangle(36, 1, 58, 35);
			scanno.Font = xLargeFont;
			scanno.TextAlign = CppTextAlign.MiddleCenter;
			CppControls.Add(scanno);

			scantime = new CppLabel(this);
			scantime.ActivePossible = false;
			scantime.Border = BorderStyle.BorderTop;
			scantime.Bounds = new Rectangle(1, 36, 93, 23);
			scantime.Font = boldFont;
			scantime.TextAlign = CppTextAlign.TopLeft;
			CppControls.Add(scantime);

			supplement = new CppPanel(this);
			supplement.ActivePossible = false;
			supplement.Border = BorderStyle.BorderNone;
			// One pixel wide, so its BackColor serves as the vertical line between the left cells
			// and the information text.
			supplement.Bounds = new Rectangle(94, 1, 1, 58);
			CppControls.Add(supplement);

			information = new CppMultiLineLabel(this);
			information.ActivePossible = false;
			information.Bounds = new Rectangle(95, 1, 144, 58);
			information.Font = largeFont;
			information.TextAlign = CppTextAlign.TopLeft;
			CppControls.Add(information);
		}

		protected override void Dispose(bool disposing)
		{
			// Repeated Dispose calls return here without calling base.Dispose again.
			if (disposed) return;

			disposed = true;
			base.Dispose(disposing);
		}

		public Boolean InUse
		{
			get { return inUse; }
			set { inUse = value; }
		}

		/*******************************************************
		 * public String ImageScheme (property)
		 * Get and set the image scheme.
		 * The image scheme is used to select which set of
		 * images to use when e.g. more than one languge is supported.
		 *******************************************************/
		public override String ImageScheme
		{
			get { return base.ImageScheme; }
			set 
			{
				base.ImageScheme = value;
				measstate.ImageScheme = value;
			}
		}

		/*******************************************************
		 * public Color BorderColor (property)
		 *******************************************************/
		new public Color BorderColor
		{
			get { return borderColor; }
			set
			{
				// Kept in a field because this property hides the base one with new, so the getter
				// returns this value.
				borderColor = value;
				base.BorderColor = value;
				scanno.BorderColor = value;
				scantime.BorderColor = value;
				supplement.BackColor = value;
			}
		}

		/*******************************************************
		 * public Color BackColor (property)
		 * Get and set the background colour of the object.
		 *******************************************************/
		public override Color BackColor
		{
			get { return base.BackColor; }
			set 
			{
				base.BackColor = value;
				scantime.BackColor = value;
				scanno.BackColor = value;
				information.BackColor = value;
			}
		}

		/*******************************************************
		 * public Color ForeColor (property)
		 * Get and set the foreground colour of the object.
		 *******************************************************/
		public override Color ForeColor
		{
			get { return base.ForeColor; }
			set 
			{
				base.ForeColor = value;
				scantime.ForeColor = value;
				scanno.ForeColor = value;
				information.ForeColor = value;
				// ForeColor also recolours the divider, so whichever of ForeColor or BorderColor
				// was set last decides its colour. This setter also forces all three border widths
				// to 1.
				supplement.BackColor = value;
				base.BorderWidth = 1;
				scanno.BorderWidth = 1;
				scantime.BorderWidth = 1;
			}
		}

		/*******************************************************
		 * public Font Font (property)
		 * Get and set the font of the object.
		 *******************************************************/
		public override Font Font
		{
			get { return base.Font; }
			// Left empty, so the fixed fonts set in the constructor cannot be replaced through
			// this panel.
			set 
			{
				//Ignored
			}
		}

		public String MeasState
		{
			set 
			{ 
				// Any other string, including null, matches no case and leaves the button
				// unchanged.
				switch (value)
				{
					case "Paused":
					{
						measstate.BackColor = Color.FromArgb(255, 255, 0);
						measstate.ImageID = "BIGPAUSED";
						break;
					}
					case "Running":
					{
						measstate.BackColor = Color.FromArgb(0, 255, 0);
						measstate.ImageID = "BIGRUNNING";
						break;
					}
					case "Stored":
					{
						measstate.BackColor = Color.FromArgb(0, 255, 255);
						measstate.ImageID = "BIGSTOPPED";
						break;
					}
					case "Stopped":
					{
						// Copies the panel's BackColor as it is now, so a later BackColor change
						// does not reach the button.
						measstate.BackColor = this.BackColor;
						measstate.ImageID = "BIGSTOPPED";
						break;
					}
				}
			}
		}

		public String InfoText
		{
			set { information.Text = value; }
		}

		public String ScanNumber
		{
			set { scanno.Text = value; }
		}

		public String ScanTime
		{
			set { scantime.Text = value; }
		}
	}
}
