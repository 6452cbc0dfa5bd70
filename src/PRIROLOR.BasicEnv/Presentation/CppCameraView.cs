using System;
using System.Drawing;
using System.Runtime.CompilerServices;

namespace PRIROLOR.BasicEnv.Presentation
{
	/// <summary>
	/// Interface: video display with special ?yy:mm:dd hh:mm:ss?,?Annotations?,? Capture the  Image?,?Capture The Current Captured Image?,? Save the Captured Image?,?Reject the Captured 
	/// Image?,?Image Saved?,? or ?Image Rejected?.
	/// 
	/// The events are: ButtonGrabClick, ButtonAcceptClick, ButtonRejectClick.
	/// 
	/// </summary>
	/// <example>
	/// </example>
	/// <seealso cref="CppControl">CppControl</seealso>
	/// <seealso cref="Environ"></seealso>
	/// <seealso cref="Environ"></seealso>
	public class CppCameraView:CppCompositeControl
	{
		#region CppControl declarations
		// panels
		protected CppCompositeControl helpPanel1;
		protected CppCompositeControl helpPanel2;
		protected CppCompositeControl helpPanel3;
		protected CppCompositeControl darkPanelLarge;
		protected CppCompositeControl lightPanel;
		protected CppCompositeControl darkPanelSmall;
		protected CppCompositeControl cameraPanel;
		protected CppCompositeControl dummyPanel;
		// labels
		protected CppLabel labelAnnotationName;
		protected CppLabel labelDateTime;
		protected CppLabel labelDateTimeText;
		protected CppLabel labelSecond;
		protected CppLabel labelThird;
		protected CppLabel labelFourth;
		protected CppLabel labelFifth;
		protected CppLabel labelSixth;
		
		// buttons
		public CppButton buttonGrab;
		public CppButton buttonAccept;
		public CppButton buttonReject;
		#endregion
		#region Event declaration
		public event EventHandler ButtonGrabClick;
		public event EventHandler ButtonAcceptClick;
		public event EventHandler ButtonRejectClick;
		#endregion

		protected CppCamera cppCamera;
		protected CppG4Camera cppG4Camera;
		public bool disabled = false;
		protected bool G4 = false;

