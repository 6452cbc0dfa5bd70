/*
 * Builds a 240-pixel-wide, two-line status strip and lays out its child controls. The top line
 * holds previous and next buttons around a project label. The second line holds groups of labels
 * and arrow buttons, and the Type setter shows, hides and repositions them by mode. The style
 * properties (font, colours, image scheme, active-element settings) and the Row and Column
 * properties pass their values down to child controls. Clicks on the two top buttons mark that
 * button active and are re-raised as this panel's own events. Assign Type after construction,
 * because the constructor stores "Basic" without running the Type setter's layout.
 */
namespace PRIROLOR.BasicEnv.Presentation
{
	using System;
	using System.Drawing;
	using System.Windows.Forms;

	//===========================================================================
	/// <summary>
	/// This is the status panel.
	/// </summary>
	//===========================================================================
	public class CppViewerStatusPanel : CppCompositeControl
	{
		//-----------------------------------------------------------------------
		// Constants.
		//-----------------------------------------------------------------------
		private const int lineHeight = 20;

		//-----------------------------------------------------------------------
		// Local fields.
		//-----------------------------------------------------------------------
		private short persistentLimitExceedence = -1;
		/// <summary>
		/// Mode name compared against string literals in the Type setter; a value matching none of
		/// them hides every mode-specific group and moves nothing.
		/// </summary>
		private string type;
		/// <summary>
		/// Guards Dispose so the unsubscribe and base.Dispose run only on the first call.
		/// </summary>
		private bool disposed;

		//-----------------------------------------------------------------------
		// Private subcomponents.
		//-----------------------------------------------------------------------
		private int functionWidth=48;
		/// <summary>
		/// Width basis for surfaceNameLabel (Margin+79) and for the x of previousRelationImage in
		/// SoundIntensity mode (79+15+Margin).
		/// </summary>
		private int surfaceNameWidth=79;

		/// <summary>
		/// Public so the owner can reach it directly; its text normally comes from ProjectName.
		/// </summary>
		public CppLabel projectLabel;

		public CppButton previousButton;

		public CppButton nextButton;
		/// <summary>
		/// Logging-mode label, 63 px wide at the left of the second line, exposed through
		/// SampleLabel.
		/// </summary>
		private CppLabel sample;

		private CppLabel timeCursor;

		private CppButton nextLoggingImage;

		private CppButton previousLoggingImage;

		/// <summary>
		/// Occupies the 15-pixel gap between projectLabel and nextButton; shown only in
		/// ReverberationTime and BuildingAcoustics modes.
		/// </summary>
		private CppButton projectSmiley;

		public CppButton annotationButton;

		/// <summary>
		/// Starts hidden, and nothing in this class shows it; it is public, so the owner decides
		/// its visibility, while Type only moves it.
		/// </summary>
		public CppButton overloadButton;

		public CppLabel saveTimeLabel;

		private CppLabel relationSelector;

		public CppLabel elapsedTimeLabel;
		private CppButton nextRelationImage;

		private CppButton relationSmiley;

		private CppButton previousRelationImage;
		/// <summary>
		/// Visibility and image come from PersistentLimitExceedence; its image scheme is set
		/// separately through LimitExceedanceImageScheme.
		/// </summary>
		private CppButton limitExceedenceImage;
		private bool isToneDetected;
		/// <summary>
		/// Shares projectSmiley's exact rectangle, but its visibility is driven only by
		/// IsToneDetected and not by Type.
		/// </summary>
		public CppButton SmileyToneStatusIndication;

		private CppLabel functionLabel;

		private CppLabel volumeLabel;

		private CppLabel areaLabel;

		private CppLabel surfaceNameLabel;

		private CppLabel rowLabel;

		private CppLabel colLabel;

		//-----------------------------------------------------------------------
		// Event handler.
		//-----------------------------------------------------------------------
		public event System.EventHandler NextButtonClick;
		/// <summary>
		/// Both events are raised from the private click handlers with this panel as sender, after
		/// the clicked button is marked active.
		/// </summary>
		public event System.EventHandler PreviousButtonClick;
		
