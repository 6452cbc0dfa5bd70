/*
 * Shows scrollable multi-line text in a native "BasicEnvCppLabel" control, built on
 * CppScollableMultilineBase. Properties forward to CppExternal and throw InvalidOperationException
 * when a call returns 0. Setting Text refreshes TotalLines from the native line count. It then
 * either scrolls down once per added line when AutoScrollToBottom is on, or resends the visible
 * area, and finally recomputes activeAt as the cursor line relative to Scroll. UpdateScroll,
 * resizing and click handling all treat a text row as 16 pixels high.
 */
namespace PRIROLOR.BasicEnv.Presentation {
	using System;
	using System.Windows.Forms;
	using System.Drawing;

    
	public class CppMultiLineLabel : CppScollableMultilineBase {
		/// <summary>
		/// The native side reports two axes with one enum. On the vertical axis, AlignLeft,
		/// AlignCenter and AlignRight stand for top, middle and bottom.
		/// </summary>
		public CppTextAlign TextAlign {
			get {
				CppExternal.EnumTextAlignment horzAlign = CppExternal.EnumTextAlignment.AlignLeft;
				CppExternal.EnumTextAlignment vertAlign = CppExternal.EnumTextAlignment.AlignLeft;
				if (CppExternal.CppGetTextAlignment(cppControl, out horzAlign, out vertAlign) == 0)
					throw new InvalidOperationException("Could not retrieve the text alignment from the C++ form");

				// For example, horizontal AlignRight with vertical AlignCenter returns
				// MiddleRight. Any pair not matched below falls through to TopLeft.
				switch (horzAlign) {
					case CppExternal.EnumTextAlignment.AlignLeft:
						switch (vertAlign) {
							case CppExternal.EnumTextAlignment.AlignLeft:
								return CppTextAlign.TopLeft;
							case CppExternal.EnumTextAlignment.AlignCenter:
								return CppTextAlign.MiddleLeft;
							case CppExternal.EnumTextAlignment.AlignRight:
								return CppTextAlign.BottomLeft;
						}
						break;
					case CppExternal.EnumTextAlignment.AlignCenter:
						switch (vertAlign) {
							case CppExternal.EnumTextAlignment.AlignLeft:
								return CppTextAlign.TopCenter;
							case CppExternal.EnumTextAlignment.AlignCenter:
								return CppTextAlign.MiddleCenter;
							case CppExternal.EnumTextAlignment.AlignRight:
								return CppTextAlign.BottomCenter;
						}
						break;
					case CppExternal.EnumTextAlignment.AlignRight:
						switch (vertAlign) {
							case CppExternal.EnumTextAlignment.AlignLeft:
								return CppTextAlign.TopRight;
							case CppExternal.EnumTextAlignment.AlignCenter:
								return CppTextAlign.MiddleRight;
							case CppExternal.EnumTextAlignment.AlignRight:
								return CppTextAlign.BottomRight;
						}
						break;
				}
				return CppTextAlign.TopLeft;
			}
			set {
				CppExternal.EnumTextAlignment horzAlign = CppExternal.EnumTextAlignment.AlignLeft;
				CppExternal.EnumTextAlignment vertAlign = CppExternal.EnumTextAlignment.AlignLeft;
				// A value outside the nine cases keeps the AlignLeft/AlignLeft defaults, which
				// sends TopLeft.
				switch (value) {
					case CppTextAlign.TopLeft:
						horzAlign = CppExternal.EnumTextAlignment.AlignLeft;
						vertAlign = CppExternal.EnumTextAlignment.AlignLeft;
						break;
					case CppTextAlign.TopCenter:
						horzAlign = CppExternal.EnumTextAlignment.AlignCenter;
						vertAlign = CppExternal.EnumTextAlignment.AlignLeft;
						break;
					case CppTextAlign.TopRight:
						horzAlign = CppExternal.EnumTextAlignment.AlignRight;
						vertAlign = CppExternal.EnumTextAlignment.AlignLeft;
						break;
					case CppTextAlign.MiddleLeft:
						horzAlign = CppExternal.EnumTextAlignment.AlignLeft;
						vertAlign = CppExternal.EnumTextAlignment.AlignCenter;
						break;
					case CppTextAlign.MiddleCenter:
						horzAlign = CppExternal.EnumTextAlignment.AlignCenter;
						vertAlign = CppExternal.EnumTextAlignment.AlignCenter;
						break;
					case CppTextAlign.MiddleRight:
						horzAlign = CppExternal.EnumTextAlignment.AlignRight;
						vertAlign = CppExternal.EnumTextAlignment.AlignCenter;
						break;
					case CppTextAlign.BottomLeft:
						horzAlign = CppExternal.EnumTextAlignment.AlignLeft;
						vertAlign = CppExternal.EnumTextAlignment.AlignRight;
						break;
					case CppTextAlign.BottomCenter:
						horzAlign = CppExternal.EnumTextAlignment.AlignCenter;
						vertAlign = CppExternal.EnumTextAlignment.AlignRight;
						break;
					case CppTextAlign.BottomRight:
						horzAlign = CppExternal.EnumTextAlignment.AlignRight;
						vertAlign = CppExternal.EnumTextAlignment.AlignRight;
						break;
				}

				if (CppExternal.CppSetTextAlignment(cppControl, horzAlign, vertAlign) == 0)
					throw new InvalidOperationException("Could not set the text alignment for the C++ control");
			}
		}
		private bool autoScrollToBottom = false;

