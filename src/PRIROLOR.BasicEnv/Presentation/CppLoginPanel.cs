/*
 * Builds a login panel out of an image button and a two-row panel of labels: a user caption and a
 * clickable user name on the first row, and a clickable confirm link on the second. Theme setters
 * such as colors, font and image settings pass their value down to the child controls. Setting any
 * of the three texts re-measures and repositions all labels through UpdateLabels. Clicks on the
 * two clickable labels are re-raised as the UserNameClick and OkClick events.
 */
using System;
using System.Drawing;

namespace PRIROLOR.BasicEnv.Presentation
{
	public class CppLoginPanel : CppCompositeControl
	{
		/// <summary>
		/// Public, unlike the other children, so outside code can reach the confirm label directly.
		/// </summary>
		public CppLabel okLabel;
		private CppButton imageButton;
		private CppLabel userLabel;
		private CppLabel userNameLabel;
		private CppPanel userPanel;
		/// <summary>
		/// Set on the first Dispose call so that later calls return before touching the labels or
		/// the base again.
		/// </summary>
		private bool disposed;

		
		public CppLoginPanel(CppControl parent)
			: base(parent)
		{
			// The panel starts one pixel left of its parent's origin and one line down, and is 15
			// lines tall.
			this.Bounds = new Rectangle(-1, CppControlStyle.LineHeight,
				242, 15 * CppControlStyle.LineHeight);

			imageButton = new CppButton(this);
			CppControls.Add(imageButton);
			// The image button is offset 20 pixels down but takes the panel's full width and
			// height.
			imageButton.Bounds = new Rectangle(0, 20, this.Width, this.Height);
			imageButton.ImageName = "LOAD";
		
			userPanel = new CppPanel(this);
			// The label panel has the image button's width (242 here) and room for two label rows.
			userPanel.Size = new Size(imageButton.Width, 2 * CppControlStyle.LineHeight);
			userPanel.BringToFront();
			CppControls.Add(userPanel);

			userLabel = new CppLabel(userPanel);
			userPanel.CppControls.Add(userLabel);
			userLabel.Height = CppControlStyle.LineHeight;

			userNameLabel = new CppLabel(userPanel);
			userPanel.CppControls.Add(userNameLabel);
			userNameLabel.Height = CppControlStyle.LineHeight;
			userNameLabel.TextAlign = CppTextAlign.MiddleRight; 
			userNameLabel.Click +=new EventHandler(userNameLabel_Click);
			// Row and Column, together with ActivePossible, place the user name at row 0 and the
			// confirm link at row 1 among the selectable elements.
			userNameLabel.Row = 0;
			userNameLabel.Column = 0;
			userNameLabel.ActivePossible = true;

			okLabel = new CppLabel(userPanel);
			userPanel.CppControls.Add(okLabel);
			okLabel.Height = CppControlStyle.LineHeight;
			okLabel.TextAlign = CppTextAlign.MiddleRight;
			okLabel.Click +=new EventHandler(okLabel_Click);
			okLabel.Row = 1;
			okLabel.Column = 0;
			okLabel.ActivePossible = true;
		}

		//-----------------------------------------------------------------
		protected override void Dispose(bool disposing)
		{
			if (disposed)
				return;

			if (disposing)
			{
				// A new EventHandler for the same method compares equal to the subscribed one, so
				// this removes the original handler.
				okLabel.Click -= new EventHandler(okLabel_Click);
				userNameLabel.Click -= new EventHandler(userNameLabel_Click);
			}
			disposed = true;

			base.Dispose(disposing);
		}
		#region Properties
		//-----------------------------------------------------------------
		public override string ImageScheme
		{
			get
			{
				return base.ImageScheme;
			}
			set
			{
				base.ImageScheme = value;
				// Of the children, only the image button gets the image scheme, since the labels
				// show no images.
				imageButton.ImageScheme = value;
			}
		}

		//-----------------------------------------------------------------
		public override string ImageVariant
		{
			get
			{
				return base.ImageVariant;
			}
			set
			{
				base.ImageVariant = value;
				imageButton.ImageVariant = value;
			}
		}

		//-----------------------------------------------------------------
		public override Font Font
		{
			get
			{
				return base.Font;
			}
			set
			{
				base.Font = value;
				userLabel.Font = value;
				userNameLabel.Font = value;
				okLabel.Font = value;
			}
		}

