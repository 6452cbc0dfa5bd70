/*
 * Defines a base composite panel whose virtual hooks for limits, Y range and element colors do
 * nothing, plus three panels built on it. Each panel creates its child labels and buttons in its
 * constructor and registers them in CppControls. Its overridden style properties then copy the
 * assigned font, colors, widths or image scheme down to those children, though not every property
 * reaches every child. The annotations path panel re-raises button clicks as its own events with
 * itself as sender. The status panel trims a path to fit its label. The bar graph panel turns a
 * full-scale value into a value range, axis tick labels and a bar offset, and asks the
 * ConvertDbToEngg handler for unit conversion in absolute mode.
 */
#region Using Directives

using System;
using System.Drawing;
using System.Windows.Forms;
using PRIROLOR.BasicEnv.Presentation;
using System.IO;
#endregion Using Directives
namespace PRIROLOR.BasicEnv.Presentation
{
    /// <summary>
    /// This class has cppControl which has other cppcontrol as its composite sub controls.
    /// </summary>
    public class CppCompositeControl : CppPanel
    {
        /// <summary>
        /// Both constructors only forward the parent to CppPanel and create no children, so each
        /// subclass builds its own child controls.
        /// </summary>
        public CppCompositeControl(CppControl parent)
            : base(parent)
        {
        }

        public CppCompositeControl(Form parent)
            : base(parent)
        {
        }

        /// <summary>
        /// The SetLimits overloads, the Y limits and SetElementColors are empty hooks here, so
        /// calling them on the base type has no effect unless a subclass overrides them.
        /// </summary>
        public virtual void SetLimits(double lowest, double highest, float step)
        {
        }

        public virtual void SetLimits(float lowest, float highest, float step)
        {
        }

        /// <summary>
        /// The setter discards its value and the getter returns Int16.MaxValue (32767), so a
        /// subclass must override both accessors to hold a real limit.
        /// </summary>
        public virtual short YMaxValue
        {
            set
            {
            }
            get
            {
                return (short)(Int16.MaxValue);
            }
        }

        /// <summary>
        /// Like YMaxValue, the setter is ignored and the getter returns Int16.MinValue (-32768)
        /// until a subclass overrides it.
        /// </summary>
        public virtual short YMinValue
        {
            set
            {
            }
            get
            {
                return (short)(Int16.MinValue);
            }
        }

        public virtual void SetElementColors()
        {
        }
    }

    /// <summary>
    /// Header panel with a path label on its first line and four action buttons on its second. When
    /// column labels are requested, a third line of column headings is added. A recording icon and
    /// time label share the first line at the right edge and start hidden.
    /// </summary>
    public class CppAnnotationsExplorerPathPanel : CppCompositeControl
    {
        /// <summary>
        /// Serves both as the height of one line and as the vertical offset of each line, so line n
        /// starts at y = n * 20.
        /// </summary>
        private const int lineHeight = 20;

        public CppLabel path;
        /// <summary>
        /// These events are raised with this panel as sender, after the matching button has been
        /// marked active.
        /// </summary>
        public event EventHandler NewSoundButtonClick;
        public event EventHandler NewNoteButtonClick;
        public event EventHandler PasteButtonClick;
        public event EventHandler NewImageButtonClick;
        private CppButton newSoundButton;
        private CppButton newNoteButton;
        private CppButton newImageButton;
        private CppButton pasteButton;
        /// <summary>
        /// Stays null when the panel is built with zero column labels; every loop over it is
        /// bounded by noOfColumnLabels, so it is never touched in that case.
        /// </summary>
        private CppLabel[] columnLabels;
        private CppPanel columnPanel;
        private CppButton recordingImage;
        private CppLabel recordingTime;
        /// <summary>
        /// Count of column labels; every loop over columnLabels uses this count rather than the
        /// array length.
        /// </summary>
        private int noOfColumnLabels;
        /// <summary>
        /// Guards Dispose so that handler removal and base disposal happen only once.
        /// </summary>
        private bool disposed = false;

        /// <summary>
        /// Chains with zero column labels, which gives a two-line panel with no column panel.
        /// </summary>
        public CppAnnotationsExplorerPathPanel(CppControl parent)
            : this(parent, 0)
        {
        }

