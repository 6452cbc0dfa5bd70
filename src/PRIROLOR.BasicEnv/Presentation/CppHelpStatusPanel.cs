using System;
using System.Drawing;

namespace PRIROLOR.BasicEnv.Presentation
{
	/// <summary>
	/// Zusammengesetztes Steuerelement: Zweizeiliger Kopf einer Hilfsseite, zeigt die Pfadinformation.
	/// </summary>
	public class CppHelpStatusPanel : CppCompositeControl
	{
		/// <summary>
		/// Konstruktor
		/// </summary>
		/// <param name="parent">Eltern-Steuerelement</param>
		public CppHelpStatusPanel(CppControl parent) : base(parent)
		{
			backButton = new CppButton(this as CppControl);
			// The back button sits at the style margin on the first line. Contents starts at x =
			// 75 and About at x = 165, each 62 pixels wide.
			backButton.Bounds = new Rectangle(CppControlStyle.Margin, 0, 31, CppControlStyle.LineHeight);
			backButton.ImageName = "BACK";
			backButton.ActivePossible = true;
			backButton.Click += new EventHandler(backButton_Click);
			base.CppControls.Add(backButton);
		
			contentsLabel = new CppLabel(this as CppControl);
			contentsLabel.Bounds = new Rectangle(75, 0, 62, CppControlStyle.LineHeight);
			contentsLabel.ActivePossible = true;
			contentsLabel.TextAlign = CppTextAlign.MiddleCenter;
			contentsLabel.Click += new EventHandler(contentsLabel_Click);
			base.CppControls.Add(contentsLabel);			

			aboutLabel = new CppLabel(this as CppControl);
			aboutLabel.Bounds = new Rectangle(165, 0, 62, CppControlStyle.LineHeight);
			aboutLabel.ActivePossible = true;
			aboutLabel.TextAlign = CppTextAlign.MiddleCenter;
			aboutLabel.Click += new EventHandler(aboutLabel_Click);
			base.CppControls.Add(aboutLabel);

			// Row and Column are set last because their overrides write to the child controls,
			// which must exist by then.
			this.Row = 1;
			this.Column = 0;
		}

		protected override void Dispose(bool disposing)
		{
			// The flag makes a second Dispose a no-op, so handlers are unhooked and the base is
			// disposed only once.
			if (disposed)
				return;
			if (disposing) 
			{
				this.backButton.Click -= new EventHandler(backButton_Click);
				this.contentsLabel.Click -= new EventHandler(contentsLabel_Click);
				this.aboutLabel.Click -= new EventHandler(aboutLabel_Click);
			}
			disposed = true;
			base.Dispose (disposing);
		}

		/// <summary>
		/// Setzt die Schriftart des Steuerelements.
		/// </summary>
		/// <remarks>Wird auf alle eingehängten Steuerelemente gesetzt.</remarks>
		public override Font Font
		{
			get
			{
				return base.Font;
			}
			set
			{
				base.Font = value;
				this.aboutLabel.Font = value;
				this.contentsLabel.Font = value;
			}
		}

		/// <summary>
		/// Setzt die Grundeinstellungen für Typ und Version der Grafiken. Wird in allen eingehängten Steuerelementen gesetzt.
		/// </summary>
		public override string ImageScheme
		{
			get
			{
				return base.ImageScheme;
			}
			set
			{
				base.ImageScheme = value;
				// Only the back button shows an image, so only it receives the scheme.
				this.backButton.ImageScheme = value;				
			}
		}
		
		/// <summary>
		/// Setzt die Hintergrundfarbe des Steuerelements.
		/// </summary>
		/// <remarks>Wird auf alle eingehängten Steuerelemente gesetzt.</remarks>
		public override Color BackColor
		{
			get
			{
				return base.BackColor;
			}
			set
			{
				base.BackColor = value;
				this.backButton.BackColor = value;
				this.aboutLabel.BackColor = value;
				this.contentsLabel.BackColor = value;
			}
		}

