using System;
using System.Drawing;
using System.Windows.Forms;

namespace PRIROLOR.Platform.Utility
{
    /// <summary>
    /// Shows the details text of an error report (read-only) with a Close button.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public class UnhandledExceptionDetailsForm : Form
    {
        private TextBox textDetails;
        private Button buttonClose;

        /// <summary>The text shown.</summary>
        public string DetailsText {
            get { return textDetails.Text; }
            set { textDetails.Text = value; }
        }

        public UnhandledExceptionDetailsForm() {
            SuspendLayout();
            Text = "Error Report Details";
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(560, 420);
            MinimizeBox = false;

            textDetails = new TextBox();
            textDetails.Multiline = true;
            textDetails.ReadOnly = true;
            textDetails.ScrollBars = ScrollBars.Both;
            textDetails.WordWrap = false;
            textDetails.Font = new Font(FontFamily.GenericMonospace, 8.25f);
            textDetails.Bounds = new Rectangle(8, 8, 544, 368);
            textDetails.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;

            buttonClose = new Button();
            buttonClose.Text = "&Close";
            buttonClose.Bounds = new Rectangle(472, 386, 80, 26);
            buttonClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            buttonClose.DialogResult = DialogResult.OK;

            Controls.Add(textDetails);
            Controls.Add(buttonClose);
            AcceptButton = buttonClose;
            CancelButton = buttonClose;
            ResumeLayout(false);
        }
    }
}
