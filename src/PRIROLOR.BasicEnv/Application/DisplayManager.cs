/*
 * Acts as the GUI side of the model: it forwards project and template loading, parameter attach
 * and detach, and page modes to the view's ApplicationController, and it routes user messages
 * either to standard Windows message boxes (when the model's ModelMode is NoMeasurement) or to the
 * main form's own message panels. ShowMain must run first, because it creates mainView and the
 * traffic light controller, and most members use mainView without a null check. InformUser saves
 * its arguments in fields that ShowMessageBox reads, and CancelClicked later calls the saved
 * handler. Dispose releases the view and the controller once.
 */
using System;
using System.Runtime;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using System.Text;

namespace PRIROLOR.BasicEnv.Application
{
	public class DisplayManager: IModelUser, IDisposable
	{
		public virtual event EventHandler Loaded;
		/// <summary>
		/// The handler is raised only when at least one subscriber exists, because invoking an
		/// empty event throws.
		/// </summary>
		protected internal virtual void OnLoaded() 
		{
			if (Loaded!=null) Loaded(this, EventArgs.Empty);
		}

		public virtual event EventHandler DynamicContentLoaded;
		protected internal virtual void OnDynamicContentLoaded() 
		{
			if (DynamicContentLoaded!=null) DynamicContentLoaded(this, EventArgs.Empty);
		}

		public virtual string Name 
		{
			get 
			{
				return "GUI";
			}
		}
		/// <summary>
		/// The traffic light controller exists only after ShowMain, hence the null check;
		/// DetachParameters undoes these two steps in reverse order.
		/// </summary>
		public virtual void AttachParameters() 
		{
			if (trafficLightController!=null)
				trafficLightController.Connect();
			mainView.ApplicationController.ConnectTemplateModelParameters();
		}

		public void InitializeUserFinished() {}
		/// <summary>
		/// Safe to reach before ShowMain, since mainView is checked for null.
		/// </summary>
		public virtual void CancelLogin() 
		{
 			if (this.mainView!=null )
                this.mainView.CancelLoginPanel();
		}

		public virtual void DetachParameters() 
		{
			this.mainView.ApplicationController.DisconnectTemplateModelParameters();
			if (trafficLightController!=null)
				trafficLightController.Disconnect();
		}


		public virtual void LoadProject(IPersistentDataProject project) 
		{
			mainView.ApplicationController.ChangeProject(project);
		
		}

		public virtual void LoadTemplate(IPersistentDataTemplate template) 
        {
			ModelPerformance.Start(ModelPerformanceType.GUILoadTemplate);

			mainView.ApplicationController.ChangeTemplate(template);
	
	
			ModelPerformance.End(ModelPerformanceType.GUILoadTemplate);

		}

		public virtual PopUpAnswer QueryUser(string text, PopUpButtons buttons, PopUpSeverity severity ) 
		{
			return QueryUser( text,  buttons,  severity , null );
		}

		/// <summary>
		/// The result starts as No and stays No when only a non-blocking popup is shown.
		/// </summary>
		public virtual PopUpAnswer QueryUser(string text, PopUpButtons buttons, PopUpSeverity severity , string checkBoxText) 
		{
			PopUpAnswer ret=PopUpAnswer.No;
			if (  (ModelMode)(this.model.SystemParameters["ModelMode"].Value) ==  ModelMode.NoMeasurement  )
			{
				ret = ShowWindowsMessageBox(text, buttons, severity);
			}
			else
			{
				if (buttons!=PopUpButtons.None)
				{
					// Answering needs a blocking box, so this branch must be called from a thread
					// other than the one owning the main form and throws otherwise.
					if (!mainView.MainForm.InvokeRequired)
					{
						throw new InvalidOperationException("DispMng.QueryUser from main thread");
					}
					else
					{
						IDisplayMessage msgbox;
						// The two check-box button sets need the message box variant that takes
						// checkBoxText.
						if (buttons==PopUpButtons.OkAndCancelCheckBox || buttons==PopUpButtons.OkAndCheckBox)
						{
							msgbox=mainView.MainForm.GetChkMessageBox();
							ret=msgbox.QueryMessage(text, buttons, severity, checkBoxText);
						}
						else if (buttons==PopUpButtons.None)
						{
							msgbox=mainView.MainForm.GetProcIndicatorMessageBox();
							ret=msgbox.QueryMessage(text, buttons, severity);
						}
						else
						{
							msgbox=mainView.MainForm.GetMessageBox();
							ret=msgbox.QueryMessage(text, buttons, severity);
						}
					}
				}
				else //no buttons
				{
					// With no buttons, the text goes to the form's popup panel and No is returned
					// at once.
					mainView.MainForm.PopupMessage.DisplayMessage(text,severity);
				}
			}
			return ret;

		}

