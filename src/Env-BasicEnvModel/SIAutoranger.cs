/*
 * Runs a one-shot input-range check. When running and armed, a Timer3 compute tick compares both
 * channels' overload flags and peak levels against a limit built from the model's full-scale level
 * and range setting. If either channel is over, it sets both input gains to 0, then reports
 * completion to the measurement machine and disarms. The owner must set the input arrays before
 * ticks arrive.
 */
using System;
using PRIROLOR.BasicEnv.Hardware;
using PRIROLOR.BasicEnv.Calculations;
using PRIROLOR.Platform.Data;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
	public class SIAutoranger : IDisposable
	{
		/// <summary>
		/// Headroom below full scale, in the units of fullScaleLevel, that peaks may reach before
		/// they count as too high.
		/// </summary>
		const int overloadHeadroom = 20;

		protected bool disposed;
		
		private MeasurementMachineBase measurementMachine;
		private FrontendBase frontend;
    private IModel model;

		private bool running;
		/// <summary>
		/// Arms a single autorange pass; Compute clears it after that pass, so later ticks do
		/// nothing until it is set again.
		/// </summary>
		private bool startAutorange;

		// Inputs
		private bool[][] overloadInput;
		private short[][] lpkInput;


    public bool[][] OverloadInput
    {
      set { overloadInput = value; }
    }
    public short[][] LpkInput
    {
      set { lpkInput = value; }
    }
    public bool StartAutorange
    {
      set { startAutorange = value; }
    }

    public SIAutoranger(MeasurementMachineBase measurementMachine, FrontendBase frontend, IModel model)
		{
			this.measurementMachine = measurementMachine;
      this.frontend = frontend;
      this.model = model;
		}

		// Control
		public void CommandHandler(CommandType command, object data)
		{
			switch (command)
			{
				case CommandType.Start:
					running = true;

					break;
				case CommandType.Stop:
					running = false;
					
					break;
				case CommandType.Continue:
					running = true;
					
					break;
				case CommandType.Reset:
					running = false;
					
					break;
				case CommandType.Compute:
					// Only Timer3 ticks start a pass; data must hold a FrontendBase.Timers value
					// or the cast fails.
					if ((FrontendBase.Timers) data == FrontendBase.Timers.Timer3)
					{
						Compute();
					}

					break;
				case CommandType.BackErase:
				case CommandType.AxisDescriptor:
				case CommandType.BufferOverrun:
				case CommandType.None:
					break;
			}
		}

		private void Compute()
		{
      if(running && startAutorange)
      {
        double fullScaleLevel = model.OutputParameters["FullScaleLevel"].ValueDouble;
        RangeSetting rangeSetting = (RangeSetting)model.SetupParameters["RangeSetting"].Value;

        // Example: fullScaleLevel 130 with the Low range gives (130 - 20) * 100 = 11000; any other
        // range takes off 30 more, giving 8000. The factor 100 puts the limit on the scale of the
        // short peak values.
        double overloadLimit = (fullScaleLevel - overloadHeadroom + (rangeSetting == RangeSetting.Low ? 0 : -30)) * 100;

        if(overloadInput[(int) TChannels.Ch1][0] || overloadInput[(int) TChannels.Ch2][0])
        {
          frontend.Settings.SetInputgain( TChannels.Ch1, 0 );
          frontend.Settings.SetInputgain( TChannels.Ch2, 0 );
        }
        else
        {
          // Index 2 of each channel's peak array is the value tested; either channel over the
          // limit lowers both gains together.
          if(lpkInput[(int) TChannels.Ch1][2] > overloadLimit || lpkInput[(int) TChannels.Ch2][2] > overloadLimit)
          {
            frontend.Settings.SetInputgain( TChannels.Ch1, 0 );
            frontend.Settings.SetInputgain( TChannels.Ch2, 0 );
          }
        }

        // Notify
        measurementMachine.AutorangeDone(true);

        // Completion is reported even when no gain changed, and clearing the flag afterwards makes
        // the check run once per arming.
        startAutorange = false;
      }
		}

		// IDisposable
		~SIAutoranger()
		{
			Dispose(false);
		}

		public void Dispose()
		{
			GC.SuppressFinalize(this);
			Dispose(true);
		}

		protected virtual void Dispose(bool disposing)
		{
			// Only marks the instance disposed; nothing else is released here.
			lock (this)
			{
				if (!disposed)
				{
					disposed = true;
				}
			}
		}
	}
}
