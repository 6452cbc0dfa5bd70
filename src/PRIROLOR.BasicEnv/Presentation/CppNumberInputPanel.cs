/*
 * Implements an on-screen numeric keypad popup that edits a number string, shown beside an
 * optional affix and unit, and reports closing with an ok flag. The constructor builds a fixed
 * 117-pixel-wide layout: a title panel, a 4 by 4 key grid with accept, cancel and backspace
 * buttons laid over its right column, an input row with an optional revert row, and a validation
 * label. An Initialize overload fills the fields, sets the decimal-separator key and puts the
 * cursor at the end of the text. The overloads that take a point also size the popup and place it
 * relative to that point, above it when there is room. Key clicks and arrow keys edit inputLabel's
 * text and cursor. Accept, cancel, Enter and Cancel end in Close, which raises Closing, except
 * that accept raises OnValidating instead when trigger-level validation was requested.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;
using PRIROLOR.BasicEnv.Presentation;
using PRIROLOR.Platform.Utility;
using System.Globalization;
using System.Reflection;

namespace PRIROLOR.BasicEnv.Presentation {
    public class CppNumberInputPanel : CppCompositeControl, ILocalizable, IModalControl {

        #region Constants
        /// <summary>
        /// Border thickness subtracted on each side when sizing the title, input and revert areas
        /// inside the outer border.
        /// </summary>
        public const int myBorderWidth = 1;
        /// <summary>
        /// Side of each keypad key; keys sit on a 29-pixel pitch, so adjacent 30-pixel keys overlap
        /// by one pixel and share a border line.
        /// </summary>
        public const int KeySize = 30;
        /// <summary>
        /// Heights of the input row, title area and validation row; the layout arithmetic in the
        /// constructor and Initialize overloads adds and subtracts these.
        /// </summary>
        private const int inputPanelHeight = 20;
        private const int titlePanelHeight = 40;
        private const int validPanelHeight = 20;
        #endregion

        #region Fields
        // Events
        private OnClosing closingHandler;
        /// <summary>
        /// Stores subscribers in closingHandler explicitly so Close can invoke them with the ok
        /// flag; removing a handler that was never added leaves the list unchanged.
        /// </summary>
        public event OnClosing Closing {
            add { closingHandler = (OnClosing)Delegate.Combine(closingHandler, value); }
            remove { closingHandler = (OnClosing)Delegate.Remove(closingHandler, value); }
        }
        /// <summary>
        /// Raised instead of closing when accept is pressed in trigger-level validation mode;
        /// okLabel_Click calls it directly, so a handler must be attached whenever that mode is
        /// requested.
        /// </summary>
        public EventHandler OnValidating;

        // Controls
        private CppLabel inputLabel;
        private CppLabel affixLabel;
        private CppLabel unitLabel;
        /// <summary>
        /// Sixteen keys built from digitArray, with index i at row i / 4 and column i % 4.
        /// </summary>
        private CppLabel[] numericLabels;
        private CppButton okLabel;
        private CppButton cancelLabel;
        private CppButton backspaceLabel;
        private CppPanel keyPanel;
        private CppPanel inputPanel;
        private CppMultiLineLabel titleLabel;
        private CppPanel titlePanel;
        private CppLabel validLabel;
        private CppPanel validPanel;
        private CppButton revertLabel;
        private CppLabel revertTextLabel;
        #endregion

        #region Instance variables
        // Initial data
        private char[] digitArray = { '7', '8', '9', ' ', '4', '5', '6', 'E', '1',
                                      '2', '3', ' ', '0', ' ', '-', ' ' };

        // Current data
        private int affixWidth = 14;
        /// <summary>
        /// Widths reserved for the unit and affix labels. The constructor uses these start values,
        /// and InputPanelFields recomputes them from the text, with 0 meaning the label is hidden,
        /// which the unit and affix key handlers check.
        /// </summary>
        private int unitWidth = 30;
        /// <summary>
        /// Text shown in the revert row; when it is empty the second Initialize overload hides the
        /// revert row and shrinks the input panel to one line.
        /// </summary>
        private string revertToString = string.Empty;
        /// <summary>
        /// Set only by the overload that takes the validation flag, and reset to false by the other
        /// two; when true, accept raises OnValidating rather than closing.
        /// </summary>
        private bool isValidateTriggerLevel;

        /// <summary>
        /// Guards Dispose so handler removal and the base call run only once.
        /// </summary>
        private bool disposed = false;
        #endregion

        #region Constructors
        /// <summary>
        /// Builds every child control at the default 117 by 197 size; later Initialize calls resize
        /// and move the panels but do not recreate them.
        /// </summary>
        public CppNumberInputPanel(CppControl parent)
            : base(parent) {
            Size = new Size(117, 197);
            Border = BorderStyle.BorderAll;

            // Title
            titlePanel = new CppPanel(this);
            titlePanel.Size = new Size(Width - myBorderWidth * 2, titlePanelHeight - 1);
            CppControls.Add(titlePanel);

            titleLabel = new CppMultiLineLabel(titlePanel);
            titleLabel.Size = new Size(Width - myBorderWidth * 2, titlePanelHeight - 2);
            titleLabel.TextAlign = CppTextAlign.MiddleCenter;
            titleLabel.ActivePossible = false;
            titlePanel.CppControls.Add(titleLabel);

            // Validation Panel
            validPanel = new CppPanel(this);
            validPanel.Size = new Size(Width - myBorderWidth, validPanelHeight);
            CppControls.Add(validPanel);

            validLabel = new CppLabel(validPanel);
            validLabel.Size = new Size(Width - myBorderWidth, validPanelHeight);
            validLabel.ActivePossible = false;
            validLabel.Text = "Not Triggered";
            validLabel.TextAlign = CppTextAlign.MiddleLeft;
            validPanel.CppControls.Add(validLabel);

            // Numeric and action buttons
            keyPanel = new CppPanel(this);
            // The key panel gets 197 - 20 - 40 - 20 = 117 pixels of height, which is four 29-pixel
            // rows plus the one-pixel closing border of the last row.
            keyPanel.Size = new Size(Width, Height - inputPanelHeight - titlePanelHeight - 20);
            CppControls.Add(keyPanel);

            // Key roles by index: 3, 11 and 15 lie under the backspace, cancel and accept buttons
            // at x 87 and y 0, 58 and 87. Key 13 stays blank until an Initialize overload writes
            // the culture's decimal separator. Key 7 inserts E and key 14 a minus sign.
            int labelCount = digitArray.Length;
            numericLabels = new CppLabel[labelCount];
            for (int i = 0; i < labelCount; i++) {
                numericLabels[i] = new CppLabel(keyPanel);
                // Example: i = 6 gives column 2 and row 1, so its bounds start at (58, 29); i = 15
                // gives (87, 87).
                numericLabels[i].Bounds = new Rectangle(i % 4 * 29, i / 4 * 29, KeySize, KeySize);
                numericLabels[i].Text = digitArray[i].ToString();
                numericLabels[i].Click += new EventHandler(CppNumberInputPanel_Click);
                numericLabels[i].InvertAtClick = true;
                numericLabels[i].TextAlign = CppTextAlign.MiddleLeft;
                numericLabels[i].Border = BorderStyle.BorderAll;
                keyPanel.CppControls.Add(numericLabels[i]);
            }

            okLabel = new CppButton(keyPanel);
            okLabel.InvertAtClick = true;
            okLabel.Border = BorderStyle.BorderAll;
            keyPanel.CppControls.Add(okLabel);

            cancelLabel = new CppButton(keyPanel);
            cancelLabel.InvertAtClick = true;
            cancelLabel.Border = BorderStyle.BorderAll;
            keyPanel.CppControls.Add(cancelLabel);

            backspaceLabel = new CppButton(keyPanel);
            backspaceLabel.InvertAtClick = true;
            backspaceLabel.ImageAlign = CppTextAlign.MiddleLeft;
            backspaceLabel.Border = BorderStyle.BorderAll;
            keyPanel.CppControls.Add(backspaceLabel);

            // Input 
            inputPanel = new CppPanel(this);
            // In the default layout the panel is placed at y = 197 - 20 - 20 = 157 with height 19,
            // just above the validation row; the Initialize overloads move it.
            inputPanel.Bounds = new Rectangle(myBorderWidth,
                Height - inputPanelHeight - validPanelHeight,
                Width - myBorderWidth * 2, inputPanelHeight - myBorderWidth);
            CppControls.Add(inputPanel);

            inputLabel = new CppLabel(inputPanel);
            inputPanel.CppControls.Add(inputLabel);
            // Initial width is 117 - 2 - 14 - 30 = 71, leaving room for the default affix and unit
            // widths to its right; InputPanelFields recomputes it.
            inputLabel.Size = new Size(Width - myBorderWidth * 2 - affixWidth - unitWidth, inputPanelHeight);
            inputLabel.TextAlign = CppTextAlign.MiddleRight;
            inputLabel.ActivePossible = true;
            inputLabel.LeftMargin = 1;
            inputLabel.RightMargin = 1;
            inputLabel.KeyDown += new KeyEventHandler(inputLabel_KeyDown);
            inputLabel.Click += new EventHandler(inputLabel_Click);

            affixLabel = new CppLabel(inputPanel);
            inputPanel.CppControls.Add(affixLabel);
            affixLabel.Bounds = new Rectangle(inputLabel.Location.X + inputLabel.Width, 0,
                affixWidth, inputPanelHeight);
            affixLabel.TextAlign = CppTextAlign.MiddleLeft;
            affixLabel.ActivePossible = true;
            affixLabel.LeftMargin = 1;
            affixLabel.RightMargin = 1;

            unitLabel = new CppLabel(inputPanel);
            inputPanel.CppControls.Add(unitLabel);
            unitLabel.Bounds = new Rectangle(affixLabel.Location.X + affixLabel.Width, 0,
                unitWidth, inputPanelHeight);
            unitLabel.TextAlign = CppTextAlign.MiddleLeft;
            unitLabel.ActivePossible = true;
            unitLabel.LeftMargin = 1;
            unitLabel.RightMargin = 1;

            // Revert Input
            revertLabel = new CppButton(inputPanel);
            revertLabel.InvertAtClick = true;
            revertLabel.Border = BorderStyle.BorderAll;
            // The revert button occupies the left 20 pixels of the first input row, and the revert
            // text fills the rest: 117 - 2 - 20 = 95 pixels starting at x 21.
            revertLabel.Bounds = new Rectangle(1, 1, 20, 18);
            revertLabel.Click += new EventHandler(revertLabel_Click);
            revertLabel.ImageName = "BACKERASEKEY";
            revertLabel.Visible = false;
            inputPanel.CppControls.Add(revertLabel);

            revertTextLabel = new CppLabel(inputPanel);
            inputPanel.CppControls.Add(revertTextLabel);
            revertTextLabel.Size = new Size(Width - myBorderWidth * 2 - revertLabel.Width, inputPanelHeight);
            revertTextLabel.Location = new Point(revertLabel.Width + 1, 0);
            revertTextLabel.TextAlign = CppTextAlign.MiddleRight;
            revertTextLabel.LeftMargin = 1;
            revertTextLabel.RightMargin = 1;
            revertTextLabel.Visible = false;

            // Ok, cancel and backspace action buttons
            okLabel.Bounds = new Rectangle(87, 87, KeySize, KeySize);
            okLabel.Click += new EventHandler(okLabel_Click);
            okLabel.ImageName = "ACCEPT";

            cancelLabel.Bounds = new Rectangle(87, 58, KeySize, KeySize);
            cancelLabel.Click += new EventHandler(cancelLabel_Click);
            cancelLabel.ImageName = "CANCEL";

            backspaceLabel.Bounds = new Rectangle(87, 0, KeySize, KeySize);
            backspaceLabel.Click += new EventHandler(backSpaceLabel_Click);
            backspaceLabel.ImageName = "BACKSPACE";

            // Layer them
            inputLabel.BringToFront();
            revertLabel.BringToFront();
            revertTextLabel.BringToFront();
            keyPanel.BringToFront();
            okLabel.BringToFront();
            cancelLabel.BringToFront();
            backspaceLabel.BringToFront();
        }
        #endregion

        #region Dispose
        /// <summary>
        /// Unsubscribing with new delegate instances works because delegate equality compares
        /// target and method. Handlers are removed only when disposing is true; the flag is set
        /// before base disposal in either case.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposed) return;

            if (disposing) {
                inputLabel.KeyDown -= new KeyEventHandler(inputLabel_KeyDown);
                inputLabel.Click -= new EventHandler(inputLabel_Click);

                for (int i = 0; i < numericLabels.Length; i++) {
                    numericLabels[i].Click -= new EventHandler(CppNumberInputPanel_Click);
                }

                okLabel.Click -= new EventHandler(okLabel_Click);
                cancelLabel.Click -= new EventHandler(cancelLabel_Click);
                backspaceLabel.Click -= new EventHandler(backSpaceLabel_Click);
                revertLabel.Click -= new EventHandler(revertLabel_Click);
            }
            disposed = true;
            base.Dispose(disposing);
        }
        #endregion

        #region Event Handling
        /// <summary>
        /// Forwards to OnValidating with this panel as the sender.
        /// </summary>
        private void ValidateTriggerLevel(object sender, EventArgs e) {
            OnValidating(this, e);
        }
        #endregion

        #region Properties
        /// <summary>
        /// Text of the validation row, which the constructor starts as "Not Triggered"; the row is
        /// visible only when the validation overload enables it.
        /// </summary>
        public string WillTriggerOccur {
            set { validLabel.Text = value; }
        }

        /// <summary>
        /// Applies the colour to the panel, the action buttons and the keys only; the input, title
        /// and validation areas get their colour from InputPanelColor.
        /// </summary>
        public override Color BackColor {
            get { return base.BackColor; }
            set {
                base.BackColor = value;
                okLabel.BackColor = value;
                cancelLabel.BackColor = value;
                backspaceLabel.BackColor = value;
                revertLabel.BackColor = value;
                for (int i = 0; i < numericLabels.Length; i++) {
                    numericLabels[i].BackColor = value;
                }
            }
        }

        /// <summary>
        /// Passes the scheme on to the buttons that show images and to the validation label.
        /// </summary>
        public override string ImageScheme {
            get { return base.ImageScheme; }
            set {
                base.ImageScheme = value;
                okLabel.ImageScheme = value;
                revertLabel.ImageScheme = value;
                cancelLabel.ImageScheme = value;
                backspaceLabel.ImageScheme = value;
                validLabel.ImageScheme = value;
            }
        }

        /// <summary>
        /// The variant reaches the accept, cancel and backspace buttons but not the revert button.
        /// </summary>
        public override string ImageVariant {
            get { return base.ImageVariant; }
            set {
                base.ImageVariant = value;
                okLabel.ImageVariant = value;
                cancelLabel.ImageVariant = value;
                backspaceLabel.ImageVariant = value;
            }
        }

        /// <summary>
        /// Shares the font with every key and every text label of the panel.
        /// </summary>
        public override Font Font {
            get { return base.Font; }
            set {
                base.Font = value;
                int labelCount = numericLabels.Length;
                for (int i = 0; i < labelCount; i++) {
                    numericLabels[i].Font = value;
                }
                inputLabel.Font = value;
                revertTextLabel.Font = value;
                unitLabel.Font = value;
                affixLabel.Font = value;
                titleLabel.Font = value;
                validLabel.Font = value;
            }
        }

        /// <summary>
        /// The fore colour also becomes the outer border colour, the border colours of the three
        /// action buttons and the input panel, and the key panel's background.
        /// </summary>
        public override Color ForeColor {
            get { return base.ForeColor; }
            set {
                base.ForeColor = value;
                BorderColor = value;
                okLabel.ForeColor = value;
                okLabel.BorderColor = value;
                okLabel.BorderColor3D = value;
                cancelLabel.ForeColor = value;
                cancelLabel.BorderColor = value;
                cancelLabel.BorderColor3D = value;
                keyPanel.BackColor = value;
                backspaceLabel.ForeColor = value;
                backspaceLabel.BorderColor = value;
                backspaceLabel.BorderColor3D = value;
                unitLabel.ForeColor = value;
                affixLabel.ForeColor = value;
                inputLabel.ForeColor = value;
                revertLabel.ForeColor = value;
                revertTextLabel.ForeColor = value;
                inputPanel.ForeColor = value;
                inputPanel.BorderColor = value;
                titleLabel.ForeColor = value;
                titlePanel.ForeColor = value;
                validPanel.ForeColor = value;
                validLabel.ForeColor = value;
                int numericLabelCount = numericLabels.Length;
                for (int i = 0; i < numericLabelCount; i++) {
                    numericLabels[i].ForeColor = value;
                }
            }
        }

        /// <summary>
        /// Write-only colour for the input row, title and validation areas, which are the parts
        /// BackColor leaves alone.
        /// </summary>
        public Color InputPanelColor {
            set {
                inputLabel.BackColor = value;
                revertTextLabel.BackColor = value;
                unitLabel.BackColor = value;
                affixLabel.BackColor = value;
                inputPanel.BackColor = value;
                titleLabel.BackColor = value;
                titlePanel.BackColor = value;
                validPanel.BackColor = value;
                validLabel.BackColor = value;
            }
        }

        #endregion

        #region Public Methods
        /// <summary>
        /// Refills the fields in place without moving or resizing the popup, and turns validation
        /// mode off; the fields are laid out on the first row because the y offset is 0.
        /// </summary>
        public void Initialize(NumberFormatInfo numberFormatInfo,
            string numberText, string affixText, string unitText) {

            InputPanelFields(numberText, affixText, unitText, 0);

            // Key 13 gets the culture's separator, for example ',' under a culture that uses a
            // comma; a click on it inserts only the first character of that text.
            numericLabels[13].Text = numberFormatInfo.NumberDecimalSeparator;
            // The cursor goes to the end of the text, so typing appends.
            inputLabel.Cursor = inputLabel.Text.Length;
            inputLabel.CursorOn = true;
            isValidateTriggerLevel = false;
        }

        public void Initialize(Point location, NumberFormatInfo numberFormatInfo,
            string numberText, string affixText, string unitText) {

            // The title is shown only when TitleString was given non-empty text before this call.
            bool isTitleAvailable = titleLabel.Text != "";
            titlePanel.Visible = isTitleAvailable;
            int titleHeight = isTitleAvailable ? titlePanelHeight : 0;

            // A revert value adds a second row, making inputPanel 20 + 19 - 1 = 38 pixels tall
            // instead of 19.
            int revertToHeight = (revertToString != string.Empty) ? inputPanelHeight - 1 : 0;
            inputPanel.Height = inputPanelHeight + revertToHeight - 1;
            // Example: with both a title and a revert row the height is 118 + 38 + 40 = 196.
            this.Height = 118 + this.inputPanel.Height + titleHeight;
            if (revertToHeight > 0) {
                revertTextLabel.Visible = true;
                revertTextLabel.Text = revertToString;
                revertLabel.Visible = true;
            }
            else {
                revertTextLabel.Visible = false;
                revertTextLabel.Text = string.Empty;
                revertLabel.Visible = false;
            }

            isValidateTriggerLevel = false;
            validPanel.Visible = false;

            // keysY becomes the popup's top when there is room above the point. For example,
            // location.Y 200 with a title gives 200 - 157 = 43, so title, keys and input are
            // stacked downward from there. The right edge lines up with location.X.
            int keysY = location.Y - (keyPanel.Height + titleHeight);
            if (keysY > 0) {
                Location = new Point(location.X - this.Width, keysY);
                titlePanel.Location = new Point(myBorderWidth, myBorderWidth);
                keyPanel.Location = new Point(0, titleHeight);
                inputPanel.Location = new Point(myBorderWidth, this.Height - inputPanel.Height - myBorderWidth);
            }
            else {
                // Otherwise the popup opens with the input on top and is shifted up in 20-pixel
                // steps until Y + Height is below 320. For example, Y 150 with Height 196 moves to
                // 130 and then to 110.
                while (location.Y + this.Height >= 320)
                    location.Y -= inputPanelHeight;
                Location = new Point(location.X - this.Width, location.Y);
                inputPanel.Location = new Point(myBorderWidth, myBorderWidth);
                titlePanel.Location = new Point(myBorderWidth, this.Height - titlePanelHeight);
                keyPanel.Location = new Point(0, inputPanel.Height + myBorderWidth);
            }

            // With a revert row the number, affix and unit are offset by 20 pixels so they sit
            // under it; without one the offset is 1.
            InputPanelFields(numberText, affixText, unitText, revertToHeight + myBorderWidth);

            numericLabels[13].Text = numberFormatInfo.NumberDecimalSeparator;
            inputLabel.Cursor = inputLabel.Text.Length;
            inputLabel.CursorOn = true;
        }

        /// <summary>
        /// Uses the same placement approach with an optional 20-pixel validation row. The height is
        /// 137 + title + validation, for example 137 + 40 + 20 = 197, which matches the
        /// constructor's size.
        /// </summary>
        public void Initialize(Point location, NumberFormatInfo numberFormatInfo,
            string numberText, string affixText, string unitText, bool isTriggerLevelValidationReqd) {

            bool isTitleAvailable = titleLabel.Text != "";
            titlePanel.Visible = isTitleAvailable;
            int titleHeight = isTitleAvailable ? titlePanelHeight : 0;
            int validationHeight = isTriggerLevelValidationReqd ? validPanelHeight : 0;

            isValidateTriggerLevel = isTriggerLevelValidationReqd;
            this.Height = 137 + titleHeight + validationHeight;
            validPanel.Visible = isTriggerLevelValidationReqd;
            validLabel.Border = BorderStyle.BorderAll;

            // The validation height also counts toward keysY. In the downward case each upward
            // step is 20 + validation - 1 pixels: 39 with validation and 19 without.
            int keysY = location.Y - (keyPanel.Height + titleHeight + validationHeight);
            if (keysY <= 0) {
                while (location.Y + this.Height >= 320)
                    location.Y -= inputPanelHeight + validationHeight - myBorderWidth;
                this.Location = new Point(location.X - this.Width, location.Y);
                this.inputPanel.Location = new Point(myBorderWidth, myBorderWidth);
                this.titlePanel.Location = new Point(myBorderWidth, Height - titlePanelHeight - validationHeight);
                // y 20 lies right under the input row, since the validation and input row heights
                // are both 20.
                this.keyPanel.Location = new Point(0, validPanelHeight);
                this.validPanel.Location = new Point(0, this.Height - validationHeight);
            }
            else {
                this.Location = new Point(location.X - this.Width, keysY);
                // The upward layout stacks the validation row at the top, then the title, the
                // keys, and the input at the bottom.
                this.titlePanel.Location = new Point(myBorderWidth, myBorderWidth + validationHeight);
                this.keyPanel.Location = new Point(0, titleHeight + validationHeight);
                this.inputPanel.Location = new Point(myBorderWidth, Height - inputPanelHeight);
                this.validPanel.Location = new Point(0, myBorderWidth);
            }

            // This overload keeps the fields on the first input row, with no revert-row offset.
            InputPanelFields(numberText, affixText, unitText, 0);

            numericLabels[13].Text = numberFormatInfo.NumberDecimalSeparator;
            inputLabel.Cursor = inputLabel.Text.Length;
            inputLabel.CursorOn = true;
        }

        /// <summary>
        /// Set this before an Initialize overload that takes a point, since those overloads read it
        /// to decide whether the title shows.
        /// </summary>
        public string TitleString {
            set { titleLabel.Text = value; }
        }

        /// <summary>
        /// Read only by the second Initialize overload, so it must be set before that call.
        /// </summary>
        public string RevertToString {
            set { revertToString = value; }
        }

        public string NumberString {
            get { return inputLabel.Text; }
        }

        public string AffixString {
            get { return affixLabel.Text; }
            set { affixLabel.Text = value; }
        }

        public string UnitString {
            get { return unitLabel.Text; }
        }

        /// <summary>
        /// Raises Closing with the ok flag and does nothing when no handler is attached; it does
        /// not hide or dispose the panel itself.
        /// </summary>
        public void Close(bool ok) {
            if (closingHandler != null) closingHandler(ok);
        }

        public CppLabel InputLabel {
            get { return inputLabel; }
        }

        public CppLabel AffixLabel {
            get { return affixLabel; }
        }

        public CppLabel UnitLabel {
            get { return unitLabel; }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Lays the three fields out right to left on a row at y = revertToHeight: the unit at the
        /// right border, the affix left of it, and the number taking what remains. Example: width
        /// 117, a unit text 20 wide and an affix text 6 wide give unitWidth 24 at x 92, affixWidth
        /// 18 at x 74, and an input 117 - 2 - 24 - 18 = 73 wide.
        /// </summary>
        private void InputPanelFields(string numberText, string affixText, string unitText, int revertToHeight) {
            unitLabel.Text = unitText;
            // Empty text hides the label and zeroes its width, so the affix and the number widen
            // into that space.
            if (unitText != "") {
                unitWidth = 4 + unitLabel.GetTextWidth();
                unitLabel.Width = unitWidth;
                unitLabel.Location = new Point(Width - myBorderWidth - unitWidth, revertToHeight);
                unitLabel.Visible = true;
            }
            else {
                unitWidth = 0;
                unitLabel.Visible = false;
            }

            affixLabel.Text = affixText;
            if (affixText != "") {
                affixWidth = 12 + affixLabel.GetTextWidth();
                affixLabel.Width = affixWidth;
                affixLabel.Location = new Point(Width - myBorderWidth - unitWidth - affixWidth, revertToHeight);
                affixLabel.Visible = true;
            }
            else {
                affixWidth = 0;
                affixLabel.Visible = false;
            }
            inputLabel.Location = new Point(0, revertToHeight);
            inputLabel.Width = Width - myBorderWidth * 2 - unitWidth - affixWidth;
            inputLabel.Text = numberText;
        }

        /// <summary>
        /// Keys 3, 11 and 15 are forwarded to the backspace, cancel and accept handlers. Every
        /// other key inserts the first character of its text at the cursor.
        /// </summary>
        private void CppNumberInputPanel_Click(object sender, EventArgs e) {
            CppLabel inlabel = (CppLabel)sender;
            if (inlabel == numericLabels[3]) {
                backSpaceLabel_Click(sender, e);
                return;
            }
            if (inlabel == numericLabels[11]) {
                cancelLabel_Click(sender, e);
                return;
            }
            if (inlabel == numericLabels[15]) {
                okLabel_Click(sender, e);
                return;
            }
            char inputChar = ((CppLabel)sender).Text.ToCharArray()[0];
            InsertText(inputChar.ToString());
        }

        private void okLabel_Click(object sender, EventArgs e) {
            // In validation mode accept raises OnValidating and leaves the popup open; closing
            // then needs a separate Close call.
            if (isValidateTriggerLevel) {
                OnValidating(this, e);
            } else {
                Close(true);
            }
        }

        private void cancelLabel_Click(object sender, EventArgs e) {
            Close(false);
        }

        /// <summary>
        /// Deletes the character before the cursor, or both characters when they form "&amp;&amp;",
        /// so that pair is removed as one unit. Example: "1&amp;&amp;2" with cursor 3 moves the
        /// cursor to 1 and yields "12". Nothing happens at cursor 0.
        /// </summary>
        private void backSpaceLabel_Click(object sender, EventArgs e) {
            int cursor = inputLabel.Cursor;
            string left = "";
            if (cursor > 0) {
                inputLabel.Cursor--;
                if (cursor > 1 && inputLabel.Text.Substring(cursor - 2, 2) == "&&") {
                    inputLabel.Cursor--;
                }
                left = inputLabel.Text.Substring(0, inputLabel.Cursor);
                if (inputLabel.Text.Length > cursor) {
                    left += inputLabel.Text.Substring(cursor);
                }
                inputLabel.Text = left;
            }
        }

        /// <summary>
        /// Left and Right step over a "&amp;&amp;" pair as one unit and stop at the ends of the
        /// text. Enter closes with ok true directly, without the OnValidating path that accept
        /// uses. Up is ignored.
        /// </summary>
        private void inputLabel_KeyDown(object sender, KeyEventArgs e) {
            int cursor = inputLabel.Cursor;
            switch (e.KeyData) {
                case Keys.Left:
                    if (cursor > 1 && inputLabel.Text.Substring(cursor - 2, 2) == "&&") {
                        inputLabel.Cursor -= 2;
                        break;
                    }
                    if (cursor > 0) inputLabel.Cursor--;
                    break;
                case Keys.Right:
                    // The length check keeps Substring in range when fewer than two characters
                    // follow the cursor.
                    if (cursor + 2 <= inputLabel.Text.Length && inputLabel.Text.Substring(cursor, 2) == "&&") {
                        inputLabel.Cursor += 2;
                        break;
                    }
                    if (cursor < inputLabel.Text.Length) inputLabel.Cursor++;
                    break;
                case Keys.Enter:
                    Close(true);
                    break;
                case Keys.Up:
                    break;
            }
        }

        private void revertLabel_Click(object sender, EventArgs e) {
            // Strips a space plus the unit text from the revert value; for example, "12.5 mm" with
            // unit "mm" gives "12.5". When the unit is empty, every space is removed.
            inputLabel.Text = revertTextLabel.Text.Replace(" " + unitLabel.Text, "");
        }

        /// <summary>
        /// Moves activity from the affix to the number with the cursor shown, or on to the unit
        /// when the unit has width.
        /// </summary>
        private void affixLabel_KeyDown(object sender, KeyEventArgs e) {
            switch (e.KeyData) {
                case Keys.Left:
                    inputLabel.IsActive = true;
                    inputLabel.CursorOn = true;
                    break;
                case Keys.Right:
                    if (unitWidth > 0)
                        unitLabel.IsActive = true;
                    break;
                case Keys.Up:
                    break;
            }
        }

        /// <summary>
        /// Left moves activity to the affix when it is shown, otherwise to the number; Right and Up
        /// do nothing.
        /// </summary>
        private void unitLabel_KeyDown(object sender, KeyEventArgs e) {
            switch (e.KeyData) {
                case Keys.Left:
                    if (affixWidth > 0) {
                        affixLabel.IsActive = true;
                        break;
                    }
                    inputLabel.IsActive = true;
                    inputLabel.CursorOn = true;
                    break;
                case Keys.Right:
                case Keys.Up:
                    break;
            }
        }

        /// <summary>
        /// Splices the text in at the cursor and advances the cursor by its length; for example,
        /// "12" with cursor 1 and "5" becomes "152" with cursor 2. A negative cursor replaces the
        /// whole text instead of splicing.
        /// </summary>
        private void InsertText(String text) {
            if (text == null)
                return;
            int removeFirst = inputLabel.Cursor;
            int moveCursor = text.Length;
            if (removeFirst >= 0) {
                text = inputLabel.Text.Substring(0, removeFirst) + text;
                if (inputLabel.Text.Length > removeFirst)
                    text += inputLabel.Text.Substring(removeFirst);
            }
            inputLabel.Text = text;
            inputLabel.Cursor += moveCursor;
        }

        /// <summary>
        /// Makes the number field active and passes it the click position; the event args must be
        /// MouseEventArgs for the casts to succeed.
        /// </summary>
        private void inputLabel_Click(object sender, EventArgs e) {
            inputLabel.IsActive = true;
            inputLabel.CursorOn = true;
            inputLabel.ClickAt = new Point(((MouseEventArgs)e).X, ((MouseEventArgs)e).Y);
        }
        #endregion

        #region ILocalizable Members

        /// <summary>
        /// Reports success without changing any text.
        /// </summary>
        public bool Localize(ILocalizationManager lm, Assembly assembly, string contextName, string componentName) {
            return true;
        }

        #endregion

        #region IModalControl Members

        /// <summary>
        /// A modal cancel closes with ok false, the same as the cancel button.
        /// </summary>
        public void Cancel() {
            Close(false);
        }

        #endregion
    }
}