		/// <summary>Constructor
		/// Creates a CppCameraView object
		/// The constructor expects the parent control and whether a G4 camera is used
		/// </summary>
		public CppCameraView(CppControl parent, bool G4):base(parent)
		{
			this.G4 = G4;
			// The control is 240 x 280. The help panels take the top band (y 0 to 60), the picture
			// frame the middle band (y 60 to 240) and dummyPanel the bottom band (y 240 to 280).
			Bounds = new Rectangle(0,0,240,280);
			// dark panel forming the picture frame
			darkPanelLarge = new CppCompositeControl (this);
			// Outer black frame. The two panels below are nested insets of it, and each is brought
			// to the front so that it paints over the one before.
			darkPanelLarge.Bounds = new Rectangle(0,60,240,180);
			darkPanelLarge.BackColor = Color.Black;
			CppControls.Add(darkPanelLarge);

			lightPanel = new CppCompositeControl (this);
			// Inset 11 px left and right and 7 px top and bottom inside darkPanelLarge: 240 - 22 =
			// 218 wide, 180 - 14 = 166 high.
			lightPanel.Bounds = new Rectangle(11,67,218,166);
			lightPanel.BackColor = Color.White;
			lightPanel.BringToFront();
			CppControls.Add(lightPanel);

			darkPanelSmall = new CppCompositeControl (this);
			// A further 3 px inset inside lightPanel gives 212 x 160. The camera below is sized
			// from this panel, so these bounds must be set before the camera is created.
			darkPanelSmall.Bounds = new Rectangle(14,70,212,160);
			darkPanelSmall.BackColor = Color.BlueViolet;
			darkPanelSmall.BringToFront();
			CppControls.Add(darkPanelSmall);

			dummyPanel = new CppCompositeControl (this);
			dummyPanel.Bounds = new Rectangle(0,240,240,40);
			dummyPanel.BackColor = Color.BlueViolet;
			dummyPanel.Visible = true;
			dummyPanel.BringToFront();
			CppControls.Add(dummyPanel);

			// Help panel1 
			helpPanel1 = new CppCompositeControl (this);
			// All three help panels share the same 240 x 60 bounds. Only one of them should be
			// visible at a time, and the HelpPanel*Visible setters switch them as a group.
			helpPanel1.Bounds = new Rectangle(0,0,240,60);
			helpPanel1.ActivePossible = true;
			CppControls.Add(helpPanel1);
			
			// label for Annotation
			labelAnnotationName = new CppLabel(helpPanel1);
			labelAnnotationName.Bounds = new Rectangle(0,0,80,20);
			labelAnnotationName.Font = this.Font;
			labelAnnotationName.Text = "Image Name";
			labelAnnotationName.Visible = true;
			helpPanel1.CppControls.Add(labelAnnotationName);
			// label for Date and Time words
			labelDateTime = new CppLabel(helpPanel1);
			labelDateTime.Bounds = new Rectangle(0,20,80,20);
			labelDateTime.Text = "Date Time :";
			labelDateTime.Visible = true;
			helpPanel1.CppControls.Add(labelDateTime);
			// label for Date and Time values
			labelDateTimeText = new CppLabel(helpPanel1);
			labelDateTimeText.Bounds = new Rectangle(80,20,150,20);
			labelDateTimeText.Visible = true;
			helpPanel1.CppControls.Add(labelDateTimeText);
			
			// Help panel2
			helpPanel2 = new CppCompositeControl (this);
			// Same bounds as helpPanel1. It holds the capture prompt and the grab button.
			helpPanel2.Bounds = new Rectangle(0,0,240,60);
			helpPanel2.ActivePossible = true;
			CppControls.Add(helpPanel2);
			// label for Loading Line
			labelSecond = new CppLabel(helpPanel2);
			labelSecond.Bounds = new Rectangle(0,0,100,20);
			labelSecond.Font = this.Font;
			helpPanel2.CppControls.Add(labelSecond);
			// label for Pointer 
			buttonGrab = new CppButton (helpPanel2);
			buttonGrab.Bounds = new Rectangle (0,20,24,20);
			buttonGrab.ImageName = "EVENTKEY";
			buttonGrab.Click += new EventHandler (buttonGrab_Click);
			buttonGrab.ActivePossible = true;
			buttonGrab.Visible = true;
			helpPanel2.CppControls.Add(buttonGrab);
			// label for Loading Line
			labelThird = new CppLabel(helpPanel2);
			labelThird.Bounds = new Rectangle(25,20,140,20);
			labelThird.BringToFront();
			helpPanel2.CppControls.Add(labelThird);

			// Help panel3
			helpPanel3 = new CppCompositeControl (this);
			// Same bounds as helpPanel1. It holds the accept and reject prompts and their buttons.
			helpPanel3.Bounds = new Rectangle(0,0,240,60);
			helpPanel3.ActivePossible = true;
			CppControls.Add(helpPanel3);
			// label for Saving and Save Rejecting Line
			labelFourth = new CppLabel(helpPanel3);
			labelFourth.Bounds = new Rectangle(0,0,100,20);
			labelFourth.Font = this.Font;
			helpPanel3.CppControls.Add(labelFourth);
			// label for Loading Line
			labelFifth = new CppLabel(helpPanel3);
			labelFifth.Bounds = new Rectangle(25,20,180,20);
			labelFifth.Font = this.Font;
			helpPanel3.CppControls.Add(labelFifth);
			// label for Rejecting Line
			labelSixth = new CppLabel(helpPanel3);
			labelSixth.Bounds = new Rectangle(25,40,180,20);
			labelSixth.BringToFront();
			helpPanel3.CppControls.Add(labelSixth);
			// label for Pointer Saving
			buttonAccept = new CppButton (helpPanel3);
			buttonAccept.Bounds = new Rectangle (0,20,24,20);
			buttonAccept.ImageName = "ACCEPTKEY";
			buttonAccept.Click += new EventHandler (buttonAccept_Click);
			buttonAccept.ActivePossible = true;
			buttonAccept.ImageScheme = this.ImageScheme;
			buttonAccept.Visible = true;
			buttonAccept.BringToFront();
			helpPanel3.CppControls.Add(buttonAccept);
			// label for Pointer Rejecting
			buttonReject = new CppButton (helpPanel3);
			buttonReject.Bounds = new Rectangle (0,40,24,20);
			buttonReject.ImageName = "BACKERASEKEY";
			buttonReject.ActivePossible = true;
			buttonReject.ImageScheme = this.ImageScheme;
			buttonReject.Click += new EventHandler (buttonReject_Click);
			buttonReject.Visible = true;
			buttonReject.BringToFront();
			helpPanel3.CppControls.Add(buttonReject);

			// then camera panel
			cameraPanel = new CppCompositeControl (this);
			// This panel overlaps both the help band and the frame. Its colour is set only through
			// CameraPanelColor.
			cameraPanel.Bounds = new Rectangle(0,20,240,260);
			cameraPanel.Visible = true;
			CppControls.Add(cameraPanel);
						
			// creating CppCamera object
			if (G4)
			{
				cppG4Camera = new CppG4Camera(darkPanelSmall);
				// The camera fills darkPanelSmall completely, at 212 x 160 from its origin.
				cppG4Camera.Size = new Size(darkPanelSmall.Width,darkPanelSmall.Height);
				cppG4Camera.Location = new Point (0,0);
				cppG4Camera.Column = 0;
				cppG4Camera.Row = 4;
				darkPanelSmall.CppControls.Add(cppG4Camera);
			}
			else
			{
				cppCamera = new CppCamera(darkPanelSmall);
				cppCamera.Size = new Size(darkPanelSmall.Width,darkPanelSmall.Height);
				cppCamera.Location = new Point (0,0);
				cppCamera.Column = 0;
				cppCamera.Row = 4;
				darkPanelSmall.CppControls.Add(cppCamera);
			}

			// Row is virtual and cascades to the buttons, so it is set last, once the buttons
			// exist. A derived override runs here before the derived constructor body.
			this.Row = 1;
		}
		///<summary>
		/// get the camera field
		/// </summary>
		public CppCamera Camera
		{
			get { return cppCamera; }
		}

