/*
 * Builds an on-screen keyboard control made of a key panel, an input area and, outside notes mode,
 * a title line. The constructor picks the layout from notesMode and calls CreateKeyBoard, which
 * creates the panels, the multi-line input label and 49 key labels, and wires clicks and key
 * presses to handlers. The layout methods fill a Hashtable keyed by two-character lowercase code
 * strings, and each value is a tab-separated entry whose first field is a text-case digit.
 * dynamicKeyCodes ties each key label's index to one of those codes, while the modifier flags and
 * dead-key tables hold state shared with the handlers.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace PRIROLOR.BasicEnv.Presentation
{
	/// <summary>
	/// Zusammengesetztes Control: KeyboardPanel
	/// </summary>  
	public partial class CppKeyboardPanel : CppCompositeControl, IModalControl
	{
		/// <summary>
		/// One label per entry of dynamicKeyCodes at the same index, filled by CreateKeyBoard for
		/// indexes 0 to 48.
		/// </summary>
		private CppLabel[] dynamicKeyLabels;
		private CppButton backSpaceLabel;
		private CppLabel tabLabel;
		private CppButton enterLabel;
		private CppLabel capsLockLabel;
		private CppButton leftShiftLabel;
		private CppButton rightShiftLabel;
		private CppLabel leftControlLabel;
		private CppLabel leftAltLabel;
		private CppLabel rightControlLabel;
		private CppLabel altGrLabel;

		private CppPanel inputPanel;
		private CppPanel keyPanel;
		private CppMultiLineLabel inputLabel;
		private CppPanel titlePanel;
		private CppLabel titleLabel;

		/// <summary>
		/// Maps a code string such as "0a" to its tab-separated entry. Hashtable.Add throws on a
		/// duplicate key, so a layout method can fill a given table only once. String keys compare
		/// case-sensitively, so codes must stay lowercase to match dynamicKeyCodes.
		/// </summary>
		private Hashtable keyTable;
		private KeyModes keyMode;
		private Hashtable deadTable;
		private Hashtable deadTables;

		private bool capOn;
		private bool altPressed;
		private bool altGrPressed;
		private bool controlPressed;
		private bool shiftPressed;

		public const int myBorderWidth = 1;
		
		/// <summary>
		/// Must equal the length of dynamicKeyCodes, which is 49. CreateKeyBoard splits the keys
		/// into rows of 13, 12, 12 and 11, plus one wide key: 13+12+12+11+1 = 49.
		/// </summary>
		private const int dynamicKeys = 49;
		private const int fixedKeys = 10;
		/// <summary>
		/// Keys are placed 16 pixels apart but drawn 17 wide, and rows are 20 pixels apart but keys
		/// are 21 high. Neighbouring keys therefore overlap by one pixel, so adjacent borders draw
		/// as a single line.
		/// </summary>
		private const int keyWidth = 17;
		private const int keyHeight = 21;
		private const int lineHeight = 20;
		private const int titlePanelHeight = 20;

		/// <summary>
		/// Order follows the on-screen rows: indexes 0–12 are the top row, 13–24 the second, 25–36
		/// the third, 37–47 the fourth, and index 48 ("39") is the wide bottom key.
		/// </summary>
		private string[] dynamicKeyCodes = (new string[] 
		  {"29", "02", "03", "04", "05", "06", "07", "08", "09", "0a", "0b", 
		   "0c", "0d", "10", "11", "12", "13", "14", "15", "16", "17", "18", 
		   "19", "1a", "1b", "1e", "1f", "20", "21", "22", "23", "24", "25", 
		   "26", "27", "28", "2b", "56", "2c", "2d", "2e", "2f", "30", "31", 
		   "32", "33", "34", "35", "39"})   ;

		/// <summary>
		/// Several table entries end their key text with this same character, for example "`@" and
		/// "^@".
		/// </summary>
		private string deadKeyString = "@";
		/// <summary>
		/// The same character that separates the fields inside every layout table value.
		/// </summary>
		private string seperatorString = "\t";

		/// <summary>
		/// CreateKeyBoard copies this into inputLabel.MultiLine, so it has to be set before that
		/// call.
		/// </summary>
		private bool multiLine;

		/// <summary>
		/// Initializes a new instance of the CppKeyboardPanel class.
		/// </summary>
		public CppKeyboardPanel(CppControl parent, bool notesMode) : base(parent)
		{
			// Notes mode gives a visible 240x280 panel with a 180-pixel notes area above the keys.
			// Otherwise the panel starts hidden at 240x140, with a one-line input and a title
			// line.
			if (notesMode) {

                // Set before CreateKeyBoard because that method reads it into
                // inputLabel.MultiLine.
                multiLine = true;

				CreateKeyBoard();

				// InputLabel used as Notes area
				inputLabel.CursorOn = false;
				inputLabel.EditMode = true;
				inputLabel.GotActive += new EventHandler(CppKeyboardPanel_GotActive);
				inputLabel.LostActive += new EventHandler(CppKeyboardPanel_LostActive);
				inputLabel.TextAlign = CppTextAlign.BottomLeft;
				inputLabel.Row = 1;

				// Replaces the 240x120 size set inside CreateKeyBoard.
				this.Size = new System.Drawing.Size(240,280);
				// The notes area is narrower than the panel by CppControlStyle.ColumnWidth and 180
				// pixels high.
				inputPanel.Size  = new Size (this.Width - CppControlStyle.ColumnWidth, 180);
				inputLabel.Size = inputPanel.Size;
				inputLabel.LeftMargin = 1;
				inputLabel.RightMargin = 1;
				this.Border = BorderStyle.BorderAll;

				// Moves the key rows below the 180-pixel notes area.
				keyPanel.Location = new Point(0, 180);

			} else {

                multiLine = false;

                // Starts hidden in this mode; nothing in this constructor makes it visible.
                this.Visible = false;

				CreateKeyBoard();

				inputLabel.CursorOn = true;
				this.Size = new System.Drawing.Size(240,120);
				// Width is 240 here, so the input line is 238 by 19 pixels (lineHeight 20 minus
				// myBorderWidth 1).
				inputPanel.Size  = new Size (this.Width - 2, lineHeight - myBorderWidth);
				inputLabel.Size = inputPanel.Size;
				inputLabel.LeftMargin = 1;
				inputLabel.RightMargin = 1;

				titleLabel.CursorOn = false;
				// Final height is titlePanelHeight + 120 = 140. The title line gets the same 238
				// by 19 size as the input line.
				this.Size = new System.Drawing.Size(240,titlePanelHeight+120);
				titlePanel.Size = new Size (this.Width - 2, titlePanelHeight - myBorderWidth);
				titleLabel.Size = titlePanel.Size;
				titleLabel.LeftMargin = 1;
				titleLabel.RightMargin = 1;
				this.Border = BorderStyle.BorderAll;
			}

		}

		/// <summary>
		/// Creates the key panel, input panel and label, title panel and label, the fixed keys and
		/// the 49 dynamic key labels, in that order. It leaves multi-line mode, size and position
		/// tuning to the constructor.
		/// </summary>
		private void CreateKeyBoard()
		{

			// Width must be 240 before the loop, because the wide bottom key's width is computed
			// from this.Width.
			this.Size = new System.Drawing.Size(240,120);
			dynamicKeyLabels = new CppLabel[dynamicKeys]; // Prepare for page change

			keyPanel  = new CppPanel(this);
			// Five 20-pixel rows plus one pixel for the bottom border of the last row, which is 21
			// high: 5*20+1 = 101.
			keyPanel.Size = new System.Drawing.Size(this.Width , lineHeight*5+1);
			base.CppControls.Add( keyPanel );

			inputPanel  = new CppPanel(this);
			base.CppControls.Add( inputPanel );

			inputLabel = new CppMultiLineLabel(inputPanel) ;
			inputLabel.Location = new Point(1,1);
			inputPanel.CppControls.Add(inputLabel);

			inputLabel.ActivePossible = true;
			inputLabel.Click += new EventHandler(inputLabel_Click);
			// Key presses on the input label go to KeyBoard_KeyDown, and clicks on it go to
			// inputLabel_Click.
			inputLabel.KeyDown += new KeyEventHandler(KeyBoard_KeyDown);
            inputLabel.MultiLine = this.multiLine;
            inputLabel.AutoScrollToBottom = true;

			titlePanel  = new CppPanel(this);
			base.CppControls.Add( titlePanel );

			titleLabel = new CppLabel(titlePanel) ;
			titleLabel.Location = new Point(1,1);
			titleLabel.Border = BorderStyle.BorderAll ;
			titlePanel.CppControls.Add(titleLabel);

			// The loop below reads the widths of tabLabel, capsLockLabel and leftShiftLabel to
			// offset rows two to four, so those labels have to be set up first.
			CreateFixedKeys();

			for (int i = 0; i<dynamicKeys; i++) {
				CppLabel lbl = new CppLabel(keyPanel);
				if (i <= 12) {
					// Top row starts at x = 0 with a 16-pixel step. For example, i = 12 gives x =
					// 192 and a right edge of 209.
					lbl.Bounds = new Rectangle(i*16, 0, keyWidth, keyHeight);
				}
				else if (i > 12 && i <= 24) {
					// Rows two to four start one pixel inside the right edge of the fixed key on
					// their left, then step 16. For example, i = 14 gives x = tabLabel.Width - 1 +
					// 16.
					lbl.Bounds = new Rectangle(tabLabel.Width -1 +(i-13)*16, 20, keyWidth, keyHeight);
				}
				else if (i > 24 && i <= 36) {
					lbl.Bounds = new Rectangle(capsLockLabel.Width -1 +(i-25)*16, 40, keyWidth, keyHeight);
				}
				else if (i > 36 && i <= 47) {
					lbl.Bounds = new Rectangle(leftShiftLabel.Width -1 +(i-37)*16, 60, keyWidth, keyHeight);
				}
				else if (i == 48) {
					// At the default width of 240 the wide key is 240-128+1-4 = 109 pixels wide,
					// spanning x 64 to 173 on the fifth row.
					lbl.Bounds = new Rectangle(64, 80, this.Width - 128+1-4, keyHeight);
				}
				// All 49 labels share the single label_Click handler.
				lbl.Click += new EventHandler (label_Click);
				lbl.TextAlign = CppTextAlign.MiddleCenter;
				lbl.BringToFront();
				lbl.InvertAtClick = true;
				lbl.LeftMargin = 1;
				lbl.RightMargin = 1;
				lbl.Border = BorderStyle.BorderAll;
				keyPanel.CppControls.Add(lbl);
				// Stored at index i, so dynamicKeyLabels[i] and dynamicKeyCodes[i] refer to the
				// same key.
				dynamicKeyLabels[i] = lbl;
			}
			Row = 1;
		}

		/// <summary>
		/// The label used as the notes area in notes mode and as the one-line input otherwise.
		/// </summary>
		public CppMultiLineLabel InputLabel
		{
			get { return inputLabel ;}
		}

		private bool disposed = false;
		/// <summary>
		/// Backing delegate for the Closing event; null until a handler is added.
		/// </summary>
		private OnClosing closingHandler;

		public event OnClosing Closing
		{
			// Synchronized locks on this instance, so concurrent add and remove calls can't lose
			// an update. Delegate.Combine and Delegate.Remove return a new delegate, and removing
			// a handler that was never added leaves the list unchanged.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add{closingHandler = (OnClosing)Delegate.Combine(closingHandler, value);}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove{closingHandler = (OnClosing)Delegate.Remove(closingHandler, value);}
		}
		
		/// <summary>
		/// Adds one entry per dynamic key code, 49 in all, to the given table. It throws if the
		/// table already holds any of these codes.
		/// </summary>
		private void KeyTableUSInternational(Hashtable keyTable)
		{
			/* [0] = TextCase.Normal
			   [1] = TextCase.Upper
			   [2] = TextCase.Lower
			   [3] = TextCase.TitleCase
			   [4] = TextCase.Validate
			   [5] = TextCase.CapLock   */

			// Code[2], Default[1], Shift[2], AltGr[1], AltGr+Shift[1]
			keyTable.Add("29", "0\t`@\t~@\t\0\t\0\t\0");
			// For example, "02" splits on tab into the six fields "0", "1", "!", "\0", "¡", "¹".
			// The leading digit indexes the text-case list above, and a lone \0 fills a slot with
			// a single NUL character rather than leaving it empty.
			keyTable.Add("02", "0\t1\t!\t\0\t¡\t¹");
			keyTable.Add("03", "0\t2\t@\t\0\t²\t\0");
			keyTable.Add("04", "0\t3\t#\t\0\t³\t\0");
			keyTable.Add("05", "0\t4\t$\t\0\t¤\t£");
			keyTable.Add("06", "0\t5\t%\t\0\t€\t\0");
			keyTable.Add("07", "0\t6\t^@\t\0\t¼\t\0");
			keyTable.Add("08", "0\t7\t&\t\0\t½\t\0");
			keyTable.Add("09", "0\t8\t*\t\0\t¾\t\0");
			keyTable.Add("0a", "0\t9\t(\t\0\t‘\t\0");
			keyTable.Add("0b", "0\t0\t)\t\0\t’\t\0");
			keyTable.Add("0c", "0\t-\t_\t\0\t¥\t\0");
			keyTable.Add("0d", "0\t=\t+\t\0\t×\t÷");
			keyTable.Add("10", "5\tq\tQ\t\0\tä\tÄ");
			keyTable.Add("11", "5\tw\tW\t\0\tå\tÅ");
			keyTable.Add("12", "5\te\tE\t\0\té\tÉ");
			keyTable.Add("13", "1\tr\tR\t\0\t®\t\0");
			keyTable.Add("14", "5\tt\tT\t\0\tþ\tÞ");
			keyTable.Add("15", "5\ty\tY\t\0\tü\tÜ");
			keyTable.Add("16", "5\tu\tU\t\0\tú\tÚ");
			keyTable.Add("17", "5\ti\tI\t\0\tí\tÍ");
			keyTable.Add("18", "5\to\tO\t\0\tó\tÓ");
			keyTable.Add("19", "5\tp\tP\t\0\tö\tÖ");
			keyTable.Add("1a", "0\t[\t{\t\0\t«\t\0");
			keyTable.Add("1b", "0\t]\t}\t\0\t»\t\0");
			keyTable.Add("1e", "5\ta\tA\t\0\tá\tÁ");
			keyTable.Add("1f", "1\ts\tS\t\0\tß\t§");
			keyTable.Add("20", "5\td\tD\t\0\tð\tÐ");
			keyTable.Add("21", "1\tf\tF\t\0\t\0\t\0");
			keyTable.Add("22", "1\tg\tG\t\0\t\0\t\0");
			keyTable.Add("23", "1\th\tH\t\0\t\0\t\0");
			keyTable.Add("24", "1\tj\tJ\t\0\t\0\t\0");
			keyTable.Add("25", "1\tk\tK\t\0\t\0\t\0");
			keyTable.Add("26", "5\tl\tL\t\0\tø\tØ");
			keyTable.Add("27", "0\t;\t:\t\0\t¶\t°");
			keyTable.Add("28", "0\t'@\t\"@\t\0\t´\t¨");
			keyTable.Add("2b", "0\t\\\t|\t\0\t¬\t¦");
			keyTable.Add("56", "0\t\\\t|\t\0\t\0\t\0");
			keyTable.Add("2c", "5\tz\tZ\t\0\tæ\tÆ");
			keyTable.Add("2d", "1\tx\tX\t\0\t\0\t\0");
			keyTable.Add("2e", "1\tc\tC\t\0\t©\t¢");
			keyTable.Add("2f", "1\tv\tV\t\0\t\0\t\0");
			keyTable.Add("30", "1\tb\tB\t\0\t\0\t\0");
			keyTable.Add("31", "5\tn\tN\t\0\tñ\tÑ");
			keyTable.Add("32", "1\tm\tM\t\0\tµ\t\0");
			keyTable.Add("33", "4\t,\t<\t\0\tç\tÇ");
			keyTable.Add("34", "0\t.\t>\t\0\t\0\t\0");
			keyTable.Add("35", "0\t/\t?\t\0\t¿\t\0");
			// The "39" key carries a space in every slot after the text-case digit.
			keyTable.Add("39", "0\t \t \t \t \t ");
		}
		/// <summary>
		/// Fills the table with the German layout entries, including "53", which the US
		/// International table lacks.
		/// </summary>
		private void KeyTableGerman(Hashtable keyTable)
		{
			/* [0] = TextCase.Normal
			   [1] = TextCase.Upper
			   [2] = TextCase.Lower
			   [3] = TextCase.TitleCase
			   [4] = TextCase.Validate
			   [5] = TextCase.CapLock   */
   
			// Code[2], Default[1], Shift[2], AltGr[1], AltGr+Shift[1]
			keyTable.Add("02", "1\t1\t\t!\t\0\t\0\t\t");
			keyTable.Add("03", "1\t2\t\t\"\t\0\t²\t\t");
			keyTable.Add("04", "1\t3\t\t§\t\0\t³\t\t");
			keyTable.Add("05", "1\t4\t\t$\t\0\t\0\t\t");
			keyTable.Add("06", "1\t5\t\t%\t\0\t\0\t\t");
			keyTable.Add("07", "1\t6\t\t&\t\0\t\0\t\t");
			keyTable.Add("08", "1\t7\t\t/\t\0\t{\t\t");
			keyTable.Add("09", "1\t8\t\t(\t\0\t[\t\t");
			keyTable.Add("0a", "1\t9\t\t)\t\0\t]\t\t");
			keyTable.Add("0b", "1\t0\t\t=\t\0\t}\t\t");
			keyTable.Add("0c", "1\tß\t?\t\0\t\\\t\t");
			keyTable.Add("0d", "0\t´@\t`@\t\0\t\0\t\t");
			keyTable.Add("10", "1\tq\t\tQ\t\t\0\t@\t\t");
			keyTable.Add("11", "1\tw\t\tW\t\t\0\t\0\t\t");
			keyTable.Add("12", "1\te\t\tE\t\t\0\t€\t\t");
			keyTable.Add("13", "1\tr\t\tR\t\t\0\t\0\t\t");
			keyTable.Add("14", "1\tt\t\tT\t\t\0\t\0\t\t");
			keyTable.Add("15", "1\tz\t\tZ\t\t\0\t\0\t\t");
			keyTable.Add("16", "1\tu\t\tU\t\t\0\t\0\t\t");
			keyTable.Add("17", "1\ti\t\tI\t\t\0\t\0\t\t");
			keyTable.Add("18", "1\to\t\tO\t\t\0\t\0\t\t");
			keyTable.Add("19", "1\tp\t\tP\t\t\0\t\0\t\t");
			keyTable.Add("1a", "1\tü\tÜ\t\0\t\0\t\t");
			keyTable.Add("1b", "1\t+\t*\t\0\t~\t\t");
			keyTable.Add("1e", "1\ta\t\tA\t\t\0\t\0\t\t");
			keyTable.Add("1f", "1\ts\t\tS\t\t\0\t\0\t\t");
			keyTable.Add("20", "1\td\t\tD\t\t\0\t\0\t\t");
			keyTable.Add("21", "1\tf\t\tF\t\t\0\t\0\t\t");
			keyTable.Add("22", "1\tg\t\tG\t\t\0\t\0\t\t");
			keyTable.Add("23", "1\th\t\tH\t\t\0\t\0\t\t");
			keyTable.Add("24", "1\tj\t\tJ\t\t\0\t\0\t\t");
			keyTable.Add("25", "1\tk\t\tK\t\t\0\t\0\t\t");
			keyTable.Add("26", "1\tl\t\tL\t\t\0\t\0\t\t");
			keyTable.Add("27", "1\tö\tÖ\t\0\t\0\t\t");
			keyTable.Add("28", "1\tä\tÄ\t\0\t\0\t\t");
			keyTable.Add("29", "0\t^@\t°\t\0\t\0\t\t");
			keyTable.Add("2b", "1\t#\t'\t\0\t\0\t\t");
			keyTable.Add("2c", "1\ty\t\tY\t\t\0\t\0\t\t");
			keyTable.Add("2d", "1\tx\t\tX\t\t\0\t\0\t\t");
			keyTable.Add("2e", "1\tc\t\tC\t\t\0\t\0\t\t");
			keyTable.Add("2f", "1\tv\t\tV\t\t\0\t\0\t\t");
			keyTable.Add("30", "1\tb\t\tB\t\t\0\t\0\t\t");
			keyTable.Add("31", "1\tn\t\tN\t\t\0\t\0\t\t");
			keyTable.Add("32", "1\tm\t\tM\t\t\0\tµ\t\t");
			keyTable.Add("33", "1\t,\t;\t\0\t\0\t\t");
			keyTable.Add("34", "1\t.\t:\t\0\t\0\t\t");
			keyTable.Add("35", "0\t-\t_\t\0\t\0\t\t");
			keyTable.Add("39", "0\t \t \t \t\0\t\t");
			keyTable.Add("56", "0\t<\t>\t\0\t|\t\t");
			// "53" is not in dynamicKeyCodes, so no on-screen key label is tied to it through that
			// array.
			keyTable.Add("53", "0\t,\t,\t\0\t\0\t\t");
		}


		/// <summary>
		/// Fills the table with Italian layout entries. Letter keys use text-case digit 1, and most
		/// other keys use 0.
		/// </summary>
		private void KeyTableItalian(Hashtable keyTable)
		{
			// Code[2], Default[1], Shift[2], AltGr[1], AltGr+Shift[1]
			keyTable.Add("02", "0\t1\t\t!\t\0\t\t\0\t\t\0\t\t");
			keyTable.Add("03", "0\t2\t\t\"\t\0\t\t\0\t\t\0\t\t");
			keyTable.Add("04", "0\t3\t\t£\t\0\t\t\0\t\t\0\t\t");
			keyTable.Add("05", "0\t4\t\t$\t\0\t\t\0\t\t\0\t\t");
			keyTable.Add("06", "0\t5\t\t%\t\0\t\t€\t\t\0\t\t");
			keyTable.Add("07", "0\t6\t\t&\t\0\t\t\0\t\t\0\t\t");
			keyTable.Add("08", "0\t7\t\t/\t\0\t\t\0\t\t\0\t\t");
			keyTable.Add("09", "0\t8\t\t(\t\0\t\t\0\t\t\0\t\t");
			keyTable.Add("0a", "0\t9\t\t)\t\0\t\t\0\t\t\0\t\t");
			keyTable.Add("0b", "0\t0\t\t=\t\0\t\t\0\t\t\0\t\t");
			keyTable.Add("0c", "0\t'\t?\t\0\t\t\0\t\t\0\t\t");
			keyTable.Add("0d", "0\tì\t^\t\0\t\t\0\t\t\0\t\t");
			keyTable.Add("10", "1\tq\t\tQ\t\t\0\t\t\0\t\t\0\t\t");
			keyTable.Add("11", "1\tw\t\tW\t\t\0\t\t\0\t\t\0\t\t");
			keyTable.Add("12", "1\te\t\tE\t\t\0\t\t€\t\t\0\t\t");
			keyTable.Add("13", "1\tr\t\tR\t\t\0\t\t\0\t\t\0\t\t");
			keyTable.Add("14", "1\tt\t\tT\t\t\0\t\t\0\t\t\0\t\t");
			keyTable.Add("15", "1\ty\t\tY\t\t\0\t\t\0\t\t\0\t\t");
			keyTable.Add("16", "1\tu\t\tU\t\t\0\t\t\0\t\t\0\t\t");
			keyTable.Add("17", "1\ti\t\tI\t\t\0\t\t\0\t\t\0\t\t");
			keyTable.Add("18", "1\to\t\tO\t\t\0\t\t\0\t\t\0\t\t");
			keyTable.Add("19", "1\tp\t\tP\t\t\0\t\t\0\t\t\0\t\t");
			keyTable.Add("1a", "0\tè\té\t\0\t\t[\t\t{\t\t");
			keyTable.Add("1b", "0\t+\t*\t\0\t\t]\t\t}\t\t");
			keyTable.Add("1e", "1\ta\t\tA\t\t\0\t\t\0\t\t\0\t\t");
			keyTable.Add("1f", "1\ts\t\tS\t\t\0\t\t\0\t\t\0\t\t");
			keyTable.Add("20", "1\td\t\tD\t\t\0\t\t\0\t\t\0\t\t");
			keyTable.Add("21", "1\tf\t\tF\t\t\0\t\t\0\t\t\0\t\t");
			keyTable.Add("22", "1\tg\t\tG\t\t\0\t\t\0\t\t\0\t\t");
			keyTable.Add("23", "1\th\t\tH\t\t\0\t\t\0\t\t\0\t\t");
			keyTable.Add("24", "1\tj\t\tJ\t\t\0\t\t\0\t\t\0\t\t");
			keyTable.Add("25", "1\tk\t\tK\t\t\0\t\t\0\t\t\0\t\t");
			keyTable.Add("26", "1\tl\t\tL\t\t\0\t\t\0\t\t\0\t\t");
			keyTable.Add("27", "0\tò\tç\t\0\t\t@\t\t\0\t\t");
			keyTable.Add("28", "0\tà\t°\t\0\t\t#\t\t\0\t\t");
			keyTable.Add("29", "0\t\\\t|\t\0\t\t\0\t\t\0\t\t");
			keyTable.Add("2b", "0\tù\t§\t\0\t\t\0\t\t\0\t\t");
			keyTable.Add("2c", "1\tz\t\tZ\t\t\0\t\t\0\t\t\0\t\t");
			keyTable.Add("2d", "1\tx\t\tX\t\t\0\t\t\0\t\t\0\t\t");
			keyTable.Add("2e", "1\tc\t\tC\t\t\0\t\t\0\t\t\0\t\t");
			keyTable.Add("2f", "1\tv\t\tV\t\t\0\t\t\0\t\t\0\t\t");
			keyTable.Add("30", "1\tb\t\tB\t\t\0\t\t\0\t\t\0\t\t");
			keyTable.Add("31", "1\tn\t\tN\t\t\0\t\t\0\t\t\0\t\t");
			keyTable.Add("32", "1\tm\t\tM\t\t\0\t\t\0\t\t\0\t\t");
			keyTable.Add("33", "0\t,\t;\t\0\t\t\0\t\t\0\t\t");
			keyTable.Add("34", "0\t.\t:\t\0\t\t\0\t\t\0\t\t");
			keyTable.Add("35", "0\t-\t_\t\0\t\t\0\t\t\0\t\t");
			keyTable.Add("39", "0\t \t \t \t\t\0\t\t\0\t\t");
			keyTable.Add("56", "0\t<\t>\t\0\t\t\0\t\t\0\t\t");
			keyTable.Add("53", "0\t.\t.\t\0\t\t\0\t\t\0\t\t");
		}

        /// <summary>
        /// Fills the table with UK English layout entries. The vowel keys whose later slots hold
        /// accented letters use text-case digit 5, like the US International letters with AltGr
        /// characters.
        /// </summary>
        private void KeyTableUKEnglish(Hashtable keyTable)
        {
            // Code[2], Default[1], Shift[2], AltGr[1], AltGr+Shift[1]
            keyTable.Add("02", "0\t1\t\t!\t\0\t\0\t\0\t");
            keyTable.Add("03", "0\t2\t\t\"\t\0\t\0\t\0\t");
            keyTable.Add("04", "0\t3\t\t£\t\0\t\0\t\0\t");
            keyTable.Add("05", "0\t4\t\t$\t\0\t€\t\0\t");
            keyTable.Add("06", "0\t5\t\t%\t\0\t\0\t\0\t");
            keyTable.Add("07", "0\t6\t\t^\t\0\t\0\t\0\t");
            keyTable.Add("08", "0\t7\t\t&\t\0\t\0\t\0\t");
            keyTable.Add("09", "0\t8\t\t*\t\0\t\0\t\0\t");
            keyTable.Add("0a", "0\t9\t\t(\t\0\t\0\t\0\t");
            keyTable.Add("0b", "0\t0\t\t)\t\0\t\0\t\0\t");
            keyTable.Add("0c", "0\t-\t_\t\0\t\0\t\0\t");
            keyTable.Add("0d", "0\t=\t+\t\0\t\0\t\0\t");
            keyTable.Add("10", "1\tq\t\tQ\t\t\0\t\0\t\0\t");
            keyTable.Add("11", "1\tw\t\tW\t\t\0\t\0\t\0\t");
            keyTable.Add("12", "5\te\t\tE\t\t\0\té\tÉ\t");
            keyTable.Add("13", "1\tr\t\tR\t\t\0\t\0\t\0\t");
            keyTable.Add("14", "1\tt\t\tT\t\t\0\t\0\t\0\t");
            keyTable.Add("15", "1\ty\t\tY\t\t\0\t\0\t\0\t");
            keyTable.Add("16", "5\tu\t\tU\t\t\0\tú\tÚ\t");
            keyTable.Add("17", "5\ti\t\tI\t\t\0\tí\tÍ\t");
            keyTable.Add("18", "5\to\t\tO\t\t\0\tó\tÓ\t");
            keyTable.Add("19", "1\tp\t\tP\t\t\0\t\0\t\0\t");
            keyTable.Add("1a", "0\t[\t{\t\0\t\0\t\0\t");
            keyTable.Add("1b", "0\t]\t}\t\0\t\0\t\0\t");
            keyTable.Add("1e", "5\ta\t\tA\t\t\0\tá\tÁ\t");
            keyTable.Add("1f", "1\ts\t\tS\t\t\0\t\0\t\0\t");
            keyTable.Add("20", "1\td\t\tD\t\t\0\t\0\t\0\t");
            keyTable.Add("21", "1\tf\t\tF\t\t\0\t\0\t\0\t");
            keyTable.Add("22", "1\tg\t\tG\t\t\0\t\0\t\0\t");
            keyTable.Add("23", "1\th\t\tH\t\t\0\t\0\t\0\t");
            keyTable.Add("24", "1\tj\t\tJ\t\t\0\t\0\t\0\t");
            keyTable.Add("25", "1\tk\t\tK\t\t\0\t\0\t\0\t");
            keyTable.Add("26", "1\tl\t\tL\t\t\0\t\0\t\0\t");
            keyTable.Add("27", "0\t;\t:\t\0\t\0\t\0\t");
            keyTable.Add("28", "0\t'\t@\t\0\t\0\t\0\t");
            keyTable.Add("29", "0\t`\t¬\t\0\t¦\t\0\t");
            keyTable.Add("2b", "0\t#\t~\t\0\t\0\t\0\t");
            keyTable.Add("2c", "1\tz\t\tZ\t\t\0\t\0\t\0\t");
            keyTable.Add("2d", "1\tx\t\tX\t\t\0\t\0\t\0\t");
            keyTable.Add("2e", "1\tc\t\tC\t\t\0\t\0\t\0\t");
            keyTable.Add("2f", "1\tv\t\tV\t\t\0\t\0\t\0\t");
            keyTable.Add("30", "1\tb\t\tB\t\t\0\t\0\t\0\t");
            keyTable.Add("31", "1\tn\t\tN\t\t\0\t\0\t\0\t");
            keyTable.Add("32", "1\tm\t\tM\t\t\0\t\0\t\0\t");
            keyTable.Add("33", "0\t,\t<\t\0\t\0\t\0\t");
            keyTable.Add("34", "0\t.\t>\t\0\t\0\t\0\t");
            keyTable.Add("35", "0\t/\t?\t\0\t\0\t\0\t");
            keyTable.Add("39", "0\t \t \t \t\0\t\0\t");
            keyTable.Add("56", "0\t\\\t|\t\0\t\0\t\0\t");
            // As in the German and Italian tables, "53" is added here even though no dynamic key
            // label uses it.
            keyTable.Add("53", "0\t.\t.\t\0\t\0\t\0\t");
        }



	}
}
