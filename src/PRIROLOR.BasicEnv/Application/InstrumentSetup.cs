#region Using Directives

using System;
using System.Collections;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Threading;
using PRIROLOR.Platform.Communication;
using PRIROLOR.Platform.Utility;
using PRIROLOR.Platform.Utility.Win32;
using PRIROLOR.Platform.Utility.DotNETExtensions.System;
using PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading;

#endregion

namespace PRIROLOR.BasicEnv.Application
{
   /// <summary>
   /// Handles instrument setup, such as UI languages and parameters that are persistent globally
   /// </summary>
   internal class InstrumentSetup: IDisposable
   {
      #region Public Constants

      /// <summary>
      /// The extension of language specific application resources (in an assembly) for satellite assemblies
      /// </summary>
      public const string ResourcesAssemblyFileExtension = ".resources.dll";

      /// <summary>
      /// The extension of extra language specific flat files for all assemblies (template descriptions, poles list, etc.)
      /// </summary>
      public const string ExtraLanguageFileExtension = ".language.xml";

      #endregion


      #region Private Members

      /// <summary>
      /// Defines the point in time where the time mode is changed
      /// </summary>
      private enum TimeMode
      {
         /// <summary>
         /// End time mode; signals to the time management to cease
         /// </summary>
         End = 1,

         /// <summary>
         /// Update the local date and time
         /// </summary>
         UpdateTime,

         /// <summary>
         /// Update the system date and time
         /// </summary>
         SystemTime,

         /// <summary>
         /// The time zone changed
         /// </summary>
         TimeZone,

         /// <summary>
         /// Check if the time has reached daylight savings transition points
         /// </summary>
         CheckDaylightSavings,

         /// <summary>
         /// Start the time management
         /// </summary>
         Start
      };

      // difference in ticks between the two Utc points in time that must never happen
      private const long ticksLimitExternalDateTimeChange = 100000000L;

      // Event for signalling a change of any of the Date, Time and Daylight DateTime issues
      private AutoResetEvent eventTime;

      // The model
      private Model model;

      // Storage for all options
      private IPersistentData persistentData;

      // A collection of system parameters
      private IParameterCollection systemParameters;

      // The collection of available user interface language info objects
      private ILocalizableLanguageInfoCollection languageInfos;

      // The time update mode of the time management thread
      volatile private TimeMode timeMode;

      // The time management thread
      private PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread threadTime;

      #endregion


      #region Private Helper Classes


      /// <summary>
      /// Holds the daylight savings transition date times around a given year.
      /// </summary>
      private class DaylightDateTimes
      {
         /// <summary>
         /// The end of the previous daylight savings period (for DateTimes before this, determine if daylight savings and UTC time)
         /// </summary>
         public DateTime previousEndUtc;

         /// <summary>
         /// The DST start date and time
         /// </summary>
         public DateTime startUtc;

         /// <summary>
         /// The DST end date and time
         /// </summary>
         public DateTime endUtc;

         /// <summary>
         /// The start of the next daylight savings period (for DateTimes after this, determine if daylight savings and UTC time)
         /// </summary>
         public DateTime nextStartUtc;

         /// <summary>
         /// The time difference during a transition, i.e. -1 or 1 depending on whether we're moving to or from DST
         /// </summary>
         public TimeSpan delta;

         /// <summary>
         /// The year these date times apply to, i.e. when they where calculated
         /// </summary>
         public int year;

         /// <summary>
         /// Reference to the time zone information
         /// </summary>
         public BKTimeZone timeZone;

         public bool InDaylightSavingsPeriod(DateTime utcDateTime)
         {
            // if there is no daylight shift, abort right here
            if (delta == TimeSpan.Zero)
            {
               // A zone without a daylight shift is never in a DST period. All the transition
               // fields are MinValue in that case.
               return false;
            }

            // Because && binds tighter than ||, this reads as "inside [startUtc, endUtc]" or "not
            // after previousEndUtc". The second part covers the tail of the previous period early
            // in the year.
            return startUtc <= utcDateTime && utcDateTime <= endUtc || utcDateTime <= previousEndUtc;
         }

         public DateTime NextDaylightSavingsChangeUtc(DateTime utcDateTime)
         {
            // The four transition points only bracket dates in the registered year. Callers must
            // build a new instance when the year changes.
            if (utcDateTime.Year != year)
            {
               throw new InvalidOperationException(string.Format(
                  "DaylightDateTimes.NextDaylightSavingsChangeUtc - year of date time: '{0}' must match the currently registered year: '{1}'", utcDateTime.Year, year));
            }

            // The transitions are checked in time order, so the first boundary not yet passed is
            // returned.
            if (utcDateTime <= previousEndUtc)
            {
               return previousEndUtc;
            }
            else if (utcDateTime <= startUtc)
            {
               return startUtc;
            }
            else if (utcDateTime <= endUtc)
            {
               return endUtc;
            }
            else if (utcDateTime <= nextStartUtc)
            {
               return nextStartUtc;
            }
            else
            {
               // This is reached only for a date after nextStartUtc within the same year.
               throw new InvalidOperationException(string.Format("DaylightDateTimes.NextDaylightSavingsChangeUtc - could not determine next change for date time: '{0}'",
                  utcDateTime.ToString("G")));
            }
         }

         /// <summary>
         /// The constructor reads GetDaylightChanges for year-1, year and year+1. The given year
         /// must allow both neighbours to exist.
         /// </summary>
         public DaylightDateTimes(BKTimeZone timeZone, int year)
         {
            if (timeZone == null)
            {
               throw new ArgumentNullException("timeZone", "DaylightDateTimes constructor - the 'timeZone' argument must not be 'null'");
            }

            this.timeZone = timeZone;
            this.year = year;

            // The neighbouring years are read as well, because the period in force at either end
            // of the year begins or ends in the adjacent year.
            DaylightTime previousYearTransitions = timeZone.GetDaylightChanges(year - 1);
            DaylightTime currentYearTransitions = timeZone.GetDaylightChanges(year);
            DaylightTime nextYearTransitions = timeZone.GetDaylightChanges(year + 1);

            // determine time span from UTC to local time
            delta = currentYearTransitions.Delta;

            Time.TIME_ZONE_INFORMATION_REGISTRY registryTimeZoneInfo = timeZone.TzRegistry;
            // Bias values are in minutes and are added to local time to give UTC. For example,
            // Bias -60 with DaylightBias -60 gives -120 minutes, so 03:00 summer time becomes
            // 01:00 UTC.
            TimeSpan utcToSummerTimeSpan = new TimeSpan(0, registryTimeZoneInfo.Bias + registryTimeZoneInfo.DaylightBias, 0);
            TimeSpan utcToWinterTimeSpan = new TimeSpan(0, registryTimeZoneInfo.Bias + registryTimeZoneInfo.StandardBias, 0);
            // While DST is active the clock already runs on summer time, so the start transition
            // is converted with the summer offset as well.
            if (BKTimeZone.DaylightSavingsActive)
            {
               // DST is active, so test in winter mode instead of summer mode
               utcToWinterTimeSpan = utcToSummerTimeSpan;
            }

            // the time span is checked in the time thread proc, it must contain the help date times below
            // (if the time span is zero, we have no daylight shift at all)
            if (delta == TimeSpan.Zero)
            {
               // All transition points are set to MinValue. InDaylightSavingsPeriod returns false
               // before using them, and the time thread treats the zone as having no DST.
               nextStartUtc = endUtc = startUtc = previousEndUtc = DateTime.MinValue;
               return;
            }

            // calculate UTC times based on the daylight changes
            if (currentYearTransitions.Start < currentYearTransitions.End)
            {
               // Northern hemisphere => Start dates are earlier in year than end dates
               previousEndUtc = previousYearTransitions.End + utcToSummerTimeSpan;
               // Start times are given in winter time and end times in summer time, so each is
               // converted with the offset in force just before that transition.
               startUtc = currentYearTransitions.Start + utcToWinterTimeSpan;
               endUtc = currentYearTransitions.End + utcToSummerTimeSpan;
               nextStartUtc = nextYearTransitions.Start + utcToWinterTimeSpan;
            }
            else
            {
               // Southern hemisphere => DST is entered between end of year and start of year; its a special case which may not work all over the world
               previousEndUtc = currentYearTransitions.End + utcToSummerTimeSpan;
               startUtc = currentYearTransitions.Start + utcToWinterTimeSpan;
               endUtc = nextYearTransitions.End + utcToSummerTimeSpan;
               nextStartUtc = nextYearTransitions.Start + utcToWinterTimeSpan;
            }
         }
      }

      #endregion


      #region Methods

      #region IDisposable interface

      /// <summary>
      /// Clean up resources
      /// </summary>
      public void Dispose()
      {
         // SuppressFinalize is called first. The finalizer calls Dispose(false), which releases
         // nothing, so skipping it loses no cleanup.
         GC.SuppressFinalize(this);
         Dispose(true);
      }

