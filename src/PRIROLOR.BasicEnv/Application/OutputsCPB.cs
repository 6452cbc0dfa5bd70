/*
 * Allocates fixed-size result arrays for two channels and, on the first Initialize, creates one
 * administrator per output and channel that fills them from splitter events. Each administrator
 * gets the inner array for its channel, index 0 with TChannels.Ch1 or index 1 with TChannels.Ch2.
 * It then subscribes to a header event, a data event, sometimes a footer event, and the
 * buffer-overrun event. The CPB administrators also subscribe to the frontend's band-change event.
 * The arrays are created once in the constructor and never reassigned, so the public properties
 * and the administrators share the same storage. Initialize casts Splitter to SplitterCPB and
 * Frontend to FrontendCPB, so any other type throws InvalidCastException at the first cast.
 */
using System;
using PRIROLOR.BasicEnv.Hardware;

namespace PRIROLOR.BasicEnv.Application
{
  /// <summary>
  /// Every output is a jagged array whose outer index is the channel: 0 is filled by the L
  /// administrators and 1 by the R administrators.
  /// </summary>
  public class OutputsCPB : FrontendOutputs
  {
    /// <summary>
    /// Set only on the Dispose(true) path; the finalizer path leaves it false.
    /// </summary>
    private bool disposed = false;

    /// <summary>
    /// True until the wiring block in Initialize has run once, so later Initialize calls only run
    /// base.Initialize and do not subscribe the same handlers again.
    /// </summary>
    private bool initialize = true;

    /// <summary>
    /// CPB blocks are shaped [rows, 36] per channel, and 36 is the band count passed to each
    /// CPBDataAdministrator in Initialize.
    /// </summary>
    private short[][,] cpbMaxOutput;

    private short[][,] cpbMinOutput;

    /// <summary>
    /// Unlike the other CPB blocks, this one has a single row per channel.
    /// </summary>
    private short[][,] cpbLeqOutput;

    private short[][,] cpbLInstOutput;

    private short[][] lMaxOutput;

    private short[][] lMinOutput;

    private bool[][] underrangeOutput;

    private short[][] lpkOutput;

    private short[][] limOutput;

    private short[][] leqOutput;

    private short[][] overloadPercentOutput;

    private bool[][] overloadOutput;

    private short[][] linstOutput;

    private bool[][] overload100msOutput;

    /// <summary>
    /// Holds 40 values per channel, filled by a DataAdministratorBuffer that also receives the
    /// timer 2 footer.
    /// </summary>
    private short[][] calibrationLeq100msOutput;

    /// <summary>
    /// A [2, 100] block per channel, filled through Data10ms and closed through Footer10ms.
    /// </summary>
    private short[][,] lInst10msOutput;

    private short[][] leq100msOutput;

    private bool[][] syncInfoOutput;

    /// <summary>
    /// L administrators write into inner array [0] and are tagged TChannels.Ch1.
    /// </summary>
    private CPBDataAdministrator LInstCPBAdministratorL;
    private CPBDataAdministrator LeqCPBAdministratorL;
    private CPBDataAdministrator LMaxCPBAdministratorL;
    private CPBDataAdministrator LMinCPBAdministratorL;

    private DataAdministrator10ms LInst10msAdministratorL;
    private DataAdministrator LInstAdministratorL;
    private DataAdministrator LMaxAdministratorL;
    private DataAdministrator LMinAdministratorL;
    private DataAdministratorUnderRange UnderrangeAdministratorL;
    private DataAdministrator LpkAdministratorL;
    private DataAdministrator LImAdministratorL;
    private DataAdministrator LeqAdministratorL;
    private DataAdministrator Leq100msAdministratorL;
    private DataAdministrator OverloadPercentAdministratorL;
    private DataAdministratorOverload Overload100msAdministratorL;
    private DataAdministratorOverload OverloadAdministratorL;
    private DataAdministratorBuffer CalibrationLeq100msL;
    private DataAdministratorOverload SyncInfoAdministratorL;

    /// <summary>
    /// R administrators write into inner array [1] and are tagged TChannels.Ch2.
    /// </summary>
    private CPBDataAdministrator LInstCPBAdministratorR;
    private CPBDataAdministrator LeqCPBAdministratorR;
    private CPBDataAdministrator LMaxCPBAdministratorR;
    private CPBDataAdministrator LMinCPBAdministratorR;

