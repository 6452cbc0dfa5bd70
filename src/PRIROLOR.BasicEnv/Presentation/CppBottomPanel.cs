/*
 * Builds a 240x20 strip on row 15 that holds four image buttons and a time readout, and moves a
 * single highlight across them with the arrow keys or with clicks. The highlight position is kept
 * in currentActiveIndex, an index into CppControls. The Add calls in the constructor fix that
 * order as menu 0, contrast 1, help 2, battery 3 and time panel 4, and every click and key handler
 * relies on it. Spacing sizes the time panel to its text and spreads the buttons evenly over the
 * remaining width. TimeText reruns Spacing only when the length of the text changes.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace PRIROLOR.BasicEnv.Presentation
{
	#region BottomPanel View

	public class CppBottomPanel: CppCompositeControl
	{
		CppButton menuButton;
		CppButton contrastButton;
		CppButton helpButton;
		CppButton batteryButton;
		CppLabel  timeLabel;
		CppPanel  timePanel;

		/// <summary>
		/// Index into CppControls of the highlighted child. keyDown keeps it between 0 and the last
		/// index, and gotActive restores it when the panel becomes active again.
		/// </summary>
		int currentActiveIndex = 0;
		/// <summary>
		/// Character count of the last time text that was laid out. It starts at 0, so the first
		/// TimeText assignment always reruns Spacing, even though the constructor already laid out
		/// for an 8-character string.
		/// </summary>
		int currentTimeLength = 0;

		public enum BatteryStatus
		{
			Full,
			High,
			Low,
			Critical,
			Charging,
			Unknown,
		}
		private BatteryStatus batteryState;			// current battery state

		#region constructor / destructor / disposal function

		bool disposed = false;
		public CppBottomPanel(CppControl parent) 
			: base(parent)
		{
			// basic initialization
			this.Bounds = new Rectangle(0, 300, 240, 20);
			this.Row = 15;
			this.Column = 0;
			this.ActivePossible = true;

			// The base handlers are replaced by gotActive and lostActive, so activation highlights
			// one child chosen by currentActiveIndex.
			this.GotActive -= new EventHandler(this.CppPanel_GotActive);	// remove base handler
			this.LostActive -= new EventHandler(this.CppPanel_LostActive);	// remove base handler
			this.GotActive += new EventHandler(this.gotActive);
			this.LostActive += new EventHandler(this.lostActive);
			this.KeyDown +=new KeyEventHandler(this.keyDown);

			// init menu button
			menuButton = new CppButton(this, "menuButton");
			// Added first, so it is index 0 in CppControls. The click handlers' hard-coded indices
			// depend on this add order, so inserting or reordering children shifts which child
			// each index selects.
			this.CppControls.Add(menuButton);
			menuButton.Size = new System.Drawing.Size(24, 18);
			menuButton.Row = 15; menuButton.Column = 0;
			menuButton.ImageName = "MENU";
			menuButton.Click += new EventHandler(this.menuButton_Click);

			// init contrast button
			contrastButton = new CppButton(this);
			this.CppControls.Add(contrastButton);
			contrastButton.Size = new System.Drawing.Size(18, 18);
			contrastButton.Row = 15; contrastButton.Column = 3;
			contrastButton.ImageName = "CONTRAST";
			contrastButton.Click += new EventHandler(this.contrastButton_Click);
			
			// init help button
			helpButton = new CppButton(this);
			this.CppControls.Add(helpButton);
			helpButton.Size = new System.Drawing.Size(14, 17);
			helpButton.Row = 15; helpButton.Column = 6;
			helpButton.ImageName = "HELP";
			helpButton.Click += new EventHandler(this.helpButton_Click);

			// init battery button
			batteryButton = new CppButton(this);
			this.CppControls.Add(batteryButton);
			batteryButton.Size = new System.Drawing.Size(33, 14);
			batteryButton.Row = 15; batteryButton.Column = 9;
			batteryButton.ImageName = "BATTERYFULL";
			batteryButton.Click += new EventHandler(this.batteryButton_Click);
			
			// init time line 
			timePanel = new CppPanel(this);
			this.CppControls.Add(timePanel);
			timePanel.Height = 18;
			timePanel.Row = 15; timePanel.Column = 12;
			timePanel.Click += new EventHandler(this.timePanel_Click);

			// The label sits in the time panel's own child list, not in this panel's CppControls,
			// so it is never selected by index; its clicks are forwarded to timePanel_Click.
			timeLabel = new CppLabel(timePanel);
			timePanel.CppControls.Add(timeLabel);
			timeLabel.Height = 14;
			timeLabel.Row = 15; timeLabel.Column = 12;
			timeLabel.LeftMargin = 2; timeLabel.RightMargin = 2;
			timeLabel.Location = new System.Drawing.Point(2, 2);
			timeLabel.TextAlign = CppTextAlign.MiddleCenter;
			timeLabel.Text = "";
			timeLabel.Click += new EventHandler(this.timeLabel_Click);

			// Lays out for a typical 8-character clock string so that the buttons are placed
			// before any time text arrives.
			Spacing("22:22:22", 8);
}

		/// <summary>
		/// Removing handlers with new delegate instances works because delegates compare equal by
		/// target and method. The disposed flag keeps a second call from unsubscribing again or
		/// disposing the base twice.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (!disposed)
			{
				if (disposing)
				{
					menuButton.Click -= new EventHandler(this.menuButton_Click);
					contrastButton.Click -= new EventHandler(this.contrastButton_Click);
					helpButton.Click -= new EventHandler(this.helpButton_Click);
					batteryButton.Click -= new EventHandler(this.batteryButton_Click);
					timeLabel.Click -= new EventHandler(this.timeLabel_Click);
					timePanel.Click -= new EventHandler(this.timePanel_Click);
					this.GotActive -= new EventHandler(this.gotActive);
					this.LostActive -= new EventHandler(this.lostActive);
					this.KeyDown -= new KeyEventHandler(this.keyDown);
				}
				disposed = true;
				base.Dispose(disposing);
			}
		}
		#endregion

		#region property override

		public override string ImageScheme {
			get {return base.ImageScheme;}
			set {
				base.ImageScheme = value;
				menuButton.ImageScheme = value;
				contrastButton.ImageScheme = value;
				helpButton.ImageScheme = value;
				batteryButton.ImageScheme = value;
			}
		}

		public override Color BackColor {
			get {return base.BackColor;}
			set {
				base.BackColor = value; 
				menuButton.BackColor = value; contrastButton.BackColor = value; 
				helpButton.BackColor = value;
				batteryButton.BackColor = value;
				timePanel.BackColor = value; timeLabel.BackColor = value;
			}
		}
		
		/// <summary>
		/// Only the time panel and label take the text colour; the buttons do not receive it.
		/// </summary>
		public override Color ForeColor {
			get {return base.ForeColor;}
			set {
				base.ForeColor = value; 
				timePanel.ForeColor = value; timeLabel.ForeColor = value;
			}
		}

		public override Color ActiveElementColor {
			get {return base.ActiveElementColor;}
			set {
				base.ActiveElementColor = value;
				menuButton.ActiveElementColor = value; contrastButton.ActiveElementColor = value; 
				helpButton.ActiveElementColor = value; batteryButton.ActiveElementColor = value;
				timePanel.ActiveElementColor = value; timeLabel.ActiveElementColor = value;
			}
		}

		public override int ActiveElementWidth {
			get {return base.ActiveElementWidth;}
			set { 
				base.ActiveElementWidth = value;
				menuButton.ActiveElementWidth = value; contrastButton.ActiveElementWidth = value;
				helpButton.ActiveElementWidth = value; batteryButton.ActiveElementWidth = value;
				timePanel.ActiveElementWidth = value; timeLabel.ActiveElementWidth = value;
			}
		}

		/// <summary>
		/// Maps each state to an image name on the battery button. Unknown falls into the default
		/// branch, so the button keeps whatever image the previous state set.
		/// </summary>
		public BatteryStatus BatteryState
		{
			get { return batteryState; }
			set
			{
				batteryState = value;
				switch (batteryState)
				{
					default: break;
					case BatteryStatus.Full: batteryButton.ImageName = "BATTERYFULL"; break;
					case BatteryStatus.High: batteryButton.ImageName = "BATTERYHIGH"; break;
					case BatteryStatus.Low: batteryButton.ImageName = "BATTERYLOW"; break;
					case BatteryStatus.Critical: batteryButton.ImageName = "BATTERYCRITICAL"; break;
					case BatteryStatus.Charging: batteryButton.ImageName = "BATTERYCHARGE"; break;
				}
			}
		}

		public CppButton MenuButton {get {return menuButton;}}
		public CppButton ContrastButton {get {return contrastButton;}}
		public CppButton HelpButton {get {return helpButton;}}
		public CppButton BatteryButton {get {return batteryButton;}}

		public CppPanel TimePanel {get {return timePanel;}}
		public CppLabel TimeLabel { get { return timeLabel; } }

		/// <summary>
		/// The value must not be null, since its Length is read first. Layout is redone only when
		/// the character count changes, so a string of the same length reuses the width measured
		/// for the earlier one. For example, "9:05:00" after "10:05:00" triggers Spacing, but
		/// "10:06:00" after "10:05:00" does not.
		/// </summary>
		public string TimeText
		{
			set {
				// correct location only, if text length is changed
				int timeTextLen = value.Length;
				if (timeTextLen != currentTimeLength)
				{
					Spacing(value, timeTextLen);
					currentTimeLength = timeTextLen;
				}
				timeLabel.Text = value;
			}
		}
		/// <summary>
		/// Sizes the time label to the measured text width plus 6, and the panel to that plus 2 and
		/// two margins, then pins the panel to the right edge. The leftover width is split into
		/// four equal gaps between the five children. The button widths sum to 89, so on a 240-wide
		/// panel dist is (240 - 2*Margin - 89 - timePanel.Width) / 4 in integer division, and up to
		/// 3 pixels of remainder stay at the right.
		/// </summary>
		void Spacing(string newString, int length)
		{
			string text = newString;
			int newTextWidth = 6 + timeLabel.GetTextWidth(text);					
			timeLabel.Width = newTextWidth;
			timePanel.Width = newTextWidth +2+ CppControlStyle.Margin*2;
			
			// controls arrangement
			int dist = 
					(this.Width - (2 *CppControlStyle.Margin + menuButton.Width + contrastButton.Width + helpButton.Width + batteryButton.Width + timePanel.Width))/4;
			
			// Buttons are centred vertically in the 20-pixel height by (20 - height)/2. That gives
			// 1 for the 18-high menu button, 1 for the 17-high help button after integer division,
			// and 3 for the 14-high battery button.
			menuButton.Location = new System.Drawing.Point(CppControlStyle.Margin, (20-menuButton.Height)/2);
			contrastButton.Location = new System.Drawing.Point(menuButton.Location.X + menuButton.Width + dist, (20-contrastButton.Height)/2);
			helpButton.Location = new System.Drawing.Point(contrastButton.Location.X + contrastButton.Width + dist, (20-helpButton.Height)/2);
			batteryButton.Location = new System.Drawing.Point(helpButton.Location.X + helpButton.Width + dist, (20-batteryButton.Height)/2);
			timePanel.Location = new System.Drawing.Point(this.Width - timePanel.Width - CppControlStyle.Margin, 1);
		}
		#endregion

		#region private events

		/// <summary>
		/// Compares by reference, so only the child that is sender becomes active. A null sender,
		/// such as the result of a failed "as" cast, clears every child.
		/// </summary>
		private void SetActive(CppControl sender)
		{
			for (int i=0; i< CppControls.Count; i++)			
			{
				((CppControl)CppControls[i]).IsActive = (sender == CppControls[i]);
			}
		}

		private void gotActive(object sender, EventArgs e)
		{
			SetActive(CppControls[currentActiveIndex] as CppControl);

		}

		/// <summary>
		/// currentActiveIndex is left unchanged, so the next gotActive brings back the same
		/// highlight.
		/// </summary>
		private void lostActive(object sender, EventArgs e)
		{
			// reset all controls
			for (int i = 0; i < CppControls.Count; i++)
				((CppControl)CppControls[i]).IsActive = false;
		}

		/// <summary>
		/// Right and Left step the index and clamp at the ends instead of wrapping, and Down jumps
		/// back to the menu button. Enter clicks the highlighted child, whose own click handler
		/// then sets the same index again. Other keys are ignored.
		/// </summary>
		private void keyDown(object sender, KeyEventArgs e)
		{
			// handle key arrow right/left
			switch (e.KeyData)
			{
				case Keys.Right:			// arrow right
					currentActiveIndex++;
					if (currentActiveIndex >= CppControls.Count)
						currentActiveIndex = CppControls.Count -1;
					SetActive(CppControls[currentActiveIndex] as CppControl);
					break;

				case Keys.Left:				// arrow left
					currentActiveIndex--;
					if (currentActiveIndex < 0)
						currentActiveIndex = 0;
					SetActive(CppControls[currentActiveIndex] as CppControl);
					break;

				case Keys.Enter:
					((CppControl)CppControls[currentActiveIndex]).PerformClick();
					break;

				case Keys.Down:
					currentActiveIndex = 0;
					SetActive(CppControls[currentActiveIndex] as CppControl);
					break;
			}
		}

		/// <summary>
		/// Each click handler activates the whole panel and moves the highlight to the clicked
		/// child by its fixed CppControls index.
		/// </summary>
		private void menuButton_Click(object sender, EventArgs e)
		{
			IsActive = true;
			currentActiveIndex = 0;
			SetActive(CppControls[currentActiveIndex] as CppControl);
		}

		private void contrastButton_Click(object sender, EventArgs e)
		{
			IsActive = true;
			currentActiveIndex = 1;
			SetActive(CppControls[currentActiveIndex] as CppControl);
		}

		private void helpButton_Click(object sender, EventArgs e)
		{
			IsActive = true;
			currentActiveIndex = 2;
			SetActive(CppControls[currentActiveIndex] as CppControl);
		}

		private void batteryButton_Click(object sender, EventArgs e)
		{
			IsActive = true;
			currentActiveIndex = 3;
			SetActive(CppControls[currentActiveIndex] as CppControl);
		}

		/// <summary>
		/// The sender is the label, so its Parent is the time panel. A sender that is not a
		/// CppControl turns the as-cast into null, and reading Parent then throws.
		/// </summary>
		private void timeLabel_Click(object sender, EventArgs e)
		{
			timePanel_Click((sender as CppControl).Parent, e);
		}

		private void timePanel_Click(object sender, EventArgs e)
		{
			IsActive = true;
			currentActiveIndex = 4;
			SetActive(CppControls[currentActiveIndex] as CppControl);
		}

		#endregion
	}

	#endregion
}
