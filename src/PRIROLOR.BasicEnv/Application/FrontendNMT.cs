/*
 * Runs a CPB frontend whose DSP time interval is set at construction and can be changed later
 * through SetTimeInterval.
 */
using System;
using PRIROLOR.BasicEnv.Hardware;


namespace PRIROLOR.BasicEnv.Application
{
	public class FrontendNMT : FrontendCPB
	{
		private bool disposed;

		private int timeInterval;

		public FrontendNMT(string name, bool Instrument2270)
			: base(name, Instrument2270)
		{
			timeInterval = ms500;
			SetTimeInterval(timeInterval);
		}

		/// <summary>
		/// The interval goes into index 3 of Par_TiPre and to the splitter, and interval / 100 by
		/// integer division into index 1: 1000 gives 10.
		/// </summary>
		public void SetTimeInterval(int timeInterval)
		{
			this.timeInterval = timeInterval;
			SetupInterface.SetDspParArray("Par_TiPre", 3, timeInterval);
			Splitter.DSPTimeInterval = timeInterval;
			SetupInterface.SetDspParArray("Par_TiPre", 1, timeInterval / 100);
		}

		~FrontendNMT()
		{
			Dispose(disposing: false);
		}

		public override void Dispose()
		{
			GC.SuppressFinalize(this);
			Dispose(disposing: true);
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			if (disposing)
			{
				disposed = true;
			}
		}
	}
}
