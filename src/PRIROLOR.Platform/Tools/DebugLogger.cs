using System;
using System.Diagnostics;
using System.Globalization;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace PRIROLOR.Platform.Tools
{
    /// <summary>
    /// The handler receives the sender first passed to the dump, which stays the same as the dump
    /// spreads through all descendants.
    /// </summary>
    public delegate void DumpStatusEventHandler(object sender, DumpStatusEventArgs level);

    /// <summary>
    /// General purpose debug/trace class used to manage runtime trace output and assertions.
    /// <para>
    /// This utility class provides a superset of the functionality provided by the following 'system' classes:
    /// <see cref="System.Diagnostics.Debug"/>  and  
    /// <see cref="System.Diagnostics.Trace"/>.
    /// </para>
    /// </summary>
    public class Logger : Switch
    {
        DumpStatusEventHandler dumpStatus;

		static Hashtable loggers = new Hashtable();
		/// <summary>
		/// The global logger must be created after the loggers table, because the constructor adds
		/// itself to that table; static field order sets this.
		/// </summary>
		static Logger globalLogger = new Logger("GlobalTraceSwitch", LoggerType.Global);
        
        /// <summary>
        /// Returns the single logger for the type's full name. The first call also builds the
        /// assembly, namespace, base type and interface loggers above it under the same lock.
        /// </summary>
        public static Logger Create(Type type)
		{
            lock (loggers)
            {
                string name = type.FullName;
                Logger logger = (Logger)loggers[name];

                if (logger == null)
                {
                    logger = new Logger(name, PRIROLOR.Platform.Tools.LoggerType.Class);

                    // The loggers linked here must exist before the class logger reads their
                    // levels; each Insert recomputes this logger's level.
                    logger.SetAssemblyLogger(type);
                    logger.SetNameSpaceLogger(name);
                    logger.SetBaseTypeLogger(type);
                }

                return logger;
            }
		}

		public static Logger Create(Type type, DumpStatusEventHandler eventHandler)
		{
            Logger logger = Create(type);
			// The handler is added on every call, so calling twice with the same handler makes it
			// run twice per dump.
			logger.dumpStatus += eventHandler;
            return logger;
		}

        public static Logger Find(string name)
        {
            Logger logger;

            lock (loggers)
            {
                logger = (Logger)loggers[name];
            }

            return logger;
        }

		/// <summary>
		/// The global level is computed before the writer is initialized, so the first lines
		/// already follow the configured switch.
		/// </summary>
		static Logger()
		{
            globalLogger.UpdateTraceLevel();
			LogWriter.Initialize();
		}

		public static Logger GlobalLogger
		{
			get { return globalLogger; }
		}

		private void AddChild(Logger child)
		{
			if (childrenLoggers == null)
			{
				childrenLoggers = new ArrayList();
			}
			childrenLoggers.Add(child);
		}

		private void InsertParent(Logger parent)
		{
			if (parentLoggers == null)
			{
				parentLoggers = new ArrayList();
			}
			
			parentLoggers.Add(parent);
			parent.AddChild(this);
			UpdateTraceLevel();
		}

		private void InsertBase(Logger baseLogger)
		{
			if (baseLoggers == null)
			{
				baseLoggers = new ArrayList();
			}
			
			baseLoggers.Add(baseLogger);
			baseLogger.AddChild(this);
			UpdateTraceLevel();
		}

		private void SetAssemblyLogger(Type type)
		{
            // The suffix "Assembly" keeps the assembly's name key apart from a namespace logger of
            // the same name.
            string name = type.Assembly.GetName().Name + "Assembly";

			Logger assemblyLogger = (Logger)loggers[name];

            if (assemblyLogger == null)
            {
                assemblyLogger = new Logger(name, PRIROLOR.Platform.Tools.LoggerType.Assembly);

                assemblyLogger.InsertParent(globalLogger);
            }

            this.InsertParent(assemblyLogger);
		}
		
		private void SetNameSpaceLogger(string parent)
		{
			if (parent == null || parent == string.Empty)
				return;

            // Walks up one dot at a time; e.g. "A.B.C" gets parent "A.B", then "A.B" gets "A". A
            // name with no dot stops the chain.
            int index = parent.LastIndexOf(Type.Delimiter);
            if (index <= 0)
                return;

			string newParent = parent.Substring(0, index);

            Logger logger = (Logger)loggers[newParent];
            if (logger == null)
            {
                // Namespace loggers are typed as Assembly, and they are not linked to the global
                // logger, so they get only their own setting.
                logger = new Logger(newParent, PRIROLOR.Platform.Tools.LoggerType.Assembly);
                logger.SetNameSpaceLogger(newParent);
            }
            
            this.InsertParent(logger);
		}
		
		private void SetBaseTypeLogger(Type type)
		{
			// An open generic definition gets no base or interface loggers.
			if (type.IsGenericTypeDefinition)
				return;

			Logger logger;
            string parent;

            Type baseType = type.BaseType;
            // Object is skipped so that not every class shares one base logger.
            if (baseType != null && baseType != typeof(Object))
            {
                parent = baseType.FullName;
                logger = (Logger)loggers[parent];
                if (logger == null)
                {
                    logger = new Logger(parent, PRIROLOR.Platform.Tools.LoggerType.Class);

                    logger.SetAssemblyLogger(baseType);
                    logger.SetNameSpaceLogger(parent);
                    logger.SetBaseTypeLogger(baseType);
                }
                
                this.InsertBase(logger);
            }

            // GetInterfaces returns the inherited interfaces too, so each one becomes a direct
            // base of this logger.
            Type[] interfaces = type.GetInterfaces();
            for (int i = 0; i < interfaces.Length; ++i)
            {
                parent = interfaces[i].FullName;
                logger = (Logger)loggers[parent];
                if (logger == null)
                {
                    logger = new Logger(parent, PRIROLOR.Platform.Tools.LoggerType.Interface);
                }

                InsertBase(logger);
            }
		}

        /// <summary>
        /// traceLevel is the effective level used for output; baseTraceLevel is the part passed on
        /// to derived types through base links.
        /// </summary>
        int traceLevel;
		int baseTraceLevel;		
		string name;

		LoggerType loggerType;

		ArrayList parentLoggers;
		ArrayList baseLoggers;
		ArrayList childrenLoggers;

		private Logger(string name, LoggerType loggerType)
            : base(name, "Logger switch")
        {
            // Rejects None and any value above 5; Class, Global, Interface and Assembly fall
            // within that range.
            if (loggerType <= LoggerType.None || (int)loggerType > 5)
                throw new ArgumentOutOfRangeException("loggerType", string.Format(CultureInfo.InvariantCulture, "Logger constructor - the 'loggerType' argument is invalid (value is: '{0}'", loggerType.ToString()));

            this.name = name;
            this.loggerType = loggerType;

            // Hashtable.Add throws on a duplicate name, so every name must map to exactly one
            // logger.
            loggers.Add(name, this);
        }

        public LoggerType LoggerType
		{
			get { return loggerType; }
		}

		public string Name
		{
			get { return name; }
		}

		/// <summary>
		/// Yielding from the list lets callers iterate it without being able to change it.
		/// </summary>
		public IEnumerable<Logger> ChildrenLoggers {
            get {
                if (childrenLoggers != null)
                {
                    foreach (Logger logger in childrenLoggers)
                    {
                        yield return logger;
                    }

                }
            }
		}

		public IEnumerable<Logger> ParentLoggers {
            get {
                if (parentLoggers != null)
                {
                    foreach (Logger logger in parentLoggers)
                    {
                        yield return logger;
                    }
                    
                }
            } 
        }
		  		
        #region Debug Trace methods

        public void Log(string message)
        {
            if (!TraceError)
            {
                return;
            }
            LogWriter.Write(message);
        }

        public void Log(string format, object arg)
        {
            if (!TraceError)
            {
                return;
            }
            LogWriter.Write(String.Format(CultureInfo.InvariantCulture, format, arg));
		}

        public void Log(string format, object arg0, object arg1)
        {
            if (!TraceError)
            {
                return;
            }
            LogWriter.Write(String.Format(CultureInfo.InvariantCulture, format, arg0, arg1));
		}
        
        public void Log(string format, object arg0, object arg1, object arg2)
        {
            if (!TraceError)
            {
                return;
            }
            LogWriter.Write(String.Format(CultureInfo.InvariantCulture, format, arg0, arg1, arg2));
		}
        
        public void Log(string format, params object[] args)
        {
            if (!TraceError)
            {
                return;
            }
            string message;
            if (args.Length == 0)
                message = format;
            else
                message = String.Format(CultureInfo.InvariantCulture, format, args);
            LogWriter.Write(message);
        }

		/// <summary>
		/// Writes a trace statement (if debugging trace output is enabled, see Remarks).
		/// </summary>
		/// <param name="level">The trace level to set for the output statement(s).</param>
		/// <param name="message">A message to write.</param>
		/// <remarks>
		/// <para>
		/// If the global trace switch is set to <see cref="System.Diagnostics.TraceLevel.Off"/> then trace statements
		/// will <b>not</b> be written.
		/// </para>
		/// </remarks>
		public void LogIf(System.Diagnostics.TraceLevel level, string message)
		{
            // Checked against this logger's own effective level; e.g. Verbose (4) is dropped when
            // the level is Info (3).
            if ((int)level > traceLevel)
                return;
			Log(message);
		}

		/// <summary>
		/// Writes a trace statement (if debugging trace output is enabled, see Remarks).
		/// </summary>
		/// <param name="level">The trace level to set for the output statement(s).</param>
		/// <param name="format">A composite format string.</param>
		/// <param name="args">An object array that contains zero or more objects to format.</param>
		/// <remarks>
		/// <para>
		/// If the global trace switch is set to <see cref="Debug.TraceLevel.Off"/> then trace statements
		/// will <b>not</b> be written.
		/// </para>
		/// </remarks>
		public void LogIf(System.Diagnostics.TraceLevel level, string format, params object[] args)
		{
            if ((int)level > traceLevel)
                return;
			Log(format, args);
		}
        #endregion

        #region Logger Trace Accessors/Mutators
        /// <summary>
		/// Gets a value indicating whether error trace output is on.
		/// </summary>
		/// <value>
		/// 	Returns <c>true</c> if error trace output is on; otherwise, <c>false</c>.
		/// </value>
		public bool TraceError
		{
            get { return traceLevel >= (int)System.Diagnostics.TraceLevel.Error; }
		}

		/// <summary>
		/// Gets a value indicating whether warning trace output is on.
		/// </summary>
		/// <value>
		/// 	Returns <c>true</c> if warning trace output is on; otherwise, <c>false</c>.
		/// </value>
		public bool TraceWarning
		{
            get { return traceLevel >= (int)System.Diagnostics.TraceLevel.Warning; }
		}

        /// <summary>
		/// Gets a value indicating whether informational trace output is on.
		/// </summary>
		/// <value>
		/// Returns <c>true</c> if informational trace output is on; otherwise, <c>false</c>.
		/// </value>
		public bool TraceInfo
		{
            get { return traceLevel >= (int)System.Diagnostics.TraceLevel.Info; }
		}

        /// <summary>
		/// Gets a value indicating whether verbose trace output is on.
		/// </summary>
		/// <value>
		/// 	Returns <c>true</c> if verbose trace output is on; otherwise, <c>false</c>.
		/// </value>
		public bool TraceVerbose
		{
            get { return traceLevel >= (int)System.Diagnostics.TraceLevel.Verbose;}
		}

		/// <summary>
		/// Get or sets the the current level of output.
		/// </summary>
		public System.Diagnostics.TraceLevel Level
        {
            get { return (System.Diagnostics.TraceLevel)traceLevel; }
            // Switch values are shifted by one: 0 means inherit, and 1 to 5 mean Off to Verbose.
            // Off is set as 1, not 0.
            set { SwitchSetting = (int)value + 1; }
        }

        private System.Diagnostics.TraceLevel BaseTraceLevel
        {
            get { return (System.Diagnostics.TraceLevel)baseTraceLevel; }
        }

        public int SwitchSetting
        {
            get { return base.SwitchSetting; }
            set { base.SwitchSetting = value; }
        }

        protected override void OnSwitchSettingChanged()
        {
            int value = SwitchSetting;
			// Both checks test the value read before any correction; setting SwitchSetting again
			// runs this handler again.
			if (value < 0)
			{
				SwitchSetting = 0;
			}
			// Values above Verbose+1 (5) are limited to 5.
			if (value > (int)System.Diagnostics.TraceLevel.Verbose + 1)
			{
				SwitchSetting = (int)System.Diagnostics.TraceLevel.Verbose + 1;
			}

            UpdateTraceLevel();
        }

        /// <summary>
        /// Recomputes the effective trace level and passes it on to the children.
        /// </summary>
        private void UpdateTraceLevel()
        {
            int newTraceLevel = (int)System.Diagnostics.TraceLevel.Off;
			int newBaseTraceLevel = (int)System.Diagnostics.TraceLevel.Off;

            // Inherit mode takes the highest level among the parents, and also the highest base
            // level among base types; a base type's level spreads only through baseTraceLevel.
            if (SwitchSetting == 0)
			{
                if (parentLoggers != null)
                {
                    for (int i = 0; i < parentLoggers.Count; ++i)
                    {
                        Logger logger = (Logger)parentLoggers[i];
                        if (logger.traceLevel > newTraceLevel)
                        {
                            newTraceLevel = logger.traceLevel;
                        }
                    }
                }

                if (baseLoggers != null)
                {
                    for (int i = 0; i < baseLoggers.Count; ++i)
                    {
                        Logger logger = (Logger)baseLoggers[i];
                        if (logger.baseTraceLevel > newBaseTraceLevel)
                        {
                            newBaseTraceLevel = logger.baseTraceLevel;
                        }
                    }
                }

           		if (newBaseTraceLevel > newTraceLevel)
				{
					newTraceLevel = newBaseTraceLevel;
				}
			}
			else
			{
				// An explicit setting overrides inheritance and also becomes the level handed on
				// to derived types.
				newTraceLevel = newBaseTraceLevel = SwitchSetting - 1;
			}
            // Updates stop where nothing changed, which also ends the walk down the tree.
            if (traceLevel != newTraceLevel
             || baseTraceLevel != newBaseTraceLevel)
            {
                traceLevel = newTraceLevel;
                baseTraceLevel = newBaseTraceLevel;
                if (childrenLoggers != null)
                {
					foreach (Logger logger in childrenLoggers)
                    {
                        logger.UpdateTraceLevel();
                    }
                }
            }
        }
        #endregion

        #region Dump Trace Help

        public event DumpStatusEventHandler DumpStatus
        {
			[MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                dumpStatus += value;
            }
			[MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                dumpStatus -= value;
            }
        }

        public void Dump(System.Diagnostics.TraceLevel level)
        {
            DumpStatusEventArgs args = new DumpStatusEventArgs(level);
            OnDumpStatus(this, args);
        }
        
        /// <summary>
        /// The sender is the same object for every descendant; a null sender is replaced by this
        /// logger at the top.
        /// </summary>
        protected virtual void OnDumpStatus(object sender, DumpStatusEventArgs level)
        {
            if (sender == null)
            {
                sender = this;
            }
            if (dumpStatus != null)
            {
                dumpStatus(sender, level);
            }
            if (childrenLoggers != null)
            {
                foreach (Logger logger in childrenLoggers)
                {
                    logger.OnDumpStatus(sender, level);
                }
            }
        }

		#endregion

        public static Hashtable Loggers {
            get { 
                lock (loggers)
                {
                    // Returns a copy taken under the lock, so callers can enumerate it while
                    // loggers are still being created.
                    return new Hashtable(loggers);
                }
			}
        }
    }
}