		//-----------------------------------------------------------------------
		// Standard constructors and standard methods.
		//-----------------------------------------------------------------------
		public CppViewerStatusPanel(CppControl parent) : base(parent)
		{
			// Assigned to the field directly, so none of the Type setter's visibility or
			// repositioning logic runs during construction.
			type = "Basic";

			// One line down from the parent's top, 240 px wide and two lines high; later layout
			// reads Width, so this must come first.
			Bounds=new Rectangle(0, CppControlStyle.LineHeight, 240, 2*CppControlStyle.LineHeight);

			previousButton = new CppButton(this);
			previousButton.Border=(BorderStyle)0xffff;
			// Left arrow of the top line; nextButton mirrors it at x=216, so its 21-px width ends
			// at 237, inside the 240-px panel.
			previousButton.Bounds=new Rectangle(3, 2, 21, 17); 
			previousButton.ImageName="PREVIOUS";
			previousButton.ActivePossible=true;
			previousButton.ActiveElementWidth = 2;
			previousButton.Click += new System.EventHandler(previousButton_Click);
			CppControls.Add(previousButton);

			nextButton=new CppButton(this);
			nextButton.Bounds=new Rectangle(216, 2, 21, 17);
			nextButton.Border = (BorderStyle)0xffff;
			nextButton.ImageName="NEXT";
			nextButton.ActivePossible=true;
			nextButton.ActiveElementWidth = 2;
			nextButton.Click += new System.EventHandler(nextButton_Click);
			CppControls.Add(nextButton);

			projectLabel = new CppLabel(this);
			int x=previousButton.Location.X+previousButton.Width;
			// Fills the gap from the end of previousButton to 15 px before nextButton: x=3+21=24
			// and width=216-24-15=177, which leaves room for projectSmiley at 24+177+1=202.
			projectLabel.Bounds = new Rectangle(x, 0, nextButton.Location.X-x-15, CppControlStyle.LineHeight); 
			projectLabel.TextAlign= CppTextAlign.MiddleLeft;
			CppControls.Add(projectLabel);

			saveTimeLabel = new CppLabel(this);
			// Basic-mode save time label on the second line, 140 px from the left margin;
			// overloadButton and annotationButton are chained to its right.
			saveTimeLabel.Bounds = new Rectangle(CppControlStyle.Margin, CppControlStyle.LineHeight, 140, CppControlStyle.LineHeight);
			saveTimeLabel.TextAlign=CppTextAlign.MiddleCenter;
			CppControls.Add(saveTimeLabel);

			overloadButton = new CppButton(this);
			// Placed one margin after saveTimeLabel and one pixel lower; the Type setter
			// recomputes this position for each mode.
			overloadButton.Bounds = new Rectangle(saveTimeLabel.Location.X+saveTimeLabel.Width+CppControlStyle.Margin, CppControlStyle.LineHeight+1, 15, lineHeight); 
			overloadButton.ImageName="OVERLOAD";
			overloadButton.ActivePossible=false;
			overloadButton.Visible=false;
			CppControls.Add(overloadButton);

			annotationButton = new CppButton(this);
			annotationButton.Bounds = new Rectangle(overloadButton.Location.X+overloadButton.Width+CppControlStyle.Margin-1, CppControlStyle.LineHeight, 13, lineHeight);
			annotationButton.ImageName="ANNOTATIONS";
			annotationButton.ActivePossible=true;
			CppControls.Add(annotationButton);

			elapsedTimeLabel = new CppLabel(this);
			// Right edge is kept at 240-Margin; ElapsedTime resizes the width and moves x so that
			// edge stays fixed.
			elapsedTimeLabel.Bounds = new Rectangle(240-CppControlStyle.Margin-60, CppControlStyle.LineHeight, 60, CppControlStyle.LineHeight);
			elapsedTimeLabel.TextAlign=CppTextAlign.MiddleRight;
			CppControls.Add(elapsedTimeLabel);

			sample = new CppLabel(this);
			// Uses the constant lineHeight (20) as y, which puts the logging group on the second
			// line.
			sample.Bounds = new Rectangle(
				CppControlStyle.Margin, 
				lineHeight, 
				63, 
				lineHeight);
			CppControls.Add(sample);
			sample.ActivePossible=true;

			previousLoggingImage = new CppButton(this);
			CppControls.Add(previousLoggingImage);
			// The logging group chains left to right: with margin m, sample is at m (63 wide),
			// previousLoggingImage at m+63, timeCursor at m+82 (90 wide) and nextLoggingImage at
			// m+172, ending at m+191.
			previousLoggingImage.Bounds=new Rectangle(sample.Location.X+sample.Width, lineHeight, 19, 19); 
			previousLoggingImage.ActiveElementWidth = 2;
			previousLoggingImage.Border = (BorderStyle)0xffff;
			previousLoggingImage.ImageName="PREVIOUS";
			previousLoggingImage.ActivePossible=true;

			timeCursor = new CppLabel(this);
			timeCursor.Bounds = new Rectangle(sample.Location.X+sample.Width+previousLoggingImage.Width, lineHeight, 90, lineHeight);
			timeCursor.TextAlign = CppTextAlign.BottomLeft;
			CppControls.Add(timeCursor);
			timeCursor.ActivePossible=true;

			nextLoggingImage = new CppButton(this);
			CppControls.Add(nextLoggingImage);
			nextLoggingImage.Bounds=new Rectangle(timeCursor.Location.X+timeCursor.Width, lineHeight, 19, 19);
			nextLoggingImage.ActiveElementWidth = 2;
			nextLoggingImage.Border = (BorderStyle)0xffff;
			nextLoggingImage.ImageName="NEXT";
			nextLoggingImage.ActivePossible=true;

			projectSmiley = new CppButton(this);
			CppControls.Add(projectSmiley);
			projectSmiley.Row=1;
			projectSmiley.Column=1;
			projectSmiley.ActivePossible=true;
			// x=202 from the projectLabel example, so 13 px ends at 215, just before nextButton at
			// 216; y=4 centres the 12-px height in the top line.
			projectSmiley.Bounds=new Rectangle(projectLabel.Location.X+projectLabel.Width+1, 4, 13, 12);
			projectSmiley.ImageAlign=CppTextAlign.MiddleLeft;
			projectSmiley.ImageName="SMILEY_HAPPY";
			projectSmiley.Visible=false;

			// Shared y for the relation, function, surface-name and row/column controls that
			// follow, all on the second line.
			int y = lineHeight;



			previousRelationImage = new CppButton(this);
			CppControls.Add(previousRelationImage);
			// The relation group chains with margin m: previousRelationImage at m+52 (19 wide),
			// relationSelector at m+74 (67 wide), relationSmiley at m+142 (13 wide, 4 px lower)
			// and nextRelationImage at m+158, ending at m+177.
			previousRelationImage.Bounds=new Rectangle(CppControlStyle.Margin+52, y, 19, 19); 
			previousRelationImage.ActiveElementWidth = 1;
			previousRelationImage.Border = (BorderStyle)0xffff;
			previousRelationImage.ImageName="PREVIOUS";
			previousRelationImage.ActivePossible=true;

			relationSelector = new CppLabel(this);
			relationSelector.Bounds = new Rectangle(previousRelationImage.Location.X+previousRelationImage.Width+3, y, 67, 19);
			relationSelector.TextAlign = CppTextAlign.MiddleLeft;
			CppControls.Add(relationSelector);
			relationSelector.ActivePossible=true;
			relationSmiley = new CppButton(this);
			CppControls.Add(relationSmiley);
			relationSmiley.ActivePossible=true;
			relationSmiley.Bounds=new Rectangle(relationSelector.Location.X+relationSelector.Width+1, y+4, 13, 12);
			relationSmiley.ImageAlign=CppTextAlign.MiddleLeft;
			relationSmiley.ImageName="SMILEY_HAPPY";
			relationSmiley.Visible=false;
			nextRelationImage = new CppButton(this);
			CppControls.Add(nextRelationImage);
			nextRelationImage.Bounds=new Rectangle(relationSmiley.Location.X+relationSmiley.Width+3, y, 19, 19);
			nextRelationImage.ActiveElementWidth = 1;
			nextRelationImage.Border = (BorderStyle)0xffff;
			nextRelationImage.ImageName="NEXT";
			nextRelationImage.ActivePossible=true;
			limitExceedenceImage = new CppButton(this);
			CppControls.Add(limitExceedenceImage);
			// Width is already 240 from the Bounds set above, so x=240-Margin-72; BasicFFT mode
			// resets the image to this same point.
			limitExceedenceImage.Bounds = new Rectangle(Width-CppControlStyle.Margin-72, lineHeight, 24, 18);
			limitExceedenceImage.Visible=false;
			limitExceedenceImage.ImageName="LIMITEXCEEDENCEABOVE";
			SmileyToneStatusIndication = new CppButton(this);
			CppControls.Add(SmileyToneStatusIndication);
			SmileyToneStatusIndication.Row=1;
			SmileyToneStatusIndication.Column=1;
			SmileyToneStatusIndication.ActivePossible=true;
			SmileyToneStatusIndication.Bounds=new Rectangle(projectLabel.Location.X+projectLabel.Width+1, 4, 13, 12);
			SmileyToneStatusIndication.ImageAlign=CppTextAlign.MiddleLeft;
			SmileyToneStatusIndication.ImageName="SMILEY_NEUTRAL";
			SmileyToneStatusIndication.Visible=false;

			functionLabel = new CppLabel(this);
			CppControls.Add(functionLabel);
			functionLabel.ActivePossible=true;
			// Right-aligned flush with the panel's right edge: x=240-48=192.
			functionLabel.Bounds = new Rectangle(Width-functionWidth, y, functionWidth, lineHeight);
			functionLabel.TextAlign = CppTextAlign.BottomRight;
			functionLabel.Visible=false;

			volumeLabel = new CppLabel(this);
			CppControls.Add(volumeLabel);
			// volumeLabel (126 wide) and areaLabel (112 wide, starting at Margin+126) sit side by
			// side and stay hidden until ShowPartitionData.
			volumeLabel.Bounds = new Rectangle(CppControlStyle.Margin, CppControlStyle.LineHeight, 126, CppControlStyle.LineHeight);
			volumeLabel.TextAlign = CppTextAlign.BottomCenter;
			volumeLabel.Visible=false;

			areaLabel = new CppLabel(this);
			CppControls.Add(areaLabel);
			areaLabel.Bounds = new Rectangle(CppControlStyle.Margin+volumeLabel.Width, CppControlStyle.LineHeight, 112, CppControlStyle.LineHeight);
			areaLabel.TextAlign = CppTextAlign.BottomRight;
			areaLabel.Visible=false;

			surfaceNameLabel = new CppLabel(this);
			CppControls.Add(surfaceNameLabel);
			surfaceNameLabel.Row=2;
			surfaceNameLabel.Column=0;
			surfaceNameLabel.ActivePossible = true;
			// The Row of 2 given here is replaced when the Row=1 assignment at the end of the
			// constructor sets it to 1+1.
			surfaceNameLabel.Bounds = new Rectangle(CppControlStyle.Margin, y, CppControlStyle.Margin+surfaceNameWidth, lineHeight);
			surfaceNameLabel.TextAlign = CppTextAlign.MiddleCenter;
			surfaceNameLabel.Visible=false;

			rowLabel = new CppLabel(this);
			CppControls.Add(rowLabel);

			rowLabel.Row=2;
			rowLabel.Column=2;
			rowLabel.ActivePossible=true;
			// Starts at relationSelector's x (Margin+74) with colLabel 1 px after it;
			// SoundIntensity mode moves both between the relation arrows.
			rowLabel.Bounds = new Rectangle(previousRelationImage.Location.X+previousRelationImage.Width+3, y, 28, lineHeight);
			rowLabel.Text="";
			rowLabel.TextAlign = CppTextAlign.MiddleRight;
			rowLabel.Visible=false;

			colLabel = new CppLabel(this);
			CppControls.Add(colLabel);
			colLabel.Row=2;
			colLabel.Column=3;
			colLabel.ActivePossible=true;
			colLabel.Bounds = new Rectangle(rowLabel.Location.X+rowLabel.Width+1, y, 28, lineHeight);
			colLabel.Text="";
			colLabel.TextAlign = CppTextAlign.MiddleCenter;
			colLabel.Visible=false;

			// These go through the overridden Row and Column setters, which write to every child
			// field they list, so they must run after all children are created.
			Row=1;
			Column=0;
		}