    private DataAdministrator10ms LInst10msAdministratorR;
    private DataAdministrator LInstAdministratorR;
    private DataAdministrator LMaxAdministratorR;
    private DataAdministrator LMinAdministratorR;
    private DataAdministratorUnderRange UnderrangeAdministratorR;
    private DataAdministrator LpkAdministratorR;
    private DataAdministrator LImAdministratorR;
    private DataAdministrator LeqAdministratorR;
    private DataAdministrator Leq100msAdministratorR;
    private DataAdministrator OverloadPercentAdministratorR;
    private DataAdministratorOverload Overload100msAdministratorR;
    private DataAdministratorOverload OverloadAdministratorR;
    private DataAdministratorBuffer CalibrationLeq100msR;
    private DataAdministratorOverload SyncInfoAdministratorR;

    /// <summary>
    /// Allocates every inner array before Initialize runs, because Initialize hands these exact
    /// arrays to the administrators. Replacing an array later would leave its administrator writing
    /// into the old one.
    /// </summary>
    public OutputsCPB()
      : base()
    {
      // LMax, LMin and LInst use 12 values per channel, while Lpk, LIm, Leq and Leq100ms use 4.
      lMaxOutput = new short[2][];
		  lMaxOutput[0] = new short[12];
		  lMaxOutput[1] = new short[12];

      lMinOutput = new short[2][];
		  lMinOutput[0] = new short[12];
		  lMinOutput[1] = new short[12];

		  // The flag outputs (underrange, overload, overload 100 ms, sync info) each hold a single
		  // bool per channel.
		  underrangeOutput = new bool[2][];
		  underrangeOutput[0] = new bool[1];
		  underrangeOutput[1] = new bool[1];

		  lpkOutput = new short[2][];
		  lpkOutput[0] = new short[4];
		  lpkOutput[1] = new short[4];

		  limOutput = new short[2][];
		  limOutput[0] = new short[4];
		  limOutput[1] = new short[4];

		  leqOutput = new short[2][];
		  leqOutput[0] = new short[4];
		  leqOutput[1] = new short[4];

		  overloadPercentOutput = new short[2][];
		  overloadPercentOutput[0] = new short[1];
		  overloadPercentOutput[1] = new short[1];

		  overloadOutput = new bool[2][];
		  overloadOutput[0] = new bool[1];
		  overloadOutput[1] = new bool[1];

      // The second dimension of 100 gives each row 100 slots per channel.
      lInst10msOutput = new short[2][,];
		  lInst10msOutput[0] = new short[2, 100];
		  lInst10msOutput[1] = new short[2, 100];

		  calibrationLeq100msOutput = new short[2][];
		  calibrationLeq100msOutput[0] = new short[40];
		  calibrationLeq100msOutput[1] = new short[40];

		  linstOutput = new short[2][];
		  linstOutput[0] = new short[12];
		  linstOutput[1] = new short[12];

      leq100msOutput = new short[2][];
		  leq100msOutput[0] = new short[4];
		  leq100msOutput[1] = new short[4];

		  overload100msOutput = new bool[2][];
		  overload100msOutput[0] = new bool[1];
		  overload100msOutput[1] = new bool[1];

      cpbMaxOutput = new short[2][,];
		  // The column count 36 here must line up with the band count 36 passed to the matching
		  // CPBDataAdministrator in Initialize.
		  cpbMaxOutput[0] = new short[2, 36];
		  cpbMaxOutput[1] = new short[2, 36];

		  cpbMinOutput = new short[2][,];
		  cpbMinOutput[0] = new short[2, 36];
		  cpbMinOutput[1] = new short[2, 36];

		  cpbLeqOutput = new short[2][,];
		  cpbLeqOutput[0] = new short[1, 36];
		  cpbLeqOutput[1] = new short[1, 36];

		  cpbLInstOutput = new short[2][,];
		  cpbLInstOutput[0] = new short[2, 36];
		  cpbLInstOutput[1] = new short[2, 36];

      syncInfoOutput = new bool[2][];
		  syncInfoOutput[0] = new bool[1];
		  syncInfoOutput[1] = new bool[1];
    }

