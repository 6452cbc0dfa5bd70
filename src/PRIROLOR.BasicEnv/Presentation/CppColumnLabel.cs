/*
 * Wraps a native column label control that shows a list of values in rows, optionally split into
 * two side-by-side columns (wrap) and optionally scrolled in steps of 8 rows. Initialize must be
 * called before use: it stores the row and value counts and the cursor button, works out the
 * scroll offset for the starting cursor, and only then attaches the active/inactive handlers,
 * which use that button. Keyboard moves (MoveUp, MoveDown, MoveLeft, MoveRight), mouse clicks and
 * ScrollUp/ScrollDown all update the same offset, scroll, cursorPos and cursorAtLine fields and
 * then move the cursor button with setActiveCursor. Smiley images are built from a name, variant
 * and scheme and sent to the native control per status category.
 */
using System;
using System.Runtime.InteropServices;
using System.Drawing;

namespace PRIROLOR.BasicEnv.Presentation
{
	public class CppColumnLabel : CppControl, IMultiline, IMulticolumn, IScrollable
	{
		public delegate void OnSmileyClicked(int x, int y, int frequencyIndex, string frequencyText);
		/// <summary>
		/// Raised only when a click lands in a smiley zone of the current table type; passes the
		/// click x, y shifted down 20 pixels, the absolute row index and that row's text from
		/// RowTexts, or "" when none is set.
		/// </summary>
		public event OnSmileyClicked SmileyClicked;

		/// <summary>
		/// Guards Dispose so handler removal and base.Dispose run only once.
		/// </summary>
		private bool disposed = false;

		/// <summary>
		/// Border state kept on the managed side because every native border call needs style,
		/// width and colour together.
		/// </summary>
		private int borderWidth = 1;
		
		private BorderStyle border = BorderStyle.BorderNone;
		/// <summary>
		/// Button moved by setActiveCursor to mark the cursor row; its border shows whether this
		/// label is active.
		/// </summary>
		private CppButton activeCursor = null;

		/// <summary>
		/// Optional texts indexed by absolute row, read only to fill the text argument of
		/// SmileyClicked.
		/// </summary>
		private string[] rowTexts = null;

		/// <summary>
		/// When false, CanScrollUp and CanScrollDown report false and MoveUp/MoveDown use the
		/// cursor position directly as the screen line.
		/// </summary>
		private bool scrollPossible = false;

