using System;
using System.Threading;

using PRIROLOR.BasicEnv.Application;
using PRIROLOR.Platform.Data;
using PRIROLOR.Platform.Utility;
using PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
	/// <summary>
	/// Base class for all threaded Envelope presentation computations.
	/// </summary>
	public class DisplayBufferBase : IDisposable
	{
		/// <summary>
		/// Starts signalled, so the first WaitForUpdateDone returns at once, before any update has
		/// run. Being auto-reset, each Set releases one waiter, or one later call if nobody is
		/// waiting.
		/// </summary>
		protected AutoResetEvent updateDoneEvent = new AutoResetEvent(true);

		protected ITemplateModelSupport				model;					// The model
		protected IMeasurementMachine				measurementMachine;		// The frontend platform/implementation
		[CLSCompliant(false)]
		protected MeasurementOutput[]				measurementOutputs;		// The computed output buffers
		private bool								pendingData;
		private bool								endThread;
		private bool								exitThread;
		protected PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread	updateThread;
		[CLSCompliant(false)]
		protected CriticalSection					criticalSectionupdateParameters;
		[CLSCompliant(false)]
		protected bool								suspendUpdate;
		[CLSCompliant(false)]
		protected bool								freezeMode = true;

		/// <summary>
		/// Starts the worker thread at once. The worker sleeps until OnNewData or Dispose signals
		/// autoResetEvent, so measurementOutputs may still be null when the thread starts.
		/// </summary>
		public DisplayBufferBase(IMeasurementMachine measurementMachine, ITemplateModelSupport model, string name)
		{
			if(measurementMachine == null)
			{
				throw new ArgumentNullException("measurementMachine", "DisplayBufferComputerBase constructor - a non-null instance for IMeasurementMachine must be supplied");
			}
			if(model == null)
			{
				throw new ArgumentNullException("model", "A reference to an ITemplateModelSupport implementation must be supplied");
			}
			this.measurementMachine = measurementMachine;
			this.model = model;
			criticalSectionupdateParameters = new CriticalSection();
			// The name is set before Start because the worker copies it into threadName for the
			// watchdog when it begins.
			updateThread = new PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread(new ThreadStart(UpdateThread));
			updateThread.Name = name;
			updateThread.Start();
			updateThread.SetThreadQuantum(0);
			measurementOutputs = null;
		}

		#region Conversion

		/// <summary>
		/// 
		/// </summary>
		/// <param name="acousticWeighting"></param>
		/// <returns></returns>
		private static FreqWeight AcousticWeightingToFreqWeight(AcousticWeighting acousticWeighting)
		{		
			// Any value other than A, Z, B or C maps to FreqWeight.None.
			switch(acousticWeighting)
			{	
				case AcousticWeighting.A:
					return FreqWeight.A;
				case AcousticWeighting.Z:
					return FreqWeight.Z;
				case AcousticWeighting.B:
					return FreqWeight.B;
				case AcousticWeighting.C:
					return FreqWeight.C;
				default:
					return FreqWeight.NoFreqWeight;
			}
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="detectorType"></param>
		/// <returns></returns>
		private static TimeWeight DetectorTypeToTimeWeight(DetectorType detectorType)
		{		
			switch(detectorType)
			{	
				case DetectorType.Fast: return TimeWeight.Fast;
				case DetectorType.Slow: return TimeWeight.Slow;
				case DetectorType.Impulse: return TimeWeight.Impulse;
				default: return TimeWeight.NoTimeWeight;
			}
		}

		#endregion

		#region public methods
		/// <summary>
		/// Static utility method that determines signal number for the specific FreqWeight and TimeWeight
		/// </summary>
		/// <param name="acousticWeighting">Acousting Weighting</param>
		/// <param name="detectorType">Detector Type</param>
		/// <returns>Signal number (0,1...9), fixed detector signal numbers 10,11...15 if detector is not 
		/// digital detector type</returns>
		public static int SignalNumber(AcousticWeighting acousticWeighting, DetectorType detectorType)
		{
			if(detectorType==DetectorType.Fast ||
				detectorType == DetectorType.Slow || 
				detectorType == DetectorType.Impulse)
			{
				// return digital detector signals out of FrontendOutputs.Signalnumber(FreqWeight, TimeWeight) call
				return FrontendOutputs.Signalnumber(AcousticWeightingToFreqWeight(acousticWeighting), DetectorTypeToTimeWeight(detectorType));
			}
			else
			{
				// return analog detector signals out of FrontendOutputs.Signalnumber(FreqWeight) call
				return FrontendOutputs.Signalnumber(AcousticWeightingToFreqWeight(acousticWeighting));
			}
		}

		/// <summary>
		/// Set a new Broad Band Frequency Weighting the Description and localized name of suitable measurement outputs
		/// </summary>
		/// <param name="model">User Interface Model</param>
		/// <param name="measurementOutputs">Array of MeasurementOutput objects to analyse</param>
		/// <param name="newWeight"></param>
		public static void SetBroadBandFreqWeight(ITemplateModelSupport model, MeasurementOutput[] measurementOutputs, BroadBandFreqWeight newWeight)
		{
			int profilesLen = measurementOutputs.Length;
			for(int prof=0; prof<profilesLen; ++prof)
			{
				MeasurementOutput mo = measurementOutputs[prof];
				// CPB outputs, Peak and C detectors, and outputs in group 268435478 are left
				// untouched here.
				if(mo.AnalysisType != AnalysisType.CPB && mo.DetectorType != DetectorType.Peak && (int)mo.Group != 268435478)
				{
					// Suffixes are stripped so the result is the base name. For example,
					// "LACeq-Profile" with newWeight A becomes "LAeq".
					string outputParameterName = mo.Parameter.Name;
					outputParameterName = outputParameterName.Replace("-Profile","");
					outputParameterName = outputParameterName.Replace("(100ms)","");	// To remove the (100ms) from some profiles	
					outputParameterName = outputParameterName.Replace("-Report","");
					// The switch runs before anything on mo changes, so an unknown newWeight
					// throws at the first matching output and leaves every output as it was.
					switch(newWeight) 
					{
						case BroadBandFreqWeight.AC:
							// "AC" is tested before "CZ", so a name holding both only has "AC"
							// replaced. Replace changes every occurrence. A name with neither
							// keeps its signal but is still relabeled under its stripped name.
							if(outputParameterName.IndexOf("AC") != -1)
							{
								outputParameterName = outputParameterName.Replace("AC","A");
								mo.Signal = SignalNumber(AcousticWeighting.A, mo.DetectorType);
							}
							else if(outputParameterName.IndexOf("CZ") != -1)
							{
								outputParameterName = outputParameterName.Replace("CZ","C");
								mo.Signal = SignalNumber(AcousticWeighting.C, mo.DetectorType);
							}
							break;
						case BroadBandFreqWeight.AZ:
							if(outputParameterName.IndexOf("AC") != -1)
							{
								outputParameterName = outputParameterName.Replace("AC","A");
								mo.Signal = SignalNumber(AcousticWeighting.A, mo.DetectorType);
							}
							else if(outputParameterName.IndexOf("CZ") != -1)
							{
								outputParameterName = outputParameterName.Replace("CZ","Z");
								mo.Signal = SignalNumber(AcousticWeighting.Z, mo.DetectorType);
							}
							break;
						case BroadBandFreqWeight.CZ:
							if(outputParameterName.IndexOf("AC") != -1)
							{
								outputParameterName = outputParameterName.Replace("AC","C");
								mo.Signal = SignalNumber(AcousticWeighting.C, mo.DetectorType);
							}
							else if(outputParameterName.IndexOf("CZ") != -1)
							{
								outputParameterName = outputParameterName.Replace("CZ","Z");
								mo.Signal = SignalNumber(AcousticWeighting.Z, mo.DetectorType);
							}
							break;
						case BroadBandFreqWeight.BC:
							if(outputParameterName.IndexOf("AC") != -1)
							{
								outputParameterName = outputParameterName.Replace("AC","B");
								mo.Signal = SignalNumber(AcousticWeighting.B, mo.DetectorType);
							}
							else if(outputParameterName.IndexOf("CZ") != -1)
							{
								outputParameterName = outputParameterName.Replace("CZ","C");
								mo.Signal = SignalNumber(AcousticWeighting.C, mo.DetectorType);
							}
							break;
						case BroadBandFreqWeight.BZ:
							if(outputParameterName.IndexOf("AC") != -1)
							{
								outputParameterName = outputParameterName.Replace("AC","B");
								mo.Signal = SignalNumber(AcousticWeighting.B, mo.DetectorType);
							}
							else if(outputParameterName.IndexOf("CZ") != -1)
							{
								outputParameterName = outputParameterName.Replace("CZ","Z");
								mo.Signal = SignalNumber(AcousticWeighting.Z, mo.DetectorType);
							}
							break;
						case BroadBandFreqWeight.ZZ:
							// Here the order is "AZ", then "CZ", then "AC", and only the first
							// match is replaced.
							if(outputParameterName.IndexOf("AZ") != -1)
							{
								outputParameterName = outputParameterName.Replace("AZ","Z");
								mo.Signal = SignalNumber(AcousticWeighting.Z, mo.DetectorType);
							}			
							else if(outputParameterName.IndexOf("CZ") != -1)
							{
								outputParameterName = outputParameterName.Replace("CZ","Z");
								mo.Signal = SignalNumber(AcousticWeighting.Z, mo.DetectorType);
							}
							else if(outputParameterName.IndexOf("AC") != -1)
							{
								outputParameterName = outputParameterName.Replace("AC","Z");
								mo.Signal = SignalNumber(AcousticWeighting.Z, mo.DetectorType);
							}
							break;
						default:
							throw new InvalidOperationException(string.Format("Unknown value for BroadBandFreqWeight: {0}", newWeight.ToString()));
					}
					// The old automatic localization is looked up by the previous BaseLocalName,
					// so it must be removed before the next line overwrites that name.
					model.Localization.RemoveAutoLocalization(mo.Parameter, ((BasicEnvUserObject)((UserObject)mo.Parameter.UserObject).SpecificUserObject).BaseLocalName);
					((BasicEnvUserObject)((UserObject)mo.Parameter.UserObject).SpecificUserObject).BaseLocalName = outputParameterName;
					// "(SPL)" becomes "-SPL" only in the localization key. BaseLocalName keeps
					// "(SPL)".
					if(outputParameterName.IndexOf("(SPL)") != -1)
					{
						outputParameterName = outputParameterName.Replace("(SPL)","-SPL"); 
					}
					model.Localization.Localize(mo.Parameter, outputParameterName);	

					// Siblings are found by the original parameter name plus a suffix, not by the
					// stripped name. They copy LocalName, so this must run after Localize.
					if(model.OutputParameters[mo.Parameter.Name + "-Result"] != null)
					{
						model.OutputParameters[mo.Parameter.Name + "-Result"].LocalName = mo.Parameter.LocalName;
					}
					if(model.OutputParameters[mo.Parameter.Name + "-Profile"] != null)
					{
						model.OutputParameters[mo.Parameter.Name + "-Profile"].LocalName = mo.Parameter.LocalName;
					}
					if(model.OutputParameters[mo.Parameter.Name + "-Report"] != null)
					{
						model.OutputParameters[mo.Parameter.Name + "-Report"].LocalName = mo.Parameter.LocalName;
					}
				}
			}
		}

		/// <summary>
		/// Set a new Frequency Weighting the Description and localized name of suitable measurement outputs
		/// </summary>
		/// <param name="model">User Interface Model</param>
		/// <param name="measurementOutputs">Array of MeasurementOutput objects to analyse</param>
		/// <param name="newWeight"></param>
		public static void SetPeakFreqWeight(ITemplateModelSupport model, MeasurementOutput[] measurementOutputs, FreqWeight newWeight)
		{
			int profilesLen = measurementOutputs.Length;
			for(int prof=0; prof<profilesLen; ++prof)
			{
				MeasurementOutput mo = measurementOutputs[prof];
				// Only Peak outputs of the A-weighted broadband analysis are relabeled here.
				if(mo.AnalysisType == AnalysisType.BroadBand && mo.DetectorType == DetectorType.Peak)  
				{
					string outputParameterName = mo.Parameter.Name;
					outputParameterName = outputParameterName.Replace("-Profile","");
					outputParameterName = outputParameterName.Replace("-Report","");
					switch(newWeight) 
					{					
						case FreqWeight.A:
							outputParameterName = outputParameterName.Replace("ACZ","A");
							// The peak detector is no digital detector, so the signal lands in the
							// weighting-only overload; it changes even when the name holds no "ACZ".
							mo.Signal = SignalNumber(AcousticWeighting.A, DetectorType.Peak);
							break;
						case FreqWeight.C:
							outputParameterName = outputParameterName.Replace("ACZ","C");
							mo.Signal = SignalNumber(AcousticWeighting.C, DetectorType.Peak);
							break;
						case FreqWeight.Z:
							outputParameterName = outputParameterName.Replace("ACZ","Z");
							mo.Signal = SignalNumber(AcousticWeighting.Z, DetectorType.Peak);
							break;
						case FreqWeight.B:
							outputParameterName = outputParameterName.Replace("ACZ","B");
							mo.Signal = SignalNumber(AcousticWeighting.B, DetectorType.Peak);
							break;
						default:
							throw new InvalidOperationException(string.Format("Unknown value for FreqWeight: {0}", newWeight.ToString()));
					}
					model.Localization.RemoveAutoLocalization(mo.Parameter, ((BasicEnvUserObject)((UserObject)mo.Parameter.UserObject).SpecificUserObject).BaseLocalName);
					((BasicEnvUserObject)((UserObject)mo.Parameter.UserObject).SpecificUserObject).BaseLocalName = outputParameterName;
					model.Localization.Localize(mo.Parameter, outputParameterName);
					// "140" in the localized name is replaced with PeaksOverLevel truncated to
					// short. For example, 135.7 gives "135". This runs after Localize, which sets
					// LocalName.
					if(outputParameterName.Contains("PeaksLimit"))
					{
						IParameter par = model.SetupParameters["PeaksOverLevel"];
						short parValue = (short)par.ValueDouble;
						mo.Parameter.LocalName = mo.Parameter.LocalName.Replace("140",parValue.ToString());
					}
					// Siblings are copied after the PeaksLimit substitution, so they carry the
					// substituted level too.
					if(model.OutputParameters[mo.Parameter.Name + "-Result"] != null)
					{
						model.OutputParameters[mo.Parameter.Name + "-Result"].LocalName = mo.Parameter.LocalName;
					}
					if(model.OutputParameters[mo.Parameter.Name + "-Profile"] != null)
					{
						model.OutputParameters[mo.Parameter.Name + "-Profile"].LocalName = mo.Parameter.LocalName;
					}
					if(model.OutputParameters[mo.Parameter.Name + "-Report"] != null)
					{
						model.OutputParameters[mo.Parameter.Name + "-Report"].LocalName = mo.Parameter.LocalName;
					}
				}
			}
		}
	

		/// <summary>
		/// Set a new CPB Frequency Weighting the Description and localized name of suitable measurement outputs
		/// </summary>
		/// <param name="model">User Interface Model</param>
		/// <param name="measurementOutputs">Array of MeasurementOutput objects to analyse</param>
		/// <param name="newWeight"></param>
		public static void SetCPBFreqWeight(ITemplateModelSupport model, MeasurementOutput[] measurementOutputs, FreqWeight newWeight)
		{
			int profilesLen = measurementOutputs.Length;
			for(int prof=0; prof<profilesLen; ++prof)
			{
				MeasurementOutput mo = measurementOutputs[prof];
				// Unlike the broadband methods, this method leaves mo.Signal unchanged, does not
				// remove the old automatic localization, and updates only the "-Result" sibling.
				if(mo.AnalysisType == AnalysisType.CPB)  
				{
					string outputParameterName = mo.Parameter.Name;
					outputParameterName = outputParameterName.Replace("-Profile","");
					outputParameterName = outputParameterName.Replace("-Report","");
					// Every "CPB" in the name is removed, not just a prefix.
					outputParameterName = outputParameterName.Replace("CPB","");
					outputParameterName = outputParameterName.Replace("(100ms)","");	// To remove the (100ms) from some profiles	
				
					switch(newWeight) 
					{					
						case FreqWeight.A:
							outputParameterName = outputParameterName.Replace("ACZ","A");
							break;
						case FreqWeight.C:
							outputParameterName = outputParameterName.Replace("ACZ","C");
							break;
						case FreqWeight.Z:
							outputParameterName = outputParameterName.Replace("ACZ","Z");
							break;
						case FreqWeight.B:
							outputParameterName = outputParameterName.Replace("ACZ","B");
							break;
						default:
							throw new InvalidOperationException(string.Format("Unknown value for FreqWeight: {0}", newWeight.ToString()));
					}
					((BasicEnvUserObject)((UserObject)mo.Parameter.UserObject).SpecificUserObject).BaseLocalName = outputParameterName;
					if(outputParameterName.IndexOf("(SPL)") != -1)
					{
						outputParameterName = outputParameterName.Replace("(SPL)","-SPL"); 
					}
					model.Localization.Localize(mo.Parameter, outputParameterName);		
					if(model.OutputParameters[mo.Parameter.Name + "-Result"] != null)
					{
						model.OutputParameters[mo.Parameter.Name + "-Result"].LocalName = mo.Parameter.LocalName;
					}			
				}
			}
		}

		/// <summary>
		/// Set a new Exchange Rate and/or Time Weighting the Description and localized name of suitable measurement outputs
		/// </summary>
		/// <param name="model">User Interface Model</param>
		/// <param name="measurementOutputs">Array of MeasurementOutput objects to analyse</param>
		/// <param name="newExchangeRate"></param>
		/// <param name="newTimeWeighting"></param>
		public static void SetExchangeRateAndTimeWeighting(ITemplateModelSupport model, MeasurementOutput[] measurementOutputs, ExchangeRateType newExchangeRate, TimeWeight newTimeWeighting)
		{
			int profilesLen = measurementOutputs.Length;
			for(int prof=0; prof<profilesLen; ++prof)
			{
				MeasurementOutput mo = measurementOutputs[prof];
				if(mo.AnalysisType == AnalysisType.BroadBand)  
				{
					// Only F and S detectors are relabeled. Names without "Q" are skipped
					// entirely.
					if (mo.DetectorType == DetectorType.Fast || mo.DetectorType == DetectorType.Slow)
					{
						string outputParameterName = mo.Parameter.Name;
						outputParameterName = outputParameterName.Replace("-Profile","");
						outputParameterName = outputParameterName.Replace("-Report","");

						if(outputParameterName.IndexOf("Q") != -1)
						{
							// Replace changes every "Q" in the name. The exchange rate is checked
							// before the time weighting, and either unknown value throws before
							// any change is made. The signal number is never changed here.
							switch(newExchangeRate) 
							{					
								case ExchangeRateType.dB4:
									outputParameterName = outputParameterName.Replace("Q","4");
									break;
								case ExchangeRateType.dB5:
									outputParameterName = outputParameterName.Replace("Q","5");
									break;
								case ExchangeRateType.dB6:
									outputParameterName = outputParameterName.Replace("Q","6");
									break;
								default:
									throw new InvalidOperationException(string.Format("Unknown value for Exchange Rate: {0}", newExchangeRate.ToString()));
							}
					
							// Any time weighting other than F or S, including I, throws.
							switch(newTimeWeighting)
							{
								case TimeWeight.Fast:
									outputParameterName = outputParameterName.Replace("AFS","AF");
									break;
								case TimeWeight.Slow:
									outputParameterName = outputParameterName.Replace("AFS","AS");
									break;
								default:
									throw new InvalidOperationException(string.Format("Unknown value for Occ. Health Time Weighting: {0}", newTimeWeighting.ToString()));
							}
						
							((BasicEnvUserObject)((UserObject)mo.Parameter.UserObject).SpecificUserObject).BaseLocalName = outputParameterName;
							model.Localization.Localize(mo.Parameter, outputParameterName);	
						
							if(model.OutputParameters[mo.Parameter.Name + "-Result"] != null)
							{
								model.OutputParameters[mo.Parameter.Name + "-Result"].LocalName = mo.Parameter.LocalName;
							}
							if(model.OutputParameters[mo.Parameter.Name + "-Profile"] != null)
							{
								model.OutputParameters[mo.Parameter.Name + "-Profile"].LocalName = mo.Parameter.LocalName;
							}
							if(model.OutputParameters[mo.Parameter.Name + "-Report"] != null)
							{
								model.OutputParameters[mo.Parameter.Name + "-Report"].LocalName = mo.Parameter.LocalName;
							}
						}
					}  
				}
			}
		}
		#endregion

		public virtual bool FreezeMode
		{
			get
			{
				return this.freezeMode; 
			}
			// Only the setter takes the lock, so a write waits until the worker has finished a
			// running update.
			set	
			{
				try
				{
					criticalSectionupdateParameters.Enter();
					this.freezeMode = value;
				} 
				finally 
				{
					criticalSectionupdateParameters.Leave();
				}
			}
		}

		public virtual MeasurementOutput[] MeasurementOutputs
		{
			get	{ return measurementOutputs; }
			// Taking the lock means the array cannot be swapped while the worker is iterating it.
			// The caller must not pass null while updates can run.
			set
			{
				criticalSectionupdateParameters.Enter();

				measurementOutputs = value;

				criticalSectionupdateParameters.Leave();
			}
		}



		/// <summary>
		/// The worker calls this while it already holds the section, so this Enter is nested inside
		/// that one.
		/// </summary>
		protected internal virtual void UpdateParameters()
		{
			criticalSectionupdateParameters.Enter();

			for(int i=0, n=this.measurementOutputs.Length; i<n; i++)
			{
				this.measurementOutputs[i].UpdateParameter(true);
			}

			// Set inside the lock, so a released waiter sees every output of this pass updated.
			this.updateDoneEvent.Set();

			criticalSectionupdateParameters.Leave();
		}

		protected internal virtual void ResetParameters()
		{
			// Note, we must not block the critical section in case a thread is waiting for this
			// section to become free.
			if(SuspendUpdate)
			{
				// If updating is supsended, there is no reason to syncronize access
				return;
			}
			criticalSectionupdateParameters.Enter();

			for(int i=0, n=this.measurementOutputs.Length; i<n; i++)
			{
				this.measurementOutputs[i].Undefined();
			}

			criticalSectionupdateParameters.Leave();
		}

		/// <summary>
		/// Blocks until the next completed update, or returns at once if a Set has not yet been
		/// consumed.
		/// </summary>
		public virtual void WaitForUpdateDone()
		{
			this.updateDoneEvent.WaitOne();
		}

		/// <summary>
		/// The finalizer path neither stops the worker nor closes the events.
		/// </summary>
		~DisplayBufferBase()
		{
			Dispose(false);
		}

		public virtual void Dispose()
		{
			GC.SuppressFinalize(this);
			Dispose(true);
		}

		/// <summary>
		/// On an explicit Dispose, the worker is stopped before its events are closed, because the
		/// worker waits on autoResetEvent.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if(disposed)return; // To protect from more than one call...
			if (disposing)
			{
				// endThread must be set before the wake-up, or the worker would go back to waiting
				// and the spin below would never end.
				this.endThread = true;
				this.autoResetEvent.Set();
				// This spins until the worker has left its loop for good.
				while(!exitThread)
				{
					PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread.Sleep(0);
				}
				if(this.measurementOutputs != null)
				{
					for(int i = 0; i < this.measurementOutputs.Length; i++)
					{
						measurementOutputs[i].Dispose(disposing);
					}
				}
				this.measurementOutputs = null;

				this.autoResetEvent.Close();
				this.autoResetEvent = null;
				this.updateDoneEvent.Close();
				this.updateDoneEvent = null;
			}
			this.disposed = true;
		}



		/// <summary>
		/// This field initializer runs before the constructor body, so the event exists before the
		/// worker starts. It starts unsignalled, so the worker waits after its first pass.
		/// </summary>
		private AutoResetEvent autoResetEvent = new AutoResetEvent(false);

		/// <summary>
		/// Marks new data as pending and wakes the update thread.
		/// </summary>
		internal void OnNewData()
		{
			// The flag is set before the wake-up so the worker sees it once it runs. Several calls
			// before the worker wakes collapse into one update.
			pendingData = true;
			this.autoResetEvent.Set();
		}

		// Specialization for instantaneous cpu load calculation
		private long	frequency = 0;
		private long	startInstantaneousTime = 0;
		private float	startInstantaneousCpuTime = 0.0f;

		// Get the value
		public float CpuInstantaneousLoad
		{
			// The result is worker CPU time per wall-clock second since the previous read, and
			// each read resets the baseline. For example, with a frequency of 10000000 and a
			// counter delta of 20000000, 2.0 s have elapsed. A CPU-time delta of 0.5, in
			// GetThreadCpuTime's unit, then gives 0.25.
			get
			{
				float cpuLoad = 0;
				long stopTime = 0;

				int success = PRIROLOR.Platform.Utility.Win32.Time.QueryPerformanceCounter(ref stopTime); //Win 32

				if(success == 0)
				{
					throw new InvalidOperationException("Could not use QueryPerformanceCounter");
				}

				float stopCpuTime = PRIROLOR.Platform.Utility.Win32.Thread.GetThreadCpuTime(workerThreadHandle); // Win32

				// Get the counter difference delta since last snapshot
				float elapsedTime = (float)(stopTime - startInstantaneousTime)/(float)frequency;

				// Calculate
				cpuLoad = (stopCpuTime - startInstantaneousCpuTime) / elapsedTime;
				// Prepare for next snapshot
				ResetInstantaneousCounter();

				return cpuLoad;
			}
		}

		/// <summary>
		/// This stores the baseline for the next read. It runs on the worker at start and after
		/// every read of CpuInstantaneousLoad.
		/// </summary>
		private void ResetInstantaneousCounter()
		{
			// Now we reset the counters for the next snapshot
			startInstantaneousTime = 0;
			
			// Start time
			int success = PRIROLOR.Platform.Utility.Win32.Time.QueryPerformanceCounter(ref startInstantaneousTime);

			if(success == 0)
			{
				throw new InvalidOperationException("Could not use QueryPerformanceCounter");
			}

			startInstantaneousCpuTime = PRIROLOR.Platform.Utility.Win32.Thread.GetThreadCpuTime(workerThreadHandle);
		}

		/// <summary>
		/// This holds the worker's thread id cast to IntPtr. It is non-zero only while the worker
		/// runs, and the watchdog calls check it.
		/// </summary>
		IntPtr	workerThreadHandle	=	IntPtr.Zero;
		int		threadId			=	-1;
		string	threadName			=	"";

		/// <summary>
		/// Worker loop. It wakes on OnNewData or Dispose and updates only when data is pending and
		/// updates are not suspended.
		/// </summary>
		private void UpdateThread()
		{
			// ReSharper disable NotAccessedVariable
			Model theModel = (Model)model;
			// ReSharper restore NotAccessedVariable

			int success = PRIROLOR.Platform.Utility.Win32.Time.QueryPerformanceFrequency(ref frequency);
			
			if(success == 0)
			{
				throw new InvalidOperationException("Could not use QueryPerformanceFrequency");
			}

			// This must be set before ResetInstantaneousCounter reads the CPU time for this
			// thread.
			this.workerThreadHandle = (IntPtr)PRIROLOR.Platform.Utility.Win32.Thread.GetCurrentThreadId();
			this.threadId = PRIROLOR.Platform.Utility.Win32.Thread.GetCurrentThreadId();
            this.threadName = updateThread.Name;
			ResetInstantaneousCounter();

			// The watchdog is signalled once per wake-up, so the signal rate follows the rate of
			// OnNewData calls.
			while(!endThread)
			{
				WatchDogSignal();
				criticalSectionupdateParameters.Enter();

				// Both flags are read under the lock, so setting SuspendUpdate to true stops any
				// new update from starting after the setter returns.
				if(pendingData && !suspendUpdate)
				{
					UpdateParameters();
					this.pendingData = false;
				}

				criticalSectionupdateParameters.Leave();
				// The wait happens outside the lock, so other threads can hold the section while
				// the worker is idle.
				this.autoResetEvent.WaitOne();
			}
			// The watchdog entry is removed while workerThreadHandle is still non-zero, because
			// RemoveWatchDog does nothing once it is zero.
			RemoveWatchDog();
			this.exitThread = true; // Setting this flag as the very last thing we do is important
									// since the owner might wait for it to terminate but might
									// also rely on that the thread doesn't access any resources
			this.workerThreadHandle = IntPtr.Zero;
		}

		#region Properties
		/// <summary>
		/// Suspend the calculation of the display buffers. No calculations is done when this property is TRUE.
		/// </summary>
		public virtual bool SuspendUpdate
		{
			get
			{ 
				criticalSectionupdateParameters.Enter();
				bool b = suspendUpdate;
				criticalSectionupdateParameters.Leave();
				return b;
			}
			// This blocks while an update is running, so an update already started always finishes
			// first.
			set 
			{ 
				criticalSectionupdateParameters.Enter();
				this.suspendUpdate = value;
				criticalSectionupdateParameters.Leave();
			}
		}

		/// <summary>
		/// Critical section for critical regions which deals with the parameters/data in the display buffers
		/// </summary>
		public CriticalSection CriticalSectionUpdateParameters
		{
			// Callers can hold this same section to keep the worker out across several steps.
			get
			{
				return criticalSectionupdateParameters;
			}
		}

		/// <summary>
		/// Gets the elapsed time in milliseconds.
		/// </summary>
		/// <value>The elapsed time.</value>
		public virtual long ElapsedTime
		{
			// The base implementation always throws, so only derived classes that override it can
			// be asked.
			get
			{
				throw new NotImplementedException("ElapsedTime");
			}
		}

		/// <summary>
		/// Gets the time remaining in milliseconds.
		/// </summary>
		/// <value>The time remaining.</value>
		public virtual int TimeRemaining
		{
			get
			{
				throw new NotImplementedException("TimeRemaining");
			}
		}
		#endregion

		/// <summary>
		/// Handle operational commands to the DisplayBuffer's
		/// </summary>
		/// <param name="command">Which operation to perform.</param>
		public virtual void CommandHandler(CommandType command, object data)
        {
			throw new NotImplementedException("CommandHandler");
		}

		protected AxisDescriptor axisDescriptor;

		/// <summary>
		/// Performs the actual computation of the profile data for the derived class specific case
		/// </summary>
		/// <param name="mo"></param>
		protected virtual void Compute(MeasurementOutput mo)
		{
			throw new NotImplementedException("Compute");
		}

		/// <summary>
		/// Update output datas if AxisDescriptor has been re-built (I.e. CPB band list has been changed)
		/// </summary>
		protected virtual void ForceAxisDescriptorUpdate()
		{
			// Update the output parameter if the CPB line axis has changed

			if (axisDescriptor != null)
			{
				// All matching outputs share this one descriptor instance.
				int vcount = axisDescriptor.Count;
				for (int i = 0, n = measurementOutputs.Length; i < n; i++)
				{
					MeasurementOutput mo = measurementOutputs[i];

					// CPB outputs get one value per band.
					if (mo.IsCpb)
					{
						mo.VectorCount = vcount;

						// A semi-ugly way to remove existing AxisDescriptor, as a plugin not necessarily are aware that the
						// base buffers now do add one to each parameter instance
						IDescriptor axis = mo.Parameter.Descriptors[AxisDescriptor.DescriptorType, axisDescriptor.Category];
						// Any descriptor of the same type and category is removed first, so each
						// parameter ends up with exactly one.
						if (axis != null)
						{
							mo.Parameter.Descriptors.Remove(axis);
						}

						mo.Parameter.Descriptors.Add(axisDescriptor);
					}
					else if (mo.IsStatisticsCpb)
					{
						// Statistics outputs hold noLevelCountersPlusExtras values for each band.
						mo.VectorCount = PostProcessingCpb.noLevelCountersPlusExtras * vcount;

						// A semi-ugly way to remove existing AxisDescriptor, as a plugin not necessarily are aware that the
						// base buffers now do add one to each parameter instance
						IDescriptor axis = mo.Parameter.Descriptors[AxisDescriptor.DescriptorType, axisDescriptor.Category];
						if (axis != null)
						{
							mo.Parameter.Descriptors.Remove(axis);
						}

						mo.Parameter.Descriptors.Add(axisDescriptor);
					}
				}
			}
		}

		protected void RemoveWatchDog()
		{
			// These do nothing when there is no watchdog or the worker has not yet recorded its
			// id.
			if(((Model)model).WatchDog != null && workerThreadHandle != IntPtr.Zero)
			{
				((Model)model).WatchDog.Remove(threadId);
			}
		}
		protected void WatchDogSignal()
		{
			if(((Model)model).WatchDog != null && workerThreadHandle != IntPtr.Zero)
			{
				((Model)model).WatchDog.Signal(threadId, threadName);
			}
		}

		protected IParameter updateFinished = null;

		protected bool disposed = false;
	}



}