		/// <summary>
		/// Null when the view was built without a G4 camera.
		/// </summary>
		public CppG4Camera G4Camera
		{
			get { return cppG4Camera; }
		}
		///<summary>
		/// make help panel #3 visible or invisible
		/// </summary>
		public bool HelpPanel3Visible
		{
			set { helpPanel3.Visible = value; }
		}
		/// <summary>
		/// Show or hide second help panel holding option Accept/Reject a captured image
		/// </summary>
		public virtual bool HelpPanel2Visible
		{		
			set 
			{	
				// Showing panel 2 hides the other two. Hiding it also hides panel 1 but leaves
				// panel 3 as it was.
				if(value) 
				{
					helpPanel1.Visible = false;
					helpPanel2.Visible = true;
					helpPanel3.Visible = false;
				}
				else 
				{
					helpPanel1.Visible = false;
					helpPanel2.Visible = false;
				}
			}
		
		}
		/// <summary>
		/// Show or hide first help panel hodling AnnotationName, dateTime Assignment
		/// </summary>
		public virtual bool HelpPanel1Visible
		{		
			set 
			{	
				// Showing panel 1 hides the other two. Hiding it leaves panels 2 and 3 as they were.
				helpPanel1.Visible= value;
				if (value)
				{
					helpPanel2.Visible = false;
					helpPanel3.Visible = false;
				}
			}
		
		}