      /// <summary>
      /// Clean up resources
      /// </summary>
      /// <param name="disposing">If true, and object instance is being disposed instead of being garbage collected</param>
      public void Dispose(bool disposing)
      {
         // Only the disposing path does work. Event handlers and the thread are released only
         // through an explicit Dispose.
         if (disposing)
         {
            PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread.NewThread -= Thread_NewThread;

            BKTimeZone.Changed -= TimeZone_Changed;

            // This is the same condition under which the constructor subscribed to the remoting
            // events, so they are removed exactly when they were added.
            if (model.IsPrimaryModel && model.ModelMode == ModelMode.Instrument)
            {
               RemotingAdmin.TheAdmin.InstrumentConnectedEvent -= instrumentConnectedEvent;
               RemotingAdmin.TheAdmin.InstrumentDisconnectedEvent -= instrumentDisconnectedEvent;
            }

            IParameter parameter = null;

            parameter = systemParameters["UILanguage"];
            parameter.AfterChange -= UILanguageParameter_AfterChange;
                          
            parameter = systemParameters["MultiUser"];
            parameter.AfterChange -= MultiUserParam_AfterChange;

            parameter = systemParameters["BatteryStatus"];
            parameter.AfterChange -= BatteryStatusParam_AfterChange;

            parameter = systemParameters["TimeZone"];
            parameter.BeforeChange -= TimeZoneParam_BeforeChange;
            parameter.AfterChange -= TimeZoneParam_AfterChange;

            parameter = systemParameters["UseDaylightSaving"];
            parameter.AfterChange -= UseDaylightSavings_AfterChange;

            // LocationID may be absent from the parameter collection. Every access to it here is
            // guarded by a null check.
            parameter = systemParameters["LocationID"];
            if (parameter != null)
            {
               parameter.AfterChange -= LocationIDParam_AfterChange;
            }

            parameter = systemParameters["WANIP"];
            parameter.AfterChange -= WANIPParam_AfterChange;

            parameter = model.SystemParameters["WebServerEnabled"];
            parameter.AfterChange -= WebServerEnabled_AfterChange;

            parameter = model.SystemParameters["PasswordProtectBZ5503"];
            parameter.AfterChange -= PasswordProtectBZ5503_AfterChange;

            parameter = model.SystemParameters["WebServerUserName"];
            parameter.AfterChange -= WebServerUserName_AfterChange;
            parameter.BeforeChange -= WebServerUserName_BeforeChange;

            parameter = model.SystemParameters["WebServerPassword"];
            parameter.AfterChange -= WebServerPassword_AfterChange;

            parameter = model.SystemParameters["WebServerGuestProtectionEnabled"];
            parameter.AfterChange -= WebServerGuestProtectionEnabled_AfterChange;

            parameter = model.SystemParameters["WebServerGuestUserName"];
            parameter.AfterChange -= WebServerGuestUserName_AfterChange;
            parameter.BeforeChange -= WebServerGuestUserName_BeforeChange;

            parameter = model.SystemParameters["WebServerGuestPassword"];
            parameter.AfterChange -= WebServerGuestPassword_AfterChange;


            // stop the time management thread
            if (threadTime != null)
            {
               // timeMode is set to End under the same lock the time thread uses to write back its
               // mode. The thread's compare-and-set therefore cannot replace End.
               lock(this)
               {
                  timeMode = TimeMode.End;
               }
               // The event is signalled after the lock is released, which wakes a thread waiting
               // in UpdateTime at once instead of after its 250 ms wait.
               eventTime.Set();
               // in worst case the timeout occurs and it might be that the thread has still not finished to execute
               threadTime.Join(5000);
            
               eventTime.Close();
               eventTime = null;
               threadTime = null;
            }
         }
      }

      #endregion


      #region Public properties

      /// <summary>
      /// The available user interface languages (can be used if localization to a specific language should be performed regardless of current UI language)
      /// </summary>
      internal ILocalizableLanguageInfoCollection LanguageInfos
      {
         get { return languageInfos; }
      }

      #endregion


      #region Public methods

      /// <summary>
      /// Return the user that was logged in when the instrument was shut down last time
      /// </summary>
      /// <returns>The last user used, or null if one cannot be found and createDefault is false</returns>
      public IPersistentDataUser GetLastUser(bool createDefault)
      {
         string userName = null;

         // get the name of the user that was logged in when the instrument was shut down last time
         userName = persistentData.LastUser;

         // get the user instance
         IPersistentDataUser lastUser = persistentData.GetUser(userName);

         // if no user was found, assume we're in first boot mode and handle it
         if (lastUser == null)
         {
            // The default user is created only when the stored last user name is the default name.
            // Any other missing user gives null.
            if (createDefault && userName == PersistentDataDefaults.DefaultUserName)
            {
               // create the default user in first boot mode, so it can be used in the language detect cycle of the instrument
               lastUser = persistentData.CreateUserBegin(userName);
               // CreateUserBegin must be followed by CreateUserEnd before the user counts as
               // created.
               lastUser.CreateUserEnd();
            }
         }

         return lastUser;
      }


      /// <summary>
      /// Perform instrument initialization required before any other methods are used
      /// </summary>
      public void Initialize()
      {
         // The order matters. Languages must be loaded before the initial language is chosen, and
         // time zones must fill the TimeZone list before the time thread reads the current zone.
         InitializeUILanguages();
         DetermineInitialUILanguage();
         DetermineTimeZones();
         InitializeTime();

         InitializeInstrumentInfo();
         InitializeUserList();

         InitializeWebserver();

         InitializeAmbientConditions();
      }

      /// <summary>
      /// Initialize the ambient conditions (temperature and pressure)
      /// </summary>
      private void InitializeAmbientConditions()
      {
         // Persisted values are written after the AfterChange handlers are attached, so these
         // assignments also pass through the ambient handlers that store them back.
         model.SystemParameters["AmbientTemperature"].ValueDouble = persistentData.AmbientTemperature;
         model.SystemParameters["AmbientPressure"].ValueInt32 = persistentData.AmbientPressure;
      }

      /// <summary>
      /// Initialize the system parameters for the web server
      /// </summary>
      private void InitializeWebserver()
      {
         String actualString = "";

         bool webServerEnabled = persistentData.WebServerEnabled;
         model.SystemParameters["WebServerEnabled"].ValueBoolean = webServerEnabled;

         bool passwordProtectBZ5503 = persistentData.PasswordProtectBZ5503;
         model.SystemParameters["PasswordProtectBZ5503"].ValueBoolean = passwordProtectBZ5503;

         actualString = persistentData.WebServerUserName;
         model.SystemParameters["WebServerUserName"].ValueString = actualString;

         actualString = persistentData.WebServerPassword;
         model.SystemParameters["WebServerPassword"].ValueString = actualString;

         bool passwordGuestProtected = persistentData.WebServerGuestProtectionEnabled;
         model.SystemParameters["WebServerGuestProtectionEnabled"].ValueBoolean = passwordGuestProtected;

         actualString = persistentData.WebServerGuestUserName;
         model.SystemParameters["WebServerGuestUserName"].ValueString = actualString;

         actualString = persistentData.WebServerGuestPassword;
         model.SystemParameters["WebServerGuestPassword"].ValueString = actualString;
      }

      /// <summary>
      /// Initialize the languages in the list of available languages
      /// </summary>
      public void InitializeUILanguages()
      {
         // if the instrument doesn't have its own instance of localization, use the parent
         if (!model.IsPrimaryModel)
         {
            // A secondary model shares the primary model's language list and does not query the
            // localization providers itself.
            languageInfos = model.ParentModel.InstrumentSetup.LanguageInfos;
         }
         else // ask the localization system about available languages (based on 'resource path' for each language provider in the localization manager)
         {
            // get the localization manager from the model
            ILocalizationManager localizationManager = model.Localization;

            // initialize Instrument.LocalizationProviders using the models resource path
            for (int index = localizationManager.LocalizationProviders.Count, idx = 0; idx < index; idx++)
            {
               // Every provider must have its resource path set before SupportedUILanguages is
               // read, because that list is built from those paths.
               localizationManager.LocalizationProviders[idx].ResourceIdentification = model.InstallPath;
            }

            // get the collection of supported UI languages
            languageInfos = localizationManager.SupportedUILanguages;
         }


         // ensure we can get the info
         if (languageInfos.Count == 0)
         {
            // if no languages info can be found - PANIC!! (because we cannot even report the error in the GUI)!
            throw new InvalidOperationException("InstrumentSetup.InitializeUILanguages - No UI languages found; instrument cannot continue");
         }


         // sort the languages and update the UI language parameter
         SortUILanguages();
      }


