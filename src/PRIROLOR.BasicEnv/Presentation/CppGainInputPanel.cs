using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace PRIROLOR.BasicEnv.Presentation
{
	/// <summary>
	/// Zusammengesetztes steuerelement: Eingabefeld für Dezimalzahlen. Parameterwert und Einheit sind modellspezifisch.
	/// </summary>
	public partial class CppGainInputPanel : CppCompositeControl, IModalControl 
	{
		/// <summary>
		/// Konstruktor
		/// </summary>
		/// <param name="parent">Eltern-Steuerelement</param>
		public CppGainInputPanel(CppControl parent) : base (parent)
		{	
			// The 117 by 177 size drives the whole layout. The key panel gets 177 - 20 - 40 = 117
			// pixels of height, which holds four key rows on a 29-pixel pitch (3 * 29 + 30 = 117).
			base.Size = new Size(117, 177);
			base.Border = BorderStyle.BorderAll;

			// titlePanel -----------------------
			this.titlePanel = new CppPanel(this as CppControl);
			// The title and input panels are two pixels narrower than the control, so they sit
			// inside the one-pixel border on each side.
			titlePanel.Size = new Size(this.Width - myBorderWidth * 2, titlePanelHeight - 1);
			base.CppControls.Add(titlePanel);

			this.titleLabel = new CppMultiLineLabel(titlePanel as CppControl);
			titleLabel.Size = new Size(this.Width - myBorderWidth * 2, titlePanelHeight - 1);
			this.titleLabel.TextAlign = CppTextAlign.MiddleCenter;
			this.titleLabel.ActivePossible = false;

			titlePanel.CppControls.Add(titleLabel);

			// keyPanel -----------------------
			this.keyPanel = new CppPanel(this as CppControl);
			// The key panel spans the full width. Its height is whatever the input and title
			// strips leave over.
			keyPanel.Size = new Size(this.Width, this.Height - inputPanelHeight - titlePanelHeight);
			
			base.CppControls.Add(keyPanel);

			int numericLabelCount = digitArray.Length;
			this.numericLabels = new CppLabel[numericLabelCount];
			for (int i = 0; i < numericLabelCount; i++)
			{				
				numericLabels[i] = new CppLabel(keyPanel as CppControl);
				// Keys are laid out four per row on a 29-pixel pitch, so 30-pixel keys overlap
				// their neighbours by one pixel and share a ribbed edge. Index 5, for example,
				// lands at column 1, row 1, which is (29, 29).
				numericLabels[i].Bounds = new Rectangle(i%4*29, i/4*29, KeySize, KeySize);
				numericLabels[i].Text = this.digitArray[i].ToString();
				numericLabels[i].Click += new System.EventHandler(this.CppGainInputPanel_Click);
				numericLabels[i].InvertAtClick = true;
				numericLabels[i].TextAlign = CppTextAlign.MiddleCenter;
				numericLabels[i].Border = BorderStyle.BorderAll;
				keyPanel.CppControls.Add(numericLabels[i]);
			}
			
			// Spezial Alternativ Tasten:
			okLabel = new CppButton(keyPanel as CppControl);
			okLabel.InvertAtClick = true;
			okLabel.Border = BorderStyle.BorderAll;
			keyPanel.CppControls.Add(okLabel);

			cancelLabel = new CppButton(keyPanel as CppControl);
			cancelLabel.InvertAtClick = true;
			cancelLabel.Border = BorderStyle.BorderAll;
			keyPanel.CppControls.Add(cancelLabel);

			backspaceLabel = new CppButton(keyPanel as CppControl);
			backspaceLabel.InvertAtClick = true;
			backspaceLabel.Border = BorderStyle.BorderAll;
			backspaceLabel.ImageAlign = CppTextAlign.MiddleCenter;
			keyPanel.CppControls.Add(backspaceLabel);

			// inputPanel -----------------------
			this.inputPanel = new CppPanel(this as CppControl);
			inputPanel.Size = new Size(this.Width - myBorderWidth * 2, inputPanelHeight - 1);
			base.CppControls.Add(inputPanel);

			this.inputLabel = new CppLabel(inputPanel as CppControl);
			inputPanel.CppControls.Add(inputLabel);
			// Until a unit is known, the input label leaves room for a default unit field one key
			// wide. InputPanelFields recomputes both widths on every Initialize.
			inputLabel.Size = new Size(this.Width - myBorderWidth * 2 - unitWidth, inputPanelHeight - 1);
			this.inputLabel.TextAlign = CppTextAlign.MiddleRight;
			this.inputLabel.ActivePossible = true;
			this.inputLabel.KeyDown += new KeyEventHandler(this.inputLabel_KeyDown);
			this.inputLabel.Click += new EventHandler(this.inputLabel_Click);
			this.inputLabel.LeftMargin = 1;
			this.inputLabel.RightMargin = 1;

			this.unitLabel = new CppLabel(inputPanel as CppControl);
			inputPanel.CppControls.Add(unitLabel);

			// The unit label starts exactly where the input label ends, so the two together fill
			// the input strip.
			this.unitLabel.Bounds = new Rectangle(this.inputLabel.Location.X + this.inputLabel.Width, 0, unitWidth, inputPanelHeight);
			this.unitLabel.TextAlign = CppTextAlign.MiddleCenter;
			this.unitLabel.ActivePossible = true;
			this.unitLabel.LeftMargin = 1;
			this.unitLabel.RightMargin = 1;

			// The accept, cancel and backspace buttons sit in column 3, at x = 87, over the grid
			// slots of indices 15, 11 and 3. They are brought to front below, so they cover those
			// grid labels. The click handler still redirects those indices to the same actions.
			okLabel.Bounds = new Rectangle(29*3, 29*3, KeySize, KeySize);
			okLabel.Click += new System.EventHandler(this.okLabel_Click);
			okLabel.ImageName = "ACCEPT";

			cancelLabel.Bounds = new Rectangle(29*3, 29*2, KeySize, KeySize);
			cancelLabel.Click += new System.EventHandler(this.cancelLabel_Click);
			cancelLabel.ImageName = "CANCEL";

			backspaceLabel.Bounds = new Rectangle(29*3, 0, KeySize, KeySize);
			backspaceLabel.Click += new System.EventHandler(this.backSpaceLabel_Click);
			backspaceLabel.ImageName = "BACKSPACE";

			// The z-order set here keeps the three special buttons above the grid labels that
			// share their slots.
			inputLabel.BringToFront();
			keyPanel.BringToFront();

			okLabel.BringToFront();
			cancelLabel.BringToFront();
			backspaceLabel.BringToFront();
		}

		protected override void Dispose(bool disposing)
		{
			// The flag makes a second Dispose a no-op, so handlers are unhooked and the base is
			// disposed only once.
			if (disposed)
				return;
			if (disposing) 
			{
				this.inputLabel.KeyDown -= new KeyEventHandler(this.inputLabel_KeyDown);
				this.inputLabel.Click -= new EventHandler(this.inputLabel_Click);

				for (int i = 0; i < this.numericLabels.Length; i++)
				{				
					numericLabels[i].Click -= new System.EventHandler(this.CppGainInputPanel_Click);
				}

				this.okLabel.Click -= new System.EventHandler(this.okLabel_Click);
				this.cancelLabel.Click -= new System.EventHandler(this.cancelLabel_Click);
				this.backspaceLabel.Click -= new System.EventHandler(this.backSpaceLabel_Click);
			}
			disposed = true;
			base.Dispose (disposing);
		}

		/// <summary>
		/// Setzt die Grundeinstellungen für Typ und Version der Grafiken. Wird in allen eingehängten Steuerelementen gesetzt.
		/// </summary>
		public override string ImageScheme
		{
			get
			{
				return base.ImageScheme;
			}
			set
			{
				// Only the three image buttons carry images, so only they receive the scheme. The
				// digit labels are left alone.
				base.ImageScheme = value;
				this.okLabel.ImageScheme = value;
				this.cancelLabel.ImageScheme = value;
				this.backspaceLabel.ImageScheme = value;				
			}
		}

		/// <summary>
		/// Setzt die Variante der Grafiken. Wird in allen eingehängten Steuerelementen gesetzt.
		/// </summary>
		public override string ImageVariant
		{
			get
			{
				return base.ImageVariant;
			}
			set
			{
				base.ImageVariant = value;
				this.okLabel.ImageVariant = value;
				this.cancelLabel.ImageVariant = value;
				this.backspaceLabel.ImageVariant = value;				
			}
		}

		/// <summary>
		/// Setzt die Schriftart des Steuerelements.
		/// </summary>
		/// <remarks>Wird auf alle eingehängten Steuerelemente gesetzt.</remarks>
		public override Font Font
		{
			get
			{
				return base.Font;
			}
			set
			{
				base.Font = value;
				int numericLabelCount = digitArray.Length;
				for (int i = 0; i < numericLabelCount; i++)
				{				
					numericLabels[i].Font = value;
				}

				this.inputLabel.Font = value;
				this.unitLabel.Font = value;	
				this.titleLabel.Font = value;
			}
		}

		/// <summary>
		/// Setzt die Hintergrundfarbe des Steuerelements.
		/// </summary>
		/// <remarks>Wird auf alle eingehängten Steuerelemente gesetzt.</remarks>
		public override Color BackColor
		{
			get
			{
				return base.BackColor;
			}
			set
			{
				// The input strip, the unit label and the title label are not recoloured here.
				// Their background comes only from InputPanelColor.
				base.BackColor = value;

				this.okLabel.BackColor = value;
				this.cancelLabel.BackColor = value;
				this.keyPanel.BackColor = value;
				this.backspaceLabel.BackColor = value;

				int numericLabelCount = digitArray.Length;
				for (int i = 0; i < numericLabelCount; i++)
				{				
					numericLabels[i].BackColor = value;
				}
			}
		}

		/// <summary>
		/// Setzt die Vordergrundfarbe des Steuerelements.
		/// </summary>
		/// <remarks>Wird auf alle eingehängten Steuerelemente gesetzt.</remarks>
		public override Color ForeColor
		{
			get
			{
				return base.ForeColor;
			}
			set
			{
				base.ForeColor = value;				
				this.okLabel.ForeColor = value;
				this.cancelLabel.ForeColor = value;
				this.keyPanel.ForeColor = value;
				this.backspaceLabel.ForeColor = value;

				int numericLabelCount = digitArray.Length;
				for (int i = 0; i < numericLabelCount; i++)
				{				
					numericLabels[i].ForeColor = value;
				}

				this.inputLabel.ForeColor = value;
				this.inputPanel.ForeColor = value;
				this.unitLabel.ForeColor = value;
				this.titleLabel.ForeColor = value;	
			}
		}

		/// <summary>
		/// Setzt die Hintergrundfarbe für die Eingabefelder.
		/// </summary>
		/// <remarks>Wird auf alle eingehängten Steuerelemente gesetzt.</remarks>
		public Color InputPanelColor
		{
			set
			{ 
				this.inputLabel.BackColor = value;
				this.inputPanel.BackColor = value;
				this.unitLabel.BackColor = value;
				this.titleLabel.BackColor = value;
			}
		}

		/// <summary>
		/// Initalisiert den Eingabepanel zur Eingabe einer Zahl mit zugehöriger Einheit.
		/// </summary>
		/// <param name="numberFormatInfo">Informationen über das Zahlenformat.</param>
		/// <param name="numberText">Text der Zahl.</param>
		/// <param name="unitText">Text der Einheit.</param>
		/// <param name="parameter">Parameter, der mit dem <see cref="CppKeypad"/> im <see cref="AutoAction.EditAccessor"/> geändert wird.</param>
		public void Initialize(object parameter, NumberFormatInfo numberFormatInfo, string numberText, string unitText)
		{
			this.parameter = parameter;
			this.numberFormatInfo = numberFormatInfo;
			InputPanelFields(numberText, unitText);
			((CppLabel)this.numericLabels[13]).Text = numberFormatInfo.NumberDecimalSeparator;
			// The cursor is placed after the last character, so typed digits append to the
			// existing value.
			inputLabel.Cursor = inputLabel.Text.Length;
			inputLabel.CursorOn = true;
			// A new session starts with the spin latch released, so the first Up or Down key can
			// spin again.
			hasSpinned = false;
		}

		/// <summary>
		/// Initalisiert den Eingabepanel zur Eingabe einer Zahl ohne Einheit.
		/// </summary>
		/// <param name="location">Position des Eingabepanels.</param>
		/// <param name="numberFormatInfo">Informationen über das Zahlenformat.</param>
		/// <param name="numberText">Text der Zahl.</param>
		/// <param name="parameter">Parameter, der mit dem <see cref="CppKeypad"/> im <see cref="AutoAction.EditAccessor"/> geändert wird.</param>
		public void Initialize(object parameter, Point location,  NumberFormatInfo numberFormatInfo, string numberText)
		{
			Initialize(parameter, location, numberFormatInfo, numberText, "");
		}

		/// <summary>
		/// Initalisiert den Eingabepanel zur Eingabe einer Zahl <b>mit</b> zugehöriger Einheit.
		/// </summary>
		/// <param name="location">Position des Eingabepanels.</param>
		/// <param name="numberFormatInfo">Informationen über das Zahlenformat.</param>
		/// <param name="numberText">Text der Zahl.</param>
		/// <param name="unitText">Text der Einheit.</param>
		/// <param name="parameter">Parameter, der mit dem <see cref="CppKeypad"/> im <see cref="AutoAction.EditAccessor"/> geändert wird.</param>
		public void Initialize(object parameter, Point location, NumberFormatInfo numberFormatInfo, string numberText, string unitText)
		{
			// Bildschirm-Zuordnung der Tasten ändern, wenn das Eingabepanel zu weit oben steht.
			const int printingAreaTop = 0;
			// This is the top edge the panel would have if the input strip sat on the anchor
			// point. The anchor is reduced by the key panel height (117) plus the title height
			// (40). An anchor at y = 200 gives 43.
			int locationY = location.Y - (this.keyPanel.Height + titlePanelHeight);
			// If that top edge is still below the screen top, the panel opens upward: title first,
			// then keys, with the input strip at the bottom next to the anchor.
			if (locationY > printingAreaTop)
			{
				// In both layouts the panel is placed to the left of the anchor, with its right
				// edge on location.X.
				base.Location = new Point(location.X - this.Width, locationY);

				this.titlePanel.Location = new Point(1, 1);
				this.keyPanel.Location = new Point(0, titlePanelHeight);
				this.inputPanel.Location = new Point(myBorderWidth, this.Height - inputPanelHeight);
			}
			else
			{
				const int printingAreaBottom = 320;
				// Otherwise the panel opens downward with the input strip on top. It is raised in
				// 20-pixel steps until its bottom edge lies above 320. For y = 200 with height
				// 177, the steps go 180, 160, 140, and the loop stops at 140 because 140 + 177 =
				// 317.
				while (location.Y + this.Height >= printingAreaBottom)
				{
					location.Y -= inputPanelHeight; 
				}
				base.Location = new Point(location.X - this.Width, location.Y);

				this.inputPanel.Location = new Point(myBorderWidth, myBorderWidth);
				this.keyPanel.Location = new Point(0, inputPanelHeight);
				// In the downward layout, the title strip moves to the bottom of the panel.
				this.titlePanel.Location = new Point(myBorderWidth, this.Height - titlePanelHeight);
			}

			this.parameter = parameter;
			this.numberFormatInfo = numberFormatInfo;
			InputPanelFields(numberText, unitText);
			((CppLabel)this.numericLabels[13]).Text = numberFormatInfo.NumberDecimalSeparator;
			inputLabel.Cursor = ((CppLabel)this.inputLabel).Text.Length;
			inputLabel.CursorOn = true;
			hasSpinned = false;
		}

		/// <summary>
		/// Setzt eine betragsmäßige Grenze für die einzugebende Zahl in der Maßeinheit des Parameters.
		/// </summary>
		/// <param name="lowest">Unterer Zahlenwert.</param>
		/// <param name="highest">Oberer Zahlenwert.</param>
		/// <param name="step">Schritt beim Drehen des Stellrades.</param>
		/// <remarks>Die Zahl wird beim Drehen des Stellrades automatisch begrenzt. Wird hier 0 übergeben, wird der Wert des 
		/// gesetzten Parameters genommen, er liegt dann schon in den Meßgrenzen des Gerätes.</remarks>
		public override void SetLimits(double lowest, double highest, float step)
		{
			// SetLimits only stores the double limits and step. The float overload keeps a
			// separate set, and both are read outside this file.
			dLowest = lowest;
			dHighest = highest;
			dStep = step;
		}

		/// <summary>
		/// Setzt eine betragsmäßige Grenze für die einzugebende Zahl in der Maßeinheit des Parameters.
		/// </summary>
		/// <param name="lowest">Unterer Zahlenwert.</param>
		/// <param name="highest">Oberer Zahlenwert.</param>
		/// <param name="step">Schritt beim Drehen des Stellrades.</param>
		/// <remarks>Die Zahl wird beim Drehen des Stellrades automatisch begrenzt. Wird hier 0 übergeben, wird der Wert des 
		/// gesetzten Parameters genommen, er liegt dann schon in den Meßgrenzen des Gerätes.</remarks>
		public override void SetLimits(float lowest, float highest, float step)
		{
			fLowest = lowest;
			fHighest = highest;
			fStep = step;
		}

		/// <summary>
		/// Labels ändern, die durch den Kontext gegeben sind (Wahl anderer Parameter)
		/// </summary>
		public string NumberString
		{
			get
			{
				return inputLabel.Text;
			}
			set
			{
				inputLabel.Text = value;
			}
		}

		public string TitleString
		{
			set
			{
				titleLabel.Text = value;
			}
		}


		/// <summary>
		/// Labels ändern, die durch den Kontext gegeben sind (Wahl anderer Parameter)
		/// </summary>
		public string UnitString
		{
			get
			{
				return unitLabel.Text;
			}
		}

		/// <summary>
		/// Ermöglicht den Zugriff auf den Parameter des Eingabepanels.
		/// </summary>
		public object Parameter
		{
			get
			{
				return this.parameter;
			}
		}

		#region CppKeypad members

		#region OnApplying event
		public delegate void OnApplying(bool ok);
		public event OnApplying Applying;
		/// <summary>
		/// Apply parameter value to instrument.
		/// </summary>
		/// <param name="ok">Close = true or Cancel = false.</param>
		public void Apply(bool ok)
		{
			// Apply only raises the event. It does not close the panel and does not reset limits
			// or the parameter.
			if (this.Applying != null) 
			{
				this.Applying(ok);
			}
		}
		#endregion OnApplying event

		#region OnClosing event
		public event OnClosing Closing;
		/// <summary>
		/// Closes this field.
		/// </summary>
		/// <param name="ok">Close = true or Cancel = false.</param>
		public void Close(bool ok)
		{
			if (this.Closing != null) 
			{
				this.Closing(ok);
			}
			// Only the limits are cleared when the panel closes, not the steps. The parameter
			// reference is dropped after the Closing handlers have run, so those handlers can
			// still read Parameter.
			dLowest = 0.0;
			dHighest = 0.0;
			fLowest = 0F;
			fHighest = 0F;
			this.parameter = null;
		}
		#endregion OnClosing event

		public CppLabel InputLabel
		{
			get
			{
				return this.inputLabel;
			}
		}
		
		public CppLabel UnitLabel
		{
			get
			{
				return this.unitLabel;
			}
		}
			
		/// <summary>
		/// Spin wheel event done
		/// </summary>
		public void UpdateDone()
		{
			// This releases the latch that blocks further Up or Down spins until the spin wheel
			// event has been processed.
			hasSpinned = false;
		}

		/// <summary>
		/// One step of the spin wheel: the number in the input field goes up or down by the step,
		/// kept within the limits, and Applying tells the owner. Further steps wait for UpdateDone.
		/// </summary>
		private void Spin(bool up)
		{
			double number;
			if (!double.TryParse(inputLabel.Text, NumberStyles.Float, numberFormatInfo, out number))
				return;
			number += up ? fStep : -fStep;
			if (number > fHighest)
				number = fHighest;
			if (number < fLowest)
				number = fLowest;
			inputLabel.Text = number.ToString(numberFormatInfo);
			hasSpinned = true;
			Apply(true);
		}

		#endregion CppKeypad members

		#region local functions

		/// <summary>
		/// Inserts a text at the cursor position and sets cursor to end of inserted text.
		/// </summary>
		/// <param name="text">New text.</param>
		private void InsertText(string text)
		{
			// A null string inserts nothing and leaves the cursor unchanged.
			if (text == null) return;

			int cursorSave = this.inputLabel.Cursor;
			int insertedLength = text.Length;
			// A negative cursor makes the inserted text replace the whole content. The cursor is
			// still advanced by the inserted length.
			if (cursorSave >= 0)
			{
				text = inputLabel.Text.Substring(0, cursorSave) + text;
				if (inputLabel.Text.Length > cursorSave)
				{
					text += inputLabel.Text.Substring(cursorSave);
				}
			}
			inputLabel.Text = text;
			inputLabel.Cursor += insertedLength;
		}

		private void InputPanelFields(string numberText, string unitText)
		{
			unitLabel.Text = unitText;
			if (unitText != "")
			{
				// The unit field is four pixels wider than its text, to allow for the one-pixel
				// margins on each side. The field is right-aligned against the inner border.
				unitWidth = 4 + unitLabel.GetTextWidth();
				this.unitLabel.Width = unitWidth;
				this.unitLabel.Location = new Point(this.Width - myBorderWidth - unitWidth, 0);
				this.unitLabel.Visible = true;
			}
			else
			{
				// With no unit, the input label takes the whole inner width.
				unitWidth = 0;
				this.unitLabel.Visible = false;					
			}	
			this.inputLabel.Width = this.Width - myBorderWidth * 2 - unitWidth;
			inputLabel.Text = numberText;
		}
		#endregion

		#region CppScanner event hanlders

		private void CppGainInputPanel_Click(object sender, EventArgs e)
		{
			CppLabel numericLabels = (CppLabel) sender;
			
			// The grid labels at indices 3, 7, 11 and 15 are action keys, not characters. Index 3
			// is backspace, 11 is cancel and 15 is accept. Index 7 raises Applying without closing
			// the panel.
			if (numericLabels == this.numericLabels[3])
			{
				this.backSpaceLabel_Click(sender, e);
				return;
			}
			else if (numericLabels == this.numericLabels[7])
			{
				this.Apply(true);
				return;
			}
			else if (numericLabels == this.numericLabels[11])
			{
				this.cancelLabel_Click(sender, e);
				return;
			}
			else if (numericLabels == this.numericLabels[15])
			{
				this.okLabel_Click(sender, e);
				return;
			}
			else
			{
				// Every other key inserts the first character of its face. For index 13, that is
				// the first character of the decimal separator.
				char digit = ((CppLabel) sender).Text.ToCharArray()[0];
				InsertText(digit.ToString());
			}
		}
		#endregion

		#region local event handlers

		private void okLabel_Click(object sender, EventArgs e)
		{
			this.Close(true);
		}

		private void cancelLabel_Click(object sender, EventArgs e)
		{
			this.Close(false);
		}

		private void backSpaceLabel_Click(object sender, EventArgs e)
		{
			string text;
			int cursorSave = inputLabel.Cursor;
			if (cursorSave > 0)
			{
				inputLabel.Cursor--;
				// A "&&" pair in the label text is treated as one character. Backspace removes
				// both characters, and the cursor steps back over both.
				if (cursorSave > 1 && inputLabel.Text.Substring(cursorSave-2, 2) == "&&")
				{
					inputLabel.Cursor--;
				}
				text = inputLabel.Text.Substring(0, inputLabel.Cursor);
				// Any text after the old cursor position is kept, so deleting in the middle does
				// not truncate the value.
				if (inputLabel.Text.Length > cursorSave)
				{
					text += inputLabel.Text.Substring(cursorSave);
				}
				inputLabel.Text = text;
			}
		}

		private void inputLabel_KeyDown(object sender, KeyEventArgs e)
		{
			int cursorSave = inputLabel.Cursor;
			switch (e.KeyData)	// message Ids
			{
				case Keys.Left:
					// Cursor movement skips a "&&" pair as one unit in both directions, so the
					// cursor never lands between the two ampersands.
					if (cursorSave > 1 && inputLabel.Text.Substring(cursorSave - 2, 2) == "&&")
					{
						inputLabel.Cursor -= 2;
					}
					else if (cursorSave > 0) 
					{
						inputLabel.Cursor--;
					}
					break;

				case Keys.Right:
					if (cursorSave + 2 <= inputLabel.Text.Length && inputLabel.Text.Substring(cursorSave, 2) == "&&")
					{
						inputLabel.Cursor += 2;
					}
					else if (cursorSave < inputLabel.Text.Length)
					{
						inputLabel.Cursor++;
					}
					break;

				case Keys.Down:
					// A spin runs only while the latch is released. UpdateDone releases it again.
					if (hasSpinned == false) Spin(false);
					break;

				case Keys.Up:
					if (hasSpinned == false) Spin(true);
					break;

				case Keys.Return:
					this.Close(true);
					break;
			}
		}

		private void inputLabel_Click(object sender, EventArgs e)
		{
			this.inputLabel.IsActive = true;
			this.inputLabel.CursorOn = true;
			// The click event arguments are cast to mouse arguments, so this handler expects to be
			// raised with a MouseEventArgs.
			this.inputLabel.ClickAt = new Point(((MouseEventArgs)e).X, ((MouseEventArgs)e).Y);
		}
		#endregion
				
		public void Cancel()
		{
			this.Close(false);
		}

		#region local attributes

		private const int myBorderWidth = 1;					// up, down, left and right
		private const int KeySize = 30;
		private const int inputPanelHeight = 20;
		private const int titlePanelHeight = 40;
		private char[] digitArray = { '7', '8', '9', ' ',
										'4', '5', '6', '@',
										'1', '2', '3', ' ',
										'0', ' ', '-', ' '  };		// '-' for the negative Sign Key
		private CppLabel inputLabel;
		private CppLabel unitLabel;
		private CppLabel[] numericLabels;
		private CppButton okLabel;
		private CppButton cancelLabel;
		private CppButton backspaceLabel;
		private CppPanel keyPanel;
		private CppPanel inputPanel;
		private int unitWidth = KeySize;
		private object parameter;
		private bool hasSpinned;
		private NumberFormatInfo numberFormatInfo;		
		private CppMultiLineLabel titleLabel; 
		private CppPanel titlePanel;

		private double dLowest;
		private double dHighest;
		private double dStep;
		private float fLowest;
		private float fHighest;
		private float fStep;
		#endregion
		#region IDisposable members
		private bool disposed = false;
		#endregion
	}
}
