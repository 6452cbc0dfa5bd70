/*
 * Does per-tick timing and autorange work for a measurement and reports results back to the
 * measurement machine. CommandHandler switches running on and off and calls Compute only on Timer3
 * ticks. Setters arm one-shot steps: StartEscape and StartBuildup load countdowns from EscapeTime
 * and BuildupTime, StartAutorange requests one autorange pass, and MeasurementDone requests one
 * report. Each Compute runs the autorange, measurement-done, escape and buildup steps in that
 * order, and clears each flag once it has reported.
 */
using System;

using PRIROLOR.Platform.Utility.StateMachine;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
	public class BAStateFunctionBlock
	{
        /// <summary>
        /// Subtracted from the full-scale level to get the autorange peak threshold.
        /// </summary>
        private const int overloadHeadroom = 10;          // dB

        private double[] fullScaleLevel = new double[2];

        private bool running;

        private MeasurementMachineBase measurementMachine;
        private FrontendBase frontend;
        private IModel model;

        private bool measurementDone;

        private bool startEscape;
        private int escapeTime;
        private int escapeTimerCounter;

        private bool startBuildup;
        private int buildupTimeCounter;
        private int buildupTime;

        private bool startAutorange;
        private bool doAutorange;

        private bool[][] overloadInput;
        private Application.ChannelUsed channelUsed = Application.ChannelUsed.BothChannels;
        private short[][] lpkInput;

        public bool[][] OverloadInput
        {
            set { this.overloadInput = value; }
        }

        public short[][] LpkInput
        {
            set { this.lpkInput = value; }
        }

        public bool MeasurementDone
        {
            set { measurementDone = value; }
        }

        public bool StartEscape
        {
            set
            {
                // The countdown is loaded at the moment the flag is set, so EscapeTime must be
                // assigned first; changing EscapeTime later does not affect a countdown already
                // armed.
                if (value == true)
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
                // Like StartEscape, this loads the countdown from BuildupTime at the moment the
                // flag is set.
                if (value == true)
                    buildupTimeCounter = buildupTime;
                startBuildup = value;
            }
        }

        public int BuildupTime
        {
            set { buildupTime = value; }
        }


        public bool StartAutorange
        {
            set { startAutorange = value; }
        }

        public bool DoAutorange
        {
            set { doAutorange = value; }
        }

        public Application.ChannelUsed ChannelUsed
        {
            set { this.channelUsed = value; }
        }

        public bool Running
        {
            get { return running; }
        }

        public BAStateFunctionBlock(MeasurementMachineBase measurementMachine, FrontendBase frontend, IModel model)
        {
            this.measurementMachine = measurementMachine;
            this.frontend = frontend;
            this.model = model;

            this.measurementDone = false;
            this.startEscape = false;
            this.startBuildup = false;
            this.buildupTime = 0;
            this.escapeTime = 0;

            this.running = false;
        }

        /// <summary>
        /// Commands listed with an empty body are accepted and ignored; any other unlisted command
        /// throws. Stop, BufferOverrun and Reset all clear running.
        /// </summary>
        public void CommandHandler(CommandType command, object data)
        {
            switch (command)
            {
                case CommandType.Start:
                    running = true;
                    break;

                case CommandType.Continue:
                    running = true;
                    break;

				case CommandType.BufferOverrun:
				case CommandType.Stop:
					running = false;
					break;

                case CommandType.Reset:
                    running = false;
                    break;

				case CommandType.Compute:
					// data is unboxed to FrontendBase.Timers, so it must hold that enum; ticks
					// from other timers are ignored.
					if ((FrontendBase.Timers)data == FrontendBase.Timers.Timer3)
						Compute();
					break;

                case CommandType.BackErase:
                case CommandType.None:
                case CommandType.AxisDescriptor:
                case CommandType.ResetLogging:
                case CommandType.ResetPeriodReport:
                case CommandType.ResetTotalPeriod:
                case CommandType.ResetTotalPeriodEarlyWarning:
                    break;

                default:
                    throw new ArgumentOutOfRangeException("BARTStateFunctionBlock: Unknown command:" + command);
            }
        }

        /// <summary>
        /// Only the autorange step checks running. The measurement-done, escape and buildup steps
        /// advance even when running is false.
        /// </summary>
        public void Compute()
		{
			if (running && startAutorange)
			{
				if (doAutorange)
				{
					foreach (Hardware.TChannels Tchannel in new Hardware.TChannels[] { Hardware.TChannels.Ch1, Hardware.TChannels.Ch2 })
					{
						// OverloadInput and LpkInput must be assigned before this runs; both are
						// indexed by the channel number.
						double fullScale = this.model.OutputParameters["FullScaleLevel"+Model.ChannelName(Tchannel)].ValueDouble;
                        RangeSetting rangeSetting = (RangeSetting)(this.model.SetupParameters["RangeSetting" + Model.ChannelName(Tchannel)].Value);
						// Example: full scale 120 gives 110, and High range lowers it to 80.
						// Multiplying by 100 gives 8000, which is compared with the peak value.
						double threshold = (fullScale-overloadHeadroom);
						if (rangeSetting == RangeSetting.High)
							threshold -= 30;
						threshold *= 100;
						// An overload flag at index 0 sets the input gain to 0 without checking
						// the peak. Otherwise the gain drops to 0 only when the peak at index 2
						// exceeds the threshold.
						if (this.overloadInput[(int)Tchannel][0])
						{
							frontend.Settings.SetInputgain(Tchannel, 0);
						}
						else
						{
							if (lpkInput[(int)Tchannel][2] > threshold)
							{
								frontend.Settings.SetInputgain(Tchannel, 0);
							}
						}
					}
					// Reports true after both channels are checked, or false when doAutorange is
					// off. Either way startAutorange is cleared, so the pass runs only once per
					// request.
					this.measurementMachine.AutorangeDone(true);
				}
				else
				{
					this.measurementMachine.AutorangeDone(false);
				}
				startAutorange = false;
			}
			
			if (measurementDone)
			{
				this.measurementMachine.MeasurementDone();
				measurementDone = false;
			}

			if (startEscape)
			{
				// Example: EscapeTime 3 reports on the third Compute after arming; an EscapeTime
				// of 0 or less reports on the first.
				escapeTimerCounter--;
				if (escapeTimerCounter <= 0)
				{
					this.measurementMachine.EscapeTimeReached();
					startEscape = false;
				}
			}

			if (startBuildup)
			{
				buildupTimeCounter--;
				// The machine is cast to MeasurementMachineBA here, and the cast throws for any
				// other type; the current running flag is passed along.
				if (buildupTimeCounter <= 0)
				{
					((MeasurementMachineBA)this.measurementMachine).BuildupTimeReached(this.running);
					startBuildup = false;
				}
			}
		}
	}
}
