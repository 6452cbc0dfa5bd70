#region Using directives

using System;
using PRIROLOR.Platform.Tools;
using System.Collections;

#endregion

namespace PRIROLOR.Platform.Data
{

    /// <summary>
    /// Summary description for Computer.
    /// </summary>
    public abstract class Computer : IComputer, IComputerConfigure, IDisposable
    {
        protected Computer()
        {
        }

        /// <summary>
        /// Removes all scheduled commands and resets the time.
        /// </summary>
        public void ResetScheduledCommands()
        {
            lock (commands)
            {
                commands.Clear();
                currentTime = 0;
            }
        }

        /// <summary>
        /// Set the time and remove the scheduled commands
        /// </summary>
        public void SetTime(long newTime)
        {
            // Due commands are collected under the lock and reported after it is released, so the
            // completion callbacks run without holding the list.
            ArrayList completedCommands = new ArrayList();
            int commandsCount;
            long oldTime;
            int i;
            ScheduledCommand command;

            lock (commands)
            {
                oldTime = currentTime;
                currentTime = newTime;

                commandsCount = commands.Count;

                // With nothing scheduled, only the time moves forward.
                if (commandsCount == 0)
                    return;

                // The list is sorted, so the scan stops at the first command later than newTime.
                // With times 5, 5, 8, 12 and newTime 8, the first three are due and 12 stays.
                for (i = 0; i < commandsCount; i++)
                {
                    if (((ScheduledCommand)commands[i]).time > newTime)
                        break;

                    command = (ScheduledCommand)commands[i];

                    // A due command earlier than the previous time was passed over by an earlier
                    // SetTime, and this is treated as an error.
                    if (command.time < oldTime)
                        throw new ApplicationException("SetTime: Found a command that was too old to execute.");

                    completedCommands.Add(command);
                }

                // i is the number of due commands counted above, so exactly the collected commands
                // are removed.
                commands.RemoveRange(0, Math.Min(commands.Count, i));
            }

            commandsCount = completedCommands.Count;

            // Commands are reported in time order through the owning block. The cast requires the
            // block to be a FunctionBlock.
            for (i = 0; i < commandsCount; i++)
            {
                ScheduledCommand scheduledCommand = (ScheduledCommand)completedCommands[i];
                ((FunctionBlock)basicFunctionBlock).OnCommandCompleted(scheduledCommand.time, scheduledCommand.command, scheduledCommand.argument);
            }
        }

        /// <summary>
        /// Gets the current time for the <see cref="Computer">Computer</see>.
        /// </summary>
        /// <value>
        /// Current time. 
        /// </value>
        public long Time
        {
            get { return currentTime; }
        }

        /// <summary>
        /// Schedule a command which will be processed when the time is reached.
        /// </summary>
        public void ScheduleCommand(long time, string command, object argument)
        {
            ScheduledCommand cmd;
            int commandsCount;
            int i;

            lock (commands)
            {
                // A command at exactly the current time is accepted.
                if (time < currentTime)
                    throw new ArgumentException("ScheduleCommand: A command cannot be scheduled in the past");

                cmd = new ScheduledCommand(time, command, argument);

                commandsCount = commands.Count;

                if (commandsCount == 0)
                {
                    commands.Add(cmd);
                    return;
                }

                // insert ordered by time
                i = commandsCount - 1;
                // Walk back from the end past later commands only. A new command therefore goes
                // after any commands with the same time: inserting 5 into 3, 5, 5, 9 puts it at
                // index 3.
                while (i >= 0 && ((ScheduledCommand)commands[i]).time > time)
                    i--;

                commands.Insert(i + 1, cmd);
            }
        }

        /// <summary>
        /// Gets any scheduled commands for the given time. The returned array can be zero length (null is not returned)
        /// but never null.
        /// the array will contain all the commands in the scheduled order.
        /// </summary>
        /// <param name="time"></param>
        /// <returns></returns>
        public ScheduledCommand[] GetScheduledCommands(long time)
        {
            int commandsCount;
            int i;

            lock (commands)
            {
                Debug.Assert(time >= currentTime);

                // Equal times are next to each other in the sorted list, so the match runs from
                // the first hit to the first different time. The result holds the same command
                // objects in scheduled order.
                commandsCount = commands.Count;

                // search for the start element
                for (i = 0; i < commandsCount && time != ((ScheduledCommand)commands[i]).time; i++) ;

                if (i < commandsCount)
                {
                    // loop to end element
                    int endIndex;
                    for (endIndex = i; endIndex < commandsCount && ((ScheduledCommand)commands[endIndex]).time == time; endIndex++) ;

                    // make a copy of the commands
                    ScheduledCommand[] scheduledCommands = new ScheduledCommand[endIndex - i];
                    int j = 0;
                    while (i < endIndex)
                        scheduledCommands[j++] = (ScheduledCommand)commands[i++];

                    return scheduledCommands;
                }
                else
                {
                    return new ScheduledCommand[0];
                }
            }
        }

