/*
 * Decides when a function block's computer should run, then runs it. NewData and SpaceAvailable
 * re-evaluate all conditions under a lock and, only on a transition from not ready, flag the
 * handler ready and pass it to the scheduler once. Execute calls the computer's Compute while
 * ready, then re-evaluates and returns whether the conditions still hold. The Consumed and
 * Produced methods forward entry counts to the input's or output's IDataControl. Initialize
 * requires FunctionBlock, with its Computer, and a scheduler to be set first.
 */
#region Using directives

using System;
using PRIROLOR.Platform.Tools;

#endregion

namespace PRIROLOR.Platform.Data
{
    public class EventHandler : IEventHandler, IEventHandlerConfigure, IExecute
    {
        /// <summary>
        /// EventHandler
        /// </summary>
        public EventHandler()
        {
        }

        /// <summary>
        /// BasicFunctionBlock names the handler "EH of" plus the block name and passes the block's
        /// scheduler in.
        /// </summary>
        public EventHandler(string name, IScheduler scheduler)
        {
            eventHandlerName = name;
            theScheduler = scheduler;
        }

        /// <summary>
        /// Copies the computer from the block so Execute can call Compute without going through the
        /// block. BasicFunctionBlock calls this after the computer has attached.
        /// </summary>
        public void Initialize()
        {
            if (basicFunctionBlock != null)
            {
                theComputer = ((IBasicFunctionBlockConfigure)basicFunctionBlock).Computer;
                if (theComputer == null)
                    throw new InvalidOperationException(eventHandlerName + " / EventHandler.Initialize(): No Computer");
            }
            else
                throw new InvalidOperationException(eventHandlerName + " / EventHandler.Initialize(): No Basic Function Block");

            if (theScheduler == null)
                throw new InvalidOperationException(eventHandlerName + " / EventHandler.Initialize(): No Scheduler");
        }

        /// <summary>
        /// Basic Function Block
        /// </summary>
        public virtual IBasicFunctionBlock FunctionBlock
        {
            get { return basicFunctionBlock; }
            set { basicFunctionBlock = value; }
        }

        /// <summary>
        /// EventHandler Name
        /// </summary>
        public virtual string Name
        {
            get { return eventHandlerName; }
            set { eventHandlerName = value; }
        }

        /// <summary>
        /// Scheduler
        /// </summary>
        public virtual IScheduler Scheduler
        {
            get { return theScheduler; }
            set { theScheduler = value; }
        }

        /// <summary>
        /// Conditions
        /// </summary>
        public virtual ICondition[] Conditions
        {
            // Returns a copy, so changing the returned array does not change the conditions in
            // use.
            get
            {
                int length = theConditions.Length;
                ICondition[] theBackup = new ICondition[length];
                for (int i = 0; i < length; i++)
                    theBackup[i] = theConditions[i];
                return theBackup;
            }
            // Also copies, so later edits to the caller's array are ignored. A null value throws
            // at value.Length.
            set
            {
                int length = value.Length;
                theConditions = new ICondition[length];
                for (int i = 0; i < length; i++)
                    theConditions[i] = value[i];
            }
        }

        /// <summary>
        /// Conditions test Method
        /// </summary>
        public virtual void NewData()
        {
            // Do we need to evaluate ?
            lock (this)
            {
                // The isReady guard keeps the handler from being queued twice while it waits or
                // runs. The lock makes the test and set atomic with Execute's own re-evaluation.
                if (!isReady && Evaluate())
                {
                    isReady = true;
                    theScheduler.Ready(this);
                }
            }
        }

        /// <summary>
        /// Same rule as NewData, for when an output has room again rather than an input having
        /// data.
        /// </summary>
        public virtual void SpaceAvailable()
        {
            // do test
            lock (this)
            {
                if (!isReady && Evaluate())
                {
                    isReady = true;
                    theScheduler.Ready(this);
                }
            }
        }

        /// <summary>
        /// ConsumedData - FB consumed data Method for IFunctionDebuggerProvider
        /// This may be called by clients - to report the events (mainly FBs)
        /// </summary>
        /// <param name="input"></param>
        /// <param name="noOfEntries"></param>
        public virtual void ConsumedData(IDataAccess input, int noOfEntries)
        {
            // The logging reads FunctionBlock.Name, so it needs FunctionBlock set whenever info
            // tracing is on.
            if (logger.TraceInfo)
                logger.Log("\t<{0}> Consumed Data from <{1}>: {2} entries", FunctionBlock.Name, input.Name, noOfEntries);

            ((IDataControl)input).ReleaseData(noOfEntries);
        }

        public virtual void ConsumedData(IDataAccess input, int noOfEntries, long time)
        {
            if (logger.TraceInfo)
                logger.Log("\t<{0}> Consumed Data from <{1}>: {2} entries, time = {3}",
                FunctionBlock.Name, input.Name, noOfEntries, BKDateTime.ToString(time, 0));

            ((IDataControl)input).ReleaseData(noOfEntries, time);
        }

