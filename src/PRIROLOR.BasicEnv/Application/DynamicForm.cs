/*
 * Builds and runs the application's single full-screen 240 by 320 form. The constructor creates
 * every panel, input panel, drop-down list and message box up front inside one main panel, and the
 * Load handler and DynamicContentLoaded then move on from a first to a second start image. Key
 * presses arrive through OnKeyDown and OnKeyUp, or from outside through DoKeyDown, DoKeyUp and
 * KeyClick. They are filtered by the current lock level, then ReceiveKey turns each into either a
 * subscriber's handler call or a named command on the dispatcher. The lock level is the highest
 * type in a shared list of UserInterfaceLock objects and is recomputed on every add or remove;
 * holding the annotation key records a sound note while a thread-pool timer counts down the space
 * left.
 */
using System;
using System.Collections;
using System.Data;
using System.Drawing;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using PRIROLOR.BasicEnv.Presentation;
using PRIROLOR.BasicEnv.DebugTraces;
using PRIROLOR.Platform.Utility;
using PRIROLOR.Platform.Utility.DotNETExtensions;
using PRIROLOR.Platform.Utility.DotNETExtensions.System;
using PRIROLOR.Platform.Utility.Win32;
using PRIROLOR.Platform.Presentation;

namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// Form that fills the whole screen and also serves as the IModalContainer for the controls
	/// placed on it; its modal stack, lock list and message-box pool are instance state shared by
	/// the key handlers and by any caller holding a reference to the form.
	/// </summary>
	public class DynamicForm : Form, IModalContainer
	{
        const int noOfRows = 16;
        const int noOfColumns = 16;
        /// <summary>
        /// Number of stacked drop-down lists created up front; it also bounds ActiveDropDown, which
        /// accepts -1 through dropDownDepth - 1.
        /// </summary>
        const int dropDownDepth = 4;
        /// <summary>
        /// Size of the general message-box pool that both GetMessageBox overloads search; when
        /// every box in it is reserved, a request throws.
        /// </summary>
        const int msgBoxDepth = 3;
        
        // Controls of the form
        public CppPanel mainPanel;
        CppTitlePanel titlePanel;
        CppBottomPanel bottomPanel;
        CppStatusPanel statusPanel;
        CppBAResultStatusPanel baResultStatusPanel;
        CppStatusPanel siResultStatusPanel;
        CppNMTDataStatusStatusPanel nmtDataStatusStatusPanel;
        CppLoadPanel loadPage;
        CppDigitalInputPanel digitalInputPanel;
        CppLabel performanceLabel;
        CppViewTabPanel viewTabPanel;
        CppKeyboardPanel keyBoardPanel;
        CppButton progressIndicator;
        /// <summary>
        /// Set once from the platform check; when true, the digit keys D0 and D5 to D9 are accepted
        /// in place of F10 and F5 to F9, both in ReceiveKey and in the lock rules.
        /// </summary>
        bool isPocketPC;
        /// <summary>
        /// Index of the progress image shown: 0 only before the first tick, then cycling 1 to 8.
        /// </summary>
        int progressImage = 0;

        /// <summary>
        /// Receives the named commands that ReceiveKey and the power key send when no subscriber
        /// handler takes the key.
        /// </summary>
        CommandDispatcher dispatcher;
        /// <summary>
        /// Only stored and returned through ViewerCommandDispatcher; nothing in this class sends
        /// commands to it.
        /// </summary>
        CommandDispatcher viewerCommandDispatcher;

        CppLoginPanel loginPanel;

        CppNumberInputPanel numberInputPanel;

        CppGainInputPanel gainInputPanel;

        /// <summary>
        /// Runs on the UI thread once a second from construction on, and advances the progress
        /// image whether or not the indicator is visible.
        /// </summary>
        Timer progressTimer = new Timer();

        /// <summary>
        /// Top-level list holding only mainPanel; DynamicForm_Load passes it to StyleManager, so
        /// styles are applied starting from the main panel.
        /// </summary>
        public ArrayList CppControls = new ArrayList();

        /// <summary>
        /// Shared lock list; AddLock, RemoveLock and the unlock sequence in OnKeyDown lock on this
        /// list object while changing it, and UpdateLockLevel derives maxLockType from its
        /// contents.
        /// </summary>
        private ArrayList locks = new ArrayList();      // UserInterfaceLoc's can be added. 

        /// <summary>
        /// Gives the user four seconds between the steps of the Left, Right, Enter unlock sequence;
        /// its tick resets unlockSequence to 0.
        /// </summary>
        Timer unlockTimer = new Timer();
        int activeDropDown = -1;

        /// <summary>
        /// Starts true, so the power key sends nothing until EnablePowerOff clears it; once a press
        /// has sent PowerOffSuspendStart the flag is set again, so repeated key-downs while the key
        /// is held send that command only once.
        /// </summary>
        private bool powerOffKeyPressed = true;

        /// <summary>
        /// Two full-screen image buttons layered over the other controls during start-up; the
        /// second is shown on top of the first once dynamic content has loaded.
        /// </summary>
        CppButton startUpPanel1;
        CppButton startUpPanel2;

        DisplayManager displayManager;
        public CppDropDownList[] DropDownLists;

        /// <summary>
        /// Never null after construction, because the constructor throws otherwise.
        /// </summary>
        IModel model;
        /// <summary>
        /// Both flags mirror the lock level and are rewritten by the MaxLockType setter whenever
        /// UpdateLockLevel runs, so values written through the public setters last only until the
        /// next lock change.
        /// </summary>
        bool screenLocked;
        bool screenAllLocked;

        // The value to be updated with cycling
        IParameter activeFFTValueLabel;

        //if viewer is open the viewer.Onclosing(e) executes the OnClosing of
        //DynamicForm.but m_dialoghandler needs to know if viewer is open to execute
        //OnClosing.
        bool isViewerOpen;

        CppSIStatePanel mySIStatePanel = null;

        /// <summary>
        /// General pop-up used for short timed notices through ShowPopupMessage and for the
        /// start-recording error box; it has no minimized form.
        /// </summary>
        public MessageBoxClass PopupMessage;
        /// <summary>
        /// Pool searched in order by both GetMessageBox overloads.
        /// </summary>
        MessageBoxClass[] MessageBoxes;
        /// <summary>
        /// Box that has a minimized counterpart, a CppPopUpMinimized control; it is handed out when
        /// a caller asks for a minimizable box.
        /// </summary>
        public MessageBoxClass PlayBackMsg;
        public MessageBoxClass ChkMsgBox;
        public MessageBoxClass ProcIndicatorMsgBox;
        public MessageBoxClass SetupMsgBox;

        //QXCRO00017122
        public CppModalLabel MeasStatusPanel;
        /// <summary>
        /// Manager over a one-item list that holds only MeasStatusPanel.
        /// </summary>
        public ActiveElementManager measStatusActiveElementManager;

        /// <summary>
        /// Raised when a sound note starts and when StopRecording ends one; unlike the key handlers
        /// below, they do not replace any command.
        /// </summary>
        public EventHandler StartVoiceAnnotation;
        public EventHandler StopVoiceAnnotation;
        /// <summary>
        /// Optional overrides for the hardware keys: when one is assigned, ReceiveKey calls it
        /// instead of sending the matching dispatcher command, so only one of the two runs per key
        /// press.
        /// </summary>
        public EventHandler EventKeyPressed;
        public EventHandler BackEraseKeyPressed;
        public EventHandler ResetKeyPressed;
        public EventHandler PauseContinueKeyPressed;
        public EventHandler MatronSwitch;
        public EventHandler SaveKeyPressed;
        /// <summary>
        /// Annotation the model created for the latest recording; this class does not clear it when
        /// the recording stops, and the next start replaces it.
        /// </summary>
        public IPersistentDataAnnotation VoiceAnnotation;
        /// <summary>
        /// Time handed to the model when the next sound annotation is created; this class only
        /// reads it.
        /// </summary>
        public DateTimeZone annotationTime;
        /// <summary>
        /// True from the point StartSoundAnnotation takes its lock until StopRecording runs; it
        /// guards against both a second start and a second stop.
        /// </summary>
        private bool recordingAnnotation;
        private bool soundRecording;

        /// <summary>
        /// Stack of modal controls; the last one added is the current ModalControl.
        /// </summary>
        private ArrayList modalControls;
        /// <summary>
        /// Highest lock type present in locks, and None when the list is empty; KeyLocked decides
        /// from this value alone.
        /// </summary>
        private UserInterfaceLockType maxLockType;
        /// <summary>
        /// Progress through the Left, Right, Enter unlock keys: 0 is no progress, 1 is after Left,
        /// and 2 is after Right.
        /// </summary>
        private int unlockSequence;

        /// <summary>
        /// One manager per drop-down list, at the same index as its list in DropDownLists;
        /// OnClosing disposes them.
        /// </summary>
        private ActiveElementManager[] dropDownActiveElementManager;
        private TimeInputPanelActiveElementManager timeInputPanelActiveElementManager = null;
        private ActiveElementManager keyBoardInputPanelActiveElementManager = null;
        private ActiveElementManager loginPanelActiveElementManager = null;
        private ActiveElementManager numberInputPanelActiveElementManager = null;
        private ActiveElementManager gainInputPanelActiveElementManager = null;

        private ClipBoard clipBoard;

        private PreferencesParameterCollection preferenceParameters;
        private GUIParameterCollection guiParameters;

        /// <summary>
        /// Last key that reached ReceiveKey, cleared on every key-up; ReceiveKey ignores a function
        /// key while this is non-zero, so auto-repeated key-downs act only once.
        /// </summary>
        private Keys pressedKey = 0;

        private ApplicationController applicationController;

        public bool isProfileView;
        public DateTimeZone cursorPosZone;

        internal delegate void StartedRecordingEventHandler(object sender, StartRecordingEventArgs e);
        internal event StartedRecordingEventHandler StartedRecording;
        internal event EventHandler StoppedRecording;
        internal event EventHandler ShutDown;
        internal event EventHandler ExternalLockBegin;
        internal event EventHandler ExternalLockEnd;

        internal event EventHandler StatusMessageBegin;
        internal event EventHandler StatusMessageEnd;

        internal event CursorEventHandler toneCursorSelected;
        internal EventHandler CursorActiveWhenUnfrozen;
        /// <summary>
        /// Raised on the key-up of a locked key, in place of the normal key-up handling.
        /// </summary>
        internal event EventHandler keyReleased;
        

        internal delegate void CPBToneEventHandler(object sender, ToneArgs e);
        internal event CPBToneEventHandler toneClicked;
        
        internal delegate void RemainingTimeEventHandler(object sender, RemainingTimeArgs e);
        /// <summary>
        /// Raised from Tick about once a second with the seconds left for the current sound
        /// recording.
        /// </summary>
        internal event RemainingTimeEventHandler RemainingTimeChanged;

        /// <summary>
        /// Carries the annotation container that a sound recording is about to be written to.
        /// </summary>
        public class StartRecordingEventArgs : EventArgs
        {
            public IPersistentDataAnnotationContainer Container;

            public StartRecordingEventArgs(IPersistentDataAnnotationContainer container)
            {
                Container = container;
            }
        }

        public class RemainingTimeArgs : EventArgs
        {
            public long RemainingSeconds;

            public RemainingTimeArgs(long remainingSeconds)
            {
                RemainingSeconds = remainingSeconds;
            }

        }

        public class CursorArgs : EventArgs
        {
            public bool isToneSelected;

            public CursorArgs(bool isToneCursorSelected)
            {
                isToneSelected = isToneCursorSelected;
            }

        }

        internal class ToneArgs : EventArgs
        {
            //true if the tone Bitmap is selected for the cppbutton
            internal bool isToneOptionClicked;

            public ToneArgs(bool isToneOptionClicked)
            {
                this.isToneOptionClicked = isToneOptionClicked;
            }

        }

        /// <summary>
        /// Container chosen elsewhere; while it is non-null it takes precedence over the model's
        /// current container in SoundAnnotationsContainer.
        /// </summary>
        IPersistentDataAnnotationContainer containerFromExplorerPage;
        #region Constructor
        /// <summary>
        /// Builds every control up front, hidden where needed, and shows the first start image
        /// before the slower setup; the form only becomes usable after Load and
        /// DynamicContentLoaded have run. It throws ArgumentNullException when model is null, while
        /// displayManager may be null, which the load and content-loaded steps check for.
        /// </summary>
        public DynamicForm(IModel model, DisplayManager displayManager, bool TopLevel)
		{
            if (model == null)
            {
                throw new ArgumentNullException("Dyn.Form: Model is null");
            }
			this.model = model;
			this.displayManager = displayManager;
            // Load runs later, when the form is first shown, and the rest of the start-up
            // continues in DynamicForm_Load.
            this.Load += new EventHandler(DynamicForm_Load);
         
            // Check sw environment type
            isPocketPC = BKOperatingSystem.IsPocketPC;
 
            string startUpImage1 = null;
            string startUpImage2 = null;

            // Picks the two start-image IDs for the instrument type; Type2250 and TypeUnknown
            // share one pair, and any type not listed leaves both IDs null.
            switch (model.InstrumentType)
            {
                case InstrumentTypes.Type2270:
                    startUpImage1 = "STARTUP_12270";
                    startUpImage2 = "STARTUP_22270";
                    break;
                case InstrumentTypes.Type2250:
                case InstrumentTypes.TypeUnknown:                   
                    startUpImage1 = "STARTUP_1";
                    startUpImage2 = "STARTUP_2";                    
                    break;

                case InstrumentTypes.Type2250Light:
                    startUpImage1 = "STARTUP_1LIGHT";
                    startUpImage2 = "STARTUP_2LIGHT";
                    break;

                case InstrumentTypes.Type2250MatronLight:
                    startUpImage1 = "STARTUP_1_M";
                    startUpImage2 = "STARTUP_2_M";
                    break;
            }

            // Borderless and maximized, with a size of 240 by 320 that matches the main panel
            // below.
            WindowState = FormWindowState.Maximized;
            FormBorderStyle = FormBorderStyle.None;
            ControlBox = false;
            Size = new Size(240, 320);
            
            // ==========================================================
            // Create the main panel

            mainPanel = new CppPanel((Form)this);  
            mainPanel.Size = new Size(240, 320);
            mainPanel.Location = new Point(0, 0);
            
            
            // mainPanel is the only entry in the form's own CppControls; every other control is
            // added to mainPanel.CppControls instead.
            CppControls.Add(mainPanel);

            // Create the start images in the mainpanel
            startUpPanel1 = new CppButton(mainPanel);
            // Both start images cover the whole main panel from the origin and start hidden;
            // ShowSplashScreen1 and ShowSplashScreen2 reveal them in turn.
            startUpPanel1.Visible = false;
            startUpPanel1.Size = mainPanel.Size;
            startUpPanel1.Location = new Point(0, 0);

            startUpPanel2 = new CppButton(mainPanel);
            startUpPanel2.Visible = false;
            startUpPanel2.Size = mainPanel.Size;
            startUpPanel2.Location = new Point(0, 0);            

            // The image IDs are assigned after both buttons exist and before the first image is
            // shown.
            startUpPanel1.ImageID = startUpImage1;
            startUpPanel2.ImageID = startUpImage2;

            // Show start image while loading
            ShowSplashScreen1();

            // The localization manager may be null; each Localize call below is then skipped and
            // the panel keeps its unlocalized text.
            ILocalizationManager theLocManager = model.Localization;

            // Each input panel is created hidden and marked with the InputPanel class, and gets
            // its own active-element manager that the matching property exposes.
            digitalInputPanel = new CppDigitalInputPanel(mainPanel);
            digitalInputPanel.Visible = false;
            digitalInputPanel.ElementClass = ElementClass.InputPanel;
            if (theLocManager != null)
            {
                theLocManager.Localize(digitalInputPanel, "GUI.DigitalInputPanel");
            }
            mainPanel.CppControls.Add(digitalInputPanel);
            timeInputPanelActiveElementManager = new TimeInputPanelActiveElementManager(digitalInputPanel, this, 1, 7);

            keyBoardPanel = new CppKeyboardPanel(mainPanel, false);
            keyBoardPanel.Visible = false;
            keyBoardPanel.ElementClass = ElementClass.InputPanel;
            mainPanel.CppControls.Add(keyBoardPanel);
            keyBoardInputPanelActiveElementManager = new ActiveElementManager(keyBoardPanel.CppControls, this, 1, 1);

            numberInputPanel = new CppNumberInputPanel(mainPanel);
            numberInputPanel.Visible = false;
            numberInputPanel.ElementClass = ElementClass.InputPanel;
            mainPanel.CppControls.Add(numberInputPanel);
            numberInputPanelActiveElementManager = new ActiveElementManager(numberInputPanel.CppControls, this, 1, 1);

            gainInputPanel = new CppGainInputPanel(mainPanel);
            gainInputPanel.Visible = false;
            gainInputPanel.ElementClass = ElementClass.InputPanel;
            mainPanel.CppControls.Add(gainInputPanel);
            gainInputPanelActiveElementManager = new ActiveElementManager(gainInputPanel.CppControls, this, 1, 1);

            bottomPanel = new CppBottomPanel(mainPanel);
            bottomPanel.ElementClass = ElementClass.Frame;
            mainPanel.CppControls.Add(bottomPanel);

            // Hidden single-line label spanning the form's width at y = 240, with a fixed small
            // font; it is reachable only through PerformanceLabel.
            performanceLabel = new CppLabel(mainPanel);
            performanceLabel.Location = new Point(0, 240);
            performanceLabel.Size = new System.Drawing.Size(Width, 20);
            performanceLabel.Visible = false;
            performanceLabel.Font = new Font("Tahoma", 8, FontStyle.Regular);
            performanceLabel.ElementClass = ElementClass.Form;
            mainPanel.CppControls.Add(performanceLabel);

            loadPage = new CppLoadPanel(mainPanel);
            loadPage.ElementClass = ElementClass.Login;
            mainPanel.CppControls.Add(loadPage);
            // The two arrays are filled in step with the same index, so manager i always belongs
            // to drop-down list i.
            DropDownLists = new CppDropDownList[dropDownDepth];
            dropDownActiveElementManager = new ActiveElementManager[dropDownDepth];

            for (int i = 0; i < dropDownDepth; i++)
            {
                DropDownLists[i] = new CppDropDownList(mainPanel);
                mainPanel.CppControls.Add(DropDownLists[i]);

                dropDownActiveElementManager[i] = new ActiveElementManager(DropDownLists[i].CppControls, this, DropDownLists[i].MaxElements, 1);
                DropDownLists[i].ElementClass = ElementClass.DropDown;
            }

            // The general pop-up sits at (30, 80), above the pool's first box.
            PopupMessage = new MessageBoxClass(this, model);
            Point location = new Point(30, 80);
            PopupMessage.Relocate(location);
            PopupMessage.MinimizedInstance = null;         

            MessageBoxes = new MessageBoxClass[msgBoxDepth];
            location = new Point(30, 100);
            for (int i = 0; i < msgBoxDepth; i++)
            {
                MessageBoxes[i] = new MessageBoxClass(this, model);
                MessageBoxes[i].Relocate(location);
                MessageBoxes[i].MinimizedInstance = null;
                // location is a copied value type, so shifting it after Relocate does not move the
                // box already placed; the next box gets the shifted point, giving (30, 100), (40,
                // 110) and (50, 120) for the three pool boxes.
                location.X = location.X + 10;
                location.Y = location.Y + 10;
            }

            // Play back msg is located above other MBs
            PlayBackMsg = new MessageBoxClass(this, model);
            location = new Point(30, 90);
            PlayBackMsg.Relocate(location);

            // This message box have a check-box
            ChkMsgBox = new MessageBoxClass(this, model, true);
            location = new Point(20, 90);
            ChkMsgBox.Relocate(location);

            //Working message box. To inform working while performing Quick Save etc 
            ProcIndicatorMsgBox = new MessageBoxClass(this, model, true);
            location = new Point(30, 90);
            ProcIndicatorMsgBox.Relocate(location);

            //Setup message box.
            SetupMsgBox = new MessageBoxClass(this, model, 3);

            // The minimized form of the playback box is a separate control in the main panel,
            // hidden until used; RemoveMessageBoxes later detaches and disposes it.
            CppPopUpMinimized pmini = new CppPopUpMinimized(MainPanel);
            pmini.ElementClass = ElementClass.MiniMsgBox;
            MainPanel.CppControls.Add(pmini);
            pmini.Visible = false;
            PlayBackMsg.MinimizedInstance = pmini;
            

            // Multi-line status label with a manager built from a one-element list containing only
            // this label.
            MeasStatusPanel = new CppModalLabel(mainPanel);
            MeasStatusPanel.ElementClass = ElementClass.Status;
            MeasStatusPanel.MultiLine = true;
            mainPanel.CppControls.Add(MeasStatusPanel);
            ArrayList localList = new ArrayList(1);
            localList.Add(MeasStatusPanel);
            measStatusActiveElementManager = new ActiveElementManager(localList, this, 1, 1);

            titlePanel = new CppTitlePanel(mainPanel);
            titlePanel.ElementClass = ElementClass.Frame;
            mainPanel.CppControls.Add(titlePanel);

            statusPanel = new CppStatusPanel(mainPanel);
            statusPanel.ElementClass = ElementClass.Status;
            if (theLocManager != null)
            {
                theLocManager.Localize(statusPanel, "GUI.StatusPanel");
            }
            mainPanel.CppControls.Add(statusPanel);

            // The field starts null, so this block always runs during construction and leaves the
            // panel hidden and marked as not in use.
            if (mySIStatePanel == null)
            {
                mySIStatePanel = new CppSIStatePanel(mainPanel);
                mySIStatePanel.ElementClass = ElementClass.Status;
                mySIStatePanel.InUse = false;
                mySIStatePanel.Visible = false;
                mainPanel.CppControls.Add(mySIStatePanel);
            }

            viewTabPanel = new CppViewTabPanel(mainPanel);
            viewTabPanel.Visible = false;
            viewTabPanel.ElementClass = ElementClass.Tab;
            mainPanel.CppControls.Add(viewTabPanel);

            // Centered 38 by 38 button: with a 240 by 320 panel it lands at (240 / 2 - 19, 320 / 2
            // - 19) = (101, 141).
            progressIndicator = new CppButton(MainPanel);
            progressIndicator.Visible = false;
            progressIndicator.Size = new Size(38, 38);
            progressIndicator.ElementClass = ElementClass.Form;
            progressIndicator.Location = new Point(mainPanel.Width / 2 - progressIndicator.Width / 2, mainPanel.Height / 2 - progressIndicator.Height / 2);
            mainPanel.CppControls.Add(progressIndicator);

            // The progress timer starts at once and keeps changing the image every second from
            // here on.
            progressTimer.Interval = 1000;
            progressTimer.Tick += new EventHandler(progressTimer_Tick);
            progressTimer.Enabled = true;

            loginPanel = new CppLoginPanel(mainPanel);
            loginPanel.Visible = false;
            loginPanel.ElementClass = ElementClass.Login;
            mainPanel.CppControls.Add(loginPanel);
            loginPanelActiveElementManager = new ActiveElementManager(loginPanel.CppControls, this, 5, 5);

            // Empty modal stack; ModalControl returns null until something is added.
            modalControls = new ArrayList();

            // Just mounting the form. Will be shown after dynamic content loaded. Code continues in 
            // method DynamicContentLoaded in this class. This is called from applicationController.
            dispatcher = new CommandDispatcher(model, this);
            preferenceParameters = new PreferencesParameterCollection(model, this, displayManager);
            guiParameters = new GUIParameterCollection(model, this, displayManager);

            // The unlock timer stays off until a Left key starts a sequence in OnKeyDown.
            unlockTimer.Enabled = false;
            unlockTimer.Interval = 4000;
            unlockTimer.Tick += new EventHandler(unlockTimer_Tick);

            clipBoard = new ClipBoard();
		}
        #endregion
     
        /// <summary>
        /// Disposes and clears the time, keyboard, number and drop-down element managers before the
        /// base closing logic runs; the null checks make a second call do nothing for them.
        /// </summary>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // De-refrence active elements in the managed code
            if (timeInputPanelActiveElementManager != null)
            {
                timeInputPanelActiveElementManager.Dispose();
                timeInputPanelActiveElementManager = null;
            }

            if (keyBoardInputPanelActiveElementManager != null)
            {
                keyBoardInputPanelActiveElementManager.Dispose();
                keyBoardInputPanelActiveElementManager = null;
            }

            if (numberInputPanelActiveElementManager != null)
            {
                numberInputPanelActiveElementManager.Dispose();
                numberInputPanelActiveElementManager = null;
            }

            // i holds the array length and value is the index, so each of the dropDownDepth slots
            // is visited once.
            for (int i = dropDownActiveElementManager.Length, value = 0; value < i; value++)
            {
                if (dropDownActiveElementManager[value] != null)
                {
                    dropDownActiveElementManager[value].Dispose();
                    dropDownActiveElementManager[value] = null;
                }
            }
            
            base.OnClosing(e);
        }

        #region Event Handling
        /// <summary>
        /// Runs when the form is first shown. It applies styles from mainPanel down, shows the load
        /// page and progress indicator, hides the title panel's return button, and takes focus so
        /// key events reach this form. It then tries to set the keyboard repeat values before
        /// telling the display manager that the form is loaded.
        /// </summary>
        private void DynamicForm_Load(object sender, System.EventArgs e)
        {
            this.WindowState = FormWindowState.Maximized;
            StyleManager.theManager.UpdateStyle(CppControls);

            LoadPage.Visible = true;
            ProgressIndicator.Visible = true;
            TitlePanel.ReturnButton.Visible = false;

            Focus();

            // Try to disable the keyboard repeat. Put this in the regitry, where it per default is disabled
            // in order to prevent userrs from getting messed up while measure.
            // HKEY_CURRENT_USER\ControlPanel\Keybd
            // Only used for Pocket PC, not CE5 since we can't modify the registry.
            try
            {
                string keyName = @"ControlPanel\Keybd";

                // OpenSubKey returns null when the key does not exist, so SetValue would throw;
                // the empty catch then skips the repeat settings and loading continues.
                using (Microsoft.Win32.RegistryKey subKeyEntry = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(keyName, true))
                {
                    subKeyEntry.SetValue("RepeatRate", 30);
                    subKeyEntry.SetValue("InitialDelay", 600);
                    int nKEYNOTIFY_WINUSER_SYSTEMKEYCHECK = 2;
                    NotifyWinUserSystem(nKEYNOTIFY_WINUSER_SYSTEMKEYCHECK);
                }
            }
            catch
            {
                // Possible permission error
            }

            // The display manager is notified last, after styles and visibility are set up.
            if (displayManager != null)
            {
                displayManager.OnLoaded();
            }
        }

        /// <summary>
        /// Native call into CoreDll.dll; it is only reached inside the try block above, so a
        /// failure to load or find it is caught there as well.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("CoreDll.dll", SetLastError = true)]
        private static extern void NotifyWinUserSystem(int uEvent);

        /// <summary>
        /// Second start-up step, run once dynamic content exists: the display manager is told
        /// first, and then the second start image is shown over the first.
        /// </summary>
        public void DynamicContentLoaded()
        {
			if (displayManager != null)
			{
				displayManager.OnDynamicContentLoaded();
			}
			ShowSplashScreen2();
        }

        /// <summary>
        /// Sends an outside key event through the same OnKeyDown path as a real key, so locks and
        /// the unlock sequence still apply to it.
        /// </summary>
        public void DoKeyDown(KeyEventArgs e)
        {
            this.OnKeyDown(e);
        }

         /// <summary>
         /// Key-up counterpart of DoKeyDown, so pressedKey and the recording stop are handled as
         /// for a real key.
         /// </summary>
         public void DoKeyUp(KeyEventArgs e)
        {
            this.OnKeyUp(e);
        }

        /// <summary>
        /// Power button pressed/released from external hw.
        /// </summary>
        public void DisablePowerOff()
        {
            // Sets the flag that makes OnKeyDown ignore the power key; OnKeyDown also sets it
            // itself after sending PowerOffSuspendStart.
            this.powerOffKeyPressed = true;
        }
        /// <summary>
        /// Clears the flag, so the next unlocked power key-down sends PowerOffSuspendStart once.
        /// </summary>
        public void EnablePowerOff()
        {
            this.powerOffKeyPressed = false;
        }

        /// <summary>
        /// Returns the error code saved by the last native call that was declared with
        /// SetLastError.
        /// </summary>
        private int GetLastWin32Error(string leadText)
        {
            return Marshal.GetLastWin32Error();
        }

        /// <summary>
        /// Pins the array and writes its first len bytes to the given handle; it returns true only
        /// when the reported byte count equals len. Taking the address of b[0] requires a non-empty
        /// array, and len must not exceed the array's length.
        /// </summary>
        private unsafe bool WriteByte(IntPtr hPort, byte[] b, int len)
        {
            int bytesWritten = 0;
            unsafe
            {
                // fixed keeps the garbage collector from moving the array while its address is in
                // native use.
                fixed (byte* stringToSend = &b[0])
                {
                    File.WriteFile(
                        hPort,
                        (IntPtr) stringToSend,
                        Marshal.SizeOf(typeof(byte)) * len, out bytesWritten, IntPtr.Zero);
                }
            }
            GetLastWin32Error("WriteFile");
            if (bytesWritten != len)
                return false;
            return true;
        }

		/// <summary>
		/// Creates the capture object on first use and reuses it afterwards; PrintScreen prints
		/// whatever the latest DoCapture stored.
		/// </summary>
		public void Capture()
		{
       if (capture == null)
       {
          capture = new PRIROLOR.Platform.Presentation.Capture();
       }
      capture.DoCapture();
		}
   
		internal PRIROLOR.Platform.Presentation.Capture capture;

		/// <summary>
		/// Prints the screen taken by the last Capture on the default printer.
		/// </summary>
		public void PrintScreen()
		{
			// Nothing is printed before a capture exists or when the capture holds no image.
			if (capture == null || capture.Image == null)
				return;
			using (System.Drawing.Printing.PrintDocument document = new System.Drawing.Printing.PrintDocument())
			{
				// Single page: the image is drawn at the top-left corner of the margin area at its
				// own size, and HasMorePages stays false.
				document.PrintPage += delegate(object sender, System.Drawing.Printing.PrintPageEventArgs e)
				{
					e.Graphics.DrawImage(capture.Image, e.MarginBounds.Location);
				};
				document.Print();
			}
		}
        /// <summary>
        /// Writes to the native debug output with the millisecond tick count as a prefix, giving
        /// for example 123456 followed by a space, the text, and a carriage return and line feed.
        /// </summary>
        private void Log(string s)
        {
            PRIROLOR.Platform.Utility.Win32.Kernel.NKDbgPrintfW(System.Environment.TickCount.ToString() + " " + s + "\r\n");
        }

        /// <summary>
        /// First start image; it is shown from the constructor and brought above the other
        /// main-panel controls.
        /// </summary>
        public void ShowSplashScreen1()
        {            
            startUpPanel1.Visible = true;
            startUpPanel1.BringToFront();
        }

        public void ShowSplashScreen2()
        {
            // Shows the second image only if the first is showing and the second is not yet, so a
            // call before the first image or a repeated call does nothing.
            if (this.startUpPanel1.Visible == true  &&  !this.startUpPanel2.Visible)
            {
                this.startUpPanel2.Visible = true;
                startUpPanel2.BringToFront();
            }
        }

        /// <summary>
        /// Hides both images, whichever of them is showing.
        /// </summary>
        public void HideSplashScreen()
        {
            startUpPanel1.Visible = false;
            startUpPanel2.Visible = false;     
        }

        #region KeyStuff
        /// <summary>
        /// Available for triggering key clicks from external hw.
        /// e.g. KeyClickFromKeyData(Keys.F5) will trigger reset.     
		/// NOTE: currently triggers both down and up.
        /// </summary>
        public void KeyClickFromKeyData(Keys key)
        {
			KeyClick(new KeyEventArgs(key));
        }

		/// <summary>
		/// Available for triggering key clicks from external hw.
		/// e.g. KeyClick(new KeyEventArgs(Keys.F5)) will trigger reset.     
		/// NOTE: currently triggers both down and up.
		/// </summary>
		public void KeyClick(KeyEventArgs e)
		{
			// Key-up follows key-down at once, which also clears pressedKey, so every KeyClick
			// acts, even two in a row for the same key.
			this.OnKeyDown(e);
			this.OnKeyUp(e);
		}
      
		/// <summary>
		/// Handles three things in order: the power key, the Left, Right, Enter unlock sequence,
		/// and then normal dispatch. A key that passes the lock check goes to the base handler and
		/// ReceiveKey, as does any key while a message box is the top modal control, and Escape;
		/// any other key may only bring up an unlock hint.
		/// </summary>
		protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.KeyData == Keys.F8 || (isPocketPC && e.KeyData == Keys.D8) )
            {                
                // Ensure that is isn't possible to disable by using left and up.
                if (!this.KeyLocked(e.KeyData))
                {                    
                    // Only the first key-down after EnablePowerOff sends the start command;
                    // DisablePowerOff then blocks repeats.
                    if (this.powerOffKeyPressed == false)
                    {
                        this.DisablePowerOff();
                        this.dispatcher.PutCommand("PowerOffSuspendStart");
                    }
                }
            }

            // To be able to unlock, press Left, Right, Enter.
            // The sequence is reset if it is not completed within a few secs.
            if (e.KeyData == Keys.Left && this.unlockSequence == 0)
            {
                // Left starts the sequence and the four-second timer; unlockTimer_Tick puts the
                // sequence back to 0 if Right and Enter do not follow in time.
                this.unlockSequence = 1;
                this.unlockTimer.Enabled = true;
            }
            if (e.KeyData == Keys.Right && this.unlockSequence == 1)
            {
                this.unlockSequence = 2;
                // Turning the timer off and on restarts its interval, which gives Enter a fresh
                // four seconds after Right.
                this.unlockTimer.Enabled = false;
                this.unlockTimer.Enabled = true;
            }
            if (e.KeyData == Keys.Enter && this.unlockSequence == 2)
            {
                this.unlockSequence = 0;
                this.unlockTimer.Enabled = false;
                // This is read before the release. If every active lock was a User lock, the
                // screen is now fully unlocked, so the confirmation pop-up is shown and Enter is
                // consumed; with other locks still present, Enter falls through to the normal lock
                // check below.
                bool userLocksOnly = this.maxLockType == UserInterfaceLockType.User;

                // Uses the same lock object as AddLock and RemoveLock, so they cannot change the
                // list during the release.
                lock (this.locks)
                {
                    this.ReleaseUserLocks();
                }
                if (userLocksOnly)
                {
                    this.ShowPopupMessage("GUI.General.UIUnLocked", PopUpSeverity.Error, 2);
                    return;
                }                
            }

            // A message box on top of the modal stack receives every key even while the screen is
            // locked, and Escape always passes.
            if (!this.KeyLocked(e.KeyData) || 
                (this.ModalControl is IMessageBox) || 
                e.KeyData == Keys.Escape)
            {
                base.OnKeyDown (e);
                this.ReceiveKey(e);
            }
            else
            {
                // Keys stopped here never reach ReceiveKey or the base handler, so no command is
                // sent for them.
                this.UserActionInLock();
            }                       
        }

		/// <summary>
		/// Traces the key, stops any sound recording on the annotation key, and clears pressedKey.
		/// It then either raises keyReleased for a locked key, or sends the power-key end command
		/// and passes the event to the base handler.
		/// </summary>
		protected override void OnKeyUp(KeyEventArgs e)
		{
            // Readable labels are used only for the debug trace; other keys are traced by their
            // Keys name.
            string debugTracePHAKey = e.KeyData.ToString();
            //getting Key Values from Deviceemulator->To for key debugging
            if (debugTracePHAKey == "F5")
                debugTracePHAKey = "Reset";
            if (debugTracePHAKey == "F6")
                debugTracePHAKey = "Start/Pause/Continue";
            if (debugTracePHAKey == "F7")
                debugTracePHAKey = "Save";
            if (debugTracePHAKey == "F8")
                debugTracePHAKey = "Power";
            if (debugTracePHAKey == "F9")
                debugTracePHAKey = "Manual Event";
            if (debugTracePHAKey == "F10")
                debugTracePHAKey = "Commentary";
            DebugPrint.Trace("Key:  " + debugTracePHAKey);
            
            // The annotation key starts recording on key-down in ReceiveKey and stops it here on
            // release, so a note lasts as long as the key is held; this runs before the lock
            // check, so a release always stops the recording.
            if (e.KeyData == Keys.F10 || (isPocketPC && e.KeyData == Keys.D0) )
            {
                StopRecording();
            }

            // Cleared on every release, so the next key-down of a function key acts in ReceiveKey.
            this.pressedKey = 0;

            // The release of a locked key skips the base handler and the power-key end command.
            if (this.KeyLocked(e.KeyData))
            {
                if (this.keyReleased != null)
                {
                    this.keyReleased(this, e);
                }
                return;
            }

            if (e.KeyData == Keys.F8 || (isPocketPC && e.KeyData == Keys.D8))
            {
                // Pairs with PowerOffSuspendStart from key-down, but it is sent on every unlocked
                // power-key release, whether or not a start was sent.
                this.dispatcher.PutCommand("PowerOffSuspendEnd");
            }
			base.OnKeyUp (e);
		}

		/// <summary>
		/// Does nothing unless a recording is active. Otherwise it clears the flag, raises
		/// StoppedRecording and runs the model's StopSoundAnnotation command. In finally it
		/// releases the annotation lock, disposes the countdown timer and raises
		/// StopVoiceAnnotation, so an exception from the command still propagates after that
		/// cleanup.
		/// </summary>
		internal void StopRecording()
		{
			// Locks on the form, the same monitor Tick holds, so a stop from a key-up and a stop
			// from the countdown cannot interleave; because the monitor is re-entrant, Tick can
			// call this while holding it.
			lock(this)
            {
				if (this.recordingAnnotation)
				{
					// Cleared first, so a nested or repeated call returns at once.
					this.recordingAnnotation = false;
					if (this.StoppedRecording != null)
					{
						StoppedRecording(this, null);	// The event recorder... QXCRO00018474
					}
					try
					{
						this.model.Commands ["StopSoundAnnotation"].Execute();

					}
					finally
					{
						this.RemoveLock(this.annotationLock);
						if (this.myTimer != null) 
						{
							myTimer.Dispose();
							myTimer = null;
						}
						if (StopVoiceAnnotation != null)
						{
							StopVoiceAnnotation(this, null);
						}
					}
				}
			}
		}

        internal void OnToneClicked(bool isToneOptionClicked)
        {
            if (this.toneClicked != null)
            {
                this.toneClicked(this, new ToneArgs(isToneOptionClicked));
            }
        }
       
       /// <summary>
       /// Lock added when a recording starts; StopRecording removes it, which lowers the lock level
       /// again.
       /// </summary>
       UserInterfaceLock annotationLock;
        public void FireShutDown()
        {
            if (this.ShutDown != null)
            {
                ShutDown(this, null);
            }
        }
        internal delegate void CursorEventHandler(object sender, CursorArgs e);

        public void OnCursorChanged(bool isToneCursorSelected)
        {
            if (this.toneCursorSelected != null)
            {
                this.toneCursorSelected(this, new CursorArgs(isToneCursorSelected));
            }
        }
         
        /// <summary>
        /// Uses Invoke to run the lock-begin handling on the UI thread when called from another
        /// thread; on the UI thread InvokeRequired is false and nothing is raised.
        /// </summary>
        public void OnExternalLockBegin()
        {
            if (this.InvokeRequired)
            {
                Invoke(new EventHandler(InvokeExternalLockBegin));
            }
        }

        /// <summary>
        /// An active recording is stopped before subscribers hear about the external lock.
        /// </summary>
        private void InvokeExternalLockBegin(object o, EventArgs e)
        {
            if (this.recordingAnnotation)
            {
                this.StopRecording();
            }
            
            if (this.ExternalLockBegin != null)
            {
                ExternalLockBegin (this, null);
            }
            
        }
        /// <summary>
        /// Follows the same thread rule as OnExternalLockBegin.
        /// </summary>
        public void OnExternalLockEnd()
        {
            if (this.InvokeRequired)
            {
                Invoke(new EventHandler(InvokeExternalLockEnd));
            }
        }
        private void InvokeExternalLockEnd(object o, EventArgs e)
        {
            if (this.ExternalLockEnd != null)
            {
                ExternalLockEnd(this, null);
            }
        }

        /// <summary>
        /// Raises the event with the given object as sender instead of the form, and with null
        /// event arguments.
        /// </summary>
        public void OnStatusMessageBegin(object o)
        {
            if (this.StatusMessageBegin != null)
            {
                StatusMessageBegin(o, null);
            }            
        }

        public void OnStatusMessageEnd(object o)
        {
            if (this.StatusMessageEnd != null)
            {
                StatusMessageEnd(o, null);
            }
        }

        /// <summary>
        /// Maps each hardware function key to an action. Digit keys count only on a Pocket PC, and
        /// a key acts only when pressedKey is 0, so a held key's repeats are ignored until OnKeyUp
        /// clears it. A subscribed handler field replaces the default dispatcher command, and every
        /// key, handled or not, ends up stored in pressedKey.
        /// </summary>
        public void ReceiveKey (KeyEventArgs e) 

        {
            switch (e.KeyData) 
            {
                case Keys.F5:
                case Keys.D5:
                    // For example, on a device that is not a Pocket PC, D5 reaches this case but
                    // fails this check, because it is neither F5 nor a digit key allowed on that
                    // platform.
                    if (pressedKey == 0 && (e.KeyData == Keys.F5 || isPocketPC)) 
                    {
                        if (this.ResetKeyPressed != null)
                        {
                            this.ResetKeyPressed(this, null);
                        }
                        else
                        {
                            dispatcher.PutCommand ( "Reset");
                        }
                    }
                    break;              
                case Keys.F6:
                case Keys.D6:
                    if (pressedKey == 0 && (e.KeyData == Keys.F6 || isPocketPC))
                    {
                        if (this.PauseContinueKeyPressed != null)
                        {
                            this.PauseContinueKeyPressed(this, null);
                        }
                        else
                        {
                            dispatcher.PutCommand ("PauseContinue");   
                        }
                    }
                    break;
                
                case Keys.F7:
                case Keys.D7:
                    if (pressedKey == 0 && (e.KeyData == Keys.F7 || isPocketPC)) 
                    {
                        // The save key starts a manual calibration instead of saving when the
                        // measurement is stopped and the CICCheck setup is on; if either parameter
                        // is missing, the key falls back to saving.
                        IParameter measStateParam = model.OutputParameters ["MeasState"];
                        IParameter ciccheckParam  = model.SetupParameters["CICCheck"];
                        // Check for Cal bit
                        if (measStateParam != null && States.Stopped == (States)measStateParam.Value && 
                            ciccheckParam != null && OffOn.on == (OffOn)ciccheckParam.Value)                        
                        {
                            dispatcher.PutCommand("StartCICCalibration", CICType.ManualCIC, false);
                        }
                        // End Check for Cal bit
                        else if (this.SaveKeyPressed != null)
                        {
                            this.SaveKeyPressed(this, null);
                        }
                        else
                        {
                            dispatcher.PutCommand("Save");    
                        }
                    }
                    break;

                case Keys.F9:
                case Keys.D9:
                    if (pressedKey == 0 && (e.KeyData == Keys.F9 || isPocketPC)) 
                    {
                        if (this.EventKeyPressed != null)
                        {
                            this.EventKeyPressed(this, null);
                        }
                        else
                        {
                            dispatcher.PutCommand("Event", (string)null, false, true); 
                        }
                    }			
                    break;

                case Keys.F10:
                case Keys.D0:
                    if (pressedKey == 0 && (e.KeyData == Keys.F10 || isPocketPC)) 
                    {
                        // The annotation key starts a sound note on Type2270, Type2250 and
                        // TypeUnknown, and sends LightEvent on the two Light types; any other type
                        // does nothing.
                        switch (model.InstrumentType)
                        {
                            case InstrumentTypes.Type2270:
                            case InstrumentTypes.Type2250:
                            case InstrumentTypes.TypeUnknown:
                            // Start Voice Annotation  (Normal sound record in sound sub menu)
                            StartSoundAnnotation();
                            break;
						
                            case InstrumentTypes.Type2250Light:
                            case InstrumentTypes.Type2250MatronLight:
                            dispatcher.PutCommand("LightEvent", (string)null, false, true);
                            break;

                        }					                                  
                    }
                    break;

                case Keys.Back:
                    if (pressedKey == 0)
                    {
					    if (this.BackEraseKeyPressed != null)
					    {
						    this.BackEraseKeyPressed(this, null);
					    }
					    else
					    {
                        dispatcher.PutCommand ("BackErase", (string)null, false, true);
					    }
                    }
                    break;
                // F1 has no pressedKey check and no digit equivalent, so each of its key-downs
                // acts, auto-repeats included.
                case Keys.F1:
                if (this.MatronSwitch != null)
                {
                    this.MatronSwitch(this, null);
                }
                else
                {
                    dispatcher.PutCommand("MatronSwitch", (string)null, false, true);
                }
                break;
            }
            // Any key that reaches here, mapped or not, blocks further function-key actions until
            // the next key-up.
            this.pressedKey = e.KeyData; 
        }      
        #endregion

        /// <summary>
        /// Localizes the pop-up control under GUI.General, then shows the localized text for the
        /// given number of seconds; without a localization manager nothing is shown.
        /// </summary>
        private void ShowPopupMessage(string text, PopUpSeverity severity, int seconds)
        {
            ILocalizationManager theLocManager = model.Localization;
            if (theLocManager != null)
            {
                theLocManager.Localize(PopupMessage.MessageBoxControl, "GUI.General");
                this.PopupMessage.DisplayMessage(this.model.Localization.GetString(text), severity, seconds);                
            }
        }

        #region Voice Annotation
        public bool SoundRecording
        {
            get
            {
                return this.soundRecording;
            }
        }

        public bool RecordingAnnotation
        {
            get
            {
                return this.recordingAnnotation;
            }
        }

        /// <summary>
        /// Returns early if a recording is already running, if there is no container
        /// (GUI.NoProject), or if the container's free space is below the model's minimum
        /// (GUI.DiskFull). Otherwise it notifies subscribers, adds the SoundAnnotationInProgress
        /// lock, creates the annotation, and starts the model command and a one-second countdown.
        /// Any failure, including a null annotation, stops the recording and shows an error box.
        /// </summary>
        private void StartSoundAnnotation()
        {        
            if (this.recordingAnnotation)
            {
                return;
            }
            if (this.SoundAnnotationsContainer == null)
            {
                this.ShowPopupMessage("GUI.NoProject", PopUpSeverity.Error, 2);
                return;
            }

            // The start check rejects only space strictly below the minimum, so equal space passes
            // here, although Tick stops a recording at equal space.
            if (this.SoundAnnotationsContainer.AvailableSpace < this.model.PersistentData.MinFreeDeviceSpace)
            {
                this.ShowPopupMessage("GUI.DiskFull", PopUpSeverity.Error, 2);
                return;
            }
            
            bool errorOccured = false;
            string extraInfo = null;
            try
            {
                if (this.StartedRecording != null)
                {
                    this.StartedRecording(this, new StartRecordingEventArgs(SoundAnnotationsContainer));
                }
                if (this.StartVoiceAnnotation != null)
                {
                    this.StartVoiceAnnotation(this, null);
                }
                // The lock is taken and the flag set before the annotation is created, so
                // StopRecording on the error path releases the lock again.
                this.annotationLock = AddLock(UserInterfaceLockType.SoundAnnotationInProgress);
                this.recordingAnnotation = true;
                this.VoiceAnnotation = this.model.CreateAnnotation(PersistentDataAnnotationType.Sound, this.SoundAnnotationsContainer, annotationTime);
                // A null annotation counts as an error, and the text " in this state." is appended
                // to the message.
                if (this.VoiceAnnotation == null)
                {
                    errorOccured = true;
                    extraInfo = " in this state.";
                }
                else
                {
                    this.model.Commands["StartSoundAnnotation"].Execute(this.VoiceAnnotation);
                    // Countdown in ticks of the one-second timer: the current device's space above
                    // the reserved minimum, divided by 32000. For example, 1,000,000 available
                    // with a 40,000 minimum gives 960,000 / 32000 = 30, and integer division drops
                    // any remainder.
                    secondsRemaining = (this.model.CurrentDevice.AvailableSpace - this.model.PersistentData.MinFreeDeviceSpace) / 32000;
                    // A due time of 0 makes the first Tick run at once, so the first reported
                    // value is one less than computed, for example 29 for 30.
                    this.myTimer = new System.Threading.Timer(new System.Threading.TimerCallback(Tick), null, 0, 1000);
                }

            }
            catch (Exception exc)
            {
                errorOccured = true;
                extraInfo = GetFullExceptionText(exc);

            }
            // StopRecording acts only if the flag was already set, so an exception thrown by a
            // StartedRecording or StartVoiceAnnotation handler stops nothing and only shows the
            // error.
            if (errorOccured)
            {
                this.StopRecording();
                // When extraInfo is null the message is only the base sentence; otherwise
                // extraInfo follows on a new line.
                string msg = string.Format("Could not start voice/sound recording{0}", extraInfo != null ? "\n"+ extraInfo : "");
                DebugPrint.Trace(msg);
                this.PopupMessage.ShowMessageBox(msg, PopUpButtons.Ok, PopUpSeverity.Error);
            }
		}

		/// <summary>
		/// Joins the messages of the exception and of each inner exception, outermost first and one
		/// per line; for example, an outer "A" with an inner "B" gives "A", a line break, then "B".
		/// </summary>
		internal static string GetFullExceptionText(Exception exc)
		{
			string msg = "";
			for (Exception e = exc; e != null; e = e.InnerException)
			{
				if (msg.Length > 0)
				{
					msg += "\n";
				}
				msg += e.Message;
			}
			return msg;
		}

		#endregion
        /// <summary>
        /// Thread-pool timer for the countdown; it is null whenever no recording is counting down.
        /// </summary>
        System.Threading.Timer myTimer;

        /// <summary>
        /// Seconds left, as computed when the recording started; Tick decrements it.
        /// </summary>
        long secondsRemaining = 0;
        /// <summary>
        /// Called on a thread-pool thread once a second while a sound note is recording, and does
        /// its work on the UI thread. It stops the
        /// recording when the countdown reaches zero or free space falls to the reserved minimum.
        /// Otherwise it reports the new remaining time.
        /// </summary>
        private void Tick(object state)
        {
			// A tick that arrives after StopRecording has disposed the timer, or while there is no
			// container, does nothing.
			if (myTimer == null || this.SoundAnnotationsContainer == null) // guard..
			{
				return;
			}
			// Invoke blocks this pool thread until InvokeTick has run Tick again on the UI thread,
			// where InvokeRequired is false.
			if (this.InvokeRequired)
			{
				Invoke(new EventHandler(InvokeTick));
				return;
			}
			lock (this)
			{
				secondsRemaining--;
                // Stops when the count reaches 0 or the container's space drops to the minimum;
                // with 30 seconds computed, the 30th tick stops the recording. Both cases show
                // GUI.DiskFull.
                if (this.secondsRemaining <= 0 || this.SoundAnnotationsContainer.AvailableSpace <= this.model.PersistentData.MinFreeDeviceSpace)
				{
					// Disposed here as well as in StopRecording; the null check in StopRecording
					// then skips it.
					if (myTimer != null) 
					{
						myTimer.Dispose();
						myTimer = null;
					}
					this.StopRecording();
                    this.ShowPopupMessage("GUI.DiskFull", PopUpSeverity.Error, 5);
				}
                else if (RemainingTimeChanged != null)
                {
                    RemainingTimeChanged(this, new RemainingTimeArgs(secondsRemaining));
                }
			}
		}

        /// <summary>
        /// Adapter that lets Tick be passed to Invoke as an EventHandler.
        /// </summary>
        private void InvokeTick(object o, EventArgs e)
        {
            this.Tick(null);
        }

        /// <summary>
        /// Called for a key blocked by a lock; only a User lock shows the unlock hint, and other
        /// lock types stay silent.
        /// </summary>
        public void UserActionInLock()
        {
            if (this.maxLockType == UserInterfaceLockType.User)
            {
                this.ShowPopupMessage("GUI.General.UnlockUI", PopUpSeverity.Error, 5);
            }
        }

        /// <summary>
        /// Remove all user locks
        /// </summary>
        internal void ReleaseUserLocks()
        {
            
            // The index advances only past kept locks, because each removal shifts the rest down.
            // For example, [User, System, User] loses index 0, keeps System at index 0, then loses
            // the User now at index 1, leaving [System]; OnKeyDown holds the list's lock around
            // this call.
            int count = this.locks.Count;
            UserInterfaceLock theLock;
            int i = 0;
            while (i < count)
            {
                theLock = (UserInterfaceLock) this.locks[i];
                if (theLock.Type == UserInterfaceLockType.User)
                {
                      this.locks.Remove(theLock);
                      count--;
                }
                else
                {
                      i++;
                }
            }
            // The lock level is recomputed once, after all removals.
            this.UpdateLockLevel();

        }

        /// <summary>
        /// Remove all locks
        /// </summary>
        internal void ReleaseAllLocks()
        {
            // Removes the first element count times, which empties the list, and then resets the
            // level to None.
            int count = this.locks.Count;
            for (int i = 0; i < count; i++)
            {
                this.locks.Remove(this.locks[0]);
            }
            this.UpdateLockLevel();

        }

        /// <summary>
        /// Adds a new lock of the given type and raises the level if that type is higher; the
        /// returned object is the handle RemoveLock needs to undo it. Several locks of one type can
        /// coexist, and each one is removed separately.
        /// </summary>
        public UserInterfaceLock AddLock(UserInterfaceLockType type)
        {
				UserInterfaceLock theLock;
				lock(locks)
				{
					theLock = new UserInterfaceLock(type);
					this.locks.Add(theLock);
					this.UpdateLockLevel();
				}
            
            return theLock;

        }

        /// <summary>
        /// Removes the given lock and recomputes the level; a lock that is not in the list leaves
        /// the list unchanged.
        /// </summary>
        public void RemoveLock(UserInterfaceLock theLock)
        {
            lock(locks)
            {
                this.locks.Remove(theLock);
                this.UpdateLockLevel();
            }

        }

        public bool ScreenLocked
        {
			get
			{
                return this.screenLocked;
            }
			set
			{
				this.screenLocked = value;
			}
        }

        public bool ScreenAllLocked
        {
			get
			{
                return this.screenAllLocked;
            }
			set
			{
				this.screenAllLocked = value;
			}
        }

        /// <summary>
        /// Private setter only; besides storing the level, it sets ScreenLocked for any type above
        /// None and ScreenAllLocked only for External.
        /// </summary>
        private UserInterfaceLockType MaxLockType
        {
            set
            {
                this.maxLockType = value;
                this.ScreenLocked = this.maxLockType > UserInterfaceLockType.None;
                this.ScreenAllLocked = this.maxLockType == UserInterfaceLockType.External;
            }
        }

        /// <summary>
        /// Decides from maxLockType alone whether a key is blocked. User lets only Escape through;
        /// System lets F5, F6, F7 and Back through; SoundAnnotationInProgress lets Escape and F10
        /// through; External blocks everything; None and any unlisted type block nothing.
        /// </summary>
        public bool KeyLocked(Keys key)
        {
            bool result = false;

            switch (this.maxLockType)
            {
                case UserInterfaceLockType.None:
                    result = false;
                    break;

                case UserInterfaceLockType.User:
                    result = (key != Keys.Escape);
                    break;

                case UserInterfaceLockType.System:
                    result = (key != Keys.F5 && key != Keys.F6 && key != Keys.F7 && key != Keys.Back);
                    // On a Pocket PC the matching digit keys also pass; result is rechecked only
                    // when the function-key test has already blocked the key.
                    if (result && this.isPocketPC)
                    {
                        result = (key != Keys.D5 && key != Keys.D6 && key != Keys.D7);
                    }
                    break;

                case UserInterfaceLockType.SoundAnnotationInProgress:
                    result = (key != Keys.Escape && key != Keys.F10);
                    if (result && this.isPocketPC)
                    {
                        result = (key != Keys.D0);
                    }
                    break;

                case UserInterfaceLockType.External:
                    result = true;
                    break;

                default:
                    break;
            }
            return result;
        }

        /// <summary>
        /// Resets to None, then keeps the highest type found by the enum's numeric order; an empty
        /// list leaves None, so both screen-lock flags become false.
        /// </summary>
        private void UpdateLockLevel()
        {
            // Setting through the property on each change keeps ScreenLocked and ScreenAllLocked
            // in step with maxLockType.
            this.MaxLockType = UserInterfaceLockType.None;
            UserInterfaceLock theLock;
            int count = this.locks.Count;
            for (int i = 0; i < count; i++)
            {
                theLock = (UserInterfaceLock) this.locks[i];
                UserInterfaceLockType type = theLock.Type;
                if (type > this.maxLockType)
                {
                    this.MaxLockType = type;
                }
            }
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
        }
        #endregion Windows Form Designer generated code
        #endregion

        #region IModalContainer Members

        
        /// <summary>
        /// Pushes a control onto the modal stack, where it stays ModalControl until something later
        /// is added or it is removed.
        /// </summary>
        public void AddModalControl(CppControl c)
        {
            this.modalControls.Add(c);            
        }

        /// <summary>
        /// Removes the first matching entry wherever it sits in the stack, not only the top one.
        /// </summary>
        public void RemoveModalControl(CppControl c)
        {
            this.modalControls.Remove(c);
        }               

        /// <summary>
        /// Top of the stack, that is the last added control cast to IModalControl, or null when the
        /// stack is empty; OnKeyDown checks it for IMessageBox.
        /// </summary>
        public IModalControl ModalControl
        {
            get
            {
                int count = this.modalControls.Count;
                if (count > 0)
                {
                    return (IModalControl) this.modalControls[count - 1];
                }
                return null;
            }
        }
        #endregion

        #region Property accessors
        public CppDigitalInputPanel DigitalInputPanel
        {
            get
            {
                return digitalInputPanel;
            }
        }

        public CppTitlePanel TitlePanel
        {
            get
            {
                return titlePanel;
            }
        }
        public CppBottomPanel BottomPanel
        {
            get
            {
                return bottomPanel;
            }
        }
        public CppStatusPanel StatusPanel
        {
            get
            {
                return statusPanel;
            }
        }
        public CppBAResultStatusPanel BAResultStatusPanel
        {
            get
            {
                return baResultStatusPanel;
            }
            set
            {
                baResultStatusPanel = value;
            }
        }

        public CppStatusPanel SIResultStatusPanel
        {
            get
            {
                return siResultStatusPanel;
            }
            set
            {
                siResultStatusPanel = value;
            }
        }

        public CppSIStatePanel SIStatePanel
        {
            get
            {
                return mySIStatePanel;
            }
        }

        public CppNMTDataStatusStatusPanel NMTDataStatusStatusPanel
        {
            get
            {
                return nmtDataStatusStatusPanel;
            }
            set
            {
                nmtDataStatusStatusPanel = value;
            }
        }
        public CppLoadPanel LoadPage
        {
            get
            {
                return loadPage;
            }
        }
        public CppButton StartUpPage1
        {
            get
            {
                return startUpPanel1;
            }
        }
        public CppButton StartUpPage2
        {
            get
            {
                return startUpPanel2;
            }
        }
        public CppLabel PerformanceLabel
        {
            get
            {
                return performanceLabel;
            }
        }

        //for Viewer
        public CppViewTabPanel ViewTabPanel
        {
            get
            {
                return viewTabPanel;
            }
        }

        public CppKeyboardPanel KeyBoardPanel
        {
            get
            {
                return keyBoardPanel;
            }
        }
        #endregion

        #region Message box

        /// <summary>
        /// These three methods forward to displayManager without a null check, unlike the load
        /// steps.
        /// </summary>
        public void NewMessageBox(string text)
        {
            this.displayManager.NewMessageBox(text);
        }

        public virtual void ShowMessage(string messageText, PopUpButtons buttons, PopUpSeverity severity, EventHandler CancelClicked)
        {
            this.displayManager.InformUser(messageText, buttons, severity, CancelClicked);
        }

        public void ClearMessage()
	    {
            this.displayManager.ClearMessage();
        }        

		/// <summary>
		/// Searches the pool in order under the form's lock and returns the first box whose Reserve
		/// succeeds; with box 0 reserved and box 1 free, for example, it returns box 1. It throws
		/// IndexOutOfRangeException when all three boxes are reserved.
		/// </summary>
		public IDisplayMessage GetMessageBox()
		{
			MessageBoxClass theMsgBox = null;
			int i;
			lock(this)
			{
				// The loop also stops as soon as one box has been reserved, so only one box is
				// taken per call.
				for (i=0; i < msgBoxDepth && theMsgBox == null; i++)
				{
					theMsgBox = MessageBoxes[i];
					if (!theMsgBox.Reserve())
					{
						theMsgBox = null;
					}
				}
			}
			if (theMsgBox != null)
			{
				return theMsgBox;
			}
			else
			{
				throw new IndexOutOfRangeException("Get Msg. Box: All in use.");
			}
		}

        /// <summary>
        /// There is only one check box, so this throws whenever its Reserve fails.
        /// </summary>
        public IDisplayMessage GetChkMessageBox()
        {        
            MessageBoxClass theMsgBox = null;
			lock (this)
            {
				theMsgBox = this.ChkMsgBox;
				if (!theMsgBox.Reserve())
				{
					theMsgBox = null;
				}
            }
            if (theMsgBox != null)
            {
                return theMsgBox;
            }
            else
            {
                throw new IndexOutOfRangeException("Get Msg. Box: All in use.");
            }

        }

        /// <summary>
        /// The callback is set only after a successful Reserve, and a null callback leaves
        /// AnswerCallBack as it is.
        /// </summary>
        public IDisplayMessage GetChkMessageBox(MessageBoxClass.OnAnswered onAnswered)
        {
			MessageBoxClass theMsgBox = null;
			lock (this)
            {
				theMsgBox = this.ChkMsgBox;
				if(theMsgBox.Reserve())
				{
					if (onAnswered != null)
					{
						theMsgBox.AnswerCallBack = onAnswered;
					}
				}
				else
				{
					theMsgBox = null;
				}
            }
            if (theMsgBox != null)
            {
                return theMsgBox;
            }
            else
            {
                throw new IndexOutOfRangeException("Get Msg. Box: All in use.");
            }
        }


        /// <summary>
        /// Same single-box pattern, applied to the processing-indicator box.
        /// </summary>
        public IDisplayMessage GetProcIndicatorMessageBox()
        {        
            MessageBoxClass theMsgBox = null;
			lock(this)
            {
				theMsgBox = this.ProcIndicatorMsgBox;
				if (!theMsgBox.Reserve())
				{
					theMsgBox = null;
				}
            }
            if (theMsgBox != null)
            {
                return theMsgBox;
            }
            else
            {
                throw new IndexOutOfRangeException("Get Msg. Box: All in use.");
            }
        }

        /// <summary>
        /// Same single-box pattern for the setup box, but it sets ChkBoxAnswerCallBack instead of
        /// AnswerCallBack.
        /// </summary>
        public IDisplayMessage GetSetupMessageBox(MessageBoxClass.OnChkBoxAnswered onAnswered)
        {
			MessageBoxClass theMsgBox = null;
			lock (this)
            {
				theMsgBox = this.SetupMsgBox;
				if(theMsgBox.Reserve())
				{
					if (onAnswered != null)
					{
						theMsgBox.ChkBoxAnswerCallBack = onAnswered;
					}
				}
				else
				{
					theMsgBox = null;
				}
            }
            if (theMsgBox != null)
            {
                return theMsgBox;
            }
            else
            {
                throw new IndexOutOfRangeException("Get Msg. Box: All in use.");
            }
        }

        /// <summary>
        /// Same pool search as GetMessageBox(), and it also installs a non-null callback on the
        /// reserved box; it returns the concrete MessageBoxClass.
        /// </summary>
        public MessageBoxClass GetMessageBox(MessageBoxClass.OnAnswered onAnswered)
        {
			MessageBoxClass theMsgBox = null;
			int i;
			lock (this)
            {
				for (i=0; i < msgBoxDepth && theMsgBox == null; i++)
				{
					theMsgBox = MessageBoxes[i];
					if(theMsgBox.Reserve())
					{
						if (onAnswered != null)
						{
							theMsgBox.AnswerCallBack = onAnswered;
						}
					}
					else
					{
						theMsgBox = null;
					}
				}
            }
			if (theMsgBox != null)
			{
				return theMsgBox;
			}
			else
			{
				throw new IndexOutOfRangeException("Get Msg. Box: All in use.");
			}
        }

        /// <summary>
        /// Tries the playback box first when minimize is true. If that box cannot be reserved, or
        /// minimize is false, a pool box is used instead, so a caller asking for a minimizable box
        /// may get one without a minimized form.
        /// </summary>
        public MessageBoxClass GetMessageBox(MessageBoxClass.OnAnswered onAnswered, bool minimize)
        {
            // && short-circuits, so Reserve is never called on the playback box when minimize is
            // false.
            if (minimize && this.PlayBackMsg.Reserve())
            {
                if (onAnswered != null)
                {
                    this.PlayBackMsg.AnswerCallBack = onAnswered;
                }
                return this.PlayBackMsg;
            }
            else 
            {
                return this.GetMessageBox(onAnswered);
            }
        }

        /// <summary>
        /// Removes the pool boxes under the form's lock, then detaches and disposes the playback
        /// box's minimized control, removes the playback box, and finally removes the general
        /// pop-up.
        /// </summary>
        public void RemoveMessageBoxes()
        {
		    lock(this){
			    for (int i=0; i < msgBoxDepth; i++)
			    {
				    MessageBoxes[i].Remove();
			    }
		    }

            // The minimized control is taken out of the main panel before it is disposed.
            CppPopUpMinimized theMsgBox = this.PlayBackMsg.MinimizedInstance;
            this.mainPanel.CppControls.Remove(theMsgBox);
            theMsgBox.Dispose();
            this.PlayBackMsg.Remove();

            PopupMessage.Remove();
        }

		public ApplicationController ApplicationController
		{
			get
			{
				return this.applicationController;
			}
			set
			{
				this.applicationController = value;
			}
		}
        #endregion

        #region Properties
        public IParameter ActiveFFTValueLabel
        {
            get
            {
                return this.activeFFTValueLabel;
            }
            set
            {
                this.activeFFTValueLabel = value;
            }
        }

        public bool IsViewerOpen
        {
            get
            {
                return this.isViewerOpen;
            }
            set
            {
                this.isViewerOpen = value;
            }
        }

        /// <summary>
        /// Exposes the running progress timer itself, not a copy of its settings.
        /// </summary>
        public Timer ProgressTimer
        {
            get
            {
                return this.progressTimer;
            }
        }

        public CppButton ProgressIndicator
        {
            get
            {
                return this.progressIndicator;
            }
        }
        public CommandDispatcher Dispatcher
        {
            get
            {
                return this.dispatcher;
            }
        }
        public CommandDispatcher ViewerCommandDispatcher
        {
            get
            {
                return this.viewerCommandDispatcher;
            }
            set
            {
                this.viewerCommandDispatcher = value;
            }
        }
        public CppLoginPanel LoginPanel
        {
            get
            {
                return this.loginPanel;
            }
        }
        public CppPanel MainPanel
        {
            get
            {
                return this.mainPanel;
            }
        }

        public CppNumberInputPanel NumberInputPanel
        {
            get
            {
                return this.numberInputPanel;
            }
        }

        public CppGainInputPanel GainInputPanel
        {
            get
            {
                return this.gainInputPanel;
            }
        }

        /// <summary>
        /// Exposes the array itself, index-matched with DropDownLists.
        /// </summary>
        public ActiveElementManager[] DropDownActiveElementManager
        {
            get
            {
                return this.dropDownActiveElementManager;
            }
        }

        public TimeInputPanelActiveElementManager DigitInputPanelActiveElementManager
        {
            get
            {
                return this.timeInputPanelActiveElementManager;
            }
        }

        public ActiveElementManager KeyBoardInputPanelActiveElementManager
        {
            get
            {
                return this.keyBoardInputPanelActiveElementManager;
            }
        }

        public ActiveElementManager LoginPanelActiveElementManager
        {
            get
            {
                return this.loginPanelActiveElementManager;
            }
        }

        public ActiveElementManager NumberInputActiveElementManager
        {
            get
            {
                return this.numberInputPanelActiveElementManager;
            }
        }

        public ActiveElementManager GainInputActiveElementManager
        {
            get
            {
                return this.gainInputPanelActiveElementManager;
            }
        }

        public ClipBoard ClipBoard
        {
            get
            {
                return this.clipBoard;
            }
        }

        /// <summary>
        /// Accepts -1 or an index into DropDownLists; 3 is stored, but 4 or -2 throws
        /// InvalidOperationException.
        /// </summary>
        public int ActiveDropDown
        {
            get
            {
                return this.activeDropDown;
            }
            set
            {
                if (value >= dropDownDepth || value < -1)
                {
                    throw new InvalidOperationException("Dyn.Form: Invalid value");
                 }
                this.activeDropDown = value;

            }
        }

        //VA (Quick Save)
        public PreferencesParameterCollection PreferencesParameters
        {
            get
            {
                return this.preferenceParameters;
            }
        }

        //VA (Quick Save)
        public GUIParameterCollection GUIParameters
        {
            get
            {
                return this.guiParameters;
            }
        }

        /// <summary>
        /// Returns the container set through the setter when there is one, and otherwise the
        /// model's current container; setting null goes back to the model's container.
        /// </summary>
        public IPersistentDataAnnotationContainer SoundAnnotationsContainer
        {
            get
            {
                if (containerFromExplorerPage != null)
                {
                    return containerFromExplorerPage;
                }
                return this.model.CurrentAnnotationContainer;
            }
            set
            {
                this.containerFromExplorerPage = value;
            }
        }
        #endregion // Properties

        #region Control handling
        /// <summary>
        /// Resets the unlock sequence when Right or Enter did not follow within the timer's
        /// four-second interval.
        /// </summary>
        void unlockTimer_Tick(object sender, EventArgs e)
        {
            this.unlockSequence = 0;
        }

        /// <summary>
        /// Advances the image from 1 to 8 and wraps, so the tick after PROGRESS8 shows PROGRESS1.
        /// Any exception from setting the image name is ignored, so such a failure does not stop
        /// the timer.
        /// </summary>
        private void progressTimer_Tick(object sender, EventArgs e)
        {
            progressImage++;
            if (this.progressImage > 8)
            {
                this.progressImage = 1;
            }
            try
            {
                this.ProgressIndicator.ImageName =  "PROGRESS" + this.progressImage.ToString();
            }
            catch 
            {
            }
                       
        }

        /// <summary>
        /// Always returns 0.
        /// </summary>
        public int CpuInstantaneousLoad
        {
            get
            {
                return 0;
            }
        }
        #endregion
    }
}
