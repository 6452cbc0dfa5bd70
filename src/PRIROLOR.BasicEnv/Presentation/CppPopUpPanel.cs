/*
 * Shows a modal-style popup over its parent with a title row and severity icon, a multi-line
 * message, an optional measurement list and up to two button labels. CreatePopUpPanel lays out
 * every child once. Later calls to MessageText or UpdateableText resize the message area through
 * ResizePopUp, and ShowPopup picks the icon, wires the key handlers and makes the panel visible.
 * With no buttons, ShowPopup starts a background thread that counts down a timeout and then either
 * hides the panel or raises Closing. Spin keys step an IParameter's value and hand it to Applying;
 * a latch blocks further steps until the owner reports the update.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Runtime.CompilerServices;

using PRIROLOR.Platform.Utility;
using PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading;

namespace PRIROLOR
{
	namespace BasicEnv
	{
		namespace Presentation
		{
			/// <summary>
			/// CppPopUpPanel. 
			/// popup panel for messages
			/// </summary>
			public class CppPopUpPanel :
				CppCompositeControl,
				IMessageBox,
				IModalControl,
				ILocalizable
			{
				#region construction/destruction etc.

				public CppPopUpPanel(CppControl parent)
					:
					base(parent)
				{
					CreatePopUpPanel(parent, 0);
				}
				/// <summary>
				/// A positive noOfCheckBoxes adds a measurement list sized for that many entries
				/// and switches to the wider, shorter-message layout.
				/// </summary>
				public CppPopUpPanel(CppControl parent, int noOfCheckBoxes)
					:
					base(parent)
				{
					CreatePopUpPanel(parent, noOfCheckBoxes);
				}
				protected void CreatePopUpPanel(CppControl parent,int noOfCheckBoxes)
				{
					checkBoxes=noOfCheckBoxes;
					// Without checkboxes the panel is 180 wide, shows five message lines by
					// default and sits at y 100. With checkboxes it is 200 wide, shows three lines
					// and sits higher at y 60, leaving room for the list.
					if (noOfCheckBoxes == 0)
					{
						Width=180;
						noOfLines=5;
						yLocation=100;
						Location= new Point(30,yLocation);
					}
					else
					{
						Width=200;
						noOfLines=3;
						yLocation=60;
						Location= new Point(20,yLocation);
					}
					Border=BorderStyle.BorderAll;
					BorderWidth=2;

					// yFix moves down as each row is placed, and xInitial is the left inset shared
					// by the labels.
					int xInitial=margin*2;
					int yFix=margin*2;
					
					
					// For example, with Width 180 and a margin of 2, labelWidth is 172 and
					// buttonWidth is 70. xCancel is then 106 (right edge minus button minus 4) and
					// xCenter is 55.
					labelWidth=Width-margin*4;
					buttonWidth=labelWidth/2-margin*8;

					xOk=4;
					xCancel=Width-buttonWidth-xOk;
					xCenter=Width/2-buttonWidth/2;
					
					severityLabel = new CppLabel(this);
					CppControls.Add(severityLabel);
					severityLabel.Row=Row;
					severityLabel.Column=Column;
					severityLabel.Width=labelWidth;
					severityLabel.Height=lineHeight;
					severityLabel.Location= new Point(xInitial,yFix);
					severityLabel.TextAlign=CppTextAlign.MiddleLeft;
					
					// The message label starts directly below the title row.
					yFix=yFix+severityLabel.Height;

					severityButton = new CppButton(this);
					// The icon is added to the title label's controls rather than to the panel's.
					severityLabel.CppControls.Add(severityButton);
					severityLabel.Row=Row;
					severityLabel.Column=Column;
					severityButton.Visible=true;
					
					messageLabel = new CppMultiLineLabel(this);
					CppControls.Add(messageLabel);
					// textHeight comes from the label, so all later height math in ResizePopUp
					// uses the label's own line height.
					textHeight=messageLabel.TextHeight;
					messageLabel.Row=Row+1;
					messageLabel.Column=Column;
					// Height is lines times textHeight plus one, the same formula ResizePopUp uses
					// when it resizes.
					messageLabel.Bounds= new Rectangle(xInitial,yFix,labelWidth,textHeight*noOfLines+1);
					messageLabel.TextAlign=CppTextAlign.MiddleLeft;
					messageLabel.MultiLine=true;

					yFix=yFix+messageLabel.Height;

					if (noOfCheckBoxes>0)
					{
						yFix=yFix+margin*2;
						measurementList = new CppMeasurementList(this);
						CppControls.Add(measurementList);
						measurementList.Clear();
						measurementList.Width= labelWidth-2;
						measurementList.Row=Row+3;
						// The list is one text row taller than the number of entries.
						measurementList.Height= textHeight*(noOfCheckBoxes+1);
						measurementList.ActivePossible=true;
						measurementList.Location= new Point(xInitial+2, yFix-2);
						measurementList.ElementClass=PRIROLOR.BasicEnv.Application.ElementClass.MeasurementList;
						measurementList.BringToFront();
						measurementList.Enabled=true;
						// Arrow keys pressed in the list reach the same OK/Cancel switching
						// handler as the buttons.
						measurementList.KeyDown+=new KeyEventHandler(popup_KeyDown);
					}
					else
					{
						measurementList=null;
					}
					yFix=yFix+margin*2;

					okButton=new CppLabel(this);
					CppControls.Add(okButton);
					okButton.Row=Row+5;
					okButton.Column=Column;
					// OK sits at the left edge at xOk and Cancel mirrors it on the right at
					// xCancel. ResizePopUp later moves the buttons back to these spots or centers
					// a single one at xCenter.
					okButton.Bounds= new Rectangle(xOk,yFix,buttonWidth,lineHeight*2);
					okButton.Visible=true;
					okButton.ActivePossible=true;
					okButton.TextAlign=CppTextAlign.MiddleLeft;
					okButton.Border=BorderStyle.BorderAll;
					okButton.KeyDown+=new KeyEventHandler(popup_KeyDown);

					xInitial=xInitial+buttonWidth+margin*2;

					cancelButton=new CppLabel(this);
					CppControls.Add(cancelButton);
					cancelButton.Row=Row+5;
					cancelButton.Column=Column+1;
					cancelButton.Bounds= new Rectangle(xCancel,yFix,buttonWidth,lineHeight*2);
					cancelButton.Visible=true;
					cancelButton.ActivePossible=true;
					cancelButton.TextAlign=CppTextAlign.MiddleLeft;
					cancelButton.Border=BorderStyle.BorderAll;
					cancelButton.KeyDown+=new KeyEventHandler(popup_KeyDown);

					// stdLow is the default height without the button row and stdHigh the height
					// with it. ResizePopUp compares its new low/high against these to know how far
					// the panel grew.
					stdLow=severityLabel.Height+messageLabel.Height+margin*4;
					stdHigh=stdLow+okButton.Height+margin*2;
					Height=stdHigh;
					low=stdLow;
					high=stdHigh;
				}

				#endregion // construction/destruction etc.

				public int NoOfCheckBoxes
				{
					get
					{
						return checkBoxes;
					}
				}

				#region implementation IDisposable

		
				/// <summary>
				/// Teardown order matters: handlers are detached first, then the countdown thread
				/// is stopped and awaited, and only then is the base disposed.
				/// </summary>
				protected override void Dispose( bool disposing )
				{
					#region section for not disposed

					// A second Dispose returns at once.
					if( disposed )
						return;

					lock( this )
					{

						#endregion // section for not disposed


						if( disposing )
						{

							#region section for managed resources

							// The list exists only when checkboxes were requested.
							if(measurementList!=null)
							{
								measurementList.KeyDown-=new KeyEventHandler(popup_KeyDown);
							}
							// Both handlers are removed because ConnectKeyHandler may have
							// attached either one.
							okButton.KeyDown-=new KeyEventHandler(popup_KeyDown);
							okButton.KeyDown-=new KeyEventHandler(popup_KeyDownSpin);
							cancelButton.KeyDown-=new KeyEventHandler(popup_KeyDown);
							cancelButton.KeyDown-=new KeyEventHandler(popup_KeyDownSpin);

							#endregion // section for managed resources
						}

						#region section for not disposed

						// cancelWait makes PopUpThread leave its loop on its next wake without
						// hiding or closing anything. Monitor.Wait releases the lock for up to 250
						// ms per round, so the thread can finish and clear popupThread, which this
						// loop polls.
						cancelWait=true;
						while(popupThread!=null)
						{
							System.Threading.Monitor.Wait(this, 250);
						}

						disposed = true;

                        // The base is disposed only after the countdown thread is gone.
                        base.Dispose(disposing);

					}  // lock( this )
			
					#endregion // section for not disposed
				}
				#endregion // implementation IDisposable

				#region PopUp PopUpPanel Interface

				#region Keyboard legacy code
				/// <summary>
				/// Used when spin mode is off. With two buttons, Left makes OK active and Right
				/// makes Cancel active. With fewer buttons, or for any other key, nothing changes.
				/// </summary>
				private void popup_KeyDown(object sender, KeyEventArgs e)
				{
					if (buttons>1)
					{
						switch (e.KeyData)
						{
							case Keys.Up:
								break;
							case Keys.Left:
								cancelButton.IsActive=false;
								okButton.IsActive=true;
								break;
							case Keys.Right:
								okButton.IsActive=false;
								cancelButton.IsActive=true;
								break;
						}
					}
				}
				#endregion

				#region IModalControl

				/// <summary>
				/// Receives the new value produced by one spin step.
				/// </summary>
				public delegate void OnApplying(float fValue);

				/// <summary>
				/// Add and remove are synchronized on the instance, so subscribers can change from
				/// other threads.
				/// </summary>
				public event OnApplying Applying
				{
					[MethodImpl( MethodImplOptions.Synchronized )]
					add
					{
						applyingHandler += value;
					}
					[MethodImpl( MethodImplOptions.Synchronized )]
					remove
					{
						applyingHandler -= value;
					}
				}

				public void Apply(float fValue)
				{
					// With no subscriber the value is dropped.
					if (applyingHandler!=null)
					{
						applyingHandler(fValue);
					}
				}

				#endregion //IModalControl

				#region IValueListener
				/// <summary>
				/// These values are used only by Spin, which moves by step and clamps to lowest and
				/// highest.
				/// </summary>
				public override void SetLimits(float lowest, float highest, float step)
				{
					fLowest=lowest;
					fHighest=highest;
					fStep=step;
				}

				#region Keyboard spin code
				/// <summary>
				/// Active in spin mode, that is, after ShowPanel with a parameter. Up and Down step
				/// once, and while hasSpinned is set further presses are ignored. UpdateValueText,
				/// UpdateDone or ConnectKeyHandler clears the latch. Without a parameter nothing
				/// happens.
				/// </summary>
				private void popup_KeyDownSpin(object sender, KeyEventArgs e)
				{
					if (parameter!=null)
					{
						switch (e.KeyData)
						{
							case Keys.Up:
								if (!hasSpinned)
								{
									Spin(true);
								}
								break;
							case Keys.Down:
								if (!hasSpinned)
								{
									Spin(false);
								}
								break;
							case Keys.Left:
								break;
							case Keys.Right:
								break;
						}
					}
				}

				/// <summary>
				/// Both handlers are removed first, which has no effect for one not attached, so
				/// switching modes or reshowing never attaches a handler twice. Clearing the latch
				/// lets the first spin of a new showing through.
				/// </summary>
				protected void ConnectKeyHandler(bool spin)
				{
					okButton.KeyDown-=new KeyEventHandler(popup_KeyDown);
					okButton.KeyDown-=new KeyEventHandler(popup_KeyDownSpin);
					cancelButton.KeyDown-=new KeyEventHandler(popup_KeyDown);
					cancelButton.KeyDown-=new KeyEventHandler(popup_KeyDownSpin);
					if (spin)
					{
						okButton.KeyDown+=new KeyEventHandler(popup_KeyDownSpin);
						cancelButton.KeyDown+=new KeyEventHandler(popup_KeyDownSpin);
					}
					else
					{
						okButton.KeyDown+=new KeyEventHandler(popup_KeyDown);
						cancelButton.KeyDown+=new KeyEventHandler(popup_KeyDown);
					}
					hasSpinned=false;
				}
				#endregion


				#endregion //IValueListener


				/// <summary>
				/// Grows the message area to the given line count, never below the default. The
				/// panel is then shifted up by half of the growth so it stays centered on
				/// yLocation.
				/// </summary>
				protected virtual void ResizePopUp(int lines)
				{
					int diff=0;
					int yFix=yLocation;

					// A count at or below the default is raised to the default. diff stays 0 and
					// the panel returns to yLocation.
					if (lines>noOfLines)
					{
						diff=lines-noOfLines;
					}
					else
					{
						lines=noOfLines;
					}
					messageLabel.Height=textHeight*lines+1;
					low=severityLabel.Height+messageLabel.Height+margin*4;
					high=low+okButton.Height+margin*2;
					Height=high;

					yFix=margin*2+severityLabel.Height+messageLabel.Height;
					// The Buttons setter keeps buttons within 0..2, so these three cases cover
					// every value.
					switch (buttons)
					{
						case 0:
							cancelButton.Visible=false;
							okButton.Visible=false;
							Height=low;
							if (diff>0)
							{
								// diff becomes the real height growth measured against the
								// default.
								diff=low-stdLow;
							}
							break;
						case 1:
							// singleOk decides which button remains, centered at xCenter.
							if (singleOk)
							{
								okButton.Location= new Point(xCenter, yFix);
								cancelButton.Visible=false;
								okButton.Visible=true;
							}
							else
							{
								cancelButton.Location= new Point(xCenter, yFix);
								cancelButton.Visible=true;
								okButton.Visible=false;
							}
							if (diff>0)
							{
								diff=high-stdHigh;
							}
							break;
						case 2:
							okButton.Location= new Point(xOk, yFix);
							cancelButton.Location= new Point(xCancel, yFix);
							cancelButton.Visible=true;
							okButton.Visible=true;
							if (diff>0)
							{
								diff=high-stdHigh;
							}
							break;
					}
					// For example, with textHeight 16, a default of 5 lines and 8 requested, the
					// message grows from 81 to 129. diff is then 48, so with yLocation 100 the
					// panel moves to 76.
					yFix=yLocation-(diff/2);
					// Very tall messages stop at the top of the parent.
					if (yFix<0)
					{
						yFix=0;
					}
					Location=new Point(Location.X, yFix);
				}

				/// <summary>
				/// Updating yLocation too makes later resizes center around the new position rather
				/// than the constructor's.
				/// </summary>
				public void Relocate(Point location)
				{
					Location=location;
					yLocation=location.Y;
				}

				/// <summary>
				/// This is a test-and-set under the lock: among concurrent callers only one gets
				/// true until ReleasePopUp.
				/// </summary>
				public bool ReservePopUp()
				{
					bool	resP=false;

					lock( this )
					{

						if( ! inUse )
						{
							inUse = true;
							resP=true;
						}

					}  // lock( this )

					return resP;
				}


				public void ReleasePopUp()
				{
					lock( this )
					{

						inUse = false;

					}  // lock( this )
				}

				[CLSCompliant(false)]
				public bool InUse
				{
					get
					{
						lock( this )
						{
						}  // lock( this )
						return inUse ;
					}
				}

				public virtual string MsgBoxPrompt
				{
					set {}
				}
				/// <summary>
				/// A zero timeout makes the countdown thread end on its next tick, hiding or
				/// closing the panel just as a timeout would.
				/// </summary>
				public void CancelMessage()
				{
					lock(this)
					{
						actualTimeout=0;
					}
				}

				/// <summary>
				/// Shows a plain message with no buttons and the default 2000 ms timeout.
				/// directly=true makes the timeout hide the panel instead of raising Closing.
				/// </summary>
				public bool ShowMessage(string message)
				{
					directly=true;
					parameter=null;
					buttons=0;
					MessageText=message;
					userTimeout=defaultTimeout;
					ShowPopup(false);
					return true;
				}

				public bool ShowMessage(string message, int timeout)
				{
					directly=true;
					parameter=null;
					buttons=0;
					MessageText=message;
					// The timeout is given in seconds, so 3 becomes 3000 ms. Zero or a negative
					// value falls back to the default.
					userTimeout=timeout*1000;
					if (userTimeout<=0)
					{
						userTimeout=defaultTimeout;
					}
					ShowPopup(false);
					return true;
				}

				/// <summary>
				/// directly=false makes a timeout, which happens only with zero buttons, raise
				/// Closing(false) through Cancel.
				/// </summary>
				public virtual void ShowPanel()
				{
					directly=false;
					parameter=null;
					ShowPopup(false);
				}

				/// <summary>
				/// Attaches the spin handler so Up and Down step this parameter.
				/// </summary>
				public void ShowPanel(IParameter parameter)
				{
					directly=false;
					this.parameter=parameter;
					ShowPopup(true);
				}

				protected void ShowPopup(bool spin)
				{
					ConnectKeyHandler(spin);
					BringToFront();
					// Severity 1 to 3 selects an icon; any other value clears the image.
					switch (severity)
					{
						case 1:
							severityButton.ImageName="INFO";
							severityButton.Width=18;
							severityButton.Height=18;
							severityButton.Location= new Point(2,2);
							break;
						case 2:
							severityButton.ImageName="WARNING";
							severityButton.Width=18;
							severityButton.Height=18;
							severityButton.Location= new Point(2,2);
							break;
						case 3:
							severityButton.ImageName="RETURN";
							severityButton.Width=17;
							severityButton.Height=18;
							severityButton.Location= new Point(2,2);
							break;
						default:
							severityButton.ImageName="";
							break;
					}
					severityButton.BringToFront();
					// Only a panel without buttons is timed. If a thread is already running, its
					// remaining time is reset to userTimeout instead of starting another.
					if (buttons==0)
					{
						lock(this)
						{
							actualTimeout=userTimeout;
							if (popupThread==null)
							{
								popupThread=new Thread(new System.Threading.ThreadStart(PopUpThread));
								popupThread.Name="CppPopUp";
								popupThread.Start();
							}
						}
					}
					Visible=true;
				}
		
				private void PopUpThread()
				{
					bool waitOut=false;
	
					do
					{
						// Elapsed time is measured with TickCount rather than assumed to be 250
						// ms, so a late wake still counts fully.
						int i=Environment.TickCount;
	
						Thread.Sleep(250);

						if (cancelWait)
						{
							break;
						}

						lock(this)
						{
							actualTimeout=actualTimeout-(Environment.TickCount-i);
							waitOut=actualTimeout<=0;
						}  // lock( this )

					}while ((!waitOut)&&(!cancelWait));

					// If Buttons became nonzero while waiting, the panel stays open.
					if (!cancelWait && buttons==0)
					{
						if (directly)
						{
							Visible=false;
						}
						else
						{
							Cancel();
						}
					}
					// Clearing this lets ShowPopup start a new thread and ends Dispose's wait.
					popupThread=null;
				}

				/// <summary>
				/// Raises Closing with false; with no subscriber nothing happens.
				/// </summary>
				public void Cancel()
				{
					if (closingHandler!=null)
					{
						closingHandler(false);
					}
				}
				#region popupProperties

				public Font TitleFont { set { severityLabel.Font= value; }}
				/// <summary>
				/// The title color also applies to the border and to both buttons.
				/// </summary>
				public Color TitleBackColor { set { BorderColor=value; severityLabel.BackColor=value; severityButton.BackColor=value;cancelButton.BackColor=value;okButton.BackColor=value;  }}
				public Color TitleForeColor { set { severityLabel.ForeColor=value; severityButton.ForeColor=value;cancelButton.ForeColor=value;okButton.ForeColor=value;  }}

				public bool DisplayMsgBox {get {return blnShowMsg;}}

				/// <summary>
				/// The font reaches the buttons and the message but not the title, which takes
				/// TitleFont.
				/// </summary>
				public override Font Font 
				{
					set
					{
						base.Font= value;
						cancelButton.Font=value;
						okButton.Font=value;
						messageLabel.Font=value;
					}
					get
					{
						return base.Font;
					}
				}

				public override Color ActiveElementColor
				{
					set
					{
						base.ActiveElementColor=value;
						okButton.ActiveElementColor=value;
						cancelButton.ActiveElementColor=value;
					}
					get
					{
						return base.ActiveElementColor;
					}
				}

				public override int ActiveElementWidth
				{
					set
					{
						base.ActiveElementWidth=value;
						okButton.ActiveElementWidth=value;
						cancelButton.ActiveElementWidth=value;
					}
					get
					{
						return base.ActiveElementWidth;
					}
				}

				public override string ImageScheme
				{
					set
					{
						base.ImageScheme=value;
						severityButton.ImageScheme=value;;
					}
					get
					{
						return base.ImageScheme;
					}
				}

				public override Color BackColor
				{
					set
					{
						base.BackColor=value;
						messageLabel.BackColor=value;;
					}
					get
					{
						return base.BackColor;
					}
				}

				public override Color ForeColor
				{
					set
					{
						base.ForeColor=value;
						messageLabel.ForeColor=value;;
					}
					get
					{
						return base.ForeColor;
					}
				}

				[CLSCompliant(false)]
				public CppControl CancelButton
				{
					get
					{
						return cancelButton;
					}
				}
				
				[CLSCompliant(false)]
				public CppControl OkButton
				{
					get
					{
						return okButton;
					}
				}

				[CLSCompliant(false)]
				public bool SingleOk
				{
					set
					{
						singleOk=value;
					}
					get
					{
						return singleOk;
					}
				}

				[CLSCompliant(false)]
				public bool CancelMinimizeButtons
				{
					set
					{
						cancelMinimizeButtons=value;
					}
					get
					{
						return cancelMinimizeButtons;
					}
				}
				
				[CLSCompliant(false)]
				public bool YesNoButtons
				{
					set
					{
						yesNoButtons=value;
					}
					get
					{
						return yesNoButtons;
					}
				}
				public string MessageText
				{
					set
					{
						int no;

						// The message is formatted for the label width minus 6 and capped at 12
						// lines. The panel is resized before the text is assigned. Clearing text
						// afterwards leaves UpdateValueText no stale prefix.
						no=messageLabel.FormatMultipleLines(value,labelWidth-6);
						if(no>12)
						{
							no=12;
						}
						ResizePopUp(no);
						messageLabel.TotalLines=no;

						messageLabel.Text=value;
						text="";
					}
				}


				/// <summary>
				/// Shows fixText+varText, then keeps only fixText for UpdateValueText. For example,
				/// ("Gain: ", "3.0") shows "Gain: 3.0", and a later UpdateValueText("3.5") shows
				/// "Gain: 3.5".
				/// </summary>
				public void UpdateableText(string fixText, string varText)
				{
					int no;

					text=fixText+varText;
					no=messageLabel.FormatMultipleLines(text, labelWidth-6);
					if(no>12)
					{
						no=12;
					}
					ResizePopUp(no);
					messageLabel.TotalLines=no;

					messageLabel.Text=text;
					text=fixText;
				}

				public void UpdateValueText(string fValue)
				{
					// The new value is appended to the fixed part, and the latch is cleared so the
					// next spin is allowed.
					messageLabel.Text=text+fValue;
					hasSpinned=false;
				}

				public void UpdateDone()
				{
					hasSpinned=false;
				}

				/// <summary>
				/// One step of the spin wheel: the parameter's value moved up or down by the step and kept
				/// within the limits is handed to Applying. Further steps wait until the owner has applied it
				/// and released the latch.
				/// </summary>
				private void Spin(bool up)
				{
					float value = parameter.ValueSingle + (up ? fStep : -fStep);
					// For example, a value of 9.8 with step 0.5 and highest 10 gives 10.3, which
					// is clamped to 10.
					if (value > fHighest)
						value = fHighest;
					if (value < fLowest)
						value = fLowest;
					hasSpinned = true;
					Apply(value);
				}

				public string Title
				{
					set
					{
						severityLabel.Text=value;
					}
				}
				#region properties

				[CLSCompliant(false)]
				public int Severity
				{
					set
					{
						severity=value;
					}
				}

				public int Buttons
				{
					set
					{
						// The height is chosen from the raw value before clamping, so 5 selects
						// the high layout and stores 2.
						if (value>0)
						{
							Height=high;
						}
						else
						{
							Height=low;
						}
						buttons=value;
						if (buttons<0)
						{
							buttons=0;
						}
						if (buttons>2)
						{
							buttons=2;
						}
					}
					get
					{
						return buttons;
					}
				}

				#endregion

				#region Parameter
				public IParameter Parameter
				{
					get
					{
						return parameter;
					}
				}

				#endregion

				#endregion

				#endregion

				#region ILocalizable

				public bool Localize(ILocalizationManager lm, System.Reflection.Assembly assembly, string contextName, string componentName)
				{
					// Yes/No takes precedence over Cancel/Minimize and Cancel/OK. Each text is
					// looked up under componentName plus a fixed suffix.
					if (yesNoButtons)
					{
						okButton.Text =lm.GetString(assembly, contextName, componentName +".Yes" );
						cancelButton.Text=lm.GetString(assembly, contextName, componentName +".No" );
					}
					else
					{
						cancelButton.Text=lm.GetString(assembly, contextName, componentName +".Cancel" );
						if (cancelMinimizeButtons)
						{
							okButton.Text=lm.GetString(assembly, contextName, componentName +".Minimize" );
						}
						else
						{
							okButton.Text=lm.GetString(assembly, contextName, componentName +".OK" );
						}
					}
					// A severity outside 0..3 leaves the title text unchanged.
					switch (severity)
					{
						case 0:
							severityLabel.Text="";
							break;
						case 1:
							severityLabel.Text=lm.GetString(assembly, contextName, componentName +".Information");
							break;
						case 2:
							severityLabel.Text =lm.GetString(assembly, contextName, componentName +".Warning");
							break;
						case 3:
							severityLabel.Text =lm.GetString(assembly, contextName, componentName +".Error");
							break;
					}
					return true;
				}
				#endregion

				#region member variables

				protected bool		blnShowMsg = true;
				/// <summary>
				/// Timeout in milliseconds used when no positive value is given.
				/// </summary>
				private const int defaultTimeout=2000;
				protected int		severity=2;
				protected int       buttonWidth=80;
				protected	int     labelWidth=176;
				protected	int     lineHeight=CppControlStyle.LineHeight;
				protected	int     margin=CppControlStyle.Margin;
				protected	int     textHeight=16;
				protected   bool	singleOk=true;
				/// <summary>
				/// high and low are the current heights with and without the button row, updated by
				/// ResizePopUp. stdHigh and stdLow are the constructor's defaults.
				/// </summary>
				protected   int 	high;
				protected   int 	low;
				protected   int 	stdHigh;
				protected   int 	stdLow;
				/// <summary>
				/// Holds the fixed prefix kept by UpdateableText for UpdateValueText; MessageText
				/// empties it.
				/// </summary>
				[CLSCompliant(false)]
				protected string text="";

				/// <summary>
				/// True for ShowMessage, so a timeout hides the panel; false for ShowPanel, so a
				/// timeout raises Closing.
				/// </summary>
				protected bool		directly=false;
				protected bool		inUse=false;
				protected bool		cancelMinimizeButtons=false;
				protected bool		yesNoButtons=false;

				protected int xCancel;
				protected int xCenter;
				protected int xOk;
				/// <summary>
				/// Vertical anchor that ResizePopUp centers the panel around.
				/// </summary>
				protected	int yLocation;
				protected CppLabel		okButton;
				protected CppLabel		cancelButton;
				protected CppMultiLineLabel	messageLabel;
				protected CppLabel		severityLabel;
				protected CppButton		severityButton;
				protected CppMeasurementList	measurementList;
				[CLSCompliant(false)]
				protected int		buttons=0;
				protected string	strPrompt;
				protected int		checkBoxes=0;
				protected int       noOfLines=0;

				#endregion
				#region implementation IDisposable

				private bool	disposed = false;
				#endregion
				
				#region modal popup inteface

				public event OnClosing Closing 
				{
					[MethodImpl( MethodImplOptions.Synchronized )]
					add
					{ 
						closingHandler = (OnClosing) Delegate.Combine( closingHandler , value ) ;
					}
					[MethodImpl( MethodImplOptions.Synchronized )]
					remove
					{ 
						closingHandler = (OnClosing) Delegate.Remove( closingHandler , value ) ;
					}
				}
				/// <summary>
				/// Combined Closing subscribers, invoked by Cancel.
				/// </summary>
				private OnClosing closingHandler ;

				#endregion modal popup inteface
			
				#region private members

				private CppPopUpPanel.OnApplying applyingHandler ;
				private	int					actualTimeout=defaultTimeout;
				/// <summary>
				/// Latch set by Spin and cleared by UpdateValueText, UpdateDone and
				/// ConnectKeyHandler.
				/// </summary>
				private bool            hasSpinned=false;
				private float fLowest;
				private float fHighest;
				private float fStep;
				IParameter parameter;
				/// <summary>
				/// Non-null while a countdown runs. ShowPopup checks it before starting a thread,
				/// and Dispose waits for it to clear.
				/// </summary>
				private Thread		popupThread=null;
				int userTimeout=0;
				/// <summary>
				/// Set only by Dispose to stop the countdown thread.
				/// </summary>
				bool cancelWait=false;

				#endregion // private members
			}
		}
	}
}