		//-----------------------------------------------------------------------
		// Dispose.
		//-----------------------------------------------------------------------
		protected override void Dispose(bool disposing)
		{
			if(!disposed)
			{
				if (disposing)
				{
					// A new delegate instance removes the earlier subscription, because delegates
					// compare equal by target and method.
					previousButton.Click -= new System.EventHandler(previousButton_Click);
					nextButton.Click -= new System.EventHandler(nextButton_Click);

				}
				disposed=true;

				// Called inside the guard, so repeated Dispose calls do not reach the base class
				// again.
				base.Dispose (disposing);
			}
		}

		//-----------------------------------------------------------------------
		// Methods.
		//-----------------------------------------------------------------------

		#region Image scheme

		public override string ImageScheme
		{
			get
			{
				return base.ImageScheme;
			}
			set
			{
				// Passes the scheme to the buttons and to the relation, function, surface and
				// row/column labels; limitExceedenceImage is left out and gets its scheme from
				// LimitExceedanceImageScheme.
				base.ImageScheme = value;

				annotationButton.ImageScheme=value;
				overloadButton.ImageScheme=value;

				nextButton.ImageScheme=value;
				previousButton.ImageScheme=value;

				nextLoggingImage.ImageScheme=value;
				previousLoggingImage.ImageScheme=value;

				projectSmiley.ImageScheme=value;

				relationSelector.ImageScheme=value; 
				nextRelationImage.ImageScheme=value;
				relationSmiley.ImageScheme=value;
				previousRelationImage.ImageScheme=value;
				SmileyToneStatusIndication.ImageScheme=value;
	
				functionLabel.ImageScheme=value;

				surfaceNameLabel.ImageScheme=value;
				rowLabel.ImageScheme=value;
				colLabel.ImageScheme=value;

			}
		}

