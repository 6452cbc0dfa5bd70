using System;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.CompilerServices;
using PRIROLOR.Platform.Utility.DotNETExtensions.System.Diagnostics;

namespace PRIROLOR.Platform.Tools
{
	/// <summary>
	/// General purpose debug/trace class used to manage runtime trace output and assertions.
	/// <para>
	/// This utility class provides a superset of the functionality provided by the following 'system' classes:
	/// <see cref="System.Diagnostics.Debug"/>  and  
	/// <see cref="System.Diagnostics.Trace"/>.
	/// </para>
	/// </summary>
	public static class Debug
	{
		#region Public Static methods

		/// <summary>
		/// Writes a trace statement (if debugging trace output is enabled, see Remarks).
        /// The format string and any arguments are formatted following the "InvariantCulture" rules.
		/// </summary>
		/// <param name="format">A composite format string.</param>
        /// <param name="args">An object array that contains zero or more objects to format.</param>
		/// <remarks>
		/// <para>
		/// If the global trace switch is set to <see cref="Debug.TraceLevel.Off"/> then trace statements
		/// will <b>not</b> be written.
		/// </para>
		/// </remarks>
		public static void Trace(string format, params object[] args)
		{
			// The global switch acts as a master gate: below Error nothing is written, whatever
			// the other arguments say.
			if (!globalTraceSwitch.TraceError)
				return;

            string message;
            // With no arguments the format is written as is, so braces in a plain message are
            // never parsed as placeholders.
            if (args.Length == 0)
                message = format;
            else
                message = String.Format(CultureInfo.InvariantCulture, format, args);

            LogWriter.Write(message);
        }

		/// <summary>
		/// Writes a trace statement (if debugging trace output is enabled, see Remarks).
        /// The format string and any arguments are formatted following the "InvariantCulture" rules.
		/// </summary>
		/// <param name="traceThis">Specifies whether the trace statement should actually be written to the trace output.</param>
		/// <param name="format">A composite format string.</param>
        /// <param name="args">An object array that contains zero or more objects to format.</param>
		public static void Trace(bool traceThis, string format, params object[] args)
		{
			if (!globalTraceSwitch.TraceError)
				return;

			if (!traceThis)
				return;

            string message;
            if (args.Length == 0)
                message = format;
            else
                message = String.Format(CultureInfo.InvariantCulture, format, args);

            LogWriter.Write(message);
        }

		/// <summary>
		/// Writes a trace statement (if debugging trace output is enabled, see Remarks).
        /// The format string and any arguments are formatted following the "InvariantCulture" rules.
        /// </summary>
		/// <param name="traceLevel">The trace level to set for the output statement(s).</param>
		/// <param name="format">A composite format string.</param>
        /// <param name="args">An object array that contains zero or more objects to format.</param>
		public static void Trace(TraceLevel traceLevel, string format, params object[] args)
		{
			if (!globalTraceSwitch.TraceError)
				return;

			// Off as a message level means the message is never written.
			if (traceLevel == TraceLevel.Off)
				return;

			// The message is written only when its level is no more detailed than the global
			// level; e.g. Info (3) is dropped under a global Warning (2).
			if ((int)globalTraceSwitch.Level < (int)traceLevel)
				return;

            string message;
            if (args.Length == 0)
                message = format;
            else
                message = String.Format(CultureInfo.InvariantCulture, format, args);

            LogWriter.Write(message);
        }

		/// <summary>
		/// Writes a trace statement (if debugging trace output is enabled, see Remarks).
        /// The format string and any arguments are formatted following the "InvariantCulture" rules.
        /// </summary>
		/// <param name="traceSwitch">The object used to to set the trace level.</param>
		/// <param name="format">A composite format string.</param>
		/// <param name="args">An object array that contains zero or more objects to format.</param>
		/// <remarks>
		/// <para>
		/// If the global trace switch is set to <see cref="Debug.TraceLevel.Off"/> then trace statements
		/// will <b>not</b> be written.
		/// </para>
		/// </remarks>
		public static void Trace(TraceSwitch traceSwitch, string format, params object[] args)
		{
			// The Error level passed here is not used by this TraceOn overload; the switch's own
			// level is compared with the global level.
			if(!TraceOn(traceSwitch, Debug.TraceLevel.Error))
				return;

            string message;
            if (args.Length == 0)
                message = format;
            else
                message = String.Format(CultureInfo.InvariantCulture, format, args);

            LogWriter.Write(message);
        }