		/// <summary>
		/// The native control reports vertical position with the same enum as horizontal: AlignLeft
		/// means top, AlignCenter middle and AlignRight bottom.
		/// </summary>
		public CppTextAlign TextAlign
		{
			get
			{
				CppExternal.EnumTextAlignment cppAlignH = CppExternal.EnumTextAlignment.AlignLeft;
				CppExternal.EnumTextAlignment cppAlignV = CppExternal.EnumTextAlignment.AlignLeft;
				// A return of 0 from the native call means failure; every native wrapper in this
				// class turns it into InvalidOperationException.
				if (CppExternal.CppGetTextAlignment(cppControl, out cppAlignH, out cppAlignV) == 0)
				{
					throw new System.InvalidOperationException("Could not retrieve the text alignment from the C++ form");
				}

				switch (cppAlignH)
				{
					case CppExternal.EnumTextAlignment.AlignLeft:
						switch (cppAlignV)
						{
							case CppExternal.EnumTextAlignment.AlignLeft:
								return CppTextAlign.TopLeft;
							case CppExternal.EnumTextAlignment.AlignCenter:
								return CppTextAlign.MiddleLeft;
							case CppExternal.EnumTextAlignment.AlignRight:
								return CppTextAlign.BottomLeft;
						}
						break;
					case CppExternal.EnumTextAlignment.AlignCenter:
						switch (cppAlignV)
						{
							case CppExternal.EnumTextAlignment.AlignLeft:
								return CppTextAlign.TopCenter;
							case CppExternal.EnumTextAlignment.AlignCenter:
								return CppTextAlign.MiddleCenter;
							case CppExternal.EnumTextAlignment.AlignRight:
								return CppTextAlign.BottomCenter;
						}
						break;
					case CppExternal.EnumTextAlignment.AlignRight:
						switch (cppAlignV)
						{
							case CppExternal.EnumTextAlignment.AlignLeft:
								return CppTextAlign.TopRight;
							case CppExternal.EnumTextAlignment.AlignCenter:
								return CppTextAlign.MiddleRight;
							case CppExternal.EnumTextAlignment.AlignRight:
								return CppTextAlign.BottomRight;
						}
						break;
				}

				// Any combination not matched above falls back to TopLeft instead of throwing.
				return CppTextAlign.TopLeft;
			}

			set
			{
				CppExternal.EnumTextAlignment cppAlignH = CppExternal.EnumTextAlignment.AlignLeft;
				CppExternal.EnumTextAlignment cppAlignV = CppExternal.EnumTextAlignment.AlignLeft;

				switch (value)
				{
					case CppTextAlign.TopLeft:
						cppAlignH = CppExternal.EnumTextAlignment.AlignLeft;
						cppAlignV = CppExternal.EnumTextAlignment.AlignLeft;
						break;
					case CppTextAlign.TopCenter:
						cppAlignH = CppExternal.EnumTextAlignment.AlignCenter;
						cppAlignV = CppExternal.EnumTextAlignment.AlignLeft;
						break;
					case CppTextAlign.TopRight:
						cppAlignH = CppExternal.EnumTextAlignment.AlignRight;
						cppAlignV = CppExternal.EnumTextAlignment.AlignLeft;
						break;
					case CppTextAlign.MiddleLeft:
						cppAlignH = CppExternal.EnumTextAlignment.AlignLeft;
						cppAlignV = CppExternal.EnumTextAlignment.AlignCenter;
						break;
					case CppTextAlign.MiddleCenter:
						cppAlignH = CppExternal.EnumTextAlignment.AlignCenter;
						cppAlignV = CppExternal.EnumTextAlignment.AlignCenter;
						break;
					case CppTextAlign.MiddleRight:
						cppAlignH = CppExternal.EnumTextAlignment.AlignRight;
						cppAlignV = CppExternal.EnumTextAlignment.AlignCenter;
						break;
					case CppTextAlign.BottomLeft:
						cppAlignH = CppExternal.EnumTextAlignment.AlignLeft;
						cppAlignV = CppExternal.EnumTextAlignment.AlignRight;
						break;
					case CppTextAlign.BottomCenter:
						cppAlignH = CppExternal.EnumTextAlignment.AlignCenter;
						cppAlignV = CppExternal.EnumTextAlignment.AlignRight;
						break;
					case CppTextAlign.BottomRight:
						cppAlignH = CppExternal.EnumTextAlignment.AlignRight;
						cppAlignV = CppExternal.EnumTextAlignment.AlignRight;
						break;
				}

				if (CppExternal.CppSetTextAlignment(cppControl, cppAlignH, cppAlignV) == 0)
				{
					throw new System.InvalidOperationException("Could not set the text alignment for the C++ control");
				}
			}
		}

		public CppColumnLabel(System.Windows.Forms.Form parent)
			: base(parent)
		{

			// Creates the native control under the parent window handle; cppControl is filled here
			// and is used by every later native call.
			if (CppExternal.CppCreateControl(hWndParent, "BasicEnvCppColumnLabel", out cppControl) == 0)
			{
				throw new System.InvalidOperationException("Could not create C++ column label control");
			}
			InitializeInput();

			// The click handler casts its EventArgs to MouseEventArgs, so Click must be raised
			// with mouse coordinates.
			this.Click += new EventHandler(CppScrollLabel_Click);
		}

		public CppColumnLabel(CppControl parent) 
			: base(parent)
		{
			if (CppExternal.CppCreateControl(hWndParent, "BasicEnvCppColumnLabel", out cppControl) == 0)
			{
				throw new System.InvalidOperationException("Could not create C++ label control");
			}
			InitializeInput();

			this.Click += new EventHandler(CppScrollLabel_Click);
		}

