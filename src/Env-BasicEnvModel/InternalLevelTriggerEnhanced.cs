using System;
using PRIROLOR.BasicEnv.Hardware;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
	/// <summary>
	/// Internal level trigger of the enhanced logging templates: the level trigger, active only
	/// between the start and the stop time of day, and kept from triggering again for the hold-off
	/// time after it was released.
	/// </summary>
	public class InternalLevelTriggerEnhanced : InternalLevelTrigger
	{
		private TimeSpan startTime = TimeSpan.Zero;
		private TimeSpan stopTime = TimeSpan.Zero;
		private int holdOffTime;
		private DateTime releasedAt = DateTime.MinValue;
		private short[] lACZeqInput;

		/// <summary>
		/// Constructor
		/// </summary>
		public InternalLevelTriggerEnhanced(IMeasurementMachine measurementMachine, FrontendBase frontend)
			: base(measurementMachine, frontend)
		{
		}

		/// <summary>Time of day the trigger becomes active.</summary>
		public TimeSpan StartTime { set { startTime = value; } }

		/// <summary>Time of day the trigger stops being active; equal to the start time means all day.</summary>
		public TimeSpan StopTime { set { stopTime = value; } }

		/// <summary>Seconds after a release during which the trigger cannot start again.</summary>
		public int HoldOffTime { set { holdOffTime = value; } }

		public short[] LACZeqInput { set { lACZeqInput = value; } }

		protected override bool TriggerAllowed()
		{
			DateTime now = DateTime.Now;
			if (releasedAt != DateTime.MinValue && (now - releasedAt).TotalSeconds < holdOffTime)
			{
				return false;
			}
			if (startTime == stopTime)
			{
				return true;
			}
			TimeSpan time = now.TimeOfDay;
			// A window past midnight (start after stop) wraps round.
			return startTime < stopTime
				? time >= startTime && time < stopTime
				: time >= startTime || time < stopTime;
		}

		protected override void Released()
		{
			releasedAt = DateTime.Now;
		}
	}
}
