namespace PRIROLOR.BasicEnv.Presentation {
	using System;
	using System.Drawing;
	using System.Windows.Forms;
	
	///<summary>Handles output to a C++ control</summary>
	public class CppModalLabel : CppLabel, IModalControl {
		/// <summary>Dispose has been called and the object is decomissioned.</summary>
		private bool disposed = false;
		
		private string text;
		
		///<summary>C# wrapper for CppModalLabel, a CppLabel that overrides the text setter to work with BasicEnv.</summary>
		public CppModalLabel(CppControl parent) : base(parent) {
			// Starts as a 1x1 hidden box; SetText sizes, places and shows it, and Cancel returns
			// it to this state.
			this.Bounds = new Rectangle(0, 0, 1, 1);
			this.ActivePossible = true;
			this.Border = BorderStyle.BorderAll;
			this.BorderWidth = 1;
			this.Visible = false;
		}
		
		public bool MultiLine {
			set {
				if (CppExternal.CppSetMultiLine(this.cppControl, value) == 0)
					throw new InvalidOperationException("Could not set multiline property of CppMultiLabel");
			}
		}
		
		public override string Text {
			get {
				return text;
			}
			// Assignments are ignored on purpose so outside text writes cannot replace the pop-up
			// contents; only SetText changes them.
			set {
			}
		}
		
		/// <summary>Sets the text and adjusts bounds.</summary>
		/// <param name="position">The upper left corner position of the label</param>
		/// <param name="newText">The text to display.</param>
		public void SetText(Point position, object[] newText, bool right) {
			int length;
			string txt;
			int width, width2;
			int height;
			
			// A null or empty array leaves the label hidden and unchanged.
			length = (newText != null) ? newText.Length : 0;
			
			if (length > 0) {
				txt = (System.String) newText[0];
				width = GetTextWidth((System.String) newText[0]);
				// Lines are joined with '\n' and no trailing newline after the last one, e.g.
				// {"A","B"} gives "A\nB".
				text = txt + '\n';
				int x=0;
				string t;
				for (x = 1; x < length; x++) {
					t = (System.String) newText[x];
					width2 = GetTextWidth(t);
					text += t;
					if (x < length - 1)
						text += '\n';
					if (width2 > width)
						width = width2;
				}
				// Example: widest line 100 pixels gives width 108, and three lines give height 4 +
				// 3*16 = 52.
				width = 4 + 4 + width; // Add four pixels each side for character margins;
				height = 4 + length*16;
				
				int tmpX = position.X;
				tmpX = (tmpX < 0) ? 1 : tmpX;
				if (right) {
					// Keeps the box inside a 240-pixel-wide screen with a one-pixel gap on the
					// right.
					tmpX = (tmpX < 240-width-1) ? tmpX : 240-width-1;
				} else {
					// When not right-aligned the box ends at position.X; if it would start at or
					// left of zero it moves to x = 10.
					tmpX = (tmpX-width > 0) ? tmpX-width : 10;
				}
				int tmpY= position.Y;
				tmpY = (tmpY < 0) ? 1 : tmpY;
				// Keeps the box inside a 320-pixel-high screen with a one-pixel gap at the bottom.
				tmpY = (tmpY < 320-height-1) ? tmpY : 320-height-1;
				
				this.Bounds = new Rectangle(tmpX, tmpY, width, height);
				// Cancel removes this handler, so each SetText call should be paired with a Cancel
				// to avoid stacking handlers.
				this.KeyDown += new KeyEventHandler(label_KeyDown);
				if(CppExternal.CppSetVisibleArea(this.cppControl, 0, length) == 0)
					throw new InvalidOperationException("Could not set visible area at the CppModalLabel");
				if(CppExternal.CppSetText(this.cppControl, this.text) == 0)
					throw new InvalidOperationException("Could not set the text in the CppModalLabel");	
				this.Visible = true;
				this.BringToFront();
			}
		}
		
		private void label_KeyDown(Object sender, KeyEventArgs e) {
			switch(e.KeyData) {
				case Keys.Left:  
					// Only the Left key closes the pop-up; Up and Right are taken without effect.
					Cancel();
					break;
				case Keys.Up:
				case Keys.Right: 
					break;
			}
		}
		
		public void Cancel() {
			this.Visible = false;
			this.text = "";
			this.KeyDown -= new KeyEventHandler(label_KeyDown);
			this.Bounds = new Rectangle(0, 0, 1, 1);
			// Closing receives false when the user dismisses the box.
			if (this.Closing != null)
				this.Closing(false);
		}
		
		/// <summary/>
		protected override void Dispose(bool disposing) {
			// If you need thread safety, use a lock around these  
			// operations, as well as in your methods that use the resource. 
			if (!this.disposed) {
					this.disposed = true; 
			
				base.Dispose(disposing);
			}
		}
		
		public event OnClosing Closing;
	}							
}