        /// <summary>
        /// Gets the time of the next scheduled command that is scheduled at 'time' or later.
        /// If there are no scheduled commands at 'time' or later -1 is returned.
        /// </summary>
        /// <param name="time">
        /// Time to search from.
        /// </param>
        /// <returns>
        /// The time of the next scheduled command that is scheduled at 
        /// 'time' or later. If there are no scheduled commands at 
        /// 'time' or later -1 is returned. 
        /// </returns>
        public long GetNextScheduledCommandTime(long time)
        {
            // Returns the earliest command time at or after time, or -1 if there is none. With 3,
            // 5, 9 and time 4 this gives 5, and with time 10 it gives -1.
            int i = 0;
            int commandsCount;
            long nextTime;

            lock (commands)
            {
                // search for the first element scheduled at or after the given time
                i = 0;
                commandsCount = commands.Count;
                while (i < commandsCount && time > ((ScheduledCommand)commands[i]).time)
                    i++;

                nextTime = (i < commandsCount ? ((ScheduledCommand)commands[i]).time : -1);
            }

            return nextTime;
        }

        public bool AnyScheduledCommands
        {
            get
            {
                bool scheduled;
                // Read under the lock so the count is not taken while another thread changes the
                // list.
                lock (commands)
                {
                    scheduled = (commands.Count > 0);
                }
                return scheduled;
            }
        }

        /// <summary>
        /// Calls handler for every command up to and including endTime, in time order, without
        /// removing any. The handler runs while the list lock is held.
        /// </summary>
        public void ParseScheduledCommands(long endTime, ScheduledCommandHandler handler)
        {
            int commandsCount;
            int i;
            ScheduledCommand command;

            lock (commands)
            {
                Debug.Assert(endTime >= currentTime);

                i = 0;
                commandsCount = commands.Count;

                i = 0;
                while (i < commandsCount)
                {
                    command = (ScheduledCommand)commands[i];
                    if (command.time > endTime)
                        break;

                    handler(command.time, command.command, command.argument);

                    i++;
                }
            }

        }


        /// <summary>
        /// Compute method, this is the main method for the compute. This method will normally
        /// call several other protect methodes. This method must be implemented in the
        /// super class.
        /// </summary>
        public virtual void Compute()
        {
            // The base version only traces; a derived Computer supplies the real work.
            if (Debug.TraceError)
                Debug.Trace("Base/Computer called: Compute, Should have been overridden");
        }

        /// <summary>
        /// Attach needs FunctionBlock to be set before this call.
        /// </summary>
        public virtual void Initialize()
        {
            Attach();
        }

        public virtual IBasicFunctionBlock FunctionBlock
        {
            get { return basicFunctionBlock; }
            set { basicFunctionBlock = value; }
        }

        /// <summary>
        /// Called when data have been consummed.
        /// Should only be called from the super class in direct connection to 
        /// DataAccess
        /// </summary>
        /// <param name="input"></param>
        protected void ConsumedData(IDataAccess input, int noOfEntries)
        {
            // Uses the handler cached by Attach. Before Attach or after Detach it goes to the
            // block's current handler instead.
            if (theEventHandler != null)
                theEventHandler.ConsumedData(input, noOfEntries);
            else
                ((IBasicFunctionBlockConfigure)basicFunctionBlock).EventHandler.ConsumedData(input, noOfEntries);
        }

        protected void ConsumedData(IDataAccess input, int noOfEntries, long time)
        {
            if (theEventHandler != null)
                theEventHandler.ConsumedData(input, noOfEntries, time);
            else
                ((IBasicFunctionBlockConfigure)basicFunctionBlock).EventHandler.ConsumedData(input, noOfEntries, time);
        }

        /// <summary>
        /// Called when data have been produced.
        /// Should only be called from the super class in direct connection to 
        /// DataAccess
        /// </summary>
        /// <param name="output"></param>
        /// <param name="noOfEntries"></param>
        protected void ProducedData(IDataAccess output, int noOfEntries)
        {
            if (theEventHandler != null)
                theEventHandler.ProducedData(output, noOfEntries);
            else
                ((IBasicFunctionBlockConfigure)basicFunctionBlock).EventHandler.ProducedData(output, noOfEntries);

        }

        protected void ProducedData(IDataAccess output, int noOfEntries, long time)
        {
            if (theEventHandler != null)
                theEventHandler.ProducedData(output, noOfEntries, time);
            else
                ((IBasicFunctionBlockConfigure)basicFunctionBlock).EventHandler.ProducedData(output, noOfEntries, time);
        }


