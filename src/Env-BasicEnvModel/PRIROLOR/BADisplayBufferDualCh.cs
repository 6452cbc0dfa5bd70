/*
 * Turns the building-acoustics measurement data for two channels into model output parameters.
 * CreateMeasurementOutputs describes each output once: its input group, its signal index and its
 * channel. The measurement engine fills the input arrays through the write-only properties. A
 * Timer3 Compute command then copies the current input values into the outputs and works out
 * elapsed time, stop time and the overload and underrange masks. UpdateParameters publishes these
 * to the parameters and signals completion. CommandHandler and UpdateParameters run under the same
 * lock, and Compute runs inside CommandHandler, so the three never overlap.
 */
using System ;
using System . Collections ;
using System . Collections . Generic ;
using System . Text ;
using System . Threading ;

using PRIROLOR . Platform . Data ;
using PRIROLOR . Platform . Utility ;

using PRIROLOR . BasicEnv . Calculations ;
using PRIROLOR . BasicEnv . Hardware ;



namespace PRIROLOR . BasicEnv . Application . BasicEnv
{

    // Class BADisplayBufferDualCh
    public class BADisplayBufferDualCh : DisplayBufferBase
    {
        /// <summary>
        /// Hides the base enum of the same name. Its values are stored as each MeasurementOutput's
        /// SignalGroup and compared again in Compute and UpdateParameters. functionType holds one
        /// of these values to choose between the Leq and RTDecay outputs.
        /// </summary>
        new public enum MeasurementInputSelector
        {
            RTDecay                 = 0,
            Linst                   = 1,
            Leq                     = 2,
            Info                    = 3,
            None                    = 4,
            EnvInst                 = 5,
            /// <summary>
            /// A count of the selector values above, not a selector; no output built in
            /// CreateMeasurementOutputs uses it as its group.
            /// </summary>
            noOfMeasurementInputSelectors = 6,
        }
        // Signal numbers inside the Leq, RTDecay and EnvInst input groups, in the order the
        // single-channel BADisplayBuffer numbers them.
        private enum LeqSignal
        {
            Value = 0,
            Status = 1
        }
        private enum RTDecaySignal
        {
            DecayVector = 0,
            T20 = 1,
            T30 = 2,
            EV20 = 3,
            EV30 = 4,
            EV20Regression = 5,
            EV30Regression = 6
        }
        private enum EnvInstSignal
        {
            Latitude = 0,
            Longitude = 1
        }
        // Index of this buffer's flag in the UpdateFinished-Group output.
        private enum EnvBAUpdateFinishedParameters
        {
            UpdateFinishedBA = 0
        }

        /// <summary>
        /// Starts as T2, which agrees with functionType's default of RTDecay (value 0) until
        /// Function is first set.
        /// </summary>
        private BACalculation.SuppFunc function = BACalculation.SuppFunc.T2;


        #region CreateMeasurementOutputs

