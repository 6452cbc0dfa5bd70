/*
 * Drives the red, yellow and green traffic-light LEDs from the overload, measurement-state,
 * calibration-state and calibration-mode parameters. UpdateValue turns a parameter change into a
 * scheme number, which indexes flashSchemes. UpdateLed then switches the previous scheme's LED off
 * and applies the new one. A momentary overload shows a fast red blink while a background thread
 * polls the parameter. During that time a nonzero suspendScheme holds the scheme to restore and
 * takes new schemes in place of the LEDs. Dispose waits on threadExitEvent for that thread before
 * closing the LED hardware opened in the constructor.
 */
using System;
using System.Xml;
using System.Threading;

using PRIROLOR.Platform.Utility;
using DotNETExtensions = PRIROLOR.Platform.Utility.DotNETExtensions;

namespace PRIROLOR.BasicEnv.Application
{
	public class TrafficLightController : ParameterController
	{
		private bool leds;
		private DotNETExtensions.System.Threading.Thread myThread;
		private int currentScheme;
		/// <summary>
		/// Scheme saved when the overload blink starts; while it is nonzero, UpdateValue stores new
		/// schemes here for OverloadThread to restore instead of showing them.
		/// </summary>
		private int suspendScheme;
		/// <summary>
		/// Indexed by scheme number: 0 is all off, 1 to 4 are yellow and green patterns for
		/// instrument states, and 5 and 6 are red patterns.
		/// </summary>
		private FlashScheme[] flashSchemes = new FlashScheme[7];
		private bool threadRunning;
		private AutoResetEvent threadExitEvent = new AutoResetEvent(false);

		IParameter trafficLightIntensity;

		public TrafficLightController(IModel model, DynamicForm form, PreferencesParameterCollection preferences)
			: base (model, null, form)
		{
			// Paired with CloseMicroLan in Dispose.
			Hardware.LedIntensity.OpenMicroLan();
			this.leds = Hardware.TrafficLight.IsLedsSupported;	
			if (leds)
			{
				this.UpdateLed(0);
			
				// UpdateValue switches on these positions: 0 starts the overload blink, 2 and 3
				// map states to schemes, and 4 chooses which of the two is used; 1 has no case.
				parameterNames = new string[] { "MomentaryOverload", "PersistentOverload", "MeasState", "CalibrationState", "CalibrationMode" };
				parameters = new IParameter[parameterNames.Length];
  
				flashSchemes[0].on = false;
				flashSchemes[0].blink = false;
				flashSchemes[0].timeOn = 0;
				flashSchemes[0].timeOff = 0;
				flashSchemes[0].metaOn = 0;
				flashSchemes[0].metaOff = 0;
				flashSchemes[0].led = Hardware.TrafficLight.RedLed;

				flashSchemes[1].on = true;
				flashSchemes[1].blink = true;
				flashSchemes[1].timeOn = 250;
				// 250 ms on and 4750 ms off gives one short yellow flash every 5 s.
				flashSchemes[1].timeOff = 4750;
				flashSchemes[1].metaOn = 0;
				flashSchemes[1].metaOff = 0;
				flashSchemes[1].led = Hardware.TrafficLight.YellowLed;

				flashSchemes[2].on = true;
				flashSchemes[2].blink = true;
				flashSchemes[2].timeOn = 500;
				flashSchemes[2].timeOff = 500;
				flashSchemes[2].metaOn = 0;
				flashSchemes[2].metaOff = 0;
				flashSchemes[2].led = Hardware.TrafficLight.YellowLed;

				flashSchemes[3].on = true;
				flashSchemes[3].blink = true;
				flashSchemes[3].timeOn = 250;
				flashSchemes[3].timeOff = 750;
				flashSchemes[3].metaOn = 0;
				flashSchemes[3].metaOff = 0;
				flashSchemes[3].led = Hardware.TrafficLight.GreenLed;

				flashSchemes[4].on = true;
				flashSchemes[4].blink = false;
				flashSchemes[4].timeOn = 0;
				flashSchemes[4].timeOff = 0;
				flashSchemes[4].metaOn = 0;
				flashSchemes[4].metaOff = 0;
				flashSchemes[4].led = Hardware.TrafficLight.GreenLed;

				// Scheme 5 flashes red twice a second, 250 ms on and 250 ms off, and is shown
				// during a momentary overload.
				flashSchemes[5].on = true;
				flashSchemes[5].blink = true;
				flashSchemes[5].timeOn = 250;
				flashSchemes[5].timeOff = 250;
				flashSchemes[5].metaOn = 0;
				flashSchemes[5].metaOff = 0;
				flashSchemes[5].led = Hardware.TrafficLight.RedLed;
				flashSchemes[6].on = true;
				flashSchemes[6].blink = true;
				flashSchemes[6].timeOn = 250;
				flashSchemes[6].timeOff = 500;
				flashSchemes[6].metaOn = 0;
				flashSchemes[6].metaOff = 0;
				flashSchemes[6].led = Hardware.TrafficLight.RedLed;

				this.trafficLightIntensity = preferences.TrafficLightIntensityParameter;
			}
			else
			{
				// Without LED support the controller tracks no parameters.
				parameterNames = new string[0];
				parameters = new IParameter[0];
			}
		}