      /// <summary>
      /// Initialize user list from persistent memory, and put it into the GUI Admin user list
      /// </summary>
      public void InitializeUserList()
      {
         object[] listValues = null;

         // get the user name list
         if (!model.IsPrimaryModel)
         {
            // A secondary model copies the user names from the parent's User parameter, so both
            // lists stay identical.
            IParameter userParameter = model.Parent.SystemParameters["User"];
            IValueDomainExplicitList valueDomainExplicitList = (IValueDomainExplicitList)userParameter.ValueDomain.Elements[0];
            listValues = valueDomainExplicitList.ListValues;
         }
         // only the graphical instrument needs to read the user names from the persistent data system; simulation obtains them from the instrument model
         else
         {
            // enumerate the user collection and extract the names
            IPersistentDataUserCollection userCollection = persistentData.Users;
            int count = userCollection.Count;

            // if there are no users, assume we're in first boot mode and handle it
            if (count == 0)
            {
               // create the default user in first boot mode, so it can be used in the rest of the instrument
               IPersistentDataUser defaultUser = persistentData.CreateUserBegin(PersistentDataDefaults.DefaultUserName);
               defaultUser.CreateUserEnd();
               // The count is read again so the new default user is included in the array.
               count = userCollection.Count;
            }

            // The array is created as String[] so that Array.Sort compares the names as strings.
            listValues = new String[count];

            for (int index = 0; index < count; index++)
            {
               listValues[index] = userCollection[index].Name;
            }

            // Names are sorted only for the primary model. A secondary model keeps the parent's
            // order, which is already sorted.
            Array.Sort(listValues);
         }

         // set the user list parameter value domains explicit list values
         IParameter userParameter1 = systemParameters["User"];
         IValueDomainExplicitList valueDomainExplicitList1 = (IValueDomainExplicitList)userParameter1.ValueDomain.Elements[0];
         valueDomainExplicitList1.ListValues = listValues;
      }

      /// <summary>
      /// Set the local date and time (after confirmation by the template model, if any)
      /// </summary>
      /// <param name="localDateTime">New local date and time (i.e. time shown in GUI labels)</param>
      public void SetLocalDateTime(DateTime localDateTime)
      {
         // ask the template model to confirm the date/time change
         ITemplateModel templateModel = model.TemplateModel;
         bool needsRestart = false;

         // Without a template model the change needs no confirmation. A refused confirmation
         // leaves the clock untouched.
         if (templateModel == null || templateModel.ConfirmChange(ConfirmedChange.DateTime, ref needsRestart))
         {
            // set the new local time
            Time.SetLocalDateTime(localDateTime);

            // Wake the time management thread, which will then update all time parameters
            lock(this)
            {
               timeMode = TimeMode.SystemTime;
               eventTime.Set();
            }
         }
      }

      /// <summary>
      /// Initialize an instance of InstrumentSetup
      /// </summary>
      /// <param name="model">The Model that this instrument setup operate on. The constraint is that this can not be null and it must implement the IModel interface</param>
      public InstrumentSetup(Model model)
      {
         // Every member below dereferences the model, so null is rejected at once.
         if (model == null)
         {
            throw new ArgumentNullException("model", "InstrumentSetup constructor - the 'model' instance must not be 'null'");
         }

         this.model = model;
         systemParameters = model.SystemParameters;
         persistentData = model.PersistentData;

         // setup all parameter events (of the graphical model)
         SetupParameterEvents();

         // The thread and time zone events are used only by the primary model running as an
         // instrument. Dispose removes the thread and time zone handlers unconditionally.
         if (model.IsPrimaryModel && model.ModelMode == ModelMode.Instrument)
         {
            // general events
            PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread.NewThread += Thread_NewThread;
            BKTimeZone.Changed += TimeZone_Changed;
         }

         // setup all initial values for parameters, which are persistent across restarts (of the graphical model)
         SetupInitialParameterValues();

         if (model.IsPrimaryModel && model.ModelMode == ModelMode.Instrument)
         {
            // Remoting Events
            RemotingAdmin.TheAdmin.InstrumentConnectedEvent += instrumentConnectedEvent;
            RemotingAdmin.TheAdmin.InstrumentDisconnectedEvent += instrumentDisconnectedEvent;
         }
      }

      /// <summary>
      /// Final object clean up
      /// </summary>
      ~InstrumentSetup()
      {
         // Only cleanup for the disposing case exists, so this call releases nothing.
         Dispose(false);
      }
      #endregion


      #region Methods - Support and service

      /// <summary>
      /// Change the incoming UI language for all the Thread instances 
      /// </summary>
      /// <param name="newUILanguage">String identifying the new UI language to enable</param>
      private void ChangeUILanguageThreads(String newUILanguage)
      {
         // let all language provider instances change their UI name
         try
         {
            // A failure in the localization system is reported to the user, but the thread
            // cultures below are still switched.
            model.Localization.UILanguage = newUILanguage;
         }
         catch (Exception exception)
         {
            model.QueryUser("ChangeUILanguageThreads\n" + exception.Message, PopUpButtons.Ok, PopUpSeverity.Information);
         }

         // CreateSpecificCulture is not inside the try block, so an unknown language name throws
         // out of this method.
         CultureInfo newUiCultureInfo = CultureInfo.CreateSpecificCulture(newUILanguage);

         // Only threads registered in the extension Thread class are updated. New threads receive
         // the culture through Thread_NewThread.
         foreach (DictionaryEntry dictionaryEntry in PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread.Threads)
         {
            PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread thread = (PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread)dictionaryEntry.Value;
            thread.CurrentCulture = newUiCultureInfo;
            thread.CurrentUICulture = newUiCultureInfo;
         }
      }

      /// <summary>
      /// Retrieve the instrument initial UI language value. That is, the instrument must determine which language it will
      /// start up with.
      /// 
      /// The rules for this is:
      ///	1.	If the instrument is running in first boot mode, it will use internal default values, and 
      ///	  	will not attempt to read settings from persistent data or templates.
      /// 
      ///	2.	If the instrument is running in normal boot mode, it will get the user preferences for the latest 
      ///	  	logged in user.
      ///   
      ///       If the instrument is the primary instrument, then it'll ask the persistent data system.  
      ///       Otherwise the SystemParameter UILanguage from the primary instrument is used.
      ///    
      ///	Any of the determined user preferences will be checked if they are valid, and if not a new UI language will 
      ///	be determined.
      ///	
      ///	A successful determination of the UI language is a prerequesite for running the instrument in any mode.
      ///	
      /// The UI language is a special case in the GUI; more mundane GUI language parameters are standard Parameters.
      /// But in this case we need to setup the values before the instrument can run normally. At the point in time the 
      /// language is determined, no parameter mechanisms exists as the database with all the parameters are being built 
      /// in this process. Also, we need to make the determined UI language available without any reference to the GUI  
      /// parameter mechanism. As such, the following goal is therefore desired: 
      /// 
      /// When the method completes, both the GUI UI language parameter reflect the same language and all the 
      /// language UI resource managers are using the same language to retrieve UI resource.
      /// </summary>
      private void DetermineInitialUILanguage()
      {
         string newUILanguage = null;

         // Determine what the initial UI language is

         // 2.   Normal boot
         if (!model.IsPrimaryModel)
         {
            // A secondary model takes its language from the primary model's parameter, without
            // checking it against the persisted user data.
            newUILanguage = model.Parent.SystemParameters["UILanguage"].ValueString;
         }
         else
         {
            // Find the lastUser
            IPersistentDataUser lastUser = GetLastUser(false);

            // Try the lastUser
            if (lastUser == null)
            {
               // When the last user is missing, the default user's preferences are tried next.
               lastUser = persistentData.GetUser(PersistentDataDefaults.DefaultUserName);
            }

            // Read the user data
            if (lastUser != null)
            {
               newUILanguage = lastUser.Preferences.UILanguage;
            }

            // Valid UI language?
            bool validLanguage = IsLanguageValid(newUILanguage);

            // Still no valid UI language => English
            if (!validLanguage)
            {
               // The fallback chain is: last user, default user, en-US, then the first entry of
               // the sorted language list.
               newUILanguage = "en-US";
               validLanguage = IsLanguageValid(newUILanguage);
            }

            // Still no valid UI language => first UI language
            if (!validLanguage)
            {
               newUILanguage = languageInfos[0].Name;
               validLanguage = IsLanguageValid(newUILanguage);
            }

            // Still cannot find a valid UI language => PANIC!! (because we cannot even report the error in the GUI)!
            if (!validLanguage)
            {
               throw new InvalidOperationException(string.Format(
                  "InstrumentSetup.DetermineInitialLanguage - no valid initial language can be found (last attempt was: '{0}'); instrument cannot continue", newUILanguage));
            }
         }

         // set the new UI language in the UILanguage Parameter
         IParameter uiLanguageParameter = systemParameters["UILanguage"];

         // Ensure the new value is okay - if not fall back to English
         if (!uiLanguageParameter.Validate(newUILanguage))
         {
            newUILanguage = "en-US";
         }

         uiLanguageParameter.ValueString = newUILanguage;
      }

      /// <summary>
      /// Determine the time zones available, and update the Time zone parameter
      /// </summary>
      private void DetermineTimeZones()
      {
         // get all possible time zones
         BKTimeZone[] timeZones = (BKTimeZone[])BKTimeZone.GetTimeZones().Clone();
         int length = timeZones.Length;
 
         // sort time zones
         Array.Sort(timeZones, 0, length, new BKTimeZoneSort());

         // update the parameter
         object[] indices = new object[length];
         string[] names = new string[length];

         for (int idx = 0; idx < length; idx++)
         {
            // Values and texts are filled at the same index, so each zone's index stays paired
            // with its name in the list.
            indices[idx] = timeZones[idx].Index;
            names[idx] = timeZones[idx].StandardName;
         }

         // set the new list of time zones in the Time Zone parameter
         IParameter timeZoneParameter = systemParameters["TimeZone"];
         IValueDomainExplicitList valueDomainExplicitList = (IValueDomainExplicitList)timeZoneParameter.ValueDomain.Elements[0];
         valueDomainExplicitList.ListValues = indices;
         valueDomainExplicitList.ListTexts = names;
         // The list is localized after the texts are replaced, so the displayed names follow the
         // current UI language.
         model.Localization.Localize(timeZoneParameter, timeZoneParameter.Name);
      }