        /// <summary>
        /// Returns a new list on each call. Most outputs come in pairs that differ only in their
        /// names and TChannels value. Compute uses the selector argument to pick the input array
        /// and the signal argument to pick the entry inside it. templateModelType is not read here,
        /// and measurementsSupported is passed unchanged to every output.
        /// </summary>
        public static ArrayList CreateMeasurementOutputs ( BasicEnvTemplateModel templateModelType , IParameterCollection outputParameters , bool measurementsSupported )
        {
            ArrayList arrayList = new ArrayList ();
            // Leq value outputs read row LeqSignal.Value of the channel's two-dimensional
            // leqInput. The row length sets VectorCount.
            arrayList . Add ( new MeasurementOutput ( outputParameters , "Leq" , "Leq" ,
                /*-*/(OutputParameterGroupIndex)( -1 ) , (int)MeasurementInputSelector . Leq , ( int ) LeqSignal . Value , 1 , AnalysisType.BuildingAcoustics , DetectorType.None , EParameterType . None ,
                EParameterGroup.None , EDisplayType.CPBSlow , "Leq" , null , null , 1 , measurementsSupported , TChannels.Ch1 ) );
            arrayList . Add ( new MeasurementOutput ( outputParameters , "Leq-Ch2" , "Leq-Ch2" ,
                /*-*/(OutputParameterGroupIndex)( -1 ) , ( int ) MeasurementInputSelector . Leq , ( int ) LeqSignal . Value , 1 , AnalysisType.BuildingAcoustics , DetectorType.None , EParameterType . None ,
                                EParameterGroup.None , EDisplayType.CPBSlow , "Leq-Ch2" , null , null , 1 , measurementsSupported , TChannels.Ch2 ) );
            // Status outputs read the one-dimensional leqStatusInput of their channel through
            // SetInt32 rather than as dB values.
            arrayList . Add ( new MeasurementOutput ( outputParameters , "LeqStatus" , "LeqStatus" ,
                /*-*/(OutputParameterGroupIndex)( -1 ) , ( int ) MeasurementInputSelector . Leq , ( int ) LeqSignal . Status , 1 , AnalysisType.BuildingAcoustics , DetectorType.None , EParameterType . None ,
                                EParameterGroup.None , EDisplayType.CPBSlow , null , null , null , 1 , measurementsSupported , TChannels.Ch1 ) );
            arrayList . Add ( new MeasurementOutput ( outputParameters , "LeqStatus-Ch2" , "LeqStatus-Ch2" ,
                /*-*/(OutputParameterGroupIndex)( -1 ) , ( int ) MeasurementInputSelector . Leq , ( int ) LeqSignal . Status , 1 , AnalysisType.BuildingAcoustics , DetectorType.None , EParameterType . None ,
                                EParameterGroup.None , EDisplayType.CPBSlow , null , null , null , 1 , measurementsSupported , TChannels.Ch2 ) );

            // The full decay curve per channel, taken from decayInput. Like every RTDecay output,
            // it is written only while dataAvailable is set for that channel.
            arrayList . Add ( new MeasurementOutput ( outputParameters , "ReverberationDecay" , "ReverberationDecay-Result" , /*-*/(OutputParameterGroupIndex)( -1 ) , ( int ) MeasurementInputSelector . RTDecay , ( int ) RTDecaySignal . DecayVector , 1 , AnalysisType.BuildingAcoustics , DetectorType.None , EParameterType . None , EParameterGroup.None , EDisplayType.CPBSlow , null , null , null , 1 , measurementsSupported , TChannels.Ch1 ) );
            arrayList . Add ( new MeasurementOutput ( outputParameters , "ReverberationDecay-Ch2" , "ReverberationDecay-Ch2-Result" , /*-*/(OutputParameterGroupIndex)( -1 ) , ( int ) MeasurementInputSelector . RTDecay , ( int ) RTDecaySignal . DecayVector , 1 , AnalysisType.BuildingAcoustics , DetectorType.None , EParameterType . None , EParameterGroup.None , EDisplayType.CPBSlow , null , null , null , 1 , measurementsSupported , TChannels.Ch2 ) );

            // The T20 and T30 results come from the t20 and t30 arrays. Unlike the status and
            // regression outputs, they pass a non-null name in the argument after the display
            // type.
            arrayList . Add ( new MeasurementOutput ( outputParameters , "T20" , "T20-Result" , /*-*/(OutputParameterGroupIndex)( -1 ) , ( int ) MeasurementInputSelector . RTDecay , ( int ) RTDecaySignal . T20 , 1 , AnalysisType.BuildingAcoustics , DetectorType.None , EParameterType . None , EParameterGroup.None , EDisplayType.CPBSlow , "T20" , null , null , 1 , measurementsSupported , TChannels.Ch1 ) );
            arrayList . Add ( new MeasurementOutput ( outputParameters , "T20-Ch2" , "T20-Ch2-Result" , /*-*/(OutputParameterGroupIndex)( -1 ) , ( int ) MeasurementInputSelector . RTDecay , ( int ) RTDecaySignal . T20 , 1 , AnalysisType.BuildingAcoustics , DetectorType.None , EParameterType . None , EParameterGroup.None , EDisplayType.CPBSlow , "T20-Ch2" , null , null , 1 , measurementsSupported , TChannels.Ch2 ) );
            arrayList . Add ( new MeasurementOutput ( outputParameters , "T30" , "T30-Result" , /*-*/(OutputParameterGroupIndex)( -1 ) , ( int ) MeasurementInputSelector . RTDecay , ( int ) RTDecaySignal . T30 , 1 , AnalysisType.BuildingAcoustics , DetectorType.None , EParameterType . None , EParameterGroup.None , EDisplayType.CPBSlow , "T30" , null , null , 1 , measurementsSupported , TChannels.Ch1 ) );
            arrayList . Add ( new MeasurementOutput ( outputParameters , "T30-Ch2" , "T30-Ch2-Result" , /*-*/(OutputParameterGroupIndex)( -1 ) , ( int ) MeasurementInputSelector . RTDecay , ( int ) RTDecaySignal . T30 , 1 , AnalysisType.BuildingAcoustics , DetectorType.None , EParameterType . None , EParameterGroup.None , EDisplayType.CPBSlow , "T30-Ch2" , null , null , 1 , measurementsSupported , TChannels.Ch2 ) );

            // The EV20 and EV30 signal numbers map to the T20Status and T30Status outputs. These
            // read the int arrays t20Status and t30Status.
            arrayList . Add ( new MeasurementOutput ( outputParameters , "T20Status" , "T20Status-Result" , /*-*/(OutputParameterGroupIndex)( -1 ) , ( int ) MeasurementInputSelector . RTDecay , ( int ) RTDecaySignal . EV20 , 1 , AnalysisType.BuildingAcoustics , DetectorType.None , EParameterType . None , EParameterGroup.None , EDisplayType.CPBSlow , null , null , null , 1 , measurementsSupported , TChannels.Ch1 ) );
            arrayList . Add ( new MeasurementOutput ( outputParameters , "T20Status-Ch2" , "T20Status-Ch2-Result" , /*-*/(OutputParameterGroupIndex)( -1 ) , ( int ) MeasurementInputSelector . RTDecay , ( int ) RTDecaySignal . EV20 , 1 , AnalysisType.BuildingAcoustics , DetectorType.None , EParameterType . None , EParameterGroup.None , EDisplayType.CPBSlow , null , null , null , 1 , measurementsSupported , TChannels.Ch2 ) );
            arrayList . Add ( new MeasurementOutput ( outputParameters , "T30Status" , "T30Status-Result" , /*-*/(OutputParameterGroupIndex)( -1 ) , ( int ) MeasurementInputSelector . RTDecay , ( int ) RTDecaySignal . EV30 , 1 , AnalysisType.BuildingAcoustics , DetectorType.None , EParameterType . None , EParameterGroup.None , EDisplayType.CPBSlow , null , null , null , 1 , measurementsSupported , TChannels.Ch1 ) );
            arrayList . Add ( new MeasurementOutput ( outputParameters , "T30Status-Ch2" , "T30Status-Ch2-Result" , /*-*/(OutputParameterGroupIndex)( -1 ) , ( int ) MeasurementInputSelector . RTDecay , ( int ) RTDecaySignal . EV30 , 1 , AnalysisType.BuildingAcoustics , DetectorType.None , EParameterType . None , EParameterGroup.None , EDisplayType.CPBSlow , null , null , null , 1 , measurementsSupported , TChannels.Ch2 ) );

            // The regression outputs come last for each channel. This matters because Compute
            // clears the channel's dataAvailable flag when it reaches EV30Regression.
            arrayList . Add ( new MeasurementOutput ( outputParameters , "T20Regression" , "T20Regression-Result" , /*-*/(OutputParameterGroupIndex)( -1 ) , ( int ) MeasurementInputSelector . RTDecay , ( int ) RTDecaySignal . EV20Regression , 1 , AnalysisType.BuildingAcoustics , DetectorType.None , EParameterType . None , EParameterGroup.None , EDisplayType.CPBSlow , null , null , null , 1 , measurementsSupported , TChannels.Ch1 ) );
            arrayList . Add ( new MeasurementOutput ( outputParameters , "T20Regression-Ch2" , "T20Regression-Ch2-Result" , /*-*/(OutputParameterGroupIndex)( -1 ) , ( int ) MeasurementInputSelector . RTDecay , ( int ) RTDecaySignal . EV20Regression , 1 , AnalysisType.BuildingAcoustics , DetectorType.None , EParameterType . None , EParameterGroup.None , EDisplayType.CPBSlow , null , null , null , 1 , measurementsSupported , TChannels.Ch2 ) );
            arrayList . Add ( new MeasurementOutput ( outputParameters , "T30Regression" , "T30Regression-Result" , /*-*/(OutputParameterGroupIndex)( -1 ) , ( int ) MeasurementInputSelector . RTDecay , ( int ) RTDecaySignal . EV30Regression , 1 , AnalysisType.BuildingAcoustics , DetectorType.None , EParameterType . None , EParameterGroup.None , EDisplayType.CPBSlow , null , null , null , 1 , measurementsSupported , TChannels.Ch1 ) );
            arrayList . Add ( new MeasurementOutput ( outputParameters , "T30Regression-Ch2" , "T30Regression-Ch2-Result" , /*-*/(OutputParameterGroupIndex)( -1 ) , ( int ) MeasurementInputSelector . RTDecay , ( int ) RTDecaySignal . EV30Regression , 1 , AnalysisType.BuildingAcoustics , DetectorType.None , EParameterType . None , EParameterGroup.None , EDisplayType.CPBSlow , null , null , null , 1 , measurementsSupported , TChannels.Ch2 ) );

            // Linst signals 0 and 3 index straight into linstInput[channel]. Each Ch2 entry passes
            // the same name as its Ch1 entry in the argument after the display type. The Leq and
            // T-result pairs pass a "-Ch2" name there instead.
            arrayList . Add ( new MeasurementOutput ( outputParameters , "LACF" , null , /*-*/(OutputParameterGroupIndex)( -1 ) , ( int ) MeasurementInputSelector . Linst , 0 , 0 , AnalysisType.BroadBand , DetectorType.Fast , EParameterType . Inst , EParameterGroup.Lp , EDisplayType.BroadBandSlow , "LACF" , null , null , 1 , measurementsSupported , TChannels.Ch1 ) );
            arrayList . Add ( new MeasurementOutput ( outputParameters , "LACF-Ch2" , null , /*-*/(OutputParameterGroupIndex)( -1 ) , ( int ) MeasurementInputSelector . Linst , 0 , 0 , AnalysisType.BroadBand , DetectorType.Fast , EParameterType . Inst , EParameterGroup.Lp , EDisplayType.BroadBandSlow , "LACF" , null , null , 1 , measurementsSupported , TChannels.Ch2 ) );
            arrayList . Add ( new MeasurementOutput ( outputParameters , "LCZF" , null , /*-*/(OutputParameterGroupIndex)( -1 ) , ( int ) MeasurementInputSelector . Linst , 3 , 0 , AnalysisType.BroadBand , DetectorType.Fast , EParameterType . Inst , EParameterGroup.Lp , EDisplayType.BroadBandSlow , "LCZF" , null , null , 1 , measurementsSupported , TChannels.Ch1 ) );
            arrayList . Add ( new MeasurementOutput ( outputParameters , "LCZF-Ch2" , null , /*-*/(OutputParameterGroupIndex)( -1 ) , ( int ) MeasurementInputSelector . Linst , 3 , 0 , AnalysisType.BroadBand , DetectorType.Fast , EParameterType . Inst , EParameterGroup.Lp , EDisplayType.BroadBandSlow , "LCZF" , null , null , 1 , measurementsSupported , TChannels.Ch2 ) );

            // Info signals 0 to 3 match cases 0 to 3 of the Info switch in Compute. Each reads a
            // system parameter whose name gets the channel's suffix from Model.ChannelName.
            arrayList . Add ( new MeasurementOutput ( outputParameters , "CalibrationSensitivity" , null , /*-*/(OutputParameterGroupIndex)( -1 ) , ( int ) MeasurementInputSelector . Info , 0 , 0 , AnalysisType.Unknown , DetectorType.None , EParameterType . None , EParameterGroup.None , EDisplayType.BroadBandSlow , "CalibrationSensitivity" , null , null , 1 , measurementsSupported , TChannels.Ch1 ) );
            arrayList . Add ( new MeasurementOutput ( outputParameters , "CalibrationSensitivity-Ch2" , null , /*-*/(OutputParameterGroupIndex)( -1 ) , ( int ) MeasurementInputSelector . Info , 0 , 0 , AnalysisType.Unknown , DetectorType.None , EParameterType . None , EParameterGroup.None , EDisplayType.BroadBandSlow , "CalibrationSensitivity" , null , null , 1 , measurementsSupported , TChannels.Ch2 ) );
            arrayList . Add ( new MeasurementOutput ( outputParameters , "TransducerSerialNo" , null , /*-*/(OutputParameterGroupIndex)( -1 ) , ( int ) MeasurementInputSelector . Info , 1 , 0 , AnalysisType.Unknown , DetectorType.None , EParameterType . None , EParameterGroup.None , EDisplayType.BroadBandSlow , "TransducerSerialNo" , null , null , 1 , measurementsSupported , TChannels.Ch1 ) );
            arrayList . Add ( new MeasurementOutput ( outputParameters , "TransducerSerialNo-Ch2" , null , /*-*/(OutputParameterGroupIndex)( -1 ) , ( int ) MeasurementInputSelector . Info , 1 , 0 , AnalysisType.Unknown , DetectorType.None , EParameterType . None , EParameterGroup.None , EDisplayType.BroadBandSlow , "TransducerSerialNo" , null , null , 1 , measurementsSupported , TChannels.Ch2 ) );
            arrayList . Add ( new MeasurementOutput ( outputParameters , "CalibrationTime" , null , /*-*/(OutputParameterGroupIndex)( -1 ) , ( int ) MeasurementInputSelector . Info , 2 , 0 , AnalysisType.Unknown , DetectorType.None , EParameterType . None , EParameterGroup.None , EDisplayType.BroadBandSlow , "CalibrationTime" , null , null , 1 , measurementsSupported , TChannels.Ch1 ) );
            arrayList . Add ( new MeasurementOutput ( outputParameters , "CalibrationTime-Ch2" , null , /*-*/(OutputParameterGroupIndex)( -1 ) , ( int ) MeasurementInputSelector . Info , 2 , 0 , AnalysisType.Unknown , DetectorType.None , EParameterType . None , EParameterGroup.None , EDisplayType.BroadBandSlow , "CalibrationTime" , null , null , 1 , measurementsSupported , TChannels.Ch2 ) );
            arrayList . Add ( new MeasurementOutput ( outputParameters , "TransducerPreampSerialNo" , null , /*-*/(OutputParameterGroupIndex)( -1 ) , ( int ) MeasurementInputSelector . Info , 3 , 0 , AnalysisType.Unknown , DetectorType.None , EParameterType . None , EParameterGroup.None , EDisplayType.BroadBandSlow , "TransducerPreampSerialNo" , null , null , 1 , measurementsSupported , TChannels.Ch1 ) );
            arrayList . Add ( new MeasurementOutput ( outputParameters , "TransducerPreampSerialNo-Ch2" , null , /*-*/(OutputParameterGroupIndex)( -1 ) , ( int ) MeasurementInputSelector . Info , 3 , 0 , AnalysisType.Unknown , DetectorType.None , EParameterType . None , EParameterGroup.None , EDisplayType.BroadBandSlow , "TransducerPreampSerialNo" , null , null , 1 , measurementsSupported , TChannels.Ch2 ) );

            // The GPS outputs exist only for Ch1. Compute reads them from gpsDataInputs whatever
            // their channel is.
            arrayList . Add ( new MeasurementOutput ( outputParameters , "GPSLatitudeInst" , null , /*-*/(OutputParameterGroupIndex)( -1 ) , ( int ) MeasurementInputSelector . EnvInst , ( int ) EnvInstSignal . Latitude , 0 , AnalysisType.BroadBand , DetectorType.None , EParameterType . None , EParameterGroup.EnvInst , EDisplayType.Weather , "GPSLatitudeInst" , null , null , 1 , measurementsSupported , TChannels.Ch1 ) );
            arrayList . Add ( new MeasurementOutput ( outputParameters , "GPSLongitudeInst" , null , /*-*/(OutputParameterGroupIndex)( -1 ) , ( int ) MeasurementInputSelector . EnvInst , ( int ) EnvInstSignal . Longitude , 0 , AnalysisType.BroadBand , DetectorType.None , EParameterType . None , EParameterGroup.EnvInst , EDisplayType.Weather , "GPSLongitudeInst" , null , null , 1 , measurementsSupported , TChannels.Ch1 ) );

            return arrayList;
        }

