/*
 * Base for function blocks that split their work between an event handler, created by each
 * constructor, and a computer that must be assigned through Computer before Initialize is called.
 * Initialize hands the same event handler to every input and output, links the computer back to
 * this block, lets it attach, and initializes the event handler last. Time and ScheduleCommand
 * forward to the concrete Computer, and Scheduler forwards to the event handler. Dispose releases
 * the computer and each output's data connector before the base marks the block disposed.
 */
#region Using directives

using System;

#endregion

namespace PRIROLOR.Platform.Data
{
    public abstract class BasicFunctionBlock : FunctionBlock, IBasicFunctionBlock, IBasicFunctionBlockConfigure
    {
        public override void Initialize()
        {
            foreach (IBasicFunctionInput input in Inputs)
                input.Initialize(theEventHandler);

            foreach (IBasicFunctionOutput output in Outputs)
                output.Initialize(theEventHandler);

            // Order matters here. Computer.Initialize runs Attach, which reads the block's event
            // handler and each input and output DataAccess, so FunctionBlock must be set first or
            // Attach throws "No Basic Function Block". EventHandler.Initialize then reads Computer
            // back from this block, so it comes after.
            if (theComputer != null)
            {
                theComputer.FunctionBlock = this;
                theComputer.Initialize();
            }
            else
                throw new InvalidOperationException(functionBlockName + ": No Computer");

            theEventHandler.Initialize();
        }

        protected IEventHandler theEventHandler = null;
        protected IComputer theComputer = null;

        /// <summary>
        /// BasicFunctionBlock
        /// </summary>
        protected BasicFunctionBlock()
        {
            // The event handler made here has no name and no scheduler, so EventHandler.Initialize
            // throws "No Scheduler" unless Scheduler is set before Initialize.
            theEventHandler = new EventHandler();
            theEventHandler.FunctionBlock = this;
        }

        /// <summary>
        /// BasicFunctionBlock
        /// </summary>
        /// <param name="name"></param>
        /// <param name="scheduler"></param>
        /// <param name="nInputs"></param>
        /// <param name="nOutputs"></param>
        protected BasicFunctionBlock(string name, IScheduler scheduler, int nInputs, int nOutputs)
        {
            // Creates nInputs inputs and nOutputs outputs keyed by position. For example, nInputs
            // = 2 gives "Input0" and "Input1". A count of zero or less creates none.
            theEventHandler = new EventHandler("EH of " + name, scheduler);
            theEventHandler.FunctionBlock = this;

            functionBlockName = name;
            for (int i = 0; i < nInputs; i++)
                functionBlockInputs.Add("Input" + i.ToString(), new BasicFunctionInput());
            for (int i = 0; i < nOutputs; i++)
                functionBlockOutputs.Add("Output" + i.ToString(), new BasicFunctionOutput());
        }

        public override int InputCount
        {
            get
            { return functionBlockInputs.Count; }

            // Setting the count replaces every existing input with a fresh BasicFunctionInput
            // rather than adding or trimming. Setting 3 always yields exactly Input0, Input1 and
            // Input2, and any configuration of the old inputs is dropped.
            set
            {
                functionBlockInputs.Clear();
                for (int i = 0; i < value; i++)
                    functionBlockInputs.Add("Input" + i.ToString(), new BasicFunctionInput());
            }
        }

        public override int OutputCount
        {
            get
            { return functionBlockOutputs.Count; }

            // Works like InputCount: existing outputs are discarded and Output0 to Output(n-1) are
            // recreated.
            set
            {
                functionBlockOutputs.Clear();
                for (int i = 0; i < value; i++)
                    functionBlockOutputs.Add("Output" + i.ToString(), new BasicFunctionOutput());
            }
        }

        /// <summary>
        /// EventHandler
        /// </summary>
        public IEventHandler EventHandler
        {
            get { return theEventHandler; }

            // The value is stored before the null check. A null both throws here and leaves the
            // block without a handler, so Scheduler then throws as well.
            set
            {
                theEventHandler = value;

                if (theEventHandler != null)
                    theEventHandler.FunctionBlock = this;
                else
                    throw new InvalidOperationException(functionBlockName + ": No Event Handler");
            }
        }

        /// <summary>
        /// Computer
        /// </summary>
        public IComputer Computer
        {
            get { return theComputer; }
            // There are no checks here; Initialize is where a missing computer is reported.
            set { theComputer = value; }
        }

        /// <summary>
        /// Event scheduler
        /// </summary>
        public override IScheduler Scheduler
        {
            get
            {
                if (theEventHandler != null)
                    return theEventHandler.Scheduler;
                else
                    throw new InvalidOperationException(functionBlockName + ": No Event Handler");
            }

            set
            {
                if (theEventHandler != null)
                    theEventHandler.Scheduler = value;
                else
                    throw new InvalidOperationException(functionBlockName + ": No Event Handler");
            }
        }

        /// <summary>
        /// Gets the current time.
        /// </summary>
        /// <value>
        /// Current time. 
        /// </value>
        public override long Time
        {
            // Reads the clock of the concrete Computer class, so an IComputer that is not a
            // Computer subclass causes an InvalidCastException.
            get
            {
                if (theComputer == null)
                    throw new InvalidOperationException("Time: The computer has not been set");

                return ((Computer)theComputer).Time;
            }
        }

        /// <summary>
        /// Schedule a command which will be processed when the time is reached.
        /// Can be called from the super class.
        /// </summary>
        /// <param name="time"></param>
        /// <param name="command"></param>
        /// <param name="argument"></param>
        public override void ScheduleCommand(long time, string command, object argument)
        {
            // Computer.ScheduleCommand rejects times before its current time and keeps the queue
            // ordered. The command reaches OnCommandCompleted once Computer.SetTime moves past its
            // time.
            if (theComputer == null)
                throw new InvalidOperationException("ScheduleCommand: The computer has not been set");

            ((Computer)theComputer).ScheduleCommand(time, command, argument);
        }

        /// <summary>
        /// Deallocate resources
        /// </summary>
        /// <param name="disposing"></param>
		protected override void Dispose(bool disposing)
        {
            // The disposed flag is set by base.Dispose. Placing that call in finally marks the
            // block disposed even when releasing the computer or a connector throws.
            if (!disposed)
            {
                try
                {
                    if (disposing)
                    {
                        if (theComputer != null)
                            ((Computer)theComputer).Dispose();

                        // Each output's DataConnect is disposed, and the connector is taken from
                        // the output list as it stands at disposal time.
                        for (int i = 0; i < OutputCount; i++)
                        {
                            IDataConnect connector = GetOutput(i).DataConnect;
                            connector.Dispose();
                        }
                    }
                }
                finally
                {
                    base.Dispose(disposing);
                }
            }
        }

        /// <summary>
        /// Hides the base GetInput with the basic input type. The "as" cast yields null for an
        /// element of another type, and calls through a base-typed reference still get the base
        /// version.
        /// </summary>
        public new IBasicFunctionInput GetInput(int index)
        {
            return functionBlockInputs[index] as IBasicFunctionInput;
        }

        public new IBasicFunctionOutput GetOutput(int index)
        {
            return functionBlockOutputs[index] as IBasicFunctionOutput;
        }
    }
} // End of namespace