      /// <summary>
      /// Determine the basic static instrument information
      /// </summary>
      internal void InitializeInstrumentInfo()
      {
         IParameter parameter = null;

         parameter = systemParameters["InstrumentType"];
         parameter.ValueString = persistentData.SystemInfo.InstrumentType;

         parameter = systemParameters["SerialNo"];
         parameter.ValueString = persistentData.SystemInfo.InstrumentSerialNumber.ToString();

         parameter = systemParameters["LocationID"];
         // LocationID is optional, as it is everywhere else in this class.
         if (parameter != null)
         {
            parameter.ValueString = persistentData.LocationID;
         }

         parameter = systemParameters["WANIP"];
         parameter.ValueString = persistentData.WANIP;

         parameter = systemParameters["SlmGeneration"];
         // This value is set through the untyped Value property, while the other parameters here
         // use typed properties.
         parameter.Value = persistentData.SystemInfo.SlmGeneration;
      }

      /// <summary>
      /// Initialize the time management. This method starts the time management thread and puts it into a state, where the system remains
      /// in its present time settings.
      /// </summary>
      internal void InitializeTime()
      {
         // Time management may start only once per instance. A second call would start a second
         // thread on the same event.
         if (threadTime != null)
         {
            throw new InvalidOperationException("InstrumentSetup.InitializeTime - Instrument has already been initialized");
         }

         // The event is created even when no thread is started, because SetLocalDateTime and the
         // change handlers always call Set on it.
         eventTime = new AutoResetEvent(false);

         IParameter modelMode = systemParameters["ModelMode"];
         // Only the instrument mode runs the clock thread. In other modes the time parameters are
         // not updated here.
         if ((ModelMode) modelMode.Value == ModelMode.Instrument)
         {
            // start management thread
            threadTime = new PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread(new ThreadStart(TimeThreadProc));
            threadTime.Name = "Time/Daylight";
            threadTime.Start();
            threadTime.SetThreadQuantum(0);
         }
      }

      /// <summary>
      /// Given a language code, determine if the instrument can run that language (i.e. finds the required dll).
      /// </summary>
      internal bool IsLanguageValid(String language)
      {
         // Null and empty names are rejected before culture creation, which would otherwise throw
         // a different exception type.
         if (language == null || language.Length == 0)
         {
            return false;
         }

         try
         {
            // A name is valid only if the platform can build a culture for it and the language
            // list contains it.
            CultureInfo.CreateSpecificCulture(language);
         }
         catch (ArgumentException)
         {
            return false;
         }

         // The collection is indexed by language name. A name that is not found gives null.
         return (languageInfos[language] == null) ? false : true;
      }

      /// <summary>
      /// Setup all initial values for system parameters (in the graphical model), that are persistent across restarts
      /// </summary>
      private void SetupInitialParameterValues()
      {
         // set initial values - should be the last thing done when Instrument constructor is running!

         // Multi user
         IParameter multiUserParameter = systemParameters["MultiUser"];
         // This is called from the constructor after the handlers are attached, so the persisted
         // value passes through MultiUserParam_AfterChange.
         multiUserParameter.SetValue(persistentData.MultiUser);

         // Location ID
         IParameter locationIdParameter = systemParameters["LocationID"];
         if (locationIdParameter != null)
         {
            locationIdParameter.SetValue(persistentData.LocationID);
         }

         //WAN IP
         IParameter WANIP = systemParameters["WANIP"];
         WANIP.SetValue(persistentData.WANIP);
      }

      /// <summary>
      /// Setup all events for system parameters (in the graphical model)
      /// </summary>
      private void SetupParameterEvents()
      {
         // Only the primary model writes back to persistent data. A secondary model attaches no
         // handlers at all.
         if (!model.IsPrimaryModel)
         {
            return;
         }

         IParameter parameter = null;

         parameter = systemParameters["UILanguage"];
         parameter.AfterChange += UILanguageParameter_AfterChange;

         parameter = systemParameters["MultiUser"];
         parameter.AfterChange += MultiUserParam_AfterChange;
         // The value is set right after the handler is attached, so any change it raises goes
         // through MultiUserParam_AfterChange.
         parameter.SetValue(persistentData.MultiUser);

         parameter = systemParameters["BatteryStatus"];
         parameter.AfterChange += BatteryStatusParam_AfterChange;

         parameter = systemParameters["TimeZone"];
         parameter.BeforeChange += TimeZoneParam_BeforeChange;
         parameter.AfterChange += TimeZoneParam_AfterChange;

         parameter = systemParameters["UseDaylightSaving"];
         parameter.AfterChange += UseDaylightSavings_AfterChange;

         parameter = systemParameters["LocationID"];
         if (parameter != null)
         {
            parameter.AfterChange += LocationIDParam_AfterChange;
            // LocationID is handled the same way as MultiUser: the handler is attached first, then
            // the value is set.
            parameter.SetValue(persistentData.LocationID);
         }

         parameter = systemParameters["WANIP"];
         parameter.AfterChange += WANIPParam_AfterChange;

         parameter = model.SystemParameters["WebServerEnabled"];
         parameter.AfterChange += WebServerEnabled_AfterChange;

         parameter = model.SystemParameters["PasswordProtectBZ5503"];
         parameter.AfterChange += PasswordProtectBZ5503_AfterChange;

         parameter = model.SystemParameters["WebServerUserName"];
         parameter.AfterChange += WebServerUserName_AfterChange;
         parameter.BeforeChange += WebServerUserName_BeforeChange;

         parameter = model.SystemParameters["WebServerPassword"];
         parameter.AfterChange += WebServerPassword_AfterChange;

         parameter = model.SystemParameters["WebServerGuestProtectionEnabled"];
         parameter.AfterChange += WebServerGuestProtectionEnabled_AfterChange;

         parameter = model.SystemParameters["WebServerGuestUserName"];
         parameter.AfterChange += WebServerGuestUserName_AfterChange;
         parameter.BeforeChange += WebServerGuestUserName_BeforeChange;

         parameter = model.SystemParameters["WebServerGuestPassword"];
         parameter.AfterChange += WebServerGuestPassword_AfterChange;

         parameter = model.SystemParameters["AmbientTemperature"];
         parameter.AfterChange += AmbientTemperatureParam_AfterChange;

         parameter = model.SystemParameters["AmbientPressure"];
         parameter.AfterChange += AmbientPressureParam_AfterChange;
      }

      /// <summary>
      /// Each time the set of UI languages changes it will always be the case that the collection of available languages
      /// needs to be sorted according to some rule. This method does that, using the default rule.
      /// </summary>
      private void SortUILanguages()
      {
         // now sort!
         ArrayList arrayList = new ArrayList(languageInfos);
         // Sorting uses the default comparison of the language info objects.
         arrayList.Sort();

         // A new collection replaces the old one, so a reference obtained earlier keeps the
         // previous order.
         languageInfos = new LocalizableLanguageInfoCollection(arrayList);

         // update the UI language parameter value domain and its texts
         int count = languageInfos.Count;
         string[] listValues = new string[count];
         string[] listTexts = new string[count];

         for (int index = 0; index < count; index++)
         {
            ILocalizableLanguageInfo languageInfo = languageInfos[index];
            // Values and texts are filled at the same index, keeping each language name paired
            // with its native name.
            listValues[index] = languageInfo.Name;
            listTexts[index] = languageInfo.SimpleNativeName;
         }

         IParameter uiLanguageParameter = systemParameters["UILanguage"];
         IValueDomainExplicitList valueDomainExplicitList = (IValueDomainExplicitList)uiLanguageParameter.ValueDomain.Elements[0];
         valueDomainExplicitList.ListValues = listValues;
         valueDomainExplicitList.ListTexts = listTexts;
      }

