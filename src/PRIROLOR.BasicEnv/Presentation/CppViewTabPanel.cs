/*
 * Draws a single-row tab strip of up to ten labelled tabs. The constructor builds a fixed pool of
 * ten panels, each holding one label, plus two image buttons that frame the selected tab.
 * Initialize spreads the first N panels across the strip's width, less one column when a scrollbar
 * is present, hides the rest and selects tab 0. Selection flows through SelectedIndex, which moves
 * the PreferedActive flag and calls UpdateColors to repaint tabs and reposition the frame buttons.
 * Label clicks set IsActive, and label GotActive events set SelectedIndex and raise Selected.
 */
using System;
using System.Drawing;


namespace PRIROLOR.BasicEnv.Presentation
{
    public class CppViewTabPanel : CppCompositeControl
    {
        /// <summary>
        /// Raised from label_GotActive after the selection has been updated; it carries no
        /// arguments.
        /// </summary>
        public delegate void OnSelected();
        public event OnSelected Selected;

        private const int labelHeight = 20;
        /// <summary>
        /// Size of the panel and label pools, built once in the constructor; Initialize can lay out
        /// at most this many tabs.
        /// </summary>
        private const int maxLength = 10;
        /// <summary>
        /// Minus one means no tab is marked; the constructor and Initialize both end by setting it
        /// to 0.
        /// </summary>
        private int currentIndex = -1;
        private const int borderWidth = 1;
        /// <summary>
        /// Width of the frame images; label insets and frame offsets use this value and its half,
        /// 4.
        /// </summary>
        private int tabBorderWidth = 8;
        /// <summary>
        /// Number of tabs laid out by the last Initialize; it stays 0 until then, so loops bounded
        /// by it do nothing.
        /// </summary>
        private int noOfItems;
        private CppLabel[] myLabels;
        private CppPanel[] myPanels;

        private CppButton leftTabBorder;
        private CppButton rightTabBorder;

        private Color myActiveTabBackColor;
        private Color myActiveTabForeColor;
        private bool disposed = false;


        public CppViewTabPanel(CppControl parent)
            : base(parent)
        {
            this.Row = 14;
            this.Column = 0;
            // Row 14 and Column 0 give a strip at x 0, y 280, 240 wide and 20 high.
            this.Bounds = new Rectangle(this.Column * 15, this.Row * labelHeight, 240, labelHeight);
            this.ActivePossible = false;
            leftTabBorder = new CppButton(this);
            leftTabBorder.Size = new Size(this.tabBorderWidth + 1, 20);
            leftTabBorder.Border = BorderStyle.BorderAll;
            this.CppControls.Add(leftTabBorder);
            leftTabBorder.ImageName = "LEFTTABBORDER";

            rightTabBorder = new CppButton(this);
            rightTabBorder.Size = new Size(this.tabBorderWidth, 20);
            this.CppControls.Add(rightTabBorder);
            rightTabBorder.ImageName = "RIGHTTABBORDER";

            myLabels = new CppLabel[CppViewTabPanel.maxLength];
            myPanels = new CppPanel[CppViewTabPanel.maxLength];

            // All ten panel and label pairs are created hidden here, so Initialize only positions,
            // fills and shows them.
            for (int idx = 0; idx < maxLength; ++idx)
            {
                myPanels[idx] = new CppPanel(this);
                this.CppControls.Add(myPanels[idx]);
                myPanels[idx].Visible = false;

                myLabels[idx] = new CppLabel(myPanels[idx]);
                myPanels[idx].CppControls.Add(myLabels[idx]);

                myLabels[idx].TextAlign = CppTextAlign.MiddleCenter;
                myLabels[idx].Click += new EventHandler(label_Click);
                myLabels[idx].Row = this.Row;
                myLabels[idx].Column = this.Column + idx + 1;
                myLabels[idx].ActivePossible = true;
                myLabels[idx].GotActive += new EventHandler(label_GotActive);
            }

            // The frame buttons are brought to the front after the panels so they overlap the
            // selected tab's edges.
            this.BringToFront();
            leftTabBorder.BringToFront();
            rightTabBorder.BringToFront();


            // noOfItems is still 0 here, so UpdateColors paints only label 0 and places the frame
            // around panel 0.
            this.SelectedIndex = 0;
        }

