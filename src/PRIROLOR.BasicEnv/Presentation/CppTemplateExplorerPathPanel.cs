/*
 * Shows a 240-pixel-wide strip on a grid of 20-pixel lines: a path label with a hidden recording
 * icon and time label on the top line, save and save-as buttons on the second, and an optional
 * third line of column header labels. The constructor creates and positions every child and then
 * sets Row and Column. The overridden appearance, Row and Column setters push each value down to
 * the children, so the children must exist before any of these setters run. Clicks on the two save
 * buttons mark the button active and are raised again as the panel's own events, with the panel as
 * sender.
 */
#region Using Directives
using System;
using System.Drawing;

using PRIROLOR.BasicEnv;
#endregion


namespace PRIROLOR.BasicEnv.Presentation
{	
	public class CppTemplateExplorerPathPanel : CppCompositeControl
	{
		#region LineHeight
		/// <summary>
		/// Every vertical offset and height in this class is a multiple of this 20-pixel line.
		/// </summary>
		new private const int lineHeight = 20;
		#endregion
		public CppLabel path;
		private CppButton saveButton;
		private CppButton saveAsButton;
		/// <summary>
		/// Stays null when the panel is built with zero column labels; loops below use
		/// noOfColumnLabels as their bound, so they never touch the null array.
		/// </summary>
		private CppLabel [] columnLabels;
		private CppPanel columnPanel;
		private CppButton recordingImage;
		private CppLabel recordingTime;
		/// <summary>
		/// Used as the loop bound in every setter that touches columnLabels; zero means no column
		/// row was built.
		/// </summary>
		private int noOfColumnLabels;
		/// <summary>
		/// Makes a second Dispose call a no-op, so the click handlers are not removed twice.
		/// </summary>
		private bool disposed = false;

		#region event SaveButtonClick
		public event EventHandler SaveButtonClick;
		#endregion
		#region event SaveAsButtonClick
		public event EventHandler SaveAsButtonClick;
		#endregion

		#region constructor
		/// <summary>
		/// Builds the two-line, 40-pixel variant with no column row.
		/// </summary>
		public CppTemplateExplorerPathPanel (CppControl parent) : this (parent, 0)
		{
		}

		public CppTemplateExplorerPathPanel (CppControl parent, int noOfColumnLabels)
			: base (parent)
		{
			this.noOfColumnLabels = noOfColumnLabels;
			// The panel sits one line below the parent's top (y = 20) and is 60 pixels high with
			// column labels, or 40 without.
			Bounds = new Rectangle (0, lineHeight, 240, (noOfColumnLabels!=0)?3*lineHeight:2*lineHeight);
			
			saveButton = new CppButton (this);
			saveButton.Bounds = new Rectangle (CppControlStyle.Margin, lineHeight, 31, lineHeight);
			saveButton.ImageName = "SAVETEMPLATE";
			saveButton.ActivePossible = true;
			saveButton.Click += new EventHandler (saveButton_Click);
			CppControls.Add (saveButton);
			
			saveAsButton = new CppButton (this);
			saveAsButton.Bounds = new Rectangle (60, lineHeight, 31, lineHeight);
			saveAsButton.ImageName = "SAVETEMPLATEAS";
			saveAsButton.ActivePossible = true;
			saveAsButton.Click += new EventHandler (saveAsButton_Click);
			CppControls.Add (saveAsButton);

			recordingImage = new CppButton (this);
			CppControls.Add (recordingImage);
			// The icon is right-aligned in the top line: with Width 240 its left edge is 240 -
			// Margin - 24. It starts at y = 1 with height 18, so it fits inside the 20-pixel line.
			recordingImage.Bounds = new Rectangle (Width - CppControlStyle.Margin - 24, 1, 24, lineHeight - 2);
			recordingImage.Visible = false;
			recordingImage.ImageName = "COMMENTARY";
			recordingImage.BringToFront ();

			recordingTime = new CppLabel (this);
			recordingTime.Row = 1;
			recordingTime.Column = 5;
			// The time label's right edge is recordingImage.Left + 4, so it overlaps the icon by 4
			// pixels; RecordingTimeText repeats this calculation whenever the text changes.
			recordingTime.Bounds = new Rectangle (recordingImage.Left - 65 + 4, 0, 65, lineHeight);
			recordingTime.TextAlign = CppTextAlign.BottomRight;
			CppControls.Add (recordingTime);
			recordingTime.ActivePossible = false;
			recordingTime.Visible = false;

			path = new CppLabel (this);
			// The path spans the whole top line between the two margins, the same line as the
			// recording controls, so the icon is brought to the front above it.
			path.Bounds = new Rectangle (CppControlStyle.Margin, 0, Width - CppControlStyle.Margin * 2, lineHeight);
			CppControls.Add (path);

			if (noOfColumnLabels != 0)
			{
				columnPanel = new CppPanel (this);
				columnPanel.Bounds = new Rectangle (0, 2 * lineHeight, Width, lineHeight);
				CppControls.Add (columnPanel);

				columnLabels = new CppLabel [noOfColumnLabels];
				for (int i=0; i<noOfColumnLabels; i++)
				{
					columnLabels [i] = new CppLabel (columnPanel);
					// Each label gets an equal integer share of the width. With 3 labels on 240
					// pixels they sit at x 0, 80 and 160, each 80 wide; with 7 labels each gets
					// 34, which leaves 2 pixels unused. SetColumnText can later override these
					// positions.
					columnLabels [i].Bounds = new Rectangle ((Width / noOfColumnLabels) * i, 0, Width / noOfColumnLabels, lineHeight);
					columnLabels [i].ActivePossible = true;
					columnPanel.CppControls.Add (columnLabels [i]);
				}				
			}
			
			// These assignments go through the overridden setters, which write to every child, so
			// they must come after all children are created.
			Row = 1;
			Column = 0;
		}
		#endregion
		