        #endregion
        /// <summary>
        /// Binds the output parameters that this buffer writes directly, by their fixed names. The
        /// start/stop DateTimeZone pairs are placeholders that Compute replaces on the first pass
        /// after a Start command. The parameters are marked undefined so nothing is shown until a
        /// measurement publishes values.
        /// </summary>
        public BADisplayBufferDualCh ( IMeasurementMachine measurementMachine , ITemplateModelSupport model , FrontendBase frontend , IParameterCollection outputParameters ) : base ( measurementMachine, model, "BARTDisplayBuffer" )
        {
            this.frontend               = frontend;

            // The start value is built from the stop value so that each channel's pair begins from
            // the same DateTimeZone state.
            stopDateTimeZone            = new DateTimeZone ( );
            startDateTimeZone           = new DateTimeZone ( stopDateTimeZone );

            stopDateTimeZoneCh2         = new DateTimeZone ( );
            startDateTimeZoneCh2        = new DateTimeZone ( stopDateTimeZoneCh2 );

            // UpdateParameters fills these time parameters only while running, so they stay
            // undefined until a Start has been processed.
            elapsedTimeParameter        = outputParameters ["ElapsedTime"];
            elapsedTimeParameter        . Undefined = true;

            elapsedTimeParameterCh2     = outputParameters ["ElapsedTime-Ch2"];
            elapsedTimeParameterCh2     . Undefined = true;

            startDateTimeParameter      = outputParameters ["StartDateTime"];
            startDateTimeParameter      . Undefined = true;

            startDateTimeParameterCh2   = outputParameters ["StartDateTime-Ch2"];
            startDateTimeParameterCh2   . Undefined = true;

            stopDateTimeParameter       = outputParameters ["StopDateTime"];
            stopDateTimeParameter       . Undefined = true;

            stopDateTimeParameterCh2    = outputParameters ["StopDateTime-Ch2"];
            stopDateTimeParameterCh2    . Undefined = true;

            // The single-channel flag falls back to false. The two dual-channel masks fall back to
            // (short)0, which matches the short bitmask Compute builds for them.
            momentaryOverloadParameter = outputParameters ["MomentaryOverload"];
            momentaryOverloadParameter . Undefined      = true;
            momentaryOverloadParameter . UndefinedValue = false;
            momentaryOverloadDualChParameter = outputParameters ["MomentaryOverloadDualCh"];
            momentaryOverloadDualChParameter . Undefined      = true;
            momentaryOverloadDualChParameter . UndefinedValue = (short)0;

            momentaryUnderrangeDualChParameter = outputParameters ["MomentaryUnderrangeDualCh"];
            momentaryUnderrangeDualChParameter . Undefined      = true;
            momentaryUnderrangeDualChParameter . UndefinedValue = (short)0;

            // The calibration state is a system parameter, not an output. It is forced to Stopped
            // and marked defined as soon as the buffer exists.
            calibrationStateParameter = model . SystemParameters["CalibrationState"];
            calibrationStateParameter . SetValue(CalibrationState . Stopped);
            calibrationStateParameter . Undefined = false;

            // This lock guards elapsedTime, elapsedTimeCh2 and the stop time. It is shared by
            // Compute, UpdateParameters and the ElapsedTime getter.
            criticalSectionElapsedTime = new CriticalSection();

            // The UpdateFinished-Group must be an IParameterArray. This buffer owns only index
            // UpdateFinishedBA, which it sets after Reset and after every UpdateParameters.
            IParameterArray updateFinishedArray = model . OutputParameters [ "UpdateFinished-Group" ] as IParameterArray;
            updateFinished = updateFinishedArray [ (int)EnvBAUpdateFinishedParameters.UpdateFinishedBA ];
        }
        

