/*
 * Drives an on-screen keyboard. Initialize sizes and places the panel around an input position,
 * loads a layout and resets all modifier state; after that, taps on the generated character keys
 * and on the fixed keys edit the text held by inputLabel at its cursor. Each character key finds
 * its output in a keyTable entry string, picking one field by the current KeyMode and caps state,
 * and a dead-key marker in that field switches to a deadTables lookup that composes the next
 * character. The modifier and caps flags, keyMode and deadTable are shared state, and each change
 * to them ends in UpdateKeyMode, whose KeyMode setter repaints every key caption through
 * GetDynamicLabelString. Accepting or cancelling is reported through Close to closingHandler, and
 * OutputString exposes the edited text.
 */
namespace PRIROLOR.BasicEnv.Presentation
{
	using System;
	using System.Collections;
	using System.Drawing;
	using System.Windows.Forms;

	/// <summary>
	/// An on-screen keyboard. It can be drawn towards the bottom of the parent.
	/// </summary>
	public partial class CppKeyboardPanel : CppCompositeControl, IModalControl
	{
		/// <summary>
		/// The numeric values matter: GetDynamicLabelString and label_Click use (int)KeyMode as the
		/// index of the field to read from a key's table entry, where field 0 holds a class
		/// character tested by the caps logic, so Normal reads field 1 and ShiftCtrlAlt reads field
		/// 5.
		/// </summary>
		public enum KeyModes
		{
			Normal = 1,
			Shift,
			Ctrl,
			CtrlAlt,
			ShiftCtrlAlt,
			CzechMode,
			CzechShiftMode
		}

		/// <summary>
		/// Chosen by the caller and passed unchanged to InitializeKeyboard by both Initialize
		/// overloads.
		/// </summary>
		public enum Keyboards
		{
			Czech,
			French,
			German,
			Italian,
			Spanish,
			UK,
			USEnglish,
			USInternational,
			Russian,
			Portuguese,
			Canadian,
			Danish,
			Swedish,
			Slovenian,
			Slovak,
			Romanian,
			SpanishVariation,
			LatinAmerican,
			Dutch,
			BelgianFrench,
			Bulgarian,
			SwissFrench,
			SwissGerman,
			PortugueseBrazilian,
			Norwegian,
			Hungarian,
			Polish214,
			CanadianFrench,
			TurkishQ,
			Serbian,
			Ukranian,
			Lithuanian,
			Greek
		}

		/// <summary>
		/// For use with multi-line labels
		/// </summary>
		/// <param name="inputLocation">The y-coordinate of the topmost point of the parent. The panel
		/// will be drawn above unless there is not enough space</param>
		/// <param name="text">Input text</param>
		/// <param name="keyboardType">Keyboard type</param>
		public void Initialize(Point inputLocation, string text, Keyboards keyboardType)
		{
			titlePanel.Visible = titleLabel.Visible = false;
			
			// The untitled panel is 280 px tall for multi-line input and 120 px otherwise; this
			// must come before the placement below, which uses Height.
			if (multiLine)
				this.Size = new Size(240, 280);
			else
				this.Size = new Size(240, 120);

			InitializeKeyboard(keyboardType);
			
			inputLabel.Reset();
			inputLabel.Text = text; //replace the string
			// Places the cursor after the last character so typing appends to the supplied text.
			inputLabel.Cursor = inputLabel.Text.Length; 

			if (!multiLine)		//don't show it yet if the input is multi-line
			{
				// A negative coordinate in either axis keeps the current location and layout, but
				// the panel is still shown.
				if (inputLocation.X > -1 && inputLocation.Y > -1)
				{
					// Room above: the panel moves up so its bottom edge lies 20 px below
					// inputLocation.Y, with keys on top and the 20 px input row at the bottom;
					// e.g. Y 200 and Height 120 give Location.Y 100 and an input row 100 px down
					// the panel, level with Y.
					if (inputLocation.Y - keyPanel.Height > 0)
					{
						Location = new Point(0, inputLocation.Y - this.Height + 20);
						keyPanel.Location = new Point(0, 0);
						inputPanel.Location = new Point(1, this.Height - 20);
					}
					else
					{
						// Not enough room above: the panel hangs down from inputLocation.Y, with
						// the input row first and the keys starting 19 px lower.
						Location = new Point(0, inputLocation.Y);
						inputPanel.Location = new Point(1, 1);
						keyPanel.Location = new Point(0, 19);
					}
				}
				this.Visible = true;
				this.BringToFront();
			}
			
			// Drops any pending dead key so the first tap after Initialize types a plain
			// character.
			deadTable = null;

			// The flag setters only act on an actual change, so UpdateKeyMode is called
			// afterwards; its KeyMode setter always repaints the captions for the newly loaded
			// layout.
			CapOn = false;
			AltPressed = false;
			AltGrPressed = false;
			ControlPressed = false;
			ShiftPressed = false;
			UpdateKeyMode();
		}

