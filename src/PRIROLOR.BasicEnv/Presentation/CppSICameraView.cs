using System;
using System.Drawing;
using System.Runtime.CompilerServices;

namespace PRIROLOR.BasicEnv.Presentation
{
	/// <summary>
	/// Interface: video display with special ?yy:mm:dd hh:mm:ss?,?Annotations?,? Capture the  Image?,?Capture The Current Captured Image?,? Save the Captured Image?,?Reject the Captured 
	/// Image?,?Image Saved?,? or ?Image Rejected?.
	/// 
	/// The events are: ButtonGrabClick, ButtonAcceptClick, ButtonRejectClick, NewSelection.
	/// 
	/// </summary>
	/// <example>
	/// </example>
	/// <seealso cref="CppControl">CppControl</seealso>
	/// <seealso cref="Environ"></seealso>
	/// <seealso cref="Environ"></seealso>
	public class CppSICameraView:CppCameraView
	{
		//flags for selecting an ROI
		private bool mouseDown;
		/// <summary>
		/// Set on mouse down and cleared once a rectangle with non-zero area has been committed, or
		/// by UpdateSelection.
		/// </summary>
		private bool select;
		private bool hasSelection;
		private bool drawEnable;
		/// <summary>
		/// Holds the drag anchor and size while drawing, and otherwise the last ROI that was set or
		/// read.
		/// </summary>
		private Rectangle selection;

		private CppSIImageStatusPanel imageStatusPanel;
		
		public event EventHandler NewSelection;

		/// <summary>Constructor
		/// Creates a CppSICameraView object
		/// The constructor expects the parent control and whether a G4 camera is used
		/// </summary>
		public CppSICameraView(CppControl parent, bool G4):base(parent, G4)
		{
			
			// The mouse handlers go on whichever camera the base constructor created.
			if (G4)
			{
				cppG4Camera.Click += new EventHandler(cppCamera_Click);
				cppG4Camera.MouseDown +=new EventHandler(cppCamera_MouseDown);
				cppG4Camera.MouseMove +=new EventHandler(cppCamera_MouseMove);
			}
			else
			{
				cppCamera.Click += new EventHandler(cppCamera_Click);
				cppCamera.MouseDown +=new EventHandler(cppCamera_MouseDown);
				cppCamera.MouseMove +=new EventHandler(cppCamera_MouseMove);
			}
			
			
			// Same bounds as the help panels. It is brought to the front so that it covers them
			// while drawing is enabled.
			imageStatusPanel = new CppSIImageStatusPanel(this);
			imageStatusPanel.Bounds = new Rectangle(0,0,240,60);
			imageStatusPanel.Visible = true;
			imageStatusPanel.BringToFront();
			CppControls.Add(imageStatusPanel);

			// A pointer leaving the video onto the frame, bottom panel or status text finishes a
			// pending drag with the size last drawn. DoClick ignores the coordinates in that case.
			lightPanel.MouseMove += new EventHandler(lightPanel_MouseMove);
			darkPanelLarge.MouseMove += new EventHandler(darkPanelLarge_MouseMove);
			imageStatusPanel.messageLabel.MouseMove +=new EventHandler(messageLabel_MouseMove);
			dummyPanel.MouseMove += new EventHandler(dummyPanel_MouseMove);

            
			// The derived Row override only calls the base, so this repeats the base layout of the
			// button rows.
			Row = 1;
		}
		public string LabelStatusImage
		{
			set 
			{
				imageStatusPanel.Message = value;
			}
		}
		private void cppCamera_MouseDown(object sender, EventArgs e)
		{
			// get a "System.Windows.Forms.MouseEventArgs" from e and pass the coordinates as int
			DoMouseDown(((System.Windows.Forms.MouseEventArgs)e).X,((System.Windows.Forms.MouseEventArgs)e).Y);
		}
		private void cppCamera_Click(object sender, EventArgs e)
		{
			// get a "System.Windows.Forms.MouseEventArgs" from e and pass the coordinates as int
			DoClick(((System.Windows.Forms.MouseEventArgs)e).X,((System.Windows.Forms.MouseEventArgs)e).Y,false);
		}
		private void cppCamera_MouseMove(object sender, EventArgs e)
		{
			// get a "System.Windows.Forms.MouseEventArgs" from e and pass the coordinates as int
			DoMouseMove(((System.Windows.Forms.MouseEventArgs)e).X,((System.Windows.Forms.MouseEventArgs)e).Y);
		}
		private void messageLabel_MouseMove(object sender, EventArgs e)
		{
			DoClick(0,0,true);
		}
		private void darkPanelLarge_MouseMove(object sender, EventArgs e)
		{
			DoClick(0,0,true);
		}
		private void lightPanel_MouseMove(object sender, EventArgs e)
		{
			DoClick(0,0,true);
		}
		private void dummyPanel_MouseMove(object sender, EventArgs e)
		{
			DoClick(0,0,true);
		}
		