        protected override void Dispose(bool disposing)
        {
            // Repeated Dispose calls return here and do not reach the base class again.
            if (disposed)
                return;

            if (disposing)
            {
                // Detaches both handlers from all ten labels, including ones never shown.
                for (int i = 0; i < myPanels.Length; ++i)
                {
                    myLabels[i].Click -= new EventHandler(label_Click);
                    myLabels[i].GotActive -= new EventHandler(label_GotActive);
                }
            }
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
                base.Font = value;
                // Applies the font to all ten labels, hidden ones too, so tabs shown by a later
                // Initialize already use it.
                for (int idx = 0; idx < CppViewTabPanel.maxLength; ++idx)
                {
                    myLabels[idx].Font = value;
                }
            }
        }

        public override String ImageScheme
        {
            get
            {
                return base.ImageScheme;
            }
            set
            {
                base.ImageScheme = value;
                leftTabBorder.ImageScheme = value;
                rightTabBorder.ImageScheme = value;
            }
        }

        public void Initialize(string[] labels, bool scrollbarPresent)
        {
            // A null array leaves layout, visibility and selection unchanged.
            if (labels == null) return;
            // The loop indexes the fixed pools and divides by this count, so labels.Length must be
            // between 1 and maxLength.
            noOfItems = labels.Length;
            // With a single tab the whole strip is hidden.
            this.Visible = (noOfItems > 1);
            int scrollbarWidth = 0;
            if (scrollbarPresent == true)
            {
                scrollbarWidth += CppControlStyle.ColumnWidth;
            }
            // With width 240, no scrollbar and 7 labels, panelWidth is 34, so panels sit at x 0,
            // 34, and so on up to 204.
            int panelWidth = (this.Width - scrollbarWidth) / noOfItems;
            for (int idx = 0; idx < noOfItems; ++idx)
            {
                myPanels[idx].Location = new Point(idx * panelWidth, 0);
                if (idx == noOfItems - 1)
                    panelWidth = this.Width - scrollbarWidth - myPanels[idx].Location.X;
                myPanels[idx].Size = new Size(panelWidth, labelHeight);
                myPanels[idx].Visible = true;
                // Labels are inset to leave room for the frame images; with 80-wide panels the
                // first label is 66 wide at x 9, middle ones 70 at x 5, the last 67 at x 4. A
                // single tab takes this first branch.
                if (idx == 0)
                {
                    myLabels[idx].Location = new Point(tabBorderWidth + 1, 2);
                    myLabels[idx].Size = new Size(myPanels[idx].Width - (3 * tabBorderWidth / 2 + 4) + 2, 16);
                }
                else if (idx == noOfItems - 1)
                {
                    myLabels[idx].Location = new Point(tabBorderWidth / 2, 2);
                    myLabels[idx].Size = new Size(myPanels[idx].Width - (3 * tabBorderWidth / 2 + 4) + 3, 16);
                }
                else
                {
                    myLabels[idx].Location = new Point(tabBorderWidth / 2 + 1, 2);
                    myLabels[idx].Size = new Size(myPanels[idx].Width - (tabBorderWidth + 4) + 2, 16);
                }

                myLabels[idx].Text = labels[idx];
                myLabels[idx].PreferedActive = false;
            }

            // Hides panels left visible by an earlier Initialize that had more labels.
            for (int idx = noOfItems; idx < CppViewTabPanel.maxLength; ++idx)
            {
                myPanels[idx].Visible = false;
            }

            // All shown labels were just cleared of PreferedActive, so resetting to -1 makes the
            // setter skip its clearing step.
            currentIndex = -1;
            this.SelectedIndex = 0;
        }

        public int SelectedIndex
        {
            get
            {
                return currentIndex;
            }
            set
            {
                // The old tab loses its flag before currentIndex changes, and UpdateColors must
                // run after the assignment because it reads SelectedIndex. The value must lie in 0
                // to 9.
                if (currentIndex != -1)
                    myLabels[currentIndex].PreferedActive = false;
                currentIndex = value;
                UpdateColors();
                myLabels[currentIndex].PreferedActive = true;
            }
        }