      /// <summary>
      /// The time management thread. This thread is used to manage all the date, time and daylight time variables
      /// </summary>
      private void TimeThreadProc()
      {
         // The thread runs above normal priority so display updates and transition checks keep to
         // their 250 ms rhythm.
         PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread.CurrentThread.Priority = ThreadPriority.AboveNormal;

         IParameter dateTimeParameter = systemParameters["SystemDateTime"];
         IParameter localTimeParameter = systemParameters["LocalDateTime"];
         IParameter useDaylightSavingParameter = systemParameters["UseDaylightSaving"];

         // Start always passes through TimeZone, so the time zone and daylight data are computed
         // before the first display update.
         timeMode = TimeMode.Start;
         TimeMode oldTimeMode;
         TimeMode newTimeMode;

         // -1 to guarantee, that parameters are updated initially
         int oldSecond = -1;
         long oldTicksUtc = -1;
         BKTimeZone timeZone = null;
         DaylightDateTimes dayLight = null;
         bool isDaylightSavingActive = false;
         bool hasDST = false;

         double daylightDifferenceSeconds = 0.0;

         while (timeMode != TimeMode.End)
         {
            // wait until request is signalled; but update the date and time 4 times per second
            if (timeMode == TimeMode.UpdateTime)
            {
               // Only UpdateTime waits. Every other mode falls straight through to the next cycle,
               // so the chain Start -> TimeZone -> SystemTime -> CheckDaylightSavings ->
               // UpdateTime runs without delay.
               eventTime.WaitOne(250, false);
            }

            // determine new time management action, also saving 'oldTimeMode' so the graphical model can be updated if 'timeMode'
            // is changed from the outside (i.e. the rest of the program uses the instrument setup instance and sets a new value to
            // timeMode). The GUI is not informed about the change, since this thread can be running in the middle of a state.
            // We use the 'newTimeMode' to setup the variable, once this thread has reached a state where it can signal the GUI
            // successfully.
            oldTimeMode = newTimeMode = timeMode;
            // A mode set from outside is picked up at the start of the next cycle. In UpdateTime
            // this happens as soon as the signalled event ends the 250 ms wait.
            switch (timeMode)
            {
               case TimeMode.Start:
               {
                  Log("Time thread startup: updating time zone...\n");
                  newTimeMode = TimeMode.TimeZone;
                  break;
               }

               case TimeMode.TimeZone:
               {
                  // CurrentTimeZone is read again here, so changes made through the parameter or
                  // the Changed event both take effect.
                  Log("Time zone was changed: new time zone: '{0}'\n", BKTimeZone.CurrentTimeZone.StandardName);
                  // we need to recalculate new Daylight Saving Time info
                  timeZone = BKTimeZone.CurrentTimeZone;
                  newTimeMode = TimeMode.SystemTime;
                  break;
               }

               case TimeMode.SystemTime:
               {
                  Log("System date time was changed (or first time zone calibration)\n");
                  // The daylight data is always built for the year of the current system time.
                  DateTime systemDateTime = Time.GetSystemDateTime();

                  // Create new daylight transition helper information
                  dayLight = new DaylightDateTimes(timeZone, systemDateTime.Year);

                  // we need to recalculate new Daylight Saving Time info; we use the GMT Time or the current point
                  isDaylightSavingActive = dayLight.InDaylightSavingsPeriod(systemDateTime);
                  // we only supply daylight support, if it is turned on in system 
                  hasDST = (dayLight.delta != TimeSpan.Zero) && (useDaylightSavingParameter.ValueBoolean);
                  // A correction is needed only when DST is in use and the period computed from
                  // the system time disagrees with the flag the time zone currently holds.
                  if (hasDST && isDaylightSavingActive != BKTimeZone.DaylightSavingsActive)
                  {
                     // we need to adjust our daylight saving time settings
                     Log("- system time conflicts with daylight savings time mode\n");
                     ChangeDaylightSavings(isDaylightSavingActive, false);
                     // The reference tick count is taken after the possible clock change, so
                     // UpdateTime does not count this change as external.
                     oldTicksUtc = DateTime.UtcNow.Ticks;
                     // The mode returns to TimeZone so the daylight data is computed again against
                     // the corrected clock.
                     newTimeMode = TimeMode.TimeZone;
                  }
                  else
                  {
                     newTimeMode = TimeMode.CheckDaylightSavings;
                  }
                  break;
               }

               case TimeMode.CheckDaylightSavings:
               {
                  bool daylightShiftPerformed = false;
                  DateTime systemDateTime = Time.GetSystemDateTime();
                  if (hasDST)
                  {
                     // we need to recalculate new Daylight Saving Time info
                     DateTime nextSwitch = dayLight.NextDaylightSavingsChangeUtc(systemDateTime);
                     // Half the remaining distance is used as the countdown, so the check repeats
                     // at ever shorter intervals as the switch nears. For example, a switch 3600 s
                     // away gives 1800 s, then 900 s, and so on.
                     daylightDifferenceSeconds = (nextSwitch - systemDateTime).TotalSeconds / 2.0;

                     // protect against truncation mismatches, 100 is a deciding value
                     if (daylightDifferenceSeconds < 100)
                     {
                        daylightDifferenceSeconds = 0;
                     }
                     // A shift happens only when the countdown is zero and either the switch point
                     // has been reached or the active DST flag disagrees with the computed period.
                     if ((daylightDifferenceSeconds <= 0) && ((systemDateTime >= nextSwitch) || BKTimeZone.DaylightSavingsActive != isDaylightSavingActive))
                     {
                        Log("- time is in daylight savings transition hour\n");
                        // The clock itself is shifted only when the switch point has actually been
                        // passed. A mere flag mismatch flips the mode without moving the time.
                        ChangeDaylightSavings(!isDaylightSavingActive, (systemDateTime >= nextSwitch));

                        // This waits until the system clock reports a value different from the one
                        // captured, so the next cycle reads a time taken after the shift.
                        while(Time.GetSystemDateTime() == systemDateTime)
                        {
                           PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread.Sleep(50);
                        }
                        // The reference tick count is reset after the shift, so the shifted clock
                        // is not seen as an external date/time change in UpdateTime.
                        oldTicksUtc = DateTime.UtcNow.Ticks;
                        newTimeMode = TimeMode.TimeZone;
                        daylightShiftPerformed = true;
                     }
                  }
                  else
                  {
                     // Without active DST the countdown is set so high that subtracting elapsed
                     // seconds never brings it to zero.
                     daylightDifferenceSeconds = Double.MaxValue;
                  }
                  
                  if (!daylightShiftPerformed)
                  {
                     Log("- no time zone change needed\n");
                     newTimeMode = TimeMode.UpdateTime;
                  }
                  break;
               }

               case TimeMode.End:
               {
                  return;
               }

               case TimeMode.UpdateTime:
               {
                  // This is the running mode of this management thread - most cycles will end in it
                  DateTime now = Time.GetSystemDateTime();

                  // catch if the second have changed, then we update system parameters LocalTime and SystemTime
                  int millis = now.Second;
                  if (oldSecond != millis)
                  {
                     // remember this point in time (UTC), as we'll use it to check the sanity of system date time
                     long newTicksUtc = now.Ticks;

                     // Both SystemDateTime and LocalDateTime are refreshed together, so they
                     // always show the same second.
                     dateTimeParameter.ValueDateTime = now;
                     localTimeParameter.ValueDateTime = Time.GetLocalDateTime();
                     oldSecond = millis;

                     // Coming here, we have updated the data and time strings in display and they are all fine.
                     // However, there might have been large external date/time changes. This means that we should not 
                     // rely on the old time (if somebody changed the system date, the daylight dates as calculated above 
                     // will be valid).
                     long ticksDifference = newTicksUtc - oldTicksUtc;
                     // The limit is 100000000 ticks, which is 10 seconds. A larger jump between
                     // two updates is treated as an outside clock change, and the daylight data is
                     // rebuilt through TimeZone.
                     if (Math.Abs(ticksDifference) > ticksLimitExternalDateTimeChange)
                     {
                        // this also adjusts the local date/time, if we're in daylight savings mode
                        newTimeMode = TimeMode.TimeZone;
                        Log("- time difference out of sane bounds ({0} ticks) - adjusting time zone\n", ticksDifference);
                     }
                     else
                     {
                        // recalculate how many seconds there is until next DST transition
                        daylightDifferenceSeconds -= ticksDifference / TimeSpan.TicksPerSecond;
                        if (daylightDifferenceSeconds <= 0)
                        {
                           Log("- time is in daylight savings transition hour\n");
                           // The daylight data is tied to one year, and
                           // NextDaylightSavingsChangeUtc throws for any other year. It is
                           // therefore rebuilt before CheckDaylightSavings runs in a new year.
                           if (now.Year != dayLight.year)
                           {
                              // yearly update of daylight saving mode
                              dayLight = new DaylightDateTimes(timeZone, now.Year);
                           }

                           newTimeMode = TimeMode.CheckDaylightSavings;
                        }
                     }

                     // remember current point in time (UTC)
                     oldTicksUtc = newTicksUtc;
                  }

                  break;
               }
            }

            // check if we internal time mode should be updated due to an outside influence; this protects against that some part of the system
            // accidentally invokes the Time Thread by setting its time mode; we use our 'oldTimeMode' variable to see if any changes disturbed us. If so,
            // we change to the new time mode. Otherwise the newTimeMode variable contains the new time mode. Note that since we're in a static presentation
            // state in those cases where 'oldTimeMode' has actually changed, we're not going to loose the timeMode switching.
            if (oldTimeMode != newTimeMode)
            {
               // This lock pairs with the locks in SetLocalDateTime, Dispose and the change
               // handlers, which set timeMode and signal the event.
               lock (this)
               {
                  // important to perform this test in a monitor protected block to guarantee a consistent switch of the mode
                  if (timeMode == oldTimeMode)
                  {
                     timeMode = newTimeMode;
                  }
               }
            }
         }
      }