		/// <summary>
		/// Write-only; affects only the limit exceedence image.
		/// </summary>
		public string LimitExceedanceImageScheme
		{
			set
			{
				limitExceedenceImage.ImageScheme=value;
			}
		}

		#endregion

		#region Colours etc.

		public override Font Font
		{
			get
			{
				return base.Font;
			}
			set
			{
				// Only the text labels receive the font; buttons and smileys keep their own.
				base.Font=value;

				elapsedTimeLabel.Font = value;
				saveTimeLabel.Font = value;

				projectLabel.Font=value;

				sample.Font = value;
				timeCursor.Font = value;

				relationSelector.Font=value;

				functionLabel.Font=value;

				areaLabel.Font=value;
				volumeLabel.Font=value;

				surfaceNameLabel.Font=value;
				rowLabel.Font=value;
				colLabel.Font=value;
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
				// Overwrites the back colour of the logging and relation arrow buttons, but not of
				// the two top buttons, so assign ButtonColor after BackColor to keep its value on
				// all six arrows.
				base.BackColor = value;

				elapsedTimeLabel.BackColor = value;
				saveTimeLabel.BackColor = value;

				projectLabel.BackColor=value;

				annotationButton.BackColor=value;
				overloadButton.BackColor=value;

				sample.BackColor = value;
				timeCursor.BackColor = value;

				nextLoggingImage.BackColor=value;
				previousLoggingImage.BackColor=value;

				projectSmiley.BackColor=value;

				nextRelationImage.BackColor=value;
				relationSelector.BackColor=value;
				relationSmiley.BackColor=value;
				previousRelationImage.BackColor=value;
				limitExceedenceImage.BackColor=value;
				SmileyToneStatusIndication.BackColor=value;

				functionLabel.BackColor=value;

				areaLabel.BackColor=value;
				volumeLabel.BackColor=value;

				surfaceNameLabel.BackColor=value;
				rowLabel.BackColor=value;
				colLabel.BackColor=value;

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
				// For the six arrow buttons the same colour is also used as BorderColor and
				// BorderColor3D, so their borders follow the text colour.
				base.ForeColor = value;

				elapsedTimeLabel.ForeColor = value;
				saveTimeLabel.ForeColor = value;

				projectLabel.ForeColor=value;

				annotationButton.ForeColor=value;
				overloadButton.ForeColor=value;

				nextButton.ForeColor=value;
				previousButton.ForeColor=value;
				nextButton.BorderColor=value;
				previousButton.BorderColor=value;
				nextButton.BorderColor3D=value;
				previousButton.BorderColor3D=value;

				sample.ForeColor = value;
				timeCursor.ForeColor = value;

				nextLoggingImage.ForeColor=value;
				previousLoggingImage.ForeColor=value;
				nextLoggingImage.BorderColor=value;
				previousLoggingImage.BorderColor=value;
				nextLoggingImage.BorderColor3D=value;
				previousLoggingImage.BorderColor3D=value;

				projectSmiley.ForeColor=value;

				relationSelector.ForeColor=value;
				relationSmiley.ForeColor=value;

				nextRelationImage.ForeColor=value;
				previousRelationImage.ForeColor=value;
				nextRelationImage.BorderColor=value;
				previousRelationImage.BorderColor=value;
				nextRelationImage.BorderColor3D=value;
				previousRelationImage.BorderColor3D=value;

				SmileyToneStatusIndication.ForeColor=value;

				functionLabel.ForeColor=value;

				areaLabel.ForeColor=value;
				volumeLabel.ForeColor=value;

				surfaceNameLabel.ForeColor=value;
				rowLabel.ForeColor=value;
				colLabel.ForeColor=value;

			}
		}

