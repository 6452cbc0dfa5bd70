/*
 * Allocates two-channel output buffers for the frontend. On the first completed Initialize, it
 * creates one data administrator per measurement and channel. Each administrator is subscribed to
 * the splitter's header, data, footer, buffer-overrun and reset events, and the CPB administrators
 * also follow the frontend's band-change event. Every administrator receives slice 0 (Ch1, left)
 * or slice 1 (Ch2, right) of one of the arrays built in the constructor, so the public properties
 * return the same arrays the administrators fill. Data flows from splitter events through the
 * administrators into these arrays, and disposal follows the finalizer-plus-Dispose pattern.
 */
using System;
using PRIROLOR.BasicEnv.Hardware;

namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// An implementation of Frontend2270Wrapper's Outputs.
    /// </summary>
    public class OutputsRT : FrontendOutputs
    {
        /// <summary>
        /// Every outer array has exactly two elements: index 0 for the left channel (Ch1) and index
        /// 1 for the right channel (Ch2). The arrays must exist before Initialize runs, because
        /// Initialize passes their inner arrays to the administrators.
        /// </summary>
        public OutputsRT() : base()
        {
            // Initialize real output arrays for four timers
            lpkOutput = new short[2][] {new short[4], new short[4]};
            // A one-element bool array per channel holds a single flag for its administrator to
            // set.
            fastOverloadOutput = new bool[2][] {new bool[1], new bool[1]};
            overloadOutput = new bool[2][] {new bool[1], new bool[1]};            
            underrangeOutput = new bool[2][] {new bool[1], new bool[1]};
            noiseGeneratorOutput = new bool[2][] {new bool[1], new bool[1]};
            // Forty shorts per channel are passed to the DataAdministratorBuffer objects for the
            // Leq data in Initialize.
            calibrationLeq100msOutput = new short[2][] {new short[40], new short[40]};
            // Twelve shorts per channel receive the LInst values written through
            // LInstAdministratorL and LInstAdministratorR.
            linstOutput = new short[2][] {new short[12], new short[12]};
            leq100msOutput = new short[2][] {new short[4], new short[4]};
            overload100msOutput = new bool[2][] {new bool[1], new bool[1]};
            // The second dimension of 36 matches the band count of 36 passed to the CPB
            // administrators, with one row per channel.
            cpbLeqOutput = new short[2][,] {new short[1, 36], new short[1, 36]};
            // Two rows of 36 bands per channel are given to the LInst CPB administrators.
            cpbLInstOutput = new short[2][,] {new short[2, 36], new short[2, 36]};
        }

        /// <summary>
        /// Creates all administrators and subscribes them to the events. The subscriptions happen
        /// once; after that, calls only repeat the base initialization.
        /// </summary>
        internal override void Initialize()
        {
            // Runs on every call, including calls where the wiring below is skipped.
            base.Initialize ();
            // Once the flag has been cleared at the end of a completed run, the subscriptions are
            // not added again.
            if (!this.initialize) 
            {
                return;
            }
            // Timer 2(LInst): LInst, Header,Reset (table 2.2 fron specification)
            this.LInstAdministratorL = new FrontendOutputs.DataAdministrator(Frontend,OutputSelector.LInst,this.LInstOutput[0],TChannels.Ch1); 
            ((SplitterRT)this.Splitter).OnTimer2Header += new HeaderHandler(this.LInstAdministratorL.Header); 
            ((SplitterRT)this.Splitter).OnLInstDataL += new DataFreqTimeHandler(this.LInstAdministratorL.Data); 
            ((SplitterRT)this.Splitter).OnBufferOverrun += new BufferOverrunHandler(this.LInstAdministratorL.BufferOverrun);
            ((SplitterRT)(this.Splitter)).OnDataReset += new DataReset(this.LInstAdministratorL.Reset);
                
            // Timer3(LPkL): Lpk,Header,Reset (11.1 frontend)
            this.LpkAdministratorL = new FrontendOutputs.DataAdministrator(Frontend,OutputSelector.Lpk,this.LpkOutput[0],TChannels.Ch1); 
            // Shared timer events are used through Splitter directly, while channel-specific data
            // events go through a SplitterRT cast. If Splitter is not a SplitterRT at runtime,
            // that cast throws InvalidCastException.
            this.Splitter.OnTimer3Header += new HeaderHandler(this.LpkAdministratorL.Header); 
            ((SplitterRT)this.Splitter).OnLpkDataL += new DataFreqHandler(this.LpkAdministratorL.Data); 
            // Each administrator subscribes separately, so one buffer-overrun event calls every
            // subscribed administrator in subscription order.
            this.Splitter.OnBufferOverrun += new BufferOverrunHandler(this.LpkAdministratorL.BufferOverrun);
            ((SplitterRT)(this.Splitter)).OnDataReset += new DataReset(this.LpkAdministratorL.Reset);

            // Timer2(Timer2Overload) 100ms : Leq100ms,Header,Reset (table 2.2 from specification)
            this.Overload100msAdministratorL = new FrontendOutputs.DataAdministratorOverload(Frontend,OutputSelector.Leq100ms,this.Overload100msOutput[0],TChannels.Ch1); 
            // A single Timer2 header reaches the LInst, Overload100ms and CalibrationLeq100ms
            // administrators of both channels.
            this.Splitter.OnTimer2Header += new HeaderHandler(this.Overload100msAdministratorL.Header); 
            ((SplitterRT)this.Splitter).OnTimer2OverloadL += new BoolHandler(this.Overload100msAdministratorL.Overload); 
            // The buffer-overrun handler of the Overload100ms administrator is added to the shared
            // event list.
            this.Splitter.OnBufferOverrun += new BufferOverrunHandler(this.Overload100msAdministratorL.BufferOverrun);
            ((SplitterRT)(this.Splitter)).OnDataReset += new DataReset(this.Overload100msAdministratorL.Reset);

            // Timer3(Underrange): LMin, Header, Reset (9.2 frontend)
            this.UnderrangeAdministratorL = new FrontendOutputs.DataAdministratorUnderRange(Frontend,OutputSelector.Underrange,this.UnderrangeOutput[0],TChannels.Ch1); 
            // The underrange administrator is fed by two data events, LMin and Leq. The correct
            // Data overload is chosen by the delegate type: DataFreqTimeHandler for LMin and
            // DataFreqHandler for Leq.
            this.Splitter.OnTimer3Header += new HeaderHandler(this.UnderrangeAdministratorL.Header); 
            ((SplitterRT)this.Splitter).OnLMinDataL += new DataFreqTimeHandler(this.UnderrangeAdministratorL.Data); 
            ((SplitterRT)this.Splitter).OnLeqDataL += new DataFreqHandler(this.UnderrangeAdministratorL.Data); 
            // Buffer-overrun subscription for the left underrange administrator.
            this.Splitter.OnBufferOverrun += new BufferOverrunHandler(this.UnderrangeAdministratorL.BufferOverrun);

            // Timer3(Timer3Overload / FastOverload) : Overload, Header, Reset (table 2.2 from specification)
            this.FastOverloadAdministratorL = new FrontendOutputs.DataAdministratorOverload(Frontend, OutputSelector.Overload,this.FastOverloadOutput[0],TChannels.Ch1); 
            // The Timer3 header also reaches the Lpk, Underrange, NoiseGenerator and LeqCPB
            // administrators, so one header notifies several measurements.
            this.Splitter.OnTimer3Header += new HeaderHandler(this.FastOverloadAdministratorL.Header); 
            ((SplitterRT)this.Splitter).OnTimer3OverloadL += new BoolHandler(this.FastOverloadAdministratorL.Overload); 
            // Buffer-overrun subscription for the left fast-overload administrator.
            this.Splitter.OnBufferOverrun += new BufferOverrunHandler(this.FastOverloadAdministratorL.BufferOverrun);
            ((SplitterRT)(this.Splitter)).OnDataReset += new DataReset(this.FastOverloadAdministratorL.Reset);

            // Timer3(NoiseGenerator) : NoiseGenerator, Header, Reset)
            this.NoiseGeneratorAdministratorL = new FrontendOutputs.DataAdministratorOverload(Frontend, OutputSelector.Overload,this.NoiseGeneratorOutput[0],TChannels.Ch1); 
            // The noise-generator flag is handled by a DataAdministratorOverload. Its bool events
            // go to the same Overload method that the overload flags use.
            this.Splitter.OnTimer3Header += new HeaderHandler(this.NoiseGeneratorAdministratorL.Header); 
            ((SplitterRT)this.Splitter).OnNoiseGeneratorL += new BoolHandler(this.NoiseGeneratorAdministratorL.Overload); 
            // Buffer-overrun subscription for the left noise-generator administrator.
            this.Splitter.OnBufferOverrun += new BufferOverrunHandler(this.NoiseGeneratorAdministratorL.BufferOverrun);
            ((SplitterRT)(this.Splitter)).OnDataReset += new DataReset(this.NoiseGeneratorAdministratorL.Reset);

            // Timer1(Timer1Overload) : Overload, Header, Reset (9.1 from specification)
            this.OverloadAdministratorL = new FrontendOutputs.DataAdministratorOverload(Frontend, OutputSelector.Overload,this.OverloadOutput[0],TChannels.Ch1); 
            // Timer1 headers are subscribed to only by the two Timer1 overload administrators.
            this.Splitter.OnTimer1Header += new HeaderHandler(this.OverloadAdministratorL.Header); 
            ((SplitterRT)this.Splitter).OnTimer1OverloadL += new BoolHandler(this.OverloadAdministratorL.Overload); 
            // Buffer-overrun subscription for the left Timer1 overload administrator.
            this.Splitter.OnBufferOverrun += new BufferOverrunHandler(this.OverloadAdministratorL.BufferOverrun);
            ((SplitterRT)(this.Splitter)).OnDataReset += new DataReset(this.OverloadAdministratorL.Reset);

            // Timer2 : Leq, Timer2 Header, Footer, Reset
            this.CalibrationLeq100msL = new FrontendOutputs.DataAdministratorBuffer(Frontend,OutputSelector.Leq,this.CalibrationLeq100msOutput[0],TChannels.Ch1); 
            // The buffer administrator listens to both the Timer2 header and the Timer2 footer,
            // unlike the single-flag administrators, which take no footer.
            this.Splitter.OnTimer2Header += new HeaderHandler(this.CalibrationLeq100msL.Header); 
            ((SplitterRT)this.Splitter).OnLeq100msDataL += new DataFreqHandler(this.CalibrationLeq100msL.Data); 
            // Only DataAdministratorBuffer and CPBNarrowDataAdministrator instances subscribe to
            // footer events.
            this.Splitter.OnTimer2Footer += new FooterHandler(this.CalibrationLeq100msL.Footer);
            // Buffer-overrun subscription for the left calibration Leq administrator.
            this.Splitter.OnBufferOverrun += new BufferOverrunHandler(this.CalibrationLeq100msL.BufferOverrun);
            ((SplitterRT)(this.Splitter)).OnDataReset += new DataReset(this.CalibrationLeq100msL.Reset);

            // Timer0(LInstCpb) filter: Third octave, Timer0 Header, Footer, Reset 
            this.LInstCPBAdministratorL = new FrontendOutputs.CPBNarrowDataAdministrator(Frontend, 36, OutputSelector.LInstCPB, this.CpbLInstOutput[0], TChannels.Ch1);
            // Timer0 events are used only by the LInst CPB administrators of both channels.
            this.Splitter.OnTimer0Header += new HeaderHandler(this.LInstCPBAdministratorL.Header);
            ((SplitterRT)this.Splitter).OnLInstCPBDataL += new DataFreqTimeHandler(this.LInstCPBAdministratorL.Data); 
            // Timer0 footer subscription for the left LInst CPB administrator.
            this.Splitter.OnTimer0Footer += new FooterHandler(this.LInstCPBAdministratorL.Footer);
            // The band-change event is reached through a FrontendRT cast, which throws
            // InvalidCastException if Frontend is not a FrontendRT. Through this event, each CPB
            // administrator learns about band changes.
            this.Splitter.OnBufferOverrun += new BufferOverrunHandler(this.LInstCPBAdministratorL.BufferOverrun);
            ((FrontendRT)this.Frontend).OnCPBBandsChangedEvent += new FrontendRT.CPBBandsChanged(this.LInstCPBAdministratorL.BandsChanged);
            ((SplitterRT)(this.Splitter)).OnDataReset += new DataReset(this.LInstCPBAdministratorL.Reset);
            
            // Timer3(TWeighted) filter: Third octave, Header, Footer, Reset
            this.LeqCPBAdministratorL = new FrontendOutputs.CPBNarrowDataAdministrator(Frontend, 36, OutputSelector.LeqCPB, this.CpbLeqOutput[0],TChannels.Ch1); 
            // The Leq CPB administrator shares the Timer3 header with the other Timer3
            // administrators.
            this.Splitter.OnTimer3Header += new HeaderHandler(this.LeqCPBAdministratorL.Header); 
            ((SplitterRT)this.Splitter).OnLeqCPBDataL += new DataFreqHandler(this.LeqCPBAdministratorL.Data); 
            // The Timer3 footer goes only to the two Leq CPB administrators.
            this.Splitter.OnTimer3Footer += new FooterHandler(this.LeqCPBAdministratorL.Footer);
            // Buffer-overrun subscription for the left Leq CPB administrator.
            this.Splitter.OnBufferOverrun += new BufferOverrunHandler(this.LeqCPBAdministratorL.BufferOverrun);
            ((FrontendRT)this.Frontend).OnCPBBandsChangedEvent += new FrontendRT.CPBBandsChanged(this.LeqCPBAdministratorL.BandsChanged);
            ((SplitterRT)(this.Splitter)).OnDataReset += new DataReset(this.LeqCPBAdministratorL.Reset);

            // Right channel
            // Timer 2(LInst): LInst, Header,Reset (table 2.2 fron specification)
            this.LInstAdministratorR = new FrontendOutputs.DataAdministrator(Frontend,OutputSelector.LInst,this.LInstOutput[1],TChannels.Ch2); 
            ((SplitterRT)this.Splitter).OnTimer2Header += new HeaderHandler(this.LInstAdministratorR.Header); 
            ((SplitterRT)this.Splitter).OnLInstDataR += new DataFreqTimeHandler(this.LInstAdministratorR.Data); 
            ((SplitterRT)this.Splitter).OnBufferOverrun += new BufferOverrunHandler(this.LInstAdministratorR.BufferOverrun);
            ((SplitterRT)(this.Splitter)).OnDataReset += new DataReset(this.LInstAdministratorR.Reset);
            
            // Timer3(LPkL): Lpk,Header,Reset (11.1 frontend)
            this.LpkAdministratorR = new FrontendOutputs.DataAdministrator(Frontend,OutputSelector.Lpk,this.LpkOutput[1],TChannels.Ch2); 
            // The right channel repeats the left wiring with the same shared header, footer,
            // overrun and reset events. It uses the R data events, TChannels.Ch2 and slice 1 of
            // each output array.
            this.Splitter.OnTimer3Header += new HeaderHandler(this.LpkAdministratorR.Header); 
            ((SplitterRT)this.Splitter).OnLpkDataR += new DataFreqHandler(this.LpkAdministratorR.Data); 
            // Buffer-overrun subscription for the right Lpk administrator.
            this.Splitter.OnBufferOverrun += new BufferOverrunHandler(this.LpkAdministratorR.BufferOverrun);
            ((SplitterRT)(this.Splitter)).OnDataReset += new DataReset(this.LpkAdministratorR.Reset);

            // Timer2(Timer2Overload) 100ms : Leq100ms,Header,Reset (table 2.2 from specification)
            this.Overload100msAdministratorR = new FrontendOutputs.DataAdministratorOverload(Frontend,OutputSelector.Leq100ms,this.Overload100msOutput[1],TChannels.Ch2); 
            // Timer2 header subscription for the right Overload100ms administrator.
            this.Splitter.OnTimer2Header += new HeaderHandler(this.Overload100msAdministratorR.Header); 
            ((SplitterRT)this.Splitter).OnTimer2OverloadR += new BoolHandler(this.Overload100msAdministratorR.Overload); 
            // Buffer-overrun subscription for the right Overload100ms administrator.
            this.Splitter.OnBufferOverrun += new BufferOverrunHandler(this.Overload100msAdministratorR.BufferOverrun);
            ((SplitterRT)(this.Splitter)).OnDataReset += new DataReset(this.Overload100msAdministratorR.Reset);

            // Timer3(Underrange): LMin, Header, Reset (9.2 frontend)
            this.UnderrangeAdministratorR = new FrontendOutputs.DataAdministratorUnderRange(Frontend,OutputSelector.Underrange,this.UnderrangeOutput[1],TChannels.Ch2); 
            // Timer3 header subscription for the right underrange administrator, which is also fed
            // by the LMinR and LeqR data events.
            this.Splitter.OnTimer3Header += new HeaderHandler(this.UnderrangeAdministratorR.Header); 
            ((SplitterRT)this.Splitter).OnLMinDataR += new DataFreqTimeHandler(this.UnderrangeAdministratorR.Data); 
            ((SplitterRT)this.Splitter).OnLeqDataR += new DataFreqHandler(this.UnderrangeAdministratorR.Data); 
            // Buffer-overrun subscription for the right underrange administrator.
            this.Splitter.OnBufferOverrun += new BufferOverrunHandler(this.UnderrangeAdministratorR.BufferOverrun);

            // Timer3(Timer3Overload / FastOverload) : Overload, Header, Reset (table 2.2 from specification)
            this.FastOverloadAdministratorR = new FrontendOutputs.DataAdministratorOverload(Frontend, OutputSelector.Overload,this.FastOverloadOutput[1],TChannels.Ch2); 
            // Timer3 header subscription for the right fast-overload administrator.
            this.Splitter.OnTimer3Header += new HeaderHandler(this.FastOverloadAdministratorR.Header); 
            ((SplitterRT)this.Splitter).OnTimer3OverloadR += new BoolHandler(this.FastOverloadAdministratorR.Overload); 
            // Buffer-overrun subscription for the right fast-overload administrator.
            this.Splitter.OnBufferOverrun += new BufferOverrunHandler(this.FastOverloadAdministratorR.BufferOverrun);
            ((SplitterRT)(this.Splitter)).OnDataReset += new DataReset(this.FastOverloadAdministratorR.Reset);

            // Timer3(NoiseGenerator) : NoiseGenerator, Header, Reset)
            this.NoiseGeneratorAdministratorR = new FrontendOutputs.DataAdministratorOverload(Frontend, OutputSelector.Overload,this.NoiseGeneratorOutput[1],TChannels.Ch2); 
            // Timer3 header subscription for the right noise-generator administrator.
            this.Splitter.OnTimer3Header += new HeaderHandler(this.NoiseGeneratorAdministratorR.Header); 
            ((SplitterRT)this.Splitter).OnNoiseGeneratorR += new BoolHandler(this.NoiseGeneratorAdministratorR.Overload); 
            // Buffer-overrun subscription for the right noise-generator administrator.
            this.Splitter.OnBufferOverrun += new BufferOverrunHandler(this.NoiseGeneratorAdministratorR.BufferOverrun);
            ((SplitterRT)(this.Splitter)).OnDataReset += new DataReset(this.NoiseGeneratorAdministratorR.Reset);

            // Timer1(Timer1Overload) : Overload, Header, Reset (9.1 from specification)
            this.OverloadAdministratorR = new FrontendOutputs.DataAdministratorOverload(Frontend, OutputSelector.Overload,this.OverloadOutput[1],TChannels.Ch2); 
            // Timer1 header subscription for the right Timer1 overload administrator.
            this.Splitter.OnTimer1Header += new HeaderHandler(this.OverloadAdministratorR.Header); 
            ((SplitterRT)this.Splitter).OnTimer1OverloadR += new BoolHandler(this.OverloadAdministratorR.Overload); 
            // Buffer-overrun subscription for the right Timer1 overload administrator.
            this.Splitter.OnBufferOverrun += new BufferOverrunHandler(this.OverloadAdministratorR.BufferOverrun);
            ((SplitterRT)(this.Splitter)).OnDataReset += new DataReset(this.OverloadAdministratorR.Reset);

            // Timer2 : Leq, Timer2 Header, Footer, Reset
            this.CalibrationLeq100msR = new FrontendOutputs.DataAdministratorBuffer(Frontend,OutputSelector.Leq,this.CalibrationLeq100msOutput[1],TChannels.Ch2); 
            // Timer2 header subscription for the right calibration buffer administrator, which
            // writes into slice 1 of CalibrationLeq100msOutput.
            this.Splitter.OnTimer2Header += new HeaderHandler(this.CalibrationLeq100msR.Header); 
            ((SplitterRT)this.Splitter).OnLeq100msDataR += new DataFreqHandler(this.CalibrationLeq100msR.Data); 
            // Timer2 footer subscription for the right calibration buffer administrator.
            this.Splitter.OnTimer2Footer += new FooterHandler(this.CalibrationLeq100msR.Footer);
            // Buffer-overrun subscription for the right calibration buffer administrator.
            this.Splitter.OnBufferOverrun += new BufferOverrunHandler(this.CalibrationLeq100msR.BufferOverrun);
            ((SplitterRT)(this.Splitter)).OnDataReset += new DataReset(this.CalibrationLeq100msR.Reset);

            // Timer0(LInstCpb) filter: Third octave, Timer0 Header, Footer, Reset 
            this.LInstCPBAdministratorR = new FrontendOutputs.CPBNarrowDataAdministrator(Frontend, 36, OutputSelector.LInstCPB, this.CpbLInstOutput[1], TChannels.Ch2);
            // Timer0 header subscription for the right LInst CPB administrator.
            this.Splitter.OnTimer0Header += new HeaderHandler(this.LInstCPBAdministratorR.Header);
            ((SplitterRT)this.Splitter).OnLInstCPBDataR += new DataFreqTimeHandler(this.LInstCPBAdministratorR.Data); 
            // Timer0 footer subscription for the right LInst CPB administrator.
            this.Splitter.OnTimer0Footer += new FooterHandler(this.LInstCPBAdministratorR.Footer);
            // Buffer-overrun subscription for the right LInst CPB administrator.
            this.Splitter.OnBufferOverrun += new BufferOverrunHandler(this.LInstCPBAdministratorR.BufferOverrun);
            ((FrontendRT)this.Frontend).OnCPBBandsChangedEvent += new FrontendRT.CPBBandsChanged(this.LInstCPBAdministratorR.BandsChanged);
            ((SplitterRT)(this.Splitter)).OnDataReset += new DataReset(this.LInstCPBAdministratorR.Reset);

            // Timer3(TWeighted) filter: Third octave, Header, Footer, Reset
            this.LeqCPBAdministratorR = new FrontendOutputs.CPBNarrowDataAdministrator(Frontend, 36, OutputSelector.LeqCPB, this.CpbLeqOutput[1],TChannels.Ch2); 
            // Timer3 header subscription for the right Leq CPB administrator.
            this.Splitter.OnTimer3Header += new HeaderHandler(this.LeqCPBAdministratorR.Header); 
            ((SplitterRT)this.Splitter).OnLeqCPBDataR += new DataFreqHandler(this.LeqCPBAdministratorR.Data); 
            // Timer3 footer subscription for the right Leq CPB administrator.
            this.Splitter.OnTimer3Footer += new FooterHandler(this.LeqCPBAdministratorR.Footer);
            // Buffer-overrun subscription for the right Leq CPB administrator.
            this.Splitter.OnBufferOverrun += new BufferOverrunHandler(this.LeqCPBAdministratorR.BufferOverrun);
            ((FrontendRT)this.Frontend).OnCPBBandsChangedEvent += new FrontendRT.CPBBandsChanged(this.LeqCPBAdministratorR.BandsChanged);
            ((SplitterRT)(this.Splitter)).OnDataReset += new DataReset(this.LeqCPBAdministratorR.Reset);

            // The flag is cleared only after every subscription has been added. Another full pass
            // would add duplicate handlers, so each event would call each administrator twice.
            this.initialize = false; 
        }        

        /// <summary>
        /// Set to true only by Dispose(true); the finalizer path calls Dispose(false) and leaves it
        /// false.
        /// </summary>
        private bool disposed;
        /// <summary>
        /// Starts as true, so the first Initialize call does the wiring.
        /// </summary>
        private bool initialize = true;

        #region Public Property

        /// <summary>
        /// Gets the linst output.
        /// </summary>
        /// <value>
        /// The linst output.
        /// </value>
        public short[][] LInstOutput
        {
            // Returns the array the LInst administrators write into: index 0 is left and index 1
            // is right, with 12 values each.
            get {  return (this.linstOutput); }
        }

        /// <summary>
        /// Gets the lpk output.
        /// </summary>
        /// <value>
        /// The lpk output.
        /// </value>
        public short[][] LpkOutput
        {
            // Index 0 is filled through LpkAdministratorL and index 1 through LpkAdministratorR,
            // with four values per channel.
            get { return (this.lpkOutput); }
        }

        /// <summary>
        /// Gets the fast overload output.
        /// </summary>
        /// <value>
        /// The fast overload output.
        /// </value>
        public bool[][] FastOverloadOutput
        {
            // Each channel slice holds one flag, set by its fast-overload administrator.
            get { return (this.fastOverloadOutput); }
        }

        /// <summary>
        /// Gets the underrange output.
        /// </summary>
        /// <value>
        /// The underrange output.
        /// </value>
        public bool[][] UnderrangeOutput
        {
            // Each channel slice holds one flag, given to its DataAdministratorUnderRange.
            get { return (this.underrangeOutput); }
        }

        /// <summary>
        /// Gets the noise generator output.
        /// </summary>
        /// <value>
        /// The noise generator output.
        /// </value>
        public bool[][] NoiseGeneratorOutput
        {
            // Each channel slice holds one flag, given to its noise-generator administrator.
            get { return (this.noiseGeneratorOutput); }
        }

        /// <summary>
        /// Gets the overload output.
        /// </summary>
        /// <value>
        /// The overload output.
        /// </value>
        public bool[][] OverloadOutput
        {
            // Each channel slice holds one flag, fed by the Timer1 overload events.
            get { return (this.overloadOutput); }
        }

        /// <summary>
        /// Gets the filtered leq100ms output.
        /// </summary>
        /// <value>
        /// The filtered leq100ms output.
        /// </value>
        public short[][] CalibrationLeq100msOutput
        {
            // Each channel slice holds 40 shorts, given to the CalibrationLeq100ms buffer
            // administrators.
            get { return (this.calibrationLeq100msOutput); }
        }

        /// <summary>
        /// Gets the overload100ms output.
        /// </summary>
        /// <value>
        /// The overload100ms output.
        /// </value>
        public bool[][] Overload100msOutput
        {
            // Each channel slice holds one flag, fed by the Timer2 overload events.
            get { return (this.overload100msOutput); }
        }

        /// <summary>
        /// Gets the LInst cpb output.
        /// </summary>
        /// <value>
        /// The LInst cpb output.
        /// </value>
        public short[][,] CpbLInstOutput
        {
            // Each channel slice is a 2 by 36 array, given to its LInst CPB administrator.
            get { return this.cpbLInstOutput; }
        }

        /// <summary>
        /// Gets the leq cpb output.
        /// </summary>
        /// <value>
        /// The leq cpb output.
        /// </value>
        public short[][,] CpbLeqOutput
        {
            // Each channel slice is a 1 by 36 array, given to its Leq CPB administrator.
            get { return this.cpbLeqOutput; }
        }

        #endregion

        /// <summary>
        /// Allocated once in the constructor and never reassigned in this class, so references held
        /// by the administrators stay valid.
        /// </summary>
        private short[][,] cpbLeqOutput;
        private short[][,] cpbLInstOutput;
        private short[][] lpkOutput;
        private bool[][] fastOverloadOutput;
        private bool[][] overloadOutput;
        private bool[][] noiseGeneratorOutput;
        private short[][] linstOutput;
        private bool[][] overload100msOutput;
        private short[][] calibrationLeq100msOutput;
        private short[][] leq100msOutput;
        private bool[][] underrangeOutput;

        /// <summary>
        /// The finalizer runs Dispose(false), which performs only the base cleanup for that flag.
        /// </summary>
        ~OutputsRT() 
        {
            // Passing false keeps the disposed flag unset.
            this.Dispose (false);
        }

        /// <summary>
        /// Public disposal entry point.
        /// </summary>
        public override void Dispose()
        {
            // Finalization is suppressed before cleanup, so the finalizer does not run even if
            // Dispose(true) throws.
            GC.SuppressFinalize (this);
            // Passing true lets Dispose(bool) set the disposed flag after the base cleanup.
            this.Dispose (true);
        }

        /// <summary>
        /// Shared cleanup path for both Dispose() and the finalizer.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The base cleanup runs first, for both the true and false paths.
            base.Dispose (disposing);
            // Only explicit disposal, not the finalizer, marks the object as disposed.
            if (disposing)
            {
                this.disposed = true;
            }            
        }

        /// <summary>
        /// Left-channel administrators. Each was created in Initialize and passed its own
        /// event-handler methods to the splitter or frontend events.
        /// </summary>
        private DataAdministratorOverload NoiseGeneratorAdministratorL;        
        private DataAdministrator LInstAdministratorL;
        private CPBNarrowDataAdministrator LInstCPBAdministratorL;
        private CPBNarrowDataAdministrator LeqCPBAdministratorL;
        private DataAdministratorUnderRange UnderrangeAdministratorL;
        private DataAdministrator LpkAdministratorL;
        private DataAdministratorOverload OverloadAdministratorL;
        private DataAdministratorOverload Overload100msAdministratorL;
        private DataAdministratorOverload FastOverloadAdministratorL;
        private DataAdministratorBuffer CalibrationLeq100msL;
        /// <summary>
        /// Right-channel counterparts of the fields above, bound to TChannels.Ch2 and to slice 1 of
        /// each output array.
        /// </summary>
        private DataAdministratorOverload NoiseGeneratorAdministratorR;
        private DataAdministrator LInstAdministratorR; 
        private CPBNarrowDataAdministrator LInstCPBAdministratorR;
        private CPBNarrowDataAdministrator LeqCPBAdministratorR; 
        private DataAdministratorUnderRange UnderrangeAdministratorR;
        private DataAdministrator LpkAdministratorR;
        private DataAdministratorOverload OverloadAdministratorR;
        private DataAdministratorOverload Overload100msAdministratorR;
        private DataAdministratorOverload FastOverloadAdministratorR;
        private DataAdministratorBuffer CalibrationLeq100msR;

     }
}