		//-----------------------------------------------------------------
		public override Color BackColor
		{
			get
			{
				return base.BackColor;
			}
			set
			{
				// The color goes to every child so that no part keeps an older background.
				base.BackColor = value;
				imageButton.BackColor = value;
				userPanel.BackColor = value;
				userLabel.BackColor = value;
				userNameLabel.BackColor = value;
				okLabel.BackColor = value;
			}
		}

		//-----------------------------------------------------------------
		public override Color ForeColor
		{
			get
			{
				return base.ForeColor;
			}
			set
			{
				base.ForeColor = value;
				imageButton.ForeColor = value;
				userPanel.ForeColor = value;
				userLabel.ForeColor = value;
				userNameLabel.ForeColor = value;
			}
		}
		//-----------------------------------------------------------------
		public override Color ActiveElementColor
		{
			get
			{
				return base.ActiveElementColor;
			}
			set
			{
				base.ActiveElementColor = value;
				imageButton.ActiveElementColor = value;
				userPanel.ActiveElementColor = value;
				userLabel.ActiveElementColor = value;
				userNameLabel.ActiveElementColor = value;
			}
		}

		//-----------------------------------------------------------------
		public override int ActiveElementWidth
		{
			get
			{
				return base.ActiveElementWidth;
			}
			set
			{
				base.ActiveElementWidth = value;
				imageButton.ActiveElementWidth = value;
				userPanel.ActiveElementWidth = value;
				userLabel.ActiveElementWidth = value;
				userNameLabel.ActiveElementWidth = value;
				okLabel.ActiveElementWidth = value;
			}
		}

		//-----------------------------------------------------------------
		public Color LinkColor
		{
			// Write-only: it colors the confirm link's text and its active highlight with one
			// value.
			set
			{
				okLabel.ForeColor = value;
				okLabel.ActiveElementColor = value;
			}
		}

		//-----------------------------------------------------------------
		private void userNameLabel_Click(object sender, EventArgs e)
		{
			// With no subscribers the click does nothing; the sender passed on is the label, not
			// this panel.
			if (UserNameClick != null)
				UserNameClick(sender, e);
		}

		public event EventHandler UserNameClick;

		//-----------------------------------------------------------------
		private void okLabel_Click(object sender, EventArgs e)
		{
			if (OkClick != null)
				OkClick(sender, e);
		}

		public event EventHandler OkClick;

		#region Visible texts

		//-----------------------------------------------------------------
		private void UpdateLabels()
		{
			// Each label is sized to its text plus 4 pixels and a margin on both sides; e.g. with
			// a text width of 50 and a Margin of 3 the width is 50 + 4 + 6 = 60.
			userLabel.Width = userLabel.GetTextWidth() + 4 + 2 * CppControlStyle.Margin;
			userLabel.Location = new Point(CppControlStyle.Margin, 0);

			userNameLabel.Width = userNameLabel.GetTextWidth() + 4 + 2 * CppControlStyle.Margin;
			// The user name is right-aligned against this panel's width, e.g. 242 - 3 - 60 = 179
			// for the numbers above, on the same row as the user caption.
			userNameLabel.Location = new Point(this.Width - CppControlStyle.Margin - userNameLabel.Width, userLabel.Location.Y);

			okLabel.Width = okLabel.GetTextWidth() + 4 + 2 * CppControlStyle.Margin;
			// The confirm link is right-aligned the same way, one line below the first row.
			okLabel.Location = new Point(this.Width - CppControlStyle.Margin - okLabel.Width,
				userLabel.Location.Y + CppControlStyle.LineHeight);
		}


		//-----------------------------------------------------------------
		public string UserText
		{
			get { return userLabel.Text; }
			set
			{ 
				userLabel.Text = value;
				// Layout depends on all three texts, so any change re-measures every label.
				UpdateLabels();
			}
		}

		//-----------------------------------------------------------------
		public string UserNameText
		{
			get { return userNameLabel.Text; }
			set 
			{
				userNameLabel.Text = value;
				UpdateLabels();
			}
		}

		//-----------------------------------------------------------------
		public string OkText
		{
			get { return okLabel.Text; }
			set 
			{	
				okLabel.Text = value;
				UpdateLabels();
			}
		}
		#endregion
		#endregion
	}

}
