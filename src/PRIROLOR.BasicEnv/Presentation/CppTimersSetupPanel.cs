/*
 * Shows a one-line, 240-pixel-wide panel with a "new" and a "delete" image button and raises their
 * clicks again as the panel's own NewButtonClick and DeleteButtonClick events. The overridden
 * appearance, Row and Column setters copy each value to both buttons, so the constructor sets Row
 * and Column only after the buttons exist.
 */
#region Using Directives
using System;
using System.Drawing;

using PRIROLOR.BasicEnv;
#endregion


namespace PRIROLOR.BasicEnv.Presentation
{	
	public class CppTimersSetupPanel : CppCompositeControl
	{	
		public CppButton newButton;
		public CppButton deleteButton;
		private bool disposed = false;
		#region event NewButtonClick
		public event EventHandler NewButtonClick;
		#endregion
		#region event DeleteButtonClick
		public event EventHandler DeleteButtonClick;
		#endregion

		#region constructor
		public CppTimersSetupPanel (CppControl parent) : base (parent)
		{
			// The panel sits one line below the parent's top and is one line high.
			Bounds = new Rectangle (0, CppControlStyle.LineHeight, 240, CppControlStyle.LineHeight);

			newButton = new CppButton (this);
			newButton.Bounds = new Rectangle (CppControlStyle.Margin, 0, 31, CppControlStyle.LineHeight);
			newButton.ImageName = "NEWTIMER";			
			newButton.ActivePossible = true;
			newButton.Click += new EventHandler (newButton_Click);
			CppControls.Add (newButton);
			newButton.BringToFront ();

			deleteButton = new CppButton (this);
			// The delete button starts 10 pixels after the new button: x = Margin + 31 + 10.
			deleteButton.Bounds = new Rectangle (CppControlStyle.Margin + newButton.Width + 10, 0, 31, CppControlStyle.LineHeight);
			deleteButton.ImageName = "DELETETIMER";			
			deleteButton.ActivePossible = true;
			deleteButton.Click += new EventHandler (deleteButton_Click);
			CppControls.Add (deleteButton);			
			deleteButton.BringToFront ();

			// These go through the overrides, which write to both buttons, so they must follow the
			// button creation.
			Row = 0;
			Column = 0;
		}
		#endregion	

		/// <summary>
		/// Handlers are removed only on an explicit dispose, and only once thanks to the disposed
		/// flag.
		/// </summary>
		protected override void Dispose (bool disposing)
		{
			if (disposed)
			{
				return;
			}
			
			if (disposing)
			{
				newButton.Click -= new EventHandler (newButton_Click);
				deleteButton.Click -= new EventHandler (deleteButton_Click);
			}
			disposed = true;
			base.Dispose (disposing);
		}	
		#region Font
		public override Font Font
		{
			get
			{
				return base.Font;
			}
			
			// The font is not passed to the buttons, which show images.
			set
			{								
				base.Font = value;				
			}
		}
		#endregion
		#region ImageScheme
		public override string ImageScheme
		{
			get
			{
				return base.ImageScheme;
			}
			
			set
			{				
				base.ImageScheme = value;
				deleteButton.ImageScheme = value; 				
				newButton.ImageScheme = value; 				
			}
		}
		#endregion
		#region BackColor
		public override Color BackColor
		{
			get
			{
				return base.BackColor;
			}
			
			set
			{
				base.BackColor = value;
				newButton.BackColor = value; 				
				deleteButton.BackColor = value; 				
			}
		}
		#endregion
		#region ForeColor
		public override Color ForeColor
		{
			get
			{
				return base.ForeColor;
			}
			
			set
			{
				base.ForeColor = value;
				newButton.ForeColor = value; 				
				deleteButton.ForeColor = value; 				
			}
		}
		#endregion
		#region ActiveElementColor
		public override Color ActiveElementColor
		{
			get
			{
				return base.ActiveElementColor;
			}
			
			set
			{
				base.ActiveElementColor = value;
				newButton.ActiveElementColor = value; 				
				deleteButton.ActiveElementColor = value; 				
			}
		}
		#endregion
		#region ActiveElementWidth
		public override int ActiveElementWidth
		{
			get
			{
				return base.ActiveElementWidth;
			}
			
			set
			{
				base.ActiveElementWidth = value;
				newButton.ActiveElementWidth = value; 				
				deleteButton.ActiveElementWidth = value; 				
			}
		}
		#endregion
		#region Row
		public override int Row
		{
			get
			{
				return base.Row;
			}
			
			// Both buttons take the row after the panel's own; Row 0 puts them on row 1.
			set
			{
				base.Row = value;
				newButton.Row = value + 1;
				deleteButton.Row = value + 1;
			}
		}
		#endregion
		#region Column
		public override int Column
		{
			get
			{
				return base.Column;
			}
			
			// The delete button is three columns after the new button, so Column 0 gives 0 and 3.
			set
			{
				base.Column = value;
				newButton.Column = value;
				deleteButton.Column = value + 3;
			}
		}
		#endregion
		
		#region newButton_Click
		/// <summary>
		/// Marks the button active first, then raises the panel's event with the panel as sender.
		/// </summary>
		private void newButton_Click(object sender, System.EventArgs e)
		{
			newButton.IsActive = true;
			if (NewButtonClick != null)
			{
				NewButtonClick (this, e);
			}
		}
		#endregion
		#region deleteButton_Click
		private void deleteButton_Click(object sender, System.EventArgs e)
		{
			deleteButton.IsActive = true;
			if (DeleteButtonClick != null)
			{
				DeleteButtonClick (this, e);
			}
		}
		#endregion
	}
}