      /// <summary>
      /// Change the daylight savings mode
      /// </summary>
      /// <param name="useDST">True if daylight savings time is active</param>
      /// <param name="adjustDateTime">True if the system time needs to be adjusted by the value of BKTimeZone.Delta
      /// to reach the state, where the system time without adjustment is the true local time (i.e. not UTC.</param>
      private void ChangeDaylightSavings(bool useDST, bool adjustDateTime)
      {
         // get hold of the old daylight savings mode
         bool oldDaylightSavings = BKTimeZone.DaylightSavingsActive;

         // no change needed, return
         if (oldDaylightSavings == useDST)
         {
            return;
         }
         
         // we're changing from winter mode and into summer mode, or the opposite
         if (adjustDateTime)
         {
            // we need to adjust the system time by the difference between Utc and System time
            BKTimeZone currentTimeZone = BKTimeZone.CurrentTimeZone;

            Time.TIME_ZONE_INFORMATION_REGISTRY registryTimeZoneInfo = currentTimeZone.TzRegistry;

            // The old offset is chosen from the flag as it was before the switch, and the new
            // offset from the requested mode.
            int oldTimeZoneDifference = ((oldDaylightSavings) ? registryTimeZoneInfo.DaylightBias : registryTimeZoneInfo.StandardBias);
            int newTimeZoneDifference = ((useDST) ? registryTimeZoneInfo.DaylightBias : registryTimeZoneInfo.StandardBias);

            // get the actual system time
            Time.SYSTEMTIME localSystemTime;
            Time.GetLocalTime(out localSystemTime);

            // convert it to a file time (64 bit)
            Time.FILETIME localFileTime;
            int result = Time.SystemTimeToFileTime(ref localSystemTime, out localFileTime);
            // SystemTimeToFileTime and FileTimeToSystemTime return zero on failure. The last Win32
            // error is then put into the exception text.
            if (result == 0)
            {
               throw new InvalidOperationException(string.Format(
                  "InstrumentSetup.ChangeDaylightSavings - Could not convert a SYSTEMTIME to a FILETIME using Win32 API 'SystemTimeToFileTime' - error: {0}",
                  Error.GetFormatMessage(Marshal.GetLastWin32Error())));
            }

            // adjust the time from winter time to summer time or vice versa
            Time.FILETIME adjustedFileTime;

            // FILETIME is cast to long and back, and the unchecked block keeps that arithmetic
            // from raising an overflow exception.
            unchecked
            {
               // The clock moves by the difference between the old and new bias. For example,
               // StandardBias 0 and DaylightBias -60, when entering DST, gives 0 - (-60) = +60
               // minutes, which is 36,000,000,000 ticks forward.
               adjustedFileTime = (Time.FILETIME)((long)localFileTime + (oldTimeZoneDifference - newTimeZoneDifference) * 
                  TimeSpan.TicksPerMinute);
            }

            // convert it back to a system time
            Time.SYSTEMTIME newSystemTime;
            result = Time.FileTimeToSystemTime(ref adjustedFileTime, out newSystemTime);
            if (result == 0)
            {
               throw new InvalidOperationException(string.Format(
                  "InstrumentSetup.ChangeDaylightSavings - Could not convert a FILETIME to a SYSTEMTIME using Win32 API 'FileTimeToSystemTime' - error: {0}",
                  Error.GetFormatMessage(Marshal.GetLastWin32Error())));
            }

            // set the new system time
            Time.SetLocalTime(ref newSystemTime);
         }

         // now it is okay to switch 
         BKTimeZone.DaylightSavingsActive = useDST;
      }

      /// <summary>
      /// Change the instruments current time zone
      /// </summary>
      /// <param name="parameter">Time zone parameter object, used only to get the TimeZone value</param>
      private void ChangeTimeZone(IParameter parameter)
      {
         // get index from the parameter
         if (parameter == null)
         {
            // A null argument falls back to the model's own TimeZone parameter.
            parameter = model.SystemParameters["TimeZone"];
         }

         // get a time zone given the index
         BKTimeZone timeZone = BKTimeZone.GetTimeZoneByIndex(parameter.ValueInt32);

         // if nothing found, we're very surprised
         if (timeZone == null)
         {
            // An index with no matching zone leaves the current zone unchanged.
            return;
         }

         BKTimeZone oldTimeZone = BKTimeZone.CurrentTimeZone;

         // Choosing the current zone again causes no registry flush and no restart prompt.
         if (timeZone == oldTimeZone)
         {
            return;
         }
         else
         {
            BKTimeZone.CurrentTimeZone = timeZone;
            // The registry is flushed so the new zone survives a power loss before the restart.
            Registry.RegFlushKey(Registry.HKEY_LOCAL_MACHINE);

            // disturb the user to perform a system restart
            if (model.TemplateModel != null && model.TemplateModel.ConfirmSystemRestart())
            {
               model.TemplateModel.SystemRestart(string.Format(model.Localization.GetString("GUI.Warning.TimeZoneChanged"), timeZone.EnglishStandardName));
            }
         }
      }

      #region Parameter After Change Event Handling

      /// <summary>
      /// Handle NewBattery parameter changes - applies changes to the screen parameters as well
      /// </summary>
      private void BatteryStatusParam_AfterChange(Object sender, ParameterEventArgs eventArgs)
      {
         IParameter parameter = (IParameter)sender;

         // All these handlers act only on value changes. Changes to other parts of the parameter
         // are ignored.
         if (eventArgs.Part == ParameterChange.Value)
         {
            if (model.CurrentViewModel != null)
            {
               IParameter screenParam = model.CurrentViewModel.SystemParameters["BatteryStatus"];
               screenParam.Value = parameter.Value;
            }
         }
      }

      /// <summary>
      /// Handle UILanguage parameter changes - updates the Menu Title persistent parameters too
      /// </summary>
      private void UILanguageParameter_AfterChange(object sender, ParameterEventArgs eventArgs)
      {
         IParameter parameter = (IParameter)sender;

         if (eventArgs.Part == ParameterChange.Value)
         {
            // Notice: Do this here before the UILanguage-parameter changes because of RELEASE state
            // Update all thread instances
            String newUILanguage = parameter.ValueString;
            // Thread cultures are switched before the languages are sorted again, so the native
            // names are read in the new language.
            ChangeUILanguageThreads(newUILanguage);

            // sort the languages again, just in case the names changed in the UI language
            SortUILanguages();

            // update the current user's preferences
            IPersistentDataUser currentUser = model.CurrentUser;
            if (currentUser != null)
            {
               // update the users 'UILanguage' preference
               currentUser.Preferences.UILanguage = newUILanguage;

                // update the user templates title (localize again to reflect the new UI Language)
                 if (currentUser.TopTemplateFolder != null && currentUser.TopTemplateFolder.Templates != null)
                {
                   foreach (IPersistentDataTemplate template in currentUser.TopTemplateFolder.Templates)
                   {
                      // Template titles are localized again so they follow the new language at
                      // once.
                      template.LocalizeTitle(model.Localization);
                   }
                }
            }

            // update the screen parameter so the GUI shows the new language
            if (model.CurrentViewModel != null)
            {
               IParameter screenParam = model.CurrentViewModel.SystemParameters["UILanguage"];
               screenParam.ValueString = newUILanguage;
            }
         }
      }

      /// <summary>
      /// Handle value domain validating requests for the 'TimeZone', i.e. popping up an input method if needed.
      /// </summary>
      private void TimeZoneParam_BeforeChange(object sender, ParameterBeforeChangeEventArgs eventArgs)
      {
         IParameter param = (IParameter)sender;

         if (eventArgs.Part == ParameterChange.Value)
         {
            ITemplateModel templateModel = model.TemplateModel;
            bool needsRestart = false; 

            // Without a template model the change is always allowed. A refused confirmation
            // cancels the change.
            if (templateModel != null && !templateModel.ConfirmChange(ConfirmedChange.TimeZone, ref needsRestart))
            {
               // Setting Fail rejects the value before AfterChange runs, so the time zone is never
               // switched.
               eventArgs.Fail = true;
            }
         }
      }

      /// <summary>
      /// Handle UI time zone changes
      /// </summary>
      private void TimeZoneParam_AfterChange(object sender, ParameterEventArgs eventArgs)
      {
         IParameter parameter = (IParameter)sender;

         if (eventArgs.Part == ParameterChange.Value)
         {
            ChangeTimeZone(parameter);
         }
      }

      private void LocationIDParam_AfterChange(object sender, ParameterEventArgs eventArgs)
      {
            IParameter parameter = (IParameter)sender;

            if (eventArgs.Part == ParameterChange.Value)
            {
                // Persistent data is written only when the value actually differs, which avoids
                // needless writes.
                if (persistentData.LocationID != parameter.ValueString)
                {
                    persistentData.LocationID = parameter.ValueString;
                }

                if (model.CurrentViewModel != null)
                {
                    IParameter screenParam = model.CurrentViewModel.SystemParameters["LocationID"];
                    screenParam.ValueString = parameter.ValueString;
                }
            }
      }

      private void WANIPParam_AfterChange(object sender, ParameterEventArgs eventArgs)
      {
          IParameter parameter = (IParameter)sender;

          if (eventArgs.Part == ParameterChange.Value)
          {
              // Persistent data is written only when the value actually differs.
              if (persistentData.WANIP != parameter.ValueString)
              {
                  persistentData.WANIP = parameter.ValueString;
              }

              if (model.CurrentViewModel != null)
              {
                  IParameter screenParam = model.CurrentViewModel.SystemParameters["WANIP"];
                  screenParam.ValueString = parameter.ValueString;
              }
          }
      }