		/// <summary>
		/// Shows or hides help panels. The visibility of the help panels messages is decided by the value issued 
		/// in the HelpPanel2Visible and HelpPanel1AndIconVisible
		/// </summary>
		public virtual bool HelpPanelInvisible
		{ 
			set 
			{
				// Assigning false changes nothing; only true hides all three panels.
				if (value)
				{
					helpPanel1.Visible = false;
					helpPanel2.Visible = false;
					helpPanel3.Visible = false;
				}
			}
		}
		
		/// <summary>
		/// Get or set the font of the control and its dependants
		/// </summary>
		public override Font Font
		{
			get {return base.Font;}
			set 
			{
				// The help panels themselves are not given the font; only their labels, the
				// buttons and dummyPanel are.
				base.Font = value;
				labelAnnotationName.Font = value;
				labelDateTime.Font = value;
				labelDateTimeText.Font = value;
				labelSecond.Font = value;
				labelThird.Font = value;
				labelFourth.Font = value;
				labelFifth.Font = value;
				labelSixth.Font = value;
				buttonAccept.Font = value;
				buttonReject.Font = value;
				buttonGrab.Font = value;
				dummyPanel.Font = value;
			}
		}

		/// <summary>
		/// Set the Image Scheme of this Control and its children
		/// </summary>
		public override string ImageScheme
		{
			get
			{
				return (base.ImageScheme);
			}
			set
			{ 
				// The base is set first, and each child then receives the same scheme name.
				base.ImageScheme = value;
				buttonGrab.ImageScheme = value;
				labelAnnotationName.ImageScheme = value;
				labelDateTime.ImageScheme = value;
				labelDateTimeText.ImageScheme = value;
				labelSecond.ImageScheme = value;
				labelThird.ImageScheme = value;
				labelFourth.ImageScheme = value;
				labelFifth.ImageScheme = value;
				labelSixth.ImageScheme = value;
				buttonAccept.ImageScheme = value;
				buttonReject.ImageScheme = value;
				dummyPanel.ImageScheme = value;
			}
		}

		/// <summary>
		/// Set the color of the Buttons 
		/// </summary>
		public Color ButtonColor
		{
			set 
			{ 
				// Only the three buttons are changed. The BackColor setter also overwrites these
				// colours, so calling it afterwards replaces this value.
				buttonAccept.BackColor = value;
				buttonReject.BackColor = value;
				buttonGrab.BackColor = value;
			}
		}

		/// <summary>
		/// Get or set the back color of the control and all its dependants
		/// </summary>
		public override Color BackColor
		{
			get
			{
				return (base.BackColor);				
			}
			set
			{
				base.BackColor = value;
				buttonGrab.BackColor = value;
				labelAnnotationName.BackColor = value;
				labelDateTime.BackColor = value;
				labelDateTimeText.BackColor = value;
				labelSecond.BackColor = value;
				labelThird.BackColor = value;
				labelFourth.BackColor = value;
				labelFifth.BackColor = value;
				labelSixth.BackColor = value;
				helpPanel1.BackColor = value;
				helpPanel2.BackColor = value;
				helpPanel3.BackColor = value;
				buttonAccept.BackColor = value;
				buttonReject.BackColor = value;
				dummyPanel.BackColor = value;
			}
		}

		/// <summary>
		/// Get or set the camera panel back color of the control 
		/// </summary>
		public Color CameraPanelColor
		{
			get
			{
				return (this.BackColor);				
			}
			set
			{
				// This goes through the virtual BackColor setter, so the help panels, labels,
				// buttons and, in a derived view, its extra panels are recoloured too.
				this.BackColor = value;
				cameraPanel.BackColor = value;
				// Exactly one camera exists, so this branches on G4 to avoid the null one.
				if (G4) cppG4Camera.BackColor = value;
				else cppCamera.BackColor = value;
			}
		}