        // Input branches for output values
        #region Input branches for output values

        public short [][] LinstInput { set { linstInput = value; } }
        /// <summary>
        /// One array per channel, indexed by TChannels. The first dimension is the signal row
        /// (LeqSignal.Value) and the second is the spectrum, whose length Compute reads with
        /// GetLength(1).
        /// </summary>
        public short [][ , ] LeqInput { set { leqInput = value; } }
        public int[][] LeqStatusInput { set { leqStatusInput = value; } }
        /// <summary>
        /// One flag per channel. The producer sets it when new RT results are ready, and Compute
        /// clears it after writing the channel's T30 regression, so the same results are not
        /// written twice.
        /// </summary>
        public bool [] DataAvailableInput { set { dataAvailable = value; } }

        public short [][] DecayInput { set { decayInput = value; } }
        public short [][] T20Input   { set { t20  = value; } }
        public short [][] T30Input   { set { t30  = value; } }
        [CLSCompliant(false)]
        public int [][] T20StatusInput { set { t20Status  = value; } }
        [CLSCompliant(false)]
        public int [][] T30StatusInput { set { t30Status  = value; } }
        public short [][] T20RegressionInput { set { t20Regression  = value; } }
        public short [][] T30RegressionInput { set { t30Regression  = value; } }
        /// <summary>
        /// Times in milliseconds, as Compute adds them with AddMilliseconds. Index 0 is Ch1. For
        /// the RT input, index 1 is Ch2 and is read only when dualChT2 is true.
        /// </summary>
        public long [] ElapsedTimeInputLeq { set { elapsedTimeInputLeq = value; } }
        public long [] ElapsedTimeInputRT { set { elapsedTimeInputRT = value; } }
        /// <summary>
        /// Indexed by TChannels first. Compute reads only element [0] of each channel's array to
        /// build the overload mask.
        /// </summary>
        public bool [][] OverloadInput
        {
            set
            {
                overloadInput = value;
            }
        }
        /// <summary>
        /// Same layout as OverloadInput. Only element [0] per channel feeds
        /// momentaryUnderrangeDualCh.
        /// </summary>
        public bool [][] UnderrangeInput
        {
            set
            {
                underrangeInput = value;
            }
        }

        public short [] CalibrationStateInput { set { calibrationStateInput = value; } }

        /// <summary>
        /// Supplies the latitudeInst and longitudeInst strings that the EnvInst outputs copy in the
        /// second loop of Compute.
        /// </summary>
        public GpsDataInOut GpsDataInputs { set { gpsDataInputs = value; } }
        #endregion

        #region CommandHandler