		protected override void Dispose(bool disposing)
		{
			// Check to see if Dispose has already been called.
			if(!this.disposed)
			{
				if(disposing) 
				{
					// Dispose any objects that this control created and aggregates
					this.activeCursor = null;
					this.Click -= new EventHandler(CppScrollLabel_Click);
					
					// Dispose any events created by this control
					this.GotActive	-= new EventHandler(CppScrollLabel_GotActive);
					this.LostActive -= new EventHandler(CppScrollLabel_LostActive);
				}			
			
				this.disposed = true;

				// Runs only on the first call, whether or not disposing is true.
				base.Dispose(disposing);
			}
		}

		public Point ClickAt
		{
			set
			{
				if (CppExternal.CppSetClickAt(cppControl, value.X, value.Y) == 0)
				{
					throw new System.InvalidOperationException("Could not click at C++ label control");
				}
			}
		}

		public bool InvertColors
		{
			set
			{
				if (CppExternal.CppSetInvertColors(cppControl, value) == 0)
				{
					throw new System.InvalidOperationException("Could set invert colors at C++ label control");
				}
			}
		}

		public BorderStyle Border
		{
			set
			{
				border = value;
				if (!IsActive)
				{
					// Colours are masked to the low 24 bits, dropping alpha, so the native side
					// gets plain RGB; while active, the border is left to the active-element
					// settings.
					if (CppExternal.CppSetBorder(cppControl, (int)border, borderWidth, this.ForeColor.ToArgb() & 0xFFFFFF, this.ForeColor.ToArgb() & 0xFFFFFF) == 0)
					{
						throw new System.InvalidOperationException("Could set border at C++ label control");
					}
				}
			}
		}

		public int BorderWidth
		{
			set
			{
				borderWidth = value;
				if (!IsActive)
				{
					if (CppExternal.CppSetBorder(cppControl, (int)border, borderWidth, this.ForeColor.ToArgb() & 0xFFFFFF, this.ForeColor.ToArgb() & 0xFFFFFF) == 0)
					{
						throw new System.InvalidOperationException("Could set border at C++ label control");
					}
				}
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
				if (!IsActive)
				{
					if (CppExternal.CppSetBorder(cppControl, (int)border, borderWidth, this.ForeColor.ToArgb() & 0xFFFFFF, this.ForeColor.ToArgb() & 0xFFFFFF) == 0)
					{
						throw new System.InvalidOperationException("Could set border at C++ label control");
					}
				}
				else
				{
					// While active, the native border uses ActiveElementWidth and
					// ActiveElementColor instead of the stored border style, width and fore
					// colour.
					if (CppExternal.CppSetBorder(cppControl, 0xFFFF, ActiveElementWidth, ActiveElementColor.ToArgb() & 0xFFFFFF, ActiveElementColor.ToArgb() & 0xFFFFFF) == 0)
					{
						throw new System.InvalidOperationException("Could set border at C++ label control");
					}
				}
			}
		}

		public string[] RowTexts
		{
			set
			{
				rowTexts = value;
			}
		}

		public void DefineColumns(int tableType, int noOfColumns, int colHeight, bool wrap)
		{
			// Stored so the click handler can pick the smiley hit zones that match this table
			// layout.
			this.tableType = tableType;
			if (CppExternal.CppDefineColumns(cppControl, tableType, noOfColumns, colHeight, wrap) == 0)
			{
				throw new System.InvalidOperationException("Could not define columns at C++ label control.");
			}
		}

		public void SetColumnText(int colNumber, string text)
		{
			if (CppExternal.CppSetColumnText(cppControl, colNumber, text) == 0)
			{
				throw new System.InvalidOperationException("Could not set column text at C++ label control.");
			}
		}

