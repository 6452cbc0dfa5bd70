using System;
using PRIROLOR.Platform.Utility;
using PRIROLOR.BasicEnv.Hardware;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
	/// <summary>
	/// Internal level trigger of the logging templates. Once a second it compares the level of the
	/// selected broadband parameter with the start level (rising slope: level at or above it;
	/// falling slope: at or below it). When that holds for the start duration the trigger output is
	/// set; when the opposite holds against the stop level for the stop duration it is cleared.
	/// Levels are in dB; the parameter values are in hundredths of a dB.
	/// </summary>
	public class InternalLevelTrigger : IDisposable
	{
		private readonly IMeasurementMachine measurementMachine;
		private readonly FrontendBase frontend;
		private readonly bool[] triggedOutput = new bool[1];
		private IParameter triggerParameter;
		private bool enabled;
		private bool running;
		private bool risingEdge = true;
		private double startLevel;
		private double stopLevel;
		private int startDuration;
		private int stopDuration;
		private int startCount;
		private int stopCount;
		private bool[] automaticCicRunning;
		private short[] limInput;
		private short[] leqInput;
		private short[] lMaxInput;
		private short[] lMinInput;
		private short[] lpkInput;
		private short[] movLAeqInput;

		/// <summary>
		/// Constructor
		/// </summary>
		public InternalLevelTrigger(IMeasurementMachine measurementMachine, FrontendBase frontend)
		{
			this.measurementMachine = measurementMachine;
			this.frontend = frontend;
		}

		/// <summary>True while the trigger condition holds (element 0).</summary>
		public bool[] TriggedOutput { get { return triggedOutput; } }

		/// <summary>The broadband parameter whose level is watched.</summary>
		public IParameter TriggerParameter { set { triggerParameter = value; ClearState(); } }

		/// <summary>Switches the trigger on and off; off clears the output.</summary>
		public bool Enabled { set { enabled = value; ClearState(); } }

		/// <summary>True to trigger on a rising level, false on a falling level.</summary>
		public bool RisingEdge { set { risingEdge = value; ClearState(); } }

		public double StartLevel { set { startLevel = value; } }
		public double StopLevel { set { stopLevel = value; } }
		public int StartDuration { set { startDuration = value; } }
		public int StopDuration { set { stopDuration = value; } }

		/// <summary>True while an automatic calibration check runs; no triggering meanwhile.</summary>
		public bool[] AutomaticCicRunning { set { automaticCicRunning = value; } }

		public short[] LimInput { set { limInput = value; } }
		public short[] LeqInput { set { leqInput = value; } }
		public short[] LMaxInput { set { lMaxInput = value; } }
		public short[] LMinInput { set { lMinInput = value; } }
		public short[] LpkInput { set { lpkInput = value; } }
		public short[] MovLAeqInput { set { movLAeqInput = value; } }

		/// <summary>
		/// Handles the commands of the frontend.
		/// </summary>
		public void CommandHandler(CommandType command, object data)
		{
			switch (command)
			{
				case CommandType.Start:
				case CommandType.Continue:
					running = true;
					ClearState();
					break;
				case CommandType.Stop:
				case CommandType.Reset:
				case CommandType.BufferOverrun:
					running = false;
					ClearState();
					break;
				case CommandType.Compute:
					if (data is FrontendBase.Timers && (FrontendBase.Timers)data == FrontendBase.Timers.Timer3)
					{
						Compute();
					}
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// One second step of the trigger.
		/// </summary>
		public void Compute()
		{
			bool cicRunning = automaticCicRunning != null && automaticCicRunning.Length > 0 && automaticCicRunning[0];
			if (!enabled || !running || cicRunning || triggerParameter == null || triggerParameter.Undefined || !TriggerAllowed())
			{
				return;
			}
			double level = Convert.ToDouble(triggerParameter.Value) / 100.0;
			if (!triggedOutput[0])
			{
				bool startCondition = risingEdge ? level >= startLevel : level <= startLevel;
				startCount = startCondition ? startCount + 1 : 0;
				if (startCount >= Math.Max(startDuration, 1))
				{
					triggedOutput[0] = true;
					startCount = 0;
					stopCount = 0;
				}
			}
			else
			{
				bool stopCondition = risingEdge ? level < stopLevel : level > stopLevel;
				stopCount = stopCondition ? stopCount + 1 : 0;
				if (stopCount >= Math.Max(stopDuration, 1))
				{
					triggedOutput[0] = false;
					startCount = 0;
					stopCount = 0;
					Released();
				}
			}
		}

		/// <summary>
		/// True when the trigger may run at this moment.
		/// </summary>
		protected virtual bool TriggerAllowed()
		{
			return true;
		}

		/// <summary>
		/// Called when the trigger output is cleared after the stop duration.
		/// </summary>
		protected virtual void Released()
		{
		}

		protected void ClearState()
		{
			triggedOutput[0] = false;
			startCount = 0;
			stopCount = 0;
		}

		public void Dispose()
		{
			triggerParameter = null;
		}
	}
}