        public CppAnnotationsExplorerPathPanel(CppControl parent, int noOfColumnLabels)
            : base(parent)
        {
            int verticalMargin = lineHeight;
            this.noOfColumnLabels = noOfColumnLabels;
            // Width is fixed at 240 and height is 40 without column labels or 60 with them. The
            // later layout reads Width, so this must come first.
            this.Bounds = new Rectangle(0, verticalMargin, 240, (noOfColumnLabels == 0) ? 2 * verticalMargin : 3 * verticalMargin);
            newSoundButton = new CppButton(this);
            // The four buttons are 31 px wide and sit on the second line at x = Margin, 60, 120
            // and 180.
            newSoundButton.Bounds = new Rectangle(CppControlStyle.Margin, verticalMargin, 31, lineHeight);
            newSoundButton.ImageName = "NEWSOUND";
            newSoundButton.ActivePossible = true;
            newSoundButton.Click += new EventHandler(this.newSoundButton_Click);
            this.CppControls.Add(newSoundButton);

            newNoteButton = new CppButton(this);
            newNoteButton.Bounds = new Rectangle(60, verticalMargin, 31, lineHeight);
            newNoteButton.ImageName = "NEWNOTE";
            newNoteButton.ActivePossible = true;
            newNoteButton.Click += new EventHandler(newNoteButton_Click);
            this.CppControls.Add(newNoteButton);

            newImageButton = new CppButton(this);
            newImageButton.Bounds = new Rectangle(120, verticalMargin, 31, lineHeight);
            newImageButton.ImageName = "NEWIMAGE";
            newImageButton.ActivePossible = true;
            newImageButton.Click += new EventHandler(newImageButton_Click);
            this.CppControls.Add(newImageButton);

            pasteButton = new CppButton(this);
            pasteButton.Bounds = new Rectangle(180, verticalMargin, 31, lineHeight);
            pasteButton.ImageName = "PASTE";
            pasteButton.ActivePossible = true;
            pasteButton.Click += new EventHandler(pasteButton_Click);
            this.CppControls.Add(pasteButton);

            recordingImage = new CppButton(this);
            this.CppControls.Add(recordingImage);
            // Right-aligned on the first line: x = 240 - Margin - 24, with a 23 px width leaving
            // one pixel to the edge. It stays hidden until a caller shows it.
            recordingImage.Bounds = new Rectangle(Width - CppControlStyle.Margin - 24, 1, 23, lineHeight - 2);
            recordingImage.Visible = false;
            recordingImage.ImageName = "COMMENTARY";

            recordingImage.BringToFront();
            recordingTime = new CppLabel(this);
            recordingTime.Row = 1;
            recordingTime.Column = 5;
            // x = image.Left - 61 with width 65, so the label's right edge lies 4 px past the
            // icon's left edge. RecordingTimeText keeps this relation when it resizes the label.
            recordingTime.Bounds = new Rectangle(recordingImage.Left - 65 + 4, 0, 65, lineHeight);
            recordingTime.TextAlign = CppTextAlign.TopRight;
            this.CppControls.Add(recordingTime);
            recordingTime.ActivePossible = false;
            recordingTime.Visible = false;

            path = new CppLabel(this);
            path.Bounds = new Rectangle(CppControlStyle.Margin, 0, Width - CppControlStyle.Margin * 2, lineHeight);
            this.CppControls.Add(path);
            if (noOfColumnLabels != 0)
            {
                columnPanel = new CppPanel(this);
                // y = 3 * 20 - 20 = 40, which places the column panel on the third line.
                columnPanel.Bounds = new Rectangle(0, 3 * verticalMargin - lineHeight, Width, lineHeight);
                this.CppControls.Add(columnPanel);
                columnLabels = new CppLabel[noOfColumnLabels];
                for (int i = 0; i < noOfColumnLabels; i++)
                {
                    columnLabels[i] = new CppLabel(columnPanel);
                    // Each label gets an equal share of the width by integer division. For
                    // example, 3 labels give widths of 80 at x 0, 80 and 160, while 7 labels give
                    // 34 each and leave 2 px unused. SetColumnText can later change each label's
                    // width and x.
                    columnLabels[i].Bounds = new Rectangle((Width / noOfColumnLabels) * i, 0, Width / noOfColumnLabels, lineHeight);
                    columnLabels[i].ActivePossible = true;
                    columnPanel.CppControls.Add(columnLabels[i]);
                }
            }
            // These go through the overridden Row and Column setters, which touch every child, so
            // they must run after all children exist. Row = 1 puts the path and recording controls
            // on row 1, the buttons on row 2 and the column labels on row 3.
            this.Row = 1;
            this.Column = 0;
        }

