using System;
using System.Drawing;
using System.Windows.Forms;



namespace PRIROLOR.BasicEnv.Presentation
{
	/// <summary>
	/// Summary description for CppToolBarControl.
	/// </summary>
	public class CppToolBarControl : CppCompositeControl
	{
		#region Control Elements
		public CppButton		buttonLeftTop;			
		public CppButton		buttonRightBottom;		
		public CppButton		buttonMoveCursorLeft;	
		public CppButton		buttonMoveCursorRight;	
		public CppButton		buttonMoveCursorDown;	
		public CppButton		buttonMoveCursorUp;	
		public CppButton        buttonSaveSelection;	
		public CppButton		buttonRejectSelection;
		#endregion


		#region Event methods
		/// <summary>
		/// The height is read once per instance; a later change to CppControlStyle.LineHeight does
		/// not resize a toolbar that already exists.
		/// </summary>
		private int lineHeight = CppControlStyle.LineHeight;

		// button click event
		public event EventHandler ButtonLeftTopClick;
		public event EventHandler ButtonRightBottomClick;
		public event EventHandler ButtonMoveCursorLeftClick;
		public event EventHandler ButtonMoveCursorRightClick;
		public event EventHandler ButtonMoveCursorDownClick;
		public event EventHandler ButtonMoveCursorUpClick;
		public event EventHandler ButtonSaveSelectionClick;
		public event EventHandler ButtonRejectSelectionClick;

		#endregion
		
		// is .Disposed()
		private Boolean disposed=false;


		#region Constructors

		/// <summary>
		/// All eight buttons exist once the constructor returns. Every style property below writes
		/// to each of them and depends on that.
		/// </summary>
		public CppToolBarControl(CppControl parent) : base(parent)
		{

			CreateToolBarPanel();


		}
		