		public override Color NormalForeColor
		{
			get
			{
				return base.NormalForeColor;
			}
			set
			{
				// Forwarded to every child except limitExceedenceImage and
				// SmileyToneStatusIndication.
				base.NormalForeColor = value;

				elapsedTimeLabel.NormalForeColor = value;
				saveTimeLabel.NormalForeColor = value;

				projectLabel.NormalForeColor=value;

				annotationButton.NormalForeColor=value;
				overloadButton.NormalForeColor=value;

				nextButton.NormalForeColor=value;
				previousButton.NormalForeColor=value;

				sample.NormalForeColor = value;
				timeCursor.NormalForeColor = value;

				nextLoggingImage.NormalForeColor=value;
				previousLoggingImage.NormalForeColor=value;

				projectSmiley.NormalForeColor=value;

				relationSelector.NormalForeColor=value;
				relationSmiley.NormalForeColor=value;

				nextRelationImage.NormalForeColor=value;
				previousRelationImage.NormalForeColor=value;

				functionLabel.NormalForeColor=value;

				areaLabel.NormalForeColor=value;
				volumeLabel.NormalForeColor=value;

				surfaceNameLabel.NormalForeColor=value;
				rowLabel.NormalForeColor=value;
				colLabel.NormalForeColor=value;

			}
		}
       
		public override Color ActiveElementColor
		{
			get
			{
				return base.ActiveElementColor;
			}
			set
			{
				// Reaches four arrow buttons but not nextButton or previousButton;
				// ButtonActiveElementColor covers all six and should be set afterwards if it must
				// win.
				base.ActiveElementColor = value;

				elapsedTimeLabel.ActiveElementColor = value;
				saveTimeLabel.ActiveElementColor = value;

				projectLabel.ActiveElementColor=value;

				annotationButton.ActiveElementColor=value;
				overloadButton.ActiveElementColor=value;

				sample.ActiveElementColor = value;
				timeCursor.ActiveElementColor = value;

				nextLoggingImage.ActiveElementColor=value;
				previousLoggingImage.ActiveElementColor=value;

				projectSmiley.ActiveElementColor=value;

				relationSelector.ActiveElementColor=value;
				nextRelationImage.ActiveElementColor=value;
				relationSmiley.ActiveElementColor=value;
				previousRelationImage.ActiveElementColor=value;
				SmileyToneStatusIndication.ActiveElementColor=value;

				functionLabel.ActiveElementColor=value;

				areaLabel.ActiveElementColor=value;
				volumeLabel.ActiveElementColor=value;

				surfaceNameLabel.ActiveElementColor=value;
				rowLabel.ActiveElementColor=value;
				colLabel.ActiveElementColor=value;

			}
		}
       
		public override int ActiveElementWidth
		{
			get
			{
				return base.ActiveElementWidth;
			}
			set
			{
				// None of the six arrow buttons are included; they keep the widths of 2 or 1 from
				// the constructor unless ButtonActiveElementWidth changes them.
				base.ActiveElementWidth = value;

				elapsedTimeLabel.ActiveElementWidth = value;
				saveTimeLabel.ActiveElementWidth = value;

				projectLabel.ActiveElementWidth=value;

				annotationButton.ActiveElementWidth=value;
				overloadButton.ActiveElementWidth=value;

				sample.ActiveElementWidth = value;
				timeCursor.ActiveElementWidth = value;

				projectSmiley.ActiveElementWidth=value;

				relationSelector.ActiveElementWidth=value;
				relationSmiley.ActiveElementWidth=value;
				SmileyToneStatusIndication.ActiveElementWidth=value;

				functionLabel.ActiveElementWidth=value;

				areaLabel.ActiveElementWidth=value;
				volumeLabel.ActiveElementWidth=value;

				surfaceNameLabel.ActiveElementWidth=value;
				rowLabel.ActiveElementWidth=value;
				colLabel.ActiveElementWidth=value;

			}
		}
       
		/// <summary>
		/// Write-only group setters for the six arrow buttons, covering the top pair, the logging
		/// pair and the relation pair.
		/// </summary>
		public Color ButtonColor
		{
			set
			{
				nextButton.BackColor=value;
				previousButton.BackColor=value;

				nextLoggingImage.BackColor=value;
				previousLoggingImage.BackColor=value;

				nextRelationImage.BackColor=value;
				previousRelationImage.BackColor=value;
			}
		}

		public int ButtonActiveElementWidth
		{
			set
			{
				nextButton.ActiveElementWidth=value;
				previousButton.ActiveElementWidth=value;

				nextLoggingImage.ActiveElementWidth=value;
				previousLoggingImage.ActiveElementWidth=value;

				nextRelationImage.ActiveElementWidth=value;
				previousRelationImage.ActiveElementWidth=value;
			}
		}

		public Color ButtonActiveElementColor
		{
			set
			{
				nextButton.ActiveElementColor=value;
				previousButton.ActiveElementColor=value;

				nextLoggingImage.ActiveElementColor=value;
				previousLoggingImage.ActiveElementColor=value;

				nextRelationImage.ActiveElementColor=value;
				previousRelationImage.ActiveElementColor=value;
			}
		}

