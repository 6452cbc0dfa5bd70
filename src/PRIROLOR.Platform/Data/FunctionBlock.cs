#region Using directives

using System;
using PRIROLOR.Platform.Utility;
using PRIROLOR.Platform.Tools;

#endregion

namespace PRIROLOR.Platform.Data
{
    /// <summary>
    /// Base class for all function blocks.
    /// </summary>
    public abstract class FunctionBlock : IFunctionBlock, IFunctionBlockConfigure, IDisposable
    {
        /// <summary>
        /// Command names passed to ScheduleCommand. This class only passes them back through
        /// CommandCompleted.
        /// </summary>
        public const string CommandReset = "reset";
        public const string CommandStart = "start";
        public const string CommandContinue = "continue";
        public const string CommandStop = "stop";

        public delegate void CommandCompletedDelegate(long time, string command, object argument);
        /// <summary>
        /// Raised through OnCommandCompleted once a Computer's time passes a command scheduled for
        /// this block.
        /// </summary>
        public event CommandCompletedDelegate CommandCompleted;



        /// <summary>
        /// The current time.
        /// </summary>
        /// <value>
        /// A virtual time value needed for off-line computations.
        /// </value>
        public abstract long Time { get; }


        /// <summary>
        /// The function block can schedule a command that will be executed when the time has been reached.
        /// </summary>
        public abstract void ScheduleCommand(long time, string command, object argument);



        /// <summary>
        /// All function blocks needs to do this, because the computer is in the system
        /// and the function block is in the user code.
        /// </summary>
        public virtual void OnCommandCompleted(long time, string command, object argument)
        {
            // With no subscribers, the completion is dropped.
            if (CommandCompleted != null)
                CommandCompleted(time, command, argument);
        }

        public IFunctionInputCollection Inputs
        {
            get { return functionBlockInputs; }
        }

        public IFunctionOutputCollection Outputs
        {
            get { return functionBlockOutputs; }
        }

        /// <summary>
        /// The setter does nothing here. BasicFunctionBlock overrides it to rebuild the inputs.
        /// </summary>
        public virtual int InputCount
        {
            get
            { return functionBlockInputs.Count; }

            set
            { }
        }

        public virtual int OutputCount
        {
            get { return functionBlockOutputs.Count; }

            set
            { }
        }

        public virtual IFunctionInput GetInput(int index)
        {
            return functionBlockInputs[index];
        }

        public virtual IFunctionOutput GetOutput(int index)
        {
            return functionBlockOutputs[index];
        }

        public virtual string Name
        {
            get { return functionBlockName; }
            set { functionBlockName = value; }
        }

        /// <summary>
        /// Set the event scheduler in derived classes
        /// </summary>
        public virtual IScheduler Scheduler
        {
            // The base class has no scheduler: it returns null and ignores assignments.
            get { return null; }
            set { } // ignored
        }

        /// <summary>
        /// Setup parameters - stored in Composite
        /// </summary>
        public IParameterCollection SetupParameters
        {
            get { return setupParameters; }
        }

        public IOutputParameters OutputParameters
        {
            get { return outputParameters; }
        }

        public virtual void Initialize()
        {}

        /// <summary>
        /// Indirectly called by all composites to set the current event scheduler each time
        /// the composite is executed.
        /// The edit-time function must call this, for all parameters which needs access to the 
        /// ScheduleEvent function. Note that ConnectParameter need to be handled as well.
        /// </summary>
        public void SetEventScheduler(IScheduler scheduler)
        {
            // Every output must implement ISignalOutput, or the cast throws InvalidCastException.
            foreach (IParameter param in outputParameters)
                param.EventScheduler = scheduler;

            foreach (IFunctionOutput output in Outputs)
            {
                foreach (IParameter signalParam in ((ISignalOutput)output).SignalOutputParameters)
                    signalParam.EventScheduler = scheduler;
            }
        }

        // Set update interval for parameters as well as signal output parameters
        public void SetUpdateInterval(int updateInterval)
        {
            // Every output must implement IUpdateInterval. Outputs are set before the output
            // parameters.
            foreach (IFunctionOutput output in Outputs)
                ((IUpdateInterval)output).SetUpdateInterval(updateInterval);

            outputParameters.SetUpdateInterval(updateInterval);
        }

        public void SetUpdateInterval(long updateInterval)
        {
            foreach (IFunctionOutput output in Outputs)
                ((IUpdateInterval)output).SetUpdateInterval(updateInterval);

            outputParameters.SetUpdateInterval(updateInterval);
        }

        public void SetUpdateInterval(TimeSpan updateInterval)
        {
            foreach (IFunctionOutput output in Outputs)
                ((IUpdateInterval)output).SetUpdateInterval(updateInterval);

            outputParameters.SetUpdateInterval(updateInterval);
        }
#region Dispose pattern (public and protected)

        /// <summary>
        /// Destructor for the class.
        /// Calls Dispose in the class.
        /// </summary>
        ~FunctionBlock()
        {
            Dispose(false);
        }

        /// <summary>
        /// Releases all instance specific resources.
        /// </summary>
        /// <see cref="Dispose(bool)" />
        public void Dispose()
        {
            GC.SuppressFinalize(this);
            Dispose(true);
        }

        /// <summary>
        /// Method for Dispose. Only disposes if disposed is false.
        /// Currently nothing is disposed.
        /// </summary>
        /// <remarks>
        /// When disposing is true the view should be disposed, it will
        /// not be disposed by garbage collector where the resources
        /// can be allocated on the include files or in other classes.
        /// </remarks>
        /// <seealso cref="IDisposable" />
        protected virtual void Dispose(bool disposing)
        {
            // The lock keeps two threads from both passing the disposed test.
            lock (this)
            {
                if (!disposed)
                {
                    // protected agains dubble Dispose. 
                    disposed = true;

                }
            }
        }
		#endregion

		public virtual event FunctionChangedHandler FunctionChanged;
		public virtual event FunctionChangingHandler FunctionChanging;
		
		protected virtual void OnFunctionChanged(FunctionChange change, object obj)
		{
			// Raised only when there are subscribers.
			if (FunctionChanged != null)
				FunctionChanged(this, new FunctionChangedEventArgs(change, obj));
		}

		/// <summary>
		/// Returns false if any handler sets Cancel. With no handlers, the change is allowed.
		/// </summary>
		protected virtual bool OnFunctionChanging(FunctionChange change, object obj)
		{
			if (FunctionChanging != null)
			{
				FunctionChangingEventArgs eventArgs = new FunctionChangingEventArgs(change, obj);
				FunctionChanging(this, eventArgs);
				return !eventArgs.Cancel;
			}
			return true;
		}


		protected bool disposed = false;
		/// <summary>
		/// Null until a name is set.
		/// </summary>
		protected string functionBlockName = null;
		protected FunctionInputCollection functionBlockInputs = new FunctionInputCollection();
		protected FunctionOutputCollection functionBlockOutputs = new FunctionOutputCollection();
		private ParameterCollection setupParameters = new ParameterCollection();
		private OutputParameters outputParameters = new OutputParameters();
	}

} // End of namespace
