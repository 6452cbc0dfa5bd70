/*
 * Shows a 240 by 20 title bar: a centred title label, optional standard and task labels packed to
 * its right, hidden lock-setup and function buttons, and a return button on the right edge.
 * StdTaskLabelsInUse picks one of five layouts that fix the widths of the standard and task
 * labels. UpdateStdTaskLabels right-packs those labels and gives the title label whatever width is
 * left, after reserving 19 pixels for the return button while the title label is disabled. The
 * title label's Enabled state doubles as the "change application possible" flag. Every text or
 * Dirty change goes through UpdateTitlePanel, which appends "*" to the title only while it is
 * enabled and dirty.
 */
using System.Drawing;
using PRIROLOR.BasicEnv;

namespace PRIROLOR.BasicEnv.Presentation
{
	public class CppTitlePanel : CppCompositeControl
	{
		/// <summary>
		/// Width of the return button, and the space reserved for it on the right.
		/// </summary>
		private const int rbW = 19;
		private bool disposed = false;		
		
		private CppLabel titleLabel;
		private CppButton functionButton;
		private CppButton lockSetupButton;
		private CppButton returnButton; 
		private bool dirty;
		/// <summary>
		/// standard, task and title stay null until their setters run; the setters store null as
		/// "".
		/// </summary>
		private string standard;
		private string task;
		private string title;
		private CppLabel standardLabel;
		/// <summary>
		/// standardWidth and taskWidth are set by the layout switch in StdTaskLabels; rbWidth is
		/// either 0 or rbW.
		/// </summary>
		private int standardWidth;
		private CppLabel taskLabel;
		private int taskWidth;
		private int rbWidth;
		private int standardTaskInUse;


		public CppTitlePanel (CppControl parent) : base (parent)
		{
			this.Row = 0;
			this.Column = 0;
			this.Size = new Size (240, 20);
			this.ActivePossible = false;
			
			// titlelabel		
			titleLabel = new CppLabel (this);
			CppControls.Add (titleLabel);
			titleLabel.Row = 0;
			titleLabel.Column = 0;
			// The initial width of 220 is replaced as soon as the constructor sets
			// StdTaskLabelsInUse.
			titleLabel.Bounds = new Rectangle (0, titleLabel.Row * 20, Width - 20, 20);
			titleLabel.ActivePossible = true;
			titleLabel.TextAlign = CppTextAlign.MiddleCenter;
			titleLabel.Enabled = true;
						
			// standard label
			standardLabel = new CppLabel (this);
			CppControls.Add (standardLabel);
			standardLabel.Row = 0;
			standardLabel.Column = 9;
			standardLabel.ActivePossible = false;
			standardLabel.Visible = false;
			
			// task label
			taskLabel = new CppLabel (this);
			CppControls.Add (taskLabel);
			taskLabel.Row = 0;
			taskLabel.Column = 10;
			taskLabel.ActivePossible = false;
			taskLabel.Visible = false;

			// lockSetup button		
			lockSetupButton = new CppButton (this);
			lockSetupButton.Row = 0;
			lockSetupButton.Column = 11;			
			// Fixed positions: lock-setup spans x 149 to 180 and the function button 180 to 211.
			// The layout code never moves them.
			lockSetupButton.Bounds = new Rectangle (149, 0, 31, 20);
			lockSetupButton.ImageName = "LOCKSETUP";
			lockSetupButton.ActivePossible = true;
			lockSetupButton.Visible = false;
			CppControls.Add (lockSetupButton);
			lockSetupButton.BringToFront ();

			// function button		
			functionButton = new CppButton (this);
			functionButton.Row = 0;
			functionButton.Column = 12;			
			functionButton.Bounds = new Rectangle (180, 0, 31, 20);
			functionButton.ImageName = "EDIT";
			functionButton.ActivePossible = true;
			functionButton.Visible = false;
			CppControls.Add (functionButton);
			functionButton.BringToFront ();						

			//returnbutton		
			returnButton = new CppButton (this);
			CppControls.Add (returnButton);
			returnButton.Row = 0;
			returnButton.Column = 13;			
			// With Width 240 the return button spans x 221 to 240.
			returnButton.Bounds = new Rectangle (Width - rbW, titleLabel.Location.Y, rbW, 20);
			returnButton.ImageName = "RETURN";
			returnButton.ImageAlign = CppTextAlign.MiddleLeft;
			returnButton.Visible = false;
			returnButton.ActivePossible = true;

			dirty = false;
			// Runs last because the setter lays out the labels. The title label is enabled here,
			// so rbWidth is 0 and the title gets the full 240 pixels.
			StdTaskLabelsInUse = 0;
		}		
				
		#region Dispose
		/// <summary>
		/// Marks the panel disposed and disposes the base while holding the same lock on the panel
		/// that StdTaskLabels takes.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposed)
			{
				return;
			}
			lock (this)
			{
				disposed=true;
				base.Dispose (disposing);
			}	
		}
		#endregion