		/// <summary>
		/// The buttons are laid out left to right in one strip. Their columns run 0 to 7 in
		/// creation order, and the Column setter assumes the same order.
		/// </summary>
		private void CreateToolBarPanel()
		{
			int iColumnPos = 0;
			// Every button starts in row 4 until Row is set on the toolbar.
			int iRow = 4;

			// panel
			this.Size = new System.Drawing.Size(240, lineHeight );

			// Button: left top selector
			buttonLeftTop = new CppButton(this);
			// Each button is 18 wide and LineHeight-2 high at y=1, which leaves one pixel above
			// and below inside the panel.
			buttonLeftTop.Bounds = new System.Drawing.Rectangle(CppControlStyle.Margin, 1, 18, CppControlStyle.LineHeight-2);
			buttonLeftTop.Row      = iRow;
			buttonLeftTop.Column   = iColumnPos++;
			buttonLeftTop.ActivePossible      = true;
			buttonLeftTop.ImageAlign      = CppTextAlign.MiddleCenter;
			CppControls.Add(buttonLeftTop);

			// Button: right bottom selector
			buttonRightBottom = new CppButton(this);
			// The x position is Margin + column * LineHeight. For example, with Margin 2 and
			// LineHeight 20, column 1 starts at 22 and column 7 starts at 142. Each slot is
			// LineHeight wide, so an 18-wide button leaves a gap of LineHeight-18.
			buttonRightBottom.Bounds = new System.Drawing.Rectangle(CppControlStyle.Margin + iColumnPos*CppControlStyle.LineHeight, 1, 18, CppControlStyle.LineHeight-2);
			buttonRightBottom.Row      = iRow;
			buttonRightBottom.Column   = iColumnPos++;
			buttonRightBottom.ActivePossible      = true;
			buttonRightBottom.ImageAlign      = CppTextAlign.MiddleCenter;
			CppControls.Add(buttonRightBottom);

			// Button: move cursor left
			buttonMoveCursorLeft = new CppButton(this);
			buttonMoveCursorLeft.Bounds = new System.Drawing.Rectangle(CppControlStyle.Margin + iColumnPos*CppControlStyle.LineHeight, 1, 18, CppControlStyle.LineHeight-2);
			buttonMoveCursorLeft.Row      = iRow;
			buttonMoveCursorLeft.Column   = iColumnPos++;
			buttonMoveCursorLeft.ActivePossible      = true;
			buttonMoveCursorLeft.ImageAlign      = CppTextAlign.MiddleCenter;
			CppControls.Add(buttonMoveCursorLeft);
			
			// Button: move cursor right
			buttonMoveCursorRight = new CppButton(this);
			buttonMoveCursorRight.Bounds = new System.Drawing.Rectangle(CppControlStyle.Margin + iColumnPos*CppControlStyle.LineHeight, 1, 18, CppControlStyle.LineHeight-2);
			buttonMoveCursorRight.Row      = iRow;
			buttonMoveCursorRight.Column   = iColumnPos++;
			buttonMoveCursorRight.ActivePossible      = true;
			buttonMoveCursorRight.ImageAlign      = CppTextAlign.MiddleCenter;
			CppControls.Add(buttonMoveCursorRight);

			// Button: move cursor down
			buttonMoveCursorDown = new CppButton(this);
			buttonMoveCursorDown.Bounds = new System.Drawing.Rectangle(CppControlStyle.Margin + iColumnPos*CppControlStyle.LineHeight, 1, 18, CppControlStyle.LineHeight-2);
			buttonMoveCursorDown.Row      = iRow;
			buttonMoveCursorDown.Column   = iColumnPos++;
			buttonMoveCursorDown.ActivePossible      = true;
			buttonMoveCursorDown.ImageAlign      = CppTextAlign.MiddleCenter;
			CppControls.Add(buttonMoveCursorDown);
			
			// Button: move cursor up
			buttonMoveCursorUp = new CppButton(this);
			buttonMoveCursorUp.Bounds = new System.Drawing.Rectangle(CppControlStyle.Margin + iColumnPos*CppControlStyle.LineHeight, 1, 18, CppControlStyle.LineHeight-2);
			buttonMoveCursorUp.Row      = iRow;
			buttonMoveCursorUp.Column   = iColumnPos++;
			buttonMoveCursorUp.ActivePossible      = true;
			buttonMoveCursorUp.ImageAlign      = CppTextAlign.MiddleCenter;
			CppControls.Add(buttonMoveCursorUp);
						
			// Button: save selection
			buttonSaveSelection = new CppButton(this);
			buttonSaveSelection.Bounds = new System.Drawing.Rectangle(CppControlStyle.Margin + iColumnPos*CppControlStyle.LineHeight, 1, 18, CppControlStyle.LineHeight-2);
			buttonSaveSelection.Row      = iRow;
			buttonSaveSelection.Column   = iColumnPos++;
			buttonSaveSelection.ActivePossible      = true;
			buttonSaveSelection.ImageAlign      = CppTextAlign.MiddleCenter;
			CppControls.Add(buttonSaveSelection);
			
			// Button: reject selection
			buttonRejectSelection = new CppButton(this);
			buttonRejectSelection.Bounds = new System.Drawing.Rectangle(CppControlStyle.Margin + iColumnPos*CppControlStyle.LineHeight, 1, 18, CppControlStyle.LineHeight-2);
			buttonRejectSelection.Row      = iRow;
			buttonRejectSelection.Column   = iColumnPos++;
			buttonRejectSelection.ActivePossible      = true;
			buttonRejectSelection.ImageAlign      = CppTextAlign.MiddleCenter;
			CppControls.Add(buttonRejectSelection);


			// Event handler
			this.buttonLeftTop.Click +=new EventHandler(this.buttonLeftTop_Click);
			this.buttonRightBottom.Click +=new EventHandler(this.buttonRightBottom_Click);
			this.buttonMoveCursorLeft.Click +=new EventHandler(this.buttonMoveCursorLeft_Click);
			this.buttonMoveCursorRight.Click +=new EventHandler(this.buttonMoveCursorRight_Click);
			this.buttonMoveCursorDown.Click +=new EventHandler(this.buttonMoveCursorDown_Click);
			this.buttonMoveCursorUp.Click +=new EventHandler(this.buttonMoveCursorUp_Click);
			this.buttonSaveSelection.Click +=new EventHandler(this.buttonSaveSelection_Click);
			this.buttonRejectSelection.Click +=new EventHandler(this.buttonRejectSelection_Click);

		}

		#endregion


		#region IDisposable Members

		~CppToolBarControl()
		{
			this.Dispose(false);
		}

