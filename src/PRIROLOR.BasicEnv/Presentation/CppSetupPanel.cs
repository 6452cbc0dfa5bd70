using System;
using System.Drawing;
using System.Windows.Forms;
using System.Resources;

namespace PRIROLOR.BasicEnv.Presentation
{
    /// <summary>
    /// Composite row showing a setup parameter name on the left and its value with unit on the
    /// right. Clicking anywhere on the row is forwarded to the value label.
    /// </summary>
    public class CppSetupPanel : CppCompositeControl
    {
        private CppLabel valueLabel;
        internal CppLabel paramLabel;
        private System.String parameter;
        private bool disposed;
        /// <summary>
        /// Appended to every value written through ValueText. Set it through UnitString, which adds
        /// the leading space.
        /// </summary>
        private String unitText = "";    //Should be set to " ms" or similar.

        /// <summary> 
        /// Constructor: CppSetupPanel
        /// </summary>
        public CppSetupPanel(CppControl parent)
            : base(parent)
        {
            // The width is the full 240 pixel screen less a margin on each side. The height is one
            // text line.
            Size = new Size(240 - CppControlStyle.Margin * 2, CppControlStyle.LineHeight);

            paramLabel = new CppLabel(this);
            this.CppControls.Add(paramLabel);
            valueLabel = new CppLabel(this);
            this.CppControls.Add(valueLabel);

            paramLabel.TextAlign = CppTextAlign.MiddleLeft;
            // Both labels must exist before the Update calls, because each one measures and places
            // its label.
            UpdateParameterLabel();

            valueLabel.ActivePossible = true;
            valueLabel.TextAlign = CppTextAlign.MiddleRight;
            UpdateValueLabel();

            // Row and Column are assigned after the labels are created because their setters also
            // write to both labels.
            Row = 0;
            Column = 0;

            // A click on the parameter label or on the panel itself is redirected to the value
            // label, so the whole row behaves as one target.
            paramLabel.Click += new EventHandler(CppSetupPanel_Click);
            this.Click += new EventHandler(CppSetupPanel_Click);
        }

        /*******************************************************
         * public Font Font (property)
         * Get and set the font of the object and all its children.
         *******************************************************/
        public override Font Font
        {
            get { return base.Font; }
            set
            {
                base.Font = value;
                paramLabel.Font = value;
                valueLabel.Font = value;
            }
        }

        /*******************************************************
         * public Color BackColor (property)
         * Get and set the background colour of the object and 
         * all its children.
         *******************************************************/
        public override Color BackColor
        {
            get { return base.BackColor; }
            set
            {
                base.BackColor = value;
                paramLabel.BackColor = value;
                valueLabel.BackColor = value;
            }
        }

        /*******************************************************
         * public Color ForeColor (property)
         * Get and set the foreground colour of the object and 
         * all its children.
         *******************************************************/
        public override Color ForeColor
        {
            get { return base.ForeColor; }
            set
            {
                base.ForeColor = value;
                paramLabel.ForeColor = value;
                valueLabel.ForeColor = value;
            }
        }

        /*******************************************************
         * public Color ActiveElementColor (property)
         * Get and set the colour of the lines drawn when the 
         * parent control has been set active.
         *******************************************************/
        public override Color ActiveElementColor
        {
            get { return base.ActiveElementColor; }
            set
            {
                base.ActiveElementColor = value;
                paramLabel.ActiveElementColor = value;
                valueLabel.ActiveElementColor = value;
            }
        }

        /*******************************************************
         * public int ActiveElementWidth (property)
         * Get and set the width of the lines drawn when the 
         * object has been set active.
         *******************************************************/
        public override int ActiveElementWidth
        {
            get { return base.ActiveElementWidth; }
            set
            {
                base.ActiveElementWidth = value;
                paramLabel.ActiveElementWidth = value;
                valueLabel.ActiveElementWidth = value;
            }
        }

        public override int Width
        {
            get { return base.Width; }
            set
            {
                // The value label is anchored to the right edge, so it has to be placed again
                // whenever the width changes.
                base.Width = value;
                UpdateValueLabel();
            }
        }

        /*******************************************************
         * public int Row (property)
         * Get and set the grid row of the object. Also sets
         * the grid row of it's children.
         *******************************************************/
        public override int Row
        {
            get { return base.Row; }
            set
            {
                // Children get the same row so that grid navigation treats the row as one line.
                paramLabel.Row = value;
                valueLabel.Row = value;
                base.Row = value;
            }
        }

