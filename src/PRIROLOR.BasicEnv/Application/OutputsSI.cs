/*
 * Sets up one fixed-size output buffer per measured quantity for two channels, then hands each
 * buffer to its own administrator and connects that administrator to the splitter's events. The
 * constructor only allocates arrays, and Initialize does the wiring. Initialize creates each
 * administrator with the frontend, an output selector, one of the buffers and a channel. It
 * subscribes the administrator's Header, data, optional Footer and BufferOverrun methods to the
 * splitter, and the CPB ones also to the frontend's band-change event. Initialize needs Splitter
 * to be a SplitterSI and Frontend a FrontendSI, and its wiring runs once. The public properties
 * return the same array references the administrators were given, not copies.
 */
using System;
using PRIROLOR.BasicEnv.Hardware;

namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// Single (both channel independent) output distributor.
	/// It receives the splitter events (which send out the data acquired from the hardware)
	/// and passes them on to one output administrator per output and channel.
	/// </summary>

	public class OutputsSI : FrontendOutputs
	{
		private bool disposed;
		/// <summary>
		/// Narrow-band outputs are two-dimensional with a single row of 36 columns, matching the
		/// band count 36 passed to the CPB administrators in Initialize.
		/// </summary>
		private short [,] pressureLeqOutput;
		private short [,] pressureInstOutput;
		private short [,] intensityLeqOutput;
		private short [,] intensityInstOutput;
		private bool [,] intensityLeqSignOutput;
		private bool [,] intensityInstSignOutput;
		/// <summary>
		/// Jagged outputs are indexed by channel first: index 0 is given to the Ch1 ("L")
		/// administrators and index 1 to the Ch2 ("R") administrators.
		/// </summary>
		private short [] [] overloadPercentOutput;
		private bool [] [] overloadOutput;
		private short [] [] linstOutput;
		private short [] [] lpkOutput;
		private short [] [] calibrationLeq100msOutput;
		private bool [] [] syncInfoOutput;
		/// <summary>
		/// Pressure narrow-band administrators and the administrators ending in L are all bound to
		/// TChannels.Ch1.
		/// </summary>
		private CPBNarrowDataAdministrator PressureInstAdministrator;
		private CPBNarrowDataAdministrator PressureLeqAdministrator;
		private DataAdministrator LInstAdministratorL;
		private DataAdministrator LpkAdministratorL;
		private DataAdministrator OverloadPercentAdministratorL;
		private DataAdministratorOverload OverloadAdministratorL;
		private DataAdministratorBuffer CalibrationLeq100msL;
		private DataAdministratorOverload SyncInfoAdministratorL;
		/// <summary>
		/// Intensity and intensity-sign narrow-band administrators are bound to TChannels.Ch2, like
		/// the administrators ending in R.
		/// </summary>
		private CPBNarrowIntensityDataAdministrator IntensityInstAdministrator;
		private CPBNarrowIntensityDataAdministrator IntensityLeqAdministrator;
		private CPBBoolNarrowDataAdministrator IntensityInstSignAdministrator;
		private CPBBoolNarrowDataAdministrator IntensityLeqSignAdministrator;
		private DataAdministrator LInstAdministratorR;
		private DataAdministrator LpkAdministratorR;
		private DataAdministrator OverloadPercentAdministratorR;
		private DataAdministratorOverload OverloadAdministratorR;
		private DataAdministratorBuffer CalibrationLeq100msR;
		private DataAdministratorOverload SyncInfoAdministratorR;
		/// <summary>
		/// Guards the wiring in Initialize so a second call does not create new administrators or
		/// add duplicate event subscriptions.
		/// </summary>
		private bool initialize = true;

		/// <summary>
		/// The constructor allocates the output arrays - the administrators are formed
		/// and subscribed to the splitter in Initialize.
		/// </summary>

		public OutputsSI ()
		{
			// Each channel gets its own inner array of the same length: 1 for overload percentage,
			// 40 for calibration Leq, 12 for LInst and 4 for Lpk. The administrators receive these
			// exact arrays, so a size change here changes what they are handed.
			overloadPercentOutput = new short [2] [];
			overloadPercentOutput [0] = new short [1];
			overloadPercentOutput [1] = new short [1];
			overloadOutput = new bool [2] [];
			overloadOutput [0] = new bool [1];
			overloadOutput [1] = new bool [1];
			calibrationLeq100msOutput = new short [2] [];
			calibrationLeq100msOutput [0] = new short [40];
			calibrationLeq100msOutput [1] = new short [40];
			linstOutput = new short [2] [];
			linstOutput [0] = new short [12];
			linstOutput [1] = new short [12];
			lpkOutput = new short [2] [];
			lpkOutput [0] = new short [4];
			lpkOutput [1] = new short [4];
			//NARROW
			pressureLeqOutput = new short [1, 36];
			intensityLeqOutput = new short [1, 36];
			intensityLeqSignOutput = new bool [1, 36];

			pressureInstOutput = new short [1, 36];
			intensityInstOutput = new short [1, 36];
			intensityInstSignOutput = new bool [1, 36];

			// Sync info gets one bool per channel, like the overload flag.
			syncInfoOutput = new bool [2] [];
			syncInfoOutput [0] = new bool [1];
			syncInfoOutput [1] = new bool [1];
		}
		
		
		/// <summary>
		///  The initialization of the administrators are done inside (not in the constructor), since in order to extend the administrators (overide some its functionality)
		/// or in order to use other type of administrators it can be done without rewriting the whole class.
		/// </summary>

		internal override void Initialize () 
		{
			// The base initialization runs on every call, before the guard, so only the
			// administrator wiring below is skipped on repeat calls.
			base.Initialize ();
			if (!this.initialize)
				return;
			// Each output follows the same pattern: build the administrator on its buffer and
			// channel, attach its Header to a timer header event, and attach its data method to a
			// SplitterSI-specific event. Then attach its BufferOverrun, and for buffered or CPB
			// outputs also its Footer. LInst and the calibration Leq use the Timer2 events,
			// instantaneous narrow-band data uses Timer0, and the rest use Timer3.
			LInstAdministratorL = new DataAdministrator (this.Frontend, OutputSelector.LInst, LInstOutput [0], TChannels.Ch1);
			this.Splitter.OnTimer2Header += new HeaderHandler (this.LInstAdministratorL.Header);
			((SplitterSI)this.Splitter).OnLInstDataL += new DataFreqTimeHandler (this.LInstAdministratorL.Data);
			this.Splitter.OnBufferOverrun += new BufferOverrunHandler (this.LInstAdministratorL.BufferOverrun);			
			// Overload percentage uses the same DataAdministrator type but subscribes its
			// OverloadData method through a plain DataHandler instead of a frequency handler.
			OverloadPercentAdministratorL = new DataAdministrator (this.Frontend, OutputSelector.OverloadPercentage, OverloadPercentOutput [0], TChannels.Ch1);
			this.Splitter.OnTimer3Header += new HeaderHandler (this.OverloadPercentAdministratorL.Header);
			((SplitterSI)this.Splitter).OnOverloadDataL += new DataHandler (this.OverloadPercentAdministratorL.OverloadData);
			this.Splitter.OnBufferOverrun += new BufferOverrunHandler (this.OverloadPercentAdministratorL.BufferOverrun);
			LpkAdministratorL = new DataAdministrator (this.Frontend, OutputSelector.Lpk, LpkOutput [0], TChannels.Ch1);
			this.Splitter.OnTimer3Header += new HeaderHandler (this.LpkAdministratorL.Header);
			((SplitterSI)this.Splitter).OnLpkDataL += new DataFreqHandler (this.LpkAdministratorL.Data);
			this.Splitter.OnBufferOverrun += new BufferOverrunHandler (this.LpkAdministratorL.BufferOverrun);
			// The overload flag uses DataAdministratorOverload, whose Overload method takes a
			// BoolHandler event, writing to the channel's one-element bool array.
			OverloadAdministratorL = new DataAdministratorOverload (this.Frontend, OutputSelector.Overload, OverloadOutput [0], TChannels.Ch1);
			this.Splitter.OnTimer3Header += new HeaderHandler (this.OverloadAdministratorL.Header);
			((SplitterSI)this.Splitter).OnTimer3OverloadL += new BoolHandler (this.OverloadAdministratorL.Overload);
			this.Splitter.OnBufferOverrun += new BufferOverrunHandler (this.OverloadAdministratorL.BufferOverrun);
			// The calibration Leq administrator is a DataAdministratorBuffer with selector Leq. It
			// is the only per-channel output that also subscribes to a footer event
			// (Timer2Footer).
			CalibrationLeq100msL = new DataAdministratorBuffer(this.Frontend, OutputSelector.Leq, CalibrationLeq100msOutput [0], TChannels.Ch1);
			this.Splitter.OnTimer2Header += new HeaderHandler (this.CalibrationLeq100msL.Header);
			((SplitterSI)this.Splitter).OnLeq100msDataL += new DataFreqHandler (this.CalibrationLeq100msL.Data);
			this.Splitter.OnTimer2Footer += new FooterHandler (this.CalibrationLeq100msL.Footer);
			this.Splitter.OnBufferOverrun += new BufferOverrunHandler (this.CalibrationLeq100msL.BufferOverrun);
			// The pressure narrow-band administrators are constructed with 36 bands and the whole
			// 1 x 36 array, not a per-channel slice.
			PressureInstAdministrator = new CPBNarrowDataAdministrator (this.Frontend, 36, OutputSelector.PressureInst, PressureInstOutput, TChannels.Ch1);
			this.Splitter.OnTimer0Header += new HeaderHandler (this.PressureInstAdministrator.Header);
			((SplitterSI)this.Splitter).OnPressureInst += new DataFreqTimeHandler (this.PressureInstAdministrator.Data);
			this.Splitter.OnTimer0Footer += new FooterHandler (this.PressureInstAdministrator.Footer);
			this.Splitter.OnBufferOverrun += new BufferOverrunHandler (this.PressureInstAdministrator.BufferOverrun);
			((FrontendSI)Frontend).OnCPBBandsChangedEvent += new FrontendSI.CPBBandsChanged(this.PressureInstAdministrator.BandsChanged);
			PressureLeqAdministrator = new CPBNarrowDataAdministrator(this.Frontend, 36, OutputSelector.PressureLeq, PressureLeqOutput, TChannels.Ch1);
			this.Splitter.OnTimer3Header += new HeaderHandler (this.PressureLeqAdministrator.Header);
			((SplitterSI)this.Splitter).OnPressureLeq += new DataFreqHandler (this.PressureLeqAdministrator.Data);
			this.Splitter.OnTimer3Footer += new FooterHandler (this.PressureLeqAdministrator.Footer);
			this.Splitter.OnBufferOverrun += new BufferOverrunHandler (this.PressureLeqAdministrator.BufferOverrun);
			((FrontendSI)Frontend).OnCPBBandsChangedEvent += new FrontendSI.CPBBandsChanged(this.PressureLeqAdministrator.BandsChanged);

		    // Sync info reuses DataAdministratorOverload with the Overload selector, fed by the
		    // SplitterSI sync-info event instead of the timer-3 overload event.
		    SyncInfoAdministratorL = new DataAdministratorOverload(this.Frontend, OutputSelector.Overload, SyncInfoOutput[0], TChannels.Ch1);
			this.Splitter.OnTimer3Header += new HeaderHandler(this.SyncInfoAdministratorL.Header);
			((SplitterSI)this.Splitter).OnSyncInfoL +=new BoolHandler(this.SyncInfoAdministratorL.Overload);
			this.Splitter.OnBufferOverrun += new BufferOverrunHandler(this.SyncInfoAdministratorL.BufferOverrun);

			// The right-channel block mirrors the left one, using inner array index 1,
			// TChannels.Ch2 and the R variants of the SplitterSI events.
			LInstAdministratorR = new DataAdministrator(this.Frontend, OutputSelector.LInst, LInstOutput [1], TChannels.Ch2);
            
			this.Splitter.OnTimer2Header += new HeaderHandler (this.LInstAdministratorR.Header);
			((SplitterSI)this.Splitter).OnLInstDataR += new DataFreqTimeHandler (this.LInstAdministratorR.Data);
			this.Splitter.OnBufferOverrun += new BufferOverrunHandler (this.LInstAdministratorR.BufferOverrun);			
			OverloadPercentAdministratorR = new DataAdministrator (this.Frontend, OutputSelector.OverloadPercentage, OverloadPercentOutput [1], TChannels.Ch2);
			this.Splitter.OnTimer3Header += new HeaderHandler (this.OverloadPercentAdministratorR.Header);
			((SplitterSI)this.Splitter).OnOverloadDataR += new DataHandler (this.OverloadPercentAdministratorR.OverloadData);
			this.Splitter.OnBufferOverrun += new BufferOverrunHandler (this.OverloadPercentAdministratorR.BufferOverrun);
			LpkAdministratorR = new DataAdministrator (this.Frontend, OutputSelector.Lpk, LpkOutput [1], TChannels.Ch2);
			this.Splitter.OnTimer3Header += new HeaderHandler (this.LpkAdministratorR.Header);
			((SplitterSI)this.Splitter).OnLpkDataR += new DataFreqHandler (this.LpkAdministratorR.Data);
			this.Splitter.OnBufferOverrun += new BufferOverrunHandler (this.LpkAdministratorR.BufferOverrun);
			OverloadAdministratorR = new DataAdministratorOverload (this.Frontend, OutputSelector.Overload, OverloadOutput [1], TChannels.Ch2);
			this.Splitter.OnTimer3Header += new HeaderHandler (this.OverloadAdministratorR.Header);
			((SplitterSI)this.Splitter).OnTimer3OverloadR += new BoolHandler (this.OverloadAdministratorR.Overload);
			this.Splitter.OnBufferOverrun += new BufferOverrunHandler (this.OverloadAdministratorR.BufferOverrun);
			CalibrationLeq100msR = new DataAdministratorBuffer(this.Frontend, OutputSelector.Leq, CalibrationLeq100msOutput [1], TChannels.Ch2);
			this.Splitter.OnTimer2Header += new HeaderHandler (this.CalibrationLeq100msR.Header);
			((SplitterSI)this.Splitter).OnLeq100msDataR += new DataFreqHandler (this.CalibrationLeq100msR.Data);
			this.Splitter.OnTimer2Footer += new FooterHandler (this.CalibrationLeq100msR.Footer);
			this.Splitter.OnBufferOverrun += new BufferOverrunHandler (this.CalibrationLeq100msR.BufferOverrun);
			// Intensity is wired only on Ch2, using the same Timer0/Timer3 header and footer split
			// as pressure on Ch1.
			IntensityInstAdministrator = new CPBNarrowIntensityDataAdministrator (this.Frontend, 
				36, 
				OutputSelector.IntensityInst, IntensityInstOutput, TChannels.Ch2);
			this.Splitter.OnTimer0Header += new HeaderHandler (this.IntensityInstAdministrator.Header);
			((SplitterSI)this.Splitter).OnIntensityInst += new DataFreqTimeHandler (this.IntensityInstAdministrator.Data);
			this.Splitter.OnTimer0Footer += new FooterHandler (this.IntensityInstAdministrator.Footer);
			this.Splitter.OnBufferOverrun += new BufferOverrunHandler (this.IntensityInstAdministrator.BufferOverrun);
			((FrontendSI)Frontend).OnCPBBandsChangedEvent += new FrontendSI.CPBBandsChanged(this.IntensityInstAdministrator.BandsChanged);
			IntensityLeqAdministrator = new CPBNarrowIntensityDataAdministrator (this.Frontend, 
				36, 
				OutputSelector.IntensityLeq, IntensityLeqOutput, TChannels.Ch2);
			this.Splitter.OnTimer3Header += new HeaderHandler (this.IntensityLeqAdministrator.Header);
			((SplitterSI)this.Splitter).OnIntensityLeq += new DataFreqHandler (this.IntensityLeqAdministrator.Data);
			this.Splitter.OnTimer3Footer += new FooterHandler (this.IntensityLeqAdministrator.Footer);
			this.Splitter.OnBufferOverrun += new BufferOverrunHandler (this.IntensityLeqAdministrator.BufferOverrun);
			((FrontendSI)Frontend).OnCPBBandsChangedEvent += new FrontendSI.CPBBandsChanged(this.IntensityLeqAdministrator.BandsChanged);
			// Sign administrators fill the bool 1 x 36 arrays and subscribe through the bool
			// variants of the frequency handlers.
			IntensityInstSignAdministrator = new CPBBoolNarrowDataAdministrator (this.Frontend, 
				36, 
				OutputSelector.IntensityInstSign, IntensityInstSignOutput, TChannels.Ch2);
			this.Splitter.OnTimer0Header += new HeaderHandler (this.IntensityInstSignAdministrator.Header);
			((SplitterSI)this.Splitter).OnIntensityInstSign += new DataFreqTimeBoolHandler (this.IntensityInstSignAdministrator.Data);
			this.Splitter.OnTimer0Footer += new FooterHandler (this.IntensityInstSignAdministrator.Footer);
			this.Splitter.OnBufferOverrun += new BufferOverrunHandler (this.IntensityInstSignAdministrator.BufferOverrun);
			((FrontendSI)Frontend).OnCPBBandsChangedEvent += new FrontendSI.CPBBandsChanged(this.IntensityInstSignAdministrator.BandsChanged);
			IntensityLeqSignAdministrator = new CPBBoolNarrowDataAdministrator (this.Frontend, 
				36, 
				OutputSelector.IntensityLeqSign, IntensityLeqSignOutput, TChannels.Ch2);
			this.Splitter.OnTimer3Header += new HeaderHandler (this.IntensityLeqSignAdministrator.Header);
			((SplitterSI)this.Splitter).OnIntensityLeqSign += new DataFreqBoolHandler (this.IntensityLeqSignAdministrator.Data);
			this.Splitter.OnTimer3Footer += new FooterHandler (this.IntensityLeqSignAdministrator.Footer);
			this.Splitter.OnBufferOverrun += new BufferOverrunHandler (this.IntensityLeqSignAdministrator.BufferOverrun);
			((FrontendSI)Frontend).OnCPBBandsChangedEvent += new FrontendSI.CPBBandsChanged(this.IntensityLeqSignAdministrator.BandsChanged);

			SyncInfoAdministratorR = new DataAdministratorOverload(this.Frontend, OutputSelector.Overload, SyncInfoOutput[1], TChannels.Ch2);
			this.Splitter.OnTimer3Header += new HeaderHandler(this.SyncInfoAdministratorR.Header);
			((SplitterSI)this.Splitter).OnSyncInfoR +=new BoolHandler(this.SyncInfoAdministratorR.Overload);
			this.Splitter.OnBufferOverrun += new BufferOverrunHandler(this.SyncInfoAdministratorR.BufferOverrun);
				
			// Cleared only after every subscription above has been made, so later calls skip the
			// whole block.
			initialize = false;
		}
		/// <summary>
		/// Each property returns the live array reference given to the administrators, so callers
		/// see whatever is stored in it without copying.
		/// </summary>
		public bool [] [] SyncInfoOutput { get { return syncInfoOutput; }}
		public bool [] [] OverloadOutput { get { return overloadOutput; }}
		public short [] [] LInstOutput { get { return linstOutput; }}
		public short [] [] OverloadPercentOutput { get { return overloadPercentOutput; }}
		public short [] [] LpkOutput { get { return lpkOutput; }}
		// Calibration Leq data
		public short [] [] CalibrationLeq100msOutput { get { return calibrationLeq100msOutput; }}


		/// <summary>
		/// Narrow-band properties expose the single-row 1 x 36 arrays; read them as [0, band].
		/// </summary>
		public short [,] PressureInstOutput { get { return pressureInstOutput; }}
		public short [,] PressureLeqOutput { get { return pressureLeqOutput; }}
		public short [,] IntensityInstOutput { get { return intensityInstOutput; }}
		public bool [,] IntensityInstSignOutput { get { return intensityInstSignOutput; }}
		public short [,] IntensityLeqOutput { get { return intensityLeqOutput; }}
		public bool [,] IntensityLeqSignOutput { get { return intensityLeqSignOutput; }}
		/// <summary>
		/// The finalizer passes false, so the disposed flag is not set on this path.
		/// </summary>
		~OutputsSI ()
		{
			Dispose (false);
		}
		public override void Dispose ()
		{
			// Take this object off the finalization queue 
			// and prevent finalization code for this object
			// from executing a second time.
			GC.SuppressFinalize (this);

			// Dispose of the managed and unmanaged resources
			Dispose (true);
		}
		/// <summary>
		/// The base class is disposed first with the same flag, and the local disposed flag is set
		/// only on the explicit Dispose path.
		/// </summary>
		protected override void Dispose (bool disposing) 
		{
			base.Dispose (disposing);
			if (disposing) 
			{
				this.disposed = true;
			}
	}
	}

}