		/// <summary>
		/// Saved by InformUser and invoked by CancelClicked when the box reports an answer.
		/// </summary>
		private EventHandler informEventHandler;
		/// <summary>
		/// All arguments go into shared fields, so a second call overwrites the first before
		/// ShowMessageBox reads them on the calling thread.
		/// </summary>
		public void InformUser( string text, PopUpButtons buttons, PopUpSeverity severity, EventHandler eventHandler ) 
		{
			this.mytext=text;
			this.mybuttons=buttons;
			this.myseverity=severity;
			this.informEventHandler=eventHandler;

			ShowMessageBox(  );
		}

		/// <summary>
		/// With no buttons nothing is shown; otherwise the box is registered with CancelClicked and
		/// cast to MessageBoxClass, so another IDisplayMessage type throws InvalidCastException. It
		/// also receives the ToneAssessmentProgress output parameter.
		/// </summary>
		private void ShowMessageBox(  ) 
		{
			if (mybuttons!=PopUpButtons.None)
			{
				myValueText=string.Empty;
				messageBox = mainView.MainForm.GetMessageBox(new MessageBoxClass.OnAnswered(CancelClicked));
				((MessageBoxClass)messageBox).ShowMessageBox( mytext, myValueText, mybuttons, myseverity,model.OutputParameters["ToneAssessmentProgress"] );
		
			}

		}

		/// <summary>
		/// Updates the box stored in messageBox, which stays null until something assigns it, as
		/// ShowMessageBox does.
		/// </summary>
		public void NewMessageBox(string text)
		{
			((MessageBoxClass)messageBox).NewMessage(text);
		}



		public IDisplayMessage messageBox;
		/// <summary>
		/// The answer value is discarded, and the handler gets null event arguments.
		/// </summary>
		public void CancelClicked( PopUpAnswer answer )
		{
			this.informEventHandler.Invoke (this,null);
		}

		public void ClearMessage()
		{
			messageBox.ClearMessage();
		}

		public IDisplayMessage ReserveMessage()
		{
			return mainView.MainForm.GetMessageBox();
		}

		string mytext;
		string myValueText;
		PopUpButtons mybuttons;
		PopUpSeverity myseverity;


		Thread newThread;

		/// <summary>
		/// The writer creates or overwrites the file at path; finally closes it even if
		/// serialization throws, which can leave a partial file.
		/// </summary>
		public virtual void Save(string path) 
		{
			XmlTextWriter writer = new XmlTextWriter(path,System.Text.Encoding.UTF8);
			writer.Formatting=System.Xml.Formatting.Indented;

			try
			{
				mainView.ApplicationController.BKXmlSerialize(writer);
			}
			finally
			{
				writer.Close();
			}
		}

		/// <summary>
		/// currentUser and lastUser are not consulted; newUser is whatever the login panel returns.
		/// </summary>
		public virtual void ShowLogin(IPersistentDataUser currentUser, IPersistentDataUser lastUser, out IPersistentDataUser newUser) 
		{
			//Get logged in user
			newUser = mainView.ShowLoginPanel();
		}