		#region 
		///<summary>
		///	description		selects the layout of the standard and task labels (0 to 4)
		///</summary>
		///<param name="value"> layout number, values outside 0 to 4 are ignored</param>
		public int StdTaskLabelsInUse
		{
			get
			{
				return standardTaskInUse;
			}
			
			// Values outside 0 to 4 are ignored and the previous layout stays. rbWidth is
			// recomputed from the title label's Enabled state, which ChangeApplicationPossible
			// sets.
			set
			{
				if ((value < 0) || (value > 4))
				{
					return;
				}
				standardTaskInUse = value;
				rbWidth = (titleLabel.Enabled) ? 0 : rbW ;
				StdTaskLabels ();
			}
		}
		#endregion

		#region 
		///<summary>
		///	description	Enables or disbales the change operator dialog case possible if true
		///</summary>
		///<param name="possible"> true if possible, false otherwise</param>
		///<param name="stdTaskLabelsOn"> true to show the standard and task labels</param>
		public void ChangeApplicationPossible (bool possible, bool stdTaskLabelsOn)
		{
			// possible = true hides the return button and reserves no space; false shows it and
			// reserves 19 pixels.
			returnButton.Visible = !possible;
			titleLabel.Enabled = possible;
			rbWidth = (possible) ? 0 : rbW;
			
			if (stdTaskLabelsOn)
			{
				StdTaskLabels();
			}
			else
			{
				// Hides the labels without changing standardTaskInUse, so a later layout call can
				// show them again. The title text is not refreshed on this branch, so the asterisk
				// follows the new Enabled state only after the next text or Dirty update.
				standardLabel.Visible = false;
				taskLabel.Visible = false;
				titleLabel.Width = Width - rbWidth; 
			}			
		}
		#endregion
		
		#region 
		///<summary>
		///	description	true if the change operator dialog is possible
		///</summary>
		public bool ChangeApplicationIsPossible
		{
			get
			{
				return titleLabel.Enabled;
			}
		}
		#endregion
		#region 
		///<summary>
		///	description	hides the return button and the standard and task labels and clears the title
		///</summary>
		public void UnloadGUI ()
		{
			// Disabling the title label also drops any asterisk when UpdateTitlePanel runs below.
			// rbWidth is left unchanged and is used again by the next layout call.
			returnButton.Visible = false;
			titleLabel.Enabled = false;
			standardLabel.Visible = false;
			taskLabel.Visible = false;
			titleLabel.Width = Width;
			title="";
			UpdateTitlePanel();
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
				returnButton.ImageScheme = value; 				
				functionButton.ImageScheme = value; 				
				lockSetupButton.ImageScheme = value; 				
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
			
			// Setting both the normal and the disabled fore colour keeps the title the same colour
			// whether it is enabled or not.
			set
			{
				base.ForeColor = value;
				titleLabel.ForeColor = value; 				
				standardLabel.ForeColor = value; 				
				taskLabel.ForeColor = value; 				
				returnButton.ForeColor = value; 				
				functionButton.ForeColor = value;
				lockSetupButton.ForeColor = value;
				titleLabel.NormalForeColor = value;				
				titleLabel.DisabledForeColor = value;
			}
		}
		#endregion
		#region Font
		public override Font Font
		{
			get
			{
				return base.Font;
			}
			
			set
			{								
				base.Font = value;
				titleLabel.Font = value;
				standardLabel.Font = value;
				taskLabel.Font = value;				
				functionButton.Font = value;		
				lockSetupButton.Font = value;		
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
				titleLabel.BackColor = value;
				standardLabel.BackColor = value;
				taskLabel.BackColor = value;
				functionButton.BackColor = value;
				lockSetupButton.BackColor = value;
				returnButton.BackColor = value;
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
				titleLabel.ActiveElementColor = value;
				standardLabel.ActiveElementColor = value;
				taskLabel.ActiveElementColor = value;
				functionButton.ActiveElementColor = value;
				lockSetupButton.ActiveElementColor = value;
				returnButton.ActiveElementColor = value;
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
				titleLabel.ActiveElementWidth = value;
				standardLabel.ActiveElementWidth = value;
				taskLabel.ActiveElementWidth = value;
				functionButton.ActiveElementWidth = value;
				lockSetupButton.ActiveElementWidth = value;
				returnButton.ActiveElementWidth = value;
			}
		}
		#endregion		
		
		#region Dirty
		public bool Dirty
		{
			get
			{
				return dirty;
			}
			// Refreshes the title so the asterisk appears or disappears at once.
			set
			{
				dirty = value;
				UpdateTitlePanel();
			}
		}
		#endregion
		#region StandardText
		public string StandardText
		{
			get
			{
				return standard;
			}
			set			
			{
				// Null is stored as "", so the labels are never given a null text from here.
				standard = (value == null) ? "" : value;
				UpdateTitlePanel ();
			}
		}
		#endregion
		#region TitleText
		public string TitleText
		{
			get
			{
				return title;
			}
			set
			{
				title = (value == null) ? "" : value;
				UpdateTitlePanel ();
			}
		}
		#endregion
		#region TaskText
		public string TaskText
		{
			get
			{
				return task;
			}
			set
			{
				task = (value == null) ? "" : value;
				UpdateTitlePanel ();
			}
		}
		#endregion