		/// <summary>
		/// Writes a trace statement (if debugging trace output is enabled, see Remarks).
        /// The format string and any arguments are formatted following the "InvariantCulture" rules.
        /// </summary>
		/// <param name="boolSwitch">The BooleanSwitch used to to set the enable trace output.</param>
		/// <param name="format">A composite format string.</param>
		/// <param name="args">An object array that contains zero or more objects to format.</param>
		/// <remarks>
		/// <para>
		/// If the global trace switch is set to <see cref="Debug.TraceLevel.Off"/> then trace statements
		/// will <b>not</b> be written.
		/// </para>
		/// </remarks>
		public static void Trace(BooleanSwitch boolSwitch, string format, params object[] args)
		{
			// The line is written only when the switch is enabled and the global level reaches
			// Error.
			if(!TraceOn(boolSwitch, Debug.TraceLevel.Error))
				return;

            string message;
            if (args.Length == 0)
                message = format;
            else
                message = String.Format(CultureInfo.InvariantCulture, format, args);

            LogWriter.Write(message);
        }

		/// <summary>
		/// Checks for a condition; if the condition is false, outputs the detailed message and displays a message box
		/// that shows the call stack (if Debug Trace output is <see cref="Debug.TraceLevel.Verbose"/>);.
		/// </summary>
		/// <param name="condition">The condition to check.</param>
		public static void Assert(bool condition)
		{
            PRIROLOR.Platform.Utility.DotNETExtensions.System.Diagnostics.Trace.Assert(condition);
        }

		/// <summary>
		/// Checks for a condition; if the condition is false, displays a message box
		/// that shows the call stack (if Debug Trace output is <see cref="Debug.TraceLevel.Verbose"/>).
		/// </summary>
        /// <param name="condition">The condition to check.</param>
		/// <param name="message">A message to display if the condition is false.</param>
		public static void Assert(bool condition, string message)
		{
            PRIROLOR.Platform.Utility.DotNETExtensions.System.Diagnostics.Trace.Assert(condition, message);
        }

		/// <summary>
		/// Checks for a condition; if the condition is false, displays a message box
		/// that shows the call stack and displays a more detailed message.
		/// </summary>
		/// <param name="condition">The condition to check.</param>
		/// <param name="message">A message to display if the condition is false.</param>
		/// <param name="detailMessage">A detailed message to display if the condition is false.</param>
		public static void Assert(bool condition, string message, string detailMessage)
		{
            PRIROLOR.Platform.Utility.DotNETExtensions.System.Diagnostics.Trace.Assert(condition, message, detailMessage);
        }

        /// <summary>
        /// Checks for two object reference for equality.
        /// </summary>
        /// <param name="o1">One reference to compare to.</param>
        /// <param name="o2">The other reference to compare to.</param>
        public static void AssertEquals(object o1, object o2)
        {
            AssertEquals(o1, o2, null);
        }

		/// <summary>
		/// Checks for two object reference for equality.
		/// </summary>
		/// <param name="o1">One reference to compare to.</param>
		/// <param name="o2">The other reference to compare to.</param>
        /// <param name="description">Message to show along with the assertion.</param>
		public static void AssertEquals(object o1, object o2, string description)
		{
			// Reference equality, or both null, passes at once without calling Equals.
			if (o1 == o2)
				return;

            // The message text is built before the comparison, so ToString is called on both
            // objects even when Equals then passes.
            string message = "AssertEquals(" + (o1 != null ? o1.ToString() : "null") + ", " + (o2 != null ? o2.ToString() : "null") + ")";

            // Exactly one side is null here, so the assertion always fails.
            if (o1 == null || o2 == null)
                // At least one is null (and the other is not, as per the test above)
                Assert(false, message, description);  // fail
            else
                Assert(o1.Equals(o2), message, description);
        }

        /// <summary>
        /// Emits an error message, and displays a message box that shows the call stack.
        /// </summary>
		/// <param name="message">A message to display.</param>
        public static void Fail(string message)
        {
            PRIROLOR.Platform.Utility.DotNETExtensions.System.Diagnostics.Trace.Fail(message);
        }

		/// <summary>
		/// Emits an error message and a detailed error message, and displays a message box that shows the call stack.
		/// </summary>
		/// <param name="message">A message to display.</param>
		/// <param name="detailMessage">A detailed message to display.</param>
		public static void Fail(string message, string detailMessage)
		{
            PRIROLOR.Platform.Utility.DotNETExtensions.System.Diagnostics.Trace.Fail(message, detailMessage);
        }
        #endregion

