/*
 * A fixed-size composite control that shows one multi-line label filling its width minus margins.
 * Font and colour setters pass their value on to the label so the panel and label stay alike, and
 * Message sets the label's text.
 */
using System.Drawing;

namespace PRIROLOR.BasicEnv.Presentation
{
	public class CppSIImageStatusPanel : CppCompositeControl
	{
        public CppMultiLineLabel messageLabel;
		private bool disposed;

		public CppSIImageStatusPanel(CppControl parent) : base(parent)
		{
			Row = 2;
			Column = 0;
			// The panel starts one line down and is three lines tall and 240 wide.
			Bounds = new Rectangle(0, CppControlStyle.LineHeight, 240, 3*CppControlStyle.LineHeight);
			Location = new Point(0, CppControlStyle.LineHeight);

            this.messageLabel = new CppMultiLineLabel(this);
            // The label takes the panel's Row and Column, so those must be assigned first; here
            // that gives Row 2, Column 0.
            this.messageLabel.Row = Row;
            this.messageLabel.Column = Column;
            // The label is 240 - 2*Margin wide, leaving one Margin on each side.
            this.messageLabel.Bounds = new Rectangle(CppControlStyle.Margin, 0, 240 - 2*CppControlStyle.Margin, CppControlStyle.LineHeight*3);
            this.messageLabel.TextAlign = CppTextAlign.MiddleLeft;
            this.messageLabel.MultiLine = true;
            this.CppControls.Add(this.messageLabel);
		}

		protected override void Dispose(bool disposing)
		{
			// The flag makes repeated Dispose calls do nothing, so base disposal runs only once.
			if (disposed)
				return;
			disposed = true;
			base.Dispose(disposing);
		}

        public override Font Font
        {
            get
            {
                return base.Font;
            }
            set
            {
                // Getters return only the panel's value, and messageLabel is public, so changing
                // the label directly can make them differ.
                base.Font = value;
                messageLabel.Font = value;
            }
        }

        public override  Color BackColor
        {
            get
            {
                return base.BackColor;
            }
            set
            {
                base.BackColor = value;
                messageLabel.BackColor = value;
            }
        }
        public override  Color ForeColor
        {
            get
            {
                return base.ForeColor;
            }
            set
            {
                base.ForeColor = value;
                messageLabel.ForeColor = value;
            }
        }

        /// <summary>
        /// Message is write-only, so the text cannot be read back through the panel.
        /// </summary>
        public string Message 
        { 
            set 
            { 
                messageLabel.Text = value;
            }
        }
	}
}