		public void ResetStatusIcons(int columnNumber)
		{
			// Only columns 0 and 1 are accepted.
			if (columnNumber < 0 || columnNumber > 1)
			{
				throw new System.ArgumentOutOfRangeException("SetStatusIcons, range: 0 <= columnNumber <= 1");
			}

			int[] statusCategoryId = null;
			// Sends a null array with size 0 to clear the status icons of the column.
			if (CppExternal.CppSetStatus(cppControl, statusCategoryId, 0, columnNumber) == 0)
			{
				throw new System.InvalidOperationException("Could not set spectrum status of C++ column label control.");
			}
		}


		public void SetStatusIcons(int columnNumber, int[] statusCats)
		{
			if (columnNumber < 0 || columnNumber > 1)
			{
				throw new System.ArgumentOutOfRangeException("SetStatusIcons, range: 1 <= columnNumber <= 2");
			}

			// statusCats must not be null, since its Length is read before the native call.
			int size = statusCats.Length;
			if (CppExternal.CppSetStatus(cppControl, statusCats, size, columnNumber) == 0)
			{
				throw new System.InvalidOperationException("Could not set spectrum status of C++ column label control.");
			}
		}

		public string SmileyNeutralImageName
		{
			get
			{
				return smileyNeutralImageName;
			}
			set
			{
				smileyNeutralImageName = value;
				UpdateNeutralImage();
			}
		}

		public string SmileyUnhappyImageName
		{
			get
			{
				return smileyUnhappyImageName;
			}
			set
			{
				smileyUnhappyImageName = value;
				UpdateUnhappyImage();
			}
		}

		public string SmileyExcludeImageName
		{
			get
			{
				return smileyExcludeImageName;
			}
			set
			{
				smileyExcludeImageName = value;
				UpdateExcludeImage();
			}
		}

		public override string ImageScheme
		{
			get	
			{
				return imageScheme;
			}
			set
			{
				// Changing scheme or variant rebuilds and resends all three smiley images.
				imageScheme = value;
				UpdateNeutralImage();
				UpdateUnhappyImage();
				UpdateExcludeImage();
			}
		}

		public override string ImageVariant
		{
			get	
			{
				return imageVariant;
			}
			set
			{
				imageVariant = value;
				UpdateNeutralImage();
				UpdateUnhappyImage();
				UpdateExcludeImage();
			}
		}

		private void UpdateNeutralImage()
		{
			// Builds name[_variant]_scheme; for name "n", variant "v" and scheme "s" the id is
			// "n_v_s", and with an empty variant "n_s".
			string imageName = smileyNeutralImageName;
			if (imageVariant != "")
			{
				imageName += "_" + imageVariant;
			}
			imageName += "_" + imageScheme;

			// Nothing is sent until both the name and the scheme are set, so the stored id stays
			// at its last value until then.
			if ((smileyNeutralImageName != "") && (imageScheme != ""))
			{
				SetSmileyId(CppExternal.StatusCategory.yellow, imageName);
				smileyNeutralImageId = imageName;
			}
		}

		private void UpdateUnhappyImage()
		{
			string imageName = smileyUnhappyImageName;
			if (imageVariant != "")
			{
				imageName += "_" + imageVariant;
			}
			imageName += "_" + imageScheme;

			if ((smileyUnhappyImageName != "") && (imageScheme != ""))
			{
				SetSmileyId(CppExternal.StatusCategory.red, imageName);
				smileyUnhappyImageId = imageName;
			}
		}

		private void UpdateExcludeImage()
		{
			string imageName = smileyExcludeImageName;
			if (imageVariant != "")
			{
				imageName += "_" + imageVariant;
			}
			imageName += "_" + imageScheme;

			if ((smileyExcludeImageName != "") && (imageScheme != ""))
			{
				SetSmileyId(CppExternal.StatusCategory.exclude, imageName);
				smileyExcludeImageId = imageName;
			}
		}

		public string SmileyNeutralImageId
		{
			get
			{
				return smileyNeutralImageId;
			}
		}

		public string SmileyUnhappyImageId
		{
			get
			{
				return smileyUnhappyImageId;
			}
		}

