/*
 * Counts down an escape timer and a buildup timer on Timer3 compute ticks while the measurement is
 * not running, and calls the owning measurement machine when one expires. CommandHandler sets
 * running on Start and Continue, clears it on Stop, and routes Compute commands. The StartEscape
 * and StartBuildup setters reload their counters from EscapeTime and BuildupTime, so those times
 * must be set first. A pending escape takes priority: only one timer counts per tick.
 */
using System;
using PRIROLOR.BasicEnv.Hardware;
using PRIROLOR.BasicEnv.Storage;
using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
	/// <summary>
	/// Functionblock for the state transitions of cpb
	/// </summary>
    public class SLMCPBStateFunctionBlock
	{

		#region Private fields

		/// <summary>
		/// While true, Compute does nothing and both countdowns are frozen.
		/// </summary>
		private bool running;
		private MeasurementMachineBase measurementMachine;

		// The timer block
		/// <summary>Whether the timer is started or not</summary>
		private bool startEscape;        
		/// <summary>How much the timer should be counted before escape</summary>
		private int escapeTime;             
		/// <summary>How much the timer is left at the moment</summary>
		private int escapeTimerCounter;

		private bool startBuildup;
		private int buildupTimeCounter;
		private int buildupTime;

		#endregion

		public bool StartEscape
		{
			set 
			{
				// Enabling reloads the counter from escapeTime; disabling leaves it, and a later
				// enable starts again from the full time.
				if(value)
					escapeTimerCounter = escapeTime;

				startEscape = value;
			}
		}

		public int EscapeTime
		{	
			set { escapeTime = value; }
		}

		public bool StartBuildup
		{
			set 
			{
				if(value)
					buildupTimeCounter = buildupTime;

				startBuildup = value;
			}
		}

		public int BuildupTime
		{	
			set { buildupTime = value; }
		}

		
        public SLMCPBStateFunctionBlock(MeasurementMachineBase measurementMachine)
		{
			this.measurementMachine = measurementMachine;

			startEscape = false;
			startBuildup = false;
			buildupTime = 0;
			escapeTime = 0;
			running = false;
		}


		public void CommandHandler(CommandType command, Object data)
		{
			switch (command)
			{
                case CommandType.Start:
					this.running = true;
					break;
                case CommandType.Continue:
					this.running = true;
					break;

                case CommandType.Stop:
					this.running = false;
					break;

                case CommandType.Compute:
					// data must be a boxed FrontendBase.Timers; other timers are ignored, and
					// another type makes the cast throw.
					if((FrontendBase.Timers)data == FrontendBase.Timers.Timer3)
						this.Compute();
					break;

                case CommandType.AxisDescriptor:
                case CommandType.None:
                case CommandType.Reset:
                case CommandType.BackErase:
					break;

				default:
					// Commands not listed throw, so a new CommandType needs a case here.
					throw new ArgumentOutOfRangeException("SLMCPBStateFunctionBlock: Unknown command:" + command);
			}
		}

		public void Compute()
		{
			if(this.running) return;

			if(this.startEscape)
			{
				this.escapeTimerCounter--;
				// With escapeTime 3, ticks take the counter 2, 1, 0; the third tick calls
				// EscapeTimeReached once and clears startEscape. A time of 0 fires on the first
				// tick.
				if (this.escapeTimerCounter <= 0)
				{
					this.measurementMachine.EscapeTimeReached();
					this.startEscape = false;
				}
			}
			else if(this.startBuildup)
			{
				// Buildup only counts while no escape is pending.
				this.buildupTimeCounter--;
				if (this.buildupTimeCounter <= 0)
				{
					this.measurementMachine.BuildupTimeReached();
					this.startBuildup = false;
				}
			}
		}
	}
}