      /// <summary>
      /// Handle web server enabled change:
      /// 	- If on local flow, it enables or disables the web server in the instrument, updates the connected to the persistent 
      ///     memory and displays the same data in the screens
      /// 	- If on remoting flow, it enables or disables the web server in the instrument
      /// </summary>
      private void WebServerEnabled_AfterChange(object sender, ParameterEventArgs eventArgs)
      {
         IParameter parameter = (IParameter)sender;
         bool webServerEnabled = false;

         switch (eventArgs.Part)
         {
            // A local change updates the screen, persistent data and the web server. A remote one
            // only switches the web server.
            case ParameterChange.Value:
               {
                  // get the new value
                  webServerEnabled = parameter.ValueBoolean;

                  // update screen displays
                  if (model.CurrentViewModel != null)
                  {
                     IParameter screenParam = model.CurrentViewModel.SystemParameters["WebServerEnabled"];
                     screenParam.ValueBoolean = webServerEnabled;
                  }

                  // save new value to persistent data
                  persistentData.WebServerEnabled = webServerEnabled;

                  // enable or disable web server in the instrument
                  model.WebServer.EnableDisableWebServer(webServerEnabled);

                  break;
               }

            case ParameterChange.Extension:
               {
                  // get the new value
                  webServerEnabled = parameter.ValueBoolean;

                  // enable or disable web server in the instrument
                  model.WebServer.EnableDisableWebServer(webServerEnabled);

                  break;
               }
         }
      }

      /// <summary>
      /// Handle PasswordProtectBZ5503 change:
      /// 	- If on local flow, it updates the connected to the persistent memory and displays the same data in the screens
      /// 	- If on remoting flow, it does nothing
      /// </summary>
      private void PasswordProtectBZ5503_AfterChange(object sender, ParameterEventArgs eventArgs)
      {
         IParameter parameter = (IParameter)sender;
         bool passwordProtectBZ5503 = false;

         switch (eventArgs.Part)
         {
            // Only local changes are handled. Other kinds of change, including remote ones, do
            // nothing.
            case ParameterChange.Value:
               {
                  // get the new value
                  passwordProtectBZ5503 = parameter.ValueBoolean;

                  // update screen displays
                  if (model.CurrentViewModel != null)
                  {
                     IParameter screenParam = model.CurrentViewModel.SystemParameters["PasswordProtectBZ5503"];
                     screenParam.ValueBoolean = passwordProtectBZ5503;
                  }

                  // save new value to persistent data
                  persistentData.PasswordProtectBZ5503 = passwordProtectBZ5503;

                  break;
               }
         }
      }
      
      /// <summary>
      /// Handle WebServerUserName change:
      /// 	- If on local flow, it updates the corresponding users in the admin web server, updates the connected to the persistent memory and displays the same data in the screens
      /// 	- If on remoting flow, it updates the corresponding user in the admin web server
      /// </summary>
      private void WebServerUserName_AfterChange(object sender, ParameterEventArgs eventArgs)
      {
         IParameter parameter = (IParameter) sender;
         string newUserIIS = String.Empty;
         string oldUserIIS = String.Empty;

         if (eventArgs.Part == ParameterChange.Value)
         {
            // get the new value
           newUserIIS = parameter.ValueString;

            // update screen displays
            if (model.CurrentViewModel != null)
            {
               IParameter screenParam = model.CurrentViewModel.SystemParameters["WebServerUserName"];
               screenParam.ValueString = newUserIIS;
            }

            // The old name is read before it is overwritten, because SetUserPassword needs it to
            // rename the account.
            oldUserIIS = persistentData.WebServerUserName;

            // save new value to persistent data
            persistentData.WebServerUserName = newUserIIS;

            // update admin account name
            model.WebServer.SetUserPassword(newUserIIS, persistentData.WebServerPassword, oldUserIIS);

            // Be sure required user has admin role
            model.WebServer.SetUserAsAdmin(newUserIIS);
         }
      }

      /// <summary>
      /// Handle WebServerPassword change:
      /// 	- If on local flow, it updates the corresponding users in the admin web server, updates the connected to the persistent memory and displays the same data in the screens
      /// 	- If on remoting flow, it updates the corresponding user in the admin web server
      /// </summary>
      private void WebServerPassword_AfterChange(object sender, ParameterEventArgs eventArgs)
      {
         IParameter parameter = (IParameter) sender;
         string newPasswordIIS = String.Empty;

         if (eventArgs.Part == ParameterChange.Value)
         {
            // get the new value
            newPasswordIIS = parameter.ValueString;

            // if the value is the char combination for a not change, just return (handle the problem
            // when saving the parameter password to the persistent memory, to avoid problems saving
            // this char combination)
            if (newPasswordIIS == "***")
            {
               return;
            }

            // update screen displays
            if (model.CurrentViewModel != null)
            {
               IParameter screenParam = model.CurrentViewModel.SystemParameters["WebServerPassword"];
               screenParam.ValueString = newPasswordIIS;
            }

            // save new value to persistent data
            persistentData.WebServerPassword = newPasswordIIS;

            // replace login/password string with * chars to protect user
            parameter.Value = "***";

            // update admin account name
            model.WebServer.SetUserPassword(model.SystemParameters["WebServerUserName"].ValueString, newPasswordIIS, String.Empty);
         }
      }

      /// <summary>
      /// Handle WebServerGuestProtectionEnabled change:
      /// 	- If on local flow, it updates the corresponding users in the guest web server, updates the connected to the persistent memory and displays the same data in the screens
      /// 	- If on remoting flow, it enables or disables the guest web server in the instrument
      /// </summary>
      private void WebServerGuestProtectionEnabled_AfterChange(object sender, ParameterEventArgs eventArgs)
      {
         IParameter parameter = (IParameter)sender;
         bool webServerGuestProtectionEnabled = false;

         switch (eventArgs.Part)
         {
            case ParameterChange.Value:
               {
                  // get the new value
                  webServerGuestProtectionEnabled = parameter.ValueBoolean;

                  // update screen displays
                  if (model.CurrentViewModel != null)
                  {
                     IParameter screenParam = model.CurrentViewModel.SystemParameters["WebServerGuestProtectionEnabled"];
                     screenParam.ValueBoolean = webServerGuestProtectionEnabled;
                  }

                  // save new value to persistent data
                  persistentData.WebServerGuestProtectionEnabled = webServerGuestProtectionEnabled;

                  // actives/deactives guest mode parameters
                  model.SystemParameters["WebServerGuestUserName"].Enabled = webServerGuestProtectionEnabled;
                  model.SystemParameters["WebServerGuestPassword"].Enabled = webServerGuestProtectionEnabled;

                  // enable or disable guest in the web server
                  model.WebServer.EnableGuestProtection(webServerGuestProtectionEnabled);

                  break;
               }

            case ParameterChange.Extension:
               {
                  // get the new value
                  webServerGuestProtectionEnabled = parameter.ValueBoolean;

                  // actives/deactives guest mode parameters
                  model.SystemParameters["WebServerGuestUserName"].Enabled = webServerGuestProtectionEnabled;
                  model.SystemParameters["WebServerGuestPassword"].Enabled = webServerGuestProtectionEnabled;

                  // enable or disable guest in the web server
                  model.WebServer.EnableGuestProtection(webServerGuestProtectionEnabled);

                  break;
               }
         }
      }

      /// <summary>
      /// Handle WebServerGuestUserName change:
      /// 	- If on local flow, it updates the corresponding users in the admin web server, updates the connected to the persistent memory and displays the same data in the screens
      /// 	- If on remoting flow, it updates the corresponding user in the guest web server
      /// </summary>
      private void WebServerGuestUserName_AfterChange(object sender, ParameterEventArgs eventArgs)
      {
         IParameter parameter = (IParameter)sender;
         string newUserGuestIIS = String.Empty;
         string oldUserGuestIIS = String.Empty;

         if (eventArgs.Part == ParameterChange.Value)
         {
            // get the new value
            newUserGuestIIS = parameter.ValueString;

            // update screen displays
            if (model.CurrentViewModel != null)
            {
               IParameter screenParam = model.CurrentViewModel.SystemParameters["WebServerGuestUserName"];
               screenParam.ValueString = newUserGuestIIS;
            }

            // The old guest name is read before it is overwritten, so the guest account can be
            // renamed.
            oldUserGuestIIS = persistentData.WebServerGuestUserName;

            // save new value to persistent data
            persistentData.WebServerGuestUserName = newUserGuestIIS;

            // update guest account name
            model.WebServer.SetUserPassword(newUserGuestIIS, persistentData.WebServerGuestPassword, oldUserGuestIIS);
         }
      }