		/// <summary>
		/// In NoMeasurement mode a modal OK box is shown and null is returned; otherwise the form's
		/// shared PopupMessage is returned so the caller can change or clear it.
		/// </summary>
		public virtual IDisplayMessage ShowMessage(string text, PopUpSeverity severity) 
		{
			if (  (ModelMode)(this.model.SystemParameters["ModelMode"].Value) ==  ModelMode.NoMeasurement  )
			{
				ShowWindowsMessageBox( text, PopUpButtons.None, severity);
			}
			else
			{
				IDisplayMessage ret = mainView.MainForm.PopupMessage;
				ret.DisplayMessage(text,severity);
				return ret;
			}
			return null;
		}		
	
		/// <summary>
		/// Same as the overload above, but seconds is passed on to DisplayMessage.
		/// </summary>
		public virtual IDisplayMessage ShowMessage(string text, PopUpSeverity severity, int seconds) 
		{
			if (  (ModelMode)(this.model.SystemParameters["ModelMode"].Value) ==  ModelMode.NoMeasurement  )
			{
				ShowWindowsMessageBox( text, PopUpButtons.None, severity);
			}
			else 
			{
				IDisplayMessage ret = mainView.MainForm.PopupMessage;
				ret.DisplayMessage(text,severity,seconds);
				return ret;
			}
			return null;
		}
	
	
		/// <summary>
		/// Parameters are detached while the view still exists; the view is closed last, after the
		/// form is told to shut down and any login panel is cancelled.
		/// </summary>
		public virtual void Shutdown(ShutdownReason reason) 
		{
			DetachParameters();
			mainView.MainForm.FireShutDown();
			CancelLogin();
			mainView.Close();
		}

		public virtual void Suspend() 
		{
			Hardware.LedIntensity.Suspend();
			mainView.MainForm.FireShutDown();
		}
		
		public virtual void UnloadProjectAndTemplate() 
		{
			mainView.ApplicationController.UnloadProjectAndTemplate();
		}

		/// <summary>
		/// Resumes only the LED intensity that Suspend paused.
		/// </summary>
		public virtual void UnSuspend()
		{
			Hardware.LedIntensity.Resume();
		}

		/// <summary>
		/// Does nothing before ShowMain; BringToFront keeps the indicator above the other controls.
		/// </summary>
		public virtual void WaitBusy(bool start)
		{
			if (mainView!=null) 
			{
				DynamicForm form = mainView.MainForm;
			
				if (start) 
				{
					form.ProgressIndicator.Visible = true; 
					form.ProgressIndicator.BringToFront();
				} 
				else 
				{		
					form.ProgressIndicator.Visible = false; 				
				}		
			}
		}
		
		public virtual void WaitPage(bool start) 
		{
			DynamicForm form = mainView.MainForm;
			
			if (start) 
			{
				form.LoadPage.Visible = true; 
				form.LoadPage.BringToFront(); 
				// Update repaints the load page immediately rather than waiting for the next paint
				// cycle.
				form.LoadPage.Update();
			}
			else 
			{
				form.LoadPage.SendToBack(); 
				form.LoadPage.Visible = false; 			
				// Stopping the load page also hides any busy indicator left on.
				form.ProgressIndicator.Visible = false; 
			}
		}	

		public void ChangeTemplateViewerPageMode(IPersistentDataTemplate template, IPersistentDataProject viewerProject) 
		{
			mainView.ApplicationController.ChangeTemplateViewerPageMode(template, viewerProject);
		}

		public void ChangeTemplateSetupPageMode(IPersistentDataTemplate template) 
		{
			mainView.ApplicationController.ChangeTemplateSetupPageMode(template);
		}

		public void ChangeTemplateSafeMode() 
		{
			mainView.ApplicationController.ChangeTemplateSafeMode();
		}

		public void DisablePowerOff() 
		{
			mainView.MainForm.DisablePowerOff();
		}

		public void EnablePowerOff() 
		{
			mainView.MainForm.EnablePowerOff();
		}