        /// <summary>
        /// Returns the selected tab's label, not its panel.
        /// </summary>
        public CppControl SelectedControl
        {
            get
            {
                return myLabels[currentIndex];
            }
        }

        #region Event Handlers

        private void label_Click(object sender, EventArgs e)
        {
            // Only the pooled labels are subscribed, so the sender is always one of them.
            CppLabel label = sender as CppLabel;

            if (!label.IsActive)
                label.IsActive = true;
        }

        private void label_GotActive(object sender, EventArgs e)
        {
            // Finds the sender among the shown tabs, selects it and clears PreferedActive on every
            // other shown tab.
            for (int idx = 0; idx < this.noOfItems; ++idx)
            {
                if ((CppLabel)sender == myLabels[idx])
                {
                    this.SelectedIndex = idx;
                    myLabels[idx].PreferedActive = true;
                }
                else
                {
                    myLabels[idx].PreferedActive = false;
                }
            }

            // Raised even when the sender is not among the first noOfItems labels.
            if (Selected != null)
            {
                Selected();
            }

        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Resets every shown tab to the strip's colors, then paints the selected one with the
        /// active colors and moves the frame buttons to its edges.
        /// </summary>
        private void UpdateColors()
        {
            for (int idx = 0; idx < this.noOfItems; ++idx)
            {
                myLabels[idx].BackColor = this.BackColor;
                myLabels[idx].ForeColor = this.ForeColor;
                myPanels[idx].BackColor = this.BackColor;
                myPanels[idx].ForeColor = this.ForeColor;
            }

            myLabels[this.SelectedIndex].BackColor = myActiveTabBackColor;
            myLabels[this.SelectedIndex].ForeColor = myActiveTabForeColor;
            myPanels[this.SelectedIndex].BackColor = myActiveTabBackColor;
            myPanels[this.SelectedIndex].ForeColor = myActiveTabForeColor;


            this.leftTabBorder.BackColor = myActiveTabBackColor;
            leftTabBorder.BorderColor = this.BackColor;
            this.rightTabBorder.BackColor = myActiveTabBackColor;

            // The first tab's frame sits one pixel left of its panel; other tabs overlap the
            // neighbour by half a frame, for example x 75 for a panel at 80.
            if (this.SelectedIndex == 0)
                leftTabBorder.Location = new Point(myPanels[this.SelectedIndex].Location.X - 1, 0);
            else
                leftTabBorder.Location = new Point(myPanels[this.SelectedIndex].Location.X - tabBorderWidth / 2 - 1, 0);

            // For the last tab the right frame ends flush with the panel: with 3 tabs of 80, x is
            // 160 + 80 - 8 = 232. Otherwise, for the middle tab, x is 80 + 80 - 5 = 155.
            if (this.SelectedIndex == this.noOfItems - 1)
                rightTabBorder.Location = new Point(myPanels[this.SelectedIndex].Location.X + myPanels[this.SelectedIndex].Width - tabBorderWidth, 0);
            else
                rightTabBorder.Location = new Point(myPanels[this.SelectedIndex].Location.X + myPanels[this.SelectedIndex].Width - tabBorderWidth / 2 - 1, 0);
        }
        #endregion

        #region Properties

        public Color ActiveTabBackColor
        {
            get
            {
                return myActiveTabBackColor;
            }
            set
            {
                // Changing either active color repaints immediately.
                myActiveTabBackColor = value;
                UpdateColors();
            }
        }

        public Color ActiveTabForeColor
        {
            get
            {
                return myActiveTabForeColor;
            }
            set
            {
                myActiveTabForeColor = value;
                UpdateColors();
            }
        }

        public override int ActiveElementWidth
        {
            get { return base.ActiveElementWidth; }
            set
            {
                base.ActiveElementWidth = value;
                // Applies to all ten labels, whether shown or not.
                foreach (CppLabel label in myLabels)
                    label.ActiveElementWidth = value;
            }
        }

        public override Color ActiveElementColor
        {
            get { return base.ActiveElementColor; }
            set
            {
                base.ActiveElementColor = value;
                foreach (CppLabel label in myLabels)
                    label.ActiveElementColor = value;
            }
        }
        #endregion
    }

}
