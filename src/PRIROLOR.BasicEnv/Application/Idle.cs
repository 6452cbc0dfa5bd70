using System;
using System.Diagnostics;

namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// CPU load of the program for the performance indicator: the share of processor time the
	/// process used since the last reset of the instantaneous counter.
	/// </summary>
	public class Idle
	{
		private bool running;
		private DateTime startWall;
		private TimeSpan startCpu;

		public void Start()
		{
			running = true;
			ResetInstantaneousCounter();
		}

		public void Stop()
		{
			running = false;
		}

		public void ResetInstantaneousCounter()
		{
			startWall = DateTime.UtcNow;
			startCpu = Process.GetCurrentProcess().TotalProcessorTime;
		}

		/// <summary>
		/// Load between 0 and 1 since the last reset; 0 while stopped.
		/// </summary>
		public float CpuInstantaneousLoad
		{
			get
			{
				if (!running)
					return 0f;
				double wall = (DateTime.UtcNow - startWall).TotalMilliseconds * Environment.ProcessorCount;
				if (wall <= 0)
					return 0f;
				double cpu = (Process.GetCurrentProcess().TotalProcessorTime - startCpu).TotalMilliseconds;
				return (float)Math.Min(1.0, cpu / wall);
			}
		}
	}
}
