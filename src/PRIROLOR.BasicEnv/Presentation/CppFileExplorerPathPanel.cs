namespace PRIROLOR.BasicEnv.Presentation
{
    using System;
    using System.Drawing;
    using PRIROLOR.Platform.Utility;
	using PRIROLOR.Platform;

	/// <summary>
    /// Panel showing the current file explorer path together with its navigation buttons.
	/// </summary>
    public class CppFileExplorerPathPanel : CppCompositeControl
    {
        #region Private Members

        /// <summary>
        /// Button which would facilitate user to decide back in hierarchy
        /// of file tree.
        /// </summary>
        public CppButton backButton;
        /// <summary>
        /// Button for creating a new directory
        /// </summary>
        public CppButton newButton;
        /// <summary>
        /// Button for storing this node/path selected by the user
        /// </summary>
        public CppButton acceptButton;
        /// <summary>
        /// Button for performing copy/move using file explorer
        /// </summary>
        public CppButton pasteButton;
        /// <summary>
        /// Holds the path string of the node selected by user
        /// </summary>
        public CppLabel path;
        /// <summary>
        /// Holds the lable that will display the file properties.
        /// </summary>
        private CppLabel[] columnLabels;
        /// <summary>
        /// panel for grouping column lables
        /// </summary>
        private CppPanel columnPanel; 

        private const int lineHeight = 20;
        /// <summary>
        /// Button which will act as the indicator for attachments
        /// </summary>
        private CppButton annotationsImage;
        /// <summary>
        /// Button which displays the recording status
        /// </summary>
        private CppButton recordingImage;
        /// <summary>
        /// Lable which displays the recording time for particular file on flash
        /// </summary>
        private CppLabel recordingTime;
        /// <summary>
        /// Number of column labels
        /// </summary>
        private int noOfColumnLabels;
        /// <summary>
        /// Indicates whether the control has been disposed
        /// </summary>
        private bool disposed;
        
        #endregion

        #region Public event handlers

        /// <summary>
        /// Event signalled when back button is clicked
        /// </summary>
        public event EventHandler BackButtonClick;
        /// <summary>
        /// Event signalled when new button is clicked
        /// </summary>
        public event EventHandler NewButtonClick;
        /// <summary>
        /// Event signalled when accept button is clicked
        /// </summary>
        public event EventHandler AcceptButtonClick;
        /// <summary>
        /// Event signalled when path is clicked
        /// </summary>
        public event EventHandler PathTextClick;
        /// <summary>
        /// Event signalled when annotation image/button is clicked
        /// </summary>
        public event EventHandler AnnotationClick;

        /// <summary>
        /// Event signalled when paste button is clicked
        /// </summary>
        public event EventHandler PasteButtonClick;

        #endregion

        #region Constructor

        /// <summary>
        /// This is the default constructor of the class
        /// </summary>
        /// <param name="parent">This is the refrence for parent control</param>
        public CppFileExplorerPathPanel(CppControl parent) : this(parent, 0)
        {
        }

        /// <summary>
        /// Parameterized constructor for CppFileExplorerPathPanel
        /// </summary>
        /// <param name="parent">name of the parent control</param>
        /// <param name="noOfColumnLabels">column labels count</param>
        public CppFileExplorerPathPanel(CppControl parent, int noOfColumnLabels)
            : base(parent)
        {
            int heightOfPath = lineHeight;
            this.noOfColumnLabels = noOfColumnLabels;

			// The panel is 40 pixels high for a path row and a button row, and grows to 60 to add
			// a caption row when column labels are requested.
			Bounds = new Rectangle(0,heightOfPath,240,(noOfColumnLabels == 0)? 40 : 60);

            backButton = new CppButton(this);
            // The navigation buttons sit on the second 20-pixel row, at 60-pixel steps.
            backButton.Bounds = new Rectangle(CppControlStyle.Margin, lineHeight, 31, lineHeight);
            backButton.ImageName = "DIRECTORYUP";
            backButton.ActivePossible = true;
            backButton.Click+=new EventHandler(this.backButton_Click);
            this.CppControls.Add(backButton);

            newButton = new CppButton(this);
            newButton.Bounds = new Rectangle(60, lineHeight, 31, lineHeight);
            newButton.ImageName = "DIRECTORYNEW";
            newButton.ActivePossible = true;
            newButton.Click+=new EventHandler(this.newButton_Click);
            this.CppControls.Add(newButton);

            acceptButton = new CppButton(this);
            acceptButton.Bounds = new Rectangle(120, lineHeight, 31, lineHeight);
            acceptButton.ImageName = "DIRECTORYACCEPT";
            acceptButton.ActivePossible = true;
            acceptButton.Click+=new EventHandler(this.acceptButton_Click);
            this.CppControls.Add(acceptButton);

            pasteButton = new CppButton(this);
            pasteButton.Bounds = new Rectangle(180, lineHeight, 31, lineHeight);
            pasteButton.ImageName = "PASTE";
            pasteButton.ActivePossible = true;
            pasteButton.Click+=new EventHandler(this.pasteButton_Click);
            this.CppControls.Add(pasteButton);

            this.annotationsImage = new CppButton(this);
            this.CppControls.Add(annotationsImage);

			// Sub-controls are placed from Width, so Bounds must be set above first. Margins are
			// measured from the 240-pixel right edge.
			annotationsImage.Bounds = 
                new Rectangle(Width - CppControlStyle.Margin - 14 - 4,1, 13, 18);
            annotationsImage.Row = 1;
            annotationsImage.Column = 1;
            annotationsImage.Visible = false;
            annotationsImage.ImageName ="ANNOTATIONS";
            annotationsImage.ActivePossible = true;
            annotationsImage.Click += new EventHandler(this.annotation_Click);
            annotationsImage.BringToFront();

            // recording image
            this.recordingImage = new CppButton(this);
			this.CppControls.Add(recordingImage);

			// The recording icon is placed left of the annotations icon and depends on that icon's
			// width, so it has to be created after it.
			recordingImage.Bounds = new Rectangle(Width - CppControlStyle.Margin - 
				24 - annotationsImage.Width, 1, 23, 18);
            recordingImage.Visible = false;
            recordingImage.ImageName ="COMMENTARY";
			recordingImage.BringToFront();

            this.recordingTime = new CppLabel(this);
            this.recordingTime.Row = 1;
            this.recordingTime.Column = 5;
			// The recording time ends 4 pixels inside the left edge of the recording icon.
			// RecordingTimeText recomputes this whenever the text width changes.
			this.recordingTime.Bounds = new Rectangle(this.recordingImage.Left -
                65 + 4, 0, 65, lineHeight);
            this.recordingTime.TextAlign = CppTextAlign.MiddleCenter;
			this.CppControls.Add(recordingTime);
            this.recordingTime.ActivePossible = false;
            this.recordingTime.Visible = false;

            path =new CppLabel(this);
            // The path label fills the space from the margin up to the annotations icon, so the
            // icon must be positioned first.
            path.Bounds = 
                new Rectangle(CppControlStyle.Margin,0,this.annotationsImage.Location.X - CppControlStyle.Margin,lineHeight);
            CppControls.Add(path);
            path.ActivePossible=true;
            path.Click += new EventHandler(this.path_Click);
  
            // With no column labels, columnPanel and columnLabels stay null. Every member that
            // uses them checks columnPanel or loops up to noOfColumnLabels.
            if(noOfColumnLabels != 0)
            {
                //creating column panel
                columnPanel =new CppPanel(this);
				columnPanel.Bounds = new Rectangle(0,40,Width, lineHeight);
                CppControls.Add(columnPanel);

                columnLabels = new CppLabel[noOfColumnLabels];
                
                // initializing column lables
                for(int i = 0; i < noOfColumnLabels ; i++)
                {
                    columnLabels[i] = new CppLabel(columnPanel);
                    // Captions start as equal slices of the panel width, with integer division.
                    // For example, 3 labels in 240 pixels gives widths of 80 at 0, 80 and 160.
                    // SetColumnText can override this.
                    columnLabels[i].Bounds = new Rectangle(
                        (this.Width/noOfColumnLabels)*i,0,
                        this.Width/noOfColumnLabels,lineHeight);
                    columnLabels[i].ActivePossible= true;
                    columnPanel.CppControls.Add(columnLabels[i]);
                }
            }
            
            // Setting Row and Column last moves every sub-control into the focus grid, so all of
            // them must exist before these setters run.
            Row = 1;
            Column=0;
        }
        /// <summary>
        /// Cleans up in summary
        /// </summary>
        /// <param name="disposing">True for also releasing the other objects
        /// referenced by this instance</param>
        protected override void Dispose( bool disposing )
        {
            // The disposed flag makes repeated Dispose calls do nothing. The handlers are removed
            // only once, and base.Dispose runs only once.
            if (!disposed)
            {
                if(disposing)
                {
					// Removing a handler with a new delegate works because delegates compare equal
					// when target and method match.
					path.Click -= new EventHandler(this.path_Click);
					backButton.Click -= new EventHandler(this.backButton_Click);
					newButton.Click -= new EventHandler(this.newButton_Click);
					acceptButton.Click -= new EventHandler(this.acceptButton_Click);
					pasteButton.Click -= new EventHandler(this.pasteButton_Click);
					annotationsImage.Click -= new EventHandler(this.annotation_Click);
                }

                disposed = true;
                base.Dispose(disposing);
            }
        }

        #endregion

        #region public string Text
        
        public override Font Font
            {
            get{
                return base.Font;
            }
            set
            {
                base.Font = value;
                path.Font = value ;
				recordingTime.Font = value;
                // Buttons keep their own fonts; only the text labels follow the panel font.
                for (int i = 0; i < noOfColumnLabels; i++)
                    columnLabels[i].Font = value;
            }
            }
        
        /// <summary>
        /// Property to set ImageScheme
        /// </summary>
        public override  string ImageScheme
        {
            set
            {
                base.ImageScheme = value;

                newButton.ImageScheme = value;
                backButton.ImageScheme = value;
                acceptButton.ImageScheme = value;
                pasteButton.ImageScheme = value;
                annotationsImage.ImageScheme = value;
                recordingImage.ImageScheme = value;
            }
        
            get
            {
                return base.ImageScheme;
            }
        }


        /// <summary>
        /// background color property of control
        /// </summary>
        public override Color BackColor
        {
            set 
            {
                base.BackColor = value;
                path.BackColor = value ;
                newButton.BackColor = value ;
                backButton.BackColor = value ;
                acceptButton.BackColor = value ;
                pasteButton.BackColor = value;
                annotationsImage.BackColor = value;
				recordingTime.BackColor = value;
                recordingImage.BackColor = value;
            }
            get{return base.BackColor;}
        }

        /// <summary>
        /// Foreground color property of control
        /// </summary>
        public override Color ForeColor
            {
            set 
            {
                base.ForeColor = value;
                path.ForeColor = value ;
                newButton.ForeColor = value ;
                backButton.ForeColor = value ;
                acceptButton.ForeColor = value ;
                pasteButton.ForeColor = value;
                annotationsImage.ForeColor = value;
				recordingTime.ForeColor = value;
                recordingImage.ForeColor = value;
            }
            get{return base.ForeColor;}
            }

        /// <summary>
        /// Property to Set the Active Element Color
        /// </summary>
        public override Color ActiveElementColor
        {
            get { return base.ActiveElementColor; }
            set 
            {
                base.ActiveElementColor = value;
                path.ActiveElementColor = value;
                newButton.ActiveElementColor = value ;
                backButton.ActiveElementColor = value ;
                acceptButton.ActiveElementColor = value ;
                pasteButton.ActiveElementColor = value;
                annotationsImage.ActiveElementColor = value;
				recordingTime.ActiveElementColor = value;
                recordingImage.ActiveElementColor = value;
            }
        }
        /// <summary>
        /// Property to Set the Active Element width
        /// </summary>
        public override int ActiveElementWidth
        {
            get { return base.ActiveElementWidth; }
            set 
            {
                base.ActiveElementWidth = value;
                path.ActiveElementWidth = value;
                newButton.ActiveElementWidth = value ;
                backButton.ActiveElementWidth =  value;
                acceptButton.ActiveElementWidth = value ;
                pasteButton.ActiveElementWidth = value ;
                annotationsImage.ActiveElementWidth = value;
                recordingTime.ActiveElementWidth = value;
                recordingImage.ActiveElementWidth = value;
                // columnPanel exists only when column labels were requested.
                if (columnPanel != null)
                    columnPanel.ActiveElementWidth = value;
                for (int i = 0; i < noOfColumnLabels; i++)
                    columnLabels[i].ActiveElementWidth = value;
            }
        }
        /// <summary>
        /// background color property of column lables within the control
        /// </summary>
        public Color ColumnBackColor
        {
            set 
            {
                if (columnPanel != null)
                    columnPanel.BackColor = value;
                for(int i = 0; i < noOfColumnLabels; i++)
                {
                    columnLabels[i].BackColor = value;
                }
            }
        }

        /// <summary>
        /// foreground color property of column lables within the control
        /// </summary>
        public Color ColumnForeColor
        {
            set
            {
                if (columnPanel != null)
                    columnPanel.ForeColor = value;
                for (int i = 0; i < noOfColumnLabels; i++)
                {
                    columnLabels[i].ForeColor = value;
                    columnLabels[i].ActiveElementColor = value;
                }
            }
        }


        #endregion

        /// <summary>
        /// changes row of each object in control
        /// </summary>
        public override int Row
        {
            get { return base.Row; }
            set
            {
                // The path and the status icons share the base row; the buttons take the next row,
                // and the captions the row after that.
                base.Row = value;
                annotationsImage.Row = value;
                recordingTime.Row = value;

                newButton.Row = value + 1;
                backButton.Row = value + 1 ;
                acceptButton.Row = value + 1 ;
                pasteButton.Row = value + 1 ;
                path.Row =value ;
                if (columnPanel != null)
                    columnPanel.Row = value;

                // columnPanel sits on the base row while its labels are put on row + 2.
                for(int i = 0; i < noOfColumnLabels;i++)
                    columnLabels[i].Row = value + 2;

            }
        }

        /// <summary>
        /// changes column of each object in control
        /// </summary>
        public override int Column
        {
            get { return base.Column; }
            set
            {
                base.Column = value;
                // Buttons take columns offset from the base. The back button shares the path's
                // base column, and both status indicators share base+1.
                newButton.Column = value + 3;
                acceptButton.Column = value + 4 ;
                pasteButton.Column = value + 5;
                backButton.Column = value ;
                path.Column = value ;
                annotationsImage.Column = value + 1;
                recordingTime.Column = value + 1;
            }
        }

        /// <summary>
        /// Set to change text inside path lable
        /// </summary>
        public string PathText
        {
            set
            {
                string tmp =  value;
                // Long paths keep their last 30 characters, so the deepest folder stays visible. A
                // null value throws here.
                if(tmp.Length > 30)
                {
                    tmp=tmp.Substring(tmp.Length - 30,30);
                }
                path.Text = tmp ;    
            }
        }
        
        public CppButton AnnotationsImage
        {
            get
            {
                return this.annotationsImage;
            }
        }

		/// <summary>
		/// This method gets the recording time label.
		/// </summary>
		public CppLabel RecordingTime
		{
			get{ return this.recordingTime;}
		}

		/// <summary>
		/// SEt the recording time string.
		/// </summary>
		public string RecordingTimeText
		{
			set
			{
				// The label is sized to the text plus 10 pixels, then right-aligned against the
				// recording icon. This keeps the same 4-pixel overlap as in the constructor.
				this.recordingTime.Width = this.recordingTime.GetTextWidth(value) + 10;
				this.recordingTime.Location = new Point(this.recordingImage.Left - this.recordingTime.Width + 4,0);
				this.recordingTime.Text = value;
			}
		}

		/// <summary>
		/// This method gets the recording image.
		/// </summary>
		public CppButton RecordingImage
		{
			get{return this.recordingImage;}
		}

        /// <summary>
        /// Set Column Text
        /// </summary>
        /// <param name="text">text of the column label</param>
        /// <param name="labelNo">index of the column label</param>
        /// <param name="width">width of the column label</param>
        /// <param name="x">horizontal position of the column label</param>
        /// <param name="column">column of the column label</param>
        public void  SetColumnText(string text, int labelNo, int width, int x,
            int column)
        {
            // labelNo must be below the label count given to the constructor. With zero labels,
            // columnLabels is null and this call throws.
            columnLabels[labelNo].Text = text;
            columnLabels[labelNo].Width = width;
            columnLabels[labelNo].Location = new Point(x, columnLabels[labelNo].Location.Y);
            columnLabels[labelNo].Column = column;
        }


        /// <summary>
        /// handles event when back button is clicked on control
        /// </summary>
        /// <param name="sender">control on which event is generated</param>
        /// <param name="e">event handler</param>
        private void backButton_Click(object sender, EventArgs e)
        {
            // The clicked element is marked active before subscribers run, so they see it as the
            // focused control.
            backButton.IsActive=true;
            if(BackButtonClick != null)
            {
                BackButtonClick(this,e);
            }
        }
        /// <summary>
        /// handles event when paste button is clicked on control
        /// </summary>
        /// <param name="sender">control on which event is generated</param>
        /// <param name="e">event handler</param>
        private void pasteButton_Click(object sender, EventArgs e)
        {
            pasteButton.IsActive = true;
            if (PasteButtonClick != null)
            {
                PasteButtonClick(this, e);
            }
        }



        /// <summary>
        /// handles event when new button is clicked on control
        /// </summary>
        /// <param name="sender">control on which event is generated</param>
        /// <param name="e">event handler</param>
        private void newButton_Click(object sender, EventArgs e)
        {
            newButton.IsActive =true;
            if (NewButtonClick != null)
            {
                NewButtonClick(this, e);
            }
        }

        /// <summary>
        /// handles event when accept button is clicked on control
        /// </summary>
        /// <param name="sender">control on which event is generated</param>
        /// <param name="e">event handler</param>
        private void acceptButton_Click(object sender, EventArgs e)
        {
            acceptButton.IsActive =true;
            if (AcceptButtonClick != null)
            {
                AcceptButtonClick(this, e);
            }
        }

        /// <summary>
        /// handles event when path is clicked on control
        /// </summary>
        /// <param name="sender">control on which event is generated</param>
        /// <param name="e">event handler</param>
        private void path_Click(object sender, EventArgs e)
        {
            path.IsActive =true;
            if ( PathTextClick != null)
            {
                PathTextClick( this, e );
            }
        }

        /// <summary>
        /// handles event when annotaton image is clicked on the control
        /// </summary>
        /// <param name="sender">control on which event is generated</param>
        /// <param name="e">event handler</param>
        private void annotation_Click(object sender, EventArgs e)
        {
            annotationsImage.IsActive =true;
            if(AnnotationClick != null)
            {
                AnnotationClick( this, e );
            }
        }
    }
}
