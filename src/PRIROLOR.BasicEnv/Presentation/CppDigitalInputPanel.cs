/*
 * A pop-up numeric keypad that edits either a date with a clock time or a time span. It is built
 * from a title strip, a 4x3 key grid with OK and Cancel, and an input row of seven field labels
 * (three date parts, hour, minute, second, am/pm suffix), each drawn over a wider placeholder
 * label that shows the separator. One of the Initialize overloads parses the starting value, lays
 * out the row, places the panel beside an anchor point and resets digit entry. After that, key
 * clicks, field clicks and Spin calls edit shared fields (day, month, year, hour, minute, second,
 * the date array and the dirty flag), and the labels mirror them; SetClock keeps the time live
 * until the first edit. Close(true) normalises the values, clamps a span to its bounds or builds a
 * DateTime and raises LocalDateTimeChanged when dirty, and remembers the active field; both Close
 * outcomes then raise Closing, and ResultTimeSpan reads the same fields.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using PRIROLOR.Platform.Utility;
using System.Reflection;

namespace PRIROLOR.BasicEnv.Presentation
{
    /// <summary>
    /// ILocalizable is served by Localize, which swaps the am/pm texts, and IModalControl by
    /// Cancel, which closes without accepting.
    /// </summary>
    public class CppDigitalInputPanel : CppCompositeControl, ILocalizable, IModalControl
    {
        #region Definition
        /// <summary>
        /// Receives the value that Close(true) builds from the edited fields, as a local date and
        /// time.
        /// </summary>
        public delegate void DateTimeChangedEventHandler(DateTime localDateTime);
        /// <summary>
        /// Raised at the end of every Close with its ok flag, after LocalDateTimeChanged when that
        /// fires.
        /// </summary>
        public event OnClosing Closing;
        public event DateTimeChangedEventHandler LocalDateTimeChanged;

        /// <summary>
        /// Key captions in grid order 7-8-9, 4-5-6, 1-2-3, then 0 and two blanks; the blank keys at
        /// indices 10 and 11 act as OK and Cancel in the key click handler, and the two buttons are
        /// laid over them.
        /// </summary>
        private char[] digitArray = new char[] { '7', '8', '9', '4', '5', '6', '1', '2', '3', '0', ' ', ' ' };
        /// <summary>
        /// Every character here counts as a field separator when value, format and clock strings
        /// are split, so "31.12.2024 23:59:58" gives six parts.
        /// </summary>
        private char[] sep = new char[] { '-', '/', '.', ':', ' ', '\0' };
        /// <summary>
        /// First letter ('d', 'M' or 'y') of each of the first three format tokens, telling which
        /// date part each of data labels 0 to 2 holds.
        /// </summary>
        private char[] cd = new char[3];
        /// <summary>
        /// Numeric value in each of the three date positions, in the same order as cd.
        /// </summary>
        private int[] date = new int[3];
        /// <summary>
        /// Suffix texts; Close relies on index 0 being am and index 1 pm, and Localize replaces
        /// both.
        /// </summary>
        private string[] type = new string[] { "am", "pm" };

        /// <summary>
        /// Data label slots: 0 to 2 date parts, 3 hour, 4 minute, 5 second, 6 am/pm suffix.
        /// </summary>
        private const int labels = 7;
        /// <summary>
        /// One placeholder label per data label except the suffix.
        /// </summary>
        private const int delimiters = 6;
        private const int myBorderWidth = 1;
        private const int titlePanelHeight = 40;
        private const int inputPanelHeight = 20;

        private CppLabel[] dataLabels;
        private CppLabel[] delimiterLabels;
        private CppLabel[] numericLabels;
        private CppButton okLabel;
        private CppButton cancelLabel;
        private CppPanel keyPanel;
        private CppPanel inputPanel;
        private CppMultiLineLabel titleLabel;
        private CppPanel titlePanel;

        /// <summary>
        /// Set by any edit (or up front when unchanged values are to be accepted); while set,
        /// SetClock stops refreshing and Close(true) raises LocalDateTimeChanged. Close clears it.
        /// </summary>
        private bool clockDirtyFlag;
        /// <summary>
        /// True when the next key starts a new two-digit entry in KeyInNumber; shared by all fields
        /// and reset by FirstDigits.
        /// </summary>
        private bool firstDigit;
        /// <summary>
        /// Chooses time span mode; set by whichever Initialize overload ran last.
        /// </summary>
        private bool timeSpan;
        /// <summary>
        /// True when the starting value carried no suffix part.
        /// </summary>
        private bool timeType24;
        /// <summary>
        /// True when the starting year had three or more digits, so the year is kept and shown as
        /// four digits.
        /// </summary>
        private bool year4digits;
        private int day;
        /// <summary>
        /// Position, 1 to 4, of the next typed year digit in KeyInYear.
        /// </summary>
        private int digit;
        private int month;
        private int year;
        private int hour;
        private int minute;
        private int second;
        /// <summary>
        /// Value being assembled from typed keys for the active field.
        /// </summary>
        private int number;
        private int keyHeight;
        private int keyWidth;
        /// <summary>
        /// Last two digits of the starting year, used by adjustYear to repair a partly typed
        /// four-digit year.
        /// </summary>
        private int saveYear;
        /// <summary>
        /// Width of the suffix label: widest suffix text plus 6 pixels.
        /// </summary>
        private int typeWidth;
        private int xSize;
        private int ySize;
        /// <summary>
        /// Anchor point from Initialize; the panel's right edge is placed at its X.
        /// </summary>
        private Point location;
        /// <summary>
        /// Field that was active when the clock panel was last accepted, restored by
        /// RestoreLastActive; null selects the hour field.
        /// </summary>
        private CppControl clockActive;
        /// <summary>
        /// Same as clockActive for span mode; null selects the seconds field.
        /// </summary>
        private CppControl timeSpActive;
        private CppDropDownList.DropDownContents contents;
        private TimeSpan minTime;
        private TimeSpan maxTime;
        /// <summary>
        /// Span bounds in milliseconds, compared against milliseconds() in Close.
        /// </summary>
        private long msMin;
        private long msMax;

        private bool disposed = false;
        #endregion

        #region Constructor

        /// <summary>
        /// Builds the fixed layout only; values, separators, field visibility and final position
        /// come from Initialize.
        /// </summary>
        public CppDigitalInputPanel(CppControl parent)
            : base(parent)
        {
            // Fixed Keypad Dimensions
            keyHeight = 30; keyWidth = 60;

            // Each placeholder is 25 pixels wide while a two-digit data label is 19, so 6 pixels
            // of the placeholder stay visible to the right of its data label, where its
            // right-aligned separator falls.
            xSize = 25;
            ySize = 18;

            // Sizing
            Size = new Size(keyWidth * 3 - 2, keyHeight * 4 - 3 + inputPanelHeight + titlePanelHeight);

            // Borders
            Border = MasterStyles.ControlBorderStyle;

            // Title
            titlePanel = new CppPanel(this);
            titlePanel.Size = new System.Drawing.Size(this.Width - 2, titlePanelHeight - 1);
            CppControls.Add(titlePanel);

            titleLabel = new CppMultiLineLabel(titlePanel);
            titleLabel.Size = new System.Drawing.Size(this.Width - 2, titlePanelHeight - 2);
            titleLabel.TextAlign = CppTextAlign.MiddleCenter;
            titleLabel.ActivePossible = false;
            titlePanel.CppControls.Add(titleLabel);

            // Keypad panel
            keyPanel = new CppPanel(this);
            // Key panel height here is 177 - 20 - 40 = 117; the private Initialize uses it to
            // decide whether the panel fits above the anchor.
            keyPanel.Size = new Size(Width - myBorderWidth, Height - inputPanelHeight - titlePanelHeight);
            CppControls.Add(keyPanel);

            // Numeric keypad setup
            int numDig = digitArray.Length;
            numericLabels = new CppLabel[numDig];

            for (int c = 0; c < numDig; c++)
            {
                numericLabels[c] = new CppLabel(keyPanel);
                // Adjacent keys overlap by one pixel so their borders coincide; key 4 ('5') lands
                // at (59, 29) and key 10 at (59, 87).
                numericLabels[c].Bounds = new Rectangle(c % 3 * (keyWidth - 1), c / 3 * (keyHeight - 1), keyWidth, keyHeight);
                numericLabels[c].Text = digitArray[c].ToString();
                numericLabels[c].Click += new EventHandler(cppDigitalInputPanel_Click);
                numericLabels[c].TextAlign = CppTextAlign.MiddleCenter;
                numericLabels[c].InvertAtClick = true;
                numericLabels[c].Border = MasterStyles.ControlBorderStyle;
                keyPanel.CppControls.Add(numericLabels[c]);
            }

            // OK
            okLabel = new CppButton(keyPanel);
            okLabel.InvertAtClick = true;
            okLabel.ImageName = "ACCEPT";
            okLabel.ImageAlign = CppTextAlign.MiddleCenter;
            keyPanel.CppControls.Add(okLabel);

            // Cancel
            cancelLabel = new CppButton(keyPanel);
            cancelLabel.InvertAtClick = true;
            cancelLabel.ImageAlign = CppTextAlign.MiddleCenter;
            cancelLabel.ImageName = "CANCEL";
            keyPanel.CppControls.Add(cancelLabel);

            // OK sits exactly over blank key 10 at (59, 87) and Cancel, below, over blank key 11
            // at (118, 87); they are brought to front later so they get the clicks.
            okLabel.Bounds = new Rectangle(keyWidth - 1, 3 * keyHeight - 3, keyWidth, keyHeight);
            okLabel.Click += new EventHandler(okLabel_Click);
            okLabel.Border = MasterStyles.ControlBorderStyle;

            cancelLabel.Bounds = new Rectangle(2 * keyWidth - 2, 3 * keyHeight - 3, keyWidth, keyHeight);
            cancelLabel.Click += new EventHandler(cancelLabel_Click);
            cancelLabel.Border = MasterStyles.ControlBorderStyle;

            // Setup the input panel
            inputPanel = new CppPanel(this);
            // Input row along the bottom for now; the private Initialize moves it to the top when
            // the panel opens beside the anchor.
            inputPanel.Bounds = new Rectangle(1, Height - inputPanelHeight, Width - 2, inputPanelHeight);
            CppControls.Add(inputPanel);

            // The data input labels
            dataLabels = new CppLabel[labels];

            for (int c = 0; c < labels; c++)
            {
                dataLabels[c] = new CppLabel(inputPanel);
                inputPanel.CppControls.Add(dataLabels[c]);
                dataLabels[c].ActivePossible = true;
                dataLabels[c].Row = 0;
                dataLabels[c].Column = c;
                // Two-digit width; Initialize widens a four-digit year field to 33.
                dataLabels[c].Size = new Size(19, ySize);
                dataLabels[c].TextAlign = CppTextAlign.MiddleRight;
                dataLabels[c].LeftMargin = 1;
                dataLabels[c].RightMargin = 1;
                // Only fields 0 to 5 can be selected by clicking; the suffix label changes through
                // TimeSuffixIndex.
                if (c < 6)
                {
                    dataLabels[c].Click += new EventHandler(label_Click);
                }
            }

            // Setup and position delimiter labels
            InitTimeSuffix();

            delimiterLabels = new CppLabel[delimiters];

            for (int c = 0; c < delimiters; c++)
            {
                delimiterLabels[c] = new CppLabel(inputPanel);
                inputPanel.CppControls.Add(delimiterLabels[c]);
                delimiterLabels[c].Row = 0;
                delimiterLabels[c].Column = c;
                // Placeholders share each data label's location and are wider than it, holding
                // text like "00:" with the separator last.
                delimiterLabels[c].Size = new Size(xSize, ySize);
                delimiterLabels[c].TextAlign = CppTextAlign.MiddleRight;
                delimiterLabels[c].LeftMargin = 1;
                delimiterLabels[c].RightMargin = 1;
            }

            // Time separators are fixed: colon after hour and minute, a blank after seconds before
            // the suffix; the date separators are set in Initialize.
            delimiterLabels[3].Text = "00" + ":";
            delimiterLabels[4].Text = "00" + ":";
            delimiterLabels[5].Text = "00" + " ";

            // Each BringToFront puts a control above its siblings, so the last call wins: the
            // buttons end above the keys, every data label above every placeholder, and
            // dataLabels[0] topmost.
            inputPanel.BringToFront();
            keyPanel.BringToFront();
            okLabel.BringToFront();
            cancelLabel.BringToFront();
            delimiterLabels[5].BringToFront();
            delimiterLabels[4].BringToFront();
            delimiterLabels[3].BringToFront();
            delimiterLabels[2].BringToFront();
            delimiterLabels[1].BringToFront();
            delimiterLabels[0].BringToFront();
            dataLabels[6].BringToFront();
            dataLabels[5].BringToFront();
            dataLabels[4].BringToFront();
            dataLabels[3].BringToFront();
            dataLabels[2].BringToFront();
            dataLabels[1].BringToFront();
            dataLabels[0].BringToFront();

            // Null makes RestoreLastActive fall back to its default field.
            clockActive = null;
            timeSpActive = null;
        }
        #endregion

        #region dispose
        /// <summary>
        /// Detaches the handlers attached in the constructor; a new delegate removes an equal one
        /// because delegates compare by target and method, and removing from label 6, which never
        /// subscribed, does nothing. The disposed flag makes a repeat call skip everything,
        /// base.Dispose included.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    // Dispose managed resources.
                    for (int i = 0; i < dataLabels.Length; ++i)
                    {
                        dataLabels[i].Click -= new System.EventHandler(this.label_Click);
                    }
                    for (int i = 0; i < numericLabels.Length; ++i)
                    {
                        numericLabels[i].Click -= new System.EventHandler(this.cppDigitalInputPanel_Click);
                    }
                    okLabel.Click -= new System.EventHandler(this.okLabel_Click);
                    cancelLabel.Click -= new System.EventHandler(this.cancelLabel_Click);
                }

                // Note disposing has been done.
                disposed = true;

                // Allow the base class to clean up any resources if needed.
                base.Dispose(disposing);
            }
        }
        #endregion

        #region Properties

        /// <summary>
        /// The image style scheme that others shall follow suit upon inheritance.
        /// </summary>
        public override string ImageScheme
        {
            get { return base.ImageScheme; }
            set
            {
                base.ImageScheme = value;
                // Apply the scheme to all our members here,
                // This will unclutter the business code we find in interactive members
                okLabel.ImageScheme = value;
                cancelLabel.ImageScheme = value;
            }
        }

        /// <summary>
        /// The image variant that others shall follow suit upon inheritance.
        /// </summary>
        public override string ImageVariant
        {
            get { return base.ImageVariant; }
            set
            {
                base.ImageVariant = value;
                // Apply the scheme to all our members here,
                // This will unclutter the business code we find in interactive members
                okLabel.ImageVariant = value;
                cancelLabel.ImageVariant = value;
            }
        }

        /// <summary>
        /// Colors the buttons, keys and title; the input row is colored separately through
        /// InputBackColor.
        /// </summary>
        public override Color BackColor
        {
            set
            {
                base.BackColor = value;
                okLabel.BackColor = value;
                cancelLabel.BackColor = value;
                keyPanel.BackColor = value;
                titleLabel.BackColor = value;
                titlePanel.BackColor = value;
                int size = numericLabels.Length;

                for (int c = 0; c < size; c++)
                {
                    numericLabels[c].BackColor = value;
                }
            }
            get { return base.BackColor; }
        }

        /// <summary>
        /// Applies to the keys, the title and the data labels; delimiter labels and the two buttons
        /// are left as they are.
        /// </summary>
        public override Font Font
        {
            set
            {
                base.Font = value;
                int size = numericLabels.Length;

                for (int c = 0; c < size; c++)
                {
                    numericLabels[c].Font = value;
                }
                titleLabel.Font = value;
                for (int i = 0; i < labels; i++)
                {
                    dataLabels[i].Font = value;
                }
            }
            get { return base.Font; }
        }

        /// <summary>
        /// Also sets both button border colors and the foreground of every data and delimiter label
        /// in the input row.
        /// </summary>
        public override Color ForeColor
        {
            set
            {
                base.ForeColor = value;
                // Apply the scheme to all our members here,
                // This will unclutter the business code we find in interactive members
                okLabel.ForeColor = value;
                okLabel.BorderColor = value;
                okLabel.BorderColor3D = value;
                cancelLabel.ForeColor = value;
                cancelLabel.BorderColor = value;
                cancelLabel.BorderColor3D = value;
                keyPanel.ForeColor = value;
                titleLabel.ForeColor = value;
                titlePanel.ForeColor = value;

                int size = numericLabels.Length;

                for (int c = 0; c < size; c++)
                {
                    numericLabels[c].ForeColor = value;
                }
                for (int i = 0; i < labels; i++)
                {
                    dataLabels[i].ForeColor = value;
                    if (i < delimiters)
                    {
                        delimiterLabels[i].ForeColor = value;
                    }
                }
                inputPanel.ForeColor = value;
            }
            get { return base.ForeColor; }
        }

        /// <summary>
        /// Only data labels ever become active, so only they get the highlight color.
        /// </summary>
        public override Color ActiveElementColor
        {
            set
            {
                base.ActiveElementColor = value;
                for (int i = 0; i < labels; i++)
                {
                    dataLabels[i].ActiveElementColor = value;
                }
            }
            get { return base.ActiveElementColor; }
        }

        public override int ActiveElementWidth
        {
            set
            {
                base.ActiveElementWidth = value;
                for (int i = 0; i < labels; i++)
                {
                    dataLabels[i].ActiveElementWidth = value;
                }
            }
            get { return base.ActiveElementWidth; }
        }

        /// <summary>
        /// Write-only; colors the whole input row, placeholders included.
        /// </summary>
        public Color InputBackColor
        {
            set
            {
                for (int i = 0; i < labels; i++)
                {
                    dataLabels[i].BackColor = value;
                    if (i < delimiters)
                    {
                        delimiterLabels[i].BackColor = value;
                    }
                }
                inputPanel.BackColor = value;
            }
        }

        /// <summary>
        /// Exposes the suffix data label (slot 6) to callers.
        /// </summary>
        public CppLabel TimeSuffix
        {
            get { return dataLabels[6]; }
        }

        /// <summary>
        /// Returns the same contents object that InitTimeSuffix built, with PriorIndex updated to
        /// the current suffix, or -1 when the label text matches neither entry.
        /// </summary>
        public CppDropDownList.DropDownContents TimeSuffixContents
        {
            get
            {
                contents.PriorIndex = TimeSuffixIndex;
                return contents;
            }
        }

        /// <summary>
        /// Linear, culture-sensitive comparison of the suffix label text with each entry of type;
        /// -1 when none matches.
        /// </summary>
        public int TimeSuffixIndex
        {
            get
            {
                int length = type.Length;
                string text = dataLabels[6].Text;

                for (int c = 0; c < length; c++)
                {
                    if (text.CompareTo(type[c]) == 0)
                    {
                        return c;
                    }
                }

                return -1;
            }
            // Value must be 0 or 1 to index type; the panel becomes dirty only when the text
            // really changes, so reselecting the current suffix does not stop SetClock.
            set
            {
                if (type[value].CompareTo(dataLabels[6].Text) != 0)
                {
                    clockDirtyFlag = true;
                    dataLabels[6].Text = type[value];
                }
            }
        }
        #endregion

        #region Initialize methods

        /// <summary>
        /// Shows the date fields; otherwise identical to the full overload.
        /// </summary>
        public void Initialize(Point location, string currentDateTime, string currentFormat, bool acceptUnchangedTime)
        {
            Initialize(location, currentDateTime, currentFormat, acceptUnchangedTime, true);
        }

        /// <summary>
        /// Initializes the the Digital Input Panel.
        /// </summary>
        /// <param name="location"></param>
        /// <param name="currentDateTime">The current date and time value in the form of a string.</param>
        /// <param name="currentFormat">The format of the date time value string.</param>
        /// <param name="acceptUnchangedTime">Accept unchanged time value when the panel is closed by user.</param>
        public void Initialize(Point location, string currentDateTime, string currentFormat, bool acceptUnchangedTime, bool showDate)
        {
            // Size according to title string
            bool showTitle = !String.Equals(titleLabel.Text, "");
            // The title strip appears only if TitleString was set before this call; the height
            // becomes 138 without a title and 178 with one.
            titlePanel.Visible = showTitle;
            int titleSize = showTitle ? titlePanelHeight : 0;
            Height = keyHeight * 4 - 2 + inputPanelHeight + titleSize;

            // Value and format are split the same way so their parts line up by position; a value
            // with fewer than six parts or a non-numeric part makes the parsing below throw.
            string[] cf = currentFormat.Split(sep);
            string[] cdt = currentDateTime.Split(sep);

            date[0] = int.Parse(cdt[0]);
            date[1] = int.Parse(cdt[1]);
            date[2] = int.Parse(cdt[2]);
            hour = int.Parse(cdt[3]);
            minute = int.Parse(cdt[4]);
            second = int.Parse(cdt[5]);

            dataLabels[0].Text = cdt[0];
            dataLabels[1].Text = cdt[1];
            dataLabels[2].Text = cdt[2];
            dataLabels[3].Text = cdt[3];
            dataLabels[4].Text = cdt[4];
            dataLabels[5].Text = cdt[5];

            // The first letter of each format token fixes the meaning of its position: "MM/dd/yy"
            // gives cd = M, d, y. A year of 2024 sets year4digits with saveYear 24, while "24"
            // leaves year4digits false.
            for (int c = 0; c < 3; c++)
            {
                char cc = cf[c][0];
                switch (cc)
                {
                    case 'd':
                        day = int.Parse(cdt[c]);
                        break;
                    case 'M':
                        month = int.Parse(cdt[c]);
                        break;
                    case 'y':
                        year = int.Parse(cdt[c]);
                        year4digits = year / 100 > 0;
                        saveYear = year % 100;
                        break;
                }
                cd[c] = cc;
                // With showDate false the three date fields are hidden, but their values are still
                // parsed and used when the DateTime is built.
                dataLabels[c].Visible = showDate;
                delimiterLabels[c].Visible = showDate;
            }

            // Takes the value's character at the index of the format's first separator, so both
            // strings need the same layout: "dd.MM.yyyy" with "31.12.2024" yields '.'.
            char chSep = currentDateTime[currentFormat.IndexOfAny(sep)];            // get the separator used
            delimiterLabels[1].Text = "00" + chSep;

            // A four-digit year in the first or third position widens its data label to 33 and its
            // placeholder to 39 with "0000"; the middle position always keeps the two-digit size.
            if (cf[0] == "yyyy")
            {
                dataLabels[0].Size = new Size(33, ySize);
                delimiterLabels[0].Size = new Size(39, ySize);
                delimiterLabels[0].Text = "0000" + chSep;
            }
            else
            {
                dataLabels[0].Size = new Size(19, ySize);
                delimiterLabels[0].Size = new Size(xSize, ySize);
                delimiterLabels[0].Text = "00" + chSep;
            }

            if (cf[2] == "yyyy")
            {
                dataLabels[2].Size = new Size(33, ySize);
                delimiterLabels[2].Size = new Size(39, ySize);
                delimiterLabels[2].Text = ("0000" + " ");
            }
            else
            {
                dataLabels[2].Size = new Size(19, ySize);
                delimiterLabels[2].Size = new Size(xSize, ySize);
                delimiterLabels[2].Text = ("00" + " ");
            }

            int location2;

            // A seventh part means 12-hour mode, and that part becomes the suffix text.
            if (cdt.Length == 7)
            {
                timeType24 = false;
                dataLabels[6].Visible = true;
                dataLabels[6].Text = cdt[6];
                delimiterLabels[5].Visible = true;
                location2 = typeWidth;
            }
            else
            {
                timeType24 = true;
                dataLabels[6].Visible = false;
                delimiterLabels[5].Visible = false;
                location2 = 0;
            }

            // Lays fields out right to left, each one placeholder width further left, starting
            // past the suffix in 12-hour mode. With Width 178 in 24-hour mode and 25-pixel
            // placeholders, seconds land at x 155, minutes at 130 and hours at 105.
            for (int c = delimiters - 1; c >= 0; c--)
            {
                location2 = location2 + delimiterLabels[c].Width;
                dataLabels[c].Location = new Point((Width - location2 - myBorderWidth) + 3, myBorderWidth);
                delimiterLabels[c].Location = dataLabels[c].Location;
            }

            this.location = location;

            timeSpan = false;
            // Starting dirty means SetClock will not overwrite the shown time, and Close(true)
            // raises LocalDateTimeChanged even with no edit.
            clockDirtyFlag = acceptUnchangedTime;

            Initialize();
        }

        /// <summary>
        /// Span mode reuses slot 2 for days and slots 3 to 5 for hours, minutes and seconds; the
        /// two leading date slots stay hidden.
        /// </summary>
        public void Initialize(Point location, TimeSpan time, TimeSpan min, TimeSpan max, bool acceptUnchangedTime)
        {
            // size with title string
            bool showTitle = !String.Equals(titleLabel.Text, "");
            titlePanel.Visible = showTitle;
            int titleSize = showTitle ? titlePanelHeight : 0;
            Height = keyHeight * 4 - 2 + inputPanelHeight + titleSize;

            day = time.Days;
            hour = time.Hours;
            minute = time.Minutes;
            second = time.Seconds;

            minTime = min;
            maxTime = max;

            msMin = Convert.ToInt64(min.TotalMilliseconds);
            msMax = Convert.ToInt64(max.TotalMilliseconds);

            dataLabels[2].Size = new Size(19, ySize);
            // Fixed offsets 25 pixels apart from the right: day at x 80, then hours 105, minutes
            // 130, seconds 155 with Width 178.
            dataLabels[2].Location = new Point(Width - xSize * 4 - myBorderWidth + 3, myBorderWidth);
            dataLabels[2].Text = day.ToString("00");

            delimiterLabels[2].Size = new Size(xSize, ySize);
            delimiterLabels[2].Location = dataLabels[2].Location;
            delimiterLabels[2].Text = "00" + ".";

            int zero = 2;

            // Days are hidden and forced to zero when max has no whole days or fewer than min; max
            // 12:00:00 gives zero = 3, so only hours, minutes and seconds show.
            if (max.Days <= 0 || max.Days < min.Days)
            {
                zero = 3;
                day = 0;
            }

            for (int c = 0; c < zero; c++)
            {
                dataLabels[c].Visible = false;
                delimiterLabels[c].Visible = false;
            }

            for (int c = zero; c <= delimiters - 1; c++)
            {
                dataLabels[c].Visible = true;
                delimiterLabels[c].Visible = true;
            }

            // No suffix in span mode; hours always run 0 to 23.
            dataLabels[6].Visible = false;

            dataLabels[3].Text = hour.ToString("00");
            dataLabels[4].Text = minute.ToString("00");
            dataLabels[5].Text = second.ToString("00");

            dataLabels[3].Location = new Point(Width - xSize * 3 - myBorderWidth + 3, myBorderWidth);
            dataLabels[4].Location = new Point(Width - xSize * 2 - myBorderWidth + 3, myBorderWidth);
            dataLabels[5].Location = new Point(Width - xSize - myBorderWidth + 3, myBorderWidth);

            delimiterLabels[2].Location = dataLabels[2].Location;
            delimiterLabels[3].Location = dataLabels[3].Location;
            delimiterLabels[4].Location = dataLabels[4].Location;
            delimiterLabels[5].Visible = false;

            this.location = location;

            timeSpan = true;
            clockDirtyFlag = acceptUnchangedTime;

            Initialize();
        }

        /// <summary>
        /// Places the panel with its right edge at location.X, above the anchor when there is room.
        /// With the key panel at its constructor height of 117 and Height at 138 plus the title,
        /// the input row's top lands exactly at location.Y.
        /// </summary>
        private void Initialize()
        {
            int titleSize = (!String.Equals(titleLabel.Text, "")) ? titlePanelHeight : 0;
            int fl = location.Y - (keyPanel.Height + titleSize);
            if (fl > 0)
            {   // Render the panel above the control
                Location = new Point(location.X - Width, fl);
                titlePanel.Location = new Point(myBorderWidth, myBorderWidth);
                keyPanel.Location = new Point(0, titleSize);
                inputPanel.Location = new Point(myBorderWidth, Height - inputPanelHeight - myBorderWidth);
            }
            else
            {   // Render the panel aside the control
                // Otherwise the panel opens beside the anchor, moving up one line height at a time
                // until its bottom is within the last screen line; here the input row is at the
                // top, the keys below it and the title at the bottom.
                int l = location.Y;
                int limit = (CppControlStyle.NoOfLines - 1) * CppControlStyle.LineHeight;
                while (l + Height > limit)
                {
                    l -= CppControlStyle.LineHeight;
                }
                Location = new Point(location.X - Width, l);
                inputPanel.Location = new Point(myBorderWidth, myBorderWidth);
                titlePanel.Location = new Point(myBorderWidth, Height - titlePanelHeight);
                keyPanel.Location = new Point(0, inputPanel.Height + myBorderWidth);
            }

            // Normalises the values and resets digit entry so the first key starts a fresh field.
            FirstDigits();

            BringToFront();
        }

        /// <summary>
        /// Write-only; must be set before Initialize, because sizing and placement read the title
        /// text.
        /// </summary>
        public string TitleString
        {
            set
            {
                titleLabel.Text = value;
            }
        }
        #endregion

        #region Clock operation

        /// <summary>
        /// Called by the GUI timer to refresh the panel with local time.
        /// </summary>
        /// <param name="time"></param>
        public void SetClock(string time)
        {
            // Expects "hh:mm:ss", optionally followed by a suffix part, as in "09:15:00 am"; only
            // the time fields are refreshed, never the date.
            if (!clockDirtyFlag)
            {
                string[] t = time.Split(sep);
                hour = int.Parse(t[0]);
                minute = int.Parse(t[1]);
                second = int.Parse(t[2]);
                dataLabels[3].Text = t[0];
                dataLabels[4].Text = t[1];
                dataLabels[5].Text = t[2];
                if (t.Length > 3)
                {
                    dataLabels[6].Text = t[3];
                }
            }
        }

        /// <summary>
        /// Called after a spin has been done to make sure that the currently active
        /// value is still highlighted.
        /// </summary>
        public void RestoreLastActive()
        {
            // Clears every highlight, then re-highlights the remembered field for the current
            // mode.
            for (int c = 0; c < labels; c++)
            {
                dataLabels[c].IsActive = false;
            }
            if (timeSpan)
            {
                if (timeSpActive == null)
                {
                    timeSpActive = dataLabels[5];
                }
                timeSpActive.IsActive = true;
            }
            else
            {
                // In 24-hour mode the suffix label is hidden, so a remembered suffix gives way to
                // the hour field.
                if (clockActive == null || (timeType24 && clockActive == dataLabels[6]))
                {
                    clockActive = dataLabels[3];
                }
                clockActive.IsActive = true;
            }
        }
        #endregion

        #region Presentation feedback on time span

        /// <summary>This property returns the result as a TimeSpan and should only be called when timeSpan is true.</summary>
        public TimeSpan ResultTimeSpan
        {
            get
            {
                // Built from the day, hour, minute and second fields, so it reflects the min/max
                // clamping only after Close(true) has run.
                TimeSpan ft = new TimeSpan(0);
                ft = TimeSpan.FromMilliseconds(milliseconds());
                return ft;
            }
        }
        #endregion

        #region UI Spinning

        /// <summary>
        /// currentActive is a data label slot; the panel is marked dirty first, so even a spin on
        /// slot 6 stops clock refreshes.
        /// </summary>
        public void Spin(int currentActive, bool up)
        {
            clockDirtyFlag = true;

            switch (currentActive)
            {
                case 0:
                case 1:
                    // Increment also updates day, month or year, and its result is stored back in
                    // the date position.
                    date[currentActive] = Increment(currentActive, date[currentActive], up);
                    break;
                case 2:
                    if (!timeSpan)
                    {
                        date[currentActive] = Increment(currentActive, date[currentActive], up);
                    }
                    else
                    {
                        IncrementDay(up);
                    }
                    break;
                case 3:
                    IncrementHour(up);
                    break;
                case 4:
                    IncrementMinSec(currentActive, ref minute, up);
                    break;
                case 5:
                    IncrementMinSec(currentActive, ref second, up);
                    break;
                // The suffix is not spun here; it changes through TimeSuffixIndex.
                case 6:
                    break;
            }
        }

        /// <summary>
        /// counter % 100 strips the century, so 2024 becomes 24 before stepping. Days wrap 31 to 1
        /// whatever the month (Close later clamps to the month end), months wrap 12 to 1, and years
        /// wrap 99 to 0 and get 2000 added back when counter had four digits: 2099 up gives 2000,
        /// 2000 down gives 2099.
        /// </summary>
        private int Increment(int index, int counter, bool up)
        {
            int value = counter % 100;
            if (up) { value++; }
            else { value--; }

            switch (cd[index])
            {
                case 'd':
                    if (value > 31) { value = 1; }
                    if (value < 1) { value = 31; }
                    dataLabels[index].Text = value.ToString("00");
                    day = value;
                    break;
                case 'M':
                    if (value > 12) { value = 1; }
                    if (value < 1) { value = 12; }
                    dataLabels[index].Text = value.ToString("00");
                    month = value;
                    break;
                case 'y':
                    if (value > 99) { value = 0; }
                    if (value < 0) { value = 99; }
                    if (counter / 100 > 0)
                    {
                        value = value + 2000;
                        dataLabels[index].Text = value.ToString("0000");
                    }
                    else
                    {
                        dataLabels[index].Text = value.ToString("00");
                    }
                    year = value;
                    break;
            }

            return value;
        }
        /// <summary>
        /// Increments the [Day] portion of a [Time Span] or a [Date Time Length]
        /// </summary>
        /// <param name="up"></param>
        private void IncrementDay(bool up)
        {
            // Span days wrap within 0 to 31, so 31 up gives 0 and 0 down gives 31.
            if (up)
            {
                day++;
            }
            else
            {
                day--;
            }

            if (day > 31)
            {
                day = 0;
            }
            if (day < 0)
            {
                day = 31;
            }
            dataLabels[2].Text = day.ToString("00");
        }

        /// <summary>
        /// Increments Hour(s) according to the various modes of operation.
        /// In this case, means increment [Hours] for a [Time Span], 
        /// or a [Date Time] of current Time mode [24 / 12h]
        /// </summary>
        /// <param name="up"></param>
        private void IncrementHour(bool up)
        {

            if (up)
            {
                hour++;
            }
            else
            {
                hour--;
            }

            // In 12-hour clock mode 12 up gives 13, which wraps to 1, and 1 down wraps to 12.
            if (timeSpan)
            {
                // Timespan shows 0 - 23
                if (hour > 23)
                {
                    hour = 0;
                }
                if (hour < 0)
                {
                    hour = 23;
                }
            }
            else if (timeType24)
            {
                // 24h format - shows 0 - 23
                if (hour > 23)
                {
                    hour = 0;
                }
                if (hour < 0)
                {
                    hour = 23;
                }
            }
            else
            {
                // 12h format - shows 1 - 12
                if (hour > 12)
                {
                    hour = 1;
                }
                if (hour < 1)
                {
                    hour = 12;
                }
            }
            dataLabels[3].Text = hour.ToString("00");
        }

        /// <summary>
        /// Increments [Minutes | Seconds] value in a [Time Span] or [Date Time] panel
        /// </summary>
        /// <param name="index"></param>
        /// <param name="counter"></param>
        /// <param name="up"></param>
        private void IncrementMinSec(int index, ref int counter, bool up)
        {
            // counter is the minute or second field itself, passed by ref, so it is updated in
            // place; index chooses the label to refresh.
            if (up)
            {
                counter++;
            }
            else
            {
                counter--;
            }

            if (timeSpan)
            {
                // Show 0 - 59
                if (counter > 59)
                {
                    counter = 0;
                }
                if (counter < 0)
                {
                    counter = 59;
                }
            }
            else
            {
                //show 0 - 59
                if (counter > 59)
                {
                    counter = 0;
                }
                if (counter < 0)
                {
                    counter = 59;
                }
            }
            dataLabels[index].Text = counter.ToString("00");
        }
        #endregion

        public void Close(bool ok)
        {
            if (ok)
            {
                int index;

                if (timeSpan)
                {
                    // Clamps on total milliseconds and replaces the fields with the bound's parts;
                    // the labels keep the typed text. Example: min 00:10:00 and entered 00:05:00
                    // gives 300,000 < 600,000, so the fields become 0 h 10 min 0 s.
                    long ms = milliseconds();
                    if (ms < msMin)
                    {
                        day = minTime.Days;
                        hour = minTime.Hours;
                        minute = minTime.Minutes;
                        second = minTime.Seconds;
                    }
                    if (ms > msMax)
                    {
                        day = maxTime.Days;
                        hour = maxTime.Hours;
                        minute = maxTime.Minutes;
                        second = maxTime.Seconds;
                    }

                    // Searches from the first visible field and stops at the first active one; if
                    // none is active, null makes RestoreLastActive choose seconds.
                    index = (dataLabels[2].Visible ? 2 : 3);
                    timeSpActive = null;
                    for (; index < delimiters && timeSpActive == null; index++)
                    {
                        if (dataLabels[index].IsActive)
                        {
                            timeSpActive = dataLabels[index];
                        }
                    }
                }
                else
                {
                    // A clean panel raises no event, so the caller's value stays as it was.
                    if (clockDirtyFlag)
                    {
                        // Passing true also clamps the day to the month's last day before the
                        // DateTime is built.
                        adjustDayAndMonth(true);
                        adjustYear();
                        if (!timeType24 && TimeSuffixIndex == 1)
                        {
                            // Converts the 12-hour display to 24-hour for the DateTime: with pm
                            // selected, 1..11 become 13..23 and 12 stays 12. With am selected, 12
                            // becomes 0.
                            hour = (hour == 12 ? hour : hour + 12);
                        }
                        else if (!timeType24 && TimeSuffixIndex == 0 && hour == 12)
                        {
                            hour = 0;
                        }

                        // A two-digit year gets 2000 added; the DateTime constructor throws if any
                        // part is still out of range.
                        DateTime localDateTime =
                             new DateTime(year4digits ? year : 2000 + year, month, day, hour, minute, second, 0);

                        OnLocalDateTimeChanged(localDateTime);
                    }

                    // Remembers the first active label among all seven fields.
                    index = 0;
                    clockActive = null;
                    for (; index < labels && clockActive == null; index++)
                    {
                        if (dataLabels[index].IsActive)
                        {
                            clockActive = dataLabels[index];
                        }
                    }
                }
            }

            // Raised for both OK and Cancel, after any LocalDateTimeChanged.
            if (Closing != null)
            {
                Closing(ok);
            }

            // Cleared on every close; the next Initialize sets it again from acceptUnchangedTime.
            clockDirtyFlag = false;
        }

        /// <summary>
        /// Runs on every Initialize and field click: fixes zero day and month without the month-end
        /// clamp, repairs a partly typed four-digit year, and restarts both the year and two-digit
        /// entry states.
        /// </summary>
        public void FirstDigits()
        {
            adjustDayAndMonth(false);
            adjustYear();
            digit = 1;
            firstDigit = true;
        }

        /// <summary>
        /// Overridable hook that forwards to LocalDateTimeChanged subscribers.
        /// </summary>
        protected virtual void OnLocalDateTimeChanged(DateTime localDateTime)
        {
            if (LocalDateTimeChanged != null)
                LocalDateTimeChanged(localDateTime);
        }

        private void InitTimeSuffix()
        {
            // Sizes the suffix label to the widest suffix text as the label measures it, plus 6,
            // and pins it to the right end of the input row.
            typeWidth = 6 + dataLabels[6].GetMaxTextWidth(type);
            dataLabels[6].Size = new Size(typeWidth, ySize);
            dataLabels[6].Location = new Point(Width - (typeWidth + 5) - myBorderWidth + 3, myBorderWidth);

            int c = type.Length;
            // Builds a fresh contents object with its own name array copied from type; Localize
            // calls this again, which replaces the object.
            contents = new CppDropDownList.DropDownContents();
            contents.SelectionNames = new string[c];

            for (int i = 0; i < c; i++)
            {
                contents.SelectionNames[i] = type[i];
            }
        }

        /// <summary>
        /// Using max-day | day-of-month algorhytm adjusts values accordingly
        /// </summary>
        /// <returns></returns>
        private int lastDayOfMonth()
        {
            // Start by feeding the coeficients with prime values - > Month 1 -> Day 31.
            int firstcoefficient = 3;
            // Builds the month's last day as tens digit times ten plus units: 31 by default, 30
            // for April, June, September and November, February 29 when year % 4 == 0 and 28
            // otherwise; 2024 and 24 give the same result.
            int secondcoefficient = 1;

            // Are we in: 4, 6, 9 or nov
            if (month == 4 || month == 6 || month == 9 || month == 11)
            {
                secondcoefficient = 0;
            }

            // Edge case - Are we in February
            if (month == 2)
            {
                firstcoefficient = 2;
                if (year % 4 == 0)
                {
                    secondcoefficient = 9;
                }
                else
                {
                    secondcoefficient = 8;
                }
            }

            return firstcoefficient * 10 + secondcoefficient;
        }

        private void adjustDayAndMonth(bool close)
        {
            // A day or month of zero appears when a first key of 0 is typed and the field is left;
            // both become 1, except that a span day may stay 0. With close set, a day past the
            // month end is clamped: 31 in month 4 becomes 30.
            bool change = false;
            if (!timeSpan)
            {
                if (day == 0)
                {
                    day = 1;
                    change = true;
                }
            }
            if (month == 0)
            {
                month = 1;
                change = true;
            }
            if (close)
            {
                int d = lastDayOfMonth();
                if (day > d)
                {
                    day = d;
                    change = true;
                }
            }

            // Labels and date positions are rewritten only when something changed, using cd to
            // find the day and month slots.
            if (change)
            {
                for (int c = 0; c < 3; c++)
                {
                    if (cd[c] == 'd')
                    {
                        date[c] = day;
                        dataLabels[c].Text = day.ToString("00");
                    }
                    if (cd[c] == 'M')
                    {
                        date[c] = month;
                        dataLabels[c].Text = month.ToString("00");
                    }
                }
            }
        }

        private void adjustYear()
        {
            // Acts only on a four-digit year left short by KeyInYear: typing 2, 0 then leaving
            // gives 20, which becomes 2020, while 1, 9, 9 gives 199, which falls back to 2000 +
            // saveYear.
            if (year4digits && year < 2000)
            {
                if (year < 100)
                {
                    year = 2000 + year;
                }
                else
                {
                    year = 2000 + saveYear;
                }

                for (int c = 0; c < 3; c++)
                {
                    if (cd[c] == 'y')
                    {
                        date[c] = year;
                        dataLabels[c].Text = year.ToString("0000");
                    }
                }
            }
        }

        #region Events
        /// <summary>
        /// Clears all highlights and restarts digit entry before highlighting the clicked field, so
        /// typing always begins that field afresh.
        /// </summary>
        private void label_Click(object sender, EventArgs e)
        {
            for (int c = 0; c < labels; c++)
            {
                dataLabels[c].IsActive = false;
            }
            FirstDigits();
            (sender as CppLabel).IsActive = true;
        }

        private void cppDigitalInputPanel_Click(object sender, EventArgs e)
        {
            // Reads the key's first caption character; a blank marks key 11 as Cancel and key 10
            // as OK.
            char c = (sender as CppLabel).Text.ToCharArray()[0];

            if (c == ' ')
            {
                CppLabel l = (CppLabel)sender;
                if (l == numericLabels[11])
                {
                    cancelLabel_Click(sender, e);
                }
                else if (l == numericLabels[10])
                {
                    okLabel_Click(sender, e);
                }
            }
            else
            {
                // A digit goes to the first active field in slot order; with no field active or
                // only the suffix active, the key is ignored.
                if (dataLabels[0].IsActive)
                {
                    date[0] = KeyIn(c, 0);
                }
                else if (dataLabels[1].IsActive)
                {
                    date[1] = KeyIn(c, 1);
                }
                else if (dataLabels[2].IsActive)
                {
                    // A span day accepts 0 to 31, while a date slot goes through KeyIn and its d,
                    // M or y meaning.
                    if (timeSpan)
                    {
                        day = KeyInNumber(c, 2, 0, 31, true);
                    }
                    else
                    {
                        date[2] = KeyIn(c, 2);
                    }
                }
                else if (dataLabels[3].IsActive)
                {
                    if (timeSpan)
                    {
                        hour = KeyInNumber(c, 3, 0, 23, true);
                    }
                    else
                    {
                        if (timeType24)
                        {
                            hour = KeyInNumber(c, 3, 0, 23, true);
                        }
                        else
                        {
                            hour = KeyInNumber(c, 3, 1, 12, true);
                        }
                    }
                }
                else if (dataLabels[4].IsActive)
                {
                    if (timeSpan)
                    {
                        minute = KeyInNumber(c, 4, 0, 59, true);
                    }
                    else
                    {
                        minute = KeyInNumber(c, 4, 0, 59, true);
                    }
                }
                else if (dataLabels[5].IsActive)
                {
                    // Focus moves past seconds only in 12-hour clock mode, where the next slot is
                    // the visible suffix; otherwise seconds keeps focus.
                    bool move = (!timeSpan) && (!timeType24);
                    if (timeSpan)
                    {
                        second = KeyInNumber(c, 5, 0, 59, move);
                    }
                    else
                    {
                        second = KeyInNumber(c, 5, 0, 59, move);
                    }
                }
            }
        }

        /// <summary>
        /// Dispatches on the slot's date part, marks the panel dirty and returns the value for the
        /// caller to store in date.
        /// </summary>
        private int KeyIn(char c, int index)
        {
            clockDirtyFlag = true;

            int temp = 0;

            switch (cd[index])
            {
                case 'd':
                    temp = KeyInNumber(c, index, 1, 31, true);
                    day = temp; break;
                case 'M':
                    temp = KeyInNumber(c, index, 1, 12, true);
                    month = temp;
                    break;
                case 'y':
                    if (year4digits)
                    {
                        temp = KeyInYear(c, index);
                    } else {
                        temp = KeyInNumber(c, index, 0, 99, true);
                    }
                    year = temp;
                    break;
            }

            return temp;
        }

        /// <summary>
        /// Use for Minutes adn Seconds and [Date Time] Year
        /// </summary>
        /// <param name="c"></param>
        /// <param name="index"></param>
        /// <param name="moveInputField"></param>
        /// <returns></returns>
        private int KeyIn0to99(char c, int index, bool moveInputField)
        {
            clockDirtyFlag = true;

            if (firstDigit)
            {
                number = (int)char.GetNumericValue(c);
                firstDigit = false;
            }
            else
            {
                number = number * 10 + (int)char.GetNumericValue(c);
                if (moveInputField)
                {
                    dataLabels[index].IsActive = false;
                    dataLabels[index + 1].IsActive = true;
                }
                firstDigit = true;
            }
            dataLabels[index].Text = number.ToString("00");
            return number;
        }


        /// <summary>
        /// Use for Day, Month, Hour
        /// </summary>
        /// <param name="c"></param>
        /// <param name="index"></param>
        /// <param name="low"></param>
        /// <param name="high"></param>
        /// <param name="moveInputField"></param>
        /// <returns></returns>
        private int KeyInNumber(char c, int index, int low, int high, bool moveInputField)
        {
            // First key shows alone, as "07", with no range check. The second key forms the
            // two-digit number, clamps it to low..high and optionally moves focus to the next
            // slot. For a 12-hour hour, 1 then 5 gives 15, clamped to 12; for a month, 0 then 0
            // gives 0, clamped to 1.
            clockDirtyFlag = true;

            if (firstDigit)
            {
                number = (int)char.GetNumericValue(c);
                firstDigit = false;
            }
            else
            {
                number = number * 10 + (int)char.GetNumericValue(c);

                if (moveInputField)
                {
                    dataLabels[index].IsActive = false;
                    dataLabels[index + 1].IsActive = true;
                }
                // Resetting here means the field that just received focus starts its own first
                // digit.
                firstDigit = true;
                if (number < low)
                {
                    number = low;
                }
                if (number > high)
                {
                    number = high;
                }
            }
            dataLabels[index].Text = number.ToString("00");
            return number;
        }

        private int KeyInYear(char c, int index)
        {
            clockDirtyFlag = true;
            // Takes four keys, showing partial values padded to four digits ("0002", "0020",
            // "0202"); the fourth key keeps only the last two digits plus 2000, so 1, 9, 9, 9
            // gives 2099, and focus moves to the next slot.
            switch (digit)
            {
                case 1:
                    number = (int)char.GetNumericValue(c);
                    digit = 2;
                    break;
                case 2:
                    number = number * 10 + (int)char.GetNumericValue(c);
                    digit = 3;
                    break;
                case 3:
                    number = number * 10 + (int)char.GetNumericValue(c);
                    digit = 4;
                    break;
                case 4:
                    number = number * 10 + (int)char.GetNumericValue(c);
                    dataLabels[index].IsActive = false;
                    dataLabels[index + 1].IsActive = true;
                    digit = 1;
                    number = 2000 + (number % 100);
                    break;
            }
            dataLabels[index].Text = number.ToString("0000");
            return number;
        }
        #endregion

        #region Validations & Multimedia
        private void okLabel_Click(object sender, EventArgs e)
        {
            Close(true);
        }

        private void cancelLabel_Click(object sender, EventArgs e)
        {
            Close(false);
        }

        private long milliseconds()
        {
           long ms = 0;
           // The L suffixes keep the arithmetic in long: 31 days alone is 2,678,400,000 ms, above
           // the int maximum of 2,147,483,647.
           ms = day * 1000L * 60L * 60L * 24L + hour * 1000L * 60L * 60L + minute * 1000L * 60L + second * 1000L ;
        	return ms;
        }
        #endregion


        #region ILocalizable Members

        /// <summary>
        /// ILocalizable interface implementation
        /// </summary>
        /// <param name="lm"></param>
        /// <param name="assembly"></param>
        /// <param name="contextName"></param>
        /// <param name="componentName"></param>
        /// <returns></returns>
        public bool Localize(ILocalizationManager lm, Assembly assembly, string contextName, string componentName)
        {
            // Looks up the texts under componentName plus ".AM" and ".PM"; the suffix text already
            // shown on the label is not replaced.
            type[0] = lm.GetString(assembly, contextName, componentName + ".AM");
            type[1] = lm.GetString(assembly, contextName, componentName + ".PM");

            // Re-measures the suffix width and rebuilds the drop-down names from the new texts;
            // the result is always true.
            InitTimeSuffix();
            return true;
        }
        #endregion

        #region IModalControl Members

        /// <summary>
        /// Same path as the Cancel key: nothing is accepted, and Closing fires with false.
        /// </summary>
        public void Cancel()
        {
            Close(false);
        }
        #endregion
    }
}