		public override void Connect()
		{
			// The LEDs are switched off before connecting, and exceptions from base.Connect or the
			// subscription are caught, so a failed connect leaves them off.
			UpdateLed(0);
			try
			{
				base.Connect();

				if (trafficLightIntensity != null)
				{
					trafficLightIntensity.AfterChange += new ParameterEventHandler(trafficLightIntensity_AfterChange);
				}
			}
			catch (Exception)
			{
			}
		}

		public override void Disconnect()
		{
			base.Disconnect();

			if (trafficLightIntensity != null)
			{
				trafficLightIntensity.AfterChange -= new ParameterEventHandler(trafficLightIntensity_AfterChange);
				// With the reference cleared, a later Connect does not subscribe again.
				trafficLightIntensity = null;
			}

			UpdateLed(0);
		}


		protected override void Dispose(bool disposing)
		{
			if (!this.disposed)
			{
				try
				{
					if (disposing)
					{
						// dispose managed objects

						if (threadRunning)
						{
							// Waiting before Close means OverloadThread calls Set on an event that
							// is still open.
							threadExitEvent.WaitOne();
						}

						threadExitEvent.Close();
						threadExitEvent = null;

						this.UpdateLed(0);

						Hardware.LedIntensity.CloseMicroLan();
					}
				}
				finally
				{
					base.Dispose(disposing);
				}
			}
		}

		private void OverloadThread()
		{
			threadRunning = true;

			// count starts at -1, so the loop sleeps at least three times (about 1050 ms) before
			// the overload value is checked, then keeps polling every 350 ms while it stays true.
			int count = -1;
			while (count < 2 || (parameters[0] != null && parameters[0].ValueBoolean == true))
			{
				count++;
				DotNETExtensions.System.Threading.Thread.Sleep(350);
			}
			// This takes the same lock as UpdateValue, so no state change can slip between
			// restoring the scheme and clearing suspendScheme and myThread.
			lock (this)
			{
				if (parameters[0] != null)
				{
					// Shows either the scheme saved at the start or the latest one that
					// UpdateValue stored during the overload.
					this.UpdateLed(suspendScheme);
				}
				suspendScheme = 0;
				myThread = null;
			}

			threadExitEvent.Set();
			threadRunning = false;
		}

		public void trafficLightIntensity_AfterChange(object sender, ParameterEventArgs eventArgs)
		{
			// Re-applies the current scheme after the intensity preference changes.
			UpdateLed(currentScheme);
		}