        /// <summary>
        /// ProducedData - FB produced data Method for IFunctionDebuggerProvider
        /// This may be called by clients - to report the events (mainly FBs)
        /// </summary>
        /// <param name="output"></param>
        /// <param name="noOfEntries"></param>
        public virtual void ProducedData(IDataAccess output, int noOfEntries)
        {
            // Derives the time stamp from the last produced entry. For example, noOfEntries = 5
            // uses output.GetTime(4).
            ProducedData(output, noOfEntries, output.GetTime(noOfEntries - 1));
        }

        public virtual void ProducedData(IDataAccess output, int noOfEntries, long time)
        {
            if (logger.TraceInfo)
            {
                // A call with zero entries only advances time on the output, and is logged as a
                // synchronization instead of data.
                if (noOfEntries == 0)
                {
                    logger.Log("\t<{0}> Produced Synchronade to <{1}>, time = {2}",
                    FunctionBlock.Name, output.Name, BKDateTime.ToString(time, 0));
                }
                else
                {
                    logger.Log("\t<{0}> Produced Data to <{1}>: {2} entries, time = {3}",
                    FunctionBlock.Name, output.Name, noOfEntries, BKDateTime.ToString(time, 0));
                }
            }

            ((IDataControl)output).NewResult(noOfEntries, time);
        }

        /// <summary>
        /// Compute runs outside the lock. A NewData or SpaceAvailable arriving meanwhile sees
        /// isReady still true and does not queue the handler again. The re-evaluation afterwards
        /// decides the new isReady and the return value.
        /// </summary>
        public virtual bool Execute()
        {
            if (isReady)
            {
                if (logger.TraceInfo)
                    logger.Log("Compute() of <{0}> called, PC-Time: {1})", FunctionBlock.Name, PcTime);

                if (logger.TraceVerbose)
                {
                    int i;

                    // Logging inputs and physical position		
                    for (i = 0; i < FunctionBlock.Inputs.Count; i++)
                    {
                        IDataAccess input = ((IBasicFunctionInput)FunctionBlock.Inputs[i]).DataAccess;
                        if (input != null)
                        {
                            logger.Log("\t\t<{0}> Input {1}: <{2}>, WindowLength: {3}, ActualTime: {4}",
                            FunctionBlock.Name, i, input.Name, input.WindowLength,
                            BKDateTime.ToString(input.ActualTime, 0));
                        }
                    }

                    // Logging outputs and physical position		
                    for (i = 0; i < FunctionBlock.Outputs.Count; i++)
                    {
                        IDataAccess output = ((IBasicFunctionOutput)FunctionBlock.Outputs[i]).DataAccess;
                        if (output != null)
                        {
                            logger.Log("\t\t<{0}> Output {1}: <{2}>, WindowLength: {3}",
                            FunctionBlock.Name, i, output.Name, output.WindowLength);
                        }
                    }
                }

                theComputer.Compute();

                if (logger.TraceVerbose)
                    logger.Log("\t<{0}> exited, PC-Time: {1})", FunctionBlock.Name, PcTime);
            }

            lock (this)
            {
                // If the conditions already hold again, isReady stays true and true is returned,
                // and the warning below notes that the block was ready immediately.
                isReady = Evaluate();

                if (isReady && logger.TraceWarning)
                    Logger.Log("EventHandler.Execute() - Warning: <{0}> Immediately Ready after Compute(). PC-Time: {1}", FunctionBlock.Name, PcTime);

                return isReady;
            }
        }

        /// <summary>
        /// Condition test Method
        /// </summary>
        protected bool Evaluate()
        {
            // All conditions must pass, and the loop stops at the first failure. For example, with
            // three conditions where the second fails, i stops at 1 and the result is false. An
            // empty set also yields false, so a handler without conditions never becomes ready.
            int length = theConditions.Length;
            if (length > 0)
            {
                int i;
                for (i = 0; i < length; i++)
                {
                    if (!theConditions[i].TestCondition()) break;
                }
                if (i == length) return true;
            }
            return false;
        }

        // Private area

        // Logger
        private static Logger logger = Logger.Create(typeof(EventHandler));
        public static Logger Logger
        {
            get
            {
                return logger;
            }
        }

        private double PcTime
        {
            get
            {
                return 0.0;
            }
        }

        protected string eventHandlerName = "Basic Function Block/Event Handler: No Name";
        protected IScheduler theScheduler = null;
        /// <summary>
        /// Starts as an empty array rather than null, so Evaluate can run before Conditions is ever
        /// set.
        /// </summary>
        private ICondition[] theConditions = new ICondition[0];
        protected bool isReady = false;
        protected IBasicFunctionBlock basicFunctionBlock = null;
        protected IComputer theComputer = null;
    }

} // End of namespace
