#region Using directives

using System;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using System.Text;
using System.Reflection;
using System.Collections;
using System.Configuration;
using System.Diagnostics;
using System.Drawing;

using PRIROLOR.Platform;
using PRIROLOR.Platform.Utility;
using PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading;
using PRIROLOR.Platform.Utility.DotNETExtensions.System.IO;
using PRIROLOR.Platform.Utility.Win32;
using PRIROLOR.BasicEnv.Storage;
using PRIROLOR.BasicEnv.Calculations;
using PRIROLOR.BasicEnv.Presentation;
using static PRIROLOR.BasicEnv.Presentation.CppDropDownList;
using PRIROLOR.BasicEnv.DebugTraces;
using Thread = PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread;
using File = System.IO.File;

#endregion

namespace PRIROLOR.BasicEnv.Application
{
  public class ApplicationController : ParameterController, ILocalizable
  {
    #region Data Members

    private enum EExpanded { none, menu, contrast, affix, unit, timesuffix };
    private EExpanded expanded = EExpanded.none;

    private struct ChangeTemplateCallbackArgument
    {
      public StartPageEnum startPage;
      public PageEnterArgs e;
      public IPersistentDataTemplate template;
    }

    private CDateTimeFormat dateTimeFormat = null;
    private StyleManager styleManager;
    private ArrayList templatePaths = new ArrayList();
    private ArrayList templateTitles = new ArrayList();
    private ArrayList taskList = new ArrayList();

    private StatusPanelController statusPanelController;
    private PerformanceIndicatorController performanceIndicatorController;
    private CalibrationHistoryPageController calibrationHistoryPageController;
    private PreferencesPageController preferencesPageController;
    private ExplorerPageController explorerPageController;
    private PageController resultPageController;
    private NMTDataStatusPageController nmtDataStatusPageController;
    private UpgradePageController upgradePageController;
    private NMTServicePageController nmtServicePageController;
    private AnnotationPageController annotationPageController;
    private TransducersPageController transducersPageController;
    private NotesPageController notesPageController;
    private CameraPageController cameraPageController;
    private ViewerPageController viewerPageController;
    private HelpPageController helpPageController;
    private TemplatePageController templatePageController;
    private TablePageController tablePageController;
    private TimersPageController timersPageController;
    private MetaDataEditPageController metadataEditPageController;
    private string title;
    private string localTitle;
    private bool fixedTitle;
    private string version = "4.0";
    private string parsedVersion;
    private int currentTemplateIndex = -1;
    private bool multiUser;
    private PageEnterArgs invokeChangeTemplateArgs = null;
    private IPersistentDataTemplate invokeChangeTemplate = null;
    private StartPageEnum invokeChangeTemplateStartPage;
    private IStorageFile invokeUiFile = null;
    private string invExcTxt = null;
    private DropDownContents menuDropdownContents = new DropDownContents();
    private IParameter contrastParameter = null; //< System wide parameter for changing contrast.
    private int contrastCount = 0;
    private DropDownContents contrastDropdownContents = new DropDownContents();
    private BatteryMonitor.BatteryStatus batteryStatus; //< Battery state parameter for blink management
    private bool safeMode = false; //< Status of safeMode
    private bool templateModelConnected; //< Status of Connects
    private ArrayList taskListNames = new ArrayList();
    private TaskController activeTask; //< Activ task controller
    // Manual Notification
    private ManualNotification testNotification = null;
    private IParameter ManualNotificationParameter = ParameterFactory.CreateScalarParameter(Tags.ManualNotification, ParameterDataType.Boolean, false);

    #endregion


    #region Methods

    #region Constructor and Destructor

