using System;
using System.Collections;
using System.Diagnostics;
using System.Threading;
using System.Resources;
using System.Runtime.InteropServices;

namespace PRIROLOR.Platform.Utility {
	/// <summary>
	/// Collection of performance counters that are relevant for this assembly.
	/// </summary>
	[ComVisible(false)]
	static internal class ParameterPerformanceCounters {
		//--- Constants ---
		/// <summary>
		/// Category of the performance counters.
		/// </summary>
		public const string Category = "B&K Platform Parameters";

		/// <summary>
		/// The help text associated with the category.
		/// </summary>
		public const string CategoryHelp =
			"Performance counters for B&K Platform Parameters.\r\n" +
			"These are typically used for keeping set-up values and/or measured values.";

		/// <summary>
		/// This counter provides the total number of AfterChange event
		/// raised since the counter was created / re-initialized.
		/// <para>
		/// Typically the counter is initialized at system startup.
		/// </para>
		/// </summary>
		public const string	AfterChangeEventsName = "AfterChange events";

		/// <summary>
		/// This detailed information for 'Paramter AfterChange events' counter. 
		/// </summary>
		public const string	AfterChangeEventsPerSecondName = "AfterChange events/sec";

		/// <summary>
		/// This counter provides the total number of eventhandlers that were called because of an AfterChange events
		/// since the counter was created / re-initialized.
		/// <para>
		/// Typically the counter is initialized at system startup.
		/// </para>
		/// </summary>
		public const string	AfterChangeEventHandlersName = "AfterChange eventhandlers";

		/// <summary>
		/// This detailed information for 'Paramter AfterChange eventhandlers' counter. 
		/// </summary>
		public const string	AfterChangeEventHandlersPerSecondName = "AfterChange event handlers/sec";

		/// <summary>
		/// This counter provides the total number of AfterChange event
		/// raised that didn't run in the main thread and, therefore,
		/// was synchronized using the <c>Control.Invoke</c> method.
		/// <para>
		/// Typically the counter is initialized at system startup.
		/// </para>
		/// </summary>
		public const string	AfterChangeEventsThreadName = "AfterChange events thread";

		/// <summary>
		/// This detailed information for 'Paramter AfterChange events' counter. 
		/// </summary>
		public const string	AfterChangeEventsThreadPerSecondName = "AfterChange events thread/sec";

		/// <summary>
		/// This counter provides the total number of BeforeChange event
		/// raised since the counter was created / re-initialized.
		/// <para>
		/// Typically the counter is initialized at system startup.
		/// </para>
		/// </summary>
		public const string	BeforeChangeEventsName = "BeforeChange events";

		/// <summary>
		/// This detailed information for 'Paramter BeforeChange events' counter. 
		/// </summary>
		public const string	BeforeChangeEventsPerSecondName = "BeforeChange events/sec";

		/// <summary>
		/// This counter provides the total number of EventChange event
		/// raised since the counter was created / re-initialized.
		/// <para>
		/// Typically the counter is initialized at system startup.
		/// </para>
		/// </summary>
		public const string	EventChangeEventsName = "EventChange events";

		/// <summary>
		/// This detailed information for 'Paramter EventChange events' counter. 
		/// </summary>
		public const string	EventChangeEventsPerSecondName = "EventChange events/sec";

		/// <summary>
		/// This counter provides the total number of settings loaded
		/// since the counter was created / re-initialized.
		/// <para>
		/// Typically the counter is initialized at system startup.
		/// </para>
		/// </summary>
		public const string	SettingsLoadedName = "Settings loaded";

		/// <summary>
		/// This detailed information for 'Paramter settings loaded' counter. 
		/// </summary>
		public const string	SettingsLoadedPerSecondName = "Settings loaded/sec";

		/// <summary>
		/// This application setting is used to enable/disable performance counters.
		/// <para>
		/// Typically the performance counters are disabled by default. This gives fast performance (zero overhead).
		/// </para>
		/// </summary>
		public const string	AppSettingsEnableCountersName = "ParameterPerformanceCounters";

		/// <summary>
		/// Collection of information about the counters.
		/// </summary>
		public static readonly CollectionBase	CounterInfos = null;