		public string SmileyExcludeImageId
		{
			get
			{
				return smileyExcludeImageId;
			}
		}

		
		/// <summary>
		/// The ids built above always contain an underscore because "_" + scheme is appended. If
		/// the text before the first underscore is empty, null is sent instead of the full id.
		/// </summary>
		private void SetSmileyId(CppExternal.StatusCategory category, string imageID)
		{
			string shortId = imageID;
			int pos = shortId.IndexOf("_");
			shortId = (shortId.Remove(pos, shortId.Length - pos) == "" ? null : shortId);

			if (CppExternal.CppSetSmileyImageID(cppControl, (int)category, shortId) == 0)
			{
				throw new System.InvalidOperationException("Could not set image of CppColumnLabel control");
			}
		}

		private void CppScrollLabel_Click(object sender, System.EventArgs e)
		{
			if (!IsActive)
			{
				IsActive = true;
			}
			// Converts a click into a screen line, marks that row as the cursor and, for table
			// types 3, 4 and 5, checks whether x lies in a smiley column.
			int x = ((System.Windows.Forms.MouseEventArgs)e).X;
			int y = ((System.Windows.Forms.MouseEventArgs)e).Y;
			// Rows start 20 pixels down and are 15 pixels high, so y = 50 gives line 2; anything
			// outside lines 0 to 17 is ignored rather than moving the cursor.
			int clickedLine = (y - 20) / 15;
			if (clickedLine < 0 || clickedLine > 17)
			{
				return;
			}
			cursorAtLine = clickedLine;
			bool isSmiley = false;
			switch (tableType)
			{
				case 3:
					// Type 3 has smileys at x 118 to 132 and 192 to 206; type 4 at 118 to 132
					// unwrapped or 105 to 119 and 225 to 239 wrapped; type 5 at 118 to 132.
					if ((x > 117 && x < 133) || (x > 191 && x < 207))
					{
						isSmiley = true;
					}
					break;
				case 4:
					if ((!wrap && x > 117 && x < 133) || (wrap && ((x > 104 && x < 120) || (x > 224 && x < 240))))
					{
						isSmiley = true;
					}
					break;
				case 5:
					if ((x > 117 && x < 133))
					{
						isSmiley = true;
					}
					break;
			}

			if (wrap)
			{
				cursorAtLine = (x < 120) ? cursorAtLine : cursorAtLine + noOfRows;
				cursorPos = cursorAtLine;
			}
			else
			{
				cursorPos = this.offset + cursorAtLine;
			}
			setActiveCursor();

			if (isSmiley)
			{
				if (SmileyClicked != null)
				{
					string frequencyTextLine = (rowTexts != null && ((cursorAtLine + offset) < rowTexts.Length)) ? rowTexts[cursorAtLine + offset] : "";
					SmileyClicked(x, (y + 20), (cursorAtLine + offset), frequencyTextLine);
				}
			}
		}

		public void Initialize(CppButton activeCursorButton, bool scrollable, bool wrapped, int rows, int values, int corsorPosition)
		{
			// Detaching first keeps repeated Initialize calls from attaching the handlers twice.
			GotActive	-= new EventHandler(CppScrollLabel_GotActive);
			LostActive	-= new EventHandler(CppScrollLabel_LostActive);

			this.scrollPossible = scrollable;
			this.wrap = wrapped;
			this.noOfRows = rows;
			this.noOfValues = values;
			this.activeCursor = activeCursorButton;

			this.cursorAtLine = 0;
			this.cursorPos = corsorPosition;
			this.offset = 0;
			this.scroll = 0;
			// scrollSteps is the rounded-up count of 8-row steps: 30 values in 10 rows leave 20
			// hidden rows, giving 2 full steps plus one for the remaining 4, so 3.
			int scrollRange = noOfValues - noOfRows;
			if (scrollRange > 0)
			{
				this.step = 8;
				this.scrollSteps = scrollRange / step + ((scrollRange % step) > 0 ? 1 : 0);
			}
			else
			{
				this.step = 0;
				this.scrollSteps = 0;
			}

			if (CppExternal.CppSetMultiLine(cppControl, true) == 0)
			{
				throw new System.InvalidOperationException("Could not set multiline at the CppScrollLabel");
			}

			if (CppExternal.CppSetVisibleArea(cppControl, 0, rows) == 0)
			{
				throw new System.InvalidOperationException("Could not set visible area at the CppScrollLabel");
			}

			cursorAtLine = cursorPos;
			if (scrollable)
			{
				while (cursorAtLine > offset + step - 1 + (step / 2) && scroll < scrollSteps)
				{
					offset += step;
					scroll++;
				}
				// When every step has been used the offset is pinned to the last full page
				// (noOfValues - noOfRows), which need not be a multiple of step.
				if (scroll >= scrollSteps && scrollSteps > 0)
				{
					offset = noOfValues - noOfRows;
					scroll = scrollSteps;
				}
				cursorAtLine = cursorPos - offset;
			}
			setActiveCursor();

			// Attached only after activeCursor is set, since both handlers change its border.
			GotActive	+= new EventHandler(CppScrollLabel_GotActive);
			LostActive	+= new EventHandler(CppScrollLabel_LostActive);
		}