		/// <summary>
		/// The native class name goes to the base constructor, which creates the control.
		/// Multi-line mode is then switched on before the handlers are attached.
		/// </summary>
		public CppMultiLineLabel(CppControl parent) : base(parent, "BasicEnvCppLabel") {
			MultiLine = true;
			Resize += new EventHandler(CppMultiLineLabel_Resize);
			Click += new EventHandler(this.CppMultiLineLabel_Click);
		}

		/// <summary>Checks if the object is disposed.</summary>
		private bool disposed = false;
		
		/// <summary/>
		protected override void Dispose(bool disposing) {
			if (!this.disposed) {
				// Multiple threads can get in here, make sure only one does. 
				lock (this) {
					if (disposing) {
						this.Resize -= new EventHandler(this.CppMultiLineLabel_Resize);
						this.Click -= new EventHandler(this.CppMultiLineLabel_Click);
					}
					
					// Indicate that the instance has been disposed.
					this.disposed = true;   
				
					// Call the base to clean native window
					base.Dispose(disposing);
				}
			}
		}

		public int Cursor {
			get {
				int value;
				if (CppExternal.CppGetCursor(cppControl, out value) == 0)
					throw new InvalidOperationException("Could not get cursor for the multiline label");
				return value;
			} 
			// After moving the cursor, the visible area is resent so the window reflects the
			// current Scroll.
			set {
				if (CppExternal.CppSetCursor(cppControl, value) == 0)
					throw new InvalidOperationException("Could not set cursor for the multiline label");
				UpdateScroll();
			} 		
		}

		public Point ClickAt {
			set {
				if (CppExternal.CppSetClickAt(cppControl, value.X, value.Y) == 0)
					throw new InvalidOperationException("Could not set click at the multiline label");
			}
		}

		public bool MultiLine {
			set {
				if (CppExternal.CppSetMultiLine(cppControl, value) == 0)
					throw new InvalidOperationException("Could not set multiline at the multiline label");
			}
		}
			
		public bool EditMode {
			set {
				if (CppExternal.CppSetEditMode(cppControl, value) == 0)
					throw new InvalidOperationException("Could not set edit mode at the multiline label");
			}
		}
		
		public bool CursorOn {
			set {
				if (CppExternal.CppSetCursorOn(cppControl, value) == 0)
					throw new InvalidOperationException("Could not set cursor on at the multiline label");
			}
		}
		