		override protected void Dispose(Boolean disposing)
		{
			lock(this)
			if(!this.disposed)
			{
				// The handlers are removed with new delegates of the same target and method, which
				// delegate equality matches. They must be removed before the fields are nulled
				// below.
				this.buttonLeftTop.Click -= new EventHandler(this.buttonLeftTop_Click);
				this.buttonRightBottom.Click -= new EventHandler(this.buttonRightBottom_Click);
				this.buttonMoveCursorLeft.Click -= new EventHandler(this.buttonMoveCursorLeft_Click);
				this.buttonMoveCursorRight.Click -= new EventHandler(this.buttonMoveCursorRight_Click);
				this.buttonMoveCursorDown.Click -= new EventHandler(this.buttonMoveCursorDown_Click);
				this.buttonMoveCursorUp.Click -= new EventHandler(this.buttonMoveCursorUp_Click);
				this.buttonSaveSelection.Click -= new EventHandler(this.buttonSaveSelection_Click);
				this.buttonRejectSelection.Click -= new EventHandler(this.buttonRejectSelection_Click);

				// After this, every style setter on this class throws NullReferenceException,
				// because each one writes to the buttons. Set no style after Dispose.
				this.buttonLeftTop = null;		
				this.buttonRightBottom = null;		
				this.buttonMoveCursorLeft = null;	
				this.buttonMoveCursorRight = null;	
				this.buttonMoveCursorDown = null;	
				this.buttonMoveCursorUp = null;			
				this.buttonSaveSelection = null;	
				this.buttonRejectSelection = null;

				// The flag is set before base.Dispose, so any re-entry through the base finds the
				// object already disposed.
				this.disposed=true;
				base.Dispose( disposing );
			}
		}
		#endregion


		#region Events
		// left top clicked
		private void buttonLeftTop_Click(object sender, EventArgs e)
		{
			// With no subscriber the click is dropped. The sender passed on is the inner
			// CppButton, not the toolbar.
			if(this.ButtonLeftTopClick != null)
			{
				this.ButtonLeftTopClick(sender, e);
			}
		}
		// right bottom clicked
		private void buttonRightBottom_Click(object sender, EventArgs e)
		{
			if(this.ButtonRightBottomClick != null)
			{
				this.ButtonRightBottomClick(sender, e);
			}
		}		
		// move cursor left clicked
		private void buttonMoveCursorLeft_Click(object sender, EventArgs e)
		{
			if(this.ButtonMoveCursorLeftClick != null)
			{
				this.ButtonMoveCursorLeftClick(sender, e);
			}
		}		
		// move cursor right clicked
		private void buttonMoveCursorRight_Click(object sender, EventArgs e)
		{
			if(this.ButtonMoveCursorRightClick != null)
			{
				this.ButtonMoveCursorRightClick(sender, e);
			}
		}		
		// move cursor down clicked
		private void buttonMoveCursorDown_Click(object sender, EventArgs e)
		{
			if(this.ButtonMoveCursorDownClick != null)
			{
				this.ButtonMoveCursorDownClick(sender, e);
			}
		}			
		// move cursor up clicked
		private void buttonMoveCursorUp_Click(object sender, EventArgs e)
		{
			if(this.ButtonMoveCursorUpClick != null)
			{
				this.ButtonMoveCursorUpClick(sender, e);
			}
		}				
		// save selection clicked
		private void buttonSaveSelection_Click(object sender, EventArgs e)
		{
			if(this.ButtonSaveSelectionClick != null)
			{
				this.ButtonSaveSelectionClick(sender, e);
			}
		}								
		// reject selection clicked
		private void buttonRejectSelection_Click(object sender, EventArgs e)
		{
			if(this.ButtonRejectSelectionClick != null)
			{
				this.ButtonRejectSelectionClick(sender, e);
			}
		}



		#endregion
		

