/*
 * Keeps the in-memory list of timers, plus the active timer's index and start time, and mirrors
 * all of it to one XML file. The constructor loads the file once through DecodeFile. After that,
 * each accepted add or remove and each change of either active value rewrites the whole file
 * through CommitChanges. The list is sorted by name after loading and after each add, so integer
 * positions, including the stored active timer, refer to that order. A file that fails to parse is
 * deleted and the state starts empty, while a single timer whose values fail to parse is just left
 * out.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using System.Globalization;

namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// This class hold the timer-information.
    /// </summary>
    internal class TimerXMLHandler
    {
        // Max number of timers
        public const int MaxNumberOfTimers = 10;
        /// <summary>
        /// Full path of the XML file: read once by the constructor, and overwritten in full by
        /// every CommitChanges.
        /// </summary>
        string filename = "";
        /// <summary>
        /// Also the lock object for AddTimer, RemoveTimer, Count and the indexers; TimerCollection
        /// keeps an ID hashtable next to its list.
        /// </summary>
        TimerCollection timers = new TimerCollection();

        // Current active timer
        int activeTimer = -1;
        // Whan that timer && the environment should be started
        DateTime activeTimerStartTime = DateTime.MinValue;

        #region Constructor
        public TimerXMLHandler(string filename) {
            this.filename = filename;
            // With no file present, loading leaves an empty list, activeTimer at -1 and the start
            // time at MinValue.
            DecodeFile();
        }
        #endregion

        /// <summary>
        /// Accessor to the Timers.
        /// </summary>
        public TimerCollection Timers {
            get {
                // Returns the live collection itself, not a copy; TimerControl indexes it
                // directly.
                return timers;
            }
        }

        /// <summary>
        /// Accessor to the timers indexer.
        /// </summary>
        public TimerControl.TimerInformation this[string timerId] {
            get {
                lock (timers) {
                    TimerControl.TimerInformation retVal = null;
                    try {
                        // An unknown ID gives null from the hashtable, and a null ID throws and is
                        // caught, so both end as null.
                        retVal = timers[timerId];
                    } catch { }
                    return retVal;
                }
            }
        }

        /// <summary>
        /// Accessor to the timers indexr.
        /// </summary>
        public TimerControl.TimerInformation this[int timerIndex] {
            get {
                lock (timers) {
                    TimerControl.TimerInformation retVal = null;
                    try {
                        // Only the upper bound is checked here; a negative index such as -1 throws
                        // inside the list and the catch turns it into null.
                        if (timers.Count > timerIndex) {
                            retVal = timers[timerIndex];
                        }
                    } catch { }
                    return retVal;
                }
            }
        }

        /// <summary>
        /// Count the number of timers.
        /// </summary>
        public int Count {
            get {
                lock (timers) {
                    return timers.Count;
                }
            }
        }


        /// <summary>
        /// Add a timer.
        /// </summary>
        /// <param name="timerInfo">The new timer.</param>
        /// <returns>A status code indicating the result of this action.</returns>
        public TimerControl.StatusCode AddTimer(TimerControl.TimerInformation timerInfo) {
            TimerControl.StatusCode retVal = TimerControl.StatusCode.UnknownError;

            lock (timers) {
                // Repeats TimerControl's limit, so the list never grows past MaxNumberOfTimers
                // through this method either.
                if (timers.Count >= MaxNumberOfTimers)
                    return TimerControl.StatusCode.UnableToAddTimerTooManyTimersPresent;

                // The duplicate check by ID is needed because TimerCollection.Add would otherwise
                // throw from its hashtable.
                if (timers[timerInfo.ID]!=null)
                    return TimerControl.StatusCode.UnableToAddTimerTimerAlreadyPresent;

                timers.Add(timerInfo);
                // The file is written before sorting, so it holds insertion order until the next
                // write; DecodeFile sorts again on load. If the write fails, the timer stays in
                // memory and UnknownError is returned.
                retVal = CommitChanges();

                // Sorting can move entries to new positions, while activeTimer, being an index,
                // stays as it was.
                timers.SortByName();
            }

            return retVal;
        }

        /// <summary>
        /// Remove a timer based on the ID.
        /// </summary>
        /// <param name="timerID">The ID of the timer</param>
        /// <returns>A status code indicating the result of this action.</returns>
        public TimerControl.StatusCode RemoveTimer(string timerID) {
            TimerControl.StatusCode retVal;

            lock (timers) {
                if ((timerID == null) || (timerID == ""))
                    return TimerControl.StatusCode.UnableToDeleteTimeTimerNotFound;

                if (timers[timerID] == null)
                    return TimerControl.StatusCode.UnableToDeleteTimeTimerNotFound;

                // Looks the entry up by ID so that Remove gets the same object, which it drops
                // from both the hashtable and the list.
                timers.Remove(timers[timerID]);
                // As in AddTimer, a failed write leaves the timer removed in memory and returns
                // UnknownError.
                retVal = CommitChanges();
            }

            return retVal;
        }

        /// <summary>
        /// Access to the active timer property.
        /// </summary>
        public int ActiveTimer {
            get {
                return activeTimer;
            }
            set {
                // Each set rewrites the whole file, so setting ActiveTimer and then
                // ActiveTimerStartTime, as FindFirstActiveTimer does, writes it twice.
                activeTimer = value;
                Update();
            }
        }

        /// <summary>
        /// Access to the activeTimerStartTime.
        /// </summary>
        public DateTime ActiveTimerStartTime {
            get {
                return activeTimerStartTime;
            }
            set {
                activeTimerStartTime = value;
                Update();
            }
        }

        /// <summary>
        /// Update the file with the current timer information.
        /// </summary>
        public void Update() {
            // The status from CommitChanges is dropped, so callers of Update and of the two active
            // setters never see a failed write.
            CommitChanges();
        }

        /// <summary>
        /// Read all information from the file.
        /// </summary>
        private void DecodeFile() {
            if (!File.Exists(filename))
                return;

            XmlReader reader = null;

            try {
                // Read the settings from the XML-file
                XmlReaderSettings settings = new XmlReaderSettings();
                // With whitespace and comments skipped, mostly elements, end tags and text reach
                // the switch below; other node types are ignored.
                settings.ConformanceLevel = ConformanceLevel.Auto;
                settings.IgnoreWhitespace = true;
                settings.IgnoreComments = true;

                // Open the file
                reader = XmlReader.Create(filename, settings);
                if (reader == null)
                    return;

                // Holders for different variables
                string lastName = "";
                string localData = "";
                string id = "", name = "", state = "", startTime = "",
                    presetTime = "", noOfStarts = "", startEvery = "",
                    useTemplate = "", user = "";
                // These values sit outside any Timer element and are parsed only when the closing
                // Timers tag is reached.
                string activeTimerTmp = "", activeTimerStartTimeTmp = "";

                // Clear the collection
                timers.Clear();

                // Parse the file
                while (!reader.EOF && reader.Read()) {
                    switch (reader.NodeType) {
                        case XmlNodeType.Element:
                            // Remembered so that the next text node can be routed to the right
                            // field; it is not cleared on end tags.
                            lastName = reader.Name;
                            if (lastName == TimerControl.TimerName) {
                                // Reset at each Timer start tag, so a field missing from this
                                // timer, or written as an empty element, stays empty instead of
                                // carrying over from the previous timer.
                                id = name = state = startTime = presetTime = noOfStarts =
                                    startEvery = useTemplate = user = "";
                            }
                            break;
                        case XmlNodeType.EndElement:
                            if (reader.Name == TimerControl.TimerName) {
                                // Got complete timer
                                TimerState retState = TimerState.Disabled;
                                DateTime retStartTime = DateTime.Now;
                                TimeSpan retTimeSpan = new TimeSpan(0, 0, 1);
                                int retNoOfStarts = 1;
                                TimeSpan retStartEvery = new TimeSpan(0, 0, 1);

                                // All five values must parse; any failure silently drops this one
                                // timer, and reading continues with the next.
                                try {
                                    // The second argument is the number base. MaxNumberOfTimers is
                                    // 10, so this parses decimal, and Convert.ToInt32 accepts only
                                    // bases 2, 8, 10 and 16.
                                    retState = (TimerState)Convert.ToInt32(state, MaxNumberOfTimers);
                                    retStartEvery = TimeSpan.Parse(startEvery);
                                    // Invariant culture matches the format CommitChanges writes,
                                    // so the file reads back the same whatever the machine's
                                    // culture.
                                    retStartTime = DateTime.Parse(startTime, CultureInfo.InvariantCulture);
                                    // TimeSpan text is read as ToString wrote it; for example, 90
                                    // minutes is stored as 01:30:00 and parses back to 90 minutes.
                                    retTimeSpan = TimeSpan.Parse(presetTime);
                                    retNoOfStarts = Convert.ToInt32(noOfStarts, MaxNumberOfTimers);

                                    // Make the new timer
                                    TimerControl.TimerInformation timer =
                                        new TimerControl.TimerInformation(id, name, retState,
                                        retStartTime, retTimeSpan, retNoOfStarts,
                                        retStartEvery, useTemplate, user);
                                    // TimerCollection.Add throws for an ID already loaded, so the
                                    // catch drops any later duplicate. An empty ID gets a fresh
                                    // GUID from the TimerInformation constructor, so such a timer
                                    // gets a new ID on each load.
                                    timers.Add(timer);
                                } catch {
                                }
                            } else if (reader.Name == "Timers") {
                                // This is outside the per-timer try, so a value that fails to
                                // parse here goes to the outer catch, which discards every timer
                                // and deletes the file.
                                activeTimer = Convert.ToInt32(activeTimerTmp, MaxNumberOfTimers);
                                activeTimerStartTime = DateTime.Parse(activeTimerStartTimeTmp, CultureInfo.InvariantCulture);
                            }

                            break;
                        case XmlNodeType.Text:
                            localData = reader.ReadString();

                            // Text is assigned by the name of the last opened element; text under
                            // any other name is ignored.
                            switch (lastName) {
                                case TimerControl.IDName:
                                    id = localData;
                                    break;
                                case TimerControl.NameName:
                                    name = localData;
                                    break;
                                case TimerControl.StateName:
                                    state = localData;
                                    break;
                                case TimerControl.StartTimeName:
                                    startTime = localData;
                                    break;
                                case TimerControl.PresetTimeName:
                                    presetTime = localData;
                                    break;
                                case TimerControl.NoOfStartsName:
                                    noOfStarts = localData;
                                    break;
                                case TimerControl.StartEveryName:
                                    startEvery = localData;
                                    break;
                                case TimerControl.UseTemplateName:
                                    useTemplate = localData;
                                    break;
                                case TimerControl.UserName:
                                    user = localData;
                                    break;
                                case TimerControl.ActiveTimerName:
                                    activeTimerTmp = localData;
                                    break;
                                case TimerControl.ActiveTimerStartTimeName:
                                    activeTimerStartTimeTmp = localData;
                                    break;
                            }
                            break;
                    }
                }

                // Sorts once after loading, to match the name order that AddTimer keeps.
                timers.SortByName();
            } catch {
                // Clear out all timers 
                timers.Clear();

                // Only when the reader was opened is the file treated as unreadable: the active
                // state is reset and the file deleted. If XmlReader.Create itself threw, the list
                // is cleared but the file and the active values stay.
                if (reader != null) {
                    reader.Close();
                    reader = null;

                    activeTimer = -1;
                    activeTimerStartTime = DateTime.MinValue;

                    File.Delete(filename);
                }
            } finally {
                if (reader != null) {
                    // Closes the reader on the success path; after the catch it is already null.
                    reader.Close();
                    reader = null;
                }
            }
        }


        /// <summary>
        /// Commit the current changes to the actual file.
        /// </summary>
        /// <returns>Returns a statuscode, indication the result of the action.</returns>
        private TimerControl.StatusCode CommitChanges() {
            try {
                XmlWriterSettings xmlWriterSettings = new XmlWriterSettings();
                xmlWriterSettings.CloseOutput = true;
                xmlWriterSettings.Indent = true;

                // Creating the writer on the file name replaces the old contents, so each commit
                // writes the complete state from scratch.
                XmlWriter writer = XmlWriter.Create(filename, xmlWriterSettings);
                int count = timers.Count;

                writer.WriteStartElement(TimerControl.TimersName, "");

                // active timer
                writer.WriteElementString(TimerControl.ActiveTimerName, ActiveTimer.ToString());
                // Invariant culture here is what DecodeFile's DateTime.Parse expects when it reads
                // this value back.
                writer.WriteElementString(TimerControl.ActiveTimerStartTimeName,
                    ActiveTimerStartTime.ToString(CultureInfo.InvariantCulture));

                // Output them to a file
                for (int i = 0; i < count; i++) {
                    // Timers are written in the current list order, and DecodeFile sorts them
                    // again on load.
                    TimerControl.TimerInformation timer = timers[i];

                    writer.WriteStartElement(TimerControl.TimerName, "");
                    writer.WriteElementString(TimerControl.IDName, timer.ID);
                    writer.WriteElementString(TimerControl.NameName, timer.Name);
                    // State is stored as its integer value and read back with a base-10
                    // Convert.ToInt32 cast to TimerState.
                    writer.WriteElementString(TimerControl.StateName, ((int)timer.State).ToString());
                    writer.WriteElementString(TimerControl.StartTimeName, timer.StartTime.ToString(CultureInfo.InvariantCulture));
                    writer.WriteElementString(TimerControl.PresetTimeName, timer.PresetTime.ToString());
                    writer.WriteElementString(TimerControl.NoOfStartsName, timer.NoOfStarts.ToString());
                    writer.WriteElementString(TimerControl.StartEveryName, timer.StartEvery.ToString());
                    // An empty template or user gives no text node, so DecodeFile keeps that
                    // field's reset value, an empty string.
                    writer.WriteElementString(TimerControl.UseTemplateName, timer.UseTemplate);
                    writer.WriteElementString(TimerControl.UserName, timer.User);
                    writer.WriteEndElement();
                }

                writer.WriteEndElement();

                writer.Close();
                writer = null;
                return TimerControl.StatusCode.Success;
            } catch {
            }
            // Any failure while creating or writing the file ends here, and the in-memory state is
            // left as it was.
            return TimerControl.StatusCode.UnknownError;
        }
    }
}