		#endregion

		#region Row and Column

		public override int Row
		{
			get
			{
				return base.Row;
			}
			set
			{
				// Controls on the top line take value, and every second-line control takes
				// value+1; with the constructor's Row=1, the second line becomes row 2.
				base.Row = value;

				projectLabel.Row=value;
				
				nextButton.Row=value;
				previousButton.Row=value;
				elapsedTimeLabel.Row = value+1;
				saveTimeLabel.Row = value+1;
				annotationButton.Row=value+1;
				overloadButton.Row=value+1;
				limitExceedenceImage.Row=value+1;
				sample.Row = value+1;
				previousLoggingImage.Row=value+1;
				timeCursor.Row = value+1;
				nextLoggingImage.Row=value+1;
				projectSmiley.Row=value;
				nextRelationImage.Row=value+1;
				relationSmiley.Row=value+1;
				relationSelector.Row=value+1;
				previousRelationImage.Row=value+1;
				functionLabel.Row=value+1;
				volumeLabel.Row=value+1;
				areaLabel.Row=value+1;
				surfaceNameLabel.Row=value+1;
				rowLabel.Row=value+1;
				colLabel.Row=value+1;

			}
		}

		public override int Column
		{
			get
			{
				return base.Column;
			}
			set
			{
				// Within each line, columns count from value left to right; with Column=0 the
				// logging line gives sample 0, previousLoggingImage 1, timeCursor 2,
				// nextLoggingImage 3, overloadButton 4 and annotationButton 5.
				base.Column = value;

				saveTimeLabel.Column = value;
				annotationButton.Column = value+5;

				elapsedTimeLabel.Column = value+2;
				previousButton.Column=value;
				projectLabel.Column=value+1;
				nextButton.Column=value+2;
				overloadButton.Column=value+4;
				sample.Column = value;
				previousLoggingImage.Column=value+1;
				timeCursor.Column = value+2;
				nextLoggingImage.Column=value+3;
				projectSmiley.Column=value+2;
				nextButton.Column=value+3;

				previousRelationImage.Column=value;
				relationSelector.Column=value+1;
				relationSmiley.Column=value+2;
				nextRelationImage.Column=value+3;
				functionLabel.Column=value+4;
				// volumeLabel and surfaceNameLabel share an index, as do saveTimeLabel and sample;
				// the Type setter never makes saveTimeLabel and sample visible together.
				volumeLabel.Column=value;
				areaLabel.Column=value+1;
				surfaceNameLabel.Column=value;
				rowLabel.Column=value+2;
				colLabel.Column=value+3;
			}
		}

		#endregion

		#region Persistent limit exceedence

		public short PersistentLimitExceedence
		{
			set
			{
				// Stored before the switch. Codes 1 to 3 show the matching image, for example 2
				// selects the below image; 0, 4 and any other value hide it.
				persistentLimitExceedence=value;

				// The Type setter hides this image in Basic, BasicFFT and Logging modes without
				// reapplying the stored code, so set Type before this property.
				switch(persistentLimitExceedence)
				{
					case 0:
						limitExceedenceImage.Visible=false; //No limit exceedence.
						break;
					case 1:
						limitExceedenceImage.Visible=true;//Above.
						limitExceedenceImage.ImageName="LIMITEXCEEDENCEABOVE";
						break;
					case 2:
						limitExceedenceImage.Visible=true;//Below.
						limitExceedenceImage.ImageName="LIMITEXCEEDENCEBELOW";
						break;
					case 3:
						limitExceedenceImage.Visible=true;//Above-below.
						limitExceedenceImage.ImageName="LIMITEXCEEDENCEABOVEBELOW";
						break;
					case 4:
						limitExceedenceImage.Visible=false; //No protocol active
						break;
					default:
						limitExceedenceImage.Visible=false; //Should not be used!
						break;
				}
			}
		}
		#endregion

		public bool IsToneDetected
		{
			set
			{
				// The indicator's visibility simply mirrors the value; nothing else is changed.
				isToneDetected=value;
				if(this.isToneDetected)
				{
					SmileyToneStatusIndication.Visible=true;
				}
				else
				{
					SmileyToneStatusIndication.Visible=false;
				}
			}
		}