		/// <summary>
		/// Absolute index of the cursor value, counting from the first value and not from the
		/// visible top.
		/// </summary>
		public int Cursor
		{
			get { return cursorPos; }
		}
		
		private void CppScrollLabel_GotActive(object sender, System.EventArgs e)
		{
			if (!IsActive)
			{
				IsActive = true;
			}
			activeCursor.Border = BorderStyle.BorderAll;
		}

		private void CppScrollLabel_LostActive(object sender, System.EventArgs e)
		{
			if (IsActive)
			{
				IsActive = false;
			}
			activeCursor.Border = BorderStyle.BorderNone;
		}

		private void setActiveCursor()
		{
			int left = 0;
			int top = 21;
			if (wrap && cursorPos >= noOfRows)
			{
				left = 120;
				top += (cursorAtLine - noOfRows) * 15;
			}
			else
			{
				top += cursorAtLine * 15;
			}
			

			activeCursor.Bounds = new Rectangle(left, top, 9, 14);
		}

		/// <summary>
		/// Scrolls the view but keeps the cursor on the same screen line, so cursorPos moves with
		/// the offset.
		/// </summary>
		public void ScrollUp()
		{
			doScrollUp();
			cursorPos = this.offset + cursorAtLine;
		}

		/// <summary>
		/// Steps back to a multiple of step; from the pinned offset 20 with scroll 3 and step 8
		/// this gives scroll 2 and offset 16. ScrollChanged is raised only if the offset was above
		/// 0.
		/// </summary>
		private void doScrollUp()
		{
			if (offset > 0)
			{
				if (offset - step >= 0)
				{
					scroll--;
					offset = scroll * step;
				}
				else
				{
					offset = 0;
					scroll = 0;
				}
				OnScrollChanged();
			}
		}

		public void ScrollDown()
		{
			doScrollDown();
			cursorPos = this.offset + cursorAtLine;
		}

		/// <summary>
		/// Advances one step unless that would reach or pass the last page, in which case the
		/// offset is pinned there: from 16 with 30 values and 10 rows, 24 is not below 20, so
		/// offset becomes 20 and scroll becomes ScrollSteps.
		/// </summary>
		private void doScrollDown()
		{
			if (offset < noOfValues - noOfRows)
			{
				if (offset + step < noOfValues - noOfRows)
				{
					scroll++;
					offset = scroll * step;
				}
				else
				{
					offset = noOfValues - noOfRows;
					scroll = this.ScrollSteps;
				}
				OnScrollChanged();
			}
		}

		public bool CanScrollUp
		{
			get
			{
				if (scrollPossible && offset > 0)
				{
					return true;
				}
				return false;
			}
		}

		public bool CanScrollDown
		{
			get
			{
				if (scrollPossible && offset < (noOfValues - noOfRows))
				{
					return true;
				}
				return false;
			}
		}

		public int ScrollSteps
		{
			get
			{
				return scrollSteps;
			}
		}

