/*
 * Builds a two-line composite status panel: the first line holds a setup panel with a centered
 * channel label beside it, and the second holds a second setup panel with new and delete image
 * buttons. The constructor creates and places the children. Overridden style and Row/Column
 * setters push each value down to the children. Write-only string properties fill in the displayed
 * texts. Clicks on the five interactive children mark that child active and re-raise the click as
 * a panel-level event whose sender is the panel itself.
 */
using System;
using System.Drawing;

namespace PRIROLOR.BasicEnv.Presentation
{
	public class CppTransducerStatusPanel : CppCompositeControl
	{
		public CppSetupPanel current;
		public CppSetupPanel input;
		public CppLabel channel;
		public CppButton newButton;
		public CppButton deleteButton;

		// Initialize the CppControl

		public CppTransducerStatusPanel (CppControl parent) : base (parent)
		{
			// The panel starts one line below its parent's origin and spans two lines, so children
			// at y = 0 and y = LineHeight fill its first and second lines.
			Bounds = new Rectangle (0, CppControlStyle.LineHeight, 240, 2 * CppControlStyle.LineHeight);
			current = new CppSetupPanel (this);
			CppControls.Add (current);
			current.Location = new Point (CppControlStyle.Margin, 0);
			current.LabelValue.Click += new EventHandler (current_Click);
			channel = new CppLabel (this);
			CppControls.Add (channel);
			// Starting x of 86 is the same position ChannelValue uses when the label is hidden.
			channel.Bounds = new Rectangle (86, 0, 40, CppControlStyle.LineHeight);
			channel.Click += new EventHandler (channel_Click);
			channel.Text = "";
			channel.BringToFront ();
			channel.TextAlign = CppTextAlign.MiddleCenter;
			channel.ActivePossible = true;
			input = new CppSetupPanel (this);
			CppControls.Add (input);
			input.Location = new Point (CppControlStyle.Margin, CppControlStyle.LineHeight);
			input.LabelValue.Click += new EventHandler (input_Click);
			input.ParamText = "";

			newButton = new CppButton (this);
			// The new and delete buttons share the second line with the input panel and are
			// brought to front so they draw over it.
			newButton.Bounds = new Rectangle (CppControlStyle.Margin, 
											  CppControlStyle.LineHeight, 
											  31, 
											  CppControlStyle.LineHeight);
			newButton.ImageName = "NEWTRANSDUCER";
			newButton.ActivePossible = true;
			newButton.Click += new EventHandler (newButton_Click);
			CppControls.Add (newButton);
			newButton.BringToFront ();

			deleteButton = new CppButton (this);
			// With the fixed width of 31, the delete button starts 41 pixels right of the margin,
			// leaving a 10-pixel gap after the new button.
			deleteButton.Bounds = new Rectangle (CppControlStyle.Margin + newButton.Width + 10, 
												 CppControlStyle.LineHeight, 
												 31, 
												 CppControlStyle.LineHeight);
			deleteButton.ImageName = "DELETETRANSDUCER";
			deleteButton.ActivePossible = true;
			deleteButton.Click += new EventHandler (deleteButton_Click);
			CppControls.Add (deleteButton);
			deleteButton.BringToFront ();

			// Must come after every child exists, because the overridden Row and Column setters
			// write to all five children; setting them earlier would dereference null fields.
			Row = 0;
			Column = 0;
		}

		// Dispose

		private bool disposed = false;

		/// <summary>
		/// The disposed flag makes repeated calls return at once, so handlers are detached and
		/// base.Dispose runs only once.
		/// </summary>
		protected override void Dispose (bool disposing)
		{
			if (disposed) {
				return;
			}
			if (disposing) {
				// remove events
				current.LabelValue.Click -= new System.EventHandler (current_Click);
				input.LabelValue.Click -= new System.EventHandler (input_Click);
				channel.Click -= new System.EventHandler (channel_Click);
				newButton.Click -= new System.EventHandler (newButton_Click);
				deleteButton.Click -= new System.EventHandler (deleteButton_Click);
			}
			disposed = true;
			base.Dispose (disposing);
		}

		// Properties

		public override Font Font {
			get {
				return base.Font;
			}
			set {
				base.Font = value;
				// Only the two setup panels receive the font; the label and buttons keep their
				// own.
				current.Font = value;
				input.Font = value;
			}
		}

		public override string ImageScheme {
			get {
				return base.ImageScheme;
			}
			set {
				base.ImageScheme = value;
				deleteButton.ImageScheme = value;
				newButton.ImageScheme = value;
			}
		}

		public override Color BackColor {
			get {
				return base.BackColor;
			}
			set {
				base.BackColor = value;
				current.BackColor = value;
				newButton.BackColor = value;
				deleteButton.BackColor = value;
				input.BackColor = value;
				channel.BackColor = value;
			}
		}

		public override Color ForeColor {
			get {
				return base.ForeColor;
			}
			set {

				base.ForeColor = value;
				current.ForeColor = value;
				newButton.ForeColor = value;
				deleteButton.ForeColor = value;
				input.ForeColor = value;
				channel.ForeColor = value;
			}
		}