		// Internal variables.
		static private PerformanceCounter counterAfterChangeEvents = null;
		/// <summary>
		/// All counter fields start null and are filled only lazily by GetCounter while counters
		/// are enabled.
		/// </summary>
		static private PerformanceCounter counterAfterChangeEventsPerSecond = null;
		static private PerformanceCounter counterAfterChangeEventHandlers = null;
		static private PerformanceCounter counterAfterChangeEventHandlersPerSecond = null;
		static private PerformanceCounter counterAfterChangeEventsThread = null;
		static private PerformanceCounter counterAfterChangeEventsThreadPerSecond = null;
		static private PerformanceCounter counterBeforeChangeEvents = null;
		static private PerformanceCounter counterBeforeChangeEventsPerSecond = null;
		static private PerformanceCounter counterEventChangeEvents = null;
		static private PerformanceCounter counterEventChangeEventsPerSecond = null;
		static private PerformanceCounter counterSettingsLoaded = null;
		static private PerformanceCounter counterSettingsLoadedPerSecond = null;

		/// <summary>
		/// The table maps counter names to instances; Counter(name) returns null for names not yet
		/// created.
		/// </summary>
		static private Hashtable counters = new Hashtable();

		/// <summary>
		/// Flag that is set to <b>true</b> when counters have been created.
		/// </summary>
		static private bool countersCreated = false;
		
		/// <summary>
		/// <b>true</b> if performance counters have been initialized.
		/// </summary>
		static private bool	countersInitialized = false; 
		
		/// <summary>
		/// Flag indicating if Performance counter should run now.
		/// </summary>
		static private bool enableCounters = false;

		/// <summary>
		/// instanceName is set only by ConstructInstanceName, so counters created before that call
		/// get a null instance name.
		/// </summary>
		static private string instanceName;

		//--- Properties ---

