/*
 * Shows a pop-up list of choices using a fixed pool of row panels that the constructor builds once
 * and the Initialize overloads refill for text and image-only contents. Initialize stores a
 * DropDownContents. The Populate methods then size the control, place it inside a 240-wide,
 * 320-high area and attach each row's key handler. The fill methods copy the visible window of
 * entries into the rows. Lists with more entries than MaxElements show 14 at a time: the first and
 * last rows act as scroll arrows, and the start field tracks the window. Clicks and keys end in
 * the Closing event, with true when a row is chosen and false on cancel; after that the Selected
 * properties read the chosen entry.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel.Design;

namespace PRIROLOR.BasicEnv.Presentation
{
    public class CppDropDownList : CppCompositeControl, IModalControl
    {
        /// <summary>
        /// Carries one list's entries as parallel arrays indexed by entry number. SelectionNames
        /// fixes the entry count and must be non-null before Initialize. Any other array that gets
        /// read needs at least as many slots. PriorIndex is the entry to mark as the current
        /// choice, or -1 for none.
        /// </summary>
        public class DropDownContents
        {
            public DropDownType dropDownType;
            public String[] SelectionNames = null;
            public object[] SelectionObjects = null;
            public bool[] SubMenuIndication = null;
            public int[] Indentation = null;
            public String[] SelectionImages = null;
            public int PriorIndex = -1;

            public DropDownContents()
            {
            }
            /// <summary>
            /// Allocates every array except SelectionImages, so the result suits text lists.
            /// Entries start as null names, false submenu flags and zero indentation.
            /// </summary>
            public DropDownContents(int capacity)
            {
                SelectionNames = new String[capacity];
                SelectionObjects = new object[capacity];
                SubMenuIndication = new bool[capacity];
                Indentation = new int[capacity];
            }

            /// <summary>
            /// Like the capacity constructor, but also allocates SelectionImages for the two image
            /// types. A text-only list keeps it null, so SelectedImage returns null for it.
            /// </summary>
            public DropDownContents(int capacity, DropDownType dropDownType)
            {
                this.dropDownType = dropDownType;
                SelectionNames = new String[capacity];
                SelectionObjects = new object[capacity];
                SubMenuIndication = new bool[capacity];
                Indentation = new int[capacity];
                switch (dropDownType)
                {
                    case DropDownType.TextOnly:
                        break;
                    case DropDownType.ImageOnly:
                        SelectionImages = new String[capacity];
                        break;
                    case DropDownType.TextAndImage:
                        SelectionImages = new String[capacity];
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Vertical space, in pixels, that the list must fit inside. A scrolling list takes all of
        /// it, and a short list is moved up when it would cross it. The horizontal limit is the
        /// literal 240 used in the placement code.
        /// </summary>
        private const int totalHeight = 320;
        /// <summary>
        /// Upper bound for the computed width; CalculateHeightAndWidth clips wider lists to it and
        /// shrinks the label width to match.
        /// </summary>
        private const int maxWidth = 230;
        private const int myBorderWidth = 2;

        /// <summary>
        /// Receives true when a row is chosen and false on cancel; raised only by paramPanel_Click
        /// and Cancel.
        /// </summary>
        private OnClosing closingHandler;
        public event OnClosing Closing { add{closingHandler+=value;}remove{closingHandler-=value;}}

        /// <summary>
        /// Row, not entry, where the prior-choice marker is drawn, as set by MarkVisible; it is
        /// only used while mark is true.
        /// </summary>
        private int markIndex = -1;
        /// <summary>
        /// Number of pool rows in use and the entry count above which the list scrolls. It also
        /// bounds the per-row loops, so MaxElements can only lower it.
        /// </summary>
        private int maxLength = 16;
        private bool mark = false;
        /// <summary>
        /// Copy of contents.PriorIndex, taken at each size calculation.
        /// </summary>
        private int priorIndex = -1;
        /// <summary>
        /// Set when the entries outnumber maxLength. It turns the first and last rows into arrows
        /// and gives every row scroll_KeyDown instead of tmpLabel_KeyDown.
        /// </summary>
        private bool scroll = false;
        /// <summary>
        /// Largest indentation among the shown entries, or -1 when the contents have no indentation
        /// array. Rows are indented only while it is above zero.
        /// </summary>
        private int indent = -1;
        /// <summary>
        /// Row that has keyboard focus; the scroll handlers keep it between 1 and noOfItems, so it
        /// never lands on an arrow row.
        /// </summary>
        private int activeIndex = -1;
        private int lineHeight = CppControlStyle.LineHeight;

        /// <summary>
        /// Chosen entry counted from start, i.e. the clicked row minus offset.
        /// </summary>
        private int currentIndex = 0;
        /// <summary>
        /// Number of rows above the first entry: 1 for the scroll-up row or for a title row,
        /// otherwise 0.
        /// </summary>
        private int offset = 0;
        /// <summary>
        /// Entry index shown in the first entry row; it stays 0 unless the list scrolls.
        /// </summary>
        private int start = 0;
        /// <summary>
        /// Total entry count, used to stop downward scrolling at the last entry.
        /// </summary>
        private int totalLength = 0;

        private CppLabel[] myLabels;
        private CppButton[] myButtons;
        private CppButton[] myImageButtons;
        private CppPanel[] myPanels;
        private CppButton priorMarking;
        private CppButton scrollDown;
        private CppButton scrollUp;
        private CppButton subMenu;

        /// <summary>
        /// Row numbers of the scroll-down and scroll-up arrows, fixed at construction to the last
        /// and first pool rows.
        /// </summary>
        private int bottom;
        private int top;
        /// <summary>
        /// Entries shown at once: all of them, or 14 when scrolling, which leaves rows 1 to 14
        /// between the two arrows.
        /// </summary>
        private int noOfItems;
        /// <summary>
        /// Left edge of unindented rows, two border widths in from the control's edge.
        /// </summary>
        private int defX;
        private string title;

        /// <summary>
        /// Layout results of the Calculate methods. A zero labelWidth together with a zero
        /// panelWidth tells the Populate methods to recompute them, which most Initialize overloads
        /// force by resetting both.
        /// </summary>
        private int leftMargin;
        private int labelWidth;
        private int panelWidth;
        private Point buttonLocation;

        /// <summary>
        /// Entries of the list now shown. The fill methods, the Selected getters and the Right-key
        /// handlers read it, so they throw until Initialize has set it.
        /// </summary>
        private DropDownContents contents;
        public DropDownContents contentTone;

        /// <summary>
        /// Builds all maxLength rows up front, each a panel at a fixed vertical slot holding a
        /// label, a submenu arrow button and a hidden image button. Only row 0 also gets the
        /// scroll-up button, and only the last row the scroll-down button, so top and bottom must
        /// keep naming those rows. Panels are added to CppControls in row order, and the click and
        /// key handlers treat a control's position there as its row number.
        /// </summary>
        public CppDropDownList(CppControl parent)
            : base(parent)
        {
            bottom = maxLength - 1;
            top = 0;
            defX = myBorderWidth * 2;
            myPanels = new CppPanel[maxLength];
            myLabels = new CppLabel[maxLength];
            myButtons = new CppButton[maxLength];
            myImageButtons = new CppButton[maxLength];
            for (int i = 0; i < maxLength; i++)
            {
                CppPanel pan = new CppPanel(this);
                pan.Height = lineHeight;
                // Slot i sits i line heights plus three pixels below the top edge. These Y values
                // never change later; PopulateList only moves rows sideways.
                pan.Location = new System.Drawing.Point(defX, (lineHeight * i) + myBorderWidth + 1);
                pan.Click += new System.EventHandler(paramPanel_Click);
                pan.Row = i;
                pan.Column = 0;
                pan.ActivePossible = true;

                CppLabel lab = new CppLabel(pan);
                lab.Height = lineHeight - 4;
                lab.Location = new System.Drawing.Point(2, 2);
                lab.Click += new System.EventHandler(paramLabel_Click);
                lab.Row = i;
                lab.Column = 0;
                pan.CppControls.Add(lab);

                CppButton but = new CppButton(pan);
                but.Width = 8;
                but.Height = 12;
                but.ImageName = "SUBMENU";
                but.Click += new System.EventHandler(paramButton_Click);
                subMenu = but;
                pan.CppControls.Add(but);
                myButtons[i] = but;

                // The arrow buttons live inside the first and last row panels, so a click on one
                // reaches paramPanel_Click as a click on that row.
                if (i == top)
                {
                    but = new CppButton(pan);
                    but.Width = 40;
                    but.Height = 20;
                    but.ImageName = "UPSCROLL";
                    but.Click += new System.EventHandler(paramButton_Click);
                    pan.CppControls.Add(but);
                    scrollUp = but;
                }
                if (i == bottom)
                {
                    but = new CppButton(pan);
                    but.Width = 40;
                    but.Height = 20;
                    but.ImageName = "DOWNSCROLL";
                    but.Click += new System.EventHandler(paramButton_Click);
                    pan.CppControls.Add(but);
                    scrollDown = but;
                }
                but = new CppButton(pan);
                but.Visible = false;
                but.Width = 18;
                but.Height = 18;
                but.Click += new System.EventHandler(paramImageButton_Click);
                pan.CppControls.Add(but);
                myImageButtons[i] = but;
                myLabels[i] = lab;
                myPanels[i] = pan;
                CppControls.Add(pan);
            }
            // Small marker drawn beside the prior choice. It belongs to the list itself rather
            // than to a row, and clicking it cancels.
            priorMarking = new CppButton(this);
            priorMarking.Width = 9;
            priorMarking.Height = 9;
            priorMarking.ImageName = "SELECTED";
            priorMarking.Click += new System.EventHandler(priorMarking_Click);
            CppControls.Add(priorMarking);
        }
        bool disposed = false;
        /// <summary>
        /// Detaches the handlers that were attached to pooled children. The flag limits this to the
        /// first call, while base.Dispose runs every time. The scroll buttons are handled apart
        /// because they are not in the per-row arrays, and removing a KeyDown handler that was
        /// never attached does nothing.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    for (int i = 0; i < myPanels.Length; i++)
                    {
                        myPanels[i].Click -= paramPanel_Click;
                        myPanels[i].KeyDown -= scroll_KeyDown;
                        myPanels[i].KeyDown -= tmpLabel_KeyDown;
                    }
                    for (int i = 0; i < myLabels.Length; i++)
                    {
                        myLabels[i].Click -= paramLabel_Click;
                    }
                    for (int i = 0; i < myButtons.Length; i++)
                    {
                        myButtons[i].Click -= paramButton_Click;
                    }
                    for (int i = 0; i < myImageButtons.Length; i++)
                    {
                        myImageButtons[i].Click -= paramImageButton_Click;
                    }
                    if (scrollUp != null)
                    {
                        scrollUp.Click -= paramButton_Click;
                    }
                    if (scrollDown != null)
                    {
                        scrollDown.Click -= paramButton_Click;
                    }
                    priorMarking.Click -= priorMarking_Click;
                }
            }
            disposed = true;
            base.Dispose(disposing);
        }
        public override string ImageScheme
        {
            get
            {
                return base.ImageScheme;
            }

            set
            {
                // Passes the scheme on to every button that shows an image; labels and panels are
                // not given it.
                base.ImageScheme = value;
                priorMarking.ImageScheme = value;
                scrollUp.ImageScheme = value;
                scrollDown.ImageScheme = value;
                for (int i = 0; i < maxLength; i++)
                {
                    myButtons[i].ImageScheme = value;
                    myImageButtons[i].ImageScheme = value;
                }
            }
        }

        public override System.Drawing.Font Font
        {
            get
            {
                return base.Font;
            }

            set
            {
                // Only the labels draw text, so only they take the new font.
                base.Font = value;
                for (int i = 0; i < maxLength; i++)
                {
                    myLabels[i].Font = value;
                }
            }
        }

        public override System.Drawing.Color BackColor
        {
            get
            {
                return base.BackColor;
            }

            set
            {
                base.BackColor = value;
                for (int i = 0; i < maxLength; i++)
                {
                    myLabels[i].BackColor = value;
                    myPanels[i].BackColor = value;
                    myButtons[i].BackColor = value;
                    myImageButtons[i].BackColor = value;
                }
                priorMarking.BackColor = value;
                scrollUp.BackColor = value;
                scrollDown.BackColor = value;
            }
        }
        public override System.Drawing.Color ForeColor
        {
            get
            {
                return base.ForeColor;
            }

            set
            {
                base.ForeColor = value;
                for (int i = 0; i < maxLength; i++)
                {
                    myLabels[i].ForeColor = value;
                    myPanels[i].ForeColor = value;
                    myButtons[i].ForeColor = value;
                    myImageButtons[i].ForeColor = value;
                }
                priorMarking.ForeColor = value;
                scrollUp.ForeColor = value;
                scrollDown.ForeColor = value;

                // Also sets the native control's border to the fore color. Masking ToArgb() with
                // 0xFFFFFF drops the alpha byte and keeps the RGB value, and a zero return from
                // the native call counts as failure.
                if (CppExternal.CppSetBorder(cppControl, 65535, 1, value.ToArgb() & 0xFFFFFF, value.ToArgb() & 0xFFFFFF) == 0)
                {
                    throw new System.InvalidOperationException("Could not set border of C++ CppDropDownList control");
                }
            }
        }
        public override System.Drawing.Color ActiveElementColor
        {
            get
            {
                return base.ActiveElementColor;
            }
            set
            {
                base.ActiveElementColor = value;
                for (int i = 0; i < maxLength; i++)
                {
                    myLabels[i].ActiveElementColor = value;
                    myPanels[i].ActiveElementColor = value;
                    myButtons[i].ActiveElementColor = value;
                    myImageButtons[i].ActiveElementColor = value;
                }
                priorMarking.ActiveElementColor = value;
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
                for (int i = 0; i < maxLength; i++)
                {
                    myLabels[i].ActiveElementWidth = value;
                    myPanels[i].ActiveElementWidth = value;
                    myButtons[i].ActiveElementWidth = value;
                    myImageButtons[i].ActiveElementWidth = value;
                }
                priorMarking.ActiveElementWidth = value;
            }
        }

        public int MaxElements
        {
            get
            {
                return maxLength;
            }
            // Clamps to the pool size because rows cannot be added after construction. A lower
            // value makes shorter lists scroll and limits the per-row loops to the first rows.
            set { maxLength = Math.Min(value, myPanels.Length); }
        }
        /// <summary>
        /// True when the list shows its title on a row of its own above the entries.
        /// </summary>
        private bool TitleRow
        {
            // Needs at most maxLength - 2 entries, 14 with the full pool, so the title and the
            // entries fit without scrolling. noOfItems must already be set when this is read.
            get { return title != null && title.Length > 0 && noOfItems < maxLength - 1; }
        }
        /// <summary>
        /// Reports 0 instead of a negative value, which occurs before any layout and in a
        /// non-scrolling list with no prior choice.
        /// </summary>
        public int ActiveIndex
        {
            get
            {
                if (activeIndex >= 0)
                {
                    return activeIndex;
                }
                return 0;
            }
        }

        /// <summary>
        /// Lays out a text list. It sizes the list unless sizes are already cached, places it, fits
        /// every pool row to the computed widths, then hands over to fillDropDownList for the
        /// texts. contents must be set first.
        /// </summary>
        private void PopulateList(Point location, bool rightAlignList, bool rightAlignText, int minWidth)
        {
            if (labelWidth == 0 && panelWidth == 0)
            {
                panelWidth = CalculateHeightAndWidth(minWidth, ref labelWidth);
            }
            if (scroll)
            {
                // A scrolling list is at least as wide as an arrow button. Both arrows are centred
                // in their rows and raised above the labels in the same panels.
                this.Width = this.Width < scrollUp.Width ? scrollUp.Width : this.Width;
                scrollDown.Location = new System.Drawing.Point(this.Width / 2 - scrollDown.Width / 2, myBorderWidth - 1);
                scrollDown.Visible = true;
                scrollDown.BringToFront();
                scrollUp.Location = new System.Drawing.Point(this.Width / 2 - scrollUp.Width / 2, myBorderWidth - 1);
                scrollUp.Visible = true;
                scrollUp.BringToFront();
            }
            else
            {
                scrollDown.Visible = false;
                scrollUp.Visible = false;
            }
            int tmpX = location.X;
            if (rightAlignList)
            {
                tmpX = tmpX - this.Width;
            }
            // Keeps the list between X = 0 and 240. For example, X = 200 with a width of 142 would
            // end at 342, so X becomes 98. A right-aligned list first moves left by its own width
            // so that its right edge sits at location.X.
            tmpX = (tmpX < 0) ? 0 : tmpX;
            tmpX = ((tmpX + this.Width) > 240) ? 240 - this.Width : tmpX;
            if (scroll)
            {
                // A scrolling list is totalHeight tall, so it is pinned to the top.
                this.Location = new System.Drawing.Point(tmpX, 0);
            }
            else
            {
                int tmpY = location.Y;
                // When the list would pass totalHeight, it first tries to open upward so that it
                // ends at the bottom of the line at location.Y. If that would go above 0, it
                // instead moves up by just the overflow. For example, Y = 250, height 110 and a
                // line height of 20 give over = 40 and tmp = 160, so Y becomes 160.
                int over = tmpY + this.Height - totalHeight;
                if (over > 0)
                {
                    int tmp = tmpY + lineHeight - this.Height;
                    tmpY = (tmp >= 0) ? tmp : tmpY - over;
                }
                this.Location = new System.Drawing.Point(tmpX, tmpY);
            }
            CppLabel tmpLabel;
            CppPanel tmpPanel;
            for (int i = 0; i < maxLength; i++)
            {
                myImageButtons[i].Visible = false;
                tmpLabel = myLabels[i];
                tmpLabel.Width = labelWidth;
                tmpLabel.LeftMargin = leftMargin;
                tmpLabel.Visible = true;
                if (rightAlignText)
                {
                    tmpLabel.TextAlign = CppTextAlign.MiddleRight;
                }
                else
                {
                    tmpLabel.TextAlign = CppTextAlign.MiddleLeft;
                }
                tmpPanel = myPanels[i];
                // Both handlers are removed before one is added back, so repeated layouts leave
                // exactly one KeyDown handler per row, chosen by the scroll mode.
                tmpPanel.KeyDown -= scroll_KeyDown;
                tmpPanel.KeyDown -= tmpLabel_KeyDown;
                if (scroll)
                {
                    tmpPanel.KeyDown += scroll_KeyDown;
                }
                else
                {
                    tmpPanel.KeyDown += tmpLabel_KeyDown;
                }
                tmpPanel.Width = panelWidth;
                // Indentation moves a row right and narrows it by the same amount, keeping its
                // right edge. The value is read by row number i, and rows past the entries go back
                // to the left edge.
                if ((indent > 0) && (i < noOfItems))
                {
                    int localIndent = contents.Indentation[i];
                    tmpLabel.Width -= localIndent;
                    tmpPanel.Width -= localIndent;
                    tmpPanel.Location = new System.Drawing.Point(defX + localIndent, tmpPanel.Location.Y);
                }
                else
                {
                    tmpPanel.Location = new System.Drawing.Point(defX, tmpPanel.Location.Y);
                }
                // Every row's submenu button takes the same position inside its panel, as computed
                // by the Calculate method.
                myButtons[i].Location = buttonLocation;
            }
            fillDropDownList();
        }

        /// <summary>
        /// Same steps as PopulateList, for an image-only list. Labels are hidden, and each row's
        /// image button is shown near the row's left end before fillDropDownImageList assigns the
        /// images. Vertical overflow here only moves the list up by the overflow, without trying to
        /// open upward first.
        /// </summary>
        private void PopulateImageList(Point location, bool rightAlignList, bool rightAlignText, int minWidth)
        {
            if (labelWidth == 0 && panelWidth == 0)
            {
                panelWidth = CalculateImageHeightAndWidth(minWidth, ref labelWidth);
            }
            if (scroll)
            {
                this.Width = this.Width < scrollUp.Width ? scrollUp.Width : this.Width;
                scrollDown.Location = new System.Drawing.Point(this.Width / 2 - scrollDown.Width / 2, myBorderWidth - 1);
                scrollDown.Visible = true;
                scrollDown.BringToFront();
                scrollUp.Location = new System.Drawing.Point(this.Width / 2 - scrollUp.Width / 2, myBorderWidth - 1);
                scrollUp.Visible = true;
                scrollUp.BringToFront();
            }
            else
            {
                scrollDown.Visible = false;
                scrollUp.Visible = false;
            }
            int tmpX = location.X;
            if (rightAlignList)
            {
                tmpX = tmpX - this.Width;
            }
            tmpX = (tmpX < 0) ? 0 : tmpX;
            tmpX = ((tmpX + this.Width) > 240) ? 240 - this.Width : tmpX;
            if (scroll)
            {
                this.Location = new System.Drawing.Point(tmpX, 0);
            }
            else
            {
                int over = location.Y + this.Height - totalHeight;
                this.Location = new System.Drawing.Point(tmpX, location.Y - ((over > 0) ? over : 0));
            }
            CppLabel tmpLabel;
            CppPanel tmpPanel;
            CppButton tmpButton;
            for (int i = 0; i < maxLength; i++)
            {
                tmpButton = myImageButtons[i];
                tmpButton.Visible = true;
                tmpButton.BringToFront();
                tmpLabel = myLabels[i];
                tmpLabel.Visible = false;
                tmpPanel = myPanels[i];
                tmpPanel.KeyDown -= scroll_KeyDown;
                tmpPanel.KeyDown -= tmpLabel_KeyDown;
                if (scroll)
                {
                    tmpPanel.KeyDown += scroll_KeyDown;
                }
                else
                {
                    tmpPanel.KeyDown += tmpLabel_KeyDown;
                }
                tmpPanel.Width = panelWidth;
                if ((indent > 0) && (i < noOfItems))
                {
                    int localIndent = contents.Indentation[i];
                    tmpPanel.Width -= localIndent;
                    tmpPanel.Location = new System.Drawing.Point(defX + localIndent, tmpPanel.Location.Y);
                }
                else
                {
                    tmpPanel.Location = new System.Drawing.Point(defX, tmpPanel.Location.Y);
                }
                myButtons[i].Location = buttonLocation;
                myImageButtons[i].Location = new System.Drawing.Point(12, 1);
            }
            fillDropDownImageList();
        }

        /// <summary>
        /// Decides scrolling, the window start and the height, and marks the prior choice. It then
        /// derives the widths from the text, returns the panel width and stores the label width
        /// through the ref parameter, which callers pass as the labelWidth field. It also sets
        /// scroll, noOfItems, start, markIndex, mark, activeIndex, leftMargin, indent and
        /// buttonLocation for the Populate and fill methods.
        /// </summary>
        private int CalculateHeightAndWidth(int minWidth, ref int labelWidth)
        {
            int buttonHeight = myButtons[0].Height;
            int buttonWidth = myButtons[0].Width;

            priorIndex = contents.PriorIndex;
            totalLength = contents.SelectionNames.Length;
            // Scrolling shows 14 entries centred on the prior choice and clamped to the list. With
            // 30 entries, prior 20 gives start 14, showing entries 14 to 27. Prior 28 gives 22,
            // which is pulled back to 16 so the window ends at entry 29. No prior choice (-1)
            // gives 0.
            if (totalLength > maxLength)
            {
                noOfItems = 14;
                scroll = true;
                start = priorIndex - ((noOfItems - 1) / 2);
                start = (start < 0) ? 0 : start;
                start = ((start + noOfItems) > totalLength) ? totalLength - noOfItems : start;
                this.Height = totalHeight;
            }
            else
            {
                noOfItems = totalLength;
                scroll = false;
                start = 0;
                // One line per entry, one more for a title row, plus border and padding.
                this.Height = lineHeight * (noOfItems + (TitleRow ? 1 : 0)) + myBorderWidth + 4;
            }
            MarkVisible(start);
            // Keyboard focus starts on the prior choice's slot; without scrolling on its entry
            // index, as the caller adds the title row. When that choice is outside the window, the
            // value can point outside the visible rows.
            activeIndex = (scroll ? markIndex : priorIndex);
            // Label width is 8 pixels of padding, plus the left margin, plus the wider of the
            // title and the longest entry. The margin makes room for the marker when the prior
            // choice is in view. For example, a visible marker and 100-pixel text give 8 + 12 +
            // 100 = 120.
            labelWidth = 8;
            if (mark)
            {
                leftMargin = priorMarking.Width + myBorderWidth + 1;
            }
            else
            {
                leftMargin = myBorderWidth;
            }
            labelWidth += leftMargin;
            int contentWidth = myLabels[0].GetMaxTextWidth(contents.SelectionNames);
            int titleWidth = (title != null && title.Length > 0) ? myLabels[0].GetTextWidth(title) : 0;
            labelWidth += (titleWidth > contentWidth) ? titleWidth : contentWidth;
            int tmpWidth = labelWidth + 4;
            // Scans backward for any entry that has a submenu. One is enough to widen every row by
            // the arrow button's width plus 2 pixels.
            if (contents.SubMenuIndication != null)
            {
                int i;
                for (i = contents.SubMenuIndication.Length - 1; i >= 0; i--)
                {
                    if (contents.SubMenuIndication[i])
                    {
                        break;
                    }
                }
                if (i >= 0)
                {
                    tmpWidth += myButtons[0].Width + 2;
                }
            }
            // The widest indentation among the first noOfItems entries is added once to the width.
            // With a null array, indent stays -1 and nothing is added.
            indent = -1;
            if (contents.Indentation != null)
            {
                for (int i = 0; i < noOfItems; i++)
                {
                    if (contents.Indentation[i] > indent)
                    {
                        indent = contents.Indentation[i];
                    }
                }
                tmpWidth += indent;
            }
            // Adds four border widths. Continuing the example, 120 + 4 + 10 for a submenu arrow
            // gives 134, and the control is 142 wide. A width outside minWidth to maxWidth is set
            // to the bound it crossed, and the inner widths are rederived from it, so the label
            // shrinks along with it.
            this.Width = tmpWidth + (myBorderWidth * 4);
            if (this.Width < minWidth || this.Width > maxWidth)
            {
                this.Width = (this.Width > maxWidth) ? maxWidth : minWidth;
                tmpWidth = this.Width - (myBorderWidth * 4);
                labelWidth = tmpWidth - 4;
            }
            // The submenu button sits two border widths in from the row's right end and is centred
            // vertically in the line.
            buttonLocation = new Point(tmpWidth - (myBorderWidth * 2) - buttonWidth, (lineHeight - buttonHeight) / 2 + myBorderWidth - 1);
            return tmpWidth;
        }

        /// <summary>
        /// Image lists use a fixed 40-pixel panel and no label, so only the height, the scroll
        /// window and the marker depend on the entries. Otherwise the steps match
        /// CalculateHeightAndWidth, including the centred window.
        /// </summary>
        private int CalculateImageHeightAndWidth(int minWidth, ref int labelWidth)
        {
            int buttonHeight = myButtons[0].Height;
            int buttonWidth = myButtons[0].Width;

            priorIndex = contents.PriorIndex;
            totalLength = contents.SelectionNames.Length;
            if (totalLength > maxLength)
            {
                noOfItems = 14;
                scroll = true;
                start = priorIndex - ((noOfItems - 1) / 2);
                start = (start < 0) ? 0 : start;
                start = ((start + noOfItems) > totalLength) ? totalLength - noOfItems : start;
                this.Height = totalHeight;
            }
            else
            {
                noOfItems = totalLength;
                scroll = false;
                start = 0;
                this.Height = lineHeight * (noOfItems + (TitleRow ? 1 : 0)) + myBorderWidth + 4;
            }
            MarkVisible(start);
            activeIndex = (scroll ? markIndex : priorIndex);
            panelWidth = 40;
            labelWidth = 0;
            this.Width = panelWidth + (myBorderWidth * 4);
            buttonLocation = new Point(panelWidth - (myBorderWidth * 2) - buttonWidth, (lineHeight - buttonHeight) / 2 + myBorderWidth - 1);
            return panelWidth;
        }

        /// <summary>
        /// Changes something only for image-only contents, where slot i gets entry i's image name.
        /// </summary>
        public void SetupImageButtons(DropDownContents contents)
        {
            switch (contents.dropDownType)
            {
                case DropDownType.TextOnly:
                    break;
                case DropDownType.ImageOnly:
                    // Loads images into slots by entry index; images past the last slot are left
                    // out.
                    for (int i = 0; i < contents.SelectionImages.Length && i < myImageButtons.Length; i++)
                    {
                        myImageButtons[i].ImageName = contents.SelectionImages[i];
                    }
                    break;
                case DropDownType.TextAndImage:
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Clears the title and the cached widths so the layout is recomputed, then lays out by
        /// type. Text-and-image contents are stored, but no layout is done for them.
        /// </summary>
        public void Initialize(DropDownContents contents, System.Drawing.Point location)
        {
            title = null;
            this.contents = contents;
            labelWidth = 0;
            panelWidth = 0;
            switch (contents.dropDownType)
            {
                case DropDownType.TextOnly:
                    PopulateList(location, false, false, 0);
                    break;
                case DropDownType.ImageOnly:
                    // For the rows shown, fillDropDownImageList later replaces these images,
                    // reading them by entry index with the offset applied.
                    for (int i = 0; i < contents.SelectionImages.Length && i < myImageButtons.Length; i++)
                    {
                        myImageButtons[i].ImageName = contents.SelectionImages[i];
                    }
                    PopulateImageList(location, false, false, 0);
                    break;
                case DropDownType.TextAndImage:
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Always lays out a text list, whatever contents.dropDownType holds.
        /// </summary>
        public void Initialize(DropDownContents contents, Point location, bool rightAlignList)
        {
            title = null;
            this.contents = contents;
            labelWidth = 0;
            panelWidth = 0;
            PopulateList(location, rightAlignList, false, 0);
        }
        /// <summary>
        /// Keeps the title, which gets a row of its own when the list fits without scrolling. For
        /// image-only contents, the alignment flags and minWidth are not passed on, and images are
        /// centred in their buttons.
        /// </summary>
        public void Initialize(DropDownContents contents, Point location, bool rightAlignList, bool rightAlignText, int minWidth, string title)
        {
            this.title = title;
            this.contents = contents;
            labelWidth = 0;
            panelWidth = 0;
            switch (contents.dropDownType)
            {
                case DropDownType.TextOnly:
                    PopulateList(location, rightAlignList, rightAlignText, minWidth);
                    break;
                case DropDownType.ImageOnly:
                    for (int i = 0; i < contents.SelectionImages.Length && i < myImageButtons.Length; i++)
                    {
                        myImageButtons[i].ImageName = contents.SelectionImages[i];
                        myImageButtons[i].ImageAlign = CppTextAlign.MiddleCenter;
                    }
                    PopulateImageList(location, false, false, 0);
                    break;
                case DropDownType.TextAndImage:
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// Places a text list beside a horizontal span from x1 to x2, given in either order, with
        /// the list's bottom one pixel above totalHeight. It goes right of the span if it fits,
        /// otherwise left of it, otherwise against the screen edge on the side with more room. For
        /// example, x1 = 150, x2 = 100 and width 142 leave 99 pixels on the left and 89 on the
        /// right; neither is enough, so X = 1.
        /// </summary>
        public void Initialize(DropDownContents contents, int x1, int x2, int y, int minWidth)
        {
            title = null;
            int x_left = (x1 <= x2) ? x1 : x2;
            int x_right = (x1 <= x2) ? x2 : x1;
            int leftSpace = x_left - 1;
            int rightSpace = 240 - x_right - 1;

            this.contents = contents;
            // Sizing comes first because placement needs the width and height. The nonzero widths
            // it leaves make PopulateList keep them instead of recomputing.
            panelWidth = CalculateHeightAndWidth(minWidth, ref labelWidth);
            int height = this.Height;
            int width = this.Width;
            Point loc = new System.Drawing.Point(0, 0);
            loc.Y = totalHeight - height - 1;
            if (rightSpace > width)
            {
                loc.X = x_right + 2;
            }
            else if (leftSpace > width)
            {
                loc.X = x_left - width - 1;
            }
            else
            {
                if (leftSpace >= rightSpace)
                {
                    loc.X = 1;
                }
                else
                {
                    loc.X = 240 - width - 1;
                }
            }
            PopulateList(loc, false, false, minWidth);
        }
        /// <summary>
        /// Records a new prior choice in the contents and moves the marker beside the panel with
        /// the same number. index serves as both entry and row number, so it must be below the pool
        /// size. markIndex and the marker's visibility stay as they are until the next layout.
        /// </summary>
        public void ShiftPriorIndexTo(int index)
        {
            contents.PriorIndex = index;
            priorMarking.Location = new Point(6, myPanels[index].Location.Y + priorMarking.Height / 2 + 1);
        }

        /// <summary>
        /// Number of entries shown at once, not the total number of entries.
        /// </summary>
        public int Count
        {
            get
            {
                return noOfItems;
            }
        }
        /// <summary>
        /// Name of the entry chosen by the last click. Before any click, currentIndex holds what
        /// the fill method left there: 0, or 1 with a title row.
        /// </summary>
        public string SelectedText
        {
            get
            {
                return contents.SelectionNames[currentIndex + start];
            }
        }
        /// <summary>
        /// Reads or replaces the first row's label text directly, bypassing contents; the next fill
        /// overwrites it.
        /// </summary>
        public string ChangedText
        {
            set
            {
                myLabels[0].Text = value;
            }
            get
            {
                return myLabels[0].Text;
            }
        }
        /// <summary>
        /// Row-relative currentIndex plus the window start. For example, start 14 and a click on
        /// row 3 of a scrolling list give currentIndex 2 and entry 16.
        /// </summary>
        public int SelectedIndex
        {
            get
            {
                return currentIndex + start;
            }
        }
        /// <summary>
        /// Returns null when the contents carry no objects array.
        /// </summary>
        public object SelectedObject
        {
            get
            {
                if (contents.SelectionObjects == null)
                {
                    return null;
                }
                else
                {
                    return contents.SelectionObjects[currentIndex + start];
                }
            }
        }
        public string SelectedImage
        {
            get
            {
                if (contents.SelectionImages == null)
                {
                    return null;
                }
                else
                {
                    return contents.SelectionImages[currentIndex + start];
                }
            }
        }
        /// <summary>
        /// Converts the chosen row to a screen line counted from the top of the screen, adding the
        /// list's top in whole lines. For example, currentIndex 2 and Location.Y 100 with 20-pixel
        /// lines give 7.
        /// </summary>
        public int SelectedRow
        {
            get
            {
                return currentIndex + (Location.Y / lineHeight);
            }
        }

        private int LinkIndex
        {
            get
            {
                return contents.SelectionNames.Length;
            }
        }

        /// <summary>
        /// Copies the window of entries beginning at start into the rows from offset on and shows
        /// submenu arrows where flagged. It then blanks the arrow rows when scrolling, or hides the
        /// unused rows otherwise, and finally places the marker. Image buttons are cleared first so
        /// no image from an earlier image list stays visible.
        /// </summary>
        private void fillDropDownList()
        {
            for (int i = 0; i < myImageButtons.Length; i++)
            {
                myImageButtons[i].ImageName = null;
                myImageButtons[i].Visible = false;
            }
            offset = (scroll ? 1 : 0);
            if (!scroll && TitleRow)
            {
                // Title row: row 0 shows the title centred and boxed, and it can be neither
                // focused nor clicked; entries then start at row 1.
                myLabels[0].ActivePossible = false;
                myLabels[0].Text = title;
                myLabels[0].TextAlign = CppTextAlign.MiddleCenter;
                myLabels[0].Border = BorderStyle.BorderAll;

                myPanels[0].ActivePossible = false;
                myPanels[0].Enabled = false;

                myPanels[0].Visible = true;
                offset = 1;
                currentIndex = 1;
            }
            else
            {
                // Restores row 0 as a normal entry row, since an earlier layout may have made it
                // the title.
                myLabels[0].Border = BorderStyle.BorderNone;
                myPanels[0].ActivePossible = true;
                myPanels[0].Enabled = true;
                currentIndex = 0;
            }
            for (int i = 0; i < noOfItems; i++)
            {
                int dataI = i + start;
                int buttonI = i + offset;
                myLabels[buttonI].Text = contents.SelectionNames[dataI];
                myPanels[buttonI].Visible = true;
                if (contents.SubMenuIndication != null && contents.SubMenuIndication[dataI])
                {
                    myButtons[buttonI].Visible = true;
                    myButtons[buttonI].BringToFront();
                }
                else
                {
                    myButtons[buttonI].Visible = false;
                }
            }
            // When scrolling, the first and last rows stay visible as empty rows that carry the
            // arrow buttons.
            if (scroll)
            {
                myButtons[bottom].Visible = false;
                myLabels[bottom].Text = "";
                myPanels[bottom].Visible = true;
                myButtons[top].Visible = false;
                myLabels[top].Text = "";
                myPanels[top].Visible = true;
            }
            else
            {
                // Hides the rows past the last entry; the loop above made all earlier rows
                // visible.
                for (int i = noOfItems + offset; i < myLabels.Length; i++)
                {
                    myPanels[i].Visible = false;
                }
            }
            if (mark)
            {
                // The marker sits 6 pixels from the left edge and 5 pixels below the top of the
                // prior choice's row (9 / 2 + 1).
                priorMarking.Location = new Point(6, myPanels[markIndex].Location.Y + priorMarking.Height / 2 + 1);
                priorMarking.Visible = true;
                priorMarking.BringToFront();
            }
            else
            {
                priorMarking.Visible = false;
            }
        }
        /// <summary>
        /// Image-list counterpart of fillDropDownList, with the same window and title logic. Rows
        /// get images and blank labels, and the arrow rows also hide their image buttons. Image
        /// buttons are not cleared here, since PopulateImageList has just made them visible.
        /// </summary>
        private void fillDropDownImageList()
        {
            offset = (scroll ? 1 : 0);
            if (!scroll && TitleRow)
            {
                myLabels[0].ActivePossible = false;
                myLabels[0].Text = title;
                myLabels[0].TextAlign = CppTextAlign.MiddleCenter;
                myLabels[0].Border = BorderStyle.BorderAll;

                myPanels[0].ActivePossible = false;
                myPanels[0].Enabled = false;

                myPanels[0].Visible = true;
                offset = 1;
                currentIndex = 1;
            }
            else
            {
                myLabels[0].Border = BorderStyle.BorderNone;
                myPanels[0].ActivePossible = true;
                myPanels[0].Enabled = true;
                currentIndex = 0;
            }
            for (int i = 0; i < noOfItems; i++)
            {
                int dataI = i + start;
                int buttonI = i + offset;
                myLabels[buttonI].Text = "";
                myImageButtons[buttonI].ImageName = contents.SelectionImages[dataI];
                myPanels[buttonI].Visible = true;
                if (contents.SubMenuIndication != null && contents.SubMenuIndication[dataI])
                {
                    myButtons[buttonI].Visible = true;
                    myButtons[buttonI].BringToFront();
                }
                else
                {
                    myButtons[buttonI].Visible = false;
                }
            }
            if (scroll)
            {
                myImageButtons[bottom].Visible = false;
                myButtons[bottom].Visible = false;
                myLabels[bottom].Text = "";
                myPanels[bottom].Visible = true;
                myImageButtons[top].Visible = false;
                myButtons[top].Visible = false;
                myLabels[top].Text = "";
                myPanels[top].Visible = true;
            }
            else
            {
                for (int i = noOfItems + offset; i < myLabels.Length; i++)
                {
                    myPanels[i].Visible = false;
                }
            }
            if (mark)
            {
                priorMarking.Location = new Point(6, myPanels[markIndex].Location.Y + priorMarking.Height / 2 + 1);
                priorMarking.Visible = true;
                priorMarking.BringToFront();
            }
            else
            {
                priorMarking.Visible = false;
            }
        }

        /// <summary>
        /// Works out where the prior choice would be drawn and whether it is in view. When
        /// scrolling, row 1 holds entry start, so start 14 and prior 20 give row 7. Otherwise the
        /// row is the entry index, plus one with a title row. scroll, noOfItems and priorIndex must
        /// be set before the call.
        /// </summary>
        private bool MarkVisible(int start)
        {
            markIndex = (scroll ? 1 + priorIndex - start : priorIndex + (TitleRow ? 1 : 0));
            mark = priorIndex >= 0 && (priorIndex >= start && priorIndex < start + noOfItems);
            return mark;
        }
        /// <summary>
        /// Moves the window by one entry, staying between 0 and totalLength - noOfItems, and
        /// redraws. After an arrow click, a window that moved shifts focus one row the other way so
        /// it stays on the same entry. A window already at its end moves focus one row toward the
        /// arrow instead. Either way, focus stays within rows 1 to noOfItems.
        /// </summary>
        private void ScrollOnce(bool click, bool up)
        {
            int before = start;
            if (up)
            {
                start = (start >= 1) ? start - 1 : start;
            }
            else
            {
                start++;
                start = ((start + noOfItems) > totalLength) ? totalLength - noOfItems : start;
            }
            MarkVisible(start);
            // Redraws with the filler that matches the list type.
            if (contents.dropDownType == DropDownType.ImageOnly)
            {
                fillDropDownImageList();
            }
            else
            {
                fillDropDownList();
            }
            if (click)
            {
                if (start != before)
                {
                    if (up)
                    {
                        // For example, with focus on row 5, an up-arrow click that moves the
                        // window shifts the entries down a row, so focus goes to row 6.
                        activeIndex = (activeIndex < noOfItems) ? activeIndex + 1 : noOfItems;
                    }
                    else
                    {
                        activeIndex = (activeIndex > 1) ? activeIndex - 1 : 1;
                    }
                }
                else
                {
                    if (up)
                    {
                        activeIndex = (activeIndex > 1) ? activeIndex - 1 : 1;
                    }
                    else
                    {
                        activeIndex = (activeIndex < noOfItems) ? activeIndex + 1 : noOfItems;
                    }
                }
                myPanels[activeIndex].IsActive = true;
            }
        }

        /// <summary>
        /// Clicks on a row's children forward to paramPanel_Click with their row panel as sender,
        /// so every part of a row acts as the row.
        /// </summary>
        private void paramImageButton_Click(object sender, System.EventArgs e)
        {
            paramPanel_Click(((CppControl)sender).Parent, e);
        }

        private void paramLabel_Click(object sender, System.EventArgs e)
        {
            paramPanel_Click(((CppControl)sender).Parent, e);
        }

        /// <summary>
        /// Submenu and arrow buttons also end up here, so an arrow click reaches paramPanel_Click
        /// as a click on row top or bottom.
        /// </summary>
        private void paramButton_Click(object sender, System.EventArgs e)
        {
            paramPanel_Click(((CppControl)sender).Parent, e);
        }

        private void scrollButton_Click(object sender, System.EventArgs e)
        {
            paramPanel_Click(((CppControl)sender).Parent, e);
        }

        /// <summary>
        /// Finds the clicked row by its position in CppControls. On a scrolling list, the first and
        /// last rows scroll and return, leaving the list open. Any other row becomes the selection
        /// and the focus, and Closing is raised with true. A sender not found in CppControls still
        /// raises Closing with true and leaves the selection unchanged.
        /// </summary>
        private void paramPanel_Click(object sender, System.EventArgs e)
        {
            int count = CppControls.Count;
            for (int i = 0; i < count; i++)
            {
                if (sender == CppControls[i])
                {
                    if (scroll && i == top)
                    {
                        ScrollOnce(true, true);
                        return;
                    }
                    else if (scroll && i == bottom)
                    {
                        ScrollOnce(true, false);
                        return;
                    }
                    else
                    {
                        // Row minus offset gives the entry counted from start, which the Selected
                        // properties read back.
                        currentIndex = i - offset;
                        ((CppControl)sender).IsActive = true;
                    }
                    break;
                }
            }
            if (closingHandler != null)
            {
                closingHandler(true);
            }
        }

        private void priorMarking_Click(object sender, System.EventArgs e)
        {
            Cancel();
        }

        /// <summary>
        /// Closes without a choice by raising Closing with false; nothing happens when no handler
        /// is attached.
        /// </summary>
        public void Cancel()
        {
            if (closingHandler != null)
            {
                closingHandler(false);
            }
        }
        /// <summary>
        /// Key handling for non-scrolling lists. Left cancels. Right on a row whose entry has a
        /// submenu acts as a click on that row, so the list closes with a choice. This handler does
        /// nothing for Up and Down.
        /// </summary>
        private void tmpLabel_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            switch (e.KeyData)
            {
                case Keys.Left:
                    Cancel();
                    break;
                case Keys.Right:
                    {
                        int count = CppControls.Count;
                        for (int i = 0; i < count; i++)
                        {
                            if (sender == CppControls[i])
                            {
                                // Maps the row index found in CppControls to its entry and
                                // looks up that entry's submenu flag.
                                if (contents.SubMenuIndication != null && contents.SubMenuIndication[i - offset + start])
                                {
                                    paramPanel_Click(sender, null);
                                }
                                break;
                            }
                        }
                        break;
                    }
                case Keys.Up:
                case Keys.Down:
                default:
                    break;
            }
        }
        /// <summary>
        /// Key handling for scrolling lists. Left and Right behave as in tmpLabel_KeyDown, except
        /// that Right ignores the arrow rows. Down and Up move focus within rows 1 to noOfItems; at
        /// either end, focus stays on the end row and the window scrolls by one entry instead.
        /// </summary>
        private void scroll_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            switch (e.KeyData)
            {
                case Keys.Left:
                    Cancel();
                    break;
                case Keys.Right:
                    {
                        int count = CppControls.Count;
                        for (int i = 0; i < count; i++)
                        {
                            if (sender == CppControls[i])
                            {
                                // The row bounds stop the arrow rows, which hold no entry, from
                                // being mapped to one.
                                if (i > top && i < bottom && contents.SubMenuIndication != null && contents.SubMenuIndication[i - offset + start])
                                {
                                    paramPanel_Click(sender, null);
                                }
                                break;
                            }
                        }
                        break;
                    }
                // For example, with 14 entries shown, Down on row 14 keeps focus on row 14 and
                // scrolls, so the next entry moves into that row.
                case Keys.Down:
                    if (activeIndex < noOfItems)
                    {
                        activeIndex++;
                    }
                    else
                    {
                        activeIndex = noOfItems;
                        ScrollOnce(false, false);
                    }
                    myPanels[activeIndex].IsActive = true;
                    break;
                case Keys.Up:
                    if (activeIndex > 1)
                    {
                        activeIndex--;
                    }
                    else
                    {
                        activeIndex = 1;
                        ScrollOnce(false, true);
                    }
                    myPanels[activeIndex].IsActive = true;
                    break;
                default:
                    break;
            }
        }
    }
}