        /// <summary>
        /// Applies a command from the measurement machine to this buffer's running state. Compute
        /// is run only for the Timer3 Compute command, and an unknown command throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public override void CommandHandler(CommandType command, object data)
        {
            // All commands are serialized with UpdateParameters through this lock. Timer runs
            // Compute while the lock is held. The section is left in the finally block, also when
            // the default case throws for an unknown command.
            criticalSectionupdateParameters.Enter();
            try
            {
            switch (command)
            {
                // executeStart asks the next Compute to take a new start time from the frontend. A
                // Start therefore takes effect on the following timer tick, not immediately.
                case CommandType.Start:
                    executeStart = true;
                    running = true;
                    break;

                // Continue resumes publishing but leaves executeStart unset, so the previous start
                // time is kept.
                case CommandType.Continue:
                    running = true;
                    break;
                    
                case CommandType.Stop:
                case CommandType.BufferOverrun:
                    running = false;
                    break;

                // Elapsed time is read again from the inputs so that ElapsedTime reports the value
                // after reset. When functionType is None, elapsedTime keeps its old value.
                // updateFinished is set because no UpdateParameters follows a reset.
                case CommandType.Reset:
                    running = false;
                    if (functionType == MeasurementInputSelector.Leq)
                        elapsedTime = elapsedTimeInputLeq [ 0 ];
                    else if (functionType == MeasurementInputSelector.RTDecay)
                    {
                        elapsedTime = elapsedTimeInputRT[0];
                        elapsedTimeCh2 = dualChT2 ? elapsedTimeInputRT[1] : 0;
                    }
                    ResetParameters ();
                    updateFinished . Value = true;
                    break;

                // The data object is cloned once, and that same clone is added to every
                // building-acoustics output.
                case CommandType.AxisDescriptor:
                    AxisDescriptor axisDescriptor = (AxisDescriptor)((AxisDescriptor)data).Clone();
                    ForceAxisDescriptorUpdate( axisDescriptor );
                    break;

                // Compute commands for any other timer value are accepted and ignored.
                case CommandType.Compute:
                    if ((FrontendBase.Timers)data == FrontendBase.Timers.Timer3)
                        Compute ( );
                    break;

                // These commands are accepted so they do not reach the default case. They have no
                // effect on this buffer.
                case CommandType.ResetLogging:
                case CommandType.BackErase:
                case CommandType.ResetPeriodReport:
                case CommandType.ResetTotalPeriod:
                case CommandType.ResetTotalPeriodEarlyWarning:
                    break;

                default:
                    throw new ArgumentOutOfRangeException("BARTDisplayBuffer: Unknown command:" + command);
            }
            }
            finally
            {
                criticalSectionupdateParameters.Leave();
            }
        }

        /// <summary>
        /// For each building-acoustics output, removes any descriptor of the same type and category
        /// before adding the new one. This keeps one axis descriptor per category. A null
        /// descriptor changes nothing.
        /// </summary>
        private void ForceAxisDescriptorUpdate(AxisDescriptor axisDescriptor)
        {
            if (axisDescriptor != null)
            {
                for (int i = 0, n = (measurementOutputs . Length); i < n; i++)
                {
                    MeasurementOutput output = measurementOutputs[i];
                    if (output.IsBuildingAcoustics)
                    {
                        IDescriptor D = output.Parameter.Descriptors[AxisDescriptor.DescriptorType, axisDescriptor.Category];
                        if (D != null)
                        {
                            output.Parameter.Descriptors.Remove(D);
                        }
                        output.Parameter.Descriptors.Add(axisDescriptor);
                    }
                }
            }
        }
        #endregion

        #region Compute


