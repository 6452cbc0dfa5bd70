/*
 * Displays one parameter as a 240-pixel-wide row of child controls: a name label, a value label,
 * optional unit and tolerance labels, and an optional edit button, status smiley and direction
 * sign. A constructor builds the children, then the PanelSize setter places them for one of four
 * height modes and hands off to UpdateSizes, which fits widths to the current text. Setting fonts,
 * parameter text, units or value text through ValueText reruns that layout. Clicks on the panel
 * background and the value and unit labels share one handler that either raises ValueClick or
 * forwards the click to the name label. Color, row and column setters push their values down to
 * the children.
 */
using System;
using System.Drawing;
using PRIROLOR.BasicEnv.Presentation;

namespace PRIROLOR.BasicEnv.Presentation
{
    public class CppValuePanel : CppCompositeControl
    {
        /// <summary>
        /// Height modes: Normal is one line tall, Large two, ExtraLarge seven and ExtraExtraLarge
        /// eight, all 240 pixels wide; only a panel built with the single-argument constructor can
        /// leave Normal.
        /// </summary>
        public enum PanelSizes
        {
            Normal = 0,
            Large = 1,
            ExtraLarge = 2,
            ExtraExtraLarge = 3,
        }
        /// <summary>
        /// Event data for EditClick and ValueClick, carrying the panel's number so one handler can
        /// serve many panels; it stays -1 for a panel built without a number.
        /// </summary>
        public class ValuePanelEventArgs : EventArgs
        {
            public int panelNumber = -1;

            public ValuePanelEventArgs(int panelNo)
                : base()
            {
                panelNumber = panelNo;
            }
        }

        /// <summary>
        /// Width of the tolerance label in Normal mode; placed at x 160, it ends at the panel's
        /// 240-pixel right edge.
        /// </summary>
        private const short TOLERANCE_LABEL_WIDTH = 80;
        /// <summary>
        /// Used in Large mode when the value text would overflow the row; it and defaultFont are
        /// the only fonts this panel disposes.
        /// </summary>
        private Font boldFont = new Font("Tahoma", 10, FontStyle.Bold);
        private Font defaultFont = new Font("Tahoma", 10, FontStyle.Regular);
        private int panelNo = -1;
        /// <summary>
        /// Gates the larger modes and the font setters; the single-argument constructor sets it
        /// true and CreateValuePanel sets it false.
        /// </summary>
        private bool largeAllowed = true;
        /// <summary>
        /// Target width of the name label in Large mode; wider text falls back to the panel Font.
        /// </summary>
        private int largeWidth = 108;
        /// <summary>
        /// Same role as largeWidth, for ExtraLarge and ExtraExtraLarge.
        /// </summary>
        private int XLWidth = 150;
        /// <summary>
        /// Never null, because UnitText maps null to empty; it is either appended to the value text
        /// or shown in the unit label, depending on the mode and the setter used.
        /// </summary>
        private string unitText = "";
        private bool disposed;

        //Controls used by panel
        private CppButton editButton;
        private CppLabel labelParam, labelValue, labelToleranceParamValue, directionLabel, unitLabelValue;
        private CppButton smileyButton;

        private PanelSizes panelSize;
        /// <summary>
        /// These alias defaultFont until a caller sets them through LargeFont, XLargeFont or
        /// XXLargeFont.
        /// </summary>
        private Font largeFont, xLargeFont, xxLargeFont;

        /// <summary>
        /// Record which optional children exist; UpdateSizes reserves space only for these.
        /// </summary>
        private bool editInUse, smileyInUse, directionInUse;
        /// <summary>
        /// When true, the BackColor setter leaves the tolerance label's color alone.
        /// </summary>
        private bool toleranceParamValueSet;

        private CppExternal.StatusCategory status;

        /// <summary>
        /// Handles clicks to the edit button in this panel
        /// </summary>
        public event EventHandler EditClick;
        /// <summary>
        /// Handles clicks to the smiley in this panel
        /// </summary>
        public event EventHandler SmileyClick;
        /// <summary>
        /// Raised with labelValue as sender, and only while that label is ActivePossible; the args
        /// are ValuePanelEventArgs.
        /// </summary>
        public event EventHandler ValueClick;