		/// <summary>
		/// Returns the <see cref="PerformanceCounter"/> for 'Paramter AfterChange events'
		/// or ZERO if not wanted.
		/// </summary>
		static public PerformanceCounter AfterChangeEvents {
			// enableCounters is never set true in this class, so every counter property returns
			// null.
			get {
				// Enabled. Not created? then create it. MUST run atomically for performance!
				if ( enableCounters && counterAfterChangeEvents == null )
					GetCounter( AfterChangeEventsName, ref counterAfterChangeEvents );
				return counterAfterChangeEvents;
			}
		}
		/// <summary>
		/// Returns the <see cref="PerformanceCounter"/> for 'Paramter AfterChange events/sec'
		/// or ZERO if not wanted.
		/// </summary>
		static public PerformanceCounter AfterChangeEventsPerSecond {
			get {
				// Enabled. Not created? then create it. MUST run atomically for performance!
				if ( enableCounters && counterAfterChangeEventsPerSecond == null )
					GetCounter( AfterChangeEventsPerSecondName, ref counterAfterChangeEventsPerSecond );
				return counterAfterChangeEventsPerSecond;
			}
		}
		/// <summary>
		/// Returns the <see cref="PerformanceCounter"/> for 'Paramter AfterChange eventhandlers'
		/// or ZERO if not wanted.
		/// </summary>
		static public PerformanceCounter AfterChangeEventHandlers {
			get {
				// Enabled. Not created? then create it. MUST run atomically for performance!
				if ( enableCounters && counterAfterChangeEventHandlers == null )
					GetCounter( AfterChangeEventHandlersName, ref counterAfterChangeEventHandlers );
				return counterAfterChangeEventHandlers;
			}
		}
		/// <summary>
		/// Returns the <see cref="PerformanceCounter"/> for 'Paramter AfterChange eventhandlers'
		/// or ZERO if not wanted.
		/// </summary>
		static public PerformanceCounter AfterChangeEventHandlersPerSecond {
			get {
				// Enabled. Not created? then create it. MUST run atomically for performance!
				if ( enableCounters && counterAfterChangeEventHandlersPerSecond == null )
					GetCounter( AfterChangeEventHandlersPerSecondName, ref counterAfterChangeEventHandlersPerSecond );
				return counterAfterChangeEventHandlersPerSecond;
			}
		}
		/// <summary>
		/// Returns the <see cref="PerformanceCounter"/> for 'Paramter AfterChange events thread'
		/// or ZERO if not wanted.
		/// </summary>
		static public PerformanceCounter AfterChangeEventsThread {
			get {
				// Enabled. Not created? then create it. MUST run atomically for performance!
				if ( enableCounters && counterAfterChangeEventsThread == null )
					GetCounter( AfterChangeEventsThreadName, ref counterAfterChangeEventsThread );
				return counterAfterChangeEventsThread;
			}
		}
		/// <summary>
		/// Returns the <see cref="PerformanceCounter"/> for 'Paramter AfterChange events thread'
		/// or ZERO if not wanted.
		/// </summary>
		static public PerformanceCounter AfterChangeEventsThreadPerSecond {
			get {
				// Enabled. Not created? then create it. MUST run atomically for performance!
				if ( enableCounters && counterAfterChangeEventsThreadPerSecond == null )
					GetCounter( AfterChangeEventsThreadPerSecondName, ref counterAfterChangeEventsThreadPerSecond );
				return counterAfterChangeEventsThreadPerSecond;
			}
		}
		/// <summary>
		/// Returns the <see cref="PerformanceCounter"/> for 'Paramter BeforeChange events'
		/// or ZERO if not wanted.
		/// </summary>
		static public PerformanceCounter BeforeChangeEvents {
			get {
				// Enabled. Not created? then create it. MUST run atomically for performance!
				if ( enableCounters && counterBeforeChangeEvents == null )
					GetCounter( BeforeChangeEventsName, ref counterBeforeChangeEvents );
				return counterBeforeChangeEvents;
			}
		}
		/// <summary>
		/// Returns the <see cref="PerformanceCounter"/> for 'Paramter BeforeChange events/sec'
		/// or ZERO if not wanted.
		/// </summary>
		static public PerformanceCounter BeforeChangeEventsPerSecond {
			get {
				// Enabled. Not created? then create it. MUST run atomically for performance!
				if ( enableCounters && counterBeforeChangeEventsPerSecond == null )
					GetCounter( BeforeChangeEventsPerSecondName, ref counterBeforeChangeEventsPerSecond );
				return counterBeforeChangeEventsPerSecond;
			}
		}
		/// <summary>
		/// Returns the <see cref="PerformanceCounter"/> for 'Paramter EventChange events'
		/// or ZERO if not wanted.
		/// </summary>
		static public PerformanceCounter EventChangeEvents {
			get {
				// Enabled. Not created? then create it. MUST run atomically for performance!
				if ( enableCounters && counterEventChangeEvents == null )
					GetCounter( EventChangeEventsName, ref counterEventChangeEvents );
				return counterEventChangeEvents;
			}
		}
		/// <summary>
		/// Returns the <see cref="PerformanceCounter"/> for 'Paramter EventChange events/sec'
		/// or ZERO if not wanted.
		/// </summary>
		static public PerformanceCounter EventChangeEventsPerSecond {
			get {
				// Enabled. Not created? then create it. MUST run atomically for performance!
				if ( enableCounters && counterEventChangeEventsPerSecond == null )
					GetCounter( EventChangeEventsPerSecondName, ref counterEventChangeEventsPerSecond );
				return counterEventChangeEventsPerSecond;
			}
		}
		/// <summary>
		/// Returns the <see cref="PerformanceCounter"/> for 'Paramter settings loaded'
		/// or ZERO if not wanted.
		/// </summary>
		static public PerformanceCounter SettingsLoaded {
			get {
				// Enabled. Not created? then create it. MUST run atomically for performance!
				if ( enableCounters && counterSettingsLoaded == null )
					GetCounter( SettingsLoadedName, ref counterSettingsLoaded );
				return counterSettingsLoaded;
			}
		}
		/// <summary>
		/// Returns the <see cref="PerformanceCounter"/> for 'Paramter settings loaded/sec'
		/// or ZERO if not wanted.
		/// </summary>
		static public PerformanceCounter SettingsLoadedPerSecond {
			get {
				// Enabled. Not created? then create it. MUST run atomically for performance!
				if ( enableCounters && counterSettingsLoadedPerSecond == null )
					GetCounter( SettingsLoadedPerSecondName, ref counterSettingsLoadedPerSecond );
				return counterSettingsLoadedPerSecond;
			}
		}

		/// <summary>
		/// The static constructor is empty; as the CreatePerformanceCounters remarks require, it
		/// creates no counters.
		/// </summary>
		static ParameterPerformanceCounters() {
		}
	