		/// <summary>
		/// For use with single-line labels
		/// </summary>
		/// <param name="inputLocation">The location of the parent</param>
		/// <param name="text">Input text</param>
		/// <param name="keyboardType">Keyboard type</param>
		/// <param name="titleText">Title text</param>
		public void Initialize(Point inputLocation, string text, Keyboards keyboardType, string titleText)
		{			   
			titlePanel.Visible = titleLabel.Visible = true;
			
			// This overload keeps a fixed 240 x 140 size even for multi-line input, though
			// multiLine still decides below whether the panel is shown.
			this.Size = new Size(240, 140);

			InitializeKeyboard(keyboardType);
			
			inputLabel.Reset();
			inputLabel.Text = text; //replace the string
			inputLabel.Cursor = inputLabel.Text.Length; 

			titleLabel.Text = titleText;

			titlePanel.Visible = titleLabel.Visible = true;
						
			if (!multiLine)		//don't show it yet if the input is multi-line
			{
				if (inputLocation.X > -1 && inputLocation.Y > -1)
				{
					// Room above: key panel at the top, then the borderless input row at Height -
					// 38 and the title 18 px below it; with Height 140 that puts the input at 102
					// and the title at 120, and the panel bottom lies 20 px below inputLocation.Y.
					if (inputLocation.Y - keyPanel.Height > 0)
					{
						Location = new Point(0, inputLocation.Y - this.Height + 20);

						inputPanel.Border = BorderStyle.BorderNone;
						keyPanel.Location = new Point(0, 0);
						inputPanel.Location = new Point(1, this.Height - 38);
						titlePanel.Location = new Point(0, inputPanel.Location.Y + 18);
					}
					else
					{
						// Not enough room above: the title sits at the top (its Y works out to 0),
						// the input row below it gets a top border, and the key panel follows
						// directly under the input row.
						Location = new Point(0, inputLocation.Y);
						inputPanel.Location = new Point(0, titlePanel.Size.Height);
						inputPanel.Border = BorderStyle.BorderTop;
						keyPanel.Location = new Point(0, inputPanel.Location.Y + inputPanel.Size.Height);
						titlePanel.Location = new Point(0, inputPanel.Location.Y - titlePanel.Size.Height );
					}
				}
				this.Visible = true;
				this.BringToFront();
			}
			
			deadTable = null;

			CapOn = false;
			AltPressed = false;
			AltGrPressed = false;
			ControlPressed = false;
			ShiftPressed = false;
			UpdateKeyMode();
		}

		/// <summary>
		/// Forwards the scheme to the four CppButton keys, which draw images chosen by ImageName
		/// rather than text; ImageVariant below does the same.
		/// </summary>
		public override string ImageScheme
		{
			get { return base.ImageScheme; }
			set
			{
				base.ImageScheme = value;
				backSpaceLabel.ImageScheme = value;
				enterLabel.ImageScheme = value;
				leftShiftLabel.ImageScheme = value;
				rightShiftLabel.ImageScheme = value;
			}
		}

		public override string ImageVariant
		{
			get { return base.ImageVariant; }
			set
			{
				base.ImageVariant = value;
				backSpaceLabel.ImageVariant = value;
				enterLabel.ImageVariant = value;
				leftShiftLabel.ImageVariant = value;
				rightShiftLabel.ImageVariant = value;
			}
		}