        /// <summary>
        /// Constructs values panel having large font possibility and no edit or smiley -button
        /// </summary>
        /// <param name="parent"></param>
        public CppValuePanel(CppControl parent)
            : base(parent)
        {
            // Builds a panel that can use the larger modes and has only the four labels; the name
            // label's Click is not wired here, so clicks on it never reach CppValuePanel_Click.
            largeFont = defaultFont;
            xLargeFont = defaultFont;
            xxLargeFont = defaultFont;
            editInUse = false;
            directionInUse = false;
            smileyInUse = false;
            toleranceParamValueSet = false;
            panelNo = -1;
            labelParam = new CppLabel(this);
            labelValue = new CppLabel(this);
            labelToleranceParamValue = new CppLabel(this);
            unitLabelValue = new CppLabel(this);

            labelParam.ActivePossible = true;
            CppControls.Add(labelParam);
            labelValue.ActivePossible = false;
            CppControls.Add(labelValue);
            labelToleranceParamValue.ActivePossible = false;
            CppControls.Add(labelToleranceParamValue);
            unitLabelValue.ActivePossible = false;
            CppControls.Add(unitLabelValue);

            // In this order the tolerance label ends up above the value and unit labels, and the
            // name label above all, which matters in Normal mode where the tolerance label covers
            // the right end of the value label.
            labelValue.BringToFront();
            unitLabelValue.BringToFront();
            labelToleranceParamValue.BringToFront();
            labelParam.BringToFront();

            // Clicks on the value label, the unit label and the panel background all go through
            // the shared handler.
            labelValue.Click += new EventHandler(CppValuePanel_Click);
            unitLabelValue.Click += new EventHandler(CppValuePanel_Click);
            this.Click += new EventHandler(CppValuePanel_Click);

            ActivePossible = false;
            largeAllowed = true;
            // Applies the Normal layout, which also runs UpdateSizes; the fields above must be set
            // first because that layout reads them.
            PanelSize = PanelSizes.Normal;
        }

        /// <summary>
        /// Builds a panel fixed at Normal size, with a smiley button if requested; it has no edit
        /// button, no direction label and no panel number.
        /// </summary>
        public CppValuePanel(CppControl parent, bool smiley)
            : base(parent)
        {
            CreateValuePanel(parent, false, smiley, false, -1);
        }

        /// <summary>
        /// As above, but optionally with a direction label between the value and the smiley.
        /// </summary>
        public CppValuePanel(CppControl parent, bool smiley, bool direction)
            : base(parent)
        {
            CreateValuePanel(parent, false, smiley, direction, -1);
        }

        /// <summary>
        /// Numbered panel with an optional edit button; a number of zero or more makes the name
        /// label clickable, and the number is passed in the click event data.
        /// </summary>
        public CppValuePanel(CppControl parent, bool edit, bool smiley, int panelNumber)
            : base(parent)
        {
            CreateValuePanel(parent, edit, smiley, false, panelNumber);
        }

        /// <summary>
        /// Shared body of the three multi-argument constructors. It creates optional children only
        /// when requested, so editButton, smileyButton and directionLabel stay null otherwise, and
        /// it fixes the panel at Normal size by clearing largeAllowed.
        /// </summary>
        private void CreateValuePanel(CppControl parent, bool edit, bool smiley,
            bool direction, int number)
        {
            largeFont = defaultFont;
            xLargeFont = defaultFont;
            xxLargeFont = defaultFont;
            panelNo = number;
            if (edit)
            {
                editButton = new CppButton(this);
                editButton.ActivePossible = true;
                editButton.Border = BorderStyle.BorderNone;
                // Pins the edit button at the left edge; UpdateSizes then starts the name label to
                // its right.
                editButton.Bounds = new Rectangle(1, 2, 19, 16);
                editButton.ImageAlign = CppTextAlign.MiddleCenter;
                editButton.Visible = true;
                CppControls.Add(editButton);
                editButton.Click += new EventHandler(editButton_Click);
            }
            editInUse = edit;
            labelParam = new CppLabel(this);
            labelParam.ActivePossible = true;
            labelParam.BringToFront();
            CppControls.Add(labelParam);

            labelValue = new CppLabel(this);
            labelValue.ActivePossible = false;
            labelValue.BringToFront();
            CppControls.Add(labelValue);

            if (smiley)
            {
                smileyButton = new CppButton(this);
                smileyButton.ActivePossible = true;
                smileyButton.Size = new Size(13, 13);
                // The smiley starts hidden; the value setters decide when it shows.
                smileyButton.Visible = false;
                smileyButton.ImageAlign = CppTextAlign.MiddleCenter;
                CppControls.Add(smileyButton);
                smileyButton.Click += new EventHandler(smileyButton_Click);
            }
            smileyInUse = smiley;
            if (direction)
            {
                directionLabel = new CppLabel(this);
                directionLabel.ActivePossible = false;
                directionLabel.TextAlign = CppTextAlign.MiddleCenter;
                directionLabel.Visible = false;
                directionLabel.BringToFront();
                CppControls.Add(directionLabel);
            }
            directionInUse = direction;
            
            unitLabelValue = new CppLabel(this);
            unitLabelValue.ActivePossible = false;
            unitLabelValue.BringToFront();
            CppControls.Add(unitLabelValue);
            labelToleranceParamValue = new CppLabel(this);
            labelToleranceParamValue.BringToFront();
            CppControls.Add(labelToleranceParamValue);

            this.Click += new EventHandler(CppValuePanel_Click);
            // Only numbered panels make the name label feed the shared click handler.
            if (panelNo >= 0)
            {
                labelParam.Click += new EventHandler(CppValuePanel_Click);
            }
            labelValue.Click += new EventHandler(CppValuePanel_Click);
            unitLabelValue.Click += new EventHandler(CppValuePanel_Click);

            ActivePossible = false;
            // With this false, the PanelSize call below and any later PanelSize or font setting
            // stay at Normal.
            largeAllowed = false;
            PanelSize = PanelSizes.Normal;
        }