        /// <summary>
        /// Copies the current inputs into the measurement outputs and updates the shared time and
        /// overload state. It then raises OnNewData. It runs inside CommandHandler while the update
        /// lock is held. The outputs reach their parameters only in UpdateParameters.
        /// </summary>
        public void Compute()
        {
            // Reset here and Set at the end of UpdateParameters. Anyone waiting on the event is
            // therefore released only after the values from this pass have been published.
            updateDoneEvent . Reset ( );

            // Runs on the first tick after Start. Both start times come from the frontend's start
            // time, and each stop time begins equal to its start time. The Ch2 pair is replaced
            // only in T2 dual-channel mode.
            if (executeStart)
            {
                startDateTimeZone = new DateTimeZone(frontend.startDateTime);
                stopDateTimeZone = new DateTimeZone(startDateTimeZone);
                if (dualChT2)
                {
                    startDateTimeZoneCh2 = new DateTimeZone(frontend.startDateTime);
                    stopDateTimeZoneCh2 = new DateTimeZone(startDateTimeZoneCh2);
                }
                executeStart = false;
            }
            int index, index1, index2;
            int noOfMeasurementOutputs = measurementOutputs . Length;
            for ( index = 0; index < noOfMeasurementOutputs; index ++ )
            {
                MeasurementOutput measurementOutput = measurementOutputs[index];
                // Skips Leq outputs while measuring RTDecay, and skips RTDecay outputs while
                // measuring Leq. With functionType None, neither condition applies, so both groups
                // are processed. Info outputs always pass.
                if (((measurementOutput.SignalGroup != (int)MeasurementInputSelector.Leq) ||
                     (functionType != MeasurementInputSelector.RTDecay)) &&
                    ((measurementOutput.SignalGroup != (int)MeasurementInputSelector.RTDecay) || 
                     (functionType != MeasurementInputSelector.Leq)) )
                {
                    switch ((MeasurementInputSelector)measurementOutput.SignalGroup)
                    {
                        case MeasurementInputSelector.Leq:
                            switch (measurementOutput.Signal)
                            {
                                case (int)LeqSignal.Value:
                                    // The spectrum length comes from the second dimension.
                                    // SetDB100 is given the signal row to read and the output's
                                    // Count.
                                    measurementOutput.VectorCount = leqInput[(int)measurementOutput.Channel].GetLength(1);
                                    measurementOutput.SetDB100(leqInput[(int)measurementOutput.Channel], measurementOutput.Signal, measurementOutput.Count);
                                    break;
                                case (int)LeqSignal.Status:
                                    measurementOutput.VectorCount = leqStatusInput[(int) measurementOutput.Channel].Length;
                                    measurementOutput.SetInt32(leqStatusInput[(int) measurementOutput.Channel], measurementOutput.Count);
                                    break;
                            }
                            break;
                        case MeasurementInputSelector.RTDecay:
                            index1 = (int)measurementOutput.Channel;
                            // When the channel has no new RT data, every RTDecay output of that
                            // channel is skipped and keeps its previous value.
                            if (!dataAvailable [ index1 ])
                                break;
                            switch (measurementOutput.Signal)
                            {
                                case (int)RTDecaySignal.DecayVector:
                                    measurementOutput.VectorCount = decayInput [ index1 ].Length;
                                    measurementOutput.SetDB100 ( decayInput [ index1 ] , measurementOutput . Count );
                                    break;
                                case (int)RTDecaySignal.T20:
                                    measurementOutput.VectorCount = t20[index1].Length;
                                    measurementOutput.SetDB100 ( t20 [ index1 ] , measurementOutput . Count );
                                    break;
                                case (int)RTDecaySignal.T30:
                                    measurementOutput.VectorCount = t30[index1].Length;
                                    measurementOutput.SetDB100 ( t30 [ index1 ] , measurementOutput . Count );
                                    break;
                                case (int)RTDecaySignal.EV20:
                                    measurementOutput.VectorCount = t20Status[index1].Length;
                                    measurementOutput.SetInt32 ( t20Status [ index1 ] , measurementOutput . Count );
                                    break;
                                case (int)RTDecaySignal.EV30:
                                    measurementOutput.VectorCount = t30Status[index1].Length;
                                    measurementOutput.SetInt32 ( t30Status [ index1 ] , measurementOutput . Count );
                                    break;
                                case (int)RTDecaySignal.EV20Regression:
                                    measurementOutput.VectorCount = t20Regression[index1].Length;
                                    measurementOutput.SetDB100 ( t20Regression [ index1 ] , measurementOutput . Count );
                                    break;
                                case (int)RTDecaySignal.EV30Regression:
                                    measurementOutput.VectorCount = t30Regression[index1].Length;
                                    measurementOutput.SetDB100 ( t30Regression [ index1 ] , measurementOutput . Count );
                                    // Clearing the flag here means any later RTDecay output of
                                    // this channel is skipped until the producer sets it again. In
                                    // the order CreateMeasurementOutputs builds them, this entry
                                    // comes last for each channel.
                                    dataAvailable [ index1 ] = false;
                                    break;
                            }
                            break;
                        case MeasurementInputSelector.Info:
                            // The suffix picks the channel-specific system parameter. For example,
                            // signal 0 on Ch2 reads "CalibrationSensitivity" followed by Ch2's
                            // suffix.
                            string channelPostfix = Model . ChannelName ( measurementOutput.Channel );
                            switch (measurementOutput.Signal)
                            {
                                case 0:
                                    measurementOutput.SetDouble ( model.SystemParameters [ "CalibrationSensitivity" + channelPostfix ].ValueDouble );
                                    break;

                                case 1:
                                    measurementOutput.SetString ( model.SystemParameters [ "TransducerSerialNo" + channelPostfix ].ValueString );
                                    break;

                                case 2:
                                    // The output is written only when a calibration time is
                                    // defined. Otherwise it keeps whatever it held before.
                                    if ( !model.SystemParameters [ "CalibrationTime" + channelPostfix ].Undefined ) measurementOutput.SetDateTimeZoneValue ( (DateTimeZone)model.SystemParameters [ "CalibrationTime" + channelPostfix ].Value );
                                    break;

                                case 3:
                                    measurementOutput.SetString ( model.SystemParameters [ "TransducerPreampSerialNo" + channelPostfix ].ValueString );
                                    break;
                                // Cases 4 to 7 read the same parameters as cases 0 to 3.
                                // CreateMeasurementOutputs builds Info outputs only with signals 0
                                // to 3.
                                case 4:
                                    measurementOutput.SetDouble ( model.SystemParameters [ "CalibrationSensitivity" + channelPostfix ].ValueDouble );
                                    break;

                                case 5:
                                    measurementOutput.SetString ( model.SystemParameters [ "TransducerSerialNo" + channelPostfix ].ValueString );
                                    break;

                                case 6:
                                    if ( !model.SystemParameters [ "CalibrationTime" + channelPostfix ].Undefined ) measurementOutput.SetDateTimeZoneValue ( (DateTimeZone)model.SystemParameters [ "CalibrationTime" + channelPostfix ].Value );
                                    break;

                                case 7:
                                    measurementOutput.SetString ( model.SystemParameters [ "TransducerPreampSerialNo" + channelPostfix ].ValueString );
                                    break;
                            }
                            break;
                    }
                }
            }

            // Live levels and GPS strings are copied on every tick, whatever functionType is and
            // whether or not the measurement is running.
            for ( index2 = 0; index2 < noOfMeasurementOutputs; index2 ++ )
            {
                MeasurementOutput measurementOutput = measurementOutputs[index2];
                switch ((MeasurementInputSelector)measurementOutput.SignalGroup)
                {
                    case MeasurementInputSelector.Linst:
                        // The signal selects the detector entry inside the channel's array. The
                        // outputs built above use entries 0 and 3.
                        measurementOutput.SetDB100 ( linstInput [ (int)measurementOutput.Channel ] [ measurementOutput . Signal ] );
                        break;

                    case MeasurementInputSelector.EnvInst:
                        switch (measurementOutput.Signal)
                        {
                            case (int)EnvInstSignal.Latitude:
                                measurementOutput.SetString(gpsDataInputs.latitudeInst);
                                break;

                            case (int)EnvInstSignal.Longitude:
                                measurementOutput.SetString(gpsDataInputs.longitudeInst);
                                break;
                        }
                        break;
                }
            }

            // Held while the stop times and elapsed times change together, so ElapsedTime and
            // UpdateParameters never see a stop time that does not match the elapsed value.
            criticalSectionElapsedTime.Enter();
            // The stop time is set back to the start time before elapsed time is added. This keeps
            // the addition from piling up across ticks. For example, with start 10:00:00 and
            // elapsed 1500 ms, every tick gives a stop time of 10:00:01.5.
            stopDateTimeZone.DateTime = startDateTimeZone.DateTime;
            stopDateTimeZoneCh2.DateTime = startDateTimeZoneCh2.DateTime;

            // The Leq mode reads only index 0 of its elapsed input. The RT mode reads index 0 for
            // Ch1 and index 1 for Ch2 only when dualChT2 is true.
            if (functionType == MeasurementInputSelector.Leq)
                elapsedTime = elapsedTimeInputLeq [ 0 ];
            else if (functionType == MeasurementInputSelector.RTDecay)
            {
                elapsedTime = elapsedTimeInputRT [0];
                // In T2 dual-channel mode, Ch2 keeps its own elapsed time and stop time. Otherwise
                // elapsedTimeCh2 is zero, so the ElapsedTime getter reports Ch1 alone.
                if( dualChT2 )
                {
                    elapsedTimeCh2 = elapsedTimeInputRT[1];
                    stopDateTimeZoneCh2.DateTime = stopDateTimeZoneCh2.DateTime.AddMilliseconds ( elapsedTimeCh2 );
                }
                else
                    elapsedTimeCh2 = 0;
            }
            stopDateTimeZone.DateTime = stopDateTimeZone.DateTime.AddMilliseconds ( elapsedTime );
            criticalSectionElapsedTime.Leave();

            // Ch1 sets bit value 1 and Ch2 sets bit value 2. For example, overload on Ch2 only
            // gives 2, and overload on both channels gives 3.
            momentaryOverloadDualCh = (short)( ( overloadInput [(int)TChannels.Ch2] [ 0 ] ? 2 : 0 ) +
                                               ( overloadInput [ (int)TChannels.Ch1 ] [ 0 ] ? 1 : 0 ) );
            // The single-channel flag is true when either channel is overloaded.
            momentaryOverload = momentaryOverloadDualCh != 0;

            // Same encoding as the overload mask: 1 for Ch1, 2 for Ch2, 3 for both.
            momentaryUnderrangeDualCh = (short)((underrangeInput[(int)TChannels.Ch2][0] ? 2 : 0) +
                                               (underrangeInput[(int)TChannels.Ch1][0] ? 1 : 0));

            OnNewData ( );
        }
        #endregion