        #region Public Static Properties

        /// <summary>
        /// Gets a value indicating whether error trace output is on.
        /// </summary>
        /// <value>
        /// Returns <c>true</c> if error trace output is on; otherwise, <c>false</c>.
        /// </value>
        public static bool TraceError
        {
            get { return globalTraceSwitch.TraceError; }
        }

        /// <summary>
		/// Gets a value indicating whether warning trace output is on.
		/// </summary>
		/// <value>
		/// 	Returns <c>true</c> if warning trace output is on; otherwise, <c>false</c>.
		/// </value>
		public static bool TraceWarning
		{
            get { return globalTraceSwitch.TraceWarning; }
		}

        /// <summary>
		/// Gets a value indicating whether informational trace output is on.
		/// </summary>
		/// <value>
        /// Returns <c>true</c> if informational trace output is on; otherwise, <c>false</c>.
		/// </value>
		public static bool TraceInfo
		{
            get { return globalTraceSwitch.TraceInfo; }
		}

		/// <summary>
		/// Gets a value indicating whether verbose trace output is on.
		/// </summary>
		/// <value>
		/// 	Returns <c>true</c> if verbose trace output is on; otherwise, <c>false</c>.
		/// </value>
		public static bool TraceVerbose
		{
            get { return globalTraceSwitch.TraceVerbose; }
		}

		/// <summary>
		/// Gets the global <see cref="TraceLevel"/> controlling the release output.
		/// </summary>
        /// <value>
        /// A <see cref="Debug.TraceLevel"/> specifying the global trace output level.
        /// </value>
        public static TraceLevel GlobalTraceLevel
        {
            // Debug.TraceLevel mirrors the numbering of System.Diagnostics.TraceLevel (Off=0 to
            // Verbose=4), so the plain casts keep the meaning.
            get { return (TraceLevel)globalTraceSwitch.Level; }
            // This goes through Logger.Level, which recomputes the global level and passes it to
            // every logger that inherits it.
            set { globalTraceSwitch.Level = (System.Diagnostics.TraceLevel)value; }
        }

        /// <summary>
        /// Gets or sets whether the source of trace statements should be indicated at the beginning of each output line.
        /// </summary>
        /// <value>
        /// Returns <c>true</c> if the source is shown; otherwise, <c>false</c>.
        /// </value>
        public static bool ShowOrigin
        {
            get { return LogWriter.ShowOrigin; }
            set { LogWriter.ShowOrigin = value; }
        }

        /// <summary>
        /// Gets or sets whether the current time should be emitted in each trace line.
        /// </summary>
        /// <value>
        /// Returns <c>true</c> if current time is shown; otherwise, <c>false</c>.
        /// </value>
        public static bool ShowTime
        {
            get { return LogWriter.ShowTime; }
            set { LogWriter.ShowTime = value; }
        }

        /// <summary>
        /// Gets or sets whether the current thread should be emitted in each trace line.
        /// </summary>
        /// <value>
        /// Returns <c>true</c> if current thread is shown; otherwise, <c>false</c>.
        /// </value>
        public static bool ShowThread
        {
            get { return LogWriter.ShowThread; }
            set { LogWriter.ShowThread = value; }
        }

        /// <summary>
        /// Gets or sets whether the current context should be emitted in each trace line.
        /// </summary>
        /// <value>
        /// Returns <c>true</c> if current context is shown; otherwise, <c>false</c>.
        /// </value>
        public static bool ShowContext
        {
            get { return LogWriter.ShowContext; }
            set { LogWriter.ShowContext = value; }
        }

        /// <summary>
        /// Gets or sets whether the application domain should be emitted in each trace line.
        /// </summary>
        /// <value>
        /// Returns <c>true</c> if application domain is shown; otherwise, <c>false</c>.
        /// </value>
        public static bool ShowAppdomain
        {
            get { return LogWriter.ShowAppdomain; }
            set { LogWriter.ShowAppdomain = value; }
        }

        /// <summary>
        /// Gets or sets whether the current machine should be emitted in each trace line.
        /// </summary>
        /// <value>
        /// Returns <c>true</c> if the current machine is shown; otherwise, <c>false</c>.
        /// </value>
        public static bool ShowMachine
        {
            get { return LogWriter.ShowMachine; }
            set { LogWriter.ShowMachine = value; }
        }

        #endregion