        /*******************************************************
         * public int Column (property)
         * Get and set the grid column of the object. Also sets
         * the grid column of it's children.
         *******************************************************/
        public override int Column
        {
            get { return base.Column; }
            set
            {
                // The labels sit at fixed column offsets from the panel. For example, Column = 2
                // puts the parameter label at 3 and the value label at 12.
                paramLabel.Column = value + 1;
                valueLabel.Column = value + 10;
                base.Column = value;
            }
        }

        public String ParamText
        {
            get { return paramLabel.Text; }
            set 
            { 
                // The parameter label is resized to the new text width, so the value label keeps
                // the right side.
                paramLabel.Text = value;
                UpdateParameterLabel();
            }
        }

        /// <summary>
        /// The backing field is never assigned in this class, so this always returns null.
        /// </summary>
        public String Parameter
        {
            get { return parameter; }
        }

        public String ValueText
        {
            get { return valueLabel.Text; }
            // The unit is appended when the value is written. Reading ValueText returns the text
            // with the unit, for example "12 ms", and not the raw value.
            set { valueLabel.Text = value + unitText;
                UpdateValueLabel(); }
        }

        //This is rather ugly but it takes care of formatting the output. Also it makes it visibly
        //clear what is actually going on
        public String UnitString
        {
            get { return unitText; }
            // A space is added in front, so UnitString = "ms" gives " ms". Reading it back returns
            // the text with the space.
            set { unitText = " " + value; }
        }

        /*******************************************************
        * private UpdateValueLabel ()
        * Update the size and location of the ValueLabel so that
        * it is placed in the bottom, right corner of the panel
        * with a small offset.
        *******************************************************/
        private void UpdateValueLabel()
        {
            // The width is the text width plus 6 pixels of padding plus a margin on each side. The
            // label is right-aligned at Width - width.
            int width = valueLabel.GetTextWidth() + 6 + 2 * CppControlStyle.Margin;
            valueLabel.Size = new Size(width, CppControlStyle.LineHeight);
            valueLabel.Location = new Point(Width - valueLabel.Width, 0);
        }

        /*******************************************************
        * private UpdateParameterLabel ()
        * Update the size and location of the ParamLabel so that
        * it is placed in the bottom, left corner of the panel
        * with a small offset.
        *******************************************************/
        private void UpdateParameterLabel()
        {
            // The parameter label gets only the 6 pixel padding and is always placed at the left
            // edge.
            int width = paramLabel.GetTextWidth() + 6;
            paramLabel.Size = new Size(width, CppControlStyle.LineHeight);
            paramLabel.Location = new Point(0, 0);
        }


        /*******************************************************
         * public Color DisabledForeColor (property
         * The forecolour of the disabled text.
         *******************************************************/
        public override Color DisabledForeColor
        {
            set
            {
                base.DisabledForeColor = value;
                paramLabel.DisabledForeColor = value;
                valueLabel.DisabledForeColor = value;
            }
            get { return base.DisabledForeColor; }
        }

        /*******************************************************
         * public Color NormalForeColor (property
         * Text color when the object is not beeing 'disabled'.
         *******************************************************/
        public override Color NormalForeColor
        {
            set
            {
                base.NormalForeColor = value;
                paramLabel.NormalForeColor = value;
                valueLabel.NormalForeColor = value;
            }
            get { return base.NormalForeColor; }
        }

        public CppLabel LabelValue
        {
            get { return valueLabel; }
        }
        /*******************************************************
         * public bool Enabled
         * The contents of the control can easily be disabled
         * (greyed out) by setting this property false.
         *******************************************************/
        public new bool Enabled
        {
            get { return base.Enabled; }
            set
            {
                base.Enabled = value;
                // Children copy the value read back from base.Enabled rather than the value passed
                // in, so they follow whatever state the base actually took.
                paramLabel.Enabled = Enabled;
                valueLabel.Enabled = Enabled;
            }
        }


        /*******************************************************
         * private void CppSetupPanel_Click
         * Overridden to send click to child object.
         *******************************************************/
        private void CppSetupPanel_Click(object sender, EventArgs e)
        {
            valueLabel.PerformClick();
        }

        protected override void Dispose(bool disposing)
        {
            // The guard makes repeated Dispose calls do nothing.
            if (disposed) return;

            if (disposing)
            {
                // Perform additional dispose tasks.
                this.Click -= new EventHandler(CppSetupPanel_Click);
                paramLabel.Click -= new EventHandler(CppSetupPanel_Click);
            }
            disposed = true;

            base.Dispose(disposing);
        }
	}
}
