using System;
using System.Drawing;
using System.Windows.Forms;

namespace PRIROLOR.BasicEnv.Presentation
{
	/// <summary>
	/// Shows the loudspeaker and probe images. Both start hidden, and callers reveal them through
	/// the exposed buttons.
	/// </summary>
	public class CppSICompassPanel : CppCompositeControl
	{
		CppButton loudspeakerButton;
		CppButton probeButton;
		bool disposed;

		public CppSICompassPanel(CppControl parent) : base(parent)
		{
			// Row and column place the panel and its two buttons in the grid used for navigation.
			// Only the probe button can become active.
			Row = 5;
			Column = 0;
			Bounds = new Rectangle(25, 80, 190, 135);

			loudspeakerButton = new CppButton(this);
			loudspeakerButton.Row = 6;
			loudspeakerButton.Column = 3;
			// The loudspeaker occupies the top-right corner. The probe spans the full width below
			// it.
			loudspeakerButton.Bounds = new Rectangle(140, 0, 50, 49);
			loudspeakerButton.ImageName = "LOUDSPEAKER_RIGHT";
			loudspeakerButton.ActivePossible = false;
			loudspeakerButton.Visible = false;
			CppControls.Add(loudspeakerButton);
			// BringToFront keeps each button above any controls added before it.
			loudspeakerButton.BringToFront();

			probeButton = new CppButton(this);
			probeButton.Row = 8;
			probeButton.Column = 3;
			probeButton.Bounds = new Rectangle(0, 50, 190, 84);
			probeButton.ImageName = "SI_PROBE_LEFT";
			probeButton.ActivePossible = true;
			probeButton.Visible = false;
			CppControls.Add(probeButton);
			probeButton.BringToFront();
		}

		protected override void Dispose(bool disposing)
		{

			// The guard makes repeated Dispose calls do nothing. The buttons are released through
			// the base class.
			if (disposed) return;

			disposed = true;
			base.Dispose(disposing);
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
				// The scheme is passed to both buttons so their images come from the same set.
				probeButton.ImageScheme = value;
				loudspeakerButton.ImageScheme = value;
			}
		}


		/*******************************************************
		 * public Color ForeColor (property)
		 * Get and set the foreground colour of the object and all
		 * its buttons.
		 *******************************************************/
		public override Color ForeColor
		{
			get { return base.ForeColor; }
			set 
			{
                base.ForeColor = value;
				probeButton.ForeColor = value;
				loudspeakerButton.ForeColor = value;
			}
		}

		/*******************************************************
		 * public Font Font (property)
		 * Get and set the font of the object.
		 *******************************************************/
		public override Font Font
		{
			get { return base.Font; }
			set 
			{
				base.Font = value;
				loudspeakerButton.Font = value;
				probeButton.Font = value;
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
				loudspeakerButton.BackColor = value;
				probeButton.BackColor = value;
			}
		}

		/*******************************************************
		 * public Color ActiveElementColor (property)
		 * Get and set the colour of the lines drawn when the 
		 * object has been set active.
		 *******************************************************/
		public override Color ActiveElementColor
		{
			get { return base.ActiveElementColor; }
			set 
            {
                base.ActiveElementColor = value;
				loudspeakerButton.ActiveElementColor = value;
				probeButton.ActiveElementColor = value;
			}
		}

		/*******************************************************
		 * public int ActiveElementWidth (property)
		 * Get and set the width of the lines drawn when the 
		 * object has been set active
		 *******************************************************/
        public override int ActiveElementWidth
        {
            get { return base.ActiveElementWidth; }
            set 
			{
                base.ActiveElementWidth = value;
				loudspeakerButton.ActiveElementWidth = value;
				probeButton.ActiveElementWidth = value;
			}
        }

		public CppButton LoudspeakerButton
		{
			get { return loudspeakerButton; }
		}

		public CppButton ProbeButton
		{
			get { return probeButton; }
		}
	}
}