        /// <summary>
        /// Unhooks the click handlers and disposes the two fonts this panel created. The large
        /// fonts are only dropped, because they either alias defaultFont or were supplied by a
        /// caller. The disposed flag turns a second call into a no-op that returns before reaching
        /// the base class.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposed) return;

            if (disposing)
            {
                this.Click -= new EventHandler(CppValuePanel_Click);
                if (editButton != null)
                    editButton.Click -= new EventHandler(editButton_Click);
                labelParam.Click -= new EventHandler(CppValuePanel_Click);
                labelValue.Click -= new EventHandler(CppValuePanel_Click);
                unitLabelValue.Click -= new EventHandler(CppValuePanel_Click);
                if (smileyButton != null)
                    smileyButton.Click -= new EventHandler(smileyButton_Click);

                xxLargeFont = null;
                xLargeFont = null;
                largeFont = null;

                defaultFont.Dispose();
                defaultFont = null;

                boldFont.Dispose();
                boldFont = null;
            }
            disposed = true;
            base.Dispose(disposing);
        }


        #region Event handlers

        private void CppValuePanel_Click(object sender, EventArgs e)
        {
            // ValueClick fires only once the value label has been made ActivePossible. The
            // constructors set it false, so by default a click elsewhere on the panel is forwarded
            // to the parameter label instead; a click on the parameter label itself is not.
            if (labelValue.ActivePossible)
            {
                if (ValueClick != null)
                {
                    // The raised event always has labelValue as sender, whichever child was
                    // clicked, and the args carry the panel number.
                    ValuePanelEventArgs vpe = new ValuePanelEventArgs(panelNo);
                    ValueClick(labelValue, vpe);
                }
            }
            else if (sender != labelParam)
                labelParam.PerformClick();
        }

        /// <summary>
        /// Re-raises the edit click with the edit button as sender and the panel number in the
        /// args.
        /// </summary>
        private void editButton_Click(object sender, EventArgs e)
        {
            if (EditClick != null)
            {
                ValuePanelEventArgs vpe = new ValuePanelEventArgs(panelNo);
                EditClick(editButton, vpe);
            }
        }

        /// <summary>
        /// Raises SmileyClick with null event args, so handlers cannot read a panel number from it.
        /// </summary>
        private void smileyButton_Click(object sender, EventArgs e)
        {
            if (SmileyClick != null)
            {
                SmileyClick(smileyButton, null);
            }
        }

        #endregion

        #region Color settings

        /// <summary>
        /// Pushes the color to every existing child. The tolerance label follows only while
        /// ToleranceParamValueSet is false, so a color given through ToleranceParamValueBackColor
        /// survives once that flag is set.
        /// </summary>
        public override Color BackColor
        {
            get
            {
                return base.BackColor;
            }
            set
            {
                base.BackColor = value;
                labelParam.BackColor = value;
                labelValue.BackColor = value;
                unitLabelValue.BackColor = value;
                if (!ToleranceParamValueSet) labelToleranceParamValue.BackColor = value;
                if (smileyButton != null)
                    smileyButton.BackColor = value;
                if (editButton != null)
                    editButton.BackColor = value;
                if (directionLabel != null) directionLabel.BackColor = value;
            }
        }
        /// <summary>
        /// Same propagation as BackColor, but the tolerance label's text color is never touched
        /// here; only ToleranceParamValueForeColor sets it.
        /// </summary>
        public override Color ForeColor
        {
            get
            {
                return base.ForeColor;
            }
            set
            {
                base.ForeColor = value;
                labelParam.ForeColor = value;
                labelValue.ForeColor = value;
                unitLabelValue.ForeColor = value;
                if (smileyButton != null)
                    smileyButton.ForeColor = value;
                if (editButton != null)
                    editButton.ForeColor = value;
                if (directionLabel != null) directionLabel.ForeColor = value;
            }
        }
        /// <summary>
        /// Propagates to the same children as ForeColor, leaving the tolerance label out.
        /// </summary>
        public override Color ActiveElementColor
        {
            get
            {
                return base.ActiveElementColor;
            }
            set
            {
                base.ActiveElementColor = value;
                labelParam.ActiveElementColor = value;
                labelValue.ActiveElementColor = value;
                unitLabelValue.ActiveElementColor = value;
                if (smileyButton != null)
                    smileyButton.ActiveElementColor = value;
                if (editButton != null)
                    editButton.ActiveElementColor = value;
                if (directionLabel != null) directionLabel.ActiveElementColor = value;
            }
        }
        /// <summary>
        /// Same propagation as ActiveElementColor.
        /// </summary>
        public override int ActiveElementWidth
        {
            get
            {
                return base.ActiveElementWidth;
            }
            set
            {
                base.ActiveElementWidth = value;
                labelParam.ActiveElementWidth = value;
                labelValue.ActiveElementWidth = value;
                unitLabelValue.ActiveElementWidth = value;
                if (smileyButton != null)
                    smileyButton.ActiveElementWidth = value;
                if (editButton != null)
                    editButton.ActiveElementWidth = value;
                if (directionLabel != null) directionLabel.ActiveElementWidth = value;
            }
        }