		/// <summary>
		/// Get or set the fore color of the control and all its dependants
		/// </summary>
		public override Color ForeColor
		{
			get
			{
				return (base.ForeColor);				
			}
			set
			{
				base.ForeColor = value;
				labelAnnotationName.ForeColor = value;
				labelDateTime.ForeColor = value;
				labelDateTimeText.ForeColor = value;
				labelSecond.ForeColor = value;
				labelThird.ForeColor = value;
				labelFourth.ForeColor = value;
				labelFifth.ForeColor = value;
				labelSixth.ForeColor = value;
				helpPanel1.ForeColor = value;
				helpPanel2.ForeColor = value;
				helpPanel3.ForeColor = value;
				buttonGrab.ForeColor = value;		
				buttonAccept.ForeColor = value;
				buttonReject.ForeColor = value;
				dummyPanel.ForeColor = value;
			}
		}

		/// <summary>
		/// Get or set the active element color of the control and all its dependants
		/// </summary>
		public override Color ActiveElementColor
		{
			get
			{
				return (base.ActiveElementColor);				
			}
			set
			{
				base.ActiveElementColor = value;
				labelAnnotationName.ActiveElementColor = value;
				labelDateTime.ActiveElementColor = value;
				labelDateTimeText.ActiveElementColor = value;
				labelSecond.ActiveElementColor = value;
				labelThird.ActiveElementColor = value;
				labelFourth.ActiveElementColor = value;
				labelFifth.ActiveElementColor = value;
				labelSixth.ActiveElementColor = value;
				buttonGrab.ActiveElementColor = value;		
				buttonAccept.ActiveElementColor = value;
				buttonReject.ActiveElementColor = value;
				dummyPanel.ActiveElementColor = value;
			}
		}
		/// <summary>
		/// Get or set the active element width of the control and all its dependants
		/// Has to be between 1 and 10
		/// </summary>
		public override int ActiveElementWidth
		{
			get
			{
				return (base.ActiveElementWidth);				
			}
			set
			{
				base.ActiveElementWidth = value;
				labelAnnotationName.ActiveElementWidth = value;
				labelDateTime.ActiveElementWidth = value;
				labelDateTimeText.ActiveElementWidth = value;
				labelSecond.ActiveElementWidth = value;
				labelThird.ActiveElementWidth = value;
				labelFourth.ActiveElementWidth = value;
				labelFifth.ActiveElementWidth = value;
				labelSixth.ActiveElementWidth = value;
				buttonGrab.ActiveElementWidth = value;		
				buttonAccept.ActiveElementWidth = value;
				buttonReject.ActiveElementWidth = value;
				dummyPanel.ActiveElementWidth = value;
			}
		}

		/// <summary>
		/// Event handler for buttonReject click event
		/// </summary>
		/// <param name="sender">left button</param>
		/// <param name="e">Click event</param>
		protected void buttonReject_Click(object sender, EventArgs e)
		{
			// Clearing the flag lets the next grab switch the live display off again.
			disabled = false;
      if(ButtonRejectClick!=null) ButtonRejectClick(this,e);
		}

		/// <summary>
		/// Event handler for buttonAccept click event
		/// </summary>
		/// <param name="sender">left button</param>
		/// <param name="e">Click event</param>
		protected void buttonAccept_Click(object sender, EventArgs e)
		{
			disabled = false;
      if(ButtonAcceptClick!=null) ButtonAcceptClick(this,e);
		}