		public string Type
		{
			get
			{
				return type;
			}
			set
			{
				// Works in two passes: boolean assignments first set each group's visibility from
				// the mode name, then the switch repositions controls for the modes it knows.
				type=value;

				// Only "Logging" shows the logging group, and only "Basic" shows the save and
				// elapsed time labels here; the switch then adjusts these for BasicFFT.
				sample.Visible = type=="Logging";
				timeCursor.Visible = type=="Logging";

				nextLoggingImage.Visible=type=="Logging";
				previousLoggingImage.Visible=type=="Logging";

				saveTimeLabel.Visible=type=="Basic";
				elapsedTimeLabel.Visible=type=="Basic";

				//Reverberation time, BuildingAcoustics, SoundIntensity.
				nextRelationImage.Visible=type=="ReverberationTime" || type=="BuildingAcoustics" || type=="SoundIntensity";
				relationSelector.Visible=type=="ReverberationTime" || type=="BuildingAcoustics";
				// SoundIntensity shows the relation arrows but not relationSelector, because
				// rowLabel and colLabel take its place between them.
				previousRelationImage.Visible=type=="ReverberationTime" || type=="BuildingAcoustics" || type=="SoundIntensity";

				//Reverberation time, BuildingAcoustics.
				projectSmiley.Visible=type=="ReverberationTime" || type=="BuildingAcoustics";

				//Reverberation time.
				relationSmiley.Visible=type=="ReverberationTime";

				functionLabel.Visible=type=="BuildingAcoustics";
				// Always hidden on a mode change, which undoes any earlier ShowPartitionData.
				volumeLabel.Visible=false;
				areaLabel.Visible=false;

				surfaceNameLabel.Visible=type=="SoundIntensity";
				// The row and column texts are cleared on every mode change, so callers must
				// refill them afterwards.
				rowLabel.Text="";
				rowLabel.Visible=type=="SoundIntensity";
				colLabel.Text="";
				colLabel.Visible=type=="SoundIntensity";

				switch(type)
				{
					// Repeats the visibility set above, also hides the limit image, and puts
					// overloadButton and annotationButton one margin apart after saveTimeLabel.
					case"Basic":		
						sample.Visible=false;
						timeCursor.Visible=false;
						nextLoggingImage.Visible=false;
						previousLoggingImage.Visible=false;
						limitExceedenceImage.Visible=false;
						saveTimeLabel.Visible=true;
						elapsedTimeLabel.Visible=true;

						overloadButton.Location=new Point(saveTimeLabel.Location.X+saveTimeLabel.Width+CppControlStyle.Margin, CppControlStyle.LineHeight);
						annotationButton.Location=new Point(overloadButton.Location.X+overloadButton.Width+CppControlStyle.Margin, CppControlStyle.LineHeight);
						break;
					// Shows the time labels even though the first pass hid them for this mode;
					// overloadButton sits 1 px lower and annotationButton 1 px higher than in
					// Basic.
					case"BasicFFT":		
						sample.Visible=false;
						timeCursor.Visible=false;
						nextLoggingImage.Visible=false;
						previousLoggingImage.Visible=false;
						saveTimeLabel.Visible=true;
						elapsedTimeLabel.Visible=true;
						limitExceedenceImage.Visible=false;

						overloadButton.Location=new Point(saveTimeLabel.Location.X+saveTimeLabel.Width+CppControlStyle.Margin, CppControlStyle.LineHeight+1);
						annotationButton.Location=new Point(overloadButton.Location.X+overloadButton.Width+CppControlStyle.Margin-1, CppControlStyle.LineHeight-1);
						limitExceedenceImage.Location=new Point(Width-CppControlStyle.Margin-72, lineHeight);
						break;
					// Moves overloadButton past the logging group: with margin m, nextLoggingImage
					// ends at m+191, so overloadButton lands at x=2m+191.
					case"Logging":
						sample.Visible=true;
						timeCursor.Visible=true;
						nextLoggingImage.Visible=true;
						previousLoggingImage.Visible=true;
						limitExceedenceImage.Visible=false;
						saveTimeLabel.Visible=false;
						elapsedTimeLabel.Visible=false;

						overloadButton.Location=new Point(nextLoggingImage.Location.X+nextLoggingImage.Width+CppControlStyle.Margin, CppControlStyle.LineHeight);
						annotationButton.Location=new Point(overloadButton.Location.X+overloadButton.Width+CppControlStyle.Margin, CppControlStyle.LineHeight);
						break;
					// Restores Column-relative indexes and constructor positions that
					// SoundIntensity may have replaced; overloadButton then follows
					// nextRelationImage, at x=m+177+m.
					case"ReverberationTime":
						previousRelationImage.Column=Column;
						nextRelationImage.Column=Column+3;
						annotationButton.Column=Column+5;
						previousRelationImage.Location=new Point(CppControlStyle.Margin+52, CppControlStyle.LineHeight);
						nextRelationImage.Location=new Point(relationSmiley.Location.X+relationSmiley.Width+3, CppControlStyle.LineHeight);

						overloadButton.Location=new Point(nextRelationImage.Location.X+nextRelationImage.Width+CppControlStyle.Margin, CppControlStyle.LineHeight);
						annotationButton.Location=new Point(overloadButton.Location.X+overloadButton.Width+CppControlStyle.Margin, CppControlStyle.LineHeight);
						break;
					// Same restore as ReverberationTime, but overloadButton is placed after
					// volumeLabel at x=m+126+m and 1 px lower.
					case"BuildingAcoustics":
						previousRelationImage.Column=Column;
						nextRelationImage.Column=Column+3;
						annotationButton.Column=Column+5;
						previousRelationImage.Location=new Point(CppControlStyle.Margin+52, CppControlStyle.LineHeight);
						nextRelationImage.Location=new Point(relationSmiley.Location.X+relationSmiley.Width+3, CppControlStyle.LineHeight);

						overloadButton.Location=new Point(volumeLabel.Location.X+volumeLabel.Width+CppControlStyle.Margin, CppControlStyle.LineHeight+1);
						annotationButton.Location=new Point(overloadButton.Location.X+overloadButton.Width+CppControlStyle.Margin, CppControlStyle.LineHeight);
						break;
					// Uses absolute column indexes 1, 4 and 5, which ignore the panel's Column
					// offset, and does not move overloadButton.
					case"SoundIntensity":
						previousRelationImage.Column=1;
						nextRelationImage.Column=4;
						annotationButton.Column=5;

						// With margin m, the chain is previousRelationImage at 94+m, rowLabel at
						// 116+2m, colLabel at 147+3m and nextRelationImage at 178+4m.
						previousRelationImage.Location=new Point(surfaceNameWidth+15+CppControlStyle.Margin, CppControlStyle.LineHeight);
						rowLabel.Location=new Point(previousRelationImage.Location.X+previousRelationImage.Width+3+CppControlStyle.Margin, CppControlStyle.LineHeight);
						colLabel.Location=new Point(rowLabel.Location.X+rowLabel.Width+3+CppControlStyle.Margin, CppControlStyle.LineHeight); 
						nextRelationImage.Location=new Point(colLabel.Location.X+colLabel.Width+3+CppControlStyle.Margin, CppControlStyle.LineHeight);
						// Right-aligns annotationButton 1 px inside the total column width given
						// by the shared style constants.
						annotationButton.Location=new Point(CppControlStyle.ColumnWidth*CppControlStyle.NoOfColumns-annotationButton.Width-1, CppControlStyle.LineHeight);
						break;
				}
			}
		}
		#region Segments