		/// <summary>
		/// if true than all messages will be invisible and 
		/// the draw function is activated 
		/// </summary>
		public bool DrawEnable
		{
			// Drawing is forwarded to the camera. True hides all help panels and shows the status
			// panel; false hides only the status panel.
			get{ return drawEnable; }
			set
			{
				drawEnable = value;
				if (G4) 
					G4Camera.SetDrawEnable(value);
				else 
					Camera.SetDrawEnable(value);
				
				
				if (value)
				{
					helpPanel1.Visible = false;
					helpPanel2.Visible = false;
					helpPanel3.Visible = false;
					imageStatusPanel.Visible = true;
				}
				else
				{
					imageStatusPanel.Visible = false;
				}
			}			
		}

		/// <summary>
		/// gives the ROI of this camera view
		/// </summary>
		public Rectangle Selection
		{
			get
			{
				int x0,x1,y0,y1;
				// The native call returns the corners (x0,y0) and (x1,y1). For example, (10,20)
				// and (110,70) give a 100 x 50 ROI at (10,20). A zero result means failure and
				// throws.
				if ( CppExternal.CppGetSelectionRectangle(
					(G4) ? this.cppG4Camera.Control : this.cppCamera.Control, 
					out x0, out y0, out x1, out y1) == 0 )
				{
					throw new InvalidOperationException(
						"Could not set the selection at C++ Camera View");
				}
				selection.Location = new Point(x0,y0);
				selection.Width = x1 - x0;
				selection.Height = y1 - y0;
				return selection;
			}

			set
			{				
				// A rectangle with zero area skips the native call and only clears HasSelection,
				// and the stored rectangle is kept. Abs lets a rectangle drawn right-to-left or
				// bottom-to-top with a negative size pass.
				if (Math.Abs((value.Right - value.Left) * (value.Bottom - value.Top)) > 0)
				{
					if ( CppExternal.CppSetSelectionRectangle(
						(G4) ? this.cppG4Camera.Control : this.cppCamera.Control,
						value.Left, value.Top, value.Right, value.Bottom,
						Color.Blue.ToArgb()) == 0 )
					{
						throw new InvalidOperationException(
							"Could not set the selection at C++ Camera View");
					}
					selection = value;
					// HasSelection is set only after the native call succeeds, so it is never true
					// after a failed set.
					hasSelection = true;
				} 
				else
				{				
					hasSelection = false;
				}
			}
		}
		
		/// <summary>
		/// if there is an ROI existing at this camera view
		/// </summary>
		public bool HasSelection
		{
			get{ return hasSelection; }
			// A public setter, so callers can reset the flag without removing the drawn rectangle.
			set{ hasSelection = value; }
		}

		/// <summary>
		/// clears the internal mouse flags
		/// </summary>
		public void UpdateSelection()
		{
			// Abandons a drag in progress. The rectangle already drawn stays on the camera.
			mouseDown = false;
			select = false;
		}

		private void DoClick(int x, int y, bool ignoreCoordinates)
		{
			// Every mouse path returns at once while drawing is disabled, so an earlier drag
			// cannot complete later.
			if (!drawEnable)
				return;
			if (mouseDown) 
			{
				mouseDown = false;
			}
			// Without a coordinate update the size from the last mouse move is used.
			if (select) 
			{
				if (!ignoreCoordinates) 
				{
					selection.Width = x - selection.Left;
					selection.Height = y - selection.Top;
				}
				// A zero-area click keeps select set, so a later release or exit can still finish
				// the drag.
				if ( Math.Abs(selection.Width * selection.Height) > 0 )
				{
					select = false;
					// Blue marks a committed ROI; red is used while dragging.
					if ( CppExternal.CppSetSelectionRectangle(
						(G4) ? this.cppG4Camera.Control : this.cppCamera.Control,
						selection.Left, selection.Top, 
						selection.Right, selection.Bottom,
						Color.Blue.ToArgb()) == 0 )
					{
						throw new InvalidOperationException(
							"Could not set the selection at C++ Camera View");
					}
					
					int left,top,right,bottom;
					// The stored rectangle and HasSelection are refreshed, and NewSelection is
					// raised, only when there is a subscriber.
					if (NewSelection != null) 
					{
						if ( CppExternal.CppGetSelectionRectangle(
							(G4) ? this.cppG4Camera.Control : this.cppCamera.Control, 
							out left, out top, out right, out bottom) == 0 )
						{
							throw new InvalidOperationException(
								"Could not set the selection at C++ Camera View");
						}
						selection.Location = new Point(left,top);
						selection.Width = right - left;
						selection.Height = bottom - top;
						hasSelection = true;
						NewSelection(this, new EventArgs());
					}
				}
			}
		}