		public override Color ActiveElementColor {
			get {
				return base.ActiveElementColor;
			}
			set {
				base.ActiveElementColor = value;
				current.ActiveElementColor = value;
				newButton.ActiveElementColor = value;
				deleteButton.ActiveElementColor = value;
				input.ActiveElementColor = value;
				channel.ActiveElementColor = value;
			}
		}

		public override int ActiveElementWidth {
			get {
				return base.ActiveElementWidth;
			}
			set {
				base.ActiveElementWidth = value;
				current.ActiveElementWidth = value;
				newButton.ActiveElementWidth = value;
				deleteButton.ActiveElementWidth = value;
				input.ActiveElementWidth = value;
				channel.ActiveElementWidth = value;
			}
		}

		public override int Row {
			get {
				return base.Row;
			}
			set {
				base.Row = value;
				// Children take grid positions relative to the panel. The input panel and both
				// buttons sit one row lower than the panel's own row.
				newButton.Row = value + 1;
				deleteButton.Row = value + 1;
				current.Row = value;
				input.Row = value + 1;
				channel.Row = value;
			}
		}

		public override int Column {
			get {
				return base.Column;
			}
			set {
				base.Column = value;
				newButton.Column = value;
				// With Column = 0, the columns are: new button 0, delete button 3, channel 4,
				// input panel 5, and current panel 0.
				deleteButton.Column = value+3;
				current.Column = value;
				input.Column = value+5;
				channel.Column = value+4;
			}
		}

		/// <summary>
		/// Write-only setters that forward text to the matching child. Reading these values
		/// requires going to the child directly.
		/// </summary>
		public string Name {
			set {
				current.ParamText = value;
			}
		}

		public string Value {
			set {
				current.ValueText = value;
			}
		}

		public string InputValue {
			set {
				input.ValueText = value;
			}
		}

		public string ChannelValue {
			set {
				// The text is set first, then the label is moved based on its current visibility:
				// x = 60 when visible, x = 86 (the constructor's position) when hidden.
				channel.Text = value;
				if (channel.Visible) {
					channel.Bounds = new Rectangle (60, 0, 40, CppControlStyle.LineHeight);
				} else {
					channel.Bounds = new Rectangle (86, 0, 40, CppControlStyle.LineHeight);
				}
			}
		}

		// Events

		private EventHandler newButton_ClickDelegate = null;
		/// <summary>
		/// Panel-level events are stored in private delegate fields through explicit add/remove, so
		/// the child click handlers below can invoke them.
		/// </summary>
		public event EventHandler NewButtonClick {
			add {
				newButton_ClickDelegate += value;
			}
			remove {
				newButton_ClickDelegate -= value;
			}
		}

		private EventHandler deleteButton_ClickDelegate = null;
		public event EventHandler DeleteButtonClick {
			add {
				deleteButton_ClickDelegate += value;
			}
			remove {
				deleteButton_ClickDelegate -= value;
			}
		}

		private EventHandler current_ClickDelegate = null;
		public event EventHandler CurrentClick {
			add {
				current_ClickDelegate += value;
			}
			remove {
				current_ClickDelegate -= value;
			}
		}

		private EventHandler input_ClickDelegate = null;
		public event EventHandler InputClick {
			add {
				input_ClickDelegate += value;
			}
			remove {
				input_ClickDelegate -= value;
			}
		}

		private EventHandler channel_ClickDelegate = null;
		public event EventHandler ChannelClick {
			add {
				channel_ClickDelegate += value;
			}
			remove {
				channel_ClickDelegate -= value;
			}
		}

		private void newButton_Click (object sender, EventArgs e)
		{
			// The button is marked active before subscribers run, so they already see the new
			// active state.
			newButton.IsActive = true;
			if (newButton_ClickDelegate != null) {
				// The panel, not the child button, is passed as sender. The null check skips the
				// call when no one has subscribed.
				newButton_ClickDelegate (this, e);
			}
		}

		private void deleteButton_Click (object sender, EventArgs e)
		{
			deleteButton.IsActive = true;
			if (deleteButton_ClickDelegate != null) {
				deleteButton_ClickDelegate (this, e);
			}
		}

		private void current_Click (object sender, EventArgs e)
		{
			// For the setup panels, only the clicked value label is activated, not the whole setup
			// panel.
			current.LabelValue.IsActive = true;
			if (current_ClickDelegate != null) {
				current_ClickDelegate (this, e);
			}
		}

		private void input_Click (object sender, EventArgs e)
		{
			input.LabelValue.IsActive = true;
			if (input_ClickDelegate != null) {
				input_ClickDelegate (this, e);
			}
		}

		private void channel_Click (object sender, EventArgs e)
		{
			// The channel label is activated as a whole, like the buttons, before the click is
			// forwarded with the panel as sender.
			channel.IsActive = true;
			if (channel_ClickDelegate != null) {
				channel_ClickDelegate (this, e);
			}
		}
	}
}