    /// <summary>
    /// Calls base.Initialize, then wires the administrators only on the first call. Repeated calls
    /// are harmless because the initialize flag skips the wiring block.
    /// </summary>
    internal override void Initialize()
    {
      // Runs before the wiring, so whatever the base sets up is in place before Splitter and
      // Frontend are cast and subscribed to.
      base.Initialize();
      if (initialize)
      {

        // Every administrator in this block gets inner array [0] and TChannels.Ch1. The
        // right-channel block below mirrors it, so a new output needs an entry in both.
        LInst10msAdministratorL = new DataAdministrator10ms(
          Frontend,
          OutputSelector.LInst10ms,
          LInst10msOutput[0],
          TChannels.Ch1);
        // The header comes from timer 3 while the footer comes from timer 1. Unlike the CPB
        // administrators, this one does not pair a header and footer from the same timer.
        Splitter.OnTimer3Header += new HeaderHandler(LInst10msAdministratorL.Header);
        ((SplitterCPB) Splitter).OnSuperLInstDataL += new DataFreqTimeHandler(LInst10msAdministratorL.Data10ms);
        Splitter.OnTimer1Footer += new FooterHandler(LInst10msAdministratorL.Footer10ms);
        // Every administrator subscribes to OnBufferOverrun, so one overrun reaches all of them
        // for both channels.
        Splitter.OnBufferOverrun += new BufferOverrunHandler(LInst10msAdministratorL.BufferOverrun);

        LInstAdministratorL = new DataAdministrator(
          Frontend, 
          OutputSelector.LInst, 
          LInstOutput[0],
          TChannels.Ch1);
        // Timer 2 header with no footer subscription; only data and overrun events follow.
        Splitter.OnTimer2Header += new HeaderHandler(LInstAdministratorL.Header);
        ((SplitterCPB) Splitter).OnLInstDataL += new DataFreqTimeHandler(LInstAdministratorL.Data);
        Splitter.OnBufferOverrun += new BufferOverrunHandler(LInstAdministratorL.BufferOverrun);

        LMaxAdministratorL = new DataAdministrator(
          Frontend, 
          OutputSelector.LMax, 
          LMaxOutput[0],
          TChannels.Ch1);
        Splitter.OnTimer3Header += new HeaderHandler(LMaxAdministratorL.Header);
        ((SplitterCPB) Splitter).OnLMaxDataL += new DataFreqTimeHandler(LMaxAdministratorL.Data);
        Splitter.OnBufferOverrun += new BufferOverrunHandler(LMaxAdministratorL.BufferOverrun);

        LMinAdministratorL = new DataAdministrator(
          Frontend, 
          OutputSelector.LMin, 
          LMinOutput[0],
          TChannels.Ch1);
        Splitter.OnTimer3Header += new HeaderHandler(LMinAdministratorL.Header);
        ((SplitterCPB) Splitter).OnLMinDataL += new DataFreqTimeHandler(LMinAdministratorL.Data);
        Splitter.OnBufferOverrun += new BufferOverrunHandler(LMinAdministratorL.BufferOverrun);

        // Subscribes to two data events, LMin and Leq, so it is called on both. On OnLMinDataL it
        // runs after LMinAdministratorL, which subscribed earlier. On OnLeqDataL it runs before
        // LeqAdministratorL, which subscribes below.
        UnderrangeAdministratorL = new DataAdministratorUnderRange(
          Frontend, 
          OutputSelector.Underrange,
          UnderrangeOutput[0],
          TChannels.Ch1);
        // Shares OnTimer3Header with most other administrators; they run in subscription order,
        // one after another.
        Splitter.OnTimer3Header += new HeaderHandler(UnderrangeAdministratorL.Header);
        ((SplitterCPB) Splitter).OnLMinDataL += new DataFreqTimeHandler(UnderrangeAdministratorL.Data);
        ((SplitterCPB) Splitter).OnLeqDataL += new DataFreqHandler(UnderrangeAdministratorL.Data);
        Splitter.OnBufferOverrun += new BufferOverrunHandler(UnderrangeAdministratorL.BufferOverrun);

        LpkAdministratorL = new DataAdministrator(
          Frontend, 
          OutputSelector.Lpk, 
          LpkOutput[0],
          TChannels.Ch1);
        Splitter.OnTimer3Header += new HeaderHandler(LpkAdministratorL.Header);
        ((SplitterCPB) Splitter).OnLpkDataL += new DataFreqHandler(LpkAdministratorL.Data);
        Splitter.OnBufferOverrun += new BufferOverrunHandler(LpkAdministratorL.BufferOverrun);

        LImAdministratorL = new DataAdministrator(
          Frontend, 
          OutputSelector.LIm, 
          LimOutput[0],
          TChannels.Ch1);
        Splitter.OnTimer3Header += new HeaderHandler(LImAdministratorL.Header);
        ((SplitterCPB) Splitter).OnLImDataL += new DataFreqHandler(LImAdministratorL.Data);
        Splitter.OnBufferOverrun += new BufferOverrunHandler(LImAdministratorL.BufferOverrun);

        LeqAdministratorL = new DataAdministrator(
          Frontend,
          OutputSelector.Leq,
          LeqOutput[0],
          TChannels.Ch1);
        Splitter.OnTimer3Header += new HeaderHandler(LeqAdministratorL.Header);
        ((SplitterCPB) Splitter).OnLeqDataL += new DataFreqHandler(LeqAdministratorL.Data);
        Splitter.OnBufferOverrun += new BufferOverrunHandler(LeqAdministratorL.BufferOverrun);

        // Uses OverloadData through a DataHandler, a different handler type from the level
        // administrators.
        OverloadPercentAdministratorL = new DataAdministrator(
          Frontend,
          OutputSelector.OverloadPercentage,
          OverloadPercentOutput[0],
          TChannels.Ch1);
        Splitter.OnTimer3Header += new HeaderHandler(OverloadPercentAdministratorL.Header);
        ((SplitterCPB) Splitter).OnOverloadDataL += new DataHandler(OverloadPercentAdministratorL.OverloadData);
        Splitter.OnBufferOverrun += new BufferOverrunHandler(OverloadPercentAdministratorL.BufferOverrun);

        // OnLeq100msDataL also feeds CalibrationLeq100msL below, so one Leq100ms data event
        // updates both administrators, this one first.
        Leq100msAdministratorL = new DataAdministrator(
          Frontend,
          OutputSelector.Leq100ms,
          Leq100msOutput[0],
          TChannels.Ch1);
        Splitter.OnTimer2Header += new HeaderHandler(Leq100msAdministratorL.Header);
        ((SplitterCPB) Splitter).OnLeq100msDataL += new DataFreqHandler(Leq100msAdministratorL.Data);
        Splitter.OnBufferOverrun += new BufferOverrunHandler(Leq100msAdministratorL.BufferOverrun);

        // Built with OutputSelector.Leq100ms, the same selector as Leq100msAdministratorL. It is
        // fed by the timer 2 overload event, so its flag follows the timer 2 header.
        Overload100msAdministratorL = new DataAdministratorOverload(
          Frontend,
          OutputSelector.Leq100ms,
          Overload100msOutput[0],
          TChannels.Ch1);
        Splitter.OnTimer2Header += new HeaderHandler(Overload100msAdministratorL.Header);
        ((SplitterCPB) Splitter).OnTimer2OverloadL += new BoolHandler(Overload100msAdministratorL.Overload);
        Splitter.OnBufferOverrun += new BufferOverrunHandler(Overload100msAdministratorL.BufferOverrun);

        // The timer 3 counterpart of the overload flag, paired with OnTimer3Header and
        // OnTimer3OverloadL.
        OverloadAdministratorL = new DataAdministratorOverload(
          Frontend,
          OutputSelector.Overload,
          OverloadOutput[0],
          TChannels.Ch1);
        Splitter.OnTimer3Header += new HeaderHandler(OverloadAdministratorL.Header);
        ((SplitterCPB) Splitter).OnTimer3OverloadL += new BoolHandler(OverloadAdministratorL.Overload);
        Splitter.OnBufferOverrun += new BufferOverrunHandler(OverloadAdministratorL.BufferOverrun);

        // Built with OutputSelector.Leq but fed from the Leq100ms data event. Alongside Header and
        // Data it takes the timer 2 footer, which the plain Leq100ms administrator does not.
        CalibrationLeq100msL = new DataAdministratorBuffer(
          Frontend,
          OutputSelector.Leq,
          CalibrationLeq100msOutput[0],
          TChannels.Ch1);
        Splitter.OnTimer2Header += new HeaderHandler(CalibrationLeq100msL.Header);
        ((SplitterCPB) Splitter).OnLeq100msDataL += new DataFreqHandler(CalibrationLeq100msL.Data);
        Splitter.OnTimer2Footer += new FooterHandler(CalibrationLeq100msL.Footer);
        Splitter.OnBufferOverrun += new BufferOverrunHandler(CalibrationLeq100msL.BufferOverrun);

        // The argument 36 is the band count and matches the 36 columns of CpbLInstOutput[0]. This
        // administrator alone among the CPB ones runs on timer 0 header and footer events.
        LInstCPBAdministratorL = new CPBDataAdministrator(
          Frontend, 
          36, 
          OutputSelector.LInstCPB, 
          CpbLInstOutput[0],
          TChannels.Ch1);
        Splitter.OnTimer0Header += new HeaderHandler(LInstCPBAdministratorL.Header);
        ((SplitterCPB) Splitter).OnLInstCPBDataL += new DataFreqTimeHandler(LInstCPBAdministratorL.Data);
        Splitter.OnTimer0Footer += new FooterHandler(LInstCPBAdministratorL.Footer);
        Splitter.OnBufferOverrun += new BufferOverrunHandler(LInstCPBAdministratorL.BufferOverrun);
        ((FrontendCPB) Frontend).OnCPBBandsChangedEvent += new FrontendCPB.CPBBandsChanged(LInstCPBAdministratorL.BandsChanged);

        // LMax, LMin and Leq CPB administrators all run on timer 3 header and footer events. The
        // LMax and LMin ones take DataFreqTimeHandler data, while Leq takes DataFreqHandler.
        LMaxCPBAdministratorL = new CPBDataAdministrator(
          Frontend, 
          36,
          OutputSelector.LMaxCPB,
          CpbMaxOutput[0],
          TChannels.Ch1);
        Splitter.OnTimer3Header += new HeaderHandler(LMaxCPBAdministratorL.Header);
        ((SplitterCPB) Splitter).OnLMaxCPBDataL += new DataFreqTimeHandler(LMaxCPBAdministratorL.Data);
        Splitter.OnTimer3Footer += new FooterHandler(LMaxCPBAdministratorL.Footer);
        Splitter.OnBufferOverrun += new BufferOverrunHandler(LMaxCPBAdministratorL.BufferOverrun);
        ((FrontendCPB) Frontend).OnCPBBandsChangedEvent += new FrontendCPB.CPBBandsChanged(LMaxCPBAdministratorL.BandsChanged);

        LMinCPBAdministratorL = new CPBDataAdministrator(
          Frontend, 
          36,
          OutputSelector.LMinCPB,
          CpbMinOutput[0],
          TChannels.Ch1);
        Splitter.OnTimer3Header += new HeaderHandler(LMinCPBAdministratorL.Header);        
        ((SplitterCPB) Splitter).OnLMinCPBDataL += new DataFreqTimeHandler(LMinCPBAdministratorL.Data);
        Splitter.OnTimer3Footer += new FooterHandler(LMinCPBAdministratorL.Footer);
        Splitter.OnBufferOverrun += new BufferOverrunHandler(LMinCPBAdministratorL.BufferOverrun);
        ((FrontendCPB) Frontend).OnCPBBandsChangedEvent += new FrontendCPB.CPBBandsChanged(LMinCPBAdministratorL.BandsChanged);

        // Its output array has one row, not two as for the other CPB blocks.
        LeqCPBAdministratorL = new CPBDataAdministrator(
          Frontend, 
          36, 
          OutputSelector.LeqCPB, 
          CpbLeqOutput[0],
          TChannels.Ch1);
        Splitter.OnTimer3Header += new HeaderHandler(LeqCPBAdministratorL.Header);
        ((SplitterCPB) Splitter).OnLeqCPBDataL += new DataFreqHandler(LeqCPBAdministratorL.Data);
        Splitter.OnTimer3Footer += new FooterHandler(LeqCPBAdministratorL.Footer);
        Splitter.OnBufferOverrun += new BufferOverrunHandler(LeqCPBAdministratorL.BufferOverrun);
        ((FrontendCPB) Frontend).OnCPBBandsChangedEvent += new FrontendCPB.CPBBandsChanged(LeqCPBAdministratorL.BandsChanged);

        // Reuses DataAdministratorOverload with OutputSelector.Overload but binds its Overload
        // method to the sync-info event, so SyncInfoOutput gets a bool per channel.
        SyncInfoAdministratorL = new DataAdministratorOverload(
         Frontend,
         OutputSelector.Overload,
         SyncInfoOutput[0],
         TChannels.Ch1);
        Splitter.OnTimer3Header += new HeaderHandler(SyncInfoAdministratorL.Header);
        ((SplitterCPB) Splitter).OnSyncInfoL += new BoolHandler(SyncInfoAdministratorL.Overload);
        Splitter.OnBufferOverrun += new BufferOverrunHandler(SyncInfoAdministratorL.BufferOverrun);

        // Same wiring as the left block, with inner array [1] and TChannels.Ch2. A
        // multicast event runs its handlers in subscription order. On shared events such as
        // OnTimer3Header, all left administrators therefore run before the right ones, and moving
        // the blocks changes that order.
        LInst10msAdministratorR = new DataAdministrator10ms(
          Frontend,
          OutputSelector.LInst10ms,
          LInst10msOutput[1],
          TChannels.Ch2);
        Splitter.OnTimer3Header += new HeaderHandler(LInst10msAdministratorR.Header);
        ((SplitterCPB) Splitter).OnSuperLInstDataR += new DataFreqTimeHandler(LInst10msAdministratorR.Data10ms);
        Splitter.OnTimer1Footer += new FooterHandler(LInst10msAdministratorR.Footer10ms);
        Splitter.OnBufferOverrun += new BufferOverrunHandler(LInst10msAdministratorR.BufferOverrun);

        LInstAdministratorR = new DataAdministrator(
          Frontend, 
          OutputSelector.LInst, 
          LInstOutput[1],
          TChannels.Ch2);
        Splitter.OnTimer2Header += new HeaderHandler(LInstAdministratorR.Header);
        ((SplitterCPB) Splitter).OnLInstDataR += new DataFreqTimeHandler(LInstAdministratorR.Data);
        Splitter.OnBufferOverrun += new BufferOverrunHandler(LInstAdministratorR.BufferOverrun);

        LMaxAdministratorR = new DataAdministrator(
          Frontend, 
          OutputSelector.LMax, 
          LMaxOutput[1],
          TChannels.Ch2);
        Splitter.OnTimer3Header += new HeaderHandler(LMaxAdministratorR.Header);
        ((SplitterCPB) Splitter).OnLMaxDataR += new DataFreqTimeHandler(LMaxAdministratorR.Data);
        Splitter.OnBufferOverrun += new BufferOverrunHandler(LMaxAdministratorR.BufferOverrun);

        LMinAdministratorR = new DataAdministrator(
          Frontend, 
          OutputSelector.LMin, 
          LMinOutput[1],
          TChannels.Ch2);
        Splitter.OnTimer3Header += new HeaderHandler(LMinAdministratorR.Header);
        ((SplitterCPB) Splitter).OnLMinDataR += new DataFreqTimeHandler(LMinAdministratorR.Data);
        Splitter.OnBufferOverrun += new BufferOverrunHandler(LMinAdministratorR.BufferOverrun);

        // Like the left side, this is subscribed to both LMin and Leq data for Ch2, after
        // LMinAdministratorR and before LeqAdministratorR.
        UnderrangeAdministratorR = new DataAdministratorUnderRange(
          Frontend, 
          OutputSelector.Underrange, 
          UnderrangeOutput[1],
          TChannels.Ch2);
        Splitter.OnTimer3Header += new HeaderHandler(UnderrangeAdministratorR.Header);
        ((SplitterCPB) Splitter).OnLMinDataR += new DataFreqTimeHandler(UnderrangeAdministratorR.Data);
        ((SplitterCPB) Splitter).OnLeqDataR += new DataFreqHandler(UnderrangeAdministratorR.Data);
        Splitter.OnBufferOverrun += new BufferOverrunHandler(UnderrangeAdministratorR.BufferOverrun);

        LpkAdministratorR = new DataAdministrator(
          Frontend, 
          OutputSelector.Lpk, 
          LpkOutput[1],
          TChannels.Ch2);
        Splitter.OnTimer3Header += new HeaderHandler(LpkAdministratorR.Header);
        ((SplitterCPB) Splitter).OnLpkDataR += new DataFreqHandler(LpkAdministratorR.Data);
        Splitter.OnBufferOverrun += new BufferOverrunHandler(LpkAdministratorR.BufferOverrun);

        LImAdministratorR = new DataAdministrator(
          Frontend, 
          OutputSelector.LIm, 
          LimOutput[1],
          TChannels.Ch2);
        Splitter.OnTimer3Header += new HeaderHandler(LImAdministratorR.Header);
        ((SplitterCPB) Splitter).OnLImDataR += new DataFreqHandler(LImAdministratorR.Data);
        Splitter.OnBufferOverrun += new BufferOverrunHandler(LImAdministratorR.BufferOverrun);

        LeqAdministratorR = new DataAdministrator(
          Frontend,
          OutputSelector.Leq,
          LeqOutput[1],
          TChannels.Ch2);
        Splitter.OnTimer3Header += new HeaderHandler(LeqAdministratorR.Header);
        ((SplitterCPB) Splitter).OnLeqDataR += new DataFreqHandler(LeqAdministratorR.Data);
        Splitter.OnBufferOverrun += new BufferOverrunHandler(LeqAdministratorR.BufferOverrun);

        OverloadPercentAdministratorR = new DataAdministrator(
          Frontend, 
          OutputSelector.OverloadPercentage,
          OverloadPercentOutput[1],
          TChannels.Ch2);
        Splitter.OnTimer3Header += new HeaderHandler(OverloadPercentAdministratorR.Header);
        ((SplitterCPB) Splitter).OnOverloadDataR += new DataHandler(OverloadPercentAdministratorR.OverloadData);
        Splitter.OnBufferOverrun += new BufferOverrunHandler(OverloadPercentAdministratorR.BufferOverrun);

        Leq100msAdministratorR = new DataAdministrator(
          Frontend,
          OutputSelector.Leq100ms,
          Leq100msOutput[1],
          TChannels.Ch2);
        Splitter.OnTimer2Header += new HeaderHandler(Leq100msAdministratorR.Header);
        ((SplitterCPB) Splitter).OnLeq100msDataR += new DataFreqHandler(Leq100msAdministratorR.Data);
        Splitter.OnBufferOverrun += new BufferOverrunHandler(Leq100msAdministratorR.BufferOverrun);

        Overload100msAdministratorR = new DataAdministratorOverload(
          Frontend,
          OutputSelector.Leq100ms,
          Overload100msOutput[1],
          TChannels.Ch2);
        Splitter.OnTimer2Header += new HeaderHandler(Overload100msAdministratorR.Header);
        ((SplitterCPB) Splitter).OnTimer2OverloadR += new BoolHandler(Overload100msAdministratorR.Overload);
        Splitter.OnBufferOverrun += new BufferOverrunHandler(Overload100msAdministratorR.BufferOverrun);

        OverloadAdministratorR = new DataAdministratorOverload(
          Frontend, 
          OutputSelector.Overload,
          OverloadOutput[1],
          TChannels.Ch2);
        Splitter.OnTimer3Header += new HeaderHandler(OverloadAdministratorR.Header);
        ((SplitterCPB) Splitter).OnTimer3OverloadR += new BoolHandler(OverloadAdministratorR.Overload);
        Splitter.OnBufferOverrun += new BufferOverrunHandler(OverloadAdministratorR.BufferOverrun);

        // Shares OnLeq100msDataR with Leq100msAdministratorR and is the only right-side
        // administrator besides the CPB and 10 ms ones to take a footer.
        CalibrationLeq100msR = new DataAdministratorBuffer(
          Frontend,
          OutputSelector.Leq,
          CalibrationLeq100msOutput[1],
          TChannels.Ch2);
        Splitter.OnTimer2Header += new HeaderHandler(CalibrationLeq100msR.Header);
        ((SplitterCPB) Splitter).OnLeq100msDataR += new DataFreqHandler(CalibrationLeq100msR.Data);
        Splitter.OnTimer2Footer += new FooterHandler(CalibrationLeq100msR.Footer);
        Splitter.OnBufferOverrun += new BufferOverrunHandler(CalibrationLeq100msR.BufferOverrun);

        // Band changes on the frontend reach this and the other three right CPB administrators
        // after the four left ones, in subscription order.
        LInstCPBAdministratorR = new CPBDataAdministrator(
          Frontend, 
          36,
          OutputSelector.LInstCPB,
          CpbLInstOutput[1],
          TChannels.Ch2);
        Splitter.OnTimer0Header += new HeaderHandler(LInstCPBAdministratorR.Header);
        ((SplitterCPB) Splitter).OnLInstCPBDataR += new DataFreqTimeHandler(LInstCPBAdministratorR.Data);
        Splitter.OnTimer0Footer += new FooterHandler(LInstCPBAdministratorR.Footer);
        Splitter.OnBufferOverrun += new BufferOverrunHandler(LInstCPBAdministratorR.BufferOverrun);
        ((FrontendCPB) Frontend).OnCPBBandsChangedEvent += new FrontendCPB.CPBBandsChanged(LInstCPBAdministratorR.BandsChanged);

        LMaxCPBAdministratorR = new CPBDataAdministrator(
          Frontend,
          36,
          OutputSelector.LMaxCPB,
          CpbMaxOutput[1],
          TChannels.Ch2);
        Splitter.OnTimer3Header += new HeaderHandler(LMaxCPBAdministratorR.Header);
        ((SplitterCPB) Splitter).OnLMaxCPBDataR += new DataFreqTimeHandler(LMaxCPBAdministratorR.Data);
        Splitter.OnTimer3Footer += new FooterHandler(LMaxCPBAdministratorR.Footer);
        Splitter.OnBufferOverrun += new BufferOverrunHandler(LMaxCPBAdministratorR.BufferOverrun);
        ((FrontendCPB) Frontend).OnCPBBandsChangedEvent += new FrontendCPB.CPBBandsChanged(LMaxCPBAdministratorR.BandsChanged);

        LMinCPBAdministratorR = new CPBDataAdministrator(
          Frontend, 
          36, 
          OutputSelector.LMinCPB, 
          CpbMinOutput[1],
          TChannels.Ch2);
        Splitter.OnTimer3Header += new HeaderHandler(LMinCPBAdministratorR.Header);
        ((SplitterCPB) Splitter).OnLMinCPBDataR += new DataFreqTimeHandler(LMinCPBAdministratorR.Data);
        Splitter.OnTimer3Footer += new FooterHandler(LMinCPBAdministratorR.Footer);
        Splitter.OnBufferOverrun += new BufferOverrunHandler(LMinCPBAdministratorR.BufferOverrun);
        ((FrontendCPB) Frontend).OnCPBBandsChangedEvent += new FrontendCPB.CPBBandsChanged(LMinCPBAdministratorR.BandsChanged);

        LeqCPBAdministratorR = new CPBDataAdministrator(
          Frontend, 
          36,
          OutputSelector.LeqCPB, 
          CpbLeqOutput[1],
          TChannels.Ch2);
        Splitter.OnTimer3Header += new HeaderHandler(LeqCPBAdministratorR.Header);
        ((SplitterCPB) Splitter).OnLeqCPBDataR += new DataFreqHandler(LeqCPBAdministratorR.Data);
        Splitter.OnTimer3Footer += new FooterHandler(LeqCPBAdministratorR.Footer);
        Splitter.OnBufferOverrun += new BufferOverrunHandler(LeqCPBAdministratorR.BufferOverrun);
        ((FrontendCPB) Frontend).OnCPBBandsChangedEvent += new FrontendCPB.CPBBandsChanged(LeqCPBAdministratorR.BandsChanged);

        // The last subscriber to OnTimer3Header, so it runs after every other administrator on
        // that event.
        SyncInfoAdministratorR = new DataAdministratorOverload(
          Frontend,
          OutputSelector.Overload,
          SyncInfoOutput[1],
          TChannels.Ch2);
        Splitter.OnTimer3Header += new HeaderHandler(SyncInfoAdministratorR.Header);
        ((SplitterCPB) Splitter).OnSyncInfoR += new BoolHandler(SyncInfoAdministratorR.Overload);
        Splitter.OnBufferOverrun += new BufferOverrunHandler(SyncInfoAdministratorR.BufferOverrun);

        // Cleared only after every subscription above has succeeded. If a cast or constructor
        // throws first, the flag stays true and a later call repeats the block, adding again the
        // handlers already subscribed.
        initialize = false;
      }
    }