		/// <summary>
		/// Native line count, read by the Text setter to update TotalLines.
		/// </summary>
		private int NoOfLines {
			get {
				int value;
				if (CppExternal.CppGetNoOfLines(cppControl, out value) == 0)
					throw new InvalidOperationException("Could not get noOfLines from the multiline label");
				return value;
			}
		}
			
		/// <summary>
		/// Absolute line of the cursor; subtracting Scroll gives the row within the visible window.
		/// </summary>
		private int CursorAtLine {
			get {
				int value;
				if (CppExternal.CppGetCursorAtLine(cppControl, out value) == 0)
					throw new InvalidOperationException("Could not get cursor at line from the multiline label");
				return value;
			}
		}

		public override String Text {
			get {
				return base.Text;
			}
			set {
				base.Text = value;
				
				// For example, going from 5 to 8 lines with AutoScrollToBottom on calls ScrollDown
				// 3 times. If the count does not grow, or auto-scroll is off, only UpdateScroll
				// runs.
				int previousTotalLines = TotalLines;
				TotalLines = NoOfLines;
				if (TotalLines > previousTotalLines && AutoScrollToBottom) {
					for (int i = 0; i < TotalLines - previousTotalLines; i++) {				
						ScrollDown();
					}
				}
				else
					UpdateScroll();
				// Raised after TotalLines is updated, so listeners see the new line count.
				OnScrollStepsChanged();
				activeAt = CursorAtLine - Scroll;	
			}
		}
		
		public bool AutoScrollToBottom {
			get {
				return autoScrollToBottom;
			}
			set {
				autoScrollToBottom = value;
			}
		}

		/// <summary>
		/// Assigning Text runs the whole setter above, which may scroll. Scroll is then forced to 0
		/// and the visible area is resent from the top.
		/// </summary>
		public void Reset() {
			Text = "";
			Scroll = 0;
			UpdateScroll();
		}
		
		protected override void UpdateScroll() {
			// Requests Height/16 whole rows plus one. With Height 100 that is 6 + 1 = 7, so the 4
			// leftover pixels still show part of a seventh line.
			if (CppExternal.CppSetVisibleArea(cppControl, Scroll, (Height/16) + 1) == 0)
				throw new InvalidOperationException("Could not set visible area at the multiline label");
		}
		
		public int TextHeight {
			get {
				int value;
				if (CppExternal.CppGetTextHeight(cppControl, out value) == 0)
					throw new InvalidOperationException("Could not get text height from multiline label");
				return value;
			}
		}

		public override bool MoveDown() {
			// Recomputed before the base moves, so the base starts from the cursor's current row
			// in the window.
			activeAt = CursorAtLine - Scroll;
			return base.MoveDown();
		}
		
		public override bool MoveUp() {
			activeAt = CursorAtLine - Scroll;
			return base.MoveUp();
		}

		/// <summary>
		/// Both arguments are ignored and the whole Text is returned.
		/// </summary>
		public override string GetTextLine(int lineNumber, int position) {
			return Text;
		}

		private void CppMultiLineLabel_Resize(object sender, EventArgs e) {
			// Stores Height/16, the number of whole 16-pixel rows, in lineHeight.
			lineHeight = Height/16;
		}

		private void CppMultiLineLabel_Click(object sender, EventArgs e) {
			// Converts the click's Y to an absolute line and clamps it to the last line. With Y 40
			// and Scroll 3 the line is 2 + 3 = 5; with TotalLines 4 it clamps to 3, so activeAt is
			// 0. With TotalLines 0 the clamp gives -1.
			int clickY = ((MouseEventArgs) e).Y/16 + Scroll;
			if (clickY >= TotalLines)
				clickY = TotalLines - 1;
			activeAt = clickY - Scroll;
			if (CppExternal.CppSetActiveLine(cppControl, activeAt) == 0)
				throw new InvalidOperationException("Could not set active line at multiline label");
		}

		public override string ToString() {
			return base.ToString() + "(" + Text + ")";
		}
	}
} // BasicEnv.Presentation
