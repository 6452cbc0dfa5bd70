/*
 * Shows one centred message across two lines, one line below the top of the screen. The
 * constructor builds the panel and its single multi-line label, the font and colour setters pass
 * their values on to that label, and Message sets its text.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace PRIROLOR.BasicEnv.Presentation
{
    /// <summary>
    /// A single centred multi-line message spanning two lines, placed one line below the top.
    /// </summary>
    public class CppCalibrationStatusPanel : CppCompositeControl
    {
        #region member variables

        CppMultiLineLabel messageLabel;

        #endregion

        #region structors

        /// <summary>
        /// Makes a second Dispose a no-op, so base.Dispose runs only once.
        /// </summary>
        bool disposed = false;
        public CppCalibrationStatusPanel(CppControl parent)
            : base(parent)
        {
            // Set before the label exists, because the label copies Row and Column once when it is
            // created below.
            Row = 2;
            Column = 0;
            Bounds = new Rectangle(0, CppControlStyle.LineHeight, 240, 2 * CppControlStyle.LineHeight);
            // This repeats the location already set by Bounds.
            Location = new Point(0, CppControlStyle.LineHeight);

            messageLabel = new CppMultiLineLabel(this); CppControls.Add(messageLabel);
            messageLabel.Row = Row; messageLabel.Column = Column;
            // The 240 width is fixed rather than taken from Width, so resizing the panel does not
            // resize the message.
            messageLabel.Bounds = new Rectangle(CppControlStyle.Margin, 0, 240 - 2 * CppControlStyle.Margin, CppControlStyle.LineHeight * 2);
            messageLabel.TextAlign = CppTextAlign.MiddleCenter;
            // Lets the text use both lines of the label, which is two LineHeights tall.
            messageLabel.MultiLine = true;
        }

        #region IDisposable Members

        protected override void Dispose(bool disposing)
        {
            if (disposed)
            {
                return;
            }
            disposed = true;
            base.Dispose(disposing);
        }

        #endregion

        #endregion

        #region property override

        // color/fonts					
        public override Font Font
        {
            get { return base.Font; }
            // Every setter sets the value on the panel first and then copies it to the label.
            set
            {
                base.Font = value;
                messageLabel.Font = value;
            }
        }
        public override Color BackColor
        {
            get { return base.BackColor; }
            set
            {
                base.BackColor = value;
                messageLabel.BackColor = value;
            }
        }

        public override Color ForeColor
        {
            get { return base.ForeColor; }
            set
            {
                base.ForeColor = value;
                messageLabel.ForeColor = value;
            }
        }


        /// <summary>
        /// Write-only. The text goes straight to the label with no relayout, so it must fit the
        /// fixed two-line area.
        /// </summary>
        public string Message
        {
            set { messageLabel.Text = value; }
        }
        #endregion
    }
}