      /// <summary>
      /// Handle WebServerGuestPassword change:
      /// 	- If on local flow, it updates the corresponding users in the guest web server, updates the connected to the persistent memory and displays the same data in the screens
      /// 	- If on remoting flow, it updates the corresponding user in the guest web server
      /// </summary>
      private void WebServerGuestPassword_AfterChange(object sender, ParameterEventArgs eventArgs)
      {
         IParameter parameter = (IParameter)sender;
         string newPasswordGuestIIS = String.Empty;

         if (eventArgs.Part == ParameterChange.Value)
         {
            // get the new value
            newPasswordGuestIIS = parameter.ValueString;

            // if the value is the char combination for a not change, just return (handle the problem
            // when saving the parameter password guest to the persistent memory, to avoid problems saving
            // this char combination)
            if (newPasswordGuestIIS == "***")
            {
               return;
            }

            // update screen displays
            if (model.CurrentViewModel != null)
            {
               IParameter screenParam = model.CurrentViewModel.SystemParameters["WebServerGuestPassword"];
               screenParam.ValueString = newPasswordGuestIIS;
            }

            // save new value to persistent data
            persistentData.WebServerGuestPassword = newPasswordGuestIIS;

            // replace login/password string with * chars to protect user
            parameter.Value = "***";

            // update guest account name
            model.WebServer.SetUserPassword(model.SystemParameters["WebServerGuestUserName"].ValueString, newPasswordGuestIIS, String.Empty);
         }
      }

      /// <summary>
      /// Handle WebServerUserName value change, to not to duplicate its name with the guest one
      /// </summary>
      private void WebServerUserName_BeforeChange(object sender, ParameterBeforeChangeEventArgs eventArgs)
      {
         IParameter parameter = (IParameter)sender;

         if (parameter == null)
         {
            return;
         }
         
         string newUserIIS = String.Empty;

         if (eventArgs.Part == ParameterChange.Value)
         {
            // get the new value
            newUserIIS = eventArgs.NewValue.ToString();

            // Admin and guest names must differ. An equal name is refused before it reaches
            // persistent data or the web server.
            if (newUserIIS == model.SystemParameters["WebServerGuestUserName"].ValueString)
            {
               model.ShowMessage(model.Localization.GetString("GUI.Warning.UserNameEqual"), PopUpSeverity.Warning);
               eventArgs.Fail = true;
            }
         }
      }

      /// <summary>
      /// Handle WebServerGuestUserName value change, to not to duplicate its name with the normal one
      /// </summary>
      private void WebServerGuestUserName_BeforeChange(object sender, ParameterBeforeChangeEventArgs eventArgs)
      {
         IParameter parameter = (IParameter)sender;

         if (parameter == null)
         {
            return;
         }

         string newUserIIS = String.Empty;

         if (eventArgs.Part == ParameterChange.Value)
         {
            // get the new value
            newUserIIS = eventArgs.NewValue.ToString();

            // This is the counterpart of the admin-name check, and it keeps the two account names
            // distinct from either side.
            if (newUserIIS == model.SystemParameters["WebServerUserName"].ValueString)
            {
               model.ShowMessage(model.Localization.GetString("GUI.Warning.UserNameEqual"), PopUpSeverity.Warning);
               eventArgs.Fail = true;
            }
         }
      }

      /// <summary>
      /// Ambient temperature change
      /// </summary>
      private void AmbientTemperatureParam_AfterChange(object sender, ParameterEventArgs eventArgs)
      {
         IParameter parameter = (IParameter)sender;

         if (eventArgs.Part == ParameterChange.Value)
         {
            // Persistent data is written only when the value actually differs.
            if (persistentData.AmbientTemperature != parameter.ValueDouble)
            {
               persistentData.AmbientTemperature = parameter.ValueDouble;
            }

            if (model.CurrentViewModel != null)
            {
               IParameter screenParam = model.CurrentViewModel.SystemParameters["AmbientTemperature"];
               screenParam.ValueDouble = parameter.ValueDouble;
            }
         }
      }


      /// <summary>
      /// Ambient pressure change
      /// </summary>
      private void AmbientPressureParam_AfterChange(object sender, ParameterEventArgs eventArgs)
      {
         IParameter parameter = (IParameter)sender;

         if (eventArgs.Part == ParameterChange.Value)
         {
            // Persistent data is written only when the value actually differs.
            if (persistentData.AmbientPressure != parameter.ValueInt32)
            {
               persistentData.AmbientPressure = parameter.ValueInt32;
            }

            if (model.CurrentViewModel != null)
            {
               IParameter screenParam = model.CurrentViewModel.SystemParameters["AmbientPressure"];
               screenParam.ValueInt32 = parameter.ValueInt32;
            }
         }
      }


      /// <summary>
      /// Handle 'MultiUser' parameter changes - applies changes to the screen parameters as well
      /// </summary>
      private void MultiUserParam_AfterChange(object sender, ParameterEventArgs eventArgs)
      {
         IParameter parameter = (IParameter)sender;

         if (eventArgs.Part == ParameterChange.Value)
         {
            // update the persistent data
            if (persistentData.MultiUser != parameter.ValueBoolean)
            {
               persistentData.MultiUser = parameter.ValueBoolean;
            }

            // update the screen version
            if (model.CurrentViewModel != null)
            {
               IParameter screenParam = model.CurrentViewModel.SystemParameters["MultiUser"];
               screenParam.ValueBoolean = parameter.ValueBoolean;
            }
         }
      }

      /// <summary>
      /// Handle 'UseDaylightSavings' parameter changes - recalculates daylight savings and changes system time
      /// </summary>
      private void UseDaylightSavings_AfterChange(object sender, ParameterEventArgs eventArgs)
      {
         IParameter parameter = (IParameter)sender;

         if (eventArgs.Part == ParameterChange.Value)
         {
            // informs the timeThread to change modes
            lock (this)
            {
               // Switching DST on or off goes through a full time zone pass, so the thread
               // rebuilds the daylight data and corrects the clock.
               timeMode = TimeMode.TimeZone;
               eventTime.Set();
            }
         }
      }


      private void TimeZone_Changed(object sender, EventArgs e)
      {
         // signal the time thread, so it will update itself
         lock (this)
         {
            // The event may be raised on any thread, so the mode is set under the same lock the
            // time thread uses.
            timeMode = TimeMode.TimeZone;
            eventTime.Set();
         }
      }

      #endregion


      #region Remoting handlers

      /// <summary>
      /// Notification about new thread(s) in this application
      /// </summary>
      private void Thread_NewThread(object sender, EventArgs e)
      {
         PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread thread = (PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread)sender;

         if (thread != null)
         {
            IParameter parm = systemParameters["Language"];
            // Undefined parameters are skipped, so a thread created early in start-up keeps its
            // default culture.
            if (!parm.Undefined)
            {
               // Language sets the formatting culture and UILanguage sets the resource culture.
               // The two may differ.
               thread.CurrentCulture = CultureInfo.CreateSpecificCulture(parm.ValueString);
            }

            parm = systemParameters["UILanguage"];
            if (!parm.Undefined)
            {
               thread.CurrentUICulture = CultureInfo.CreateSpecificCulture(parm.ValueString);
            }
         }
      }

      /// <summary>
      /// Handle instrument connection
      /// </summary>
      private void instrumentConnectedEvent(Object sender, EventArgs e)
      {
         // This handler and the disconnect handler only set this flag. They are attached only for
         // the primary model running as an instrument.
         systemParameters["InstrumentConnected"].ValueBoolean = true;
      }

      /// <summary>
      /// Handle instrument disconnect
      /// </summary>
      private void instrumentDisconnectedEvent(Object sender, EventArgs e)
      {
         systemParameters["InstrumentConnected"].ValueBoolean = false;
      }

      #endregion

      #region SCPI Command Support

      /// <summary>
      /// Sets the date and time based up on a UTC value
      /// </summary>
      /// <param name="dateTime">UTC date and time</param>
      internal void SetUtcDateTime(DateTime dateTime)
      {
         // determine the UTC time 
         // determine if we're in DST mode

         BKTimeZone timeZone = BKTimeZone.GetTimeZoneByIndex(model.SystemParameters["TimeZone"].ValueInt32);

         // get UTC time
         int bias = timeZone.Bias;
         // Bias is in minutes and is subtracted. For example, a bias of -60 moves 12:00 to 13:00.
         dateTime = dateTime.AddMinutes(-bias);

         DaylightDateTimes daylightDateTimes = null;
         bool inDaylightSavingsPeriod = false;

         // create the daylight time variables
         daylightDateTimes = new DaylightDateTimes(timeZone, dateTime.Year);

         // find out if we're in DST mode already
         inDaylightSavingsPeriod = daylightDateTimes.InDaylightSavingsPeriod(dateTime);

         // if we're in DST, we need to include the offset in the datetime
         if (inDaylightSavingsPeriod)
         {
            // Delta is added only inside the DST period, then the result goes through the same
            // confirmation as a local time change.
            dateTime += daylightDateTimes.delta;
         }

         SetLocalDateTime(dateTime);
      }

      #endregion

      /// <summary>
      /// Because of Conditional, calls to Log are removed unless MODEL_TIME is defined, and their
      /// arguments are not evaluated then either.
      /// </summary>
      [Conditional("MODEL_TIME")]
      private void Log(String message, params object[] args)
      {
         Model.LogMessage(String.Format(message, args));
      }

      #endregion

      #endregion
   }
}