		/// <summary>
		/// Creates all performance counters. 
		/// </summary>
		/// <remarks>
		/// This method must <u>not</u> be called in a static constructor and must <u>not</u> be
		/// called in any init- method of server object when they must be used as .NET remote 
		/// objects. The reason is that .NET's infrastructure will make a directory change 
		/// which causes subsequent failure when accessing the local file system.
		/// </remarks>
		static public void	CreatePerformanceCounters() {
			// Both the enabled and disabled paths set countersCreated, so later calls return at
			// once.
			if ( countersCreated )
				return;

			if ( !enableCounters ) {
				countersCreated = true;
				return;
			}

			countersCreated = true;
		}

		/// <summary>
		/// Initializes all performance counters. 
		/// </summary>
		/// <remarks>
		/// It can be called several times; a qualified guess
		/// is that is should be called in static constructors.
		/// </remarks>
		static public void	InitializePerformanceCounters() {
			// Initialization runs only once; the disabled path also marks it done, so enabling
			// counters later does not re-run it.
			if ( countersInitialized )
				// No sense in trying again..
				return;

			if ( !enableCounters ) {
				countersInitialized = true;
				return;
			}

			// Creation runs before the flag is set, so the create path must not call back into
			// initialization.
			CreatePerformanceCounters();

			countersInitialized = true;
		}

		/// <summary>
		/// Returns the instance of a performance counter with a requested name.
		/// </summary>
		static public PerformanceCounter Counter( string name ) {
			// This returns null for names not yet created through a property getter.
			return (PerformanceCounter)counters[ name ];
		}


		/// <summary>
		/// Increment counter with a specified value.
		/// </summary>
		[Conditional("PARAMETER_PERFMON")]
		static public void IncrementCounter( PerformanceCounter counter, long value ) {
			// A null counter, as returned when counters are disabled, is ignored.
			if ( counter != null && !counter.ReadOnly )
					counter.IncrementBy( value );
		}

		/// <summary>
		/// Set counter to a specified value.
		/// </summary>
		[Conditional("PARAMETER_PERFMON")]
		static public void SetCounter( PerformanceCounter counter, long value ) {
			// A null counter is ignored, like in IncrementCounter.
			if ( counter != null && !counter.ReadOnly )
					counter.RawValue = value;
		}

		/// <summary>
		/// Thread event that is raised when the current AppDomain is about to
		/// unload (e.g. when the server crashes or is shutting dwon).
		/// </summary>
		static private void AppDomain_Unload( object sender, EventArgs e ) {
		}

		/// <summary>
		/// Get a performance counters that is defined using Category instance
		/// </summary>
		/// <param name="counterName">Name of the performance counter.</param>
		/// <param name="counter">Local pointer to the instance of the counter.</param>
		static private void GetCounter( string counterName, ref PerformanceCounter counter ) {
			if ( counter == null ) {
				// The nested PerformanceCounter declared below is used, not System.Diagnostics',
				// and its constructor does nothing.
				counter = new PerformanceCounter( Category, counterName, instanceName, false );
				// Hashtable.Add throws on a duplicate name, so each counter name may be created
				// only once.
				counters.Add( counterName, counter );
			}
		}

		/// <summary>
		/// Sets the name of the performance counter instance.
		/// </summary>
		static private void ConstructInstanceName () {
			instanceName = "Dummy";
		}

		/// <summary>
		/// This nested class hides System.Diagnostics.PerformanceCounter within this class; all its
		/// members do nothing and return zero or false.
		/// </summary>
		public class PerformanceCounter {
			/// <summary>
			/// Gets or sets the raw (or uncalculated) value of this counter. 
			/// </summary>
			public long RawValue {
				get {
					// Always 0, and the setter discards the value.
					return 0;
				}
				set {
				}
			}
		
			/// <summary>
			/// Gets or sets a value indicating whether this counter is read-only. 
			/// </summary>
			public bool ReadOnly {
				get {
					// Always false, so the ReadOnly guards in IncrementCounter and SetCounter
					// always pass.
					return false;
				}
				set {
				}
			}

			public long Increment() { return 0; }

			/// <summary>
			/// The value is discarded, and 0 is returned regardless of the argument.
			/// </summary>
			public long IncrementBy( long value ) { return 0; }

			public PerformanceCounter( string categoryName, string counterName, string instanceName, bool readOnly ) {
			}
		}
		public enum PerformanceCounterType {
			NumberOfItems64,
		}
	}
}