        /// <summary>
        /// Only the five buttons receive the scheme; the labels have no image.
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
                newSoundButton.ImageScheme = value;
                newNoteButton.ImageScheme = value;
                pasteButton.ImageScheme = value;
                recordingImage.ImageScheme = value;
                newImageButton.ImageScheme = value;
            }
        }

        /// <summary>
        /// Only the labels receive the font, including every column label; the buttons keep their
        /// own.
        /// </summary>
        public override Font Font
        {
            get
            {
                return base.Font;
            }
            set
            {
                base.Font = value;
                path.Font = value;
                recordingTime.Font = value;
                for (int i = 0; i < noOfColumnLabels; i++)
                {
                    columnLabels[i].Font = value;
                }
            }
        }

        /// <summary>
        /// The column panel and its labels are not updated here; ColumnBackColor sets them
        /// separately.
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
                path.BackColor = value;
                newSoundButton.BackColor = value;
                newNoteButton.BackColor = value;
                pasteButton.BackColor = value;
                recordingImage.BackColor = value;
                recordingTime.BackColor = value;
                newImageButton.BackColor = value;
            }
        }

        /// <summary>
        /// As with BackColor, the column row is left out; ColumnForeColor covers it.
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
                path.ForeColor = value;
                newSoundButton.ForeColor = value;
                newNoteButton.ForeColor = value;
                pasteButton.ForeColor = value;
                recordingImage.ForeColor = value;
                recordingTime.ForeColor = value;
                newImageButton.ForeColor = value;
            }
        }

        public override Color ActiveElementColor
        {
            get
            {
                return base.ActiveElementColor;
            }
            set
            {
                base.ActiveElementColor = value;
                path.ActiveElementColor = value;
                newSoundButton.ActiveElementColor = value;
                newNoteButton.ActiveElementColor = value;
                pasteButton.ActiveElementColor = value;
                recordingImage.ActiveElementColor = value;
                recordingTime.ActiveElementColor = value;
                newImageButton.ActiveElementColor = value;
            }
        }

		/// <summary>
		/// Unlike the color setters, this also reaches the column panel, which is null-checked, and
		/// every column label.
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
                path.ActiveElementWidth = value;
                newSoundButton.ActiveElementWidth = value;
                newNoteButton.ActiveElementWidth = value;
                pasteButton.ActiveElementWidth = value;
                recordingImage.ActiveElementWidth = value;
                recordingTime.ActiveElementWidth = value;
                if (columnPanel != null)
                {
                    columnPanel.ActiveElementWidth = value;
                }
                newImageButton.ActiveElementWidth = value;
                for (int i = 0; i < noOfColumnLabels; i++)
                {
                    columnLabels[i].ActiveElementWidth = value;
                }
			}
		}

        /// <summary>
        /// Write-only. With no column labels, the null check and the zero-length loop make it a
        /// no-op.
        /// </summary>
        public Color ColumnBackColor
        {
            set
            {
                if (columnPanel != null)
                {
                    columnPanel.BackColor = value;
                }
                for (int i = 0; i < noOfColumnLabels; i++)
                {
                    columnLabels[i].BackColor = value;
                }
            }
        }

        /// <summary>
        /// Each column label also uses this color as its active element color, so a highlighted
        /// heading keeps the heading color.
        /// </summary>
        public Color ColumnForeColor
        {
            set
            {
                if (columnPanel != null)
                {
                    columnPanel.ForeColor = value;
                }
                for (int i = 0; i < noOfColumnLabels; i++)
                {
                    columnLabels[i].ForeColor = value;
                    columnLabels[i].ActiveElementColor = value;
                }
            }
        }

        /// <summary>
        /// Sets a vertical order relative to the given value: the path, recording icon, time and
        /// column panel get value, the buttons value + 1 and the column labels value + 2. For
        /// example, 1 gives rows 1, 2 and 3.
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
                path.Row = value;
                if (columnPanel != null)
                {
                    columnPanel.Row = value;
                }
                newSoundButton.Row = value + 1;
                newNoteButton.Row = value + 1;
                pasteButton.Row = value + 1;
                newImageButton.Row = value + 1;
                recordingImage.Row = value;
                recordingTime.Row = value;
                for (int i = 0; i < noOfColumnLabels; i++)
                {
                    columnLabels[i].Row = value + 2;
                }
            }
        }

        /// <summary>
        /// Buttons take columns value to value + 3 in their left-to-right order (sound, note,
        /// image, paste), the time label value + 6 and the icon value + 7. Column labels are not
        /// set here; SetColumnText assigns each one.
        /// </summary>
        public override int Column
        {
            get
            {
                return base.Column;
            }
            set
            {
                base.Column = value;
                path.Column = value;
                newSoundButton.Column = value;
                newNoteButton.Column = value + 1;
                newImageButton.Column = value + 2;
                pasteButton.Column = value + 3;
                recordingImage.Column = value + 7;
                recordingTime.Column = value + 6;
            }
        }

        /// <summary>
        /// Keeps only the last 30 characters, so the end of a long path stays visible. For example,
        /// a 42-character value keeps characters 12 through 41. Value must not be null, since its
        /// Length is read.
        /// </summary>
        public string PathText
        {
            get
            {
                return path.Text;
            }
            set
            {
                string shortenedPath = value;
                if (shortenedPath.Length > 30)
                {
                    shortenedPath = shortenedPath.Substring(shortenedPath.Length - 30, 30);
                }
                path.Text = shortenedPath;
            }
        }

        public CppButton RecordingImage
        {
            get
            {
                return recordingImage;
            }
        }

        public CppButton NewSoundButton
        {
            get
            {
                return newSoundButton;
            }
        }

        /// <summary>
        /// Write-only inverse of Visible: true hides the button and false shows it. The three
        /// properties of the same form below work the same way.
        /// </summary>
        public bool NewSoundButtonInvisible
        {
            set
            {
                if (value)
                {
                    newSoundButton.Visible = false;
                }
                else
                {
                    newSoundButton.Visible = true;
                }
            }
        }

        public CppButton NewNoteButton
        {
            get
            {
                return newNoteButton;
            }
        }

        public bool NewNoteButtonInvisible
        {
            set
            {
                if (value)
                {
                    newNoteButton.Visible = false;
                }
                else
                {
                    newNoteButton.Visible = true;
                }
            }
        }

        public CppButton PasteButton
        {
            get
            {
                return pasteButton;
            }
        }

        public bool PasteButtonInvisible
        {
            set
            {
                if (value)
                {
                    pasteButton.Visible = false;
                }
                else
                {
                    pasteButton.Visible = true;
                }
            }
        }

        public CppButton NewImageButton
        {
            get
            {
                return newImageButton;
            }
        }

        public CppLabel RecordingTime
        {
            get
            {
                return recordingTime;
            }
        }

        public bool NewImageButtonInvisible
        {
            set
            {
                if (value)
                {
                    newImageButton.Visible = false;
                }
                else
                {
                    newImageButton.Visible = true;
                }
            }
        }

        /// <summary>
        /// The width is measured from the text plus 10 px of padding and must be set before
        /// Location, which uses it. The label is then shifted left so its right edge stays at
        /// recordingImage.Left + 4 as the text grows or shrinks.
        /// </summary>
        public string RecordingTimeText
        {
            set
            {
                recordingTime.Width = recordingTime.GetTextWidth(value) + 10;
                recordingTime.Location = new Point(recordingImage.Left - recordingTime.Width + 4, 0);
                recordingTime.Text = value;
            }
        }

        /// <summary>
        /// labelNo must be below the column count, and the panel must have been built with column
        /// labels, or the array access fails. The label keeps its Y and takes the given x, width,
        /// text and column.
        /// </summary>
        public void SetColumnText(string text, int labelNo, int width, int x, int column)
        {
            columnLabels[labelNo].Text = text;
            columnLabels[labelNo].Width = width;
            columnLabels[labelNo].Location = new Point(x, columnLabels[labelNo].Location.Y);
            columnLabels[labelNo].Column = column;
        }

        /// <summary>
        /// Marks the button active before notifying subscribers, so the active state is already set
        /// when handlers run. The event is skipped when it has no subscribers. The three handlers
        /// below follow the same pattern.
        /// </summary>
        private void pasteButton_Click(object sender, EventArgs e)
        {
            this.pasteButton.IsActive = true;
            if (PasteButtonClick != null)
            {
                PasteButtonClick(this, e);
            }
        }

        private void newSoundButton_Click(object sender, EventArgs e)
        {
            this.newSoundButton.IsActive = true;
            if (NewSoundButtonClick != null)
            {
                NewSoundButtonClick(this, e);
            }
        }

        private void newNoteButton_Click(object sender, EventArgs e)
        {
            this.newNoteButton.IsActive = true;
            if (NewNoteButtonClick != null)
            {
                NewNoteButtonClick(this, e);
            }
        }

        private void newImageButton_Click(object sender, EventArgs e)
        {
            this.newImageButton.IsActive = true;
            if (NewImageButtonClick != null)
            {
                NewImageButtonClick(this, e);
            }
        }

        /// <summary>
        /// Detaches the four click handlers only on an explicit dispose. The disposed flag makes
        /// repeated calls return at once, before base.Dispose.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposed == true)
            {
                return;
            }
            if (disposing)
            {
                this.newSoundButton.Click -= this.newSoundButton_Click;
                this.newNoteButton.Click -= this.newNoteButton_Click;
                this.newImageButton.Click -= this.newImageButton_Click;
                this.pasteButton.Click -= this.pasteButton_Click;
            }
            disposed = true;
            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// Two-line status panel with a path label and a smiley icon on the first line and volume and
    /// area labels on the second. All four children are exposed through getters so callers can set
    /// their text and image.
    /// </summary>
    public class CppBAResultStatusPanel : CppCompositeControl
    {
        private CppLabel path;
        private CppButton projectSmiley;
        private CppLabel volumeLabel;
        private CppLabel areaLabel;
        private bool disposed = false;

        public CppBAResultStatusPanel(CppControl parent)
            : base(parent)
        {
            // This class does not override Row or Column, so these affect only the panel itself;
            // each child gets its own row and column below.
            this.Column = 0;
            this.Row = 1;
            // 240 px wide and two lines tall, placed one line down from the parent's top.
            this.Bounds = new Rectangle(0, CppControlStyle.LineHeight, 240, 2 * CppControlStyle.LineHeight);
            path = new CppLabel(this);
            path.Row = 1;
            path.Column = 0;
            // Row 1, column 0, 150 px wide. The smiley is placed directly after it at x = Margin +
            // 150, so a change here moves the icon.
            path.Bounds = new Rectangle(CppControlStyle.Margin, 0, 150, CppControlStyle.LineHeight);
            path.ActivePossible = true;
            this.CppControls.Add(path);
            path.TextAlign = CppTextAlign.MiddleLeft;		// by default the text is center-aligned.
            // Placeholder text that is shown until PathText assigns a real path.
            path.Text = "Project path";   // This text should not be localized, because this is a message, which gets substituted with the correct one.
            projectSmiley = new CppButton(this);
            this.CppControls.Add(projectSmiley);
            projectSmiley.Row = 1;
            projectSmiley.Column = 1;
            projectSmiley.ActivePossible = true;
            // A 13 x 13 icon, 2 px from the top of the first line.
            projectSmiley.Bounds = new Rectangle(CppControlStyle.Margin + path.Width, 2, 13, 13);
            projectSmiley.ImageAlign = CppTextAlign.MiddleLeft;
            projectSmiley.ImageName = "SMILEY_HAPPY";
            projectSmiley.Visible = true;

            volumeLabel = new CppLabel(this);
            this.CppControls.Add(volumeLabel);
            volumeLabel.Row = 2;
            volumeLabel.Column = 0;
            volumeLabel.ActivePossible = true;
            // The volume label is 126 px wide on the second line. The area label starts right
            // after it and is 112 px wide, so together they end at Margin + 238.
            volumeLabel.Bounds = new Rectangle(CppControlStyle.Margin, CppControlStyle.LineHeight, 126, CppControlStyle.LineHeight);
            volumeLabel.TextAlign = CppTextAlign.MiddleLeft;
            volumeLabel.Visible = true;

            areaLabel = new CppLabel(this);
            this.CppControls.Add(areaLabel);
            areaLabel.Row = 2;
            areaLabel.Column = 1;
            areaLabel.ActivePossible = true;
            areaLabel.Bounds = new Rectangle(CppControlStyle.Margin + volumeLabel.Width, CppControlStyle.LineHeight, 112, CppControlStyle.LineHeight);
            areaLabel.TextAlign = CppTextAlign.TopRight;
            areaLabel.Visible = true;
        }

        public CppLabel Path
        {
            get
            {
                return path;
            }
        }

        public CppButton ProjectSmiley
        {
            get
            {
                return projectSmiley;
            }
        }

        public CppLabel Area
        {
            get
            {
                return areaLabel;
            }
        }

        public CppLabel Volume
        {
            get
            {
                return volumeLabel;
            }
        }

        /// <summary>
        /// Write-only. When the measured text is wider than the label minus 6 px, ".." is prefixed
        /// and leading characters are dropped one at a time until the result is narrower than that
        /// width. If nothing fits, the result is ".." plus the last character. Text that fits is
        /// kept unchanged, except text exactly as wide as the limit, which is trimmed without "..".
        /// An empty value is assigned as is. The text is measured with this panel's GetTextWidth.
        /// </summary>
        public string PathText
        {
            set
            {
                string shortenedPath = value;
                int allowedWidth = path.Width - 6;
                int pathWidth = GetTextWidth(value);

                string pointString = "";
                if (pathWidth > allowedWidth)
                {
                    pointString = "..";
                }
                for (int i = 0; i < value.Length; i++)
                {
                    // Takes the tail starting at character i. At i = 0 without ".." this is the
                    // whole value, so text that fits exits on the first pass.
                    shortenedPath = pointString + value.Substring(i, value.Length - i);
                    pathWidth = GetTextWidth(shortenedPath);
                    if (pathWidth < allowedWidth)
                    {
                        break;
                    }
                }
                path.Text = shortenedPath;
            }
        }

        /// <summary>
        /// Unlike ImageScheme and Font, the active color reaches all four children, the smiley
        /// included.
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
                path.ActiveElementColor = value;
                projectSmiley.ActiveElementColor = value;
                areaLabel.ActiveElementColor = value;
                volumeLabel.ActiveElementColor = value;
            }
        }

        /// <summary>
        /// The smiley is left out because it shows an image and no text.
        /// </summary>
        public override Font Font
        {
            get
            {
                return base.Font;
            }
            set
            {
                base.Font = value;
                path.Font = value;
                areaLabel.Font = value;
                volumeLabel.Font = value;
            }
        }

        public override Color BackColor
        {
            get
            {
                return base.BackColor;
            }
            set
            {
                base.BackColor = value;
                path.BackColor = value;
                projectSmiley.BackColor = value;
                areaLabel.BackColor = value;
                volumeLabel.BackColor = value;
            }
        }

        public override Color ForeColor
        {
            get
            {
                return base.ForeColor;
            }
            set
            {
                base.ForeColor = value;
                path.ForeColor = value;
                projectSmiley.ForeColor = value;
                areaLabel.ForeColor = value;
                volumeLabel.ForeColor = value;
            }
        }

        public override Color NormalForeColor
        {
            get
            {
                return base.NormalForeColor;
            }
            set
            {
                base.NormalForeColor = value;
                path.NormalForeColor = value;
                projectSmiley.NormalForeColor = value;
                areaLabel.NormalForeColor = value;
                volumeLabel.NormalForeColor = value;
            }
        }

        /// <summary>
        /// Only the smiley shows an image, so it is the only child updated.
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
                projectSmiley.ImageScheme = value;
            }
        }

        public override int ActiveElementWidth
        {
            get
            {
                return base.ActiveElementWidth;
            }
            set
            {
                base.ActiveElementWidth = value;
                path.ActiveElementWidth = value;
                projectSmiley.ActiveElementWidth = value;
                areaLabel.ActiveElementWidth = value;
                volumeLabel.ActiveElementWidth = value;
            }
        }

        /// <summary>
        /// The disposed flag makes repeated calls return before reaching base.Dispose; this class
        /// has no handlers to detach.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposed == true)
            {
                return;
            }
            disposed = true;
            base.Dispose(disposing);
        }
        
    }
     /*The BarGraphPanel containing the CppBarGraph and Xaxis cpp controls*/
    public class CppBarGraphPanel : CppCompositeControl
    {
        /// <summary>
        /// Default labels for the axis drawn in the constructor. Assigning FullScale at the end of
        /// the constructor rebuilds this string.
        /// </summary>
        private String tickmarks = "20/40/60/80/100/120/140";
        /// <summary>
        /// Suffix appended to ValueText. UnitString replaces it with a space-prefixed unit.
        /// </summary>
        private String unitText = " dB";
        private CppBarGraph blocks;
        private CppLabel valueLabel;
        private CppLabel paramLabel;
        private CppXAxis xAxis;
        private CppCompositeControl backPanel;
        private CppCompositeControl cursorPanel;
        /// <summary>
        /// maxValue, minValue, fullRange and fullScale are held at 100 times the axis label scale,
        /// since each tick label is a value divided by 100. fullRange = 12000 therefore spans 120
        /// label units.
        /// </summary>
        private Int16 maxValue;
        private Int16 minValue;
        private Int16 fullRange = 12000;
        private Int16 fullScale;
        private int lineHeight;
        /// <summary>
        /// Left offset shared by the bar graph and the axis, so that the bars line up with the tick
        /// marks.
        /// </summary>
        private int margin = 13;
        private const int textMargin = 15;
        private Boolean isAbsoluteValue;
        /// <summary>
        /// Invoked without a null check from ConvertDBValues. It must be assigned before FullScale
        /// is set while IsAbsoluteValue is true.
        /// </summary>
        public EventHandler ConvertDbToEngg;
        private bool disposed = false;
        private bool isSI = true;

        public CppBarGraphPanel(CppControl parent)
            : base(parent)
        {
            lineHeight = CppControlStyle.LineHeight;
            // Three lines of 240 px: the cursor panel with parameter and value labels on top, and
            // the back panel with the bar graph and axis filling the lower two.
            this.Size = new Size(240, 3 * lineHeight);
            // 45 % of 240 gives 108 px for each of the two labels on the cursor line.
            int labelWidth = (int)(Width * 0.45);
            cursorPanel = new CppCompositeControl(this);
            cursorPanel.Size = new Size(Width, lineHeight);
            this.CppControls.Add(cursorPanel);

            paramLabel = new CppLabel(cursorPanel);
            paramLabel.Bounds = new Rectangle(CppControlStyle.Margin, 0, labelWidth, lineHeight);
            paramLabel.TextAlign = CppTextAlign.MiddleLeft;
            // Copies the panel's Row and Column as they stand during construction; later changes
            // to this panel's Row are not passed on.
            paramLabel.Row = Row;
            paramLabel.Column = Column;
            cursorPanel.CppControls.Add(paramLabel);

            valueLabel = new CppLabel(cursorPanel);
            // Right-aligned so the value label ends one Margin before the right edge.
            valueLabel.Bounds = new Rectangle(Width - labelWidth - CppControlStyle.Margin, 0, labelWidth, lineHeight);
            valueLabel.TextAlign = CppTextAlign.TopRight;
            cursorPanel.CppControls.Add(valueLabel);

            backPanel = new CppCompositeControl(this);
            backPanel.Bounds = new Rectangle(0, lineHeight, Width, 2 * lineHeight);
            this.CppControls.Add(backPanel);

            blocks = new CppBarGraph(backPanel);
            blocks.Bounds = new Rectangle(margin, 1, 213, 2 * lineHeight - 22);
            backPanel.CppControls.Add(blocks);

            xAxis = new CppXAxis(backPanel);
            // The axis sits on the second line of the back panel, below the bars, which take 2 *
            // LineHeight - 22 px of height.
            xAxis.Bounds = new Rectangle(1, lineHeight, 239, 20);
            xAxis.SetXAxis(tickmarks, 8, 1, margin);
            backPanel.CppControls.Add(xAxis);

            // Runs the FullScale setter while isAbsoluteValue is still false, so no conversion
            // handler is needed yet. 14000 has remainder 0, which gives max 14000, min 2000 and
            // ticks 20/40/…/140.
            FullScale = 14000;
            isAbsoluteValue = false;
        }

        public override Font Font
        {
            get
            {
                return base.Font;
            }
            set
            {
                base.Font = value;
                valueLabel.Font = value;
                paramLabel.Font = value;
            }
        }

        public Color BarColor
        {
            set
            {
                blocks.ForeColor = value;
            }
        }

        /// <summary>
        /// Stored only on the panel itself; no child receives the active color or width.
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
            }
        }

        public override int ActiveElementWidth
        {
            get
            {
                return base.ActiveElementWidth;
            }
            set
            {
                base.ActiveElementWidth = value;
            }
        }

        public override Color BackColor
        {
            get
            {
                return base.BackColor;
            }
            set
            {
                base.BackColor = value;
                xAxis.BackColor = value;
                cursorPanel.BackColor = value;
                valueLabel.BackColor = value;
                paramLabel.BackColor = value;
                blocks.BackColor = value;
                backPanel.BackColor = value;
            }
        }

        /// <summary>
        /// The bar graph is left out because its color comes from BarColor.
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
                xAxis.ForeColor = value;
                cursorPanel.ForeColor = value;
                valueLabel.ForeColor = value;
                paramLabel.ForeColor = value;
                backPanel.ForeColor = value;
            }
        }

        public Font AxisFont
        {
            get
            {
                return xAxis.Font;
            }
            set
            {
                xAxis.Font = value;
            }
        }

        /// <summary>
        /// Rounds the value up to a multiple of 1000 for maxValue and sets minValue 12000 below it,
        /// then rebuilds the axis labels. For example, 13500 has remainder 500, so max = 14000 and
        /// min = 2000. Set this before Value, because the bar offset is computed from minValue.
        /// </summary>
        public Int16 FullScale
        {
            get
            {
                return fullScale;
            }
            set
            {
                fullScale = value;
                Int16 remainder = (Int16)(fullScale % 1000);
                //calculate max and min values  
                if (remainder == 0)
                {
                    maxValue = fullScale;
                }
                else
                {
                    maxValue = (Int16)(fullScale + (1000 - remainder));
                }
                minValue = (Int16)(maxValue - fullRange);
                //calculate tick marks for x-axis
                tickmarks = "";
                if (!isAbsoluteValue)
                {
                    // Seven ticks 2000 apart span 6 * 2000 = 12000, which is exactly fullRange, so
                    // the first tick is minValue and the last is maxValue. With min 2000, this
                    // gives "20/40/60/80/100/120/140".
                    for (int i = 0; i < 7; i++)
                    {
                        Int16 val = (Int16)((minValue + i * 2000) / 100);
                        tickmarks = tickmarks + val;
                        if (i != 6)
                        {
                            tickmarks = tickmarks + '/';
                        }
                    }
                }
                else
                {
                    // In absolute mode, the same seven dB ticks are computed, but only the 1st,
                    // 4th and 7th are converted and labelled; the others are left as blanks.
                    Int16[] dbValues = new Int16[7];
                    for (int i = 0; i < 7; i++)
                    {  //min dB values
                        dbValues[i] = (Int16)((minValue + i * 2000) / 100);
                    }
                    double[] dbArray = new double[3];// for converting to engg units
                    dbArray[0] = dbValues[0]; dbArray[1] = dbValues[3]; dbArray[2] = dbValues[6];
                    // The converted values are read back from dbArray after this call, so the
                    // handler's conversion must take effect in that same array.
                    ConvertDBValues(dbArray);
                    if (!isSI)
                    {
                        for (int i = 0; i < 3; i++)
                        {
                            // Outside SI, each converted value is divided by 9.8 before
                            // formatting.
                            dbArray[i] = dbArray[i] / 9.8;
                        }
                    }
                    UnitsPrefix unitsPrefix = new UnitsPrefix();
                    
                    String[] strArray = new String[3];
                    for (int i = 0; i < 3; i++)
                    {
                        strArray[i] = unitsPrefix.ValueToPrefixUnitsCursorValue(dbArray[i], unitsPrefix.precision, FormatType.Eng, 0);
                    }
                    // Produces seven slash-separated entries with labels only at the ends and the
                    // middle, matching the seven dB tick positions.
                    tickmarks = strArray[0] + "/ / /" + strArray[1] + "/ / /" + strArray[2];
                }
                // The axis is redrawn with the same layout arguments as in the constructor, so
                // only the labels change.
                xAxis.SetXAxis(tickmarks, 8, 1, margin);
            }
        }

        public String ParamText
        {
            get
            {
                return paramLabel.Text;
            }
            set
            {
                paramLabel.Text = value;
            }
        }

        /// <summary>
        /// The bar stores the value as an offset from minValue - 2000, and the getter adds that
        /// base back. With min 2000 the base is 0, so setting 5000 stores 5000, while setting 500
        /// is clamped to 2000 first. A later FullScale change does not rescale the stored offset.
        /// </summary>
        public Int16 Value
        {
            get
            {
                return (Int16)(blocks.Value + (Int16)(minValue - 2000));
            }
            set
            {
                Int16 limitedVal;
                if (value < minValue)
                {
                    limitedVal = minValue;
                }
                else if (value > maxValue)
                {
                    limitedVal = maxValue;
                }
                else
                {
                    limitedVal = value;
                }
                blocks.Value = (Int16)(limitedVal - (Int16)(minValue - 2000));
            }
        }

        public String ValueText
        {
            get
            {
                return valueLabel.Text;
            }
            set
            {
                // The unit suffix is appended on set, so the getter and CursorValue return the
                // text with the unit included.
                valueLabel.Text = value + unitText;
            }
        }

        public String CursorValue
        {
            get
            {
                return valueLabel.Text;
            }
        }

        public bool ParameterVisible
        {
            get { return paramLabel.Visible; }
            set { paramLabel.Visible = value; }
        }

        public string ParameterString
        {
            get { return this.paramLabel.Text; }
            set { this.paramLabel.Text = value; }
        }

        public String UnitString
        {
            get
            {
                return unitText;
            }
            // A space is prepended here, so the getter returns the unit with its leading space.
            set { unitText = " " + value; }
        }

        /// <summary>
        /// Changing this does not rebuild the ticks; the new mode takes effect the next time
        /// FullScale is assigned. IsSI behaves the same way.
        /// </summary>
        public bool IsAbsoluteValue
        {
            get
            {
                return isAbsoluteValue;
            }
            set
            {
                isAbsoluteValue = value;
            }
        }

        public bool IsSI
        {
            set { isSI = value; }
        }

        public CppLabel LabelParam
        {
            get { return paramLabel; }
        }

        /// <summary>
        /// Wraps the array in ConvertValuesArgs and calls the public ConvertDbToEngg delegate
        /// synchronously, with this panel as sender.
        /// </summary>
        private void ConvertDBValues(double[] dBValues)
        {
            ConvertValuesArgs convertValArgs = new ConvertValuesArgs(dBValues);
            ConvertDbToEngg(this, convertValArgs);

        }

        /// <summary>
        /// The disposed flag makes repeated calls return before reaching base.Dispose.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposed == true)
            {
                return;
            }
            disposed = true;
            base.Dispose(disposing);
        }
    }
}