		#region ReturnButton
		public CppButton ReturnButton
		{
			get
			{
				return returnButton;
			}
		}
		#endregion
		#region StandardLabel
		public CppLabel StandardLabel
		{
			get
			{
				return standardLabel;
			}
		}
		#endregion
		#region TaskLabel
		public CppLabel TaskLabel
		{
			get
			{
				return taskLabel;
			}
		}
		#endregion
		#region TitleLabel
		public CppLabel TitleLabel
		{
			get
			{
				return titleLabel;
			}
		}
		#endregion		
		#region FunctionButton
		public CppButton FunctionButton
		{
			get
			{
				return functionButton;
			}
		}
		#endregion
		#region LockSetupButton
		public CppButton LockSetupButton
		{
			get
			{
				return lockSetupButton;
			}
		}
		#endregion

		#region StdTaskLabels
		/// <summary>
		/// Layout table of standard and task widths: 0 gives 0 and 0; 1 gives 0 and 115 with the
		/// task label left-aligned; 2 gives 78 and 43; 3 gives 46 and 55, both left-aligned; 4
		/// gives 80 and 0. In layout 2 the standard label's alignment is chosen later, in
		/// UpdateTitlePanel.
		/// </summary>
		private void StdTaskLabels ()
		{
			lock (this)
			{
				switch (standardTaskInUse)
				{
					case 0:						
						standardWidth = 0;
						taskWidth = 0;
						standardLabel.ActivePossible = false;
						taskLabel.ActivePossible = false;
						break;
					case 1:						
						standardWidth = 0;
						taskWidth = 115;
						standardLabel.ActivePossible = false;
						taskLabel.ActivePossible = true;
						taskLabel.TextAlign = CppTextAlign.MiddleLeft;
						break;						
					case 2:						
						standardWidth = 78;
						taskWidth = 43;
						standardLabel.ActivePossible = true;
						taskLabel.ActivePossible = true;
						taskLabel.TextAlign = CppTextAlign.MiddleCenter;
						break;						
					case 3:						
						standardWidth = 46;
						taskWidth = 55;
						standardLabel.ActivePossible = true;
						standardLabel.TextAlign = CppTextAlign.MiddleLeft;
						taskLabel.ActivePossible = true;
						taskLabel.TextAlign = CppTextAlign.MiddleLeft;
						break;						
					case 4:						
						standardWidth = 80;
						taskWidth = 0;
						standardLabel.ActivePossible = true;
						standardLabel.TextAlign = CppTextAlign.MiddleLeft;
						taskLabel.ActivePossible = false;
						break;						
				}
				
				UpdateStdTaskLabels ();
			}
		}
		#endregion
		#region UpdateStdTaskLabels
		private void UpdateStdTaskLabels ()
		{					
			// Labels are packed against the right edge. Layout 2 with rbWidth 0 puts the standard
			// label at x 119 (width 78), the task label at 197 (width 43) and leaves the title 119
			// wide; with the return button shown (rbWidth 19) these become 100, 178 and 100.
			standardLabel.Bounds = new Rectangle ((Width - rbWidth - standardWidth - taskWidth), standardLabel.Row * 20, standardWidth, 20);	
			// The standard label shows only in layouts 2 to 4 and the task label only in 1 to 3,
			// which matches the widths that are not zero.
			StandardLabel.Visible = (standardTaskInUse > 1);						
			taskLabel.Bounds = new Rectangle ((Width - rbWidth - taskWidth), taskLabel.Row * 20, taskWidth, 20);							
			taskLabel.Visible = ((standardTaskInUse > 0) && (standardTaskInUse < 4));	
			titleLabel.Width = Width - rbWidth - standardWidth - taskWidth;		
			UpdateTitlePanel ();			
		}
		#endregion
		#region UpdateTitlePanel
		private void UpdateTitlePanel ()
		{
			// Texts are copied only when a layout with labels is active; in layout 0 the labels
			// keep their old texts.
			if (standardTaskInUse > 0)
			{
				standardLabel.Text = standard;
				taskLabel.Text = task;				
				if (standardTaskInUse == 2)
				{
					// Centres the standard text when it leaves at most 6 free pixels, and
					// left-aligns it otherwise. On the 78-pixel label, a 74-pixel text leaves 4
					// and is centred; a 60-pixel text leaves 18 and is left-aligned.
					int w = standardLabel.GetTextWidth ();
					if ((standardLabel.Width - w) <= 6)
					{
						standardLabel.TextAlign = CppTextAlign.MiddleCenter;
					}
					else
					{
						standardLabel.TextAlign = CppTextAlign.MiddleLeft;
					}
				}
			}	
			
			// The asterisk is shown only when the title is enabled; a disabled title shows the
			// plain text even when dirty.
			if (titleLabel.Enabled && dirty)		
			{
				titleLabel.Text = title + "*";
			}
			else
			{
				titleLabel.Text = title;				
			}
		}
		#endregion	
	}
}
