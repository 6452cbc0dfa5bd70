using System;
using PRIROLOR.BasicEnv.Hardware;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
	/// <summary>
	/// Combines the four internal level triggers of the enhanced logging templates: the output is
	/// set while any trigger is set, and the start and stop durations passed on are those of the
	/// trigger that set it.
	/// </summary>
	public class InternalLevelTriggerEnhancedSwitch : IDisposable
	{
		private const int noOfTriggers = 4;
		private readonly IMeasurementMachine measurementMachine;
		private readonly bool[][] triggedInputs = new bool[noOfTriggers][];
		private readonly int[] startDurations = new int[noOfTriggers];
		private readonly int[] stopDurations = new int[noOfTriggers];
		private readonly bool[] triggedOutput = new bool[1];
		private readonly int[] startDurationOutput = new int[1];
		private readonly int[] stopDurationOutput = new int[1];

		/// <summary>
		/// Constructor
		/// </summary>
		public InternalLevelTriggerEnhancedSwitch(IMeasurementMachine measurementMachine)
		{
			this.measurementMachine = measurementMachine;
		}

		public bool[] TriggedInput0 { set { triggedInputs[0] = value; } }
		public bool[] TriggedInput1 { set { triggedInputs[1] = value; } }
		public bool[] TriggedInput2 { set { triggedInputs[2] = value; } }
		public bool[] TriggedInput3 { set { triggedInputs[3] = value; } }

		/// <summary>True while one of the triggers is set (element 0).</summary>
		public bool[] TriggedOutput { get { return triggedOutput; } }

		/// <summary>Start duration of the trigger in use (element 0).</summary>
		public int[] StartDurationOutput { get { return startDurationOutput; } }

		/// <summary>Stop duration of the trigger in use (element 0).</summary>
		public int[] StopDurationOutput { get { return stopDurationOutput; } }

		public void SetStartDurationInput(int index, int duration)
		{
			startDurations[index] = duration;
		}

		public void SetStopDurationInput(int index, int duration)
		{
			stopDurations[index] = duration;
		}

		/// <summary>
		/// Handles the commands of the frontend; the one-second tick updates the output.
		/// </summary>
		public void CommandHandler(CommandType command, object data)
		{
			switch (command)
			{
				case CommandType.Compute:
					if (data is FrontendBase.Timers && (FrontendBase.Timers)data == FrontendBase.Timers.Timer3)
					{
						Compute();
					}
					break;
				case CommandType.Start:
				case CommandType.Reset:
					triggedOutput[0] = false;
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Sets the output from the triggers; the first trigger set gives the durations.
		/// </summary>
		public void Compute()
		{
			bool trigged = false;
			for (int i = 0; i < noOfTriggers; i++)
			{
				if (triggedInputs[i] != null && triggedInputs[i][0])
				{
					if (!trigged)
					{
						startDurationOutput[0] = startDurations[i];
						stopDurationOutput[0] = stopDurations[i];
					}
					trigged = true;
				}
			}
			triggedOutput[0] = trigged;
		}

		public void Dispose()
		{
		}
	}
}