		/// <summary>
		/// Builds the keys found in every layout on rows at y 0, 20, 40, 60 and 80, taking widths
		/// and right-edge positions from the current Width. With Width 240: Backspace at x 208
		/// width 32, Tab width 24, CAP width 33, left Shift width 32, Ctl and Alt at x 0 and 32,
		/// AltGr at x 172, right Ctl at x 208, and Enter two key heights tall from y 20.
		/// </summary>
		void CreateFixedKeys()
		{
			backSpaceLabel = new CppButton(keyPanel);
			backSpaceLabel.Bounds = new Rectangle(208, 0, this.Width - 208, keyHeight);
			backSpaceLabel.ImageName = "BACKSPACE";
			backSpaceLabel.Click += new System.EventHandler(backSpaceLabel_Click);
			backSpaceLabel.MouseDown +=new EventHandler(backSpaceLabel_MouseDown);
			backSpaceLabel.Border = BorderStyle.BorderAll;
			keyPanel.CppControls.Add(backSpaceLabel);
			
			tabLabel = new CppLabel(keyPanel);
			tabLabel.Bounds = new Rectangle(0, 20, (int)(0.5 * (this.Width - 192)), keyHeight);
			tabLabel.Text = "Tab";
			tabLabel.TextAlign = CppTextAlign.MiddleRight;
			tabLabel.Click += new System.EventHandler(tabLabel_Click);
			tabLabel.LeftMargin = 1;
			tabLabel.RightMargin = 1;
			tabLabel.Border = BorderStyle.BorderAll;
			keyPanel.CppControls.Add(tabLabel);
			tabLabel.InvertAtClick = true;

			capsLockLabel = new CppLabel(keyPanel);
			capsLockLabel.Bounds = new Rectangle(0, 40, (int)(0.7 * (this.Width - 192)), keyHeight);
			capsLockLabel.Text = "CAP";
			capsLockLabel.TextAlign = CppTextAlign.MiddleRight;
			capsLockLabel.Click += new System.EventHandler(capsLockLabel_Click);
			capsLockLabel.LeftMargin = 1;
			capsLockLabel.RightMargin = 1;
			capsLockLabel.Border = BorderStyle.BorderAll;
			keyPanel.CppControls.Add(capsLockLabel);
			
			leftShiftLabel = new CppButton(keyPanel);
			leftShiftLabel.Bounds = new Rectangle(0, 60, (int)(0.5 * (this.Width - 176) + 0.5), keyHeight);
			leftShiftLabel.ImageName = "SHIFT";
			leftShiftLabel.Click += new System.EventHandler(shiftLabel_Click);
			leftShiftLabel.Border = BorderStyle.BorderAll;
			keyPanel.CppControls.Add(leftShiftLabel);
			
			rightShiftLabel = new CppButton(keyPanel);
			// Right Shift width with Width 240: (int)(0.5 * 64.5) + 3 = 32 + 3 = 35, so it sits at
			// x 205 and ends flush with the right edge.
			int w = (int)(0.5 * (this.Width - 176 + 0.5)) + 3;
			rightShiftLabel.Bounds = new Rectangle(this.Width - w, 60, w, keyHeight);
			rightShiftLabel.ImageName = "SHIFT";
			rightShiftLabel.Click += new System.EventHandler(shiftLabel_Click);
			rightShiftLabel.Border = BorderStyle.BorderAll;
			keyPanel.CppControls.Add(rightShiftLabel);
			
			leftControlLabel = new CppLabel(keyPanel);
			leftControlLabel.Bounds = new Rectangle(0, 80, 34, keyHeight);
			leftControlLabel.Text = "Ctl";
			leftControlLabel.TextAlign = CppTextAlign.MiddleRight;
			leftControlLabel.Click += new System.EventHandler(ControlLabel_Click);
			leftControlLabel.LeftMargin = 1;
			leftControlLabel.RightMargin = 1;
			leftControlLabel.Border = BorderStyle.BorderAll;
			keyPanel.CppControls.Add(leftControlLabel);

			leftAltLabel = new CppLabel(keyPanel);
			leftAltLabel.Bounds = new Rectangle(32, 80, 34, keyHeight);
			leftAltLabel.Text = "Alt";
			leftAltLabel.TextAlign = CppTextAlign.MiddleRight;
			leftAltLabel.Click += new System.EventHandler(altLabel_Click);
			leftAltLabel.LeftMargin = 1;
			leftAltLabel.RightMargin = 1;
			leftAltLabel.Border = BorderStyle.BorderAll;
			keyPanel.CppControls.Add(leftAltLabel);

			rightControlLabel = new CppLabel(keyPanel);
			rightControlLabel.Bounds = new Rectangle(this.Width - 32, 80, 32, keyHeight);
			rightControlLabel.Text = "Ctl";
			rightControlLabel.TextAlign = CppTextAlign.MiddleRight;
			rightControlLabel.Click += new System.EventHandler(ControlLabel_Click);
			rightControlLabel.LeftMargin = 1;
			rightControlLabel.RightMargin = 1;
			rightControlLabel.Border = BorderStyle.BorderAll;
			keyPanel.CppControls.Add(rightControlLabel);
			
			altGrLabel = new CppLabel(keyPanel);
			altGrLabel.Bounds = new Rectangle(this.Width - 64 - 4, 80, 38, keyHeight);
			altGrLabel.Text = "Alt gr";
			altGrLabel.TextAlign = CppTextAlign.MiddleRight;
			altGrLabel.Click += new System.EventHandler(altGrLabel_Click);
			altGrLabel.LeftMargin = 1;
			altGrLabel.RightMargin = 1;
			altGrLabel.Border = BorderStyle.BorderAll;
			keyPanel.CppControls.Add(altGrLabel);

			enterLabel = new CppButton(keyPanel);
			// Enter width with Width 240: (int)(24 + 0.5) + 4 = 28, placed at x 212 flush right.
			int enterWidth = (int)(0.5 * (this.Width - 192) + 0.5) + 4;
			enterLabel.Bounds = new Rectangle(this.Width - enterWidth, 20, enterWidth, keyHeight * 2);
			enterLabel.ImageName = "ENTER";
			enterLabel.Click += new System.EventHandler(enterLabel_Click);
			enterLabel.MouseDown +=new EventHandler(enterLabel_MouseDown);
			enterLabel.Border = BorderStyle.BorderAll;
			keyPanel.CppControls.Add(enterLabel);
		}
		
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// If you need thread safety, use a lock around these  
			// operations, as well as in your methods that use the resource. 
			if (!disposed)
			{
				// On explicit disposal, detaches each handler from the keys and inputLabel;
				// removing with new delegate instances works because .NET delegates compare equal
				// by target and method.
				if (disposing)
				{
					// Detach the event handlers of the keys and the input label
					for (int i = 0; i < dynamicKeyLabels.Length; i++)
					{
						dynamicKeyLabels[i].Click -= new System.EventHandler(label_Click);
					}
					backSpaceLabel.Click -= new System.EventHandler(backSpaceLabel_Click);
					backSpaceLabel.MouseDown -= new EventHandler(backSpaceLabel_MouseDown);
					tabLabel.Click -= new System.EventHandler(tabLabel_Click);
					enterLabel.Click -= new System.EventHandler(enterLabel_Click);
					enterLabel.MouseDown -= new EventHandler(enterLabel_MouseDown);
					capsLockLabel.Click -= new System.EventHandler(capsLockLabel_Click);
					leftShiftLabel.Click -= new System.EventHandler(shiftLabel_Click);
					rightShiftLabel.Click -= new System.EventHandler(shiftLabel_Click);
					leftControlLabel.Click -= new System.EventHandler(ControlLabel_Click);
					leftAltLabel.Click -= new System.EventHandler(altLabel_Click);
					rightControlLabel.Click -= new System.EventHandler(ControlLabel_Click);
					altGrLabel.Click -= new System.EventHandler(altGrLabel_Click);

					inputLabel.GotActive -= new EventHandler(CppKeyboardPanel_GotActive);
					inputLabel.LostActive -= new EventHandler(CppKeyboardPanel_LostActive);
					inputLabel.Click -= new System.EventHandler(inputLabel_Click);
					inputLabel.KeyDown -= new System.Windows.Forms.KeyEventHandler(KeyBoard_KeyDown);
				}
				// Once set, later Dispose calls skip this block and do not reach the base again.
				disposed = true;
				base.Dispose( disposing );
			}
		}