        #region TraceSwitch class
        /// <summary>
		/// This is a type-safe version of the system <see cref="System.Diagnostics.TraceSwitch"/> class.
		/// </summary>
		public class TraceSwitch : System.Diagnostics.TraceSwitch
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="TraceSwitch"/> class.
            /// </summary>
            /// <param name="displayName">The name of the switch found in the configuration file.</param>
            /// <param name="description">The description of the switch found in the configuration file.</param>
            public TraceSwitch(string displayName, string description)
                :
                base(displayName, description)
            {
            }

            /// <summary>
            /// Gets or sets a Debug.TraceLevel that indicates the current trace setting for this switch.
            /// </summary>
            public new TraceLevel Level
            {
                // The cast depends on both enums using the same numbers for each level.
                get { return (TraceLevel)base.Level; }
                set { base.Level = (System.Diagnostics.TraceLevel)value; }
            }
        }
        #endregion

        #region BooleanSwitch class
        /// <summary>
		/// This is a type-safe version of the system <see cref="System.Diagnostics.BooleanSwitch"/> class.
		/// </summary>
		public class BooleanSwitch : System.Diagnostics.BooleanSwitch
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="BooleanSwitch"/> class.
            /// </summary>
            /// <param name="displayName">The name of the switch found in the configuration file.</param>
            /// <param name="description">The description of the switch found in the configuration file.</param>
            public BooleanSwitch(string displayName, string description)
                :
                base(displayName, description)
            {
            }
        }
        #endregion

        #region Listeners class
        /// <summary>
		/// This class wraps the 'system' <see cref="System.Diagnostics.TraceListenerCollection"/> class 
		/// and the debugging/trace output <see cref="System.Diagnostics.TraceListener"/> instances used by
		/// Debug and <see cref="System.Diagnostics.Trace"/> utility classes.
		/// </summary>
		public class Listeners
		{
            /// <summary>
            /// Clears the list of trace listeners (all of them are removed).
            /// </summary>
            public static void Clear()
            {
                // This clears the listener list owned by Utility.DotNETExtensions Trace, not the
                // System.Diagnostics Trace list.
                PRIROLOR.Platform.Utility.DotNETExtensions.System.Diagnostics.Trace.Listeners.Clear();
            }

            /// <summary>
            /// Adds a new listener to the list.
            /// </summary>
            /// <param name="theListener">The listener to add.</param>
            /// <returns>The zero-based index at which the new listener is inserted.</returns>
            public static int Add(System.Diagnostics.TraceListener theListener)
            {
                return PRIROLOR.Platform.Utility.DotNETExtensions.System.Diagnostics.Trace.Listeners.Add(theListener);
            }
		}
		#endregion
        
        #region TraceLevel enum
        /// <summary>
		/// Specifies trace output.
		/// </summary>
		public enum TraceLevel
		{
			/// <summary>
			/// Output no tracing and debugging messages. (This is the default.)
			/// </summary>
			Off = 0,
			/// <summary>
			/// Output error-handling messages.
			/// </summary>
			Error = 1,
			/// <summary>
			/// Output warnings and error-handling messages.
			/// </summary>
			Warning = 2,
			/// <summary>
			/// Output informational messages, warnings, and error-handling messages.
			/// </summary>
			Info = 3,
			/// <summary>
			/// Output all debugging and tracing messages.
			/// </summary>
			Verbose = 4
		}
        #endregion

        #region Private members


        //all the public properties come from here.
        private static Logger globalTraceSwitch = Logger.GlobalLogger;

        /// <summary>
        /// The level argument is not used; the switch is checked against the global level instead.
        /// </summary>
        private static bool TraceOn(TraceSwitch sw, TraceLevel level)
        {
            if (!globalTraceSwitch.TraceError)
                return false;

            if (sw.Level == TraceLevel.Off)
                return false;

            // A switch set more detailed than the global level suppresses output rather than being
            // capped at it; e.g. a Verbose switch under a global Info writes nothing.
            if ((int)sw.Level > (int)globalTraceSwitch.Level)
                return false;

            return true;
        }
        private static bool TraceOn(BooleanSwitch sw, TraceLevel level)
        {
            if (!globalTraceSwitch.TraceError)
                return false;

            if (sw.Enabled == false)
                return false;

            // The message level passed in, not the switch, is compared with the global level.
            if ((int)level > (int)globalTraceSwitch.Level)
                return false;

            return true;
        }
        #endregion

    }
}