        /// <summary>
        /// Cuts all connected inputs back to the earliest actual time among them. windowLength must
        /// have Inputs.Length entries, and entries for null inputs are left unchanged. If no input
        /// is connected, endTime stays long.MaxValue. For example, with actual times 100 and 80,
        /// endTime becomes 80 and the first input is cut to its samples up to 80.
        /// </summary>
        protected void SyncronizeInputs(ref int[] windowLength, ref long endTime)
        {
            long[] actualTime = new long[Inputs.Length];
            endTime = long.MaxValue;

            for (int s = 0; s < Inputs.Length; s++)
            {
                if (Inputs[s] != null)
                {
                    Inputs[s].GetActualWindow(out windowLength[s], out actualTime[s]);
                    endTime = Math.Min(endTime, actualTime[s]);
                }
            }
            for (int s = 0; s < Inputs.Length; s++)
            {
                if (Inputs[s] != null)
                {
                    // Only inputs that are ahead of endTime need a shorter window.
                    if (actualTime[s] > endTime)
                    {
                        windowLength[s] = GetLength(Inputs[s], windowLength[s], endTime);
                    }
                }
            }
        }

        /// <summary>
        /// Used when a sample rate step is needed while asking for the length of input data.
        /// </summary>
        /// <param name="input"></param>
        /// <param name="origLength"></param>
        /// <param name="time"></param>
        /// <returns>Number of samples corresponding to time</returns>
        protected int GetLength(IDataAccess input, int origLength, long time)
        {
            // Converts a time into a sample count. If the time maps to index 4, the length is 5,
            // counting through that sample. If it maps to no index, the original length is kept
            // when time is at or after input.Time, otherwise the length is 0.
            int length = 0;
            int index = input.GetIndex(time);

            if (index != -1)
            {
                length = index + 1;
            }
            else
            {
                if (origLength > 0 && time >= input.Time)
                    length = origLength;
                else
                    length = 0;
            }

            return length;
        }


        /// <summary>
        /// Detects Event Handler and Inputs/Outputs
        /// </summary>
        /// 
        protected void Attach()
        {
            // Caches the handler and the DataAccess of every input and output. Inputs may be null
            // and are skipped elsewhere; a missing handler or output DataAccess throws.
            if (basicFunctionBlock != null)
            {
                theEventHandler = ((IBasicFunctionBlockConfigure)basicFunctionBlock).EventHandler;
                if (theEventHandler == null)
                    throw new InvalidOperationException("Computer.Attach(): No Event Handler");

                int count = ((IFunctionBlockConfigure)basicFunctionBlock).InputCount;
                Inputs = new IDataAccess[count];
                for (int i = 0; i < count; ++i)
                {
                    Inputs[i] = ((IBasicFunctionBlockConfigure)basicFunctionBlock).

                    GetInput(i).DataAccess;
                }

                count = ((IFunctionBlockConfigure)basicFunctionBlock).OutputCount;
                Outputs = new IDataAccess[count];
                for (int i = 0; i < count; ++i)
                {
                    Outputs[i] = ((IBasicFunctionBlockConfigure)basicFunctionBlock).
                    GetOutput(i).DataAccess;

                    if (Outputs[i] == null)
                        throw new InvalidOperationException("Computer.Attach(): No Output, index " + i);

                }
            }
            else
                throw new InvalidOperationException("Computer.Attach(): No Basic Function Block");
        }

        /// <summary>
        /// Detach EventHandler and Inputs/Outputs
        /// </summary>
        protected void Detach()
        {
            // After this, SyncronizeInputs needs a fresh Attach, and data reports fall back to the
            // block's handler.
            theEventHandler = null;
            Inputs = null;
            Outputs = null;
        }

        /// <summary>
        /// Destructor for the class.
        /// Calls Dispose in the class.
        /// </summary>
        ~Computer()
        {
            Dispose(false);
        }

        /// <summary>
        /// Releases all instance specific resources.
        /// </summary>
        /// <see cref="Dispose(bool)" />
        public void Dispose()
        {
            // The finalizer is suppressed first, so Dispose(false) does not run later for this
            // object.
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
            // The flag makes any repeated Dispose do nothing; derived classes can test disposed.
            lock (this)
            {
                if (!disposed)
                {
                    // protected agains dubble Dispose. 
                    disposed = true;

                }
            }
        }

        protected IDataAccess[] Inputs;
        protected IDataAccess[] Outputs;
        protected bool disposed = false;
        protected IBasicFunctionBlock basicFunctionBlock = null;
        protected IEventHandler theEventHandler = null;
        /// <summary>
        /// Kept sorted by ascending time, with equal times in the order they were scheduled. Every
        /// access locks on this list.
        /// </summary>
        private ArrayList commands = new ArrayList();
        private long currentTime = 0;
    }

} // End of namespace