		/// <summary>
		/// Click handlers are unhooked only when disposing is true. Removing them with a new
		/// delegate works because delegates compare equal when their target and method match.
		/// </summary>
		protected override void Dispose (bool disposing)
		{
			if (disposed)
			{
				return;
			}
			
			if (disposing)
			{
				saveButton.Click -= new EventHandler (saveButton_Click);
				saveAsButton.Click -= new EventHandler (saveAsButton_Click);
			}
			disposed = true;
			base.Dispose (disposing);			
		}		
		#region ImageScheme
		/// <summary>
		/// The scheme reaches only the three buttons; the labels have no images.
		/// </summary>
		public override string ImageScheme
		{
			get
			{
				return base.ImageScheme;
			}
			
			set
			{				
				base.ImageScheme = value;
				saveButton.ImageScheme = value; 				
				saveAsButton.ImageScheme = value; 				
				recordingImage.ImageScheme = value; 				
			}
		}
		#endregion
		#region Font
		/// <summary>
		/// The font reaches only the labels, including the column labels.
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
				path.Font = value;
				recordingTime.Font = value;				
				for (int i=0; i<noOfColumnLabels; i++)
				{
					columnLabels [i].Font = value;
				}
			}
		}
		#endregion
		#region BackColor
		/// <summary>
		/// Column labels are left out here; ColumnBackColor sets them separately.
		/// </summary>
		public override Color BackColor
		{
			get
			{
				return base.BackColor;
			}
			
			set
			{
				base.BackColor = value;
				path.BackColor = value;
				saveButton.BackColor = value;
				saveAsButton.BackColor = value;
				recordingImage.BackColor = value;
				recordingTime.BackColor = value;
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
				path.ForeColor = value;
				saveButton.ForeColor = value;				
				saveAsButton.ForeColor = value;				
				recordingImage.ForeColor = value;		
				recordingTime.ForeColor = value;		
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
				path.ActiveElementColor = value;
				saveButton.ActiveElementColor = value;				
				saveAsButton.ActiveElementColor = value;				
				recordingImage.ActiveElementColor = value;		
				recordingTime.ActiveElementColor = value;		
			}
		}
		#endregion
		#region ActiveElementWidth
		/// <summary>
		/// Unlike the colour setters, this one also reaches the column panel and its labels, and
		/// the null check covers the panel built without columns.
		/// </summary>
		public override int ActiveElementWidth
		{
			get
			{
				return base.ActiveElementWidth;
			}
			
			set
			{
				base.ActiveElementWidth = value;
				path.ActiveElementWidth = value;
				saveButton.ActiveElementWidth = value;				
				saveAsButton.ActiveElementWidth = value;				
				recordingImage.ActiveElementWidth = value;		
				recordingTime.ActiveElementWidth = value;		
				if (columnPanel != null)
				{
					columnPanel.ActiveElementWidth = value;
				}
				for (int i=0; i<noOfColumnLabels; i++)
				{
					columnLabels [i].ActiveElementWidth = value;
				}
			}
		}
		#endregion
		#region ColumnBackColor
		/// <summary>
		/// Write-only. With zero column labels the null check skips the panel and the loop runs
		/// zero times.
		/// </summary>
		public Color ColumnBackColor
		{			
			set
			{
				if (columnPanel != null)
				{
					columnPanel.BackColor = value;
				}
				for (int i=0; i<noOfColumnLabels; i++)
				{
					columnLabels [i].BackColor = value;
				}
			}
		}
		#endregion
		#region ColumnForeColor
		/// <summary>
		/// Column labels also use the foreground colour as their active element colour.
		/// </summary>
		public Color ColumnForeColor
		{			
			set
			{
				if (columnPanel != null)
				{
					columnPanel.ForeColor = value;
				}
				for (int i=0; i<noOfColumnLabels; i++)
				{
					columnLabels [i].ForeColor = value;
					columnLabels [i].ActiveElementColor = value;
				}
			}
		}
		#endregion
		#region Row
		/// <summary>
		/// The path, recording controls and column panel keep the panel's row, the buttons go one
		/// row below, and the column labels two below. For example, Row 1 gives the path row 1, the
		/// buttons row 2 and the column labels row 3.
		/// </summary>
		public override int Row
		{
			get
			{
				return base.Row;
			}
			
			set
			{
				base.Row = value;
				path.Row = value;					
				if (columnPanel != null)
				{
					columnPanel.Row = value;
				}
				saveButton.Row = value+1;
				saveAsButton.Row = value+1;
				recordingImage.Row = value;				
				recordingTime.Row = value;				
				for (int i=0; i<noOfColumnLabels; i++)
				{
					columnLabels [i].Row = value + 2;
				}
			}
		}
		#endregion
		#region Column
		/// <summary>
		/// Column 0 gives save 0, save-as 1, recordingTime 5 and recordingImage 6. Column labels
		/// are not touched here; SetColumnText assigns their column.
		/// </summary>
		public override int Column
		{
			get
			{
				return base.Column;
			}
			
			set
			{
				base.Column = value;
				path.Column = value;
				saveButton.Column = value;
				saveAsButton.Column = value+1;
				recordingImage.Column = value+6;				
				recordingTime.Column = value+5;				
			}
		}
		#endregion
		#region PathText
		///<summary>
		///	description		set the path text, keeping only its last 30 characters
		///</summary>
		///<param name="value"> text</param>
		public string PathText
		{
			// Reading Length throws on a null value. A 45-character path keeps characters 15 to
			// 44.
			set
			{
				string text = value;
				if (text.Length > 30)
				{
					text = text.Substring (text.Length-30, 30);
				}
				path.Text = text;
			}
		}
		#endregion
		#region RecordingImage
		public CppButton RecordingImage
		{
			get
			{
				return recordingImage;
			}
		}
		#endregion
		#region SaveButton
		public CppButton SaveButton
		{
			get
			{
				return saveButton;
			}
		}
		#endregion
		#region SaveAsButton
		public CppButton SaveAsButton
		{
			get
			{
				return saveAsButton;
			}
		}
		#endregion
		#region RecordingTime
		public CppLabel RecordingTime
		{
			get
			{
				return recordingTime;
			}
		}
		#endregion
		#region TextPartOfRecordingTime
		///<summary>
		///	description		Sets the text of recording Timer
		///					Because the label is aligned right the location must be corrected every time
		///					the text is updated
		///</summary>
		///<param name="value"> text of recording time label</param>
		public string RecordingTimeText
		{
			set
			{								
				// The width is the measured text plus 10 pixels of padding. The left edge is then
				// recomputed so the right edge stays at recordingImage.Left + 4: a 50-pixel text
				// gives Width 60 and x = recordingImage.Left - 56.
				recordingTime.Width = recordingTime.GetTextWidth (value)+10;									
				recordingTime.Location = new Point (recordingImage.Left - recordingTime.Width + 4, 0);					
				recordingTime.Text = value;
			}
		}
		#endregion

		/// <summary>
		/// labelNo must be between 0 and noOfColumnLabels - 1; on a panel built with zero column
		/// labels the array is null and this throws. The label keeps its Y position and gets a new
		/// X, width, text and grid column.
		/// </summary>
		public void SetColumnText (string text, int labelNo, int width, int x, int column)
		{
			columnLabels [labelNo].Text = text;
			columnLabels [labelNo].Width = width;
			columnLabels [labelNo].Location = new Point (x, columnLabels [labelNo].Location.Y);
			columnLabels [labelNo].Column = column;
		}
		
		#region saveButton_Click
		/// <summary>
		/// The button is marked active before subscribers run, so they already see it active; the
		/// event carries the panel, not the button, as sender.
		/// </summary>
		private void saveButton_Click(object sender, System.EventArgs e)
		{
			saveButton.IsActive = true;
			if (SaveButtonClick != null)
			{
				SaveButtonClick (this, e);
			}
		}
		#endregion
		#region saveAsButton_Click
		/// <summary>
		/// The same pattern as saveButton_Click: mark the button active, then raise
		/// SaveAsButtonClick with the panel as sender.
		/// </summary>
		private void saveAsButton_Click(object sender, System.EventArgs e)
		{
			saveAsButton.IsActive = true;
			if (SaveAsButtonClick != null)
			{
				SaveAsButtonClick (this, e);
			}
		}
		#endregion
	}
}