		/// <summary>
		/// Event handler for buttonGrab click event
		/// </summary>
		/// <param name="sender">left button</param>
		/// <param name="e">Click event</param>
		protected void buttonGrab_Click(object sender, EventArgs e)
		{
      // The first grab freezes the live display; this happens only for a non-G4 camera. The flag
      // stops repeated grabs from disabling it again until accept or reject clears it.
      if (!disabled) 
			{
				if (!G4) cppCamera.EnableDisplay(false);
				disabled = true;
			}
			// With no subscriber the display is switched back on at once. The flag stays set, so a
			// later grab will not switch it off again until accept or reject is clicked.
			if(ButtonGrabClick!=null) ButtonGrabClick(this,e);
			else 
			{
				if (!G4) cppCamera.EnableDisplay(true);
			}
		}
		/// <summary>
		/// LabelSecond of help panel2
		/// </summary>
		public string LabelCaptureImage
		{
			// The getter returns the label text.
			get {return labelSecond.Text;}
			set 
			{
				labelSecond.Text = value;
			}
		}
		/// <summary>
		/// LabelThird of help panel2
		/// to be set only if state has changed
		/// </summary>
		public string LabelCaptureTheImage
		{
			get {return labelThird.Text;}
			set 
			{
				labelThird.Text = value;
			}
		}
		/// <summary>
		/// LabelFourth of help panel3
		/// </summary>
		public string LabelConfirmImage
		{
			get {return labelFourth.Text;}
			set 
			{
				labelFourth.Text = value;
			}
		}
		/// <summary>
		/// LabelFifth of help panel3
		/// </summary>
		public string LabelSaveCapturedImage
		{
			get {return labelFifth.Text;}
			set 
			{
				labelFifth.Text = value;
			}
		}
		/// <summary>
		/// LabelSixth of help panel3
		/// </summary>
		public string LabelRejectCapturedImage
		{
			get {return labelSixth.Text;}
			set 
			{
				labelSixth.Text = value;
			}
		}
		/// <summary>
		/// Row of camera parameterurunder control
		/// </summary>
		public override int Row
		{
			get {return base.Row;}
			set 
			{
				base.Row = value;
				// Accept and grab share the control's row, and reject sits one row below. With Row
				// = 1, reject is in row 2.
				buttonGrab.Row = value;
				buttonAccept.Row = value;
				buttonReject.Row = value + 1;
			}
		}
		/// <summary>
		/// Column of camera parameter under control
		/// </summary>
		public override int Column
		{
			get {return base.Column;}
			set 
			{
				base.Column = value;
				// Accept is placed in the control's column, and grab and reject in the next one.
				// With Column = 0, grab and reject are in column 1.
				buttonGrab.Column = value+1;
				buttonAccept.Column = value;
				buttonReject.Column = value+1;
			}
		}
		/// <summary>
		/// The annotation name to be displayed in the first help panel
		/// </summary>
		public string AnnotationName
		{
			// Setter only; the text is shown in help panel 1.
			set {labelAnnotationName.Text = value;}
		}
		/// <summary>
		/// The date and time to be displayed in the first help panel
		/// </summary>
		public string DateTime
		{		
			// Setter only. The text is shown as given and is not parsed or formatted.
			set {labelDateTimeText.Text = value;}
		}

		// Declares the variables you will use to hold your dispose state.
		bool disposed = false;
		
		/// <summary>
		/// Overriding the dispose method 
		/// </summary>
		///<param name="disposing">true if dispose method called directly</param>			
		protected override void Dispose( bool disposing )
		{
			// Check to see if dispose has already been called.
			if( !disposed )
			{
				// If disposing equals true, dispose all managed 
				// and unmanaged resources.
				if( disposing )
				{
					// The click handlers are detached before the cameras are disposed, so no click
					// reaches this view during teardown.
					buttonGrab.Click -= new System.EventHandler(buttonGrab_Click);
					buttonAccept.Click -= new System.EventHandler(buttonAccept_Click);
					buttonReject.Click -= new System.EventHandler(buttonReject_Click);
					// Only one camera was ever created. Each reference is checked and cleared, so
					// a later call finds nothing to dispose.
					if (cppCamera != null)
					{
						cppCamera.Dispose();
						cppCamera = null;
					}
					if (cppG4Camera != null)
					{
						cppG4Camera.Dispose();
						cppG4Camera = null;
					}
				}
				// The flag is set before the base call, so re-entry during base disposal does
				// nothing.
				disposed = true;
				base.Dispose(disposing);
			}
		}
	}
}
