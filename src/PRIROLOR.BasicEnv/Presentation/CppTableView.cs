/*
 * Lays out and fills a text table of spectral lines inside a CppColumnLabel hosted by this
 * composite control, with one header CppLabel per column and a cursor button drawn on the label.
 * EnterTableView reads the line count, low offset and frequency names from a CppSpectrumView. It
 * then decides whether the rows fit, fold into a second pair of columns (wrap) or scroll, builds
 * the headers and hands the layout to the label. ExitTableView writes the cursor's frequency back
 * to the spectrum and removes the headers. Between the two, most Set... methods do nothing unless
 * ActiveTablePage is true; they turn value, status-code and status-icon arrays into
 * newline-separated column strings and push them to the label under a lock on this instance.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Globalization;
using System.Threading;



namespace PRIROLOR.BasicEnv.Presentation
{
    
	#region CppTableView

	/// <summary>
	/// Provides CppMan programmers with tables for general information (module name, TSN, ...) , with a
	/// scrollable table or with a spectrum i.e. scrollable table in combination with a graph.
	/// CppTableView can only be used from within the CppManager framework.
	/// </summary>
	public class CppTableView : CppCompositeControl
	{
		#region Fields

		/// <summary>
		/// Header labels created by EnterTableView, one per column in column order. ExitTableView
		/// and SetColTexts index it by position, so it must hold at least noOfColumns entries while
		/// a table is shown.
		/// </summary>
		private ArrayList tableHeads;
        /// <summary>
        /// Child of scrollLabel rather than of this control. It stays hidden until EnterTableView
        /// has initialized the label and is hidden again by ExitTableView.
        /// </summary>
        private CppButton activeCursorButton;
        /// <summary>
        /// Renders the whole table. Every column text and status icon set in this class goes
        /// through it, and it supplies the scroll Offset and Cursor read back by the setters.
        /// </summary>
        private CppColumnLabel scrollLabel;
        /// <summary>
        /// Set by EnterTableView and cleared by ExitTableView. The setters dereference it, so they
        /// require EnterTableView to have run first.
        /// </summary>
        private CppSpectrumView spectrum;
		
		#endregion

		#region Properties
		
		/// <summary>Active means the cursor can be moved either up or down.</summary>
		public bool ActiveTablePage
		{
			// EnterTableView does not set this flag. A caller must set it to true before
			// ResetTableValues, SetRowTexts, SetTableStatusCodes, SetTableStatusIcons or
			// SetTableValues have any effect; ExitTableView sets it back to false.
			get {return active;}
			set {active = value;}
		}

		/// <summary>CppButton for the active cursor.</summary>
		public CppButton ActiveCursor
		{
			get {return activeCursorButton;}
		}

		/// <summary>
		/// The stored array is the one passed in. Index 0 applies to parameter 1 and index 1 to
		/// parameter 2, and both entries are read, so it needs at least two elements.
		/// </summary>
		public int[] Decimals
		{
			get {return decimals;}
			set
			{
				decimals = value;
				// Rebuilds the fixed-point format strings used by SetTableValues, e.g. decimals
				// {1, 3} gives "f1" and "f3".
				format[0] = "f" + decimals[0].ToString();
				format[1] = "f" + decimals[1].ToString();
			}
		}

		public CppColumnLabel ScrollLabel
		{
			get {return scrollLabel;}
		}

		public System.Collections.ArrayList TableHeads
		{
			get {return tableHeads;}
		}

		/// <summary>
		/// The getter returns the internal array itself, so writing to an element changes the unit
		/// text used by SetTableValues directly.
		/// </summary>
		public string[] UnitString
		{
			get
			{
				unitString[0].Trim();
				unitString[1].Trim();
				return unitString;
			}
			set
			{
				// Only the first two entries of the given array are read and trimmed; the array
				// must have at least two elements.
				unitString[0] = value[0].Trim().TrimEnd(' ');
				unitString[1] = value[1].Trim().TrimEnd(' ');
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
				// Forwards the color to the cursor button and the scroll label. Header labels copy
				// the colors only when EnterTableView creates them, so later changes do not reach
				// headers that already exist.
				activeCursorButton.BackColor = BackColor;
				scrollLabel.BackColor = value;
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
				activeCursorButton.ForeColor = ForeColor;
				scrollLabel.ForeColor = value;
			}
		}

		public override string ImageScheme
		{
			get
			{
				return base.ImageScheme;
			}
			set
			{
				base.ImageScheme = value;
                // Keeps the cursor button and the scroll label on the same image scheme as this
                // control.
                activeCursorButton.ImageScheme = value;
				scrollLabel.ImageScheme = value;
			}
		}

        #endregion

        #region Enums

        ///<summary>Display format of the Table- oder SpectrumView.</summary>
        public enum SpectrumTableType
        {
            ///<summary>Only the headings are shown.</summary>
            noColumns = 0,
            ///<summary>Two columns without status codes.</summary>
            twoWithoutStatus = 1,
            ///<summary>One column without status codes.</summary>
            oneWithoutStatus = 2,
            ///<summary>Two columns with status codes.</summary>
            twoWithStatusIcons = 3,
            ///<summary>One column with status codes.</summary>
            oneWithStatusIcons = 4,
            ///<summary>Similar as "oneWithStatusIcons" but including status values like 0x0001 etc.</summary>
            oneWithStatusCodes = 5
        }

        #endregion

        /// <summary>
        /// Height of the header row. It is subtracted from the label height both for maxRow and for
        /// the height passed to DefineColumns.
        /// </summary>
        private int lineHeight = CppControlStyle.LineHeight;
		/// <summary>
		/// Number of value rows that fit under the header row; computed once in the constructor.
		/// </summary>
		private int maxRow;
		/// <summary>
		/// Used only as the initial capacity of tableHeads.
		/// </summary>
		private int maxCol = 4;
		/// <summary>
		/// Header columns in use. It equals colTexts.Length, doubled when wrap is on.
		/// </summary>
		private int noOfColumns;
		/// <summary>
		/// Highest parameter number accepted by ResetTableValues and SetTableValues (1 or 2).
		/// </summary>
		private int noOfParameters;
		/// <summary>
		/// Visible rows: noOfValues when all lines fit, otherwise maxRow.
		/// </summary>
		private int noOfRows;
		/// <summary>
		/// Number of spectral lines in the table.
		/// </summary>
		private int noOfValues;
		/// <summary>
		/// Index of the first shown line inside full-range arrays.
		/// </summary>
		private int lowOffset;
		/// <summary>
		/// Height of one table row in pixels.
		/// </summary>
		private int textHeight = 15;
		private int totalHeight = 280;

		/// <summary>
		/// See ActiveTablePage.
		/// </summary>
		private bool active;
		/// <summary>
		/// True when the lines neither fit nor can be folded; EnterTableView then returns the label
		/// as IScrollable.
		/// </summary>
		private bool scroll;
		/// <summary>
		/// True when a single-value table is folded into two side-by-side halves. Columns 0 and 2
		/// then hold names, columns 1 and 3 hold values, and the first half gets noOfRows lines
		/// while the second half gets the rest.
		/// </summary>
		private bool wrap;

		private int[] decimals = new int[2];
		private string[] format = new string[2];
		private string[] unitString = new string[2];
		/// <summary>
		/// Frequency names from the spectrum, with '.' replaced by the current decimal separator;
		/// indexed by line number.
		/// </summary>
		private string[] rowTexts;

        /// <summary>
        /// Captured in EnterTableView and used by SetTableValues for number formatting.
        /// </summary>
        CultureInfo cultureInfo;

		private SpectrumTableType tableType;
		private bool disposed;

		#region Constructor

		public CppTableView(CppControl parent)
			: base(parent)
		{
			// Fixed size of 240 by totalHeight pixels; the header and column positions in
			// EnterTableView are fitted to this width.
			this.Size = new System.Drawing.Size(240, totalHeight);

			this.unitString[0] = "dB";
			this.unitString[1] = "dB";

			this.tableHeads = new ArrayList(maxCol);

            this.scrollLabel= new CppColumnLabel(this);
            this.CppControls.Add(this.scrollLabel);
            this.scrollLabel.ActivePossible = true;
            this.scrollLabel.Bounds = new Rectangle(0, 0, 240, this.totalHeight);
            this.scrollLabel.Column = 1;
            this.scrollLabel.Row = 2;
            this.scrollLabel.TextAlign = CppTextAlign.MiddleCenter;

            // Integer division, e.g. if the style line height were 20: (280 - 20) / 15 = 17 rows.
            this.maxRow = (this.scrollLabel.Height - this.lineHeight) / this.textHeight;

            // This button is later handed to scrollLabel.Initialize, which uses it as the row
            // cursor.
            this.activeCursorButton = new CppButton(this.scrollLabel);
            this.activeCursorButton.Width = 7;
            this.activeCursorButton.Height = 12;
            this.activeCursorButton.ImageAlign = CppTextAlign.MiddleRight;
            this.activeCursorButton.ImageName = "SUBMENU";
            this.activeCursorButton.Visible = false;
            this.scrollLabel.CppControls.Add(this.activeCursorButton);

			// Both parameters default to two decimals, i.e. the format "f2".
			this.decimals[0] = 2;
			this.decimals[1] = 2;
			this.format[0] = "f" + decimals[0].ToString();
			this.format[1] = "f" + decimals[1].ToString();
		}

		#endregion

		#region Dispose

		protected override void Dispose(bool disposing)
		{
			// The flag makes repeated Dispose calls no-ops; it is set inside the lock before the
			// base class releases resources.
			if (disposed)
				return;

			lock (this)
			{
				this.disposed = true;

				// Release the managed/unmanaged resources owned by us.
				base.Dispose(disposing);
			}
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Uses the specified strings (colTexts) as row headings, producing a table of ColumnLabels.
		/// The table is scrolled by moving the active cursor up or down. LowOffset is the first
		/// frequency to be shown, as in spectrum's doubleBuffer[lowOffset+1] etc.
		/// </summary>
		public IScrollable EnterTableView(SpectrumTableType type, string[] colTexts, CppSpectrumView spectrum)
		{
            // The culture of the calling thread supplies the decimal separator for row names here
            // and the number format for SetTableValues later.
            this.cultureInfo = Thread.CurrentThread.CurrentCulture;
            char decimalSep = this.cultureInfo.NumberFormat.NumberDecimalSeparator[0];

			// At least two column texts are required (a name column plus a value column),
			// otherwise the method falls through to the ArgumentException at its end.
			if (colTexts != null && colTexts.Length > 1)
			{
				this.spectrum = spectrum;
				this.tableType = type;
				lowOffset = spectrum.LowOffset;
				noOfValues = spectrum.NoSpectralLines;
				noOfRows = maxRow;
				noOfColumns = colTexts.Length;
				scroll = false;
				wrap   = false;

				// Example with maxRow 17: 12 lines fit, so noOfRows is 12. With 30 lines in a
				// single-value type, 15 + 0 = 15 halves fit, so wrap is set, columns double from 2
				// to 4, and noOfRows stays 17 (17 left, 13 right). With 40 lines, or with any
				// two-value type, scroll is set instead.
				if (noOfValues <= maxRow)
					noOfRows = noOfValues;
				else
					switch (tableType)
					{
						case SpectrumTableType.oneWithoutStatus :
						case SpectrumTableType.oneWithStatusIcons:
							if ((noOfValues / 2 + noOfValues % 2) <= maxRow)
							{wrap = true; noOfColumns *= 2;}
							else 
								scroll = true;
							break;
						default:
							scroll = true;
							break;
					}

				rowTexts = spectrum.FrequencyNames();
				int noOfTexts = rowTexts.Length;
				for (int countTexts = 0; countTexts < noOfTexts; countTexts++)
				{
					// Only the first character of the culture's separator is used.
					rowTexts[countTexts] = rowTexts[countTexts].Replace('.', decimalSep);
                    if ((tableType == SpectrumTableType.oneWithStatusIcons) && wrap)
                    {
                        // In a wrapped status-icon table the first space of each name is removed
                        // to save width. Each name must then contain a space, since IndexOf
                        // returning -1 makes Substring throw ArgumentOutOfRangeException.
                        int spacePos = rowTexts[countTexts].IndexOf(' ');
                        rowTexts[countTexts] = rowTexts[countTexts].Substring(0, spacePos) + rowTexts[countTexts].Substring(spacePos + 1, rowTexts[countTexts].Length - spacePos - 1);
                    }
				}

				// ColumnLabel "smileyImageName" and "noOfParameters" of LabelView ->
				switch (tableType)
				{
					// Sets how many parameter numbers the value setters accept and which small
					// status images the label draws. The types without status null the neutral and
					// unhappy images but leave the exclude image as it was; noColumns has no case
					// and keeps the previous values.
					case SpectrumTableType.twoWithoutStatus:
						noOfParameters = 2;

                        this.scrollLabel.SmileyNeutralImageName = null;
                        this.scrollLabel.SmileyUnhappyImageName = null;
						break;

					case SpectrumTableType.oneWithoutStatus:
						noOfParameters = 1;

                        this.scrollLabel.SmileyNeutralImageName = null;
                        this.scrollLabel.SmileyUnhappyImageName = null;
						break;

					case SpectrumTableType.twoWithStatusIcons:
						noOfParameters = 2;

                        this.scrollLabel.SmileyNeutralImageName = "SMILEY_NEUTRALSMALL";
                        this.scrollLabel.SmileyUnhappyImageName = "SMILEY_UNHAPPYSMALL";
                        this.scrollLabel.SmileyExcludeImageName = "SMILEY_EXCLUDESMALL";
						break;

					case SpectrumTableType.oneWithStatusIcons:
						noOfParameters = 1;

                        this.scrollLabel.SmileyNeutralImageName = "SMILEY_NEUTRALSMALL";
                        this.scrollLabel.SmileyUnhappyImageName = "SMILEY_UNHAPPYSMALL";
                        this.scrollLabel.SmileyExcludeImageName = "SMILEY_EXCLUDESMALL";
						break;

					case SpectrumTableType.oneWithStatusCodes:
						noOfParameters = 2;

                        this.scrollLabel.SmileyNeutralImageName = "SMILEY_NEUTRALSMALL";
                        this.scrollLabel.SmileyUnhappyImageName = "SMILEY_UNHAPPYSMALL";
                        this.scrollLabel.SmileyExcludeImageName = "SMILEY_EXCLUDESMALL";
						break;
				}

				lock(this) 
				{
					for (int colCount = 0; colCount < this.noOfColumns; colCount++)
					{
                        CppLabel headLabel = new CppLabel(this.scrollLabel);

                        this.scrollLabel.CppControls.Add(headLabel);
                        headLabel.BackColor = this.BackColor;
                        headLabel.ForeColor = this.ForeColor;
                        headLabel.ActiveElementColor = this.ActiveElementColor;
                        headLabel.ActiveElementWidth = 1;
                        // Column 0 (row names) can never become active. When wrapped, only column
                        // 1 can, so the right-hand name and value columns cannot; otherwise every
                        // value column can. Column 2 of oneWithStatusCodes is turned off again
                        // further below.
                        headLabel.ActivePossible = ((colCount == 0) || (wrap && colCount != 1)) ? false : true;
                        headLabel.TextAlign = CppTextAlign.MiddleRight;
                        headLabel.Column = colCount;
                        headLabel.Row = 1;

						switch (tableType)
						{
							case SpectrumTableType.twoWithoutStatus:
							case SpectrumTableType.twoWithStatusIcons:
								switch (colCount)
								{
									case 0:
                                        // Pixel positions are fixed for the 240-pixel-wide
                                        // control. A colCount not listed in a case leaves that
                                        // header's bounds unset here.
                                        headLabel.Bounds = new Rectangle(0, 0, 54, this.lineHeight);
										break;

									case 1:
                                        headLabel.Bounds = new Rectangle(65, 0, 68, this.lineHeight);
										break;

									case 2:
                                        headLabel.Bounds = new Rectangle(133, 0, 68, this.lineHeight);
										break;
								}
								break;

							case SpectrumTableType.oneWithoutStatus:
							case SpectrumTableType.oneWithStatusIcons:
                                if (wrap)
                                {
                                    switch (colCount)
                                    {
                                        case 0:
                                            headLabel.Bounds = new Rectangle(0, 0, 53, this.lineHeight);
                                            break;

                                        case 1:
                                            headLabel.Bounds = new Rectangle(53, 0, 68, this.lineHeight);
                                            break;

                                        case 2:
                                            // Wrapped layout: name, value, name, value across 240
                                            // pixels, with the third column starting at 121 and
                                            // the fourth at 172.
                                            headLabel.Bounds = new Rectangle(121, 0, 53, this.lineHeight);
                                            break;

                                        case 3:
                                            headLabel.Bounds = new Rectangle(172, 0, 68, this.lineHeight);
                                            break;

                                        default:
                                            break;
                                    }
                                }
                                else
                                {
                                    switch (colCount)
								{
									case 0:
                                            headLabel.Bounds = new Rectangle(0, 0, 54, this.lineHeight);
										break;

									case 1:
                                            headLabel.Bounds = new Rectangle(66, 0, 68, this.lineHeight);
										break;
								}
                                }
								break;

							case SpectrumTableType.oneWithStatusCodes:
                                switch (colCount)
                                {
                                    case 0:
                                        headLabel.Bounds = new Rectangle(0 , 0, 54, this.lineHeight);
                                        break;

                                    case 1:
                                        headLabel.Bounds = new Rectangle(54, 0, 68, this.lineHeight);
                                        break;

                                    case 2:
                                        headLabel.ActivePossible = false;
                                        // The wide, left-aligned third column holds the letter
                                        // strings built by statusCodes.
                                        headLabel.Bounds = new Rectangle(130, 0, 106, this.lineHeight);
                                        headLabel.TextAlign = CppTextAlign.MiddleLeft;
                                        break;
                                }
								break;

                            default:
                                // noColumns spreads the headers in 60-pixel steps.
                                headLabel.Bounds = new Rectangle(colCount * 60, 0, 60, this.lineHeight);
                                break;
                        }

                        // When wrapped the two texts repeat: columns 0, 1, 2, 3 get colTexts[0],
                        // [1], [0], [1]. Otherwise colTexts needs one entry per column.
                        headLabel.Text = wrap ? colTexts[colCount % 2] : colTexts[colCount];
                        this.tableHeads.Add(headLabel);
					}
					
					// Info for "dynamic" headers and for colors
                    this.scrollLabel.DefineColumns((int)tableType, this.noOfColumns, this.totalHeight - this.lineHeight, this.wrap);
                }

				// Info for "dynamic" row texts and other attributes of colLabel.
                this.scrollLabel.Initialize(activeCursorButton, scroll, wrap, noOfRows, noOfValues, spectrum.Cursor);

				// The button is shown only after DefineColumns and Initialize have given the label
				// its column layout and row data.
				this.activeCursorButton.Visible = true;

				// Callers get something to scroll only when scroll is set; a table that fits or
				// wraps returns null.
				return scroll ? scrollLabel : null;
			}
			throw new ArgumentException("EnterTableView: Column texts, or number of values.");
		}

		public IScrollable ExitTableView()
		{
			int offset;
			lock(this)
			{
				// The label's cursor is clamped to the last row name, e.g. cursor 30 with 30 names
				// becomes 29. That name, with its localized separator, is written back to the
				// spectrum as the cursor frequency. Requires a prior EnterTableView, since
				// rowTexts and spectrum are used.
				offset = this.scrollLabel.Cursor;
				if (offset >= rowTexts.Length)
					offset = rowTexts.Length - 1;
				this.active = false;
                this.activeCursorButton.Visible = false;
                spectrum.CursorFrequency = this.rowTexts[offset];
                // Zero columns and a null row list reset the label before its headers are removed.
                scrollLabel.DefineColumns(0, 0, 0, false);
                scrollLabel.RowTexts = null;

                // Each header is detached from the label before it is disposed. The list is
                // cleared only after the loop, so it must still hold noOfColumns entries here.
                for (int tableCount = 0; tableCount < noOfColumns; tableCount++)
				{
					CppLabel tableHead = (CppLabel)this.tableHeads[tableCount];
                    this.scrollLabel.CppControls.Remove(tableHead);
					tableHead.Dispose();
					tableHead = null;
				}
				this.rowTexts = null;
				this.spectrum = null;
				this.tableHeads.Clear();
			}
			// Always returns null, so the caller has nothing left to scroll.
			return null;
		}

		/// <summary>Resets the table to dash char strings.</summary>
		public void ResetTableValues(int paramNo)		// paramNo = 1 or 2.
		{
			// If presentation not activated -> NOP
			if (!this.active)
				return;

			// The column text is one newline per visible row, which leaves each row empty. An
			// out-of-range paramNo returns silently here, whereas SetTableValues throws.
			string tableString = null;
			string tableString2 = null;
			if (paramNo < 1 || paramNo > noOfParameters)
				return;

            for (int i = 0; i < noOfRows; i++)
            {
                tableString += "\n";
            }

            // When wrapped, the second half (noOfValues - noOfRows lines) is cleared in value
            // column 3.
            if (wrap)
            {
                for (int i = noOfRows; i < noOfValues; i++)
                {
                    tableString2 += "\n";
                }
            }

            lock (this)
            {
                scrollLabel.SetColumnText(paramNo, tableString);
                if (tableString2 != null)
                    scrollLabel.SetColumnText(3, tableString2);
                // For icon tables, icon set paramNo - 1 is reset, plus set 1 for the wrapped
                // second half. For status-code tables, the letter column 2 is cleared with the
                // same empty lines.
                switch (this.tableType)
                {
                    case SpectrumTableType.twoWithStatusIcons:
                    case SpectrumTableType.oneWithStatusIcons:
                        scrollLabel.ResetStatusIcons(paramNo - 1);
                        if (tableString2 != null)
                            scrollLabel.ResetStatusIcons(1);
                        break;
                    case SpectrumTableType.oneWithStatusCodes:
                        scrollLabel.ResetStatusIcons(paramNo - 1);
                        scrollLabel.SetColumnText(2, tableString);
                        break;
                }
            }
        }

        public void SetColTexts(string[] texts)
        {
            // Does not check ActiveTablePage; it only needs the headers from EnterTableView. texts
            // follows the same layout as colTexts there.
            for (int countCol = 0; countCol < noOfColumns; countCol++)
            {
                CppLabel head = (CppLabel)this.tableHeads[countCol];
                head.Text = (wrap ? texts[countCol % 2] : texts[countCol]);
            }
        }

        public void SetRowTexts()
        {
            // If presentation not activated -> NOP
			if (!this.active)
				return;

            // The label receives the full name list as well as the visible slice built below.
            this.scrollLabel.RowTexts = this.rowTexts;
			string tableString = null;
			string tableString2 = null;
			int offset = wrap ? 0 : scrollLabel.Offset;	

			if (offset >= noOfValues)
				throw new IndexOutOfRangeException("SetRowTexts: Scroll offset out of bounds.");

			for (int i = 0; i < noOfRows; i++)
			{
				tableString += rowTexts[offset + i] + "\n";
			}

			if (wrap)
			{
				for (int i = noOfRows; i < noOfValues; i++)
				{
					tableString2 += rowTexts[i] + "\n";
				}
			}

			lock(this) 
			{
                // Names go to column 0, and when wrapped the second half goes to name column 2.
                scrollLabel.SetColumnText(0, tableString);
				if (tableString2 != null)
                    scrollLabel.SetColumnText(2, tableString2);
			}
		}

        /// <summary>
		/// SetTableStatusCodes shows the special spectrum status values from 0x0001 to 0x001F.
		/// </summary>
		/// <param name="newStatusValues">Array of status values of table cells.</param>
		public void SetTableStatusCodes(int[] newStatusValues)
		{
			// If presentation not activated -> NOP
			if (!this.active)
				return;

		    // If newStatusValues.Length does not match noOfValues -> NOP
			if (!spectrum.DisplayRangeInUse && newStatusValues.Length != noOfValues)
				return;

			// The type check comes after the length check, so a mismatched array returns silently
			// even for the wrong table type.
			if (tableType != SpectrumTableType.oneWithStatusCodes)
				throw new IndexOutOfRangeException("SetTableStatusCodes: Invalid table type.");

            string statusString = "";
			int offset    = scrollLabel.Offset;
            // Shows at most the visible rows, fewer when the spectrum has fewer lines than fit.
            int noOfLines = noOfValues < noOfRows ? noOfValues : noOfRows;

			// The highest index read is offset + lowOffset + noOfLines - 1, e.g. 5 + 3 + 17 - 1 =
			// 24, so the array needs at least 25 entries; otherwise nothing is drawn.
			if (noOfLines + lowOffset + offset - 1 >= newStatusValues.Length)
				return;

			for (int i = 0; i < noOfLines; i++)
            {
                statusString += statusCodes(newStatusValues[offset + i + lowOffset]);
            }

			lock(this) 
			{
                // Column 2 is the wide status column of oneWithStatusCodes.
                scrollLabel.SetColumnText(2, statusString);
			}
		}

        /// <summary>
        /// Walks the 32 bits from least significant upward and appends the letter of each set bit.
        /// Bit 0 adds nothing and bit 31 adds a space, e.g. 0x6 (bits 1 and 2) gives "Em". A value
        /// with no letters gives a single space. Each result ends in a newline, so consecutive
        /// calls form one line per row.
        /// </summary>
        private string statusCodes(int statusValue)
        {
            uint sValue = (uint)statusValue;
            string statusString = "";
            for (int i = 0; i < 32; i++)
            {
                bool hasCode = (1 == (sValue & 0x1));
                if (hasCode)
                {
                    switch (i)
                    {
                        case 0: statusString += ""; break;
                        case 1: statusString += "E"; break;
                        case 2: statusString += "m"; break;
                        case 3: statusString += "M"; break;
                        case 4: statusString += "B"; break;
                        case 5: statusString += "b"; break;
                        case 6: statusString += "U"; break;
                        case 7: statusString += "O"; break;
                        case 8: statusString += "C"; break;
                        case 9: statusString += "c"; break;
                        case 10: statusString += "~"; break;
                        case 11: statusString += "s"; break;
                        case 12: statusString += "*"; break;
                        case 13: statusString += "S"; break;
                        case 14: statusString += "G"; break;
                        case 15: statusString += "H"; break;
                        case 16: statusString += "V"; break;
                        case 17: statusString += "N"; break;
                        case 18: statusString += "y"; break;
                        case 19: statusString += "t"; break;
                        case 20: statusString += "Y"; break;
                        case 21: statusString += "T"; break;
                        case 22: statusString += "n"; break;
                        case 23: statusString += "p"; break;
                        case 24: statusString += "Z"; break;
                        case 25: statusString += "P"; break;
                        case 26: statusString += "F"; break;
                        case 27: statusString += "%"; break;
                        case 28: statusString += "k"; break;
                        case 29: statusString += "R"; break;
                        case 30: statusString += "^"; break;
                        default: statusString += " "; break;
                    }
                }
                // Shifting the unsigned copy moves the next bit into position 0.
                sValue >>= 1;
            }
            if (statusString == "")
            {
                statusString = " ";
            }
            return statusString + "\n";
        }

        /// <summary>
		/// Works much in the same way as SetTableStatusCodes, specialized on special spectrum.
		/// </summary>
		public void SetTableStatusCodes(short[] newStatusValues)
		{
			// If presentation not activated -> NOP
			if (!this.active)
				return;

			// If newStatusValues.Length does not match noOfValues -> NOP
			if (!spectrum.DisplayRangeInUse && newStatusValues.Length != noOfValues)
				return;

			if (tableType != SpectrumTableType.oneWithStatusCodes)
				throw new IndexOutOfRangeException("SetTableStatusCodes: Invalid table type.");

			// Same bounds rules as the int overload; only the letter table differs.
			string statusString = "";
			int offset    = scrollLabel.Offset;
			int noOfLines = noOfValues < noOfRows ? noOfValues : noOfRows;

			// The highest index read is offset + lowOffset + noOfLines - 1; arrays too short for
			// it are ignored.
			if (noOfLines + lowOffset + offset - 1 >= newStatusValues.Length)
				return;

			for (int i = 0; i < noOfLines; i++)
				statusString += statusCodes(newStatusValues[offset + i + lowOffset]);

			lock(this) 
			{
                scrollLabel.SetColumnText(2, statusString);
			}
		}


		/// <summary>
		/// Walks 16 bits and joins the letters with ", ". Bits 7 and 12 have no letter but still
		/// add a delimiter. Example 0x000A (bits 1 and 3): "D, E, " becomes "D, E" once the last
		/// delimiter is removed. Zero gives a single space, while a value with only bit 7 set
		/// leaves an empty line. Each result ends in a newline.
		/// </summary>
		private string statusCodes(short statusValue)
		{
			string statusString = "";
			string delimiter = ", ";

			if (statusValue != 0)
			{
				ushort sValue = (ushort)statusValue;
				for (int i = 0; i < 16; sValue >>= 1, i++)
				{
					bool hasCode = (1 == (sValue & 0x1));
					if (hasCode)
					{
						switch (i)
						{
							case 0: statusString += "x"; break; 
							case 1: statusString += "D"; break;
							case 2: statusString += "R"; break;
							case 3: statusString += "E"; break;
							case 4: statusString += "S"; break;
							case 5: statusString += "U"; break;
							case 6: statusString += "F"; break;
							case 8: statusString += "V"; break;
							case 9: statusString += "O"; break;
							case 10: statusString += "C"; break;
							case 11: statusString += "H"; break;
							case 13: statusString += "T"; break;
							case 14: statusString += "I"; break;
							case 15: statusString += "N"; break;
							default : break;
						}
						statusString += delimiter;
					}
				}
			} 

			if (statusString == "")
			{
				statusString = " ";
			}
			else 
			{
				// Removes only the trailing delimiter; inner ones stay.
				statusString = statusString.Remove(statusString.LastIndexOf(delimiter), delimiter.Length);
			}

            return statusString + "\n";
        }


        /// <summary>
		/// Checks the number and content of statusCats, accepting it if correct.
		/// Calls scrollLabel.SetStatusIcons,  and scrollLabel.SetStatusIcons(1,[]) in wrap mode, to display the
		/// statusIcons, if any 
		/// </summary>
		public void SetTableStatusIcons(int parameterNumber, CppExternal.StatusCategory[] statusCats)
		{
			// If presentation not activated -> NOP
			if (!this.active)
				return;
            
			// Arrays longer than noOfValues are cut to the display range; a mismatched array
			// without a display range yields null and is ignored.
			CppExternal.StatusCategory[] displayRangeStatusCats = DisplayRangeStatuses(statusCats);

            if (displayRangeStatusCats == null)
                return;

			// A wrapped table has a single value parameter, whose halves use icon sets 0 and 1.
			if (wrap && parameterNumber != 1)
				throw new InvalidOperationException("SetTableStatusIcons: wrap and parameterNumber do not match!");

			int noOfStatusCodes = displayRangeStatusCats.Length;

			// A one-entry array carries no per-line statuses, so nothing is drawn.
			if (noOfStatusCodes == 1)			// no statuses, only displayType
				return;

			if (noOfStatusCodes != noOfValues)
				throw new InvalidOperationException("SetTableStatusIcons: number and noOfValues do not match!");

			// Example, wrapped with noOfRows 17 and 30 codes: entries 0 to 16 go to icon set
			// parameterNumber - 1 and entries 17 to 29 go to set 1. Unwrapped with offset 5 and 17
			// rows, entries 5 to 21 are shown.
			int offset = wrap ? 0 : scrollLabel.Offset;
			int noOfLines = noOfValues < noOfRows ? noOfValues : noOfRows;
			int[] newStatuses = new int[noOfLines];
			int i;		// In order to be reused is declared outside for statements

			for (i = 0; i < noOfLines; i++)
			{
				newStatuses[i] = (int)displayRangeStatusCats[offset + i];
			}

			int[] newStatuses2 = null;
			if (wrap)
			{
				noOfLines = noOfStatusCodes - noOfRows;
				newStatuses2 = new int[noOfLines];
				for (i = 0; i < noOfLines; i++)
				{
					newStatuses2[i] = (int)displayRangeStatusCats[noOfRows + i];
				}
			}

			lock(this) 
			{
				scrollLabel.SetStatusIcons(parameterNumber - 1, newStatuses);
				if (newStatuses2 != null)
					scrollLabel.SetStatusIcons(1, newStatuses2);
			}
		}

        /// <summary>
		/// The corresponding array of spectrum data is filled with short dB-values and dB-status-codes.
		/// These values are strings of the dash character "- - -", in case of a negancy st atus.
		/// </summary>
		public void SetTableValues(int paramNo, short[] newValues)
		{
			// If presentation not activated -> NOP
			if (!this.active)
				return;

            if (paramNo < 1 || paramNo > noOfParameters)
                throw new IndexOutOfRangeException("SetTableValues: paramNo out of bounds.");

            // An array of exactly 2 * noOfValues is taken as is when no display range is in use:
            // values first, then one status word per line. Any other length goes through
            // DisplayRangeValues, which returns only noOfValues values, so hasStatuses is then
            // false.
            short[] displayRangeValues = (!spectrum.DisplayRangeInUse && newValues.Length == noOfValues * 2) ? newValues : DisplayRangeValues(newValues);

			if (displayRangeValues == null)
				return;

			short intValue = 0;
            bool hasStatuses = displayRangeValues.Length == noOfValues * 2;
            string tableString = null;
            string tableString2 = null;
            string lineBuffer = "\n";
			int internParamNo = 0;
			string dashString;

			// Activated Table, determine which parameter (1 or 2) is to set.
			switch (tableType)
			{
				case SpectrumTableType.twoWithoutStatus:
					internParamNo = paramNo;
					break;
				case SpectrumTableType.oneWithoutStatus:
					internParamNo = 1;
					break;

				case SpectrumTableType.twoWithStatusIcons:
					internParamNo = paramNo;
					break;
				case SpectrumTableType.oneWithStatusIcons:
					internParamNo = 1;
					break;

				case SpectrumTableType.oneWithStatusCodes:
					internParamNo = 1;
					break;

				default:
					throw new InvalidOperationException("SetTableValues: Invalid table type.");
			}

            // Lines holding -32768 (short.MinValue) are shown as dashes followed by the unit.
            dashString = "- - - " + unitString[internParamNo - 1] + "\n";
            int offset = wrap ? 0 : scrollLabel.Offset;
			if (offset >= noOfValues)
				throw new IndexOutOfRangeException("SetTableValues: Scroll offset out of bounds.");

			for (int i = 0; i < noOfRows; i++)
			{
				// Values are hundredths, e.g. 1234 with "f2" gives "12.34" (or "12,34" in a comma
				// culture). The text is cut to five characters, so -1234 gives "-12.34" and then
				// "-12.3".
				intValue = displayRangeValues[offset + i];
				if (intValue > -0x8000)									// dB
				{
					float floatValue = (float)intValue / 100;
					string buffer    = floatValue.ToString(format[internParamNo - 1], this.cultureInfo);
					if (buffer.Length > 5) 
						buffer = buffer.Remove(5, buffer.Length - 5);

                    tableString += buffer;
					if (hasStatuses)
                    {
                        // With status words, bit 0x1000 of the line's status selects the suffix,
                        // e.g. "12.34dB+" when clear and "12.34dB -" when set; without them the
                        // result is "12.34 dB".
                        if ((displayRangeValues[offset + i + noOfValues] & 0x1000) == 0)
                            tableString += unitString[internParamNo - 1] + "+";
                        else    
                            tableString += unitString[internParamNo - 1] + " -";
                    }
					else
						tableString += " " + unitString[internParamNo - 1];

					tableString += lineBuffer;
				}
				else
				{
                    tableString += dashString;
				}
			}
			if (wrap)
			{
				// The wrapped second half reads values from index noOfRows onward and goes to
				// value column 3.
				for (int i = noOfRows; i < noOfValues; i++)
				{
					intValue = displayRangeValues[i];

					if (intValue > -0x8000)									// dB
					{
						float floatValue = (float)intValue / 100;
						string buffer = floatValue.ToString(format[internParamNo - 1], this.cultureInfo);
						if (buffer.Length > 5) 
							buffer = buffer.Remove(5, buffer.Length - 5);

                        tableString2 += buffer;
						if (hasStatuses)
                        {
                            if ((displayRangeValues[offset + i + noOfValues] & 0x1000) == 0)
                                tableString2 += unitString[internParamNo - 1] + "+";
                            else    
                                tableString2 += unitString[internParamNo - 1] + " -";
                        }
						else
							tableString2 += " " + unitString[internParamNo - 1];

						tableString2 += lineBuffer;
					}
					else
					{
                        tableString2 += dashString;
					}
				}
			}

			lock(this) 
			{
                // Each half is written to its value column in one call under the lock.
                scrollLabel.SetColumnText(internParamNo, tableString);
				if (tableString2 != null)
                    scrollLabel.SetColumnText(3, tableString2);
			}
		}

        #endregion

        #region Protected Methods

        /// <summary>
		/// Because of a different frequency display range -DisplayRangeProperty- the parameter array -spectrum data-
		/// of values must be filtered.
		/// </summary>
        protected short[] DisplayRangeValues(short[] newValues)
        {
            // An array that already has one entry per line is returned unchanged. With a display
            // range in use, noOfValues entries starting at lowOffset are copied, e.g. lowOffset 3
            // and 30 lines read indexes 3 to 32, so the array needs at least 33 entries. Otherwise
            // null tells the caller to ignore the data.
            if (newValues.Length != noOfValues)
            {
                if (spectrum.DisplayRangeInUse)
                {
                    short[] tmp = new short[noOfValues];
                    for (int i = 0; i < noOfValues; i++)
                    {
                        tmp[i] = newValues[i + lowOffset];
                    }
                    return tmp;
                }
                return null;
            }
            return newValues;
        }

		/// <summary>
		/// Because of a different frequency display range -DisplayRangeProperty- the parameter array -spectrum data-
		/// of status codes must be filtered.
		/// </summary>
		protected CppExternal.StatusCategory[] DisplayRangeStatuses(CppExternal.StatusCategory[] newStatuses)
		{
			// Same rule as DisplayRangeValues, applied to status categories for
			// SetTableStatusIcons.
			if (newStatuses.Length != noOfValues)
			{
				if (spectrum.DisplayRangeInUse)
				{
					CppExternal.StatusCategory[] tmp = new CppExternal.StatusCategory[noOfValues];
					for (int i = 0; i < noOfValues; i++)
					{
						tmp[i] = newStatuses[i + lowOffset];
					}
					return tmp;
				}
				return null;
			}
			return newStatuses;
		}
		
		#endregion
	}
	
	#endregion
}