    /// <summary>
    /// Each property returns the live jagged array, not a copy, so readers see values as the
    /// administrators write them.
    /// </summary>
    public bool[][] SyncInfoOutput
    {
      get { return syncInfoOutput; }
    }

    public short[][] LInstOutput
    {
      get { return linstOutput; }
    }

    public short[][] LMaxOutput
    {
      get { return lMaxOutput; }
    }

    public short[][] LMinOutput
    {
      get { return lMinOutput; }
    }

    public bool[][] UnderrangeOutput
    {
      get { return underrangeOutput; }
    }

    public short[][] LpkOutput
    {
      get { return lpkOutput; }
    }

    public short[][] LimOutput
    {
      get { return limOutput; }
    }

    public short[][] LeqOutput
    {
      get { return leqOutput; }
    }

    public short[][] OverloadPercentOutput
    {
      get { return overloadPercentOutput; }
    }

    /// <summary>
    /// Indexed as [channel][row, column], with channel 0 or 1.
    /// </summary>
    public short[][,] LInst10msOutput
    {
      get { return lInst10msOutput; }
    }

    public short[][] Leq100msOutput
    {
      get { return leq100msOutput; }
    }

    public bool[][] OverloadOutput
    {
      get { return overloadOutput; }
    }

    public short[][] CalibrationLeq100msOutput
    {
      get { return calibrationLeq100msOutput; }
    }