		/// <summary>
		/// Read back from inputPanel; the setter paints the input and title areas alike.
		/// </summary>
		public Color InputBackColor
		{
			get { return inputPanel.BackColor; }
			set
			{
				inputPanel.BackColor = value;
				inputLabel.BackColor = value;
				titlePanel.BackColor = value;
				titleLabel.BackColor = value;
			}
		}
		
		/// <summary>
		/// Applies the font to the character keys, the text-drawn fixed keys, Enter and the input
		/// label.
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

				for (int i = 0; i < dynamicKeys; i++)
				{
					dynamicKeyLabels[i].Font = value;
				}
				tabLabel.Font = value;
				enterLabel.Font = value;
				capsLockLabel.Font = value;
				leftControlLabel.Font = value;
				leftAltLabel.Font = value;
				rightControlLabel.Font = value;
				altGrLabel.Font = value;
				inputLabel.Font = value;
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
				keyPanel.BackColor = value;
			
				for (int i = 0; i < dynamicKeys; i++)
				{
					dynamicKeyLabels[i].BackColor = value;
				}
				backSpaceLabel.BackColor = value;
				tabLabel.BackColor = value;
				enterLabel.BackColor = value;
				capsLockLabel.BackColor = value;
				leftShiftLabel.BackColor = value;
				rightShiftLabel.BackColor = value;
				leftControlLabel.BackColor = value;
				leftAltLabel.BackColor = value;
				rightControlLabel.BackColor = value;
				altGrLabel.BackColor = value;
			
			}
		}

		/// <summary>
		/// Besides text colour, sets the border and 3D border colours of the four image buttons so
		/// their outlines follow the same colour.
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
				keyPanel.ForeColor = value;

				for (int i = 0; i < dynamicKeys; i++)
				{
					dynamicKeyLabels[i].ForeColor = value;
				}
				backSpaceLabel.ForeColor = value;
				tabLabel.ForeColor = value;
				enterLabel.ForeColor = value;
				capsLockLabel.ForeColor = value;
				leftShiftLabel.ForeColor = value;
				rightShiftLabel.ForeColor = value;
				leftControlLabel.ForeColor = value;
				leftAltLabel.ForeColor = value;
				rightControlLabel.ForeColor = value;
				altGrLabel.ForeColor = value;
				backSpaceLabel.BorderColor = value;
				enterLabel.BorderColor = value;
				leftShiftLabel.BorderColor = value;
				rightShiftLabel.BorderColor = value;
				backSpaceLabel.BorderColor3D = value;
				enterLabel.BorderColor3D = value;
				leftShiftLabel.BorderColor3D = value;
				rightShiftLabel.BorderColor3D = value;

				inputPanel.ForeColor = value;
				inputLabel.ForeColor = value;
				titlePanel.ForeColor = value;
				titleLabel.ForeColor = value;	
			}
		}

		/// <summary>
		/// The current text of inputLabel, including any CRLF pairs typed in multi-line mode.
		/// </summary>
		public string OutputString
		{
			get
			{
				return inputLabel.Text;
			}
		}

		/// <summary>
		/// The setter repaints every character key even when the value is unchanged, which
		/// label_Click relies on to refresh captions after a dead key changes deadTable.
		/// </summary>
		KeyModes KeyMode
		{
			get 
			{
				return keyMode;
			}
			set
			{
				keyMode = value;
				UpdateLabels();
			}
		}
		
		/// <summary>
		/// Returns the caption for a character key using the same field selection as label_Click,
		/// but a dead-key marker is not acted on; while deadTable is set, the caption is the
		/// composed character, or null from the Hashtable when that character has no entry.
		/// </summary>
		private string GetDynamicLabelString(int index)
		{
			string tempString = "";
			char[] tempChar = ((string)keyTable[dynamicKeyCodes[index]]).ToCharArray();
			int stop = tempChar.Length;
			int keyModeNumber = (int)KeyMode;
			// Caps Lock remaps by the class character in field 0: '1' or '5' swaps Normal and
			// Shift, '4' or '5' swaps CtrlAlt and ShiftCtrlAlt, and '9' sends Normal to 6 and
			// Shift to 7. E.g. an entry 1 S a S A, with S the separator, yields a normally and A
			// with caps on; Ctrl mode is never remapped.
			if (CapOn)
			{	
				if (KeyMode == KeyModes.Normal && ((tempChar[0] == '1') || (tempChar[0] == '5')))
					keyModeNumber = 2;
				else if (KeyMode == KeyModes.Shift && ((tempChar[0] == '1') || (tempChar[0] == '5')))
					keyModeNumber = 1;
				else if (KeyMode == KeyModes.CtrlAlt && ((tempChar[0] == '4') || (tempChar[0] == '5')))
					keyModeNumber = 5;
				else if (KeyMode == KeyModes.ShiftCtrlAlt && ((tempChar[0] == '4') || (tempChar[0] == '5')))
					keyModeNumber = 4;
				else if (KeyMode == KeyModes.Normal && tempChar[0] == '9')
					keyModeNumber = 6;
				else if (KeyMode == KeyModes.Shift && tempChar[0] == '9')
					keyModeNumber = 7;
			}

			// j counts fields: each character other than the separator advances it, except a
			// dead-key marker that directly follows a character, which flags that character
			// instead; so each field is one character, optionally followed by the marker.
			int j = -1;
			for (int i = 0; i < stop; i++)
			{
				if (tempChar[i].ToString() != seperatorString)
				{
					if ((tempChar[i].ToString() != deadKeyString) || ((tempChar[i].ToString() == deadKeyString) && ((i == 0) || (tempChar[i-1].ToString() == seperatorString))))
					{
						j++; 
					}  
				}
				// 6 and 7 each match the first of two fields reached, so 6 reads field 5 and 7
				// reads field 6; an entry too short for the chosen field leaves the caption empty.
				if (j == keyModeNumber || (keyModeNumber == 6 && j == 5) || (keyModeNumber == 7 && j == 6))
				{	
					if (deadTable != null)
					{	
						tempString = (string) deadTable[tempChar[i].ToString()];
						break;
					}
					else
					{	
						tempString = tempChar[i].ToString();
						break;
					}
				}
			}
			return tempString;
		}
		/// <summary>
		/// Called by the KeyMode setter; it rebuilds all captions, since mode, caps and deadTable
		/// all feed them.
		/// </summary>
		void UpdateLabels()
		{
			for (int i = 0; i < dynamicKeys; i++)
			{
				dynamicKeyLabels[i].Text = GetDynamicLabelString(i);
			}
		}

		/// <summary>
		/// These flag properties change a key's highlight only when the value actually changes; Alt
		/// highlights only the left Alt key.
		/// </summary>
		bool AltPressed
		{
			get
			{
				return altPressed;
			}
			set
			{
				if (altPressed != value)
				{
					altPressed = value;
					leftAltLabel.InvertColors = value;
				}
			}
		}
		bool AltGrPressed
		{
			get
			{
				return altGrPressed;
			}
			set
			{
				if (altGrPressed != value)
				{
					altGrPressed = value;
					altGrLabel.InvertColors = value;
				}
			}
		}
		/// <summary>
		/// Both Ctl keys share one flag, so tapping either one highlights both.
		/// </summary>
		bool ControlPressed
		{
			get
			{
				return controlPressed;
			}
			set
			{
				if (controlPressed != value)
				{
					controlPressed = value;
					leftControlLabel.InvertColors = value;
					rightControlLabel.InvertColors = value;
				}
			}
		}
		/// <summary>
		/// Shift shows its state by swapping the image of both Shift buttons instead of inverting
		/// colours.
		/// </summary>
		bool ShiftPressed
		{
			get
			{
				return shiftPressed;
			}
			set
			{
				if (shiftPressed != value)
				{
					shiftPressed = value;
					if (shiftPressed)
					{
						leftShiftLabel.ImageName = "SHIFTINVERTED";
						rightShiftLabel.ImageName = "SHIFTINVERTED";
					}
					else
					{
						leftShiftLabel.ImageName = "SHIFT";
						rightShiftLabel.ImageName = "SHIFT";
					}
				}
			}
		}
		/// <summary>
		/// Unlike the other modifiers, caps stays on after a character is typed; only its own key
		/// or Initialize clears it.
		/// </summary>
		bool CapOn
		{
			get
			{
				return capOn;
			}
			set
			{
				if (capOn != value)
				{
					capOn = value;
					capsLockLabel.InvertColors = value;
				}
			}
		}
		/// <summary>
		/// Maps the flags to a mode: Alt with Ctrl, or AltGr, gives CtrlAlt (ShiftCtrlAlt with
		/// Shift); Ctrl alone gives Ctrl unless Shift is on, which wins as Shift; Alt alone leaves
		/// Normal. It never selects CzechMode or CzechShiftMode.
		/// </summary>
		void UpdateKeyMode()
		{
			if (ShiftPressed)
			{
				if ((AltPressed && ControlPressed) || AltGrPressed)
					KeyMode = KeyModes.ShiftCtrlAlt;
				else
					KeyMode = KeyModes.Shift;
			}
			else
			{
				if ((AltPressed && ControlPressed) || AltGrPressed   )
					KeyMode = KeyModes.CtrlAlt;
				else if (ControlPressed)
					KeyMode = KeyModes.Ctrl;
				else
					KeyMode = KeyModes.Normal;				
			}
		}



		/// <summary>
		/// Reports false to closingHandler, the counterpart of Close(true) from Enter.
		/// </summary>
		public void Cancel()
		{
			 Close(false);
		}

		/// <summary>
		/// Reports the result to the closingHandler callback, true for accept and false for cancel. With no
		/// callback attached, closing does nothing.
		/// </summary>
		void Close(bool ok)
		{
			if (closingHandler != null)
			{	
				closingHandler(ok);
			}

		}

		/// <summary>
		/// Inserts at inputLabel.Cursor and advances the cursor by the inserted length: text "abc",
		/// cursor 1, insert "X" gives "aXbc" with cursor 2. A null argument, which a dead-table
		/// lookup with no entry gives, inserts nothing.
		/// </summary>
		private void InsertText(string text)
		{
			if (text == null)
			{	return;
			}

			int cursor = inputLabel.Cursor;
			int textLength = text.Length;
			// With a negative cursor, the inserted text replaces the whole content.
			if (cursor >= 0)
			{	
				text = inputLabel.Text.Substring(0, cursor) + text;
				if (inputLabel.Text.Length > cursor)
				{	
					text += inputLabel.Text.Substring(cursor);
				}
			}
			inputLabel.Text = text;
			inputLabel.Cursor += textLength;
		}

		/// <summary>
		/// Handles a tap on a character key: finds its index, resolves the field as
		/// GetDynamicLabelString does, then either arms a dead key or inserts a character, and
		/// finally releases the one-shot modifiers.
		/// </summary>
		private void label_Click(object sender, System.EventArgs e)
		{
			inputLabel.IsActive = true;
			CppLabel label = (CppLabel) sender;
			int index = -1;
			for (int i = 0; i < dynamicKeys; i++)
			{			
				if (label == dynamicKeyLabels[i])
				{
					index = i; 
					break;
				}
			}
			// Reached only when sender is not one of the first dynamicKeys labels.
			if (index == -1)
			{   
				throw new Exception("Key not found");
			}
			char[] tempChar = ((string)keyTable[dynamicKeyCodes[index]]).ToCharArray();
			int stop = tempChar.Length;
			int keyModeNumber = (int)KeyMode;
			if (CapOn)
			{	
				if (KeyMode == KeyModes.Normal && ((tempChar[0] == '1') || (tempChar[0] == '5')))
					keyModeNumber = 2;
				else if (KeyMode == KeyModes.Shift && ((tempChar[0] == '1') || (tempChar[0] == '5')))
					keyModeNumber = 1;
				else if (KeyMode == KeyModes.CtrlAlt && ((tempChar[0] == '4') || (tempChar[0] == '5')))
					keyModeNumber = 5;
				else if (KeyMode == KeyModes.ShiftCtrlAlt && ((tempChar[0] == '4') || (tempChar[0] == '5')))
					keyModeNumber = 4;
				else if (KeyMode == KeyModes.Normal && tempChar[0] == '9')
					keyModeNumber = 6;
				else if (KeyMode == KeyModes.Shift && tempChar[0] == '9')
					keyModeNumber = 7;
			}

			int j = -1;
			for (int i = 0; i < stop; i++)
			{
				if (tempChar[i].ToString() != seperatorString)
				{
					if ((tempChar[i].ToString() != deadKeyString) || 
						((tempChar[i].ToString() == deadKeyString) && 
						((i == 0) || (tempChar[i-1].ToString() == seperatorString))))
					{
						j++; 
					}  
				}
				if (j == keyModeNumber || (keyModeNumber == 6 && j == 5) || (keyModeNumber == 7 && j == 6))
				{
					// The field's character is followed by a dead-key marker: that character
					// selects a table in deadTables, which then composes the next key typed.
					if (i < stop -1 && tempChar[i+1].ToString() == deadKeyString)
					{	
						// No table for that character: nothing is typed and any pending dead key
						// stays as it was; the modifier release below still runs.
						if (deadTables[tempChar[i].ToString()] == null)
							break;
						deadTable = (Hashtable) deadTables[tempChar[i].ToString()];
						// Forces a repaint so the captions preview the composed characters.
						UpdateKeyMode();
						break;
					}
					else
					{	
						string text;
						if (deadTable == null)
						{
							text = tempChar[i].ToString();	
						}
						else
						{
							// Pending dead key: the typed character is mapped through deadTable
							// (null when there is no combination, so nothing is inserted), then
							// the dead state is cleared and the captions revert.
							text = (string) deadTable[tempChar[i].ToString()];
							deadTable = null;
							UpdateKeyMode();
						}
						InsertText(text);
						break;
					}
				}
			}
			// Shift, Ctrl, Alt and AltGr act for one character only and are released after any
			// character-key tap, even one that inserted nothing.
			if (AltPressed || AltGrPressed || ControlPressed || ShiftPressed)
			{
				AltPressed = false;
				AltGrPressed = false;
				ControlPressed = false;
				ShiftPressed = false;
				UpdateKeyMode();
			}
		}

		/// <summary>
		/// Undoes the pressed look set in enterLabel_MouseDown. In multi-line mode Enter types a
		/// CRLF line break; otherwise it accepts through Close(true).
		/// </summary>
		private void enterLabel_Click(object sender, System.EventArgs e)
		{
			enterLabel.ImageName = "ENTER";
			enterLabel.Capture = false;
			inputLabel.IsActive = true;
			if (multiLine)
			{
				InsertText("\r\n");
			}
			else
			{
				Close(true);
			}
		}
		/// <summary>
		/// Deletes the character before the cursor, or the whole CRLF pair when the cursor sits
		/// just after one, and does nothing at position 0.
		/// </summary>
		private void backSpaceLabel_Click(object sender, System.EventArgs e)
		{
			backSpaceLabel.ImageName = "BACKSPACE";
			backSpaceLabel.Capture = false;
			inputLabel.IsActive = true;
			int cursor = inputLabel.Cursor;
			string newText = "";
			if (cursor > 0)
			{
				inputLabel.Cursor--;
				if (cursor > 1)
				{
					// E.g. "ab\r\nc" with cursor 4: the pair is found, the cursor moves to 2 and
					// the text becomes "ab" + "c" = "abc".
					if (inputLabel.Text.Substring(cursor - 2, 2) == "\r\n")
					{
						inputLabel.Cursor--;
					}
				}
				newText = inputLabel.Text.Substring(0, inputLabel.Cursor);
				if (inputLabel.Text.Length > cursor)
				{
					newText += inputLabel.Text.Substring(cursor);
				}
				inputLabel.Text = newText;
			}
		}
		/// <summary>
		/// Tab inserts nothing; the tap only reactivates the input.
		/// </summary>
		private void tabLabel_Click(object sender, System.EventArgs e)
		{
			inputLabel.IsActive = true;
		}
		private void shiftLabel_Click(object sender, System.EventArgs e)
		{ 
			inputLabel.IsActive = true;
			ShiftPressed = !ShiftPressed;
			UpdateKeyMode();
		}
		private void capsLockLabel_Click(object sender, System.EventArgs e)
		{
			inputLabel.IsActive = true;
			CapOn = !CapOn;
			UpdateKeyMode();      
		}
		private void ControlLabel_Click(object sender, System.EventArgs e)
		{
			inputLabel.IsActive = true;
			ControlPressed = !ControlPressed;
			UpdateKeyMode();      
		}
		private void altLabel_Click(object sender, System.EventArgs e)
		{
			inputLabel.IsActive = true;
			AltPressed = !AltPressed;
			UpdateKeyMode();      
		}
		private void altGrLabel_Click(object sender, System.EventArgs e)
		{
			inputLabel.IsActive = true;
			AltGrPressed = !AltGrPressed;
			UpdateKeyMode();      
		}
		
		/// <summary>
		/// Hardware keys: Left and Right step over a CRLF pair as one unit, Enter accepts, and Up
		/// and other keys are ignored. KeyData includes modifier bits, so e.g. Shift+Left matches
		/// no case.
		/// </summary>
		private void KeyBoard_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			int cursor = inputLabel.Cursor;
			switch (e.KeyData)
			{
				
				// E.g. cursor 4 in "ab\r\nc" moves to 2; with cursor 1 or less it steps back once
				// unless already at 0.
				case System.Windows.Forms.Keys.Left:
					if (cursor > 1)
					{
						if (inputLabel.Text.Substring(cursor - 2, 2) == "\r\n")
						{
							inputLabel.Cursor -= 2;
						}
						else
						{
							if (cursor > 0)
							{
								inputLabel.Cursor--;
							}
						}
					}
					else
					{
						if (cursor > 0)
						{
							inputLabel.Cursor--;
						}
					}
					break;
				case System.Windows.Forms.Keys.Right:
					if (cursor + 2 <= inputLabel.Text.Length)
					{
						if (inputLabel.Text.Substring(cursor, 2) == "\r\n")
						{
							inputLabel.Cursor += 2;
						}
						else
						{

							if (cursor < inputLabel.Text.Length)
							{
								inputLabel.Cursor ++;
							}
						}
					}
					else
					{
						if (cursor < inputLabel.Text.Length)
						{
							inputLabel.Cursor ++;
						}
					}
					break;
				// Unlike the on-screen Enter, this accepts even in multi-line mode.
				case System.Windows.Forms.Keys.Enter:
					Close(true);
					break;
				case System.Windows.Forms.Keys.Up:
					break;
			}

		}

		/// <summary>
		/// Treats the event args as MouseEventArgs and hands the tap point to inputLabel as
		/// ClickAt.
		/// </summary>
		private void inputLabel_Click(object sender, System.EventArgs e)
		{
			inputLabel.IsActive = true;
			inputLabel.ClickAt = new Point (((MouseEventArgs)e).X, ((MouseEventArgs)e).Y);
		}

		
		/// <summary>
		/// The input cursor is drawn only while inputLabel is active.
		/// </summary>
		private void CppKeyboardPanel_GotActive(object sender, System.EventArgs e)
		{
			inputLabel.CursorOn = true;
		}

		private void CppKeyboardPanel_LostActive(object sender, System.EventArgs e)
		{
			inputLabel.CursorOn = false;
		}

		/// <summary>
		/// The pressed look and mouse capture last until the matching Click handler restores the
		/// image and releases capture; Backspace below works the same way.
		/// </summary>
		private void enterLabel_MouseDown(object sender, System.EventArgs e)
		{
			enterLabel.ImageName = "ENTERINVERTED";
			enterLabel.Capture = true;
		}

		private void backSpaceLabel_MouseDown(object sender, System.EventArgs e)
		{
			backSpaceLabel.ImageName = "BACKSPACEINVERTED";
			backSpaceLabel.Capture = true;
		}
	}
}