        /// <summary>
        /// Marks the momentary indicators undefined straight away. When a template model is
        /// present, it also marks every saved parameter undefined and clears persistent overload
        /// for both channels.
        /// </summary>
        protected override internal void ResetParameters()
        {
            momentaryOverloadParameter.Undefined = true;
            momentaryOverloadDualChParameter.Undefined = true;
            momentaryUnderrangeDualChParameter.Undefined = true;

            // With no template model, only the three momentary parameters are reset.
            if (model.TemplateModel == null)
                return;

            // TemplateModel must be a DualChBAModel here. Its SaveParametersAll collection lists
            // the parameters that are cleared on reset.
            foreach(IParameter parameter in (model.TemplateModel as DualChBAModel).SaveParametersAll)
                parameter.Undefined = true;
            model.OutputParameters["PersistentOverload"].ValueBoolean = false;
            model.OutputParameters["PersistentOverload-Ch2"].ValueBoolean = false;

        }

        /// <summary>
        /// Publishes the values Compute prepared, under the same lock as CommandHandler. Live
        /// levels, GPS and momentary masks are published on every call. Time parameters and the
        /// base class's output update run only while running. The finally block always leaves the
        /// lock, sets updateFinished and releases updateDoneEvent.
        /// </summary>
        protected override internal void UpdateParameters()
        {
            try
            {
                criticalSectionupdateParameters.Enter ( );
                int index;
                int noOfMeasurementOutputs = measurementOutputs . Length;
                for ( index = 0; index < noOfMeasurementOutputs ; index ++ )
                {
                    MeasurementOutput measurementOutput = measurementOutputs[index];
                    // Only the Linst and EnvInst outputs are pushed here. The base
                    // UpdateParameters call below handles the rest, and only while running.
                    if ((measurementOutput.SignalGroup == (int)MeasurementInputSelector.Linst) ||
                        (measurementOutput.SignalGroup == (int)MeasurementInputSelector.EnvInst))
                        measurementOutput.UpdateParameter(true);
                }

                // The momentary state is published even when stopped, so the overload indication
                // follows the live inputs.
                momentaryOverloadParameter.SetValue(momentaryOverload);
                momentaryOverloadDualChParameter.SetValue(momentaryOverloadDualCh);
                momentaryUnderrangeDualChParameter.SetValue(momentaryUnderrangeDualCh);

                if (running)
                {
                    base.UpdateParameters();
                    TimeSpan ts;
                    {
                        // DateTime.MinValue marks a time that was never set, so the parameter is
                        // left undefined instead of showing it.
                        DateTime dateTime = stopDateTimeZone.DateTime;
                        if (dateTime.Equals(DateTime.MinValue))
                        {
                            stopDateTimeParameter.Undefined = true;
                        }
                        else
                        {
                            stopDateTimeParameter.ValueDateTime = stopDateTimeZone.DateTime;
                            // A single parameter holds three values: the DateTime, the time zone
                            // index as Int32 and the daylight-saving flag as Boolean.
                            stopDateTimeParameter.ValueInt32 = stopDateTimeZone.TimeZone.Index;
                            stopDateTimeParameter.ValueBoolean = stopDateTimeZone.UseDaylightSaving;
                        }

                        dateTime = startDateTimeZone.DateTime;
                        if (dateTime.Equals(DateTime.MinValue))
                        {
                            startDateTimeParameter.Undefined = true;
                        }
                        else
                        {
                            startDateTimeParameter.ValueDateTime = startDateTimeZone.DateTime;
                            startDateTimeParameter.ValueInt32 = startDateTimeZone.TimeZone.Index;
                            startDateTimeParameter.ValueBoolean = startDateTimeZone.UseDaylightSaving;
                        }

                        // The Ch2 start and stop parameters are written only in T2 dual-channel
                        // mode. Otherwise they keep their last value, or stay undefined from
                        // construction.
                        if (dualChT2)
                        {
                            dateTime = stopDateTimeZoneCh2.DateTime;
                            if (dateTime.Equals(DateTime.MinValue))
                            {
                                stopDateTimeParameterCh2.Undefined = true;
                            }
                            else
                            {
                                stopDateTimeParameterCh2.ValueDateTime = stopDateTimeZoneCh2.DateTime;
                                stopDateTimeParameterCh2.ValueInt32 = stopDateTimeZoneCh2.TimeZone.Index;
                                stopDateTimeParameterCh2.ValueBoolean = stopDateTimeZoneCh2.UseDaylightSaving;
                            }

                            if (startDateTimeZoneCh2.DateTime.Equals(DateTime.MinValue))
                            {
                                startDateTimeParameterCh2.Undefined = true;
                            }
                            else
                            {
                                startDateTimeParameterCh2.ValueDateTime = startDateTimeZoneCh2.DateTime;
                                startDateTimeParameterCh2.ValueInt32 = startDateTimeZoneCh2.TimeZone.Index;
                                startDateTimeParameterCh2.ValueBoolean = startDateTimeZoneCh2.UseDaylightSaving;
                            }
                        }

                    }

                    criticalSectionElapsedTime.Enter();
                    // Elapsed milliseconds are converted to TimeSpan ticks of 100 ns. For example,
                    // 2500 ms × 10000 = 25,000,000 ticks, which is 2.5 s. The lock is held only
                    // long enough to read the field.
                    ts = new TimeSpan(elapsedTime * 10000);
                    criticalSectionElapsedTime.Leave();
                    elapsedTimeParameter.ValueTimeSpan = ts;
                    if (dualChT2)
                    {
                        criticalSectionElapsedTime.Enter();
                        ts = new TimeSpan(elapsedTimeCh2 * 10000);
                        criticalSectionElapsedTime.Leave();
                        elapsedTimeParameterCh2.ValueTimeSpan = ts;
                    }
                }
            }
            finally
            {
                // Runs even when publishing throws. The lock is left, and waiters on
                // updateFinished and updateDoneEvent are released.
                criticalSectionupdateParameters.Leave();
                updateFinished.Value = true;
                updateDoneEvent . Set ( );
            }
        }

        #region DualChannel

        /// <summary>
        /// Write-only. It recomputes dualChT2 against the current function, so it gives the same
        /// result whether it is set before or after Function. It does not call
        /// SetLocalParameterNames, so the LACF/LCZF renaming follows dualChannel as it was when
        /// Function was last set.
        /// </summary>
        public bool DualChannel
        {
            set
            {
                dualChannel = value;
                dualChT2 = dualChannel && (function == BACalculation.SuppFunc.T2);
            }
        }

        #endregion

        #region ElapsedTime (read only)
        /// <summary>
        /// Both values are read under the lock so they belong to the same Compute pass. In T2
        /// dual-channel mode the longer channel is reported. For example, Ch1 at 4000 ms and Ch2 at
        /// 5200 ms returns 5200.
        /// </summary>
        public override long ElapsedTime
        {
            get
            {
                criticalSectionElapsedTime.Enter();
                long elapsedCh1 = elapsedTime;
                long elapsedCh2 = elapsedTimeCh2;
                criticalSectionElapsedTime.Leave();
                if (dualChT2 && elapsedCh2 > elapsedCh1)
                    return elapsedCh2;
                return elapsedCh1;
            }
        }
        #endregion