		public override void UpdateValue(int index)
		{
			bool state;
			int scheme = 0;
			// parameters[4] chooses the state source: when true, CalibrationState drives the LEDs,
			// otherwise MeasState does.
			bool overload = parameters[4].ValueBoolean;
			switch (index)
			{
				case 0:
					lock (this)
					{
						state = parameters[index].ValueBoolean;
						// Only a true value with no running thread starts the blink; later true
						// values are ignored because the thread polls the parameter itself.
						if (state && (myThread == null))
						{
							suspendScheme = currentScheme;
							this.UpdateLed(5);
							myThread = new DotNETExtensions.System.Threading.Thread(new ThreadStart(OverloadThread));
							myThread.Name = "TrafficLight";
							myThread.Start();
						}
					}
					break;

				case 2:
					// Any state not listed leaves scheme at 0, which means no LED change.
					if (!overload)
					{
						switch ((States)parameters[index].Value) 
						{
							case States.WaitForTrigger:
								scheme = 1;
								break;
							case States.Running:
								scheme = 2;
								break;
							case States.Stopped:
								scheme = 4;
								break;
							case States.Halted:
								scheme = 4;
								break;
							case States.Paused:
								scheme = 3;
								break;
							case States.Stored:
								scheme = 4;
								break;
						} // switch
					}
					break;

				case 3:
					if (overload)
					{
						switch ((CalibrationState)parameters[index].Value) 
						{
							case CalibrationState.InternalCalibration:
							case CalibrationState.LevelDetect:
							case CalibrationState.LevelStable:
							case CalibrationState.CICMeasuringBackground:
							case CalibrationState.CICMeasuringCIC:
							case CalibrationState.InternalPhaseCalibration:
								scheme = 3;
								break;
							case CalibrationState.Failed:
							case CalibrationState.FailedFieldCheckLevel:
							case CalibrationState.FailedFieldCheckDirection:
							case CalibrationState.CICFailed:
							case CalibrationState.UserReject:
								scheme = 4;
								break;
							case CalibrationState.MeasurementDone:
							case CalibrationState.Success:
							case CalibrationState.SuccessFieldCheck:
							case CalibrationState.CICDone:
							case CalibrationState.CICSuccess:
							case CalibrationState.CICAutoSuccess:
								scheme = 2;
								break;
							case CalibrationState.LevelStableOutOfRange:
								scheme = 6;
								break;
						} // switch
					}
					break;

				case 4:
					if (parameters[index].ValueBoolean)
					{
						scheme = 1;
					}
					else
					{
						// Leaving calibration mode re-evaluates MeasState, so its scheme replaces
						// the calibration one.
						this.UpdateValue(2);
					}
					break;
			} // switch

			if (index > 1 && scheme != 0)
			{
				lock (this)
				{
					// During an overload, the new scheme replaces the saved one. For example,
					// Running sets suspendScheme to 2, and scheme 2 is shown when the thread ends.
					if (suspendScheme > 0)
					{
						suspendScheme = scheme;
					}
					else
					{
						this.UpdateLed(scheme);
					}
				}
			}
		}

		private void UpdateLed(int scheme)
		{
			if (leds)
			{
				// Scheme 0 turns all LEDs off without changing currentScheme; a missing green LED
				// is taken as no LED hardware and disables all further updates.
				if (scheme == 0)
				{
					if (Hardware.TrafficLight.GreenLed == null)
					{
						leds = false;
						return;
					}
					else
					{
						Hardware.TrafficLight.GreenLed.Off();
						Hardware.TrafficLight.RedLed.Off();
						Hardware.TrafficLight.YellowLed.Off();
						return;
					}
				}
				// Each scheme drives a single LED, so only the previous scheme's LED needs
				// switching off.
				flashSchemes[currentScheme].led.Off();
				currentScheme = scheme;
				FlashScheme fs = flashSchemes[currentScheme];
				if (fs.on)
				{
					if (fs.blink)
					{
						fs.led.Blink(fs.timeOn, fs.timeOff, fs.metaOn, fs.metaOff);
					}
					else
					{
						fs.led.On();
					}
				}
				else
				{
					fs.led.Off();
				}
			}
		}

		/// <summary>
		/// No XML is read for this controller.
		/// </summary>
		protected override void ParseElement(BKXmlTextReader xmlReader)
		{
		}

		/// <summary>
		/// No XML is written for this controller.
		/// </summary>
		public override void BKXmlSerialize(XmlTextWriter xmlTextWriter)
		{
		}

	} // TrafficLightController
} // PRIROLOR.BasicEnv.Application