		private bool userInterFaceLock=false;
		public bool UserInterFaceLock
		{
			set
			{
				// Only a change is forwarded, so setting the current value, including false at the
				// start, does not call ExternalLock.
				if (value!=this.userInterFaceLock)
				{
					userInterFaceLock=value;
					this.mainView.MainForm.Dispatcher.ExternalLock(this.userInterFaceLock);
				}
			}
		}

		public void SetSafeMode(bool on) 
		{
			mainView.ApplicationController.SetSafeMode(on);
		}

		public void ShowMain() 
		{
            // Each call builds a new view, but the traffic light controller is created once,
            // against the first view's main form.
            mainView = new DynamicView(model, this, true);

			if (trafficLightController==null)
				trafficLightController = new TrafficLightController(model, mainView.MainForm, mainView.MainForm.PreferencesParameters);

			mainView.Show();
		}

		public DynamicView MainView
		{
			get
			{
				return mainView;
			}
		}

		private DynamicView mainView;
		
		private IModel model;

		private TrafficLightController trafficLightController;

		#region IDisposable
		bool disposed = false; 
		/// <summary>
		/// The disposed flag makes later calls no-ops.
		/// </summary>
		public virtual void Dispose() 
		{
			GC.SuppressFinalize(this);
			Dispose(true);
		}

		/// <summary>
		/// With disposing false, as from the finalizer, the view and controller are left alone.
		/// </summary>
		public void Dispose(bool disposing) 
		{
			if (disposed == false) 
			{
				if (disposing) 
				{
					if (mainView!=null) 
					{
						mainView.Dispose();
						mainView=null;
					}
					if (trafficLightController!=null) 
					{
						trafficLightController.Dispose();
						trafficLightController=null;
					}
				}

				disposed = true;
			}
		}
		#endregion //IDisposable

		public DisplayManager(IModel model) 
		{
			this.model = model;
			newThread = new Thread( new ThreadStart(this.ShowMessageBox ) );
		}

		~DisplayManager() 
		{
			Dispose(false);
		}

		/// <summary>
		/// Maps the app's button and severity enums onto Windows Forms. For example, Error shows
		/// the Warning icon, and a YesAndNo box answered No returns Cancel.
		/// </summary>
		private PopUpAnswer ShowWindowsMessageBox(string text, PopUpButtons buttons, PopUpSeverity severity)
		{
			PopUpAnswer ret =PopUpAnswer.No;
			MessageBoxButtons msgBoxB = MessageBoxButtons.OK;
			switch(buttons)
			{
				case PopUpButtons.OkAndCancel :
				msgBoxB=MessageBoxButtons.OKCancel;
				break;
				case PopUpButtons.YesAndNo:
				msgBoxB=MessageBoxButtons.YesNo;
				break;
				case PopUpButtons.Ok:
				msgBoxB=MessageBoxButtons.OK;
				break;
				case PopUpButtons.None:
				// Any other button value, such as the check-box sets, also gets OK.
				msgBoxB=MessageBoxButtons.OK; // not supported by windows...
				break;
			}

			MessageBoxIcon msgBoxI = MessageBoxIcon.None;
			switch(severity)
			{
				case PopUpSeverity.Information :
				msgBoxI=MessageBoxIcon.Information;
				break;
				case PopUpSeverity.Warning:
				msgBoxI=MessageBoxIcon.Question;
				break;
				case PopUpSeverity.Error :
				msgBoxI=MessageBoxIcon.Warning;
				break;
			}
			DialogResult msgBoxRes=DialogResult.None;

			
			// The caption is empty and the first button is the default.
			msgBoxRes=MessageBox.Show(text,"",msgBoxB,msgBoxI,MessageBoxDefaultButton.Button1);
			switch(msgBoxRes)
			{
				case DialogResult.Cancel:
					ret=PopUpAnswer.Cancel;
					break;
				case DialogResult.No:
					ret=PopUpAnswer.Cancel;
					break;
				case DialogResult.OK:
					ret=PopUpAnswer.Ok;
					break;
				case DialogResult.Yes:
					ret=PopUpAnswer.Ok;
					break;
			}
			return ret;
		}		
	}
}