    public ApplicationController(IModel model, DynamicForm form)
      : base(model, form, form)
    {
      // Set event handlers
      form.TitlePanel.ReturnButton.Click += new EventHandler(ReturnButton_Click);
      form.TitlePanel.TitleLabel.Click += new EventHandler(titlePanel_Click);
      form.BottomPanel.ContrastButton.Click += new EventHandler(ContrastButton_Click);
      form.BottomPanel.BatteryButton.Click += new EventHandler(BatteryButton_Click);
      form.BottomPanel.HelpButton.Click += new EventHandler(HelpButton_Click);
      form.BottomPanel.MenuButton.Click += new EventHandler(MenuButton_Click);
      form.BottomPanel.TimeLabel.Click += new EventHandler(TimeLabel_Click);
      form.BottomPanel.TimePanel.Click += new EventHandler(TimePanel_Click);
      form.DigitalInputPanel.TimeSuffix.Click += new EventHandler(TimeSuffix_Click);
      form.NumberInputPanel.AffixLabel.Click += new EventHandler(AffixLabel_Click);

      form.TitlePanel.ReturnButton.PreferedActive = true;

      batteryStatus = BatteryMonitor.BatteryStatus.Unknown;
      styleManager = new StyleManager(form.CppControls, model.Localization.GetFont(""));
      dateTimeFormat = form.PreferencesParameters.DateTimeFormat;

      model.PersistentData.Changed += new PersistentDataChangedEventHandler(PersistentData_Changed);

      testNotification = new ManualNotification(model, ManualNotificationParameter);

      using (Microsoft.Win32.RegistryKey regKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Drivers\Battery", true))
      {
        if (regKey != null)
        {
          int loggingValue = ConfigurationManager.AppSettings["BatteryLogging"] != null &&
            ConfigurationManager.AppSettings["BatteryLogging"].ToLower() == "yes" ? 1 : 0;
          int currentValue = (int)regKey.GetValue("LoggingEnabled");
          if (currentValue != loggingValue)
          {
            regKey.SetValue("LoggingEnabled", loggingValue);
            regKey.Flush();
            IntPtr eventHandle = Synchronisation.CreateEvent(null, 0, 0, @"LoggingEnabledRefresh");
            Synchronisation.SetEvent(eventHandle);
            Handles.CloseHandle(eventHandle);
          }
        }
      }

      if (ConfigurationManager.AppSettings["PerformanceMonitor"] != null
      && ConfigurationManager.AppSettings["PerformanceMonitor"].ToLower() == "yes")
      {
        performanceIndicatorController = new PerformanceIndicatorController(model, form.PerformanceLabel, form);
      }
    }

    #endregion // Constructor and Destructor

    private void BAFunction_AfterChange(object sender, ParameterEventArgs args)
    {
      IParameter parameter = sender as IParameter;
      if (parameter == null) return;

      if (args.Part == ParameterChange.Value || args.Part == ParameterChange.DefaultValue)
      {
        if (taskList.Count == 0) return;
        BACalculation.SuppFunc suppFunc = (parameter.Undefined) ? (BACalculation.SuppFunc)parameter.DefaultValue
          : (BACalculation.SuppFunc)parameter.Value;
        TaskController tc = null;
        switch (suppFunc)
        {
        case BACalculation.SuppFunc.L1:
        case BACalculation.SuppFunc.L2:
        case BACalculation.SuppFunc.B2:
        case BACalculation.SuppFunc.L1andL2:
          tc = (TaskController)taskList[taskListNames.IndexOf(StdTaskNames.BALevel)];
          break;
        case BACalculation.SuppFunc.T2:
          tc = (TaskController)taskList[taskListNames.IndexOf(StdTaskNames.BAReverberation)];
          break;
        default:
          throw new ArgumentOutOfRangeException("Task not supported.");
        }

        if (tc.Name != activeTask.Name &&
          ((ModelMode)model.SystemParameters[Tags.ModelMode].Value) != ModelMode.Pulse)
        {
          activeTask = tc;
          statusPanelController.Disconnect();
          statusPanelController.ActivateStatusPanel(activeTask.StatusPanelType);
          statusPanelController.Connect();

          PageEnterArgs args1 = PageEnterArgs.Empty;
          args1.ExitPreviousPage = true;
          args1.ReplaceMeasurementPage = true;
          tc.EnterMeasurementPage(args1);
        }
      }
    }

    private void SITask_AfterChange(object sender, ParameterEventArgs args)
    {
      IParameter parameter = sender as IParameter;
      if (parameter == null) return;

      if (args.Part == ParameterChange.Value || args.Part == ParameterChange.DefaultValue)
      {
        if (taskList.Count == 0) return;
        SITask siTask = (SITask)parameter.Value;
        string taskName = siTask.ToString();
        TaskController tc = null;
        try
        {
          tc = (TaskController)taskList[taskListNames.IndexOf(taskName)];
        }
        catch
        {
          bool found = false;
          for (int index = 0; index < taskList.Count; index++)
          {
            tc = (TaskController)taskList[index];
            taskName = tc.Name;
            if (taskName == StdTaskNames.SI)
            {
              tc.measurementPageController.RemoveViewController(StdViewNames.Compass);
              string newName = SITask.SP.ToString();
              tc.Name = newName;
              tc.TaskLocalName = newName;
              tc.StatusPanelType = StdTaskNames.SI;
              Controller.ChangeTaskName(StdTaskNames.SI, newName);
              taskListNames[taskListNames.IndexOf(taskName)] = tc.Name;

              if (activeTask != null)
              {
                activeTask.ExitMeasurementPage();
              }

              // Add the Live without Compass
              BKXmlTextReader readIT = GetXmlReader(TVtask());
              readIT.Read();
              PageEnterArgs argsIT = new PageEnterArgs();
              argsIT.ExitPreviousPage = true;
              activeTask = new TaskController(model, form, this.title, (this.fixedTitle) ? null : this.localTitle, readIT);
              taskList.Add(activeTask);
              taskListNames.Add(activeTask.Name);

              if (activeTask != null)
              {
                activeTask.ExitMeasurementPage();
              }

              // Add the Compass
              BKXmlTextReader readCP = GetXmlReader(CPtask());
              readCP.Read();
              PageEnterArgs argsCP = new PageEnterArgs();
              argsCP.ExitPreviousPage = true;
              activeTask = new TaskController(model, form, this.title, (this.fixedTitle) ? null : this.localTitle, readCP);
              activeTask.InternalTask = false;
              taskList.Add(activeTask);
              taskListNames.Add(activeTask.Name);

              found = true;
              break;
            }
          }

          if (found)
          {
            StyleManager.theManager.UpdateStyle(form.CppControls);
          }
          else
          {
            throw new ArgumentOutOfRangeException("Task not supported: " + taskName);
          }
        }

        if (tc.Name != activeTask.Name && 
          ((ModelMode)model.SystemParameters[Tags.ModelMode].Value) != ModelMode.Pulse)
        {
          activeTask = tc;
          statusPanelController.Disconnect();
          statusPanelController.ActivateStatusPanel(activeTask.StatusPanelType);
          statusPanelController.Connect();

          switch (siTask)
          {
          case SITask.SP:
            form.StatusPanel.ShowLineThree(true);
            break;
          case SITask.CP:
            form.StatusPanel.ShowLineThree(false);
            break;
          case SITask.TV:
            form.StatusPanel.ShowLineThree(false);
            break;
          default:
            form.StatusPanel.ShowLineThree(true);
            break;
          }

          PageEnterArgs args1 = PageEnterArgs.Empty;
          args1.ExitPreviousPage = true;
          args1.ReplaceMeasurementPage = true;
          tc.EnterMeasurementPage(args1);
        }
      }
    }


    internal void ReConnect(int noOfLabels)
    {
      Disconnect();

      int count = 6;
      this.parameterNames = new string[count];
      this.parameters = new IParameter[count];

      this.parameterNames[0] = Tags.BatteryStatus;
      this.parameterNames[1] = Tags.MultiUser;
      this.parameterNames[2] = Tags.TemplateDirty;
      this.parameterNames[3] = Tags.LocalDateTime;
      this.parameterNames[4] = Tags.Notification;
      this.parameterNames[5] = Tags.UILanguage;

      if (noOfLabels >= 0)
      {
        form.TitlePanel.StdTaskLabelsInUse = noOfLabels;
      }
      Connect();
    }

    internal void SpecialConnections(bool connect)
    {
      IParameter parameter;
      const bool Connect = true;

      if (connect == !Connect)
      {
        parameter = this.GetParameter(Tags.BAFunction);
        if (parameter != null)
        {
          parameter.AfterChange -= BAFunction_AfterChange;
        }

        parameter = this.GetParameter(Tags.SITask);
        if (parameter != null)
        {
          parameter.AfterChange -= SITask_AfterChange;
        }
      }
      else if (connect == Connect)
      {
        parameter = this.model.SetupParameters[Tags.BAFunction];
        if (parameter != null)
        {
          parameter.AfterChange += BAFunction_AfterChange;
          BAFunction_AfterChange(parameter, new ParameterEventArgs(ParameterChange.Value));
        }

        parameter = this.model.SetupParameters[Tags.SITask];
        if (parameter != null)
        {
          parameter.AfterChange += SITask_AfterChange;
        }
      }
    }

    public override void UpdateValue(int index)
    {
      IParameter par = parameters[index];
      if (par == null) return;
      BatteryMonitor.BatteryStatus status;
      string text, metaObjLocIDForException;

      try
      {
        switch (index)
        {
        case 0:
          status = (BatteryMonitor.BatteryStatus)par.Value;
          switch (status)
          {
          case BatteryMonitor.BatteryStatus.Full:
            form.BottomPanel.BatteryState = CppBottomPanel.BatteryStatus.Full;
            break;
          case BatteryMonitor.BatteryStatus.Low:
            form.BottomPanel.BatteryState = CppBottomPanel.BatteryStatus.Low;
            break;
          case BatteryMonitor.BatteryStatus.High:
            form.BottomPanel.BatteryState = CppBottomPanel.BatteryStatus.High;
            break;
          case BatteryMonitor.BatteryStatus.Charging:
            form.BottomPanel.BatteryState = CppBottomPanel.BatteryStatus.Charging;
            break;
          case BatteryMonitor.BatteryStatus.Critical:
            form.BottomPanel.BatteryState = CppBottomPanel.BatteryStatus.Critical;
            if (status != batteryStatus)
            {
              this.ShowMessageBox(model.Localization.GetString("GUI.Warning.BatteryLevelLow"), PopUpButtons.Ok, PopUpSeverity.Warning, null);
            }
            break;
          case BatteryMonitor.BatteryStatus.Unknown:
            form.BottomPanel.BatteryState = CppBottomPanel.BatteryStatus.Unknown;
            break;
          }
          batteryStatus = status;

          break;
        case 1:
          multiUser = par.ValueBoolean;
          if (model != null)
          {
            switch (model.InstrumentType)
            {
            case InstrumentTypes.Type2250Light:
            case InstrumentTypes.TypeUnknown:
              multiUser = false;
              break;
            default:
              break;
            }
          }

          InitializeMenu();
          break;
        case 2:
          form.TitlePanel.Dirty = par.ValueBoolean;
          break;
        case 3:
          if (!par.Undefined)
          {
            text = dateTimeFormat.FormatLocalTime(par.ValueDateTime, false);
            form.BottomPanel.TimeText = text;
            if (clockInputPanelActive)
            {
              form.DigitalInputPanel.SetClock(text);
            }
          }
          break;
        case 4:
          InitializeMenu();
          break;
        case 5:
          GetTemplates();
          break;
        }
      }
      catch
      {
        metaObjLocIDForException = "ApplCtrl." + Controller.UV + Controller.colon + par.Name;
        DebugPrint.Trace(metaObjLocIDForException, true);
        if (isDevelopmentBuild)
        {
          throw new InvalidOperationException(metaObjLocIDForException);
        }
      }
    }

    public void ChangeTemplate(IPersistentDataTemplate template)
    {
      int[] lget, days;
      string[] reqs, token;
      int days1;

      if (template == null)
      {
        throw new ArgumentNullException("ApplCtrl." + Controller.colon + "Template is null");
      }

	    activeTask = null;
      taskListNames.Clear();
      ChangeTemplate(PageEnterArgs.Empty, StartPageEnum.MeasurementPage, template);

      IPersistentDataResourceManagement resMan = model.PersistentData.ResourceManagement;
      int noPersLic = resMan.Count;
      int noTemplLic = model.TemplateModel.RequiredLicense.Length;
      lget = new int[noTemplLic];
      days = new int[noTemplLic];
      reqs = new string[noTemplLic];

      for (int inx1 = 0; inx1 < noTemplLic; ++inx1)
      {
        string tmpReq = model.TemplateModel.RequiredLicense[inx1];
        if (tmpReq.IndexOf('|') < 0)
        {
          bool found = false;
          int days2 = 0;
          days[inx1] = 0;
          for (int inx2 = 0; inx2 < noPersLic && !found; ++inx2)
          {
            if (resMan[inx2].Feature.Substring(0, 6) == tmpReq)
            {
              lget[inx1] = inx2;
              if (resMan[inx2].Permanent)
              {
                found = true;
                days[inx1] = Int32.MaxValue;
                reqs[inx1] = resMan[inx2].Requirement;
              }
              else
              {
                days2 = new TimeSpan(resMan[inx2].ExpireDate.Ticks - DateTime.Now.Ticks).Days;
                if (days2 > days[inx1])
                {
                  days[inx1] = days2;
                  // take the requirements from the one that expires furthest into the future
                  reqs[inx1] = resMan[inx2].Requirement;
                }
              }
            }
          }
        }
        else
        {
          // Parse and go through or'ed options.
          token = tmpReq.Split(new char[] { '|' });
          bool found = false;
          days1 = 0;
          days[inx1] = 0;
          for (int inx3 = 0; inx3 < token.Length && !found; ++inx3)
          {
            for (int inx4 = 0; inx4 < noPersLic && !found; ++inx4)
            {
              if (resMan[inx4].Feature.Substring(0, 6) == token[inx3])
              {
                lget[inx1] = inx4;

                if (resMan[inx4].Permanent)
                {
                  found = true;
                  days[inx1] = Int32.MaxValue;
                  reqs[inx1] = resMan[inx4].Requirement;
                }
                else
                {
                  days1 = new TimeSpan(resMan[inx4].ExpireDate.Ticks - DateTime.Now.Ticks).Days;
                  if (days1 > days[inx1])
                  {
                    days[inx1] = days1;
                    // take the requirements from the one that expires furthest into the future
                    reqs[inx1] = resMan[inx4].Requirement;
                  }
                }
              }
            }
          }
        }
      }

      // will display a message box each time a project is changed in case of expired licenses
      if (((ModelMode)model.SystemParameters[Tags.ModelMode].Value) != ModelMode.Pulse)
      {
        for (int i = 0; i < noTemplLic; ++i)
        {
          try
          {
            if (days[i] <= 0)
            {
              this.ShowMessageBox(
                model.Localization.GetString("GUI.General.LicenseIsExpired1") +
                " " +
                model.TemplateModel.RequiredLicense[i] +
                model.Localization.GetString("GUI.General.LicenseIsExpired2")
                , PopUpButtons.Ok, PopUpSeverity.Error, null);
            }
            else if (days[i] <= 14)
            {
              this.ShowMessageBox(
                model.Localization.GetString("GUI.General.LicenseWillExpire1") +
                " " +
                model.TemplateModel.RequiredLicense[i] +
                " " +
                model.Localization.GetString("GUI.General.LicenseWillExpire2") +
                " " +
                days[i].ToString() +
                " " +
                model.Localization.GetString("GUI.General.LicenseWillExpire3")
                , PopUpButtons.Ok, PopUpSeverity.Error, null);
            }
            else if (reqs[i] != "" && !resMan.Valid(reqs[i], 0))
            {
              this.ShowMessageBox(
                model.Localization.GetString("GUI.General.LicenseIsExpired1") +
                " " +
                model.TemplateModel.RequiredLicense[i] +
                model.Localization.GetString("GUI.General.LicenseIsExpired2")
                , PopUpButtons.Ok, PopUpSeverity.Error, null);
            }
          }
          catch (IndexOutOfRangeException dibex)
          {
            if (dibex.Message != "GetMessageBox: All messageboxes in use.")
            {
              DebugPrint.Trace("ApplCtrl.1" + Controller.colon + dibex.Message);
              throw dibex;
            }
          }
        }
      }
    }
    private void ChangeTemplate(PageEnterArgs e, StartPageEnum startPage, IPersistentDataTemplate template)
    {
      SetSafeMode(false);
      Thread.Sleep(500);
      for (int i = ActiveElementManager.managers.Count, j = 0; j < i; ++j)
      {
        ((ActiveElementManager)ActiveElementManager.managers[ActiveElementManager.managers.Count - 1]).Stop();
      }

      invokeChangeTemplateArgs = e;
      invokeChangeTemplate = template;
      invokeChangeTemplateStartPage = startPage;
      invokeUiFile = template.UI;


      try
      {
        form.Invoke(new EventHandler(InvokeChangeUI));
      }
      catch (Exception ex)
      {
        if (invExcTxt != null)
        {
          DebugPrint.Trace("ApplCtrl.2" + Controller.colon + invExcTxt);
          throw new InvalidOperationException(invExcTxt, ex);
        }
        throw;
      }
      invokeChangeTemplateArgs = null;
      invokeChangeTemplate = null;
      invokeUiFile = null;

      form.DynamicContentLoaded();
    }
    
    public void ChangeTemplateViewerPageMode(IPersistentDataTemplate template, IPersistentDataProject viewerProject)
    {
      ViewerPageEnterArgs args = new ViewerPageEnterArgs();
      args.OpenProject = model.CurrentProject;
      args.ViewerProject = viewerProject;
      args.SinglePageMode = true;
      ChangeTemplateCallbackArgument callbackArg;
      callbackArg.e = args;
      callbackArg.template = template;
      callbackArg.startPage = StartPageEnum.ViewerPage;
      form.Dispatcher.PutCallback(new CommandDispatcher.CallbackDelegate(ChangeTemplateCallback), callbackArg);
    }

    public void ChangeTemplateSetupPageMode(IPersistentDataTemplate template)
    {
      PageEnterArgs args = new PageEnterArgs();
      args.SinglePageMode = true;
      ChangeTemplateCallbackArgument callbackArg;
      callbackArg.e = args;
      callbackArg.template = template;
      callbackArg.startPage = StartPageEnum.SetupPage;
      form.Dispatcher.PutCallback(new CommandDispatcher.CallbackDelegate(ChangeTemplateCallback), callbackArg);
    }

    private void ChangeTemplateCallback(object arg)
    {
      ChangeTemplateCallbackArgument args = (ChangeTemplateCallbackArgument)arg;
      ChangeTemplate(args.e, args.startPage, args.template);
    }

    public void SetSafeMode(bool on)
    {
      safeMode = on;
      if (explorerPageController != null)
        explorerPageController.SafeMode = on;
    }

    public void ChangeTemplateSafeMode()
    {
      UnloadGUI();
      form.HideSplashScreen();
      try
      {
        GetTemplates();
      }
      catch { }
      this.InitializeMenu();
      try
      {
        form.Invoke(new EventHandler(InvokeChangeUISafeMode));
      }
      catch (Exception ex)
      {
        if (invExcTxt != null)
        {
          DebugPrint.Trace("ApplCtrl.3" + Controller.colon + invExcTxt);
          throw new InvalidOperationException(invExcTxt, ex);
        }
        throw;
      }

      form.DynamicContentLoaded();
    }

    void InvokeChangeUISafeMode(Object source, EventArgs eventArg)
    {
      invExcTxt = null;
      try
      {
        model.SystemParameters[Tags.TemplateDirty].SetValue(false);
        taskList.Add(new TaskController(model, form, model.Localization.GetString("GUI.SAFEMODE"), "GUI.SAFEMODE"));
        StyleManager.theManager.UpdateStyle(form.CppControls);
      }
      catch (Exception ex)
      {
        invExcTxt = DynamicForm.GetFullExceptionText(ex);
        throw;
      }
    }

    public void ChangeProject(IPersistentDataProject project)
    {
      if (safeMode) return;
      // An exception with an informative message should be thrown when a null project is provided.
      if (project == null)
      {
        throw new ArgumentNullException("project", 
          "ApplicationController.ChangeProject - a non-null project must be supplied");
      }

      this.invokeChangeTemplate = model.CurrentUser.GetTemplateFromPath(project.TemplatePath);
      this.invokeUiFile = project.UI;

      Thread.Sleep(500);
      for (int i = ActiveElementManager.managers.Count, j = 0; j < i; ++j)
      {
        ((ActiveElementManager)ActiveElementManager.managers[ActiveElementManager.managers.Count-1]).Stop();
      }

      invokeChangeTemplateArgs = PageEnterArgs.Empty;

      try
      {
	      activeTask = null;
        taskListNames.Clear();
        form.Invoke(new EventHandler(InvokeChangeUI)); 
      }
      catch (Exception ex)
      {
        if (invExcTxt != null)
        {
          DebugPrint.Trace("ApplCtrl.4" + Controller.colon + invExcTxt);
          throw new InvalidOperationException(invExcTxt, ex);
        }
        throw;
      }
      invokeChangeTemplateArgs = null;
      invokeChangeTemplate = null;
      invokeUiFile = null;
    }

    public virtual void UnloadProjectAndTemplate()
    {
      invokeChangeTemplateArgs = null;
      invokeChangeTemplate = null;

      try
      {
        form.Invoke(new EventHandler(UnloadGUI));
      }
      catch (Exception ex)
      {
        if (invExcTxt != null)
        {
          DebugPrint.Trace("ApplCtrl.5" + Controller.colon + invExcTxt);
          throw new InvalidOperationException(invExcTxt, ex);
        }
        throw;
      }

    }

    public void ConnectTemplateModelParameters()
    {
      if (!templateModelConnected)
      {
        if (statusPanelController != null)
        {
          statusPanelController.Connect();
        }

        if (calibrationHistoryPageController != null)
        {
          calibrationHistoryPageController.Connect();
        }

        if (preferencesPageController != null)
        {
          preferencesPageController.Connect();
        }

        if (explorerPageController != null)
        {
          explorerPageController.Connect();
        }

        if (annotationPageController != null)
        {
          annotationPageController.Connect();
        }

        if (transducersPageController != null)
        {
          transducersPageController.Connect();
        }

        if (notesPageController != null)
        {
          notesPageController.Connect();
        }

        if (model.InstrumentType == InstrumentTypes.Type2270 ||
            model.InstrumentType == InstrumentTypes.Type2250 ||
            model.InstrumentType == InstrumentTypes.TypeUnknown || 
            model.InstrumentType == InstrumentTypes.Type2250Light )
        {
          if (cameraPageController != null)
          {
            cameraPageController.Connect();
          }
        }

        if (templatePageController != null)
        {
          templatePageController.Connect();
        }

        if (tablePageController != null)
        {
          tablePageController.Connect();
        }

        if (timersPageController != null)
        {
          timersPageController.Connect();
        }

        for (int index = taskList.Count, idx=0; idx < index; ++idx)
        {
          ((TaskController)taskList[idx]).Connect();
        }
        templateModelConnected = true;
      }
    }

    public void DisconnectTemplateModelParameters()
    {
      if (templateModelConnected)
      {
        for (int index = taskList.Count, idx=0; idx < index; ++idx)
        {
          ((TaskController)taskList[idx]).Disconnect();
        }

        if (statusPanelController != null)
        {
          statusPanelController.Disconnect();
        }

        if (calibrationHistoryPageController != null)
        {
          calibrationHistoryPageController.Disconnect();
        }

        if (preferencesPageController != null)
        {
          preferencesPageController.Disconnect();
        }

        if (explorerPageController != null)
        {
          explorerPageController.Disconnect();
        }

        if (annotationPageController != null)
        {
          annotationPageController.Disconnect();
          annotationPageController.Dispose();
          annotationPageController = null;
        }

        if (transducersPageController != null)
        {
          transducersPageController.Disconnect();
          transducersPageController.Dispose();
          transducersPageController = null;
        }

        if (notesPageController != null)
        {
          notesPageController.Disconnect();
        }

        if (model.InstrumentType == InstrumentTypes.Type2270 ||
            model.InstrumentType == InstrumentTypes.Type2250 )
        {
          if (cameraPageController != null)
          {
            cameraPageController.Disconnect();
            cameraPageController.Dispose();
            cameraPageController = null;
          }
        }

        if (templatePageController != null)
        {
          templatePageController.Disconnect();
        }

        if (tablePageController != null)
        {
          tablePageController.Disconnect();
          tablePageController.Dispose();
          tablePageController = null;
        }

        if (timersPageController != null)
        {
          timersPageController.Disconnect();
        }

        this.templateModelConnected = false;
      }
    }

    protected override void Dispose(bool disposing)
    {
      if (!this.disposed)
      {
        try
        {
          // ensure that no other thread is using this ApplicationController object when it is disposing
          lock (this)
          {
            if (disposing)
            {
              SpecialConnections(false);
              if(contrastParameter != null)
              {
                this.model.Localization.RemoveAutoLocalization(contrastParameter, contrastParameter.Name);
              }
              model.PersistentData.Changed -= new PersistentDataChangedEventHandler(PersistentData_Changed);

              form.TitlePanel.ReturnButton.Click -= new EventHandler(ReturnButton_Click);
              form.TitlePanel.TitleLabel.Click -= new EventHandler(titlePanel_Click);

              form.BottomPanel.ContrastButton.Click -= new EventHandler(ContrastButton_Click);
              form.BottomPanel.BatteryButton.Click -= new EventHandler(BatteryButton_Click);
              form.BottomPanel.HelpButton.Click -= new EventHandler(HelpButton_Click);
              form.BottomPanel.MenuButton.Click -= new EventHandler(MenuButton_Click);
              form.BottomPanel.TimeLabel.Click -= new EventHandler(TimeLabel_Click);
              form.BottomPanel.TimePanel.Click -= new EventHandler(TimePanel_Click);

              form.DigitalInputPanel.TimeSuffix.Click -= new EventHandler(TimeSuffix_Click);
              form.NumberInputPanel.AffixLabel.Click -= new EventHandler(AffixLabel_Click);

              if (testNotification != null)
              {
                testNotification.Dispose();
                testNotification = null;
              }

              if (explorerPageController != null)
              {
                explorerPageController.Dispose();
                explorerPageController = null;
              }

              if (annotationPageController != null)
              {
                annotationPageController.Dispose();
                annotationPageController = null;
              }

              if (preferencesPageController != null)
              {
                preferencesPageController.Dispose();
                preferencesPageController = null;
              }

              if (transducersPageController != null)
              {
                transducersPageController.Dispose();
                transducersPageController = null;
              }

              if (notesPageController != null)
              {
                notesPageController.Dispose();
                notesPageController = null;
              }

              if (calibrationHistoryPageController != null)
              {
                calibrationHistoryPageController.Dispose();
                calibrationHistoryPageController = null;
              }

              if (viewerPageController != null)
              {
                viewerPageController.Dispose();
                viewerPageController = null;
              }

              if (helpPageController != null)
              {
                helpPageController.Dispose();
                helpPageController = null;
              }
              
              if (tablePageController != null)
              {
                tablePageController.Dispose();
                tablePageController = null;
              }

              if (templatePageController != null)
              {
                templatePageController.Dispose();
                templatePageController = null;
              }

              if (timersPageController != null)
              {
                timersPageController.Dispose();
                timersPageController = null;
              }

              if (upgradePageController != null)
              {
                upgradePageController.Dispose();
                upgradePageController = null;
              }

              if (nmtServicePageController != null)
              {
                nmtServicePageController.Dispose();
                nmtServicePageController = null;
              }

              if (metadataEditPageController != null)
              {
                metadataEditPageController.Dispose();
                metadataEditPageController = null;
              }

              UnloadGUI();

              if (performanceIndicatorController != null)
              {
                performanceIndicatorController.Dispose();
                performanceIndicatorController = null;
              }

              if (cameraPageController != null)
              {
                cameraPageController.Dispose();
                cameraPageController = null;
              }

              contrastParameter = null;
            }
          }
        }
        finally
        {
          base.Dispose(disposing);
        }
      }
    }

    #endregion // Methods

    #region Externalization Methods

    public override void BKXmlSerialize(XmlTextWriter xmlTextWriter)
    {
      xmlTextWriter.WriteStartElement(XmlTags.Application);

      xmlTextWriter.WriteStartElement(XmlTags.Version);
      xmlTextWriter.WriteString(version);
      xmlTextWriter.WriteEndElement();

      if (((TaskController)taskList[0]).LocalTitle == null)
      {
        xmlTextWriter.WriteStartElement(XmlTags.Title);
        xmlTextWriter.WriteString(((TaskController)taskList[0]).Title);
        xmlTextWriter.WriteEndElement();
      }
      if (LocalTitle != null)
      {
        xmlTextWriter.WriteStartElement(XmlTags.LocalTitle);
        xmlTextWriter.WriteString(LocalTitle);
        xmlTextWriter.WriteEndElement();
      }

      xmlTextWriter.WriteStartElement(XmlTags.PerformanceIndicator);
      xmlTextWriter.WriteStartElement(XmlTags.Active);
      xmlTextWriter.WriteString("Off");
      xmlTextWriter.WriteEndElement();
      xmlTextWriter.WriteEndElement();

      xmlTextWriter.WriteStartElement(XmlTags.Status);
      xmlTextWriter.WriteStartElement(XmlTags.Type);
      xmlTextWriter.WriteString(statusPanelController.Type);
      xmlTextWriter.WriteEndElement();
      xmlTextWriter.WriteEndElement();

      TaskController task;
      int index = this.taskList.Count;
      for (int idx = 0; idx < index; ++idx)
      {
        task = (TaskController)taskList[idx];
        if (task.InternalTask)
        {
          xmlTextWriter.WriteStartElement(XmlTags.InternalTask);
          xmlTextWriter.WriteStartElement(XmlTags.Type);
          xmlTextWriter.WriteString(task.TaskLocalName);
          xmlTextWriter.WriteEndElement();
          xmlTextWriter.WriteEndElement();
        }
        else
        {
          task.BKXmlSerialize(xmlTextWriter);
        }
      }

      xmlTextWriter.WriteEndElement();
    }

    protected override void ParseElement(BKXmlTextReader xmlReader)
    {
      const bool CPOn = true;
      bool addCompass;
      string taskTypeStr;
      string internalNode;
      BKXmlTextReader task;

      string tagName = xmlReader.Name;
      switch (tagName)
      {
      case XmlTags.Task:
        if (activeTask != null)
        {
          activeTask.ExitMeasurementPage();
        }
        activeTask = new TaskController(model, form, this.title, (this.fixedTitle) ? null : this.localTitle, xmlReader,
          invokeChangeTemplateArgs, invokeChangeTemplateStartPage);
        taskList.Add(activeTask);
        taskListNames.Add(activeTask.Name);
        break;
      case XmlTags.InternalTask:
        addCompass = false;
        xmlReader.Read();
        internalNode = ParseNode(xmlReader);
        if (activeTask != null)
        {
          activeTask.ExitMeasurementPage();
        }
        task = null;
        switch (internalNode)
        {
        case StdTaskNames.TV:
          task = GetXmlReader(TVtask());
          break;
        case StdTaskNames.CP:
          task = GetXmlReader(CPtask());
          addCompass = CPOn;
          break;
        }
        task.Read();
        activeTask = new TaskController(model, form, this.title, (this.fixedTitle) ? null : this.localTitle, task);
        if (addCompass)
        {
          activeTask.InternalTask = false;
        }
        taskList.Add(activeTask);
        taskListNames.Add(activeTask.Name);
        break;
      case XmlTags.Status:
        xmlReader.Read();
        taskTypeStr = ParseNode(xmlReader);
        switch (taskTypeStr)
        {
        case StdStatusLineNames.BasicMeasurement:
          statusPanelController = new StatusPanelController(model, form.StatusPanel, form, xmlReader, taskTypeStr);
          break;
        case StdStatusLineNames.BasicLogging:
          statusPanelController = new LoggingStatusPanelController(model, form.StatusPanel, form, xmlReader, taskTypeStr);
          break;
        case StdStatusLineNames.BasicReverberationTime:
          statusPanelController = new RTStatusPanelController(model, form.StatusPanel, form, xmlReader, taskTypeStr);
          break;
        case StdStatusLineNames.BasicBuildingAcoustics:
          statusPanelController = new BAStatusPanelController(model, form.StatusPanel, form, xmlReader, taskTypeStr);
          break;
        case StdStatusLineNames.DualChBuildingAcoustics:
          statusPanelController = new BAStatusPanelController(model, form.StatusPanel, form, xmlReader, taskTypeStr);
          break;
        case StdStatusLineNames.BasicFFT:
          statusPanelController = new FFTStatusPanelController(model, form.StatusPanel, form, xmlReader, taskTypeStr);
          break;
        case StdStatusLineNames.NMT:
          statusPanelController = new NMTStatusPanelController(model, form.StatusPanel, form, xmlReader, taskTypeStr);
          break;
        case StdStatusLineNames.SI:
          statusPanelController = new SIStatusPanelController(model, form.StatusPanel, form, xmlReader, taskTypeStr);
          break;
        }

        DiscardTag(xmlReader, tagName);
        break;
      case XmlTags.Version:
        xmlReader.Read();
        parsedVersion = xmlReader.Value;
        break;
      case XmlTags.LocalTitle:
        xmlReader.Read();
        LocalTitle = xmlReader.Value;
        break;
      case XmlTags.Title:
        xmlReader.Read();
        title = xmlReader.Value;
        fixedTitle = true;
        break;
      case XmlTags.Application:
        break;
      default:
        DiscardTag(xmlReader, tagName);
        break;
      }
    }

    #endregion // Externalization Methods

    #region Auxiliary Methods

    string TVtask()
    {
      return @"
              <Task>
                <ParameterGroups>no</ParameterGroups>
                <LocalName>TV</LocalName>
                <Status>
                  <TaskStatusType>SI</TaskStatusType>
                </Status>
                <ParameterGroup>
                  <Name>Normal Display Parameters</Name>
                  <Parameter>IntensityLZeq</Parameter>
                  <Parameter>PressureLZeq</Parameter>
                  <Parameter>StartDateTime</Parameter>
                  <Parameter>IntensityZInst</Parameter>
                  <Parameter>PressureZInst</Parameter>
                </ParameterGroup>
                <ParameterGroup>
                  <LocalName>GUI.ParameterGroups.SIAvg</LocalName>
                  <Parameter>IntensityLZeq</Parameter>
                  <Parameter>PressureLZeq</Parameter>
                  <Parameter>IntensityLAeq</Parameter>
                  <Parameter>PressureLAeq</Parameter>
                </ParameterGroup>
                <ParameterGroup>
                  <LocalName>GUI.ParameterGroups.SIInstantaneous</LocalName>
                  <Parameter>IntensityZInst</Parameter>
                  <Parameter>PressureZInst</Parameter>
                  <Parameter>IntensityAInst</Parameter>
                  <Parameter>PressureAInst</Parameter>
                </ParameterGroup>
                <ParameterGroup>
                  <LocalName>GUI.ParameterGroups.HouseKeeping</LocalName>
                  <Parameter>StartDateTime</Parameter>
                  <Parameter>StopDateTime</Parameter>
                  <Parameter>OLpct</Parameter>
                </ParameterGroup>
                <ParameterGroup>
                  <Name>TVGroup</Name>
                  <Parameter>IntensityCPBZInst100ms</Parameter>
                  <Parameter>PressureCPBZInst100ms</Parameter>
                  <Parameter>IntensityCPBLZeq</Parameter>
                  <Parameter>PressureCPBLZeq</Parameter>
                  <Parameter>TemporalVariabilityCPB</Parameter>
                  <Parameter>TemporalVariabilityLimitCPB</Parameter>
                </ParameterGroup>
                <ParameterSelection>
                  <Selectable>Normal Display Parameters</Selectable>
                  <Selection>GUI.ParameterGroups.SIAvg</Selection>
                  <Selection>GUI.ParameterGroups.SIInstantaneous</Selection>
                  <Selection>GUI.ParameterGroups.HouseKeeping</Selection>
                </ParameterSelection>
                <Measurement>
                  <View>
                    <LocalName>GUI.SI.TemporalView</LocalName>
                    <LocalHelp>Help2270.SITempVariability</LocalHelp>
                    <TVSpectrum>
                      <Location>0,3</Location>
                      <Range>-30,130</Range>
                      <TVGraph>
                        <Parameter>IntensityCPBZInst100ms</Parameter>
                        <ParameterGroup>TVGroup</ParameterGroup>
                      </TVGraph>
                      <TVGraph>
                        <Parameter>PressureCPBZInst100ms</Parameter>
                        <ParameterGroup>TVGroup</ParameterGroup>
                      </TVGraph>
                    </TVSpectrum>
                    <SetupPanel>
                      <Location>0,11</Location>
                      <Size>Normal</Size>
                      <Parameter>TVShortAvgTime</Parameter>
                    </SetupPanel>
                    <ValuePanel>
                      <Location>0,13</Location>
                      <Size>Normal</Size>
                      <Parameter>IntensityLZeq</Parameter>
                      <ParameterGroup>Normal Display Parameters</ParameterGroup>
                    </ValuePanel>
                    <ValuePanel>
                      <Location>0,14</Location>
                      <Size>Normal</Size>
                      <Parameter>StartDateTime</Parameter>
                      <ParameterGroup>Normal Display Parameters</ParameterGroup>
                    </ValuePanel>
                  </View>
                </Measurement>
              </Task>
            ";
    }

    string CPtask()
    {
      return @"
              <Task>
                <ParameterGroups>no</ParameterGroups>
                <LocalName>CP</LocalName>
                <Status>
                  <TaskStatusType>SI</TaskStatusType>
                </Status>
                <Measurement>
                  <View>
                    <LocalName>GUI.SI.CompassView</LocalName>
                    <LocalHelp>Help2270.AutoMeasurementView</LocalHelp>
                    <TaskCompassView>
                      <Parameter>IntensityCPBAInst100ms</Parameter>
                    </TaskCompassView>
                  </View>
                </Measurement>
              </Task>
            ";
    }

    public string LocalTitle
    {
      get { return localTitle; }
      set
      {
        localTitle = value;
        if ((localTitle != null) && (!fixedTitle)) title = model.Localization.GetString(localTitle);
      }
    }

    private void PersistentData_Changed(PersistentDataObjectType objectType, object changedObject, object eventType,
      string oldFullPath, object userObject)
    {
      switch (objectType)
      {
      case PersistentDataObjectType.Template:
        if ((PersistentDataTemplateEventType)eventType == PersistentDataTemplateEventType.Renamed
        && model.CurrentTemplate != null
        && ((IPersistentDataAnnotationContainer)model.CurrentTemplate).Path == ((IPersistentDataAnnotationContainer)(IPersistentDataTemplate)changedObject).Path)
        {
          for (int index = this.taskList.Count, idx = 0; idx < index; ++idx)
          {
            ((TaskController)this.taskList[idx]).Title = model.CurrentTemplate.Title;
          }
        }
        break;
      case PersistentDataObjectType.Preferences:
        // only these events are of interest - changing preferences..
        if ((PersistentDataPreferencesEventType)eventType == PersistentDataPreferencesEventType.UILanguageChanged)
        {
          form.PreferencesParameters.UILanguageChanged();
        }
        else if ((PersistentDataPreferencesEventType)eventType == PersistentDataPreferencesEventType.UILanguageChanged)
        {
          InitializeMenu();
        }
        break;
      }
    }

    private void CreateStarPages()
    {
      if (this.PreferencesPageController == null)
      {
        this.PreferencesPageController = new PreferencesPageController(
                                            model, (DynamicForm)parent,
                                            this.parameterGroups, this.selectionCollections, null);
      }
      if (this.ExplorerPageController == null)
      {
        this.ExplorerPageController = new ExplorerPageController(model, (DynamicForm)parent, null);
      }
      if (this.AnnotationPageController == null)
      {
        if (this.AnnotationPageController != null)
        {
          this.AnnotationPageController.Dispose();
          this.AnnotationPageController = null;
        }

        if (model.TemplateModel.TemplateTypeName.Equals("SI"))
        {
          this.AnnotationPageController = new SIAnnotationPageController(model, (DynamicForm)parent, null);
        }
        else
        {
          this.AnnotationPageController = new AnnotationPageController(model, (DynamicForm)parent, null);
        }
      }
      if (this.NotesPageController == null)
      {
        this.NotesPageController = new NotesPageController(model, (DynamicForm)parent, null);
      }
      if (model.InstrumentType == InstrumentTypes.Type2270 && this.CameraPageController == null)
      {
        this.CameraPageController = new CameraPageController(model, (DynamicForm)parent, null);
      }
      if (this.TransducersPageController == null)
      {
        this.TransducersPageController = new TransducersPageController(model, (DynamicForm)parent, null);
      }
      if (this.CalibrationHistoryPageController == null)
      {
        this.CalibrationHistoryPageController = new CalibrationHistoryPageController(model, (DynamicForm)parent, null);
      }
      if (this.ViewerPageController == null)
      {
        this.ViewerPageController = new ViewerPageController(model, (DynamicForm)parent, null);
      }
      if (this.TemplatePageController == null)
      {
        this.TemplatePageController = new TemplatePageController(model, (DynamicForm)parent, null);
      }
      if (this.HelpPageController == null)
      {
        this.HelpPageController = new HelpPageController(model, (DynamicForm)parent, null);
      }
      string templateTypeName = model.TemplateModel.TemplateTypeName;
      if (!templateTypeName.Contains("SLM") && !templateTypeName.Contains("FFT"))
      {
        if (tablePageController == null)
        {
          tablePageController = new TablePageController(model, (DynamicForm)parent);
        }
        else
        {
          tablePageController.TableViewCtrl();
        }
      }
      if (this.TimersPageController == null)
      {
        if (model.InstrumentType == InstrumentTypes.Type2250 ||
            model.InstrumentType == InstrumentTypes.Type2270 ||
            model.InstrumentType == InstrumentTypes.TypeUnknown)
        {
          this.TimersPageController = new TimersPageController(model, (DynamicForm)parent, null);
        }
      }
      if (upgradePageController == null)
      {
        upgradePageController = new UpgradePageController(model, (DynamicForm)parent, this.parameterGroups);
      }
      if (nmtServicePageController == null)
      {
        nmtServicePageController = new NMTServicePageController(model, (DynamicForm)parent, this.parameterGroups);
      }
      if (metadataEditPageController == null)
      {
        if (model.InstrumentType == InstrumentTypes.Type2250 ||
            model.InstrumentType == InstrumentTypes.Type2270)
        {
          metadataEditPageController = new MetaDataEditPageController(model, (DynamicForm)parent, this.parameterGroups);
        }
      }
    }

    void InvokeChangeUI(Object sndr, EventArgs e)
    {
      SpecialConnections(false);
      invExcTxt = null;
      try
      {
        if (((ModelMode)model.SystemParameters[Tags.ModelMode].Value) == ModelMode.Pulse)
        {
          // Bring PageCtrl to front in order to Capture PrcogressBar
          form.LoadPage.BringToFront();
          // Show PageCtrl in order to Capture PrcogressBar
          form.LoadPage.Visible = true;
          // Hide Progress indicator in case the normal LGT Eyes is used.
          form.ProgressIndicator.Visible = false;
        }
        form.ShowSplashScreen2();
        form.Update();

        UnloadGUI();

        string filePath = null;
        Stream stream = null;
        BKXmlTextReader elementTypeReader = null;

        try
        {
          filePath = this.invokeUiFile.BeginDiskAccess(FileAccess.Read);
          this.localTitle = null;
          stream = new FileStreamWin32(filePath, FileMode.Open, FileAccess.Read, FileShare.Read, 0x1000);
          elementTypeReader = new BKXmlTextReader(stream);
          ParseObject(elementTypeReader, XmlTags.Application);
          CreateStarPages();
          StyleManager.theManager.UpdateStyle(form.CppControls);
          form.TitlePanel.TitleLabel.IsActive = true;
        }
        catch (Exception ex)
        {
          string exc = string.Format("Error during load of GUI file: '{0}", filePath ?? "<Unknown>");
          DebugPrint.Trace("InvokeChangeUIExc: " + exc);

          throw new InvalidOperationException(exc, ex);
        }
        finally
        {
          if (stream != null) stream.Close();
          if (elementTypeReader != null) elementTypeReader.Close();
          if (filePath != null) { this.invokeUiFile.EndDiskAccess(false); }
        }

        this.model.Localization.Localize(this, "");

        if (((ModelMode)model.SystemParameters[Tags.ModelMode].Value) != ModelMode.Pulse)
        {
          form.LoadPage.SendToBack();
          // Hide PageCtrl again in order to Capture PrcogressBar
          form.LoadPage.Visible = false;
          // Hide Progress indicator in case the normal LGT Eyes is used.
          form.ProgressIndicator.Visible = false;
        }
        form.HideSplashScreen();
        form.ReleaseAllLocks();
      }
      catch (Exception ex)
      {
        invExcTxt = DynamicForm.GetFullExceptionText(ex);
        throw;
      }
      try
      {
        SpecialConnections(true);
      }
      catch
      {
        SpecialConnections(false);
      }
    }

    private void GetTemplates()
    {
      templatePaths = new ArrayList();
      templateTitles = new ArrayList();

      // get the current user's filter
      // other users' custom lists (which are hidden from the user) are created on the fly
      IPersistentDataUser user = model.CurrentUser;
      if (user != null && user.TopTemplateFolder != null && user.TopTemplateFolder.Templates != null)
      {
        currentTemplateIndex = -1;
        foreach (IPersistentDataTemplate templ in user.TopTemplateFolder.Templates)
        {
          // only take the templates that belong to this instrument (models) !
          if (model.IsTemplateTypeValidForInstrument(templ.TemplateTypeName))
          {
            templatePaths.Add(((IPersistentDataAnnotationContainer)templ).Path);
            IStorageFile dynamicInputStorage = templ.UI;
            string filePath = null;
            try
            {
              filePath = dynamicInputStorage.BeginDiskAccess(FileAccess.Read);
              templateTitles.Add(templ.Title);
              if (model.CurrentTemplate != null
                && ((IPersistentDataTemplateNode)model.CurrentTemplate).Name == ((IPersistentDataTemplateNode)templ).Name)
              {
                currentTemplateIndex = templateTitles.Count - 1;
              }
            }
            catch (Exception ex)
            {
              string exc = "Invalid template: " + ((IPersistentDataTemplateNode)templ).Name;
              DebugPrint.Trace(exc);
              throw new InvalidOperationException(exc, ex);
            }
            finally
            {
              if (filePath != null && dynamicInputStorage != null)
              { dynamicInputStorage.EndDiskAccess(false); }
            }
          }
        }
      }
    }

    private string GetTemplateTitle(string path)
    {
      Stream stream = null;
      BKXmlTextReader elementTypeReader = null;
      try
      {
        stream = new FileStreamWin32(path, FileMode.Open, FileAccess.Read, FileShare.Read, 0x1000);
        elementTypeReader = new BKXmlTextReader(stream);
        string tagName = elementTypeReader.Name;
        while (tagName != XmlTags.Title && tagName != XmlTags.LocalTitle)
        {
          elementTypeReader.Read();
          tagName = elementTypeReader.Name;
        }

        elementTypeReader.Read();
        if (tagName == XmlTags.Title)
        {
          return elementTypeReader.Value;
        }
        return this.model.Localization.GetString(elementTypeReader.Value);
      }
      catch (Exception ex)
      {
        string exc = "No Title in GUI: " + path;
        DebugPrint.Trace(exc);
        throw new InvalidOperationException(exc, ex);
      }
      finally
      {
        if (elementTypeReader != null) elementTypeReader.Close();
        if (stream != null) stream.Close();
      }
    }

    void UnloadGUI(Object sndr, EventArgs e)
    {
      invExcTxt = null;
      try
      {
        UnloadGUI();
        currentTemplateIndex = -1;
        this.form.TitlePanel.UnloadGUI();

        if (!safeMode) // that would hide error messages!
        {
          ((CppControl)form.LoadPage).Visible = false;
        }
      }
      catch (Exception ex)
      {
        invExcTxt = DynamicForm.GetFullExceptionText(ex);
        throw;
      }
    }

    private void UnloadGUI()
    {
      for (int index=taskList.Count, idx=0; idx<index; ++idx)
      {
        ((TaskController)taskList[idx]).Dispose();
      }
      taskList.Clear();

      // Get rid of changes to titles
      model.Localization.RemoveAutoLocalization(this, "");
      title = null;
      localTitle = null;
      fixedTitle = false;

      if (statusPanelController != null)
      {
        statusPanelController.Dispose();
        statusPanelController = null;
      }
    }

    internal TaskController ActiveTask
    {
      get { return this.activeTask; }
    }

    internal StatusPanelController StatusPanelController
    {
      get { return this.statusPanelController; }
    }

    internal CalibrationHistoryPageController CalibrationHistoryPageController
    {
      get { return calibrationHistoryPageController; }
      set { calibrationHistoryPageController = value; }
    }

    internal PreferencesPageController PreferencesPageController
    {
      get { return preferencesPageController; }
      set { preferencesPageController = value; }
    }

    internal ExplorerPageController ExplorerPageController
    {
      get { return explorerPageController; }
      set { explorerPageController = value; }
    }

    internal PageController ResultPageController
    {
      get { return resultPageController; }
      set { resultPageController = value; }
    }

    internal NMTDataStatusPageController NMTDataStatusPageController
    {
      get { return nmtDataStatusPageController; }
      set { nmtDataStatusPageController = value; }
    }

    internal UpgradePageController UpgradePageController
    {
      get { return upgradePageController; }
      set { upgradePageController = value; }
    }

    internal AnnotationPageController AnnotationPageController
    {
      get { return annotationPageController; }
      set { annotationPageController = value; }
    }

    internal TransducersPageController TransducersPageController
    {
      get { return transducersPageController; }
      set { transducersPageController = value; }
    }

    internal NotesPageController NotesPageController
    {
      get { return notesPageController; }
      set { notesPageController = value; }
    }

    internal CameraPageController CameraPageController
    {
      get { return cameraPageController; }
      set { cameraPageController = value; }
    }

    internal ViewerPageController ViewerPageController
    {
      get { return viewerPageController; }
      set { viewerPageController = value; }
    }

    internal HelpPageController HelpPageController
    {
      get { return helpPageController; }
      set { helpPageController = value; }
    }

    internal TemplatePageController TemplatePageController
    {
      get { return templatePageController; }
      set { templatePageController = value; }
    }

    internal TablePageController TablePageController
    {
      get { return tablePageController; }
      set { tablePageController = value; }
    }

    internal TimersPageController TimersPageController
    {
      get { return timersPageController; }
      set { timersPageController = value; }
    }

    internal NMTServicePageController NMTServicePageController
    {
      get { return nmtServicePageController; }
      set { nmtServicePageController = value; }
    }

    internal MetaDataEditPageController MetaDataEditPageController
    {
      get { return this.metadataEditPageController; }
    }


    #region New Enters

    public void EnterViewerPage(PageEnterArgs e)
    {
      if (viewerPageController != null)
      {
        viewerPageController.OnEnter(e);
      }
    }

    public void EnterPreferencesPage(PageEnterArgs e)
    {
      if (preferencesPageController != null)
      {
        preferencesPageController.OnEnter(e);
      }
    }

    public void EnterSetupPage(PageEnterArgs e)
    {
      ((TaskController)taskList[0]).EnterSetupPage(e);
    }

    public void EnterExplorerPage(PageEnterArgs e)
    {
      if (explorerPageController != null)
      {
        explorerPageController.OnEnter(e);
      }
    }

    public void EnterAnnotationsPage(PageEnterArgs e)
    {
      if (annotationPageController != null)
      {
        annotationPageController.OnEnter(e);
      }
    }

    public void EnterNotesPage(PageEnterArgs e)
    {
      if (notesPageController != null)
      {
        notesPageController.OnEnter(e);
      }
    }

    public void EnterCameraPage(PageEnterArgs e)
    {
      if (cameraPageController != null)
      {
        cameraPageController.OnEnter(e);
      }
    }

    public void EnterHelpPage(PageEnterArgs e)
    {
      if (helpPageController != null)
      {
        helpPageController.OnEnter(e);
      }
    }

    public void EnterTransducersPage(PageEnterArgs e)
    {
      if (PageController.CurrentPageController == transducersPageController)
      {
        // no need to re-enter transducerspagecontroller
        return;
      }
      if (transducersPageController != null)
      {
        transducersPageController.OnEnter(e);
      }
    }

    public void EnterCalibrationHistoryPage(PageEnterArgs e)
    {
      if (calibrationHistoryPageController != null)
      {
        calibrationHistoryPageController.OnEnter(e);
      }
    }

    public void EnterTemplatesPage(PageEnterArgs e)
    {
      if (templatePageController != null)
      {
        templatePageController.OnEnter(e);
      }
    }

    public void EnterTablePage(PageEnterArgs e)
    {
      if (tablePageController != null)
      {
        tablePageController.OnEnter(e);
      }
    }

    public void EnterMetaDataEditPage(PageEnterArgs e)
    {
      if (this.metadataEditPageController != null)
      {
        this.metadataEditPageController.OnEnter(e);
      }
    }

    public void UpdateConnectedParameterOnTable(string[] connectedParameters)
    {
      if (tablePageController != null)
      {
        tablePageController.UpdateConnectedParameterOnTable(connectedParameters);
      }
    }


    public void EnterTimersPage(PageEnterArgs e)
    {
      if (timersPageController != null)
      {
        timersPageController.OnEnter(e);
      }
    }

    #endregion

    #region On's

    public void OnEnterSetupPage()
    {
      ((TaskController)taskList[0]).EnterSetupPage(PageEnterArgs.Empty);
    }

    public void OnTemplateExplorer()
    {
      TemplatePageEnterEventArgs e1 = new TemplatePageEnterEventArgs();
      e1.currentTemplateTitle = ((TaskController)taskList[0]).Title;

      EnterTemplatesPage(e1);
    }

    public void OnSaveTemplate()
    {
      form.Dispatcher.PutCommand("SaveTemplate");
    }

    private void SetTemplateTitleInUIFile(IPersistentDataTemplate template, string title)
    {
      string templateFilePath = template.UI.Device.DevicePath + template.UI.FullPath;
      string tempFilePath = templateFilePath + "_TEMP";

      // Delete a possibly existing temporary file.
      File.Delete(tempFilePath);

      BKXmlTextReader reader = new BKXmlTextReader(templateFilePath);
      XmlTextWriter writer = new XmlTextWriter(tempFilePath, UTF8Encoding.UTF8);
      writer.Formatting = Formatting.Indented;

      bool titleWritten = false;
      bool finished = false;

      while (!finished)
      {
        reader.Read();

        // Replace <Title> or <LocalTitle> according to what we found in the backup file.
        if (reader.NodeType == XmlNodeType.Element)
        {
          if (reader.Name == XmlTags.Title)
          {
            titleWritten = true;

            // Skip real old title.
            writer.WriteElementString(XmlTags.Title, title);
            reader.Read();
            reader.Read();
            reader.Read();
          }
          else if (reader.Name == XmlTags.LocalTitle && !titleWritten)
          {
            // Write new Title instead of LocalTitle if <Title> hasn't been written yet.
            writer.WriteElementString(XmlTags.Title, title);
          }
        }

        switch (reader.NodeType)
        {
        case XmlNodeType.Element:
          writer.WriteStartElement(reader.Name);
          break;
        case XmlNodeType.EndElement:
          writer.WriteEndElement();
          if (reader.Name == XmlTags.Application)
          {
            finished = true;
          }
          break;
        default:
          writer.WriteRaw(reader.Value);
          break;
        }
      }

      reader.Close();
      writer.Close();

      File.Delete(templateFilePath);
      File.Move(tempFilePath, templateFilePath);
    }


    public void OnEnterCalibrationPage()
    {
      ((TaskController)taskList[0]).EnterCalibrationPage(PageEnterArgs.Empty);
    }

    public void OnEnterPreferencesPage()
    {
      EnterPreferencesPage(PageEnterArgs.Empty);
    }

    public void OnEnterExplorerPage()
    {
      EnterExplorerPage(new ExplorerPageEnterEventArgs());
    }

    public void OnEnterHelpPage()
    {
      HelpPageEnterArgs e = new HelpPageEnterArgs();
      e.HelpString = PageController.CurrentPageController.CurrentViewController.Help;
      e.ExitPreviousPage = false;

      EnterHelpPage(e);
    }

    public void OnEnterAnnotationsPage()
    {
      AnnotationPageEnterEventArgs e = new AnnotationPageEnterEventArgs();
      e.container = model.CurrentAnnotationContainer;
      e.ViewerMode = false;
      EnterAnnotationsPage(e);
    }

    public void OnEnterMeasurementPage()
    {
      if (activeTask != null)
      {
        activeTask.EnterMeasurementPage();
      }
      else
      {
        ((TaskController)taskList[0]).EnterMeasurementPage();
      }
    }

    public void OnEnterNotesPage()
    {
      if (model.CurrentAnnotationContainer == null)
      {
        this.ShowMessageBox(model.Localization.GetString("GUI.NoProject"), PopUpSeverity.Error);
      }
      else
      {
        EnterNotesPage(PageEnterArgs.Empty);
      }
    }

    public void OnEnterCameraPage()
    {
      EnterCameraPage(PageEnterArgs.Empty);
    }

    public void OnEnterTransducersPage()
    {
      EnterTransducersPage(PageEnterArgs.Empty);
    }
    public void OnEnterTimersPage()
    {
      if (timersPageController != null)
      {
        timersPageController.OnEnter(PageEnterArgs.Empty);
      }
    }


    public void OnUserLock()
    {
      form.AddLock(UserInterfaceLockType.User);
    }


    public void OnLogOff()
    {
      OnEnterMeasurementPage();
      // So the LoadGUI Screen will appear, when loggin out.
      // Enable the transition screen to be shown during log off.
      form.LoadPage.Visible = true;
      // bring transition screen into forground.
      form.LoadPage.BringToFront();
      // Enable the LGT-Eyes progress indicator.
      form.ProgressIndicator.Visible = true;
      // bring LGT-Eyes progress indicator into forground.
      form.ProgressIndicator.BringToFront();

      // Finally logoff while (most of the) screenshot is active
      form.Dispatcher.PutCommand(Commands.Logout, (string)null, true, true);
    }

    public void OnPrint()
    {
      // Navigation change: simplest way to see navigated page in printout...
      form.Update();

      form.Capture();
      form.Dispatcher.PutCallback(new CommandDispatcher.CallbackDelegate(onPrint_CallBack), null, true, true);
    }

    private void onPrint_CallBack(object args)
    {
      form.PrintScreen();
    }

    private void OnNotification()
    {
      ManualNotificationParameter.ValueBoolean = true;
    }

    private void OnAddGpsNote()
    {
      form.Dispatcher.PutCommand(Commands.AddGpsNote);
    }

    #endregion // ON's


    private void ReturnButton_Click(object sender, EventArgs e)
    {
      ((CppButton)sender).IsActive = true;

      if (PageController.PreviousPageController != null)
      {
        PageEnterArgs args = new PageEnterArgs();
        args.ExitPreviousPage = false;
        args.BackPage = true;
        PageController.PreviousPageController.OnEnter(args);
      }
      else
      {
        string ss = "ApplCtrl.: Return Button clicked in wrong context {Prev.Page.Ctrl. is null}";
        DebugPrint.Trace(ss, true);
      }
    }

    void titlePanel_Click(object sender, EventArgs e)
    {
      bool pickerFound = true;
      switch (model.InstrumentType)
      {
      case InstrumentTypes.Type2250MatronLight:
      case InstrumentTypes.Type2250:
      case InstrumentTypes.Type2270:
        pickerFound = true;
        break;
      case InstrumentTypes.TypeUnknown:
      case InstrumentTypes.Type2250Light:
        pickerFound = false;
        break;
      }

      if (safeMode)      
      {
        pickerFound = false;
      }

      if (pickerFound)
      {
        this.OnTemplateExplorer();
        return;
      }
      ((CppControl)sender).IsActive = true;
      int count = templateTitles.Count;
      string[] names = new string[count];
      bool[] submenuIndications = new bool[count];
      for (int inx = 0; inx < count; ++inx)
      {
        names[inx] = (string)templateTitles[inx];
      }
      DropDownContents dropDownContents = new DropDownContents();
      dropDownContents.SelectionNames = names;
      dropDownContents.SelectionObjects = null;
      dropDownContents.PriorIndex = currentTemplateIndex;
      dropDownContents.SubMenuIndication = submenuIndications;

      CppControl titlePanel = (CppControl)sender;
      this.ShowDropDownList(dropDownContents, titlePanel.GlobalLocation, titlePanel.Width, false);
    }

    private void InitializeMenu()
    {
      string[] names;
      object[] objects;

      ILocalizationManager lm = this.model.Localization;

      bool allowAnnotations = true;
      bool allowGpsNote = true;
      bool allowTimers = true;
      bool gpsDefined = model.SystemParameters[Tags.Notification] != null && model.SystemParameters[Tags.Notification].Value != null
        && (Notifications)model.SystemParameters[Tags.Notification].Value != Notifications.None;
      bool printerConnected = form.PreferencesParameters[Tags.PrinterUsed] != null && form.PreferencesParameters[Tags.PrinterUsed].Value != null
        && (EPrinterUsed)form.PreferencesParameters[Tags.PrinterUsed].Value != EPrinterUsed.None;

      bool developmentBuild = ConfigurationManager.AppSettings["DevelopmentBuild"] != null &&
        ConfigurationManager.AppSettings["DevelopmentBuild"].ToLower() == "yes";

      int count = 0;
      const int Notification2 = 1;
      const int Print2 = 1;

      switch (model.InstrumentType)
      {
      case InstrumentTypes.Type2250:
        count = (this.safeMode) ? 1 : 10;
        if (model.TemplateModel != null && model.TemplateModel.TemplateTypeName == StdTemplateNames.NMT)
        {
          count = (this.safeMode) ? 1 : 7;
          allowAnnotations = false;
          allowTimers = false;
          allowGpsNote = false;
        }
        break;
      case InstrumentTypes.Type2270:
        count = (this.safeMode) ? 1 : 11;
        if (model.TemplateModel != null && model.TemplateModel.TemplateTypeName == StdTemplateNames.NMT)
        {
          count = (this.safeMode) ? 1 : 8;
          allowAnnotations = false;
          allowTimers = false;
          allowGpsNote = false;
        }
        break;
      case InstrumentTypes.Type2250Light:
      case InstrumentTypes.Type2250MatronLight:
        count = (this.safeMode) ? 1 : 8;
        allowAnnotations = false;
        allowTimers = false;
        break;
      case InstrumentTypes.TypeUnknown:
        count = (this.safeMode) ? 1 : 9;
        allowAnnotations = false;
        if (model.TemplateModel != null && model.TemplateModel.TemplateTypeName == StdTemplateNames.NMT)
        {
          count = (this.safeMode) ? 1 : 7;
          allowTimers = false;
          allowGpsNote = false;
        }
        break;
      }
      // It's a demoapp
      if (developmentBuild) count += 2;
      if (multiUser) ++count;
      if (gpsDefined) count += Notification2;
      if (printerConnected) count += Print2;

      names = new string[count];
      objects = new object[count];

      int idx = 0;
      if (developmentBuild)
      {
        names[idx] = "DEMO QUIT";
        objects[idx++] = new ParameterController.Command(Quit);
        names[idx] = "DEMO HELP";
        objects[idx++] = new ParameterController.Command(DemoHelp);
      }
      if (multiUser && model.CurrentUser != null)
      {
        names[idx] = lm.GetString("GUI.MainMenu.LogOff") + " " + model.CurrentUser.Name;
        objects[idx++] = new ParameterController.Command(OnLogOff);
      }

      if (!safeMode)
      {
        names[idx] = lm.GetString("GUI.MainMenu.Lock");
        objects[idx++] = new ParameterController.Command(OnUserLock);
        if (gpsDefined)
        {
          string notificationMenuName = lm.GetString("GUI.MainMenu.Notification") + " ";
          switch ((Notifications)model.SystemParameters[Tags.Notification].Value)
          {
          case Notifications.EMail:
            notificationMenuName += lm.GetString("GUI.MainMenu.EMail");
            break;
          case Notifications.SMS:
            notificationMenuName += lm.GetString("GUI.MainMenu.SMS");
            break;
          }

          names[idx] = notificationMenuName;
          objects[idx++] = new ParameterController.Command(OnNotification);
        }
        switch (model.InstrumentType)
        {
        case InstrumentTypes.Type2250:
        case InstrumentTypes.Type2270:
        case InstrumentTypes.Type2250MatronLight:
          names[idx] = lm.GetString("GUI.MainMenu.TemplateExplorer");
          objects[idx++] = new ParameterController.Command(OnTemplateExplorer);
          break;
        case InstrumentTypes.Type2250Light:
        case InstrumentTypes.TypeUnknown:
          names[idx] = lm.GetString("GUI.MainMenu.Save");
          objects[idx++] = new ParameterController.Command(OnSaveTemplate);
          break;
        default:
          break;
        }

        if (printerConnected)
        {
          names[idx] = lm.GetString("GUI.MainMenu.Print");
          objects[idx++] = new ParameterController.Command(OnPrint);
        }

        if (allowTimers)
        {
          names[idx] = lm.GetString("GUI.MainMenu.TimersSetup");
          objects[idx++] = new ParameterController.Command(OnEnterTimersPage);
        }

        switch (model.InstrumentType)
        {
        case InstrumentTypes.Type2250:
          if (allowAnnotations)
          {
            names[idx] = lm.GetString("GUI.MainMenu.Note");
            objects[idx++] = new ParameterController.Command(OnEnterNotesPage);
          }
          break;
        case InstrumentTypes.Type2270:
          if (allowAnnotations)
          {
            names[idx] = lm.GetString("GUI.MainMenu.Note");
            objects[idx++] = new ParameterController.Command(OnEnterNotesPage);
          }
          names[idx] = lm.GetString("GUI.MainMenu.Image");
          objects[idx++] = new ParameterController.Command(OnEnterCameraPage);
          break;
        case InstrumentTypes.Type2250MatronLight:
          break;
        }

        if (allowGpsNote)
        {
          names[idx] = lm.GetString("GUI.MainMenu.AddGPSNote");
          objects[idx++] = new ParameterController.Command(OnAddGpsNote);
        }

        names[idx] = lm.GetString("GUI.MainMenu.Calibration");
        objects[idx++] = new ParameterController.Command(OnEnterCalibrationPage);

        names[idx] = lm.GetString("GUI.MainMenu.Transducers");
        objects[idx++] = new ParameterController.Command(OnEnterTransducersPage);

        names[idx] = lm.GetString("GUI.MainMenu.Preferences");
        objects[idx++] = new ParameterController.Command(OnEnterPreferencesPage);

        names[idx] = lm.GetString("GUI.MainMenu.Setup");
        objects[idx++] = new ParameterController.Command(OnEnterSetupPage);
      }

      names[idx] = lm.GetString("GUI.MainMenu.Explorer");
      objects[idx++] = new ParameterController.Command(OnEnterExplorerPage);

      this.menuDropdownContents.SelectionNames = names;
      this.menuDropdownContents.SelectionObjects = objects;
      this.menuDropdownContents.SubMenuIndication = new bool[count];
    }

    private void MenuButton_Click(object sender, EventArgs e)
    {
      ((CppControl)sender).IsActive = true;
      expanded = EExpanded.menu;
      Point location = ((CppControl)sender).GlobalLocation;
      // So that menu doesn't hide active vehicle bottom panel...
      location.Y -= menuDropdownContents.SelectionNames.Length * CppControlStyle.LineHeight;

      ShowDropDownList(this.menuDropdownContents, location, false, false, menuDropdownContents.SelectionNames.Length - 1);
    }


    void AffixLabel_Click(object sender, EventArgs e)
    {
      form.NumberInputPanel.InputLabel.CursorOn = false;
      CppControl cppControl = (CppControl)sender;
      cppControl.IsActive = true;
      expanded = EExpanded.affix;

      UnitPrefixTable prefixTable = UnitFactory.PrefixTableStatic;
      int count = prefixTable.Count;
      DropDownContents dropDownContent = new DropDownContents(count);
      dropDownContent.Indentation = null;
      dropDownContent.SubMenuIndication = null;
      for (int inx = 0; inx < count; ++inx)
      {
        string name = prefixTable[inx].Name;
        if (name == "")
        {
          dropDownContent.SelectionNames[inx] = model.Localization.GetString("GUI.General.NoAffix");
        }
        else
        {
          dropDownContent.SelectionNames[inx] = name;
        }
        dropDownContent.SelectionObjects[inx] = name;
        if (form.NumberInputPanel.AffixString == name)
        {
          dropDownContent.PriorIndex = inx;
        }
      }

      Point p = cppControl.GlobalLocation;
      p.X += cppControl.Width;
      ShowDropDownList(dropDownContent, p, true, false, false);
    }

    void UnitLabel_Click(object sender, EventArgs e)
    {
      form.NumberInputPanel.InputLabel.CursorOn = false;
      CppControl cppControl = (CppControl)sender;
      cppControl.IsActive = true;
    }

    void TimeSuffix_Click(object sender, EventArgs e)
    {
      CppControl cppControl = (CppControl)sender;
      cppControl.IsActive = true;
      expanded = EExpanded.timesuffix;

      Point p = ((CppControl)sender).GlobalLocation;
      p.X += cppControl.Width;

      DropDownContents dropDownContents = form.DigitalInputPanel.TimeSuffixContents;
      ShowDropDownList(dropDownContents, p, true, false, false);
    }


    protected override void SelectedItem(bool ok)
    {
      base.SelectedItem(ok);

      if (!ok)
      {
        expanded = EExpanded.none;
        return;
      }

      switch (expanded)
      {
      case EExpanded.menu:
        Closed();
        expanded = EExpanded.none;
        const int Command2 = 1;
        ParameterController.Command command = (ParameterController.Command)dropDownSelectedObject;
        if (command != null) command.Invoke();
        break;
      case EExpanded.contrast:
        int contrastMax = form.DropDownLists[form.ActiveDropDown].Count - Command2;
        int selected = dropDownSelectedIndex;
        if (selected < contrastMax)
        {
          contrastParameter.Value = selected;
          form.DropDownLists[form.ActiveDropDown].ShiftPriorIndexTo(selected);
        }
        else
        {
          Closed();
          expanded = EExpanded.none;
        }
        break;
      case EExpanded.affix:
        Closed();
        expanded = EExpanded.none;
        form.NumberInputPanel.AffixString = (string)dropDownSelectedObject;
        break;
      case EExpanded.timesuffix:
        Closed();
        expanded = EExpanded.none;
        form.DigitalInputPanel.TimeSuffixIndex = dropDownSelectedIndex;
        break;
      case EExpanded.unit:
        break;
      default:
        Closed();
        int index = dropDownSelectedIndex;
        if (index != currentTemplateIndex)
        {
          form.LoadPage.Visible = true;
          form.LoadPage.BringToFront();
          form.LoadPage.Update();
          form.Dispatcher.PutCommand(Commands.NewProjectFromTemplate, (string)templatePaths[index]);
        }
        else
        {
          form.Dispatcher.PutCommand(Commands.ResetTemplate);
        }
        break;
      }
    }

    private void Quit()
    {
#if !WinCE
      form.Dispatcher.PutCommand(Commands.Shutdown, Commands.Exit); 
#endif
    }

    private void DemoHelp()
    {
      if (File.Exists("demo_help.txt"))
      {
        StreamReader streamReader = File.OpenText("demo_help.txt");
        string line;
        string txt = "";
        while ((line = streamReader.ReadLine()) != null)
        {
          txt += line + "\r\n";
        }
        System.Windows.Forms.MessageBox.Show(txt, "Hand-held Analyzer Demo Help");
      }
    }

    void InitializeContrast()
    {
      // Get the parameter for doing the real stuff
      contrastParameter = form.PreferencesParameters.BackLightOnIntensityParameter;
      // Get Localization for it
      model.Localization.Localize(contrastParameter, contrastParameter.Name);

      IValueDomainListCollection vdList = contrastParameter.ValueDomain.List;
      int count = vdList.Count;
      string[] names = new string[count];
      object[] objects = new object[count];
      bool[] submenuIndications = new bool[count];
      for (int inx = 0; inx < count; ++inx)
      {
        names[inx] = vdList[inx].Text;
        objects[inx] = vdList[inx].Value;
        submenuIndications[inx] = false;
      }
      contrastCount = count;
      this.contrastDropdownContents.SelectionNames = names;
      this.contrastDropdownContents.SelectionObjects = objects;
      this.contrastDropdownContents.SubMenuIndication = submenuIndications;
    }

    private void ContrastButton_Click(object sender, EventArgs e)
    {
      ((CppControl)sender).IsActive = true;
      if (this.safeMode) return;
      expanded = EExpanded.contrast;

      this.contrastDropdownContents.PriorIndex = (int)contrastParameter.Value;
      Point p = ((CppControl)sender).GlobalLocation;
      // WinCE negative coordinates..
      p.Y -= contrastCount * CppControlStyle.LineHeight;
      ShowDropDownList(contrastDropdownContents, p, true);
    }

    private void HelpButton_Click(object sender, EventArgs e)
    {
      if (this.safeMode) return;
      this.OnEnterHelpPage();
    }

    private void BatteryButton_Click(object sender, EventArgs e)
    {
      if (this.safeMode) return;
      ArrayList messageBoxEntries = new ArrayList();

      messageBoxEntries.Add(GetParameter(Tags.BatteryChargePercent));
      messageBoxEntries.Add("\n");
      messageBoxEntries.Add(GetParameter(Tags.BatteryLifeTime));
      messageBoxEntries.Add("\n");
      messageBoxEntries.Add(GetParameter(Tags.BatteryCalibrating));

      this.ShowMessageBox(messageBoxEntries, PopUpButtons.Ok, PopUpSeverity.Error);
    }

    void TimeLabel_Click(object sender, EventArgs e)
    {
      TimePanel_Click(((CppControl)sender).Parent, e);
    }

    void TimePanel_Click(object sender, EventArgs e)
    {
      if (this.safeMode) return;
      ((CppControl)sender).IsActive = true;
      this.ShowClockInputPanel((CppControl)sender);
    }

    public void AnnotationsImage_Click(Object source, EventArgs e)
    {
      OnEnterAnnotationsPage();
    }

    #region ILocalizable Members

    public bool Localize(
      PRIROLOR.Platform.Utility.ILocalizationManager lm,
      Assembly assembly,
      string contextName,
      string componentName)
    {
      // Get new strings
      InitializeContrast();
      InitializeMenu();
      return true;
    }

    #endregion // ILocalizable Members
    #endregion // Methods
  }
}