		#region Properties		
		/// <summary>
		/// The scheme must be applied before the image names, so each fixed name is resolved within
		/// the new scheme. Images are assigned only here, not in the constructor.
		/// </summary>
		public override String ImageScheme
			{ get   { return base.ImageScheme;   } 
				set 
				{   base.ImageScheme = value;  
					this.buttonLeftTop.ImageScheme      = value;
					this.buttonRightBottom.ImageScheme     = value;
					this.buttonMoveCursorLeft.ImageScheme      = value;
					this.buttonMoveCursorRight.ImageScheme      = value;
					this.buttonMoveCursorDown.ImageScheme= value;
					this.buttonMoveCursorUp.ImageScheme= value;
					this.buttonSaveSelection.ImageScheme      = value;
					this.buttonRejectSelection.ImageScheme      = value;

					this.buttonLeftTop.ImageName      = "LEFTTOPSELECTOR";
					this.buttonRightBottom.ImageName     = "RIGHTBOTTOMSELECTOR";
					this.buttonMoveCursorLeft.ImageName      = "MOVECURSORLEFT";
					this.buttonMoveCursorRight.ImageName      = "MOVECURSORRIGHT";
					this.buttonMoveCursorDown.ImageName= "MOVECURSORDOWN";
					this.buttonMoveCursorUp.ImageName= "MOVECURSORUP";
					this.buttonSaveSelection.ImageName      = "SAVESELECTION";
					this.buttonRejectSelection.ImageName      = "REJECTSELECTION";



				}   
			}

		/// <summary>
		/// All buttons share the toolbar's row.
		/// </summary>
		public override Int32 Row
			{ get   { return base.Row;   } 
				set 
				{   base.Row = value;  
					this.buttonLeftTop.Row      = value;
					this.buttonRightBottom.Row     = value;
					this.buttonMoveCursorLeft.Row      = value;
					this.buttonMoveCursorRight.Row      = value;
					this.buttonMoveCursorDown.Row= value;
					this.buttonMoveCursorUp.Row= value;
					this.buttonSaveSelection.Row      = value;
					this.buttonRejectSelection.Row      = value;
				}   
			}

		/// <summary>
		/// The buttons take columns value through value+7 in the same order as construction.
		/// Changing the button order means changing these offsets as well.
		/// </summary>
		public override Int32 Column
			{ get   { return base.Column;   } 
				set 
				{   base.Column = value;  
					this.buttonLeftTop.Column      = value;
					this.buttonRightBottom.Column     = value+1;
					this.buttonMoveCursorLeft.Column      = value+2;
					this.buttonMoveCursorRight.Column      = value+3;
					this.buttonMoveCursorDown.Column= value+4;
					this.buttonMoveCursorUp.Column= value+5;
					this.buttonSaveSelection.Column      = value+6;
					this.buttonRejectSelection.Column      = value+7;
				}   
			}
			
		/// <summary>
		/// The colour is copied to every button so they blend with the panel. Buttons added later
		/// must be included here.
		/// </summary>
		public override System.Drawing.Color BackColor
		{
			get { return base.BackColor; }   
			set 
			{   
				base.BackColor = value;  
				this.buttonLeftTop.BackColor      = value;
				this.buttonRightBottom.BackColor     = value;
				this.buttonMoveCursorLeft.BackColor      = value;
				this.buttonMoveCursorRight.BackColor      = value;
				this.buttonMoveCursorUp.BackColor= value;
				this.buttonMoveCursorDown.BackColor= value;
				this.buttonRejectSelection.BackColor      = value;
				this.buttonSaveSelection.BackColor      = value;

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
				this.buttonLeftTop.ForeColor = value;
				this.buttonRightBottom.ForeColor = value;
				this.buttonMoveCursorLeft.ForeColor = value;
				this.buttonMoveCursorRight.ForeColor = value;
				this.buttonMoveCursorUp.ForeColor = value;
				this.buttonMoveCursorDown.ForeColor = value;
				this.buttonRejectSelection.ForeColor = value;
				this.buttonSaveSelection.ForeColor = value;
			}
		}
		
		/// <summary>
		/// The same font goes to every button. No button keeps its own font after this is set.
		/// </summary>
		public override Font Font
		{
			get { 
				return base.Font;   
			}
			set { 
				base.Font = value;  
				this.buttonLeftTop.Font = value;
				this.buttonRightBottom.Font = value;
				this.buttonMoveCursorLeft.Font = value;
				this.buttonMoveCursorRight.Font = value;
				this.buttonMoveCursorUp.Font = value;
				this.buttonMoveCursorDown.Font = value;
				this.buttonRejectSelection.Font = value;
				this.buttonSaveSelection.Font = value;

			}
		}

		#endregion // Properties	

	}
}