        #endregion

        #region Image scheme

        /// <summary>
        /// The edit button's image name is reassigned after each scheme change. The smiley only
        /// receives the scheme, and its image is chosen through SetSmiley.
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
                if (editButton != null)
                {
                    editButton.ImageScheme = value;
                    editButton.ImageName = "EDIT_SETTING";
                }
                if (smileyButton != null)
                    smileyButton.ImageScheme = value;
            }
        }

        #endregion

        #region Font stuff

        /// <summary>
        /// Ignored unless largeAllowed is true. Assigning PanelSize to itself reruns the whole
        /// layout, so the new font takes effect at once.
        /// </summary>
        public Font LargeFont
        {
            set
            {
                if (largeAllowed)
                {
                    largeFont = value;
                    PanelSize = PanelSize;
                }
            }
        }

        /// <summary>
        /// Font of the value label in ExtraLarge; same rules as LargeFont.
        /// </summary>
        public Font XLargeFont
        {
            set
            {
                if (largeAllowed)
                {
                    xLargeFont = value;
                    PanelSize = PanelSize;
                }
            }
        }

        /// <summary>
        /// Font of the value label in ExtraExtraLarge; same rules as LargeFont.
        /// </summary>
        public Font XXLargeFont
        {
            set
            {
                if (largeAllowed)
                {
                    xxLargeFont = value;
                    PanelSize = PanelSize;
                }
            }
        }

        #endregion

        #region Parameter-specific settings

        /// <summary>
        /// Only the raised events read this. Changing it later does not wire or unwire the name
        /// label's click, which is decided at construction.
        /// </summary>
        public int PanelNumber
        {
            get
            {
                return panelNo;
            }
            set
            {
                panelNo = value;
            }
        }

        /// <summary>
        /// Sets the panel height and the default positions, sizes, alignments and fonts of the
        /// children for the mode, then lets UpdateSizes refit them to their text. A panel without
        /// largeAllowed is forced to Normal, whatever is requested.
        /// </summary>
        public PanelSizes PanelSize
        {
            get
            {
                return panelSize;
            }
            set
            {
                if (largeAllowed)
                    panelSize = value;
                else
                    panelSize = PanelSizes.Normal;
                switch (panelSize)
                {
                    case PanelSizes.Normal:
                        this.Size = new Size(240, CppControlStyle.LineHeight);
                        // Width is 240 after the line above, so the name and value labels each get
                        // 108 pixels before UpdateSizes refits them. The value label at 240 - 108
                        // - 2*Margin ends two margins short of the right edge.
                        int paramWidth = (int)(Width * 0.45);
                        labelParam.TextAlign = CppTextAlign.MiddleLeft;
                        labelParam.Size = new Size(paramWidth, CppControlStyle.LineHeight);
                        labelParam.Location = new Point(CppControlStyle.Margin, 0);
                        labelParam.TextAlign = CppTextAlign.MiddleLeft;
                        labelParam.Font = this.Font;
                        labelValue.Size = new Size(paramWidth, CppControlStyle.LineHeight);
                        labelValue.Location = new Point(240 - paramWidth - 2 * CppControlStyle.Margin, 0);
                        labelValue.TextAlign = CppTextAlign.MiddleRight;
                        labelValue.Font = this.Font;
                        // In Normal mode the tolerance label covers the right 80 pixels, x 160 to
                        // 240, on top of the value label.
                        labelToleranceParamValue.Size = new Size(TOLERANCE_LABEL_WIDTH, CppControlStyle.LineHeight);
                        labelToleranceParamValue.Location = new Point(160, 0);
                        labelToleranceParamValue.TextAlign = CppTextAlign.MiddleRight;
                        labelToleranceParamValue.Font = this.Font;
                        // Only large-capable panels hide the unit label here, because in Normal
                        // mode ValueText shows the unit inside the value text.
                        if (largeAllowed)
                            unitLabelValue.Visible = false;
                        if (directionInUse)
                        {
                            directionLabel.Font = this.Font;
                            // Sized from the text width of '+' plus 6 pixels; '-' and a space
                            // share the same box.
                            int width = 6 + directionLabel.GetTextWidth("+");
                            directionLabel.Size = new Size(width, CppControlStyle.LineHeight);
                        }
                        break;
                    case PanelSizes.Large:
                        if (largeAllowed)
                        {
                            // Two lines tall: the name sits on the left at 108 pixels, a 20-pixel
                            // unit label sits at the right, and the value lies between them,
                            // starting 20 pixels before the name's end. UpdateSizes then replaces
                            // these widths with ones based on the text.
                            this.Size = new Size(240, CppControlStyle.LineHeight * 2);
                            labelParam.Size = new Size(largeWidth, this.Height);
                            labelParam.Location = new Point(CppControlStyle.Margin, 0);
                            labelParam.TextAlign = CppTextAlign.MiddleLeft;
                            labelParam.Font = largeFont;
                            labelValue.Size = new Size(240 - largeWidth - 20 - 2 * CppControlStyle.Margin, this.Height);
                            labelValue.Location = new Point(CppControlStyle.Margin + largeWidth - 20, 0);
                            labelValue.TextAlign = CppTextAlign.MiddleRight;
                            labelValue.Font = largeFont;
                            unitLabelValue.Size = new Size(20, this.Height);
                            unitLabelValue.Location = new Point(220 - 2 * CppControlStyle.Margin, 0);
                            unitLabelValue.TextAlign = CppTextAlign.MiddleRight;
                            unitLabelValue.Font = largeFont;
                            unitLabelValue.Visible = true;
                            // The tolerance label spans from the end of the name label to the
                            // right margin.
                            labelToleranceParamValue.Size = new Size(240 - largeWidth - 2 * CppControlStyle.Margin, this.Height);
                            labelToleranceParamValue.Location = new Point(CppControlStyle.Margin + largeWidth, 0);
                            labelToleranceParamValue.TextAlign = CppTextAlign.MiddleRight;
                            labelToleranceParamValue.Font = largeFont;
                        }
                        break;
                    case PanelSizes.ExtraLarge:
                        if (largeAllowed)
                        {
                            // Seven lines: the value fills the top five at full width in
                            // xLargeFont, and the bottom two hold the name (150 pixels) and the
                            // unit label in the remaining width. The tolerance label is not laid
                            // out in this mode.
                            this.Size = new Size(240, CppControlStyle.LineHeight * 7);
                            labelParam.Size = new Size(XLWidth, CppControlStyle.LineHeight * 2 - 2);
                            labelParam.Location = new Point(CppControlStyle.Margin, 2 + CppControlStyle.LineHeight * 5);
                            labelParam.TextAlign = CppTextAlign.MiddleLeft;
                            labelParam.Font = largeFont;
                            labelValue.Size = new Size(240, CppControlStyle.LineHeight * 5);
                            labelValue.Location = new Point(0, 0);
                            labelValue.TextAlign = CppTextAlign.TopLeft;
                            labelValue.Font = xLargeFont;
                            unitLabelValue.Size = new Size(240 - XLWidth - 2 * CppControlStyle.Margin, CppControlStyle.LineHeight * 2 - 2);
                            unitLabelValue.Location = new Point(CppControlStyle.Margin + XLWidth, 2 + CppControlStyle.LineHeight * 5);
                            unitLabelValue.TextAlign = CppTextAlign.MiddleRight;
                            unitLabelValue.Font = largeFont;
                            unitLabelValue.Visible = true;
                        }
                        break;
                    case PanelSizes.ExtraExtraLarge:
                        if (largeAllowed)
                        {
                            // Eight lines: same arrangement as ExtraLarge, with the value in
                            // xxLargeFont and the name and unit moved down one line.
                            this.Size = new Size(240, CppControlStyle.LineHeight * 8);
                            labelParam.Size = new Size(XLWidth, CppControlStyle.LineHeight * 2 - 2);
                            labelParam.Location = new Point(CppControlStyle.Margin, 2 + CppControlStyle.LineHeight * 6);
                            labelParam.TextAlign = CppTextAlign.MiddleLeft;
                            labelParam.Font = largeFont;
                            labelValue.Size = new Size(240, CppControlStyle.LineHeight * 7);
                            labelValue.Location = new Point(0, 7);
                            labelValue.TextAlign = CppTextAlign.TopLeft;
                            labelValue.Visible = true;
                            labelValue.Font = xxLargeFont;
                            unitLabelValue.Size = new Size(240 - XLWidth - 2 * CppControlStyle.Margin, CppControlStyle.LineHeight * 2 - 2);
                            unitLabelValue.Location = new Point(CppControlStyle.Margin + XLWidth, 2 + CppControlStyle.LineHeight * 6);
                            unitLabelValue.TextAlign = CppTextAlign.MiddleRight;
                            unitLabelValue.Font = largeFont;
                            unitLabelValue.Visible = true;
                        }
                        break;
                }
                // Runs for every mode, so widths that depend on text are recomputed after each
                // layout change.
                UpdateSizes();
            }
        }

        /// <summary>
        /// Exposes the child label itself; changes made through it do not rerun UpdateSizes.
        /// </summary>
        public CppLabel ParamLabel
        {
            get
            {
                return labelParam;
            }
        }

        /// <summary>
        /// Refits the layout, since in Normal and Large mode the name width sets the value label's
        /// width.
        /// </summary>
        public string ParamText
        {
            get
            {
                return labelParam.Text;
            }
            set
            {
                labelParam.Text = value;
                UpdateSizes();
            }
        }

        /// <summary>
        /// Turning it off hides the smiley and gives its space back to the value label. Turning it
        /// on only reserves the space and leaves visibility to the value setters; it needs a panel
        /// built with a smiley button, because UpdateSizes then positions it.
        /// </summary>
        public bool SmileyInUse
        {
            get
            {
                return smileyInUse;
            }
            set
            {
                if (smileyInUse != value)
                {
                    smileyInUse = value;
                    if (!smileyInUse)
                        smileyButton.Visible = false;
                    UpdateSizes();
                }
            }
        }
        /// <summary>
        /// Sets both value (meas. variable) and status (smiley) to panel
        /// </summary>
        /// <param name="strValue">Value text</param>
        /// <param name="direction">Direction of the value</param>
        /// <param name="status">Status e.g. good</param>
        public void SetSIValueAndStatus(string strValue, short direction, CppExternal.StatusCategory status)
        {
            // Maps the direction code to a sign: -1 gives a space, 0 gives '+', 1 gives '-', and
            // any other value gives nothing. Unlike ValueText, this always appends the unit to the
            // value text, in every mode, and does not rerun the layout. Expects a smiley button,
            // which is used without a null check.
            string dir;
            switch (direction)
            {
                case -1:
                    dir = " ";
                    break;
                case 0:
                    dir = "+";
                    break;
                case 1:
                    dir = "-";
                    break;
                default:
                    dir = "";
                    break;
            }
            // The unit label is emptied because the unit now travels inside the value text.
            unitLabelValue.Text = "";
            
            if (unitText.Length>0)
                strValue += " " + unitText;
            // A direction label shows the sign on its own. Without one the sign is appended, so
            // ('12.5', 0) with unit 'mm' reads '12.5 mm+'.
            if (directionInUse)
            {
                labelValue.Text = strValue;
                directionLabel.Text = dir;
            }
            else
            {
                labelValue.Text = strValue + dir;
                if (directionLabel != null)
                    directionLabel.Text = "";
            }
            // The smiley is hidden for the none and exclude statuses and shown for all others.
            this.status = status;
            smileyButton.SetSmiley(status, false);
            smileyButton.Visible = (status != CppExternal.StatusCategory.none &&
                                    status != CppExternal.StatusCategory.exclude);
        }

        /// <summary>
        /// Sets both value (meas. variable) and status (smiley) to panel
        /// </summary>
        /// <param name="value">Int-value</param>
        /// <param name="status">Status e.g. good</param>
        public void SetValueAndStatus(short value, CppExternal.StatusCategory status)
        {
            // Does nothing unless the panel uses a smiley. The short holds the value in
            // hundredths: 1234 shows as '12.34' and -5 as '-0.05', with the current culture's
            // decimal separator. short.MinValue means no value; it shows '- - -' and leaves the
            // stored status unchanged.
            if (smileyInUse)
            {
                if (value == short.MinValue)    // (short)-32768
                {
                    this.smileyButton.Visible = false;
                    this.ValueText = "- - -";
                }
                else
                {
                    this.status = status;
                    this.smileyButton.SetSmiley(status, false);
                    smileyButton.Visible = (status == CppExternal.StatusCategory.red || 
                                            status == CppExternal.StatusCategory.green);
                    this.ValueText = ((float)value / 100).ToString("f2");
                }
                if (directionLabel != null)
                    directionLabel.Text = "";
            }
        }


        /// <summary>
        /// Refits widths and positions to the current text for the active mode. In Normal and Large
        /// mode it works left to right from the name label and gives the value label whatever
        /// remains of the 240 pixels. A visible tolerance label also has the value and unit text
        /// emptied, so the tolerance text shows alone.
        /// </summary>
        private void UpdateSizes()
        {
            int currentWidth = 0, textWidth = 0;
            switch (panelSize)
            {
                default:
                    break;
                case PanelSizes.Normal:
                    // editSize first holds the space taken by the edit button on the left; further
                    // down it is reused for space reserved on the right.
                    int editSize = editInUse ? editButton.Width + 2*CppControlStyle.Margin : 0;
                    // The name label's width is its text width plus 6 pixels of padding and two
                    // margins.
                    currentWidth = labelParam.GetTextWidth() + 6 +2 * CppControlStyle.Margin;
                    labelParam.Width = currentWidth;
                    labelParam.Location = new Point( CppControlStyle.Margin + editSize, labelParam.Location.Y);
                    // Right-side reservation: the direction label's width minus the 3 pixels it
                    // overlaps the value label, plus 14 pixels for the smiley below.
                    if (directionInUse)
                        editSize += directionLabel.Width-3;
                    if (smileyInUse)
                    {
                        // Example with text width 50, a margin of 2 and no edit button or
                        // direction label: the name label is 60 wide, the reservation is 14, and
                        // the value label is 240 - 60 - 4 - 14 = 162 wide.
                        editSize += 14;
                        labelValue.Size = new Size(240 - currentWidth - 2 * CppControlStyle.Margin - editSize, labelValue.Height);
                        // editSize now becomes the gap kept to the right of the value label when
                        // positioning it: 11 pixels for the smiley plus the direction width. With
                        // the numbers above, the value label starts at 240 - 162 - 2 - 11 = 65.
                        editSize = 11 + (directionInUse ? directionLabel.Width:0) ;
                        labelValue.Location = new Point(240 - labelValue.Width - CppControlStyle.Margin - editSize,
                                                        labelValue.Location.Y);
                        if (directionInUse)
                        {
                            // The direction label overlaps the value label's last 3 pixels, and
                            // the smiley sits 1 pixel after it and 4 pixels lower than the value
                            // label.
                            directionLabel.Location = new Point(labelValue.Location.X + labelValue.Width-3,
                                                                     labelValue.Location.Y);
                            smileyButton.Location = new Point(directionLabel.Location.X + directionLabel.Width + 1,
                                                                labelValue.Location.Y + 4);
                            directionLabel.Visible = true;
                        }
                        else
                            smileyButton.Location = new Point(labelValue.Location.X + labelValue.Width + 1,
                                                                labelValue.Location.Y + 4);
                    }
                    else
                    {
                        labelValue.Size = new Size(240 - currentWidth - 2 * CppControlStyle.Margin - editSize, labelValue.Height);
                        // Without a smiley, only the direction label's width is kept free on the
                        // right.
                        editSize = directionInUse ? directionLabel.Width:0;
                        labelValue.Location = new Point(240 - labelValue.Width - CppControlStyle.Margin - editSize,
                                                        labelValue.Location.Y);
                        if (directionInUse)
                        {
                            directionLabel.Location = new Point(labelValue.Location.X + labelValue.Width-3,
                                                                     labelValue.Location.Y);
                            directionLabel.Visible = true;
                        }
                    }
                    // This empties the value and unit text on every refit while the tolerance
                    // label is visible, including refits started by ParamText or UnitText.
                    if (labelToleranceParamValue.Visible)
                    {
                        labelValue.Text = "";
                        unitLabelValue.Text = "";
                    }
                    break;
                case PanelSizes.Large:
                    // Tries the large font for the name and falls back to the panel Font if the
                    // text plus 6 pixels of padding is wider than 108.
                    labelParam.Font = largeFont;
                    currentWidth = labelParam.GetTextWidth() + 6;
                    if (currentWidth > largeWidth)
                    {
                        labelParam.Font = this.Font;
                        textWidth = labelParam.GetTextWidth() + 6;
                    }
                    else
                        textWidth = currentWidth;
                    labelParam.Width = textWidth;
                    unitLabelValue.Font = largeFont;
                    // Units longer than two characters use the panel Font instead of the large
                    // one.
                    if (unitText.Length > 2)
                        unitLabelValue.Font = this.Font;
                    // The unit label is sized from the text it currently shows, which ValueText
                    // sets, so a new UnitText changes this width only after the next value is set.
                    int unitWidth = unitLabelValue.GetTextWidth() + 6;
                    unitLabelValue.Size = new Size(unitWidth, this.Height);
                    unitLabelValue.Width  = unitWidth;
                    unitLabelValue.Location = new Point(240 - unitWidth - 2 * CppControlStyle.Margin, 0);
                    // The value label takes what remains: 240 minus the name width, the unit width
                    // and two margins.
                    labelValue.Width = 240 - textWidth - 2 * CppControlStyle.Margin - unitWidth;
                    labelValue.Font = largeFont;
                    labelValue.Location = new Point(CppControlStyle.Margin + textWidth, 0);
                    // If the value text in the large font would push the row past 240 pixels, it
                    // switches to boldFont.
                    if (labelValue.GetTextWidth() + 6 + labelParam.Width + unitLabelValue.Width + 2 * CppControlStyle.Margin > 240)
                        labelValue.Font = boldFont;
                    if (labelToleranceParamValue.Visible)
                    {
                        labelValue.Text = "";
                        unitLabelValue.Text = "";
                    }
                    break;
                case PanelSizes.ExtraLarge:
                case PanelSizes.ExtraExtraLarge:
                    // The name uses the unit label's font, which is largeFont from the layout,
                    // unless its text plus padding exceeds 150 pixels. The value and unit labels
                    // keep the sizes PanelSize gave them.
                    labelParam.Font = unitLabelValue.Font;
                    currentWidth = labelParam.GetTextWidth() + 6;
                    if (currentWidth > XLWidth)
                    {
                        labelParam.Font = this.Font;
                        textWidth = labelParam.GetTextWidth() + 6;
                    }
                    else
                        textWidth = currentWidth;
                    labelParam.Width = textWidth;
                    break;
            }
        }

        /// <summary>
        /// Direct access to the value label; setting its ActivePossible to true switches panel
        /// clicks from forwarding to raising ValueClick.
        /// </summary>
        public CppLabel ValueLabel
        {
            get
            {
                return labelValue;
            }
        }

        /// <summary>
        /// Shows the value and, if a unit is set, the unit: appended to the value in Normal mode,
        /// or placed in the unit label otherwise, with a space in between unless the value already
        /// ends with one. With unit 'kg', '5' reads '5 kg' in Normal mode, while in Large mode the
        /// value label reads '5' and the unit label ' kg'. It also clears the direction sign and
        /// hides the smiley, then refits the layout.
        /// </summary>
        public string ValueText
        {
            get
            {
                return labelValue.Text;
            }
            set
            {
                labelValue.Text = value;
                unitLabelValue.Text = "";
                if (PanelSize == PanelSizes.Normal)
                {
                    if (unitText.Length > 0)
                    {
                        if (value.EndsWith(" "))
                            labelValue.Text += unitText;
                        else
                            labelValue.Text += " " + unitText;
                    }
                }
                else
                {
                    if (unitText.Length > 0)
                    {
                        if (value.EndsWith(" "))
                            unitLabelValue.Text = unitText;
                        else
                            unitLabelValue.Text = " " + unitText;
                    }
                }

                if (directionLabel != null)
                    directionLabel.Text = "";
                if (smileyButton != null)
                    smileyButton.Visible = false;
                UpdateSizes();
            }
        }

        /// <summary>
        /// Value text followed by the direction sign, leaving the sign out when there is no
        /// direction label or it holds the single space used for direction -1. For example, '12.5'
        /// with '-' gives '12.5-'. Without a direction label, SetSIValueAndStatus has already put
        /// the sign in the value text.
        /// </summary>
        public string ValueTextSI
        {
            get
            {
                string retVal = directionLabel != null ? directionLabel.Text : null;
                return labelValue.Text+ ((retVal==null || retVal==" ") ? "" : retVal);
            }
        }

        /// <summary>
        /// Null becomes an empty string. The displayed text is not rewritten here; the new unit
        /// appears with the next ValueText or SetSIValueAndStatus call.
        /// </summary>
        public string UnitText
        {
            get
            {
                return unitText;
            }
            set
            {
                if (value == null)
                    unitText = "";
                else
                    unitText = value;
                UpdateSizes();
            }
        }

        /// <summary>
        /// Children share the panel's row, except in ExtraLarge and ExtraExtraLarge, where the
        /// value label, drawn above the name, takes the row before it.
        /// </summary>
        public override int Row
        {
            get
            {
                return base.Row;
            }
            set
            {
                base.Row = value;
                labelParam.Row = value;
                if (PanelSize == PanelSizes.Normal || PanelSize == PanelSizes.Large)
                {
                    labelValue.Row = value;
                    unitLabelValue.Row = value;
                }
                else
                {
                    labelValue.Row = value - 1;
                    unitLabelValue.Row = value;
                }
                if (editButton != null)
                    editButton.Row = value;
                if (smileyButton != null)
                    smileyButton.Row = value;
                if (directionLabel != null)
                    directionLabel.Row = value;
            }
        }

        /// <summary>
        /// Numbers the children left to right from the given column: starting at 3, the name gets
        /// 3, the value 4, the unit 5, the edit button 6 if in use, and the smiley the next free
        /// column.
        /// </summary>
        public override int Column
        {
            get
            {
                return base.Column;
            }
            set
            {
                int currentCol = value;
                base.Column = currentCol;
                labelParam.Column = currentCol++;
                if (PanelSize == PanelSizes.Normal || PanelSize == PanelSizes.Large)
                {
                    labelValue.Column = currentCol++;
                    unitLabelValue.Column = currentCol++;
                }
                else
                {
                    labelValue.Column = currentCol++;
                    unitLabelValue.Column = currentCol++;
                }
                if (editInUse)
                    editButton.Column = currentCol++;
                if (smileyButton != null)
                    smileyButton.Column = currentCol;
                if (directionLabel != null)
                    directionLabel.Row = value;
            }
        }
        #endregion

        #region Tolerance param/value related settings

        /// <summary>
        /// The tolerance properties below act only on the tolerance label, and none of them reruns
        /// the layout.
        /// </summary>
        public override Color ToleranceParamValueBackColor
        {
            get
            {
                return labelToleranceParamValue.BackColor;
            }
            set
            {
                labelToleranceParamValue.BackColor = value;
            }
        }

        public override Color ToleranceParamValueForeColor
        {
            get
            {
                return labelToleranceParamValue.ForeColor;
            }
            set
            {
                labelToleranceParamValue.ForeColor = value;
            }
        }

        /// <summary>
        /// The effect on the value display comes at the next refit, when UpdateSizes empties the
        /// value and unit labels because the tolerance label is visible.
        /// </summary>
        public override bool ToleranceParamValueVisible
        {
            get
            {
                return labelToleranceParamValue.Visible;
            }
            set
            {
                labelToleranceParamValue.Visible = value;
            }
        }

        public string ToleranceParamValueText
        {
            get
            {
                return labelToleranceParamValue.Text;
            }
            set
            {
                labelToleranceParamValue.Text = value;
            }
        }

        /// <summary>
        /// Only a flag: setting it changes no color itself. It tells the BackColor setter whether
        /// to recolor the tolerance label.
        /// </summary>
        public bool ToleranceParamValueSet
        {
            get
            {
                return toleranceParamValueSet;
            }
            set
            {
                toleranceParamValueSet = value;
            }
        }
        #endregion
    }
}