		public string ProjectName
		{
			set
			{
				projectLabel.Text=value;
			}
		}

		public string ElapsedTime
		{
			set
			{
				elapsedTimeLabel.Text=value;
				// The width is the text width plus 6, and x keeps the right edge at 240-Margin;
				// for example, text 40 px wide gives width 46 and x=194-Margin.
				int width=6+elapsedTimeLabel.GetTextWidth();
				elapsedTimeLabel.Width=width;
				elapsedTimeLabel.Location=new Point(240-CppControlStyle.Margin-width, CppControlStyle.LineHeight);
			}
		}

		public string SaveTime
		{
			set
			{
				// Text only; the label's position and width stay as set in the constructor.
				saveTimeLabel.Text=value;
			}
		}
		#endregion

		#region EventHandlers
		// ---------------------------------------------------------------------------
		// previousButton_Click 
		// ---------------------------------------------------------------------------
		private void previousButton_Click(object sender, System.EventArgs e)
		{
			// Marks the button active before forwarding; when nothing is subscribed the click ends
			// here.
			previousButton.IsActive = true;

			if (PreviousButtonClick != null )
			{
				PreviousButtonClick(this, e);
			}
		}

		// ---------------------------------------------------------------------------
		// nextButton_Click 
		// ---------------------------------------------------------------------------
		private void nextButton_Click(object sender, System.EventArgs e)
		{
			// Mirror of previousButton_Click for the next button and the NextButtonClick event.
			nextButton.IsActive = true;

			if (NextButtonClick != null )
			{
				NextButtonClick(this, e);
			}
		}
		#endregion

		#region Public properties

		/// <summary>
		/// These read-only accessors return the child controls themselves, so the owner can change
		/// their text or state directly.
		/// </summary>
		public CppLabel SampleLabel
		{
			get
			{
				return sample;
			}
		}

		public CppLabel TimeCursorLabel
		{
			get
			{
				return timeCursor;
			}
		}

		public CppButton NextLoggingButton
		{
			get
			{
				return nextLoggingImage;
			}
		}

		public CppButton PreviousLoggingButton
		{
			get
			{
				return previousLoggingImage;
			}
		}

		public CppButton ProjectSmiley
		{
			get
			{
				return projectSmiley;
			}
		}

		public CppButton PreviousRelationButton
		{
			get
			{
				return previousRelationImage;
			}
		}

		public CppLabel RelationSelector
		{
			get
			{
				return relationSelector;
			}
		}

		public CppButton NextRelationButton
		{
			get
			{
				return nextRelationImage;
			}
		}

		public CppButton RelationSmiley
		{
			get
			{
				return relationSmiley;
			}
		}

		public CppLabel FunctionLabel
		{
			get
			{
				return functionLabel;
			}
		}

		/// <summary>
		/// Pass-through to functionLabel's text; its visibility is controlled by Type and the
		/// partition methods.
		/// </summary>
		public string FunctionText
		{
			get
			{
				return functionLabel.Text;
			}
			set
			{
				functionLabel.Text=value;
			}
		}

		public void ShowPartitionData(string volume, string area)
		{
			// Swaps the function label and relation controls for the volume and area labels on the
			// second line.
			areaLabel.Text=area;
			volumeLabel.Text=volume;

			areaLabel.Visible=true;
			volumeLabel.Visible=true;
			functionLabel.Visible=false;
			relationSelector.Visible=false;
			nextRelationImage.Visible=false;
			previousRelationImage.Visible=false;
		}

		public void HidePartitionData()
		{
			// Does not check Type, so afterwards the function label, relationSelector and both
			// relation arrows are visible in any mode until Type is assigned again.
			areaLabel.Visible=false;
			volumeLabel.Visible=false;
			functionLabel.Visible=true;
			relationSelector.Visible=true;
			nextRelationImage.Visible=true;
			previousRelationImage.Visible=true;
		}

		public CppLabel SurfaceNameLabel
		{
			get
			{
				return surfaceNameLabel;
			}
		}

		/// <summary>
		/// Pass-through to surfaceNameLabel's text, which Type shows only in SoundIntensity mode.
		/// </summary>
		public string SurfaceNameText
		{
			get
			{
				return surfaceNameLabel.Text;
			}
			set
			{
				surfaceNameLabel.Text=value;
			}
		}

		/// <summary>
		/// rowLabel and colLabel texts are cleared by every Type assignment, so set them after the
		/// mode.
		/// </summary>
		public CppLabel RowLabel
		{
			get
			{
				return rowLabel;
			}
		}

		public CppLabel ColLabel
		{
			get
			{
				return colLabel;
			}
		}
		#endregion
	}
}