		/// <summary>
		/// Setzt die Vordergrundfarbe des Steuerelements.
		/// </summary>
		/// <remarks>Wird auf alle eingehängten Steuerelemente gesetzt.</remarks>
		public override Color ForeColor
		{
			get
			{
				return base.ForeColor;
			}
			set
			{
				base.ForeColor = value;				
				// The two link labels keep their own text colour, which is set through LinkColor.
				this.backButton.ForeColor = value;				
			}
		}

		/// <summary>
		/// Setzt die Hintergrundfarbe des aktiven Elements.
		/// </summary>
		/// <remarks>Wird auf alle eingehängten Steuerelemente gesetzt.</remarks>
		public override Color ActiveElementColor
		{
			get
			{
				return base.ActiveElementColor;
			}
			set
			{
				base.ActiveElementColor = value;
				this.backButton.ActiveElementColor = value;
				this.aboutLabel.ActiveElementColor = value;
				this.contentsLabel.ActiveElementColor = value;
			}
		}

		/// <summary>
		/// Setzt die Breite des aktiven Randes.
		/// </summary>
		/// <remarks>Wird auf alle eingehängten Steuerelemente gesetzt.</remarks>
		public override int ActiveElementWidth
		{
			get
			{
				return base.ActiveElementWidth;
			}
			set
			{
				base.ActiveElementWidth = value;
				this.backButton.ActiveElementWidth = value;
				this.aboutLabel.ActiveElementWidth = value;
				this.contentsLabel.ActiveElementWidth = value;
			}
		}

		/// <summary>
		/// Setzt die Farbe der Pfadlinks.
		/// </summary>
		public Color LinkColor
		{
			set
			{
				this.aboutLabel.ForeColor = value;
				this.contentsLabel.ForeColor = value;
			}
		}

		/// <summary>
		/// Setzt die Zeilennummer des Steuerelements.
		/// </summary>
		/// <remarks>Wird auf alle eingehängten Steuerelemente gesetzt.</remarks>
		public override int Row
		{
			get
			{
				return base.Row;
			}
			set
			{
				base.Row = value;
				this.backButton.Row = value;
				this.aboutLabel.Row = value;
				this.contentsLabel.Row = value;
			}
		}

		/// <summary>
		/// Setzt die Spaltennummer des Steuerelements.
		/// </summary>
		/// <remarks>Wird auf alle eingehängten Steuerelemente gesetzt.</remarks>
		public override int Column
		{
			get
			{
				return base.Column;
			}
			set
			{
				base.Column = value;
				this.backButton.Column = value;
				// The three children occupy consecutive columns: back, then contents, then about.
				// Navigation by column therefore visits them in that order.
				this.contentsLabel.Column = value + 1;
				this.aboutLabel.Column = value + 2;
			}
		}

		#region local event handlers
		private void backButton_Click(object sender, EventArgs e)
		{
			// The clicked element is marked active before subscribers run, so they see it as the
			// current element.
			backButton.IsActive = true;
			if (this.BackButtonClick != null)
			{	// Event auslösen.
				this.BackButtonClick(this, e);
			}
		}
		#endregion

		#region events
		
		public event EventHandler BackButtonClick;
		public event EventHandler ContentsLabelClick;
		public event EventHandler AboutLabelClick;

		private void aboutLabel_Click(object sender, EventArgs e)
		{
			// The clicked element is marked active before subscribers run, so they see it as the
			// current element.
			aboutLabel.IsActive = true;
			if (this.AboutLabelClick != null)
			{	// Event auslösen.
				this.AboutLabelClick(this, e);
			}
		}

		private void contentsLabel_Click(object sender, EventArgs e)
		{
			// The clicked element is marked active before subscribers run, so they see it as the
			// current element.
			contentsLabel.IsActive = true;
			if (this.ContentsLabelClick != null)
			{	// Event auslösen.
				this.ContentsLabelClick(this, e);
			}
		}
		#endregion

		#region local attributes

		public CppLabel path;
		public CppButton backButton;
		public CppLabel contentsLabel;
		public CppLabel aboutLabel;
		#endregion
		#region IDisposable members
		private bool disposed = false;
		#endregion
	}
}