		private void DoMouseDown(int x, int y)
		{
			if (!drawEnable)
				return;
			// The press point becomes the anchor. Width and height keep their old values until the
			// first move.
			mouseDown = true;
			select = true;
			selection.Location = new Point(x, y);
		}
		private void DoMouseMove(int x, int y)
		{
			if (!drawEnable)
				return;
			if (!mouseDown) 
			{
				return;
			}
			// The size may go negative when dragging left or up from the anchor. For example,
			// anchor 100 and pointer 40 give a width of -60.
			selection.Width = x - selection.Left;
			selection.Height = y - selection.Top;
			
			// Each move redraws the rectangle in progress. A zero result from the native call
			// throws from inside the mouse handler.
			if ( CppExternal.CppSetSelectionRectangle(
				(G4) ? this.cppG4Camera.Control : this.cppCamera.Control,
				selection.Left, selection.Top, 
				selection.Right, selection.Bottom,
				Color.Red.ToArgb()) == 0 )
			{
				throw new InvalidOperationException(
					"Could not set the selection at C++ Camera View");
			}
		}

		/// <summary>
		/// Firat, the image is paint into the Surface. The size is given 
		/// with this property
		/// </summary>
		public SizeF SurfaceSize
		{
			get 
			{ 
				float width, height;
				// The size in which the image is first painted, read from the active camera. A
				// zero result throws.
				if (CppExternal.CppGetSurfaceSize(
					(G4) ? this.cppG4Camera.Control : this.cppCamera.Control,
					out width, out height) == 0) 
				{
					throw new InvalidOperationException(
						"Could not get the surface size from C++ Camera View");
				}

				return new SizeF(width, height); 
			}
			set
			{
				if (CppExternal.CppSetSurfaceSize(
					(G4) ? this.cppG4Camera.Control : this.cppCamera.Control,
					value.Width, value.Height) == 0)
				{
					throw new InvalidOperationException(
						"Could not get the surface size from C++ Camera View");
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
				// The base setter has already updated the help panels and buttons; the status
				// panel is added here.
				base.Font = value;
				imageStatusPanel.Font = value;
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
				base.ImageScheme = value;
				imageStatusPanel.ImageScheme = value;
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
				imageStatusPanel.BackColor = value;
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
				imageStatusPanel.ForeColor = value;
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
				imageStatusPanel.ActiveElementColor = value;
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
				imageStatusPanel.ActiveElementWidth = value;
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
				// The base setter still cascades the row to the buttons.
				base.Row = value;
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
			}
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
					// All handlers added in the constructor are removed before the cameras are
					// disposed. The cameras are nulled here, so the base Dispose finds nothing
					// left to dispose.
					lightPanel.MouseMove -= new EventHandler(lightPanel_MouseMove);
					darkPanelLarge.MouseMove -= new EventHandler(darkPanelLarge_MouseMove);
					dummyPanel.MouseMove -= new EventHandler(dummyPanel_MouseMove);
					imageStatusPanel.messageLabel.MouseMove -= new EventHandler(messageLabel_MouseMove);

					if (cppCamera != null)
					{
						cppCamera.Click -= new EventHandler(cppCamera_Click);
						cppCamera.MouseDown -= new EventHandler(cppCamera_MouseDown);
						cppCamera.MouseMove -= new EventHandler(cppCamera_MouseMove);
						cppCamera.Dispose();
						cppCamera = null;
					}
					if (cppG4Camera != null)
					{
						cppG4Camera.Click -= new EventHandler(cppCamera_Click);
						cppG4Camera.MouseDown -= new EventHandler(cppCamera_MouseDown);
						cppG4Camera.MouseMove -= new EventHandler(cppCamera_MouseMove);
						cppG4Camera.Dispose();
						cppG4Camera = null;
					}
				}
				// Each class keeps its own disposed flag, so the base still runs its own cleanup
				// when called from here.
				disposed = true;
				base.Dispose(disposing);
			}
		}
	}
}
