using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using System.Collections;
using System.Runtime.CompilerServices;
using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Presentation
{
	/// <summary>
	/// Summary description for CppProfileView.
	/// </summary>
	public class CppProfileView : CppCompositeControl
	{
		/// <summary>
		/// Raised when the cursor reaches a visible edge during keyboard navigation, or on key
		/// release, so the owner can scroll the data window to NewTime.
		/// </summary>
		public delegate void CursorMoveEventHandler(object sender, CursorMoveArgs e);
		public event CursorMoveEventHandler MoveTo;

		public class CursorMoveArgs : EventArgs
		{
			public DateTime NewTime;
			public CursorMoveArgs(DateTime newTime)
			{
				NewTime = newTime;
			}
		}

		public delegate void CursorDragEventHandler(object sender, CursorDragEventArgs e);
		/// <summary>
		/// Raised on mouse release after a press on the plot; StartTime is the sample under the
		/// press and EndTime the sample under the release.
		/// </summary>
		public event CursorDragEventHandler CursorDragEnded;
		public event CursorMoveEventHandler CursorDragStarted;
		public event EventHandler ParameterClick;
		public EventHandler YaxisClick;
		public EventHandler PrevMarkerClick;
		public EventHandler NextMarkerClick;

		public delegate string TimeFormatterDelegate(DateTime theTime);

		public class CursorDragEventArgs : EventArgs
		{
			public DateTime StartTime;
			public DateTime EndTime;
			public CursorDragEventArgs(DateTime startTime, DateTime endTime)
			{
				StartTime   = startTime;
				EndTime     = endTime;
			}
		}

		#region Private Helper Classes
		private enum AnnotationTypes
		{
			Sound, Text, Image
		}
		/// <summary>
		/// One sound, text or image note kept by time, so it can be placed again whenever the time
		/// axis moves. Identifier comes from a running counter and is never reused within one
		/// instance.
		/// </summary>
		private struct Annotation 
		{
			public int Identifier;
			public DateTime Value;
			public AnnotationTypes Type;
			public object Tag;
		}
		#endregion

		/// <summary>
		/// One panel row per marker type; markersStart, markersStop and mIndex are all sized from
		/// this value.
		/// </summary>
		private const int MaxNumberOfMarkers = 6;

		private const int  cursorLineHeight		= 19;
		private CppProfile myProfile;
		private CppYAxis myYAxis;
		private CppXAxisTime myXAxis;
		private DateTime[] myXValues = new DateTime[0];

		private short[] myYValues = new short[0];

		private int msBetweenValues = 1000;
		private int length = 0;

		private CppCompositeControl cursorPanel;
		private CppCompositeControl backPanel;
		private CppMarkerPanel[] markers;
		private CppOverloadPanel overloadPanel;
		private CppLabel cursorLabel;
		private CppLabel markersNotShownLabel;
		private CppButton prevMarker;
		private CppButton nextMarker;

		private bool firstDraw = true;
		private int limit = 5;

		private long periodTicks;
		private const int markerHeight = 3;
		private bool live;
		private CppLabel parameterLabel;
		private CppLabel valueLabel;
		private CppLabel timeLabel;
		public TimeFormatterDelegate TimeFormatter;

		private ArrayList parameters;
		private string parameterGroup;

		/// <summary>
		/// Parallel lists: entry j of markersStart[k] and entry j of markersStop[k] form one
		/// region, so both must always be added to and removed from together.
		/// </summary>
		private ArrayList[] markersStart = new ArrayList[MaxNumberOfMarkers];
		private ArrayList[] markersStop = new ArrayList[MaxNumberOfMarkers];

		private ArrayList myOverloads;

		private DateTime xLastValue = new DateTime(0);
		private string unitString;

		private ArrayList Annotations = new ArrayList();

		private bool mouseDown = false	;
		private int mouseDownX;
		private int mouseDownY;
		private DateTime mouseDownTime	= DateTime.MinValue;
		private int cursorPosX;

		private bool profileEnabled = true;

		// Indexes corresponding to the first and last positions on the x-axis
		private int[] mIndex;
		private int noOfMarkers;
		/// <summary>
		/// Map each of the 200 plot pixel columns to the sample drawn there. They are filled in
		/// CalculateAndDrawProfile and read by posToCursorIndex.
		/// </summary>
		private int[] xPosLookup = new int[200];
		private int[] indexLookup = new int[200];
		private DateTime markTime = DateTime.MinValue;
		private bool keyIsDown = false;
		private int currentIdentifier;
		private int currentCursorIndex = 0;
	
		private bool suspended = false;

		private int startIndex;
		private int stopIndex;

		private int noOfDecimals = 1;
		private bool markersLoaded = true;

		private bool disposed;



		/// <summary>
		/// The Constructor
		/// </summary>
		/// <param name="parent"></param>
		public CppProfileView(CppControl parent) : base(parent)
		{
			// Create and initialize local variables
			int iconRowHeight = 18;

			// Set the size of the composite control
			Size = new System.Drawing.Size(240, 122 + iconRowHeight + cursorLineHeight);

			// Marker rows sit 3 px apart starting at y 20, giving rows at y 20, 23, 26, 29, 32 and
			// 35 above the plot.
			markers = new CppMarkerPanel[MaxNumberOfMarkers];

			for (int i = 0; i < MaxNumberOfMarkers; i++)
			{
				markers[i] = new CppMarkerPanel(this);
				markers[i].Bounds = new Rectangle(33, 20 + i * markerHeight, 203, markerHeight);
				markers[i].MouseDown += new EventHandler(myProfile_MouseDown);
				markers[i].MouseMove += new EventHandler(myProfile_MouseMove);
				markers[i].Click += new EventHandler(myProfile_Click);
				CppControls.Add(markers[i]);
			}

			parameters = new ArrayList();
			myOverloads = new ArrayList();

			// Create the CppCompositeControl used as BACKGROUND
			backPanel = new CppCompositeControl(this);
			// The background panel sits below the cursor line and the icon row and holds the axes,
			// the plot and the cursor label.
			backPanel.Bounds = new Rectangle(0, cursorLineHeight + iconRowHeight + 2, 240, 122);
			CppControls.Add(backPanel);
			backPanel.ActivePossible = true;
			backPanel.GotActive += new EventHandler(gotActive);
			backPanel.LostActive += new EventHandler(lostActive);
			backPanel.KeyDown += new KeyEventHandler(keyDown);
			backPanel.KeyUp += new KeyEventHandler(keyUp);

			// Create and add the YAxis 
			myYAxis = new CppYAxis(backPanel);
			backPanel.CppControls.Add(myYAxis);
			myYAxis.Font = Font;

			// The plot leaves 20 px at the bottom for the time axis and a margin above and below
			// for the value axis labels.
			int height = backPanel.Height - 20 - 2 * myYAxis.Margin;
			myYAxis.Bounds = new Rectangle(0, 0, 33, height + myYAxis.Margin * 2);
			myYAxis.Click += new EventHandler(myYAxis_Click);

			// Create the profile
			myProfile = new CppProfile(backPanel);
			backPanel.CppControls.Add(myProfile);

			//Redirect events from myProfile to current class
			myProfile.Click += new EventHandler(myProfile_Click);
			myProfile.MouseDown += new EventHandler(myProfile_MouseDown);
			myProfile.MouseMove += new EventHandler(myProfile_MouseMove);

			myProfile.Location = new Point(33, myYAxis.Margin);
			myProfile.Size = new Size(207, height);

			myXAxis = new CppXAxisTime(backPanel);
			myXAxis.Font = Font;
			myXAxis.Bounds = new Rectangle(26, myProfile.Location.Y + myProfile.Height, 214, 20);

			myXAxis.SetRange(DateTime.Now, msBetweenValues);
			myXAxis.MinValue = DateTime.Now;

			backPanel.CppControls.Add(myXAxis);

			overloadPanel = new CppOverloadPanel(this);
			overloadPanel.Bounds = new Rectangle(33, iconRowHeight + cursorLineHeight, 207, myYAxis.Margin + 1);
			overloadPanel.MouseDown += new EventHandler(myProfile_MouseDown);
			overloadPanel.MouseMove += new EventHandler(myProfile_MouseMove);
			overloadPanel.Click += new EventHandler(myProfile_Click);
			CppControls.Add(overloadPanel);

			// Create the CppCompositeControl used for CURSOR, 
			cursorPanel = new CppCompositeControl(this);
			cursorPanel.Bounds = new Rectangle(0, 0, 240,  cursorLineHeight);
			cursorPanel.Click += new EventHandler(doClick);
			CppControls.Add(cursorPanel);

			parameterLabel = new CppLabel(cursorPanel);
			parameterLabel.Bounds = new Rectangle(CppControlStyle.Margin, 0, 98, cursorLineHeight);
			parameterLabel.Font = this.Font;
			parameterLabel.TextAlign = CppTextAlign.MiddleLeft;
			parameterLabel.ActivePossible = true;
			parameterLabel.Column = 0;
			parameterLabel.Click += new EventHandler(parameterLabel_Click);
			cursorPanel.CppControls.Add(parameterLabel);

			// Set properties of the parameterValue label
			timeLabel = new CppLabel(cursorPanel);
			timeLabel.Bounds = new Rectangle(parameterLabel.Location.X + parameterLabel.Width + CppControlStyle.Margin, 0 , 80, cursorLineHeight);
			timeLabel.Font = this.Font;
			timeLabel.TextAlign = CppTextAlign.TopLeft;
			timeLabel.Visible = false;
			cursorPanel.CppControls.Add(timeLabel);
			timeLabel.BringToFront();

			valueLabel = new CppLabel(cursorPanel);
			valueLabel.Bounds = new Rectangle(Width - CppControlStyle.Margin - 68, 0, 68, cursorLineHeight);
			valueLabel.Font = this.Font;
			valueLabel.TextAlign = CppTextAlign.TopLeft;
			valueLabel.Click += new EventHandler(doClick);
			cursorPanel.CppControls.Add(valueLabel);

			// Create the <<- :MARKER-button
			prevMarker = new CppButton(this);
			CppControls.Add(prevMarker);
			prevMarker.Column = 0;
			prevMarker.Bounds = new Rectangle(0, cursorLineHeight,15, cursorLineHeight);
			prevMarker.Border = (BorderStyle) 0xffff;
			prevMarker.ImageName = "PREVIOUSLOGGING";
			prevMarker.ImageAlign = CppTextAlign.BottomRight;
			prevMarker.ActivePossible = true;
			prevMarker.Visible = false;
			prevMarker.Click += new EventHandler(prevMarker_Click);
			
			// Create the ->> :MARKER-button
			nextMarker = new CppButton(this);
			CppControls.Add(nextMarker);
			nextMarker.Column = 1;
			nextMarker.Bounds = new Rectangle(prevMarker.Location.X + prevMarker.Width + CppControlStyle.Margin, cursorLineHeight,15, cursorLineHeight);
			nextMarker.Border = (BorderStyle) 0xffff;
			nextMarker.ImageName = "NEXTLOGGING";
			nextMarker.ImageAlign = CppTextAlign.BottomRight;
			nextMarker.ActivePossible = true;
			nextMarker.Visible = false;
			nextMarker.Click += new EventHandler(nextMarker_Click);

			// Create a label to tell the user that markers are not loaded.
			markersNotShownLabel = new CppLabel(this);
			markersNotShownLabel.Bounds = new Rectangle(33, 20, 203, 18);
			CppControls.Add(markersNotShownLabel);

			// Set default values
			FullScale = 14000;
			unitString= "dB";
			// Every later marker loop uses noOfMarkers, so it is checked against both arrays once
			// here.
			noOfMarkers = markersStart.Length;
			if (noOfMarkers != markersStop.Length)
			{
				throw new InvalidOperationException("CppProfileView: Length, markersStart NOT equal to markersStop.");
			}

			mIndex = new int[noOfMarkers];
			int markerNumberInitialLength = 6;
			for (int i=0; i<noOfMarkers; i++)
			{
				markersStart[i] = new ArrayList(markerNumberInitialLength);
				markersStop[i] = new ArrayList(markerNumberInitialLength);
				mIndex[i] = -1;
			}
			// With the default 1000 ms this is 10,000,000 ticks. roundToPeriod and marker
			// placement depend on it matching msBetweenValues.
			periodTicks = msBetweenValues * 10000L; // 1 millisecond = 10000 ticks

			cursorLabel = new CppLabel(backPanel);
			cursorLabel.Height = 20;
			cursorLabel.LeftMargin = 0;
			cursorLabel.RightMargin = 0;
			backPanel.CppControls.Add(cursorLabel);
			cursorLabel.BringToFront();

			overloadPanel.BringToFront();

			markersNotShownLabel.BringToFront();
			markersNotShownLabel.Visible = false;
		
		}
		
		protected override void Dispose( bool disposing )
		{
			// Dispose can be reached more than once; the flag keeps handlers from being removed
			// twice and keeps base.Dispose from running twice.
			if (disposed)
				return;

		    lock (this)
			{
				if (disposing)
				{
					myProfile.Click -= new EventHandler(myProfile_Click);
					myProfile.MouseDown -= new EventHandler(myProfile_MouseDown);
					myProfile.MouseMove -= new EventHandler(myProfile_MouseMove);
					myYAxis.Click -= new EventHandler(myYAxis_Click);
					cursorPanel.Click -= new EventHandler(doClick);
					backPanel.GotActive -= new EventHandler(gotActive);
					backPanel.LostActive -= new EventHandler(lostActive);
					backPanel.KeyDown -= new KeyEventHandler(keyDown);
					backPanel.KeyUp -= new KeyEventHandler(keyUp);

					for (int i=0; i<markers.Length; i++)
					{
						markers[i].Click -= new EventHandler(myProfile_Click);
						markers[i].MouseDown -= new EventHandler(myProfile_MouseDown);
						markers[i].MouseMove -= new EventHandler(myProfile_MouseMove);
					}

					overloadPanel.MouseDown -= new EventHandler(myProfile_MouseDown);
					overloadPanel.MouseMove -= new EventHandler(myProfile_MouseMove);
					overloadPanel.Click -= new EventHandler(myProfile_Click);
					prevMarker.Click -= new EventHandler(prevMarker_Click);
					nextMarker.Click -= new EventHandler(nextMarker_Click);
					parameterLabel.Click -= new EventHandler(parameterLabel_Click);
					valueLabel.Click -= new EventHandler(doClick);
				}
				
				disposed = true;
				base.Dispose(disposing);
			}
		}


		/// <summary>
		/// The Background color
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
				backPanel.BackColor = value;
				myYAxis.BackColor = value;
				myXAxis.BackColor = value;
				myProfile.BackColor = value;
				cursorPanel.BackColor = value;
				cursorLabel.BackColor = value;
				for (int i=0; i<MaxNumberOfMarkers; i++)
				{
					markers[i].BackColor = value;
				}
				parameterLabel.BackColor = value;
				valueLabel.BackColor = value;
				timeLabel.BackColor = value;
				overloadPanel.BackColor = value;
				prevMarker.BackColor = value;
				nextMarker.BackColor = value;
				prevMarker.ForeColor = value;
				nextMarker.ForeColor = value;
				prevMarker.BorderColor = value;
				nextMarker.BorderColor = value;
				prevMarker.BorderColor3D = value;
				nextMarker.BorderColor3D = value;
				markersNotShownLabel.BackColor = value;
			}
		}

		/// <summary>
		/// The Foreground color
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
				backPanel.ForeColor = value;
				myYAxis.ForeColor = value;
				myXAxis.ForeColor = value;
				myProfile.ForeColor = value;
				cursorPanel.ForeColor = value;
				cursorLabel.ForeColor = value;
				for (int i=0; i<MaxNumberOfMarkers; i++)
				{
					markers[i].ForeColor = value;
				}
				overloadPanel.ForeColor = value;
				parameterLabel.ForeColor = value;
				valueLabel.ForeColor = value;
				timeLabel.ForeColor = value;
				markersNotShownLabel.ForeColor = value;
			}
		}

		/// <summary>
		/// The ActiveElementColor value
		/// </summary>
		public override Color ActiveElementColor
		{
			get 
			{
				return base.ActiveElementColor;
			}
			set 
			{
				base.ActiveElementColor = value; 
				parameterLabel.ActiveElementColor = value;
				myYAxis.ActiveElementColor = value;
				prevMarker.ActiveElementColor = value;
				nextMarker.ActiveElementColor = value;
			}
		}

		/// <summary>
		/// The ActiveElementWidth value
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
				parameterLabel.ActiveElementWidth = value;
				myYAxis.ActiveElementWidth = value;
				prevMarker.ActiveElementWidth = value;
				nextMarker.ActiveElementWidth = value;
			}
		}

		/// <summary>
		/// Font of parameter name and value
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
				parameterLabel.Font = value;
				valueLabel.Font = value;
			}
		}

		/// <summary>
		/// Font of axis
		/// </summary>
		public Font AxisFont
		{
			get
			{
				return myYAxis.Font;
			}
			set
			{
				myYAxis.Font = value;
				myXAxis.Font = value;
			}
		}

		/// <summary>
		/// Max y-axis value
		/// </summary>
		public override short YMaxValue		
		{

			get
			{ 
				return myYAxis.YMaxValue;
			}
			set
			{
				myYAxis.YMaxValue = value;
				CalculateAndDrawProfile();
			}
		}

		/// <summary>
		/// Min y-axis value
		/// </summary>
		public override short YMinValue		
		{

			get
			{
				return myYAxis.YMinValue;
			}
			set
			{
				myYAxis.YMinValue = value;
				CalculateAndDrawProfile();
			}
		}

		/// <summary>
		/// Adds a sound annotation.
		/// Returns an identifier for the item.
		/// </summary>
		public int AddSoundAnnotation(DateTime position, object tag)
		{
			Annotation a;

			lock (this)
			{
				// Save the annotation
				a= new Annotation();
				a.Value = position;
				a.Type = AnnotationTypes.Sound;
				a.Identifier = currentIdentifier++;
				a.Tag = tag;
				Annotations.Add(a);

				// Find the pixel on screen and add it
				int pos = myXAxis.ValueToPosition(position);
				myProfile.AddSoundAnnotation(pos, a.Identifier);
			}
			return a.Identifier;
		}

		/// <summary>
		/// Adds a text annotation.
		/// Returns an identifier for the item.
		/// </summary>
		public int AddTextAnnotation(DateTime position, object tag)
		{
			Annotation a;

			lock (this)
			{
				// Save the annotation
				a= new Annotation();
				a.Value = position;
				a.Identifier = currentIdentifier++;
				a.Type = AnnotationTypes.Text;
				a.Tag = tag;
				Annotations.Add(a);

				// Find the pixel on screen and add it
				int pos = myXAxis.ValueToPosition(position);
				myProfile.AddTextAnnotation(pos, a.Identifier);
			}
			return a.Identifier;
		}

		/// <summary>
		/// Adds an image annotation.
		/// Returns an identifier for the item.
		/// </summary>
		public int AddImageAnnotation(DateTime position, object tag)
		{
			Annotation a;

			lock (this)
			{
				// Save the annotation
				a= new Annotation();
				a.Value = position;
				a.Identifier = currentIdentifier++;
				a.Type = AnnotationTypes.Image;
				a.Tag = tag;
				Annotations.Add(a);

				// Find the pixel on screen and add it
				int pos = myXAxis.ValueToPosition(position);
				myProfile.AddImageAnnotation(pos, a.Identifier);
			}
			return a.Identifier;
		}


		public override string ImageScheme
		{
			get
			{
				return base.ImageScheme;
			}
			set 
			{ 
				base.ImageScheme = value; 
				myProfile.SetSoundAnnotationImage("SMALLVOICE_" + value); 
				myProfile.SetTextAnnotationImage("SMALLNOTES_" + value); 
				myProfile.SetImageAnnotationImage("SMALLIMAGE_" + value); 
				overloadPanel.SetOverloadImage("SMALLOVERLOAD_" + value); 
				prevMarker.ImageScheme = value; 
				nextMarker.ImageScheme = value; 
			}
		}

		/// <summary>
		/// Resets all annotations.
		/// </summary>
		public void ResetAnnotations()
		{
			for (int i=0; i<Annotations.Count; i++)
			{
				myProfile.RemoveAnnotation(((Annotation) Annotations[i]).Identifier);
			}
			Annotations.Clear();
		}

		/// <summary>
		/// Removes an annotation.
		/// </summary>
		public void RemoveAnnotation(int identifier)
		{
			int found = -1;

			for (int i=0; i<Annotations.Count; i++)
			{
				if (((Annotation) Annotations[i]).Identifier == identifier)
				{
					found = i;
					break;
				}
			}
			if (found !=-1)
			{
				myProfile.RemoveAnnotation(identifier);
				Annotations.RemoveAt(found);
			}
		}


		/// <summary>
		/// The number of points in the display
		/// </summary>
		public int Points	
		{
			get
			{
				return length;
			}
		}

		/// <summary>
		/// The time format
		/// </summary>
		public String TimeFormatString
		{
			get
			{
				return myXAxis.TimeFormatString;
			}
			set
			{
				myXAxis.TimeFormatString = value;
				UpdateCursorValueLabel();
			}
		}

        public string UnitString 
		{
			set
			{
                // A leading space is stored here, and db100ToString adds one more before it.
                unitString = " " + value;
			}
		}

		/// <summary>
		/// The Enabled value
		/// </summary>
		public bool GraphEnabled
		{
			get
			{
				return valueLabel.Visible;
			}
			set
			{
				valueLabel.Visible = value;
			}
		}

        public bool ProfileEnabled
        {
            get { return profileEnabled; }
            set
			{
                profileEnabled = value;
				myProfile.Visible = value;
				cursorPanel.Visible = value;
				overloadPanel.Visible = value;
				int nom = markers.Length;
				for (int i = 0; i < nom; i++)
				{
					markers[i].Visible = value;
				}
				if (!value)
					CursorOn = value;
			}
        }

		/// <summary>
		/// The row position
		/// </summary>
		public override int Row 
		{
			get
			{
				return base.Row;
			}
			set 
			{ 
				// The child controls take consecutive navigation rows below this one: the name
				// label, then the marker buttons, then the plot and value axis, then the time
				// axis.
				base.Row = value;
				parameterLabel.Row = value;
				prevMarker.Row = value+1;
				nextMarker.Row = value+1;
				backPanel.Row = value+2;
				myProfile.Row = value+2;
				myYAxis.Row = value+2;
				myXAxis.Row = value+3;
			}
		}

		/// <summary>
		/// The y-axis full scale value
		/// </summary>
		public short FullScale	
		{	
			set
			{
				myYAxis.FullScale = value;
			}
			get
			{
				return myYAxis.FullScale;
			}
		}

		/// <summary>
		/// List of available parameters
		/// </summary>
		public ArrayList Parameters
		{
			get
			{
				return parameters;
			}
		}

		/// <summary>
		/// Gets the tag associated with the identifier.
		/// </summary>
		/// <param name="identifier"></param>
		/// <returns>Returns the tag or null if unsuccessfull.</returns>
		public object AnnotationTag(long identifier)
		{
			int found=-1;
			int count = Annotations.Count;

			for (int i = 0; i < count; i++)
			{
				if (((Annotation) Annotations[i]).Identifier == identifier)
				{
					found = i;
					break;
				}
			}
			if (found != -1)
				return ((Annotation) Annotations[found]).Tag;
			return null;
		}

		/// <summary>
		/// Determines if a give annotation is of type sound.
		/// </summary>
		/// <param name="identifier"></param>
		/// <returns>Return true if it is the case, otherwise a value is returned indicating that the annotation 
		/// either isn't a sound annotation or the annotation doesn't exist.
		/// </returns>
		public bool IsSoundAnnotation(long identifier)
		{
			int found=-1;
			int count = Annotations.Count;

			for (int i = 0; i < count; i++)
			{
				if (((Annotation) Annotations[i]).Identifier == identifier)
				{
					found = i;
					break;
				}
			}
			return found != -1 && ((Annotation) Annotations[found]).Type == AnnotationTypes.Sound;
		}

		/// <summary>
		/// Determines if a give annotation is of type notes.
		/// </summary>
		/// <param name="identifier"></param>
		/// <returns>Return true if it is the case, otherwise a value is returned indicating that the annotation 
		/// either isn't a text annotation or the annotation doesn't exist.
		/// </returns>
		public bool IsTextAnnotation(long identifier)
		{
			return !IsSoundAnnotation(identifier) && !IsImageAnnotation(identifier);
		}

		/// <summary>
		/// Determines if a give annotation is of type image.
		/// </summary>
		/// <param name="identifier"></param>
		/// <returns>Return true if it is the case, otherwise a value is returned indicating that the annotation 
		/// either isn't a image annotation or the annotation doesn't exist.
		/// </returns>
		public bool IsImageAnnotation(long identifier)
		{
			int found=-1;
			int count = Annotations.Count;

			for (int i = 0; i < count; i++)
			{
				if (((Annotation) Annotations[i]).Identifier == identifier)
				{
					found = i;
					break;
				}
			}
			return found != -1 && ((Annotation) Annotations[found]).Type == AnnotationTypes.Image;
		}

		public void CalculateAndDrawProfile()
		{
			if (suspended)
				return;

			lock (this)
			{
				//Readd annotations
				int count = Annotations.Count;
				for (int i=0; i<count; i++)
				{
					myProfile.RemoveAnnotation(((Annotation) Annotations[i]).Identifier);
				}

				for (int i=0; i<count; i++)
				{
					Annotation a = (Annotation) Annotations[i];
					DateTime pos = a.Value;
					if (myXAxis.MinValue<=pos && pos<=myXAxis.MaxValue)
					{
						int p = myXAxis.ValueToPosition(pos);
						if (a.Type == AnnotationTypes.Sound)
							myProfile.AddSoundAnnotation(p, a.Identifier);
						else if (a.Type == AnnotationTypes.Image)
							myProfile.AddImageAnnotation(p, a.Identifier);
						else
							myProfile.AddTextAnnotation(p, a.Identifier);
					}
				}

				//Calculate which points that are to be drawn
				DateTime start = myXAxis.StartValue;
				DateTime stop = myXAxis.EndValue;
				// startIndex is the first sample at or after the window start and stopIndex is the
				// last sample at or before its end. The times must be ascending. Both stay -1 when
				// no sample falls in the window, and the cursor and the plot are then cleared.
				startIndex = -1;
				stopIndex = -1;
				for (int i=0; i<length; i++)
				{
					if (myXValues[i]>=start)
					{
						startIndex = i;
						break;
					}
				} 

				for (int i=length-1; 0<=i; i--)
				{
					if (myXValues[i]<=stop)
					{
						stopIndex = i;
						break;
					}
				} 
   
				// lastpos carries the next pixel column still to be filled in the lookup tables,
				// so each column is assigned exactly once from left to right.
				int lastpos = 0;

				if (startIndex!=-1 && stopIndex!=-1)
				{
					int nom = stopIndex-startIndex+1;
					int[] xValues = new int[nom];
					int[] yValues = new int[nom];
					int[] overload = new int[nom];

					// Calculate x-pixel-positions
					int i, high;
					int prevPos=-1;
					for (i=startIndex; i<=stopIndex; i++)
					{
						if (prevPos==-1)
							xValues[i-startIndex]= myXAxis.ValueToPosition(myXValues[i]);
						else
							xValues[i-startIndex]= prevPos;
						prevPos = -1;
						if (i<stopIndex)
							prevPos = myXAxis.ValueToPosition(myXValues[i+1]);
						// Columns up to the midpoint between this sample and the next one belong
						// to this sample. With samples at x 10 and 20, columns below 15 select the
						// first sample. The last sample in view fills the remaining columns up to
						// 200.
						if (prevPos != -1)
							high = (xValues[i-startIndex] + prevPos) / 2;
						else
							high = 200;
						for (int j=lastpos; j<high; j++)
						{
							xPosLookup[j] = xValues[i-startIndex];
							indexLookup[j] = i-startIndex;
						}
						lastpos = high;
						yValues[i-startIndex] = myYAxis.ValueToPosition(myYValues[i]);
						// A sample is flagged as an overload only when its timestamp equals one
						// stored by AddOverload exactly.
						overload[i-startIndex] = myOverloads.Contains(myXValues[i])?1:0;
					}

					// Draw screen
					myProfile.SetValues(xValues, yValues, overload, nom);
					overloadPanel.SetOverload(xValues, overload, nom);
					// In live mode the cursor stays hidden; outside live mode it is shown as soon
					// as any point is in view.
					if (!live)
					{
						CursorOn = true;
					} 

				}
				else
				{
					CursorOn = false;
					myProfile.SetValues(null, null, null, 0);
					overloadPanel.SetOverload(null, null, 0);
				}

				UpdateCursorValueLabel();
				UpdateMarkers(start);

			} //lock
		} // CalculateAndDrawProfile

		/// <summary>
		/// Updates the profile with a new vector of data.
		/// </summary>
		/// <param name="newXValues"></param>
		/// <param name="newYValues"></param>
		/// <param name="points"></param>
		public void SetValues(DateTime[] newXValues, short[] newYValues, int points)
		{
			// Set values
			lock(this)
			{
				myXValues = newXValues;
				myYValues = newYValues;
				length= points;
			}
			CalculateAndDrawProfile();
		}

		/// <summary>
		/// Adds a new overload.
		/// </summary>
		/// <param name="newOverload"></param>
		public void AddOverload(DateTime newOverload)
		{
			myOverloads.Add(newOverload);
			CalculateAndDrawProfile();
		}

		public void RemoveOverload(DateTime removedOverload)
		{
			myOverloads.Remove(removedOverload);
			CalculateAndDrawProfile();
		}

		public void ResetOverload()
		{
			myOverloads.Clear();
			CalculateAndDrawProfile();
		}

		public void SuspendUpdate()
		{
			// While suspended, redraws and marker drawing are skipped; ResumeUpdate redraws once.
			suspended = true;
		}

		public void ResumeUpdate()
		{
			suspended = false;
			CalculateAndDrawProfile();
		}

		/// <summary>
		/// The first time on the x-axis
		/// </summary>
		public DateTime  FirstTime
		{
			get
			{
				// Returns MinValue when no sample is in view.
				if (length <= 0 || startIndex < 0 || startIndex >=length )
				{
					return DateTime.MinValue;
				}

				return myXValues[startIndex];
			}
		}
		
		/// <summary>
		/// The last time on the x-axis
		/// </summary>
		public DateTime LastTime
		{
			get
			{
				if (length <= 0 || stopIndex < 0 || stopIndex >=length )
				{
					return DateTime.MinValue;
				}

				return myXValues[stopIndex];
			}
		}
		
		
		/// <summary>
		/// The earliest time available for viewing in the display.
		/// </summary>
		public DateTime MinTime 
		{ 
			get 
			{ 
                return myXAxis.MinValue;
			}
			set 
			{ 
				myXAxis.MinValue = value;
			}
		} 

		/// <summary>
		/// The last time available for viewing in the display.
		/// </summary>
		public DateTime MaxTime 
		{ 
			get 
			{
				return myXAxis.MaxValue;
			}
			set 
			{ 
				myXAxis.MaxValue = value;
			}
		} 

		public DateTime StartTime 
		{ 
			get 
			{ 
				return myXAxis.StartValue;
			}
			set 
			{ 
				//We are setting the starttime, so the endtime needs to be calculated
				myXAxis.SetXAxis(value, value.AddMilliseconds((long)MaxPoints*msBetweenValues));
				CalculateAndDrawProfile();
			}
		} 

		public DateTime EndTime 
		{ 
			get 
			{ 
				return myXAxis.EndValue;
			}
			set 
			{ 
				//We are setting the endtime, so the starttime needs to be calculated
				myXAxis.SetXAxis(value.AddMilliseconds(-1L* MaxPoints * msBetweenValues), value);
				CalculateAndDrawProfile();
			}
		} 

		/// <summary>
		///  Set the Y-value for the last x-coordinate
		/// </summary>
		/// <param name="newYValue"></param>
		public void SetLastYValue(short newYValue)
		{
			if (length!=0)
			{
				// Only the newest sample changes; the array is written in place.
				myYValues[length-1] = newYValue;
				CalculateAndDrawProfile();
			}
		}

		public void SetBarValue(short newValue)
		{
			// The bar value is converted to a pixel position on the value axis before it is
			// stored.
			myProfile.BarValue = (short) myYAxis.ValueToPosition(newValue);
		}



		/// <summary>
		/// Work in LIVE mode 
		/// </summary>
		public bool Live 
		{ 
			set
			{
				if (live!=value)
				{
					lock (this)
					{
						live = value;
						CursorOn = !live;
						// Converts the cursor from a position within the visible window to an
						// absolute sample index by adding startIndex.
						currentCursorIndex = myProfile.Cursor + startIndex;
					}
					UpdateCursorValueLabel();
				}
			}
			get
			{
				return live;
			}
		}

		/// <summary>
		/// The marker navigation buttons follow the cursor and are only shown while the profile is
		/// enabled.
		/// </summary>
		private bool CursorOn
		{
			set
			{
				myProfile.CursorOn = value;
				prevMarker.Visible = value && profileEnabled;
				nextMarker.Visible = value && profileEnabled;
			}
		}

		public int NoOfDecimals
		{
			get { return noOfDecimals; }
			set
			{
				noOfDecimals = value;
			}
		}

		public int MaxPoints 
		{ 
			get 
			{
				return 100;
			}
		} 

		/// <summary>
		/// Number of millisecond between two datapoints
		/// </summary>
		public int LoggingPeriod
		{
			get
			{
				return msBetweenValues;
			}
			set 
			{
				if (value!= msBetweenValues)
				{
					// Locks on mIndex, as the marker methods do, so that period and tick changes
					// do not interleave with marker placement, which rounds using periodTicks.
					lock (mIndex)
					{
						msBetweenValues = value;
						myXAxis.Period = msBetweenValues;
						periodTicks = msBetweenValues * 10000L;
					}
					CalculateAndDrawProfile();
				}
			}
		}
		

		/// <summary>
		/// Clears all data, markers, annotations and overloads.
		/// </summary>
		public void ResetGraph()
		{
			myProfile.ResetGraphs();
			myXValues = new DateTime[0];
			myYValues = new short[0];
			length = 0;
			cursorLabel.Text = "";

			// Markers are a part of the data, so they have to be deleted.
			for (int m=0; m < markersStart.Length; m++)
			{
				markersStart[m].Clear();
				markersStop[m].Clear();
			}

			// The annotations are also a part of the data, and they have to be deleted as well.
			int count = Annotations.Count;
			for (int i=0; i<count; i++)
			{
				// RemoveAnnotation shrinks the list, so item 0 is taken each time. The count was
				// read beforehand for the same reason.
				RemoveAnnotation(((Annotation) Annotations[0]).Identifier);
			}
			myOverloads.Clear();

			// Refresh the profile
			CalculateAndDrawProfile();
		}

		/// <summary>
		/// Position the cursor at a certain position in the display.
		/// </summary>
		/// <param name="cursorTime">Time indicating new position of cursor.</param>
		public void SetCursorPosition(DateTime cursorTime)
		{
			lock (this)
			{
				if (cursorTime != DateTime.MinValue)
				{
					currentCursorIndex = TimeToIndex(cursorTime);
					cursorLabel.Visible = false;
					myProfile.Cursor = currentCursorIndex - startIndex;
					UpdateCursorValueLabel();
				}
			}
		}

		/// <summary>
		/// Set the Cursor text content 
		/// </summary>
		/// <param name="texts">array of strings to be shown</param>
		public void SetCursorText(string[] texts) 
		{
			// Without visible data there is no cursor sample, so the text is cleared.
			if (startIndex==-1)
			{
				CursorText = "";
				return;
			}
			lock (this)
			{
				DateTime start = CursorTime;
				bool[] overlap = MarkersOverlap(start, start);
				int total = overlap.Length;
				int noOfTexts = texts.Length;

				String str = "";
				// One entry for each marker type that covers the cursor time; missing texts show
				// as "--".
				for (int i=0; i<total; i++)
				{
					if (overlap[i])
					{	
						if (str!="")
							str+=", ";

						if (i<noOfTexts)
							str += texts[i];
						else
							str += "--";
					}
					
				}
				CursorText = str;
			}
		}


		/// <summary>
		/// Get the total time at cursor position.
		/// </summary>
		/// <returns></returns>
		public DateTime CursorTime
		{
			get
			{
				DateTime time;
				lock (this)
				{
					// Outside the data the cursor time is tick 0, not MinValue.
					if (currentCursorIndex >=0 && currentCursorIndex < length)
					{
						time = myXValues[currentCursorIndex];
					}
					else
					{
						time = new DateTime(0);
					}
				}
				return time;
			}
			set
			{
				if (startIndex==-1)
				{ 
					return;
				}
				lock (this)
				{
					currentCursorIndex = TimeToIndex(value);
					myProfile.Cursor = currentCursorIndex-startIndex;
				}
				UpdateCursorValueLabel();
			}
		}

		/// <summary>
		/// Convert a time to an index in the value vector.
		/// </summary>
		/// <param name="time">time</param>
		/// <returns>Index within boundaries of valid x-axis (0 and length-1)</returns>
		private int TimeToIndex(DateTime time)
		{
			// An empty data set yields index 0; callers that index myXValues with this result get
			// nothing valid to read.
			if (myXValues.Length==0)
			{
				return 0;
			}

			int minpos = 0;
			int maxpos = length-1;
			int index = length / 2;
			
			// The maximum number of iteration is 8
			for (int i=0; i<8; i++)
			{
				// Check if current position is correct
				if (myXValues[index]==time)
				{
					return index;
				}

				// Align the new start/range
				if (myXValues[index]<time)
				{
					minpos = index + 1;
				}
				else if (myXValues[index]>time)
				{
					maxpos = index - 1;
				}
				index = (maxpos + minpos) / 2;
			}
			
			return index;
		}


		/// <summary>
		/// Converts a local time to the corresponding local time in the current set of data.
		/// </summary>
		/// <param name="time"></param>
		/// <returns></returns>
		public DateTime TruncateLocalTime(DateTime time)
		{
			return myXValues[TimeToIndex(time)];
		}


		/// <summary>
		/// Set the Cursor text content
		/// </summary>
		public string CursorText
		{
			get { return cursorLabel.Text; }
			set
			{
				cursorLabel.Visible = false;
				// The label is hidden first and shown again only for non-empty text while the
				// profile is enabled and markers are loaded.
				bool visible = value!="" && profileEnabled;
				if (visible)
				{
					int cursorPos = currentCursorIndex;
					bool cursorOk = cursorPos>=0 && cursorPos<length;

					cursorLabel.Text = value;
					int width = cursorLabel.GetTextWidth()+2;

					if (live)
					{
						cursorLabel.Location = new Point(myProfile.Location.X + myProfile.Width - width - 7, 0);
					}
					else if (cursorOk)
					{ 
						int pos = myXAxis.ValueToPosition(myXValues[cursorPos]);
						// The label goes 6 px to the right of the cursor if it fits inside the
						// plot. Otherwise it goes to the left of the cursor, and failing that it
						// is pinned to the right edge.
						if (pos + width + 6 < (myProfile.Width - 7))
						{
							cursorLabel.Location = new Point(myProfile.Location.X + pos + 6, 0);
						}
						else if (pos - width - 6 > 0)
						{
							cursorLabel.Location = new Point(myProfile.Location.X + pos - width - 6, 0);
						}
						else
						{
							cursorLabel.Location = new Point(myProfile.Location.X  + myProfile.Width - width - 7, 0);
						}
					}
					cursorLabel.Width = width;
					
					if (markersLoaded)
						cursorLabel.Visible = visible;
				}
			}
		}

		/// <summary>
		/// The Active value
		/// </summary>
		public bool ActiveCursor
		{
			set 
			{ 
				myProfile.ActiveCursor = value; 
			}
		}

		/// <summary>
		/// Perform click on the parameter label
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void doClick(object sender, EventArgs e)
		{
			parameterLabel.PerformClick();
		}

		/// <summary>
		/// Values are in hundredths of a unit: 1234 with one decimal shows as "12.3" followed by
		/// the unit. short.MinValue marks a missing reading and shows dashes.
		/// </summary>
		private string db100ToString(short db100)
		{
			string str;
			if (db100!=short.MinValue)
			{
				string format = "f"+NoOfDecimals;
				str = ((float) db100/100f).ToString(format, System.Threading.Thread.CurrentThread.CurrentCulture)+" "+unitString;
			}
			else
			{
				str = "- - - "+unitString;
			}
			return str;
		}

		private void UpdateCursorValueLabel()
		{
			int cursorPos = currentCursorIndex;
			if (length > 0 && cursorPos > -1 && cursorPos < length)
			{
				valueLabel.Text = db100ToString(myYValues[cursorPos]);
				if (TimeFormatter != null)
					TimeLabelText = TimeFormatter(myXValues[cursorPos]);
			}
			else
			{
				valueLabel.Text = "- - -";
			}
		}

		public string TimeLabelText
		{
			set
			{
				timeLabel.Text = value;
				int nameWidth = parameterLabel.Width;
				int valueWidth = valueLabel.Width;
				int timeWidth = timeLabel.GetTextWidth()+6+2*CppControlStyle.Margin;
				// The time label is moved next to the value label only when the three labels
				// together would be wider than the control.
				if (nameWidth+valueWidth+timeWidth>Width)
				{
					timeLabel.Location = new Point(valueLabel.Location.X - timeWidth, 0);
					timeLabel.Width = timeWidth;
				}

			}
		}

		public string ParameterGroup
		{
			get{ return parameterGroup; }
			set{parameterGroup = value;}
		}

		public int[] MarkerPositions 
		{
			get 
			{
				Point pos = myProfile.GlobalLocation;
				int cursorpos = pos.X + cursorPosX;
				pos.X += mouseDownX;
				pos.Y += mouseDownY;
				int[] res = {pos.X, cursorpos, pos.Y};
				return res;
			}
		}

		/// <summary>
		/// Add a new marker.
		/// </summary>
		/// <param name="position">The marker position</param>
		/// <param name="start">The starting date</param>
		/// <param name="stop">The ending date</param>
		public void NewMarker(int position, DateTime start, DateTime stop)
		{
			int pos1;
			int pos2;

			lock(mIndex)
			{
				// Save the marker
				markersStart[position].Add(start);
				// The region is always stored, even while updates are suspended, so refreshMarkers
				// can draw it later.
				markersStop[position].Add(stop);

				// Calculate positions on screen
				pos1 = myXAxis.ValueToPosition(roundToPeriod(start, false).Ticks);
				pos2 = myXAxis.ValueToPosition(roundToPeriod(stop, true).Ticks);

				// Limit to the left of graph
				pos1 = pos1 < 0 ? 0 : pos1;

				// pos == -1 => not visible
				if (0 <= pos2)
				{
					// Draw marker
					if (!suspended)
					{
						// The stop pixel gets one added so the last sample column is covered.
						markers[position].NewMarker(pos1, pos2 + 1);
					}

					// Set index
					mIndex[position] = markersStop[position].Count - 1;
				}
				else
				{
					// Set index
					mIndex[position] = markersStop[position].Count - 1;
				}
			}
		}


		/// <summary>
		/// Deletes a marker
		/// </summary>
		/// <param name="position">Marker position</param>
		/// <param name="start">The starting date of the marker</param>
		public void DeleteMarker(int position, DateTime start)
		{
			lock(mIndex)
			{
				// Find the number of the marker to delete
				int number = -1;
				int nom = markersStart[position].Count;
				for (int j = 0; j < nom; j++)
				{
					if (start.CompareTo(markersStart[position][j]) == 0)
					{
						number = j;
						break;
					}
				}

				if (number != -1)
				{ 
					// Delete marker from arrays
					markersStart[position].RemoveAt(number);
					markersStop[position].RemoveAt(number);
				
					// Redraw
					refreshMarkers(position);

					mIndex[position] = markersStop[position].Count - 1;

				}
			}
		}

		private void refreshMarkers(int position)
		{
			if (suspended)
				return;

			int nom = markersStart[position].Count;
			if (nom > 0)
			{
				int[] startPos = new int[nom];
				int[] stopPos = new int[nom];

                ArrayList starts = markersStart[position];
                ArrayList stops = markersStop[position];
				for (int j = 0; j < nom; j++)
				{
					int pos1 = myXAxis.ValueToPosition(roundToPeriod((DateTime) starts[j], false).Ticks);
					int pos2 = myXAxis.ValueToPosition(roundToPeriod((DateTime)stops[j], true).Ticks);
				
					// Regions with neither edge visible keep 0 in both arrays.
					if (0 <= pos1 || 0 <= pos2)
					{
						startPos[j] = pos1 < 0 ? 0 : pos1;
						stopPos[j] = pos2 + 1;
					}
				}
				markers[position].SetMarkers(startPos, stopPos);
			}
			else
			{
				markers[position].ResetMarkers();
			}
		}

		/// <summary>
		/// Calculates the new start or stop of a marker so that it is rounded to the period of the graph.
		/// </summary>
		/// <param name="dateTime"></param>
		/// <param name="end"></param>
		/// <returns></returns>
		private DateTime roundToPeriod(DateTime dateTime, bool end)
		{
			// Snaps marker edges to sample periods so a region covers whole samples. With
			// periodTicks 10,000,000 (1 s), a start at 12.3 s becomes 12.0 s and a stop at 12.3 s
			// becomes 12.9999999 s.
			long ticks = dateTime.Ticks;

			if (end) // Stop timestamp
			{
				// make sure the graph will NOT be covered
				if (ticks % periodTicks == 0)
					ticks -= periodTicks;
				ticks = periodTicks * (ticks / periodTicks) + periodTicks - 1;
			}
			else
			{
				// Copy ticks for manipulation
				ticks = periodTicks * (ticks / periodTicks);
			}
			return new DateTime(ticks);
		}


		/// <summary>
		/// Checks whether any annotation occur between a given start and stop time.
		/// </summary>
		/// <param name="start">first timestamp</param>
		/// <param name="stop">last timestamp</param>
		/// <returns>A list of annotation identifiers corresponding to annotation that meet the criteria.</returns>
		public int[] AnnotationsOverlap(DateTime start, DateTime stop)
		{
			ArrayList totalOverlap = new ArrayList();
			int count = Annotations.Count;

			// For every annotation
			for (int i=0; i<count; i++)
			{
				Annotation a = ((Annotation) Annotations[i]);
				DateTime position = a.Value;
				if (position >= start && position <= stop)
				{
					totalOverlap.Add(a.Identifier);
				}
			}

			count = totalOverlap.Count;
			int[] identifiers = new int[count];
			for (int i=0; i<count; i++)
				identifiers[i] = (int) totalOverlap[i];

			return identifiers;
		}


		/// <summary>
		/// Gets the time of a annotation with the given identifier.
		/// </summary>
		/// <param name="identifier"></param>
		/// <returns>The time or MinValue if the annotation can't be found.</returns>
		public DateTime AnnotationTime(int identifier)
		{
			int found=-1;
			int count = Annotations.Count;

			for (int i = 0; i < count; i++)
			{
				if (((Annotation) Annotations[i]).Identifier == identifier)
				{
					found = i;
					break;
				}
			}
			if (found != -1)
				return ((Annotation) Annotations[found]).Value;
			return DateTime.MinValue;
		}



		/// <summary>
		/// Checks whether any markers occur between a given start and stop time.
		/// </summary>
		/// <param name="start">first timestamp</param>
		/// <param name="stop">last timestamp</param>
		/// <returns>A boolean array with one value pr. marker. True if there exists a marker covering any part of the timerange.</returns>
		public bool[] MarkersOverlap(DateTime start, DateTime stop)
		{
			bool[] totalOverlap = new bool[noOfMarkers];
			int numberOfRegions = 0;

			// For every different marker
			for (int marker=0; marker < noOfMarkers; marker++)
			{
				numberOfRegions = markersStart[marker].Count;
				if (numberOfRegions != markersStop[marker].Count)
				{
					throw new InvalidOperationException("MarkersOverlap: Count, markersStart NOT equal to markersStop.");
				}
				bool foundedOverlap = false;
				int region = 0;
				while (!foundedOverlap && region < numberOfRegions)
				{
					DateTime s = roundToPeriod((DateTime) markersStart[marker][region], false);
					DateTime e = roundToPeriod((DateTime) markersStop[marker][region], true);
					// Two ranges overlap when each one starts no later than the other ends; both
					// edges of the region are first rounded to whole periods.
					if (stop.CompareTo(s) >= 0 && start.CompareTo(e) <= 0)
					{
						foundedOverlap = true;
					}
					else
					{
						region++;
					}
				}
				totalOverlap[marker] = foundedOverlap;
			}
			return totalOverlap;
		}

		/// <summary>
		/// Get the starting time for the latest marker, 
		/// which has been defined for a given external marker.
		/// </summary>
		/// <param name="marker">Marker Number from 2 to 6, 1 is reserved for the measure. 
		/// The are 6 possible external markers.</param>
		/// <returns></returns>
		public DateTime MarkerStart(int marker)
		{
			// Marker indexes run from 0 to noOfMarkers - 1; the last region added is returned, or
			// MinValue if there is none.
			if (marker >= noOfMarkers || marker < 0)
			{
				throw new InvalidOperationException("MarkerStart: Invalid marker number: " + marker);
			}
			if (markersStart[marker].Count == 0)
			{
				return DateTime.MinValue;
			}
			return (DateTime) markersStart[marker][markersStart[marker].Count-1];
		}

		/// <summary>
		/// Get the ending time for the latest marker, 
		/// which has been defined for a given external marker.
		/// </summary>
		/// <param name="marker">Marker Nmumber from 2 to 6, 1 is reserved for the measure. 
		/// The are 6 possible external markers.</param>
		public DateTime MarkerStop(int marker)
		{
			if (marker >= noOfMarkers || marker < 0)
			{
				throw new InvalidOperationException("MarkerStop: Invalid marker number: " + marker);
			}
			if (markersStop[marker].Count == 0)
			{
				return DateTime.MinValue;
			}
			return (DateTime) markersStop[marker][markersStop[marker].Count-1];
		}

		/// <summary>
		/// Deletes all markers in the graph.
		/// </summary>
		public void ResetMarkers()
		{
			for (int i = 0; i < noOfMarkers; i++)
			{
				markersStart[i].Clear();
				markersStop[i].Clear();
				markers[i].ResetMarkers();
			}
		}

		/// <summary>
		/// Deletes all markers at the given marker position.
		/// </summary>
		public void ResetMarker(int i)
		{
			markersStart[i].Clear();
			markersStop[i].Clear();
			markers[i].ResetMarkers();
		}

		/// <summary>
		/// Update markers with new xValue
		/// </summary>
		/// <param name="newXValue"></param>
		public void UpdateMarkers(DateTime newXValue)
		{
			// For every different marker
			for (int position = 0; position < noOfMarkers; position++)
			{
				lock(mIndex)
				{
					refreshMarkers(position);
				}
			}
			UpdateMark();
		}

		public void SetMark(DateTime time)
		{
			markTime = time;
			if (!Live)
				UpdateMark();
		}

		private void UpdateMark()
		{
			// The mark is drawn by the overload panel at the pixel for markTime; SetMark skips
			// this step in live mode.
			int pos = myXAxis.ValueToPosition(markTime.Ticks);
			overloadPanel.SetMark(pos);
		}

		private void OnCursorDragEnded(DateTime startTime, DateTime endTime)
		{
			if (CursorDragEnded != null)
				CursorDragEnded(this, new CursorDragEventArgs(startTime, endTime));
		}

		/// <summary>
		/// Convert from a xPos to an valid index in myXValues and NewYValues
		/// </summary>
		/// <param name="xPos"></param>
		/// <returns></returns>
		private int posToCursorIndex(ref int xPos)
		{
			// With no data the result is -1; callers then add startIndex to reach myXValues. xPos
			// is replaced with the pixel of the chosen sample, so the cursor snaps onto it.
			if (length <= 0)
			{
				return -1;
			}

			// The mouse x is shifted by one and limited to 0..199 so that it can index the
			// 200-column lookup tables.
			int tempPos = xPos-1;
			if (tempPos < 0) 
				tempPos = 0;
			if (tempPos > 199)
				tempPos = 199;

			xPos = xPosLookup[tempPos];
			return indexLookup[tempPos];
		}

		/// <summary>
		/// Handles the click on profile and markers
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void myProfile_Click(object sender, EventArgs e)
		{
			myProfile.Capture = false;
			firstDraw = true;
			timeLabel.Visible = false;
			// The drag is only finished if the press landed on a sample; a release at the same
			// sample as the press counts as a plain click and clears the selection.
			if (mouseDown)
			{
				int pos = ((MouseEventArgs) e).X;
				int index = posToCursorIndex(ref pos);
				cursorPosX = pos;
				DateTime time = myXValues[index + startIndex];
				OnCursorDragEnded(mouseDownTime, time);
				if (mouseDownTime == time)
					ClearDragSelect();
				SetActive(myProfile);
				mouseDown = false;
				mouseDownX = -1;
				mouseDownY = -1;
			}
		}

		public void ClearDragSelect()
		{
			// Delete draw selection
			myProfile.NewMarker(0, 0, -1);
		}

		private void myProfile_MouseDown(object sender, EventArgs e)
		{
			cursorPosX = -1;

			myProfile.Capture = true;
			
			// Check that there exists any data
			int pos = ((MouseEventArgs) e).X;
			int index = posToCursorIndex(ref pos);
			
			if (0 <= index && index < length)
			{
				// Delete last selected area
				ClearDragSelect();
				
				mouseDown = true;
				mouseDownX =  pos;
				mouseDownY =  ((MouseEventArgs) e).Y;
				mouseDownTime = myXValues[index + startIndex];
				if (CursorDragStarted != null)
					CursorDragStarted(this, new CursorMoveArgs(mouseDownTime));
				// Set startline for selected area
				myProfile.NewMarker(pos, pos, mouseDownY);
			}
		}

		private void myProfile_MouseMove(object sender, EventArgs e)
		{
			if (mouseDown)
			{
				// Increase selected area
				int pos = ((MouseEventArgs) e).X;
				int index = posToCursorIndex(ref pos);
				
				if (firstDraw)
				{	
					// The selection is only drawn after the mouse has moved more than limit (5)
					// pixels, so small jitter during a click draws nothing.
					if (Math.Abs(mouseDownX - pos) > limit)
					{
						myProfile.NewMarker(mouseDownX, pos, mouseDownY);
						firstDraw = false;
						timeLabel.Visible = true;
					}
				}
				else
				{
					myProfile.IncreaseMarker(pos);
				}
				// Also update cursor since it will move with the mousemove
				CursorTime = myXValues[index + startIndex];
			}
		}
			
		public void OnPrevMarkerClick()
		{
			if (PrevMarkerClick != null)
			{
				PrevMarkerClick(this, null);
			}
		}

		/// <summary>
		/// Handles a click on the previous-marker button
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void prevMarker_Click(object sender, System.EventArgs e)
		{
			prevMarker.IsActive = true;
			OnPrevMarkerClick();
		}

		public void OnNextMarkerClick()
		{
			if (NextMarkerClick != null)
			{
				NextMarkerClick(this, null);
			}
		}

		/// <summary>
		/// Handles a click on the next-marker button
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void nextMarker_Click(object sender, System.EventArgs e)
		{
			nextMarker.IsActive = true;
			OnNextMarkerClick();
		}

		/// <summary>
		/// Raise the YaxisClick event for the display
		/// </summary>
		public void OnYaxisClick()
		{
			if (YaxisClick != null)
			{
				YaxisClick(myYAxis, null);
			}
		}

		private void myYAxis_Click(object sender, EventArgs e)
		{
			backPanel.IsActive = true;
			SetActive(myYAxis);
			OnYaxisClick();
		}

		private void SetActive(CppControl sender)
		{
			// In case the backPanel wasn't active when clicked then this will ensure it is set.
			this.backPanel.IsActive = true;

			// The component with the given sender should be active
			int noOfElements = this.backPanel.CppControls.Count;
			for (int i = 0; i < noOfElements; i++)
			{
				((CppControl)this.backPanel.CppControls[i]).IsActive = (sender == this.backPanel.CppControls[i]);
			}

			// If the profile is active and enpty then set the y axis active instead.
			if(myProfile.IsActive)
			{
				// An empty profile, or live mode without a drag, cannot hold a cursor, so focus
				// moves to the value axis. The recursive call ends there because myYAxis is not
				// myProfile.
				if (myProfile.Points == 0 || (live && !mouseDown))
				{
					SetActive(myYAxis);
				}
			}
						
			// End see if the active setting of the cursor should be changed.
			bool oldBackPanelActive = myProfile.IsActive;
			this.ActiveCursor = oldBackPanelActive;
		}

		private void gotActive(object sender, EventArgs e)
		{
			SetActive(myProfile);
		}

		private void lostActive(object sender, EventArgs e)
		{
			int noOfElements = this.backPanel.CppControls.Count;
			for (int i = 0; i < noOfElements; i++)
			{
				((CppControl)this.backPanel.CppControls[i]).IsActive = false;
			}
			ActiveCursor = false;
		}

		private void keyUp(object sender, KeyEventArgs e)
		{
			timeLabel.Visible = false;
			keyIsDown = false;
			// Check if the profile is in focus
			if (myProfile.IsActive)
			{
				// Use the cursor index since it should have changed position and we don't have to work with X and Y index.
				int tmpCursor = currentCursorIndex;

				if (e.KeyData == Keys.Right)
				{
					// On release the owner is told where the cursor now stands, so it can keep in
					// step with the cursor.
					DateTime newTime = tmpCursor < length ? myXValues[tmpCursor] : DateTime.MinValue;
					// Send the time to the owner containing the cpprofile component
					if (MoveTo != null) MoveTo(this, new CursorMoveArgs(newTime));
				}
				else if (e.KeyData == Keys.Left)
				{
					// Send the time to the owner containing the cpprofile component
					DateTime newTime = tmpCursor >= 0 ? myXValues[tmpCursor] : DateTime.MinValue;
					if (MoveTo != null) MoveTo(this, new CursorMoveArgs(newTime));
				}
			}
		}

		private void keyDown(object sender, KeyEventArgs e)
		{
			// Show the time label
			if (keyIsDown)
			{
				timeLabel.Visible = true;
			}
			else
			{
				keyIsDown = true;
			}
			
			// Check if the profile is in focus
			if (myProfile.IsActive)
			{
				// Use the cursor index since it should have changed position and we don't have to work with X and Y index.
				int tmpCursor = currentCursorIndex;
	
				if (e.KeyData == Keys.Right)
				{
					DateTime Time = tmpCursor + 1 < length ? myXValues[tmpCursor + 1] : DateTime.MinValue;
					// The cursor moves within the visible window; at the edge, MoveTo asks the
					// owner for a time one logging period further on.
					if (Time != DateTime.MinValue && Time <= EndTime && Time >= StartTime)
					{
						CursorTime = Time;
					}
					else
					{
						if (MoveTo != null) MoveTo(this, new CursorMoveArgs(CursorTime.AddMilliseconds(LoggingPeriod)));
					}
				}
				else if (e.KeyData == Keys.Left)
				{
					DateTime Time = tmpCursor - 1 >= 0 ? myXValues[tmpCursor - 1] : DateTime.MinValue;
					if (Time != DateTime.MinValue && Time <= EndTime && Time >= StartTime)
					{
						CursorTime = Time;
					}
					else
					{
						if (MoveTo != null) MoveTo(this, new CursorMoveArgs(CursorTime.AddMilliseconds(-LoggingPeriod)));
					}
				}
				else if (e.KeyData == Keys.Enter)
				{
					// Send the event containing which axis that have been
					myYAxis.PerformClick();
				}
			} // Profile in focus
			
			// Check if the yAxis is in focus
			else if (myYAxis.IsActive)
			{
				// Enter will focus the profile diagram
				if (e.KeyData == Keys.Right)
				{
					SetActive(myProfile);
				}
				else if (e.KeyData == Keys.Enter)
				{
					// Send the event containing which axis that have been
					myYAxis.PerformClick();
				}
			} // Y-axis in focus
			
		} // onKeyDown

		
		public string ParameterName
		{ 
			set
			{
				// Set text and width of the name label
				parameterLabel.Text = value;
				// The name label is sized to its text, and the time label gets the width left
				// between the name and the value.
				int len = parameterLabel.GetTextWidth()+6+2*CppControlStyle.Margin;
				parameterLabel.Width = len;

				// Set location and width of the MidLabel
				timeLabel.Location = new Point(parameterLabel.Location.X + parameterLabel.Width + CppControlStyle.Margin, 0);
				timeLabel.Size = new Size(this.Width - parameterLabel.Width - valueLabel.Width - 2*CppControlStyle.Margin, cursorLineHeight);
			}
		}


		public void yAxisOperations(string action)
		{
			ArrayList yValues = new ArrayList(myYValues);
			// The values are passed as a copy in a new list, and the plot is redrawn afterwards
			// because the axis range may have changed.
			myYAxis.yAxisOperations(action, yValues, 1, myProfile.Points);
			CalculateAndDrawProfile();
		}

		private void parameterLabel_Click(object sender, EventArgs e)
		{
			if (ParameterClick != null)
			{
				// Transfer the event to the container owning "this". Transfer the parameter Label with eventhandler.
				ParameterClick(parameterLabel, EventArgs.Empty);
			}
		}

		public override void SetGraphColors(Color[] colors)
		{
			myProfile.SetGraphColors(colors);
		}


		/// <summary>
		/// Sets whether markers has been loaded for the data.
		/// </summary>
		public bool MarkersLoaded
		{
			set
			{
				markersLoaded = value;
				markersNotShownLabel.Visible = !value;
				if (!value)
					cursorLabel.Visible = false;
			}
		}
		public string MarkersNotShownText
		{
			set
			{
				markersNotShownLabel.Text = value;
			}
		}

	}
}