        #region Function
        /// <summary>
        /// Maps the selected function to the input group whose outputs Compute fills. L1, L2, B2
        /// and L1andL2 map to Leq, T2 maps to RTDecay, and any other value maps to None. It then
        /// recomputes dualChT2 and renames the outputs' local names to match.
        /// </summary>
        public BACalculation.SuppFunc Function
        {
            set
            {
                function = value;
                switch (function)
                {
                    case BACalculation.SuppFunc.L1:
                    case BACalculation.SuppFunc.L2:
                    case BACalculation.SuppFunc.B2:
                    case BACalculation.SuppFunc.L1andL2:
                        functionType = MeasurementInputSelector.Leq;
                        break;
                    case BACalculation.SuppFunc.T2:
                        functionType = MeasurementInputSelector.RTDecay;
                        break;
                    default:
                        functionType = MeasurementInputSelector.None;
                        break;
                }
                dualChT2 = (function == BACalculation.SuppFunc.T2) && dualChannel;
                SetLocalParameterNames();
            }
        }
        /// <summary>
        /// Recomputes every output's local display name from function and dualChannel. It moves the
        /// parameter's localization from the old base name to the new one.
        /// </summary>
        public void SetLocalParameterNames()
        {
            int index;
            int noOfMeasurementOutputs = measurementOutputs . Length;
            for ( index = 0; index < noOfMeasurementOutputs; index ++ )
            {
                MeasurementOutput measurementOutput = measurementOutputs[index];
                // Each name starts from the parameter's fixed Name, not from the previous local
                // name, so repeated calls with different functions do not compound the
                // replacements.
                string name = measurementOutput.Parameter.Name;
                // In L1andL2 mode the two channels are two positions. Only the exact names "Leq"
                // and "Leq-Ch2" become L1Pos and L2Pos. Other names containing Leq, such as
                // "LeqStatus", keep their names.
                if (function == BACalculation.SuppFunc.L1andL2)
                {
                    if (name == "Leq")
                        name = name.Replace("Leq", "L1Pos");
                    else if (name == "Leq-Ch2")
                        name = name.Replace("Leq-Ch2", "L2Pos");

                    if (name == "LACF")
                        name = "LACF-Ch1";
                    if (name == "LCZF")
                        name = "LCZF-Ch1";
                }
                else
                {
                    if (dualChannel)
                    {
                        if (name == "LACF")
                            name = "LACF-Ch1";
                        if (name == "LCZF")
                            name = "LCZF-Ch1";
                    }

                    // Any name containing Leq gets it replaced by the function's enum member name
                    // plus "Pos". For example, with function L2, "LeqStatus-Ch2" becomes
                    // "L2PosStatus-Ch2".
                    if (name.IndexOf("Leq") > -1)
                        name = name.Replace("Leq", function.ToString() + "Pos");
                }

                // The localization under the previous BaseLocalName has to be removed before the
                // new name is stored, because afterwards the old name can no longer be read. Each
                // parameter's UserObject must wrap a BasicEnvUserObject.
                model.Localization.RemoveAutoLocalization(measurementOutput.Parameter, ((BasicEnvUserObject)(measurementOutput.Parameter.UserObject as UserObject).SpecificUserObject).BaseLocalName);
                ((BasicEnvUserObject)(measurementOutput.Parameter.UserObject as UserObject).SpecificUserObject).BaseLocalName = name;
                model.Localization.Localize(measurementOutput.Parameter, name);
            }
        }
        #endregion

        #region Private members

        /// <summary>
        /// The input arrays are indexed by TChannels, and each entry holds that channel's current
        /// data. They are set through the write-only properties above and read only inside Compute.
        /// </summary>
        private short[][,] leqInput;
        private int[][] leqStatusInput;
        private short[][] linstInput;
        private short[][] decayInput;
        private short[][] t20;
        private short[][] t30;
        private int[][] t20Status;
        private int[][] t30Status;
        private short[][] t20Regression;
        private short[][] t30Regression;

        private short[] calibrationStateInput;
        /// <summary>
        /// Cleared by Compute after each channel's T30 regression output is written.
        /// </summary>
        private bool[] dataAvailable;
        private long[] elapsedTimeInputLeq;
        private long[] elapsedTimeInputRT;

        private bool[][] overloadInput;
        private bool[][] underrangeInput;

        /// <summary>
        /// Milliseconds for Ch1. It is written by Compute and Reset and read by UpdateParameters
        /// and ElapsedTime, always under criticalSectionElapsedTime except in Reset.
        /// </summary>
        private long	        elapsedTime;
        private bool            momentaryOverload;
        private short           momentaryOverloadDualCh;
        private short           momentaryUnderrangeDualCh;
        /// <summary>
        /// Each stop time is the start time plus the channel's elapsed milliseconds, worked out
        /// again on every Compute. Both fields are replaced on the first Compute after Start.
        /// </summary>
        private DateTimeZone    stopDateTimeZone;
        private DateTimeZone    startDateTimeZone;

        IParameter elapsedTimeParameter;
        IParameter momentaryOverloadParameter;
        IParameter momentaryOverloadDualChParameter;
        IParameter momentaryUnderrangeDualChParameter;
        IParameter startDateTimeParameter;
        IParameter stopDateTimeParameter;
        IParameter calibrationStateParameter;

        CriticalSection criticalSectionElapsedTime;

        FrontendBase frontend;

        long    elapsedTimeCh2;
        DateTimeZone    startDateTimeZoneCh2;
        DateTimeZone    stopDateTimeZoneCh2;
        
        IParameter elapsedTimeParameterCh2;
        IParameter startDateTimeParameterCh2;
        IParameter stopDateTimeParameterCh2;
        bool dualChannel;
        /// <summary>
        /// True only when dualChannel is set and function is T2. It gates every Ch2 read of elapsed
        /// time and every write of the Ch2 time parameters.
        /// </summary>
        bool dualChT2;

        /// <summary>
        /// Set by Start and cleared by the next Compute after it has taken the frontend's start
        /// time.
        /// </summary>
        bool executeStart;
        /// <summary>
        /// Controls whether UpdateParameters publishes time parameters and the base outputs. Start
        /// and Continue set it. Stop, BufferOverrun and Reset clear it.
        /// </summary>
        bool running;
        /// <summary>
        /// The default value is RTDecay, the enum's zero member, until the Function setter assigns
        /// it.
        /// </summary>
        MeasurementInputSelector functionType;

        /// <summary>
        /// Read in the second Compute loop for the EnvInst outputs. It must be assigned before the
        /// first Compute that reaches a GPS output.
        /// </summary>
        GpsDataInOut gpsDataInputs;
        
        #endregion
    }
}