    public bool[][] Overload100msOutput
    {
      get { return overload100msOutput; }
    }

    /// <summary>
    /// Indexed as [channel][row, band], with 36 bands per row.
    /// </summary>
    public short[][,] CpbLInstOutput
    {
      get { return cpbLInstOutput; }
    }

    public short[][,] CpbMaxOutput
    {
      get { return cpbMaxOutput; }
    }

    public short[][,] CpbMinOutput
    {
      get { return cpbMinOutput; }
    }

    public short[][,] CpbLeqOutput
    {
      get { return cpbLeqOutput; }
    }

    /// <summary>
    /// Runs only if Dispose was not called, because Dispose suppresses finalization. It passes
    /// false, so the disposed flag stays false.
    /// </summary>
    ~OutputsCPB()
    {
      Dispose(false);
    }

    public override void Dispose()
		{
			// Suppresses finalization before disposing, so the finalizer cannot run again after an
			// explicit Dispose.
			GC.SuppressFinalize(this);
			Dispose(true);
		}

    /// <summary>
    /// Lets the base release its part first, then records disposal only when called from Dispose.
    /// </summary>
    protected override void Dispose(bool disposing)
		{
      base.Dispose(disposing);
      if(disposing) 
      {
        disposed = true;
      }
    }

  }
}
