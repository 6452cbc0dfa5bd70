using System;
using System.IO;
using System.Collections;
using System.Threading;

namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// Simple Timer class used to store information about timer
    /// events. The current timer information is stored in a file
    /// in the given path.
    /// </summary>
    public class TimerControl : IDisposable
    {
        #region Declarations
        // XML names used in the XML-file
        public const string TimersName = "Timers";
        public const string TimerName = "Timer";
        public const string IDName = "TimerID";
        public const string NameName = "TimerName";
        public const string StateName = "TimerState";
        public const string StartTimeName = "TimerStartTime";
        public const string PresetTimeName = "TimerPresetTime";
        public const string NoOfStartsName = "TimerNoOfStarts";
        public const string StartEveryName = "TimerStartEvery";
        public const string UseTemplateName = "TimerUseTemplate";
        public const string UserName = "TimerUser";
        public const string StopsAtName = "TimerStopsAt";

        // Active timer name
        public const string ActiveTimerName = "ActiveTimer";
        public const string ActiveTimerStartTimeName = "ActiveTimerStartTime";

        /// <summary>
        /// Maximum number of timers
        /// </summary>
        public const int MaxNumberOfTimers = 10;

        // Filename which the single XML-file will be stored (in the given path).
        private const string filename = "timers.xml";

        // Internal dispose variable
        private bool disposed = false;

        // The timer list that is in use
        ArrayList timerList = null;

        // XML Class
        TimerXMLHandler xmlFileHandler = null;

        string timerFilename = "";
        #endregion

        #region Enum definition
        /// <summary>
        /// Defines the possible errorcodes returned by the timer-methods.
        /// </summary>
        public enum StatusCode : int {
            /// <summary>0 - All was fine</summary>
            Success = 0,
            /// <summary>1 - Too many timers present</summary>
            UnableToAddTimerTooManyTimersPresent = 1,
            /// <summary>2 - The timer is already present</summary>
            UnableToAddTimerTimerAlreadyPresent = 2,
            /// <summary>3 - The timer to delete is not present</summary>
            UnableToDeleteTimeTimerNotFound = 3,
            /// <summary>4 - An unknown error happened</summary>
            UnknownError
        }
        #endregion

        #region Class TimerInformation

        /// <summary>
        /// A class that holds the information shown about a timer.
        /// </summary>
        public class TimerInformation
        {
            string id;              // The ID of this timer
            string name;            // Name of the timer
            TimerState state;       // The state of the timer
            DateTime startTime;     // Starting time for the timer
            TimeSpan presetTime;    // Duration of the experiment
            int noOfStarts;          // Number of times to start
            TimeSpan startEvery;    // Start every x hour
            string useTemplate;     // Template that will be used (can be empty)
            string user;            // User (username) that will be given to the template.

            #region Properties
            /// <summary>Returns the ID of the timer</summary>
            public string ID { get { return id; } }
            /// <summary>Returns / sets the name of the timer</summary>
            public string Name { get { return name; } set { name = value; } }
            /// <summary>Returns / sets the state of the timer</summary>
            public TimerState State { get { return state; } set { state = value; } }
            /// <summary>Returns / sets the starttime of the timer</summary>
            public DateTime StartTime { get { return startTime; } set { startTime = value; } }
            /// <summary>Returns / sets the presettime of the timer</summary>
            public TimeSpan PresetTime { get { return presetTime; } set { presetTime = value; } }
            /// <summary>Returns / sets the number of times to start</summary>
            public int NoOfStarts { get { return noOfStarts; } set { noOfStarts = value; } }
            /// <summary>Returns / sets how often to start</summary>
            public TimeSpan StartEvery { get { return startEvery; } set { startEvery = value; } }
            /// <summary>Returns / sets the template to use when the timer starts.</summary>
            public string UseTemplate { get { return useTemplate; } set { useTemplate = value; } }
            /// <summary>Returns / sets the user to tell this timer to the template.</summary>
            public string User { get { return user; } set { user = value; } }
            #endregion

            #region Constructor
            /// <summary>
            /// The timer constructor.
            /// </summary>
            /// <param name="name">Name of the timer</param>
            /// <param name="state">The state of the timer, normally a disabled state</param>
            /// <param name="startTime">The start time</param>
            /// <param name="presetTime">The length of the timer when it start</param>
            /// <param name="noOfStarts">Number of times to start</param>
            /// <param name="startEvery">How often to start</param>
            /// <param name="useTemplate">Which template that we should use.</param>
            public TimerInformation(string name, TimerState state, DateTime startTime,
                TimeSpan presetTime, int noOfStarts, TimeSpan startEvery,
                string useTemplate, string user) : this("", name, state, 
                startTime, presetTime, noOfStarts, startEvery, 
                useTemplate, user) { }

            /// <summary>
            /// The timer constructor.
            /// </summary>
            /// <param name="id">The ID of the timer, if it's empty the ID will be inserted by the constructor</param>
            /// <param name="name">Name of the timer</param>
            /// <param name="state">The state of the timer, normally a disabled state</param>
            /// <param name="startTime">The start time</param>
            /// <param name="presetTime">The length of the timer when it starts</param>
            /// <param name="noOfStarts">Number of times to start</param>
            /// <param name="startEvery">How often to start</param>
            /// <param name="useTemplate">Which template to use</param>
            /// <param name="user">The user that started this instance</param>
            public TimerInformation(string id, string name, TimerState state, DateTime startTime,
                TimeSpan presetTime, int noOfStarts, TimeSpan startEvery, 
                string useTemplate, string user) {
                // An empty or null ID gets a new GUID, so timers created in code are always
                // distinct in the ID hashtable.
                if ((id == null) || (id=="")) {
                    this.id = Guid.NewGuid().ToString();
                } else {
                    this.id = id;
                }
                this.name = name;
                this.state = state;
                this.startTime = startTime;
                this.presetTime = presetTime;
                this.noOfStarts = noOfStarts;
                this.startEvery = startEvery;
                this.useTemplate = useTemplate;
                this.user = user;
            }
            #endregion
        }

        #endregion

        #region Constructor
        /// <summary>
        /// Constructor for the timer class.
        /// </summary>
        public TimerControl(string timerFilePath) {
            try {
                // With no path, no handler is created and timerFilename is only a marker; every
                // member that locks or reads xmlFileHandler then throws.
                if ((timerFilePath == null) || (timerFilePath== "")) {
                    timerFilename = "no file";
                } else {
                    timerFilename = Path.Combine(timerFilePath, filename);
                    xmlFileHandler = new TimerXMLHandler(timerFilename);
                }
            } catch {
            }
        }
        #endregion

        #region Properties
        /// <summary>Returns / sets the current active timer</summary>
        public int ActiveTimer {
            get { return xmlFileHandler.ActiveTimer; }
            set { xmlFileHandler.ActiveTimer = value; }
        }
        /// <summary>Returns / sets the start time of the active timer</summary>
        public DateTime ActiveTimerStartTime {
            get { return xmlFileHandler.ActiveTimerStartTime; }
            set { xmlFileHandler.ActiveTimerStartTime = value; }
        }
        #endregion

        /// <summary>
        /// This method finds the first timer which should be active. 
        /// That means the timer that will be started <em>now</em>.
        /// </summary>
        /// <returns>Index of the timer that will start now, or -1 if no timer will start now.</returns>
        public int FindFirstActiveTimer() {
            // Return value-holder
            int retVal = -1;

            // Find first active timer
            DateTime Now = DateTime.Now + TimeSpan.FromMinutes(3);
            // MaxValue is the "nothing found" marker; when no timer qualifies it is stored as the
            // active start time together with index -1.
            DateTime lastStartTime = DateTime.MaxValue;
            for (int i = 0; i < xmlFileHandler.Count; i++) {
                if (xmlFileHandler.Timers[i].State == TimerState.Enabled) {
                    // Go through the time and end at the last time this should start.
                    DateTime localStartTime = xmlFileHandler.Timers[i].StartTime;
                    
                    // The next starttime after this!
                    if (xmlFileHandler.Timers[i].NoOfStarts > 1) {
                        // Counts the original start as start 1, so the loop adds at most
                        // NoOfStarts-1 intervals. Example: start 08:00, every 2h, 3 starts,
                        // now+3min 13:00 gives 10:00, then 12:00, then stops; 12:00 is still
                        // before the cutoff, so the timer is not picked.
                        int counter = 1;
                        // A zero StartEvery would leave the time unchanged; the loop still ends,
                        // because the counter reaches NoOfStarts.
                        while (localStartTime < Now) {
                            localStartTime += xmlFileHandler.Timers[i].StartEvery;

                            counter++;
                            // With NoOfStarts of 0 or 1 this branch is skipped and only StartTime
                            // itself is considered.
                            if (counter >= xmlFileHandler.Timers[i].NoOfStarts)
                                break;
                        }
                    }

                    // Should start at least three minutes from now, earliest wins
                    if ((localStartTime >= Now) &&
                        (localStartTime < lastStartTime)) {
                        lastStartTime = localStartTime;
                        retVal = i;
                    }
                }
            }

            // Setting either property rewrites the XML file, so every call to this method writes
            // the file twice.
            ActiveTimer = retVal;
            ActiveTimerStartTime = lastStartTime;
            return retVal;
        }

        /// <summary>
        /// Indexer that find a timer based on the ID of the timer.
        /// </summary>
        public TimerInformation this[string timerId] {
            get {
                // The lookup runs under the handler's lock so it cannot see the collection halfway
                // through an add, remove or sort.
                lock (xmlFileHandler) {
                    TimerInformation retVal = null;
                    try {
                        retVal = xmlFileHandler[timerId];
                    } catch { }
                    return retVal;
                }
            }
        }

        /// <summary>
        /// Indexer that finds a timer based on the number of the timer (0...Count-1).
        /// </summary>
        public TimerInformation this[int timerIndex] {
            get {
                lock (xmlFileHandler) {
                    TimerInformation retVal = null;
                    try {
                        // Only the upper bound is checked; a negative index throws inside the try
                        // and yields null.
                        if (xmlFileHandler.Timers.Count > timerIndex) {
                            retVal = xmlFileHandler.Timers[timerIndex];
                        }
                    } catch { }
                    return retVal;
                }
            }
        }

        /// <summary>
        /// The current number of timers.
        /// </summary>
        public int Count { 
            get { 
                lock (xmlFileHandler) {
                    return xmlFileHandler.Timers.Count;
                }
            } 
        }

        /// <summary>
        /// Add a timer to the system.
        /// </summary>
        /// <param name="timerInfo">The timer to add.</param>
        /// <returns>A status code, that gives more information.</returns>
        public StatusCode AddTimer(TimerInformation timerInfo) {
            lock (xmlFileHandler) {
                // Checked here and again in the handler; either check alone keeps the list at
                // MaxNumberOfTimers.
                if (xmlFileHandler.Count >= MaxNumberOfTimers)
                    return StatusCode.UnableToAddTimerTooManyTimersPresent;
            
                return xmlFileHandler.AddTimer(timerInfo);
            }

        }

        /// <summary>
        /// Remove a timer from the system
        /// </summary>
        /// <param name="timerID">The ID of the timer to remove</param>
        /// <returns>A status code, that gives more information.</returns>
        public StatusCode RemoveTimer(string timerID) {
            lock (xmlFileHandler) {
                // Also checked by the handler; rejecting here avoids a lookup with an empty ID.
                if ((timerID == null) || (timerID=="")) {
                    return StatusCode.UnableToDeleteTimeTimerNotFound;
                }
            
                return xmlFileHandler.RemoveTimer(timerID);
            }
        }

        /// <summary>
        /// Saves the current timer-information to a file.
        /// </summary>
        public void Update() {
            lock (xmlFileHandler) {
                xmlFileHandler.Update();
            }
        }

        /// <summary>
        /// Returns the template used for the active timer.
        /// </summary>
        public string ActiveTimerTemplate {
            get {
                // ActiveTimer is an index into the name-sorted list, so adding or removing a timer
                // after FindFirstActiveTimer can shift it onto another timer, or past the end,
                // where the indexer returns null.
                TimerInformation timer = (ActiveTimer != -1) ? this[ActiveTimer] : null;
                if (timer != null)
                    return timer.UseTemplate;

                return "";
            }
        }

        /// <summary>
        /// Returns the user of the active timer.
        /// </summary>
        public string ActiveTimerUser {
            get {
                TimerInformation timer = (ActiveTimer != -1) ? this[ActiveTimer] : null;
                if (timer != null)
                    return timer.User;

                return "";
            }
        }

        /// <summary>
        /// Returns true, if the active timer will start
        /// </summary>
        public bool TimerStart {
            get { 
                // Only reports that FindFirstActiveTimer found a candidate; it does not compare
                // the start time with the clock.
                return (ActiveTimer != -1);
            }
        }

        /// <summary>
        /// Returns the presettimer for the active timer
        /// </summary>
        public TimeSpan ActiveTimerPresetTime {
            get {
                TimerInformation timer = (ActiveTimer != -1) ? this[ActiveTimer] : null;
                if (timer != null)
                    return timer.PresetTime;
                else
                    return new TimeSpan(0);
            }
        }

        #region IDisposable Members

        /// <summary>
        /// Dispose function
        /// </summary>
        public void Dispose() {
            // The finalizer is suppressed before Dispose(true) runs; no finalizer is declared, so
            // the order has no effect.
            GC.SuppressFinalize(this);
            Dispose(true);
        }

        /// <summary>
        /// Dispose function
        /// </summary>
        /// <param name="disposing">Are we disposing now?</param>
        void Dispose(bool disposing) {
            if (!this.disposed) {
                if (disposing) {
                    // Only timerList is released; the XML handler and its file are left as they
                    // are.
                    if (timerList!=null) {
                        timerList.Clear();
                        timerList = null;
                    }
                    disposed = true;
                }
            }
        }

        #endregion
    }
}