		/// <summary>
		/// Setting Scroll changes only the step counter; offset and cursor are not recomputed.
		/// </summary>
		public int Scroll
		{
			get
			{
				return scroll;
			}
			set
			{
				scroll = value;
			}
		}

		public event EventHandler ScrollStepsChanged;
		public event EventHandler ScrollChanged;

		public int Offset
		{
			get
			{
				return offset;
			}
		}

		public void OnScrollStepsChanged()
		{
			if (ScrollStepsChanged != null)
			{
				ScrollStepsChanged(this, null);
			}
		}

		public void OnScrollChanged()
		{
			if (ScrollChanged != null)
			{
				ScrollChanged(this, null);
			}
		}

		#region IMultiline members

		/// <summary>
		/// At the last value the label gives up focus by clearing IsActive and returns false;
		/// otherwise the cursor moves one value and the view scrolls once it leaves the visible
		/// rows.
		/// </summary>
		public bool MoveDown()
		{
			if (cursorPos >= noOfValues - 1)
			{
				this.IsActive = false;
				return false;
			}
			cursorPos++;
			if (scrollPossible)
			{
				if (cursorPos >= offset + noOfRows)
				{
					doScrollDown();
				}
				cursorAtLine = cursorPos - offset;
			}
			else
			{
				cursorAtLine = cursorPos;
			}
			setActiveCursor();
			return true;
		}

		/// <summary>
		/// Returns false at the first value without changing IsActive. A position past the end is
		/// first brought back to the last value.
		/// </summary>
		public bool MoveUp()
		{
			if (cursorPos <= 0)
			{
				return false;
			}
			if (cursorPos < noOfValues)
			{
				cursorPos--;
			}
			else
			{
				cursorPos = noOfValues - 1;
			}
			if (scrollPossible)
			{
				if (cursorPos < offset)
				{
					doScrollUp();
				}
				cursorAtLine = cursorPos - offset;
			}
			else
			{
				cursorAtLine = cursorPos;
			}
			setActiveCursor();
			return true;
		}

		public bool IsActiveTop
		{
			set
			{
				if (!IsActive)
				{
					this.IsActive = true;
				}
			}
		}

		public bool IsActiveBottom
		{
			set
			{
				if (!IsActive)
				{
					this.IsActive = true;
				}
			}
		}

		#endregion

		#region IMulticolumn members

		public void Return()
		{
		}

		public string GetTextLine(int lineNumber, int position)
		{
			return null;
		}

		public bool MoveRight()
		{
			if (wrap && cursorAtLine < noOfRows && cursorAtLine + noOfRows < noOfValues)
			{
				cursorAtLine += noOfRows;
				cursorPos = cursorAtLine;
				setActiveCursor();
				return true;
			}
			return false;
		}

		/// <summary>
		/// Jumps back from the right column to the same row in the left column.
		/// </summary>
		public bool MoveLeft()
		{
			if (wrap && cursorAtLine >= noOfRows)
			{
				cursorAtLine -= noOfRows;
				cursorPos = cursorAtLine;
				setActiveCursor();
				return true;
			}
			return false;
		}

		#endregion

		private string smileyNeutralImageId = "";
		private string smileyUnhappyImageId = "";
		private string smileyExcludeImageId = "";
		private string smileyNeutralImageName = "";
		private string smileyUnhappyImageName = "";
		private string smileyExcludeImageName = "";
		private string imageScheme = "";
		private string imageVariant = "";

		/// <summary>
		/// offset is the index of the first visible value, scroll the number of steps taken,
		/// cursorPos the absolute cursor index and cursorAtLine the cursor row on screen, which in
		/// wrap mode runs across both columns.
		/// </summary>
		private int noOfRows = 0;
		private int noOfValues = 0;
		private int offset = 0;
		private int step = 1;
		private int scroll = 0;
		private int scrollSteps = 0;
		private int cursorAtLine = 0;
		private int cursorPos = 0;

		private int tableType = 0;
		private bool wrap = false;
	}
}
