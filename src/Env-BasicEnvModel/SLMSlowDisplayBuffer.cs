/*
 * Collects the latest sound level, occupational-health, weather and GPS results that upstream
 * producers hand over as arrays and objects, and copies them onto display outputs and parameters
 * for a sound level meter buffer. The static CreateMeasurementOutputs builds the output table,
 * binding each output parameter to a MeasurementInputSelector group and to an index inside that
 * group's input array. Write-only setters connect the input arrays. CommandHandler runs each
 * command under the base class's criticalSectionupdateParameters. On a Timer3 Compute command it
 * calls Compute, which fills the outputs and stages overload, start and stop time, elapsed and
 * remaining time and calibration state in fields. UpdateParameters then publishes those fields to
 * the parameters resolved in the constructor and sets updateDoneEvent.
 */
namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    using System;
    using System.Collections;
    using PRIROLOR.BasicEnv.Application;
    using PRIROLOR.BasicEnv.Hardware;
    using PRIROLOR.Platform.Data;
    using PRIROLOR.Platform.Utility;
    using CommandType = PRIROLOR.BasicEnv.Application.CommandType;

    /// <summary>
    /// Display buffer for basic environment.
    /// </summary>
    public class SLMSlowDisplayBuffer : DisplayBufferBase
    {
        /// <summary>
        /// Names the source of each output's value. Compute casts an output's SignalGroup to this
        /// enum and switches on it to pick the input array or object to read. Outputs store the
        /// selector as an int, so the numeric order of these members is part of the contract.
        /// Values at or above noOfMeasurementInputSelectors are passed on to Compute(o).
        /// </summary>
        public enum MeasurementInputSelector
        {
            Lspl,
            LTeq,
            Lmax, 
            Lmin,
            Lpeak,
            LIeq,
            Leq,
            LE,
            OLPct,
            /// <summary>
            /// Statistics is the one group whose output gets the whole statisticsInput array
            /// together with the output's Count, instead of a single indexed element.
            /// </summary>
            Statistics,
            Linst,
            LAIeq_LAeq,
            LCeq_LAeq,
            LTeq_LAeq,
            /// <summary>
            /// CalibrationState, ElapsedTime, Overload and MeasurementTime have no case in
            /// Compute's switch. Their inputs are copied into fields before or after the output
            /// loop instead, so an output carrying one of these selectors gets no value from the
            /// loop.
            /// </summary>
            CalibrationState,
            ElapsedTime,
            Overload,
            MeasurementTime,
            Lav,
            TWA,
            TWAv,
            Lepd,
            Lepv,
            EA,
            DosePercentage,
            PROJPercentage,
            PeaksOver,
            PeaksUpperLimit,
            PeaksLowerLimit,
            /// <summary>
            /// Compute reads this group from element 0 of timeOfMaxPeakInput, whatever index the
            /// output carries.
            /// </summary>
            TimeOfMaxPeak,
            Lpeak1s,
            /// <summary>
            /// Weather and EnvInst read named fields rather than arrays. Compute maps the output's
            /// index to a field of weatherAveragerInputs or gpsDataInputs, 0 to 9 for Weather and 0
            /// to 3 for EnvInst. Any other index leaves the output untouched.
            /// </summary>
            Weather,
            EnvInst,
            LAeqdT,
            MaxLAeqdT,
            /// <summary>
            /// A count sentinel, not a real source. It follows the last real member, so its value
            /// equals the number of selectors. The check at the end of Compute's loop hands any
            /// SignalGroup at or above it to Compute(o). New selectors handled by this class must
            /// therefore be added above it, or they would be routed to Compute(o) as well.
            /// </summary>
            noOfMeasurementInputSelectors
        }


        /// <summary>
        /// The input fields hold references to arrays supplied from outside through the setters
        /// below; this class never allocates them. Each stays null until its setter runs. Compute
        /// indexes every array that an output selects without a null check, so every such array
        /// must be connected before the first Timer3 Compute. An index past the array's end throws
        /// IndexOutOfRangeException.
        /// </summary>
        private short[] lavInput;
        private short[] tWAInput;
        private short[] tWAvInput;
        private short[] lepdInput;
        private short[] lepvInput;
        private double[] eAInput;
        private int[] dosePercentageInput;
        private int[] pROJPercentageInput;

        private int[] peaksOverInput;
        private int[] peaksUpperLimitInput;
        private int[] peaksLowerLimitInput;
        private DateTimeZone[] timeOfMaxPeakInput;
        private short[] lsplInput;
        private short[] lTeqInput;
        private short[] lmaxInput;
        private short[] lminInput;
        private short[] lpeakInput;
        private short[] lpeak1sInput;
        private short[] lIeqInput;
        private short[] leqInput;
        /// <summary>
        /// Protected, unlike its neighbours, so a derived buffer can reach it. The
        /// LeqAveragerInputs setter fills it from the leqden member.
        /// </summary>
        protected short[] leqdenInput;
        private short[] lAeqdTInput;
        private short[] maxLAeqdTInput;
        private short[] lEInput;
        private short[] oLPctInput;
        private int[] statisticsInput;
        private short[] linstInput;
        private short[] lAIeq_LAeqInput;
        private short[] lCeq_LAeqInput;
        private short[] lTeq_LAeqInput;
        private short[] calibrationStateInput;
        private long[] elapsedTimeInput;
        /// <summary>
        /// Compute reads only element 0 of latchedOverloadInput and overloadInput and copies them
        /// into persistentOverload and momentaryOverload before the output loop. While either array
        /// is null, the matching flag keeps its previous value.
        /// </summary>
        private bool[] latchedOverloadInput;
        private bool[] overloadInput;
        private long[] measurementTimeInput;
        /// <summary>
        /// Element 0 is copied into timeRemaining by each Compute in which this array is set.
        /// </summary>
        private int[] timeRemainingInput;
        /// <summary>
        /// Compute reads the fields of this object for Weather outputs and for EnvInst indices 0
        /// and 1 without a null check, so it must be assigned before Compute runs with such
        /// outputs.
        /// </summary>
        private WeatherAveragerInOut weatherAveragerInputs;
        private GpsDataInOut gpsDataInputs;
        private bool[] soundRecordingActive;
        /// <summary>
        /// Set to -1 by the constructor and kept at -1 until a Compute runs with timeRemainingInput
        /// set. The TimeRemaining getter reads it under criticalSectionupdateParameters.
        /// </summary>
        private int timeRemaining;
        /// <summary>
        /// Elapsed measurement time in milliseconds, written by Compute and by the Reset command
        /// and turned into a TimeSpan in UpdateParameters. Compute, UpdateParameters and the
        /// ElapsedTime getter access it inside criticalSectionElapsedTime.
        /// </summary>
        private long elapsedTime;
        /// <summary>
        /// Staged by Compute from the overload arrays and written to their parameters by
        /// UpdateParameters. Both stay false until an overload array delivers a value.
        /// </summary>
        private bool momentaryOverload = false;
        private bool persistentOverload = false;
        /// <summary>
        /// Staged from calibrationStateInput[0] by Compute. UpdateParameters writes it to
        /// calibrationStateParameter on every update, so until an input arrives it writes the
        /// field's default enum value.
        /// </summary>
        private CalibrationState calibrationState;
        /// <summary>
        /// Only element 0 is used. UpdateParameters publishes its time, and ResetParameters
        /// overwrites that time with DateTime.MinValue.
        /// </summary>
        private DateTimeZone[] soundBufferStartInput;

        /// <summary>
        /// A DateTime of DateTime.MinValue in either of these fields means that no time is known.
        /// UpdateParameters then marks the matching parameter undefined instead of publishing the
        /// time.
        /// </summary>
        private DateTimeZone stopDateTimeZone;
        private DateTimeZone startDateTimeZone;

        /// <summary>
        /// These parameters are resolved once in the constructor. After that they are written only
        /// by ResetParameters and UpdateParameters. Every one except calibrationStateParameter
        /// starts out undefined.
        /// </summary>
        IParameter elapsedTimeParameter;
        IParameter momentaryOverloadParameter;
        IParameter persistentOverloadParameter;
        IParameter startDateTimeParameter;
        IParameter stopDateTimeParameter;
        IParameter calibrationStateParameter;
        IParameter soundBufferStartTimeParameter;
        
        /// <summary>
        /// Guards elapsedTime and the stop time computation, separately from the base class's
        /// criticalSectionupdateParameters. Where both locks are held, the update lock is always
        /// entered first: in Compute reached through CommandHandler and in UpdateParameters. Code
        /// that takes both should keep that order so two threads cannot each hold one lock while
        /// waiting for the other.
        /// </summary>
        private CriticalSection criticalSectionElapsedTime;
        private FrontendBase frontend;
        /// <summary>
        /// Set by the Start command and cleared by the next Compute once it has taken the start
        /// time from the frontend. The start time is therefore captured once per Start, and
        /// Continue leaves it alone.
        /// </summary>
        private bool executeStart;
        private IBasicEnvTemplateModel templateModel;
        /// <summary>
        /// A one-shot request. When it is set, the next UpdateParameters writes true to the
        /// UserInterfaceLock setup parameter and clears the flag.
        /// </summary>
        private bool userInterfaceLock;
        /// <summary>
        /// Set by Start and Continue and cleared by Stop and Reset. Compute and UpdateParameters do
        /// not check it.
        /// </summary>
        private bool running;

        /// <summary>
        /// Takes the whole averager result in one assignment. Each array member of the
        /// LeqAveragerInOut is stored in its own field, so those fields point at the averager's
        /// arrays and reflect whatever the averager later writes into them. The value must not be
        /// null, because each member is read from it.
        /// </summary>
        public LeqAveragerInOut LeqAveragerInputs
        {
            set
            {
                leqInput = value.leq;
                // The lim member feeds lIeqInput, which serves the LIeq selector.
                lIeqInput = value.lim;
                lEInput = value.lE;
                lavInput = value.lav;
                tWAInput = value.tWA;
                tWAvInput = value.tWAv;
                lepdInput = value.lepd;
                lepvInput = value.lepv;
                eAInput = value.eA;
                dosePercentageInput = value.dosePercentage;
                pROJPercentageInput = value.pROJPercentage;
                leqdenInput = value.leqden;
                oLPctInput = value.oLPct;
                latchedOverloadInput = value.latchedOverload;
                overloadInput = value.overload;
                // Overload flags, elapsed time, measurement time and time remaining also come from
                // this averager. Before it is assigned, Compute leaves the fields derived from
                // them at their previous values.
                elapsedTimeInput = value.elapsedTime;
                measurementTimeInput = value.measurementTime;
                timeRemainingInput = value.timeRemaining;
            }
        }

        /// <summary>
        /// Like the other write-only setters, this stores the caller's array reference as is, with
        /// no getter and no length check. The array must hold an element for every index used by
        /// outputs of its selector. For Lspl that means six elements, indices 0 to 5.
        /// </summary>
        public short[] LsplInput
        {
            set
            {
                lsplInput = value;
            }
        }

        public short[] LTeqInput
        {
            set
            {
                lTeqInput = value;
            }
        }

        public short[] LmaxInput
        {
            set
            {
                lmaxInput = value;
            }
        }

        public short[] LminInput
        {
            set
            {
                lminInput = value;
            }
        }

        public short[] LpeakInput
        {
            set
            {
                lpeakInput = value;
            }
        }

        /// <summary>
        /// The outputs built in CreateMeasurementOutputs read only index 0 of this array.
        /// </summary>
        public short[] Lpeak1sInput
        {
            set
            {
                lpeak1sInput = value;
            }
        }
        
        /// <summary>
        /// Index 0 of this array and of MaxLAeqdTInput feeds the LAeqdT and MaxLAeqdT outputs.
        /// </summary>
        public short[] LAeqdTInput
        {
            set
            {
                lAeqdTInput = value;
            }
        }

        public short[] MaxLAeqdTInput
        {
            set
            {
                maxLAeqdTInput = value;
            }
        }
        
        /// <summary>
        /// The Statistics output receives this whole array together with its Count, so the array's
        /// length must suit that output rather than a single index.
        /// </summary>
        public int[] StatisticsInput
        {
            set
            {
                statisticsInput = value;
            }
        }

        public short[] LinstInput
        {
            set
            {
                linstInput = value;
            }
        }

        /// <summary>
        /// The outputs created here read the three difference inputs (LAIeq_LAeq, LCeq_LAeq and
        /// LTeq_LAeq) at index 0 only.
        /// </summary>
        public short[] LAIeq_LAeqInput
        {
            set
            {
                lAIeq_LAeqInput = value;
            }
        }

        public short[] LCeq_LAeqInput
        {
            set
            {
                lCeq_LAeqInput = value;
            }
        }

        public short[] LTeq_LAeqInput
        {
            set
            {
                lTeq_LAeqInput = value;
            }
        }

        /// <summary>
        /// Compute casts element 0 to CalibrationState, so the short values delivered here must
        /// follow that enum's numbering.
        /// </summary>
        public short[] CalibrationStateInput
        {
            set
            {
                calibrationStateInput = value;
            }
        }
        
        public bool[] SoundRecordingActiveInput
        {
            set
            {
                this.soundRecordingActive = value;
            }
        }
        
        /// <summary>
        /// Optional. If it is never set, UpdateParameters skips the sound buffer start time, and
        /// the parameter stays undefined as the constructor and ResetParameters leave it.
        /// </summary>
        public DateTimeZone[] SoundBufferStartInput
        {
            set
            {
                this.soundBufferStartInput = value;
            }
        }

        /// <summary>
        /// The three peak counter arrays are each read at index 0 and passed to SetInt32.
        /// </summary>
        public int[] PeaksOverInput
        {
            set
            {
                this.peaksOverInput = value;
            }
        }

        public int[] PeaksUpperLimitInput
        {
            set
            {
                this.peaksUpperLimitInput = value;
            }
        }
        
        public int[] PeaksLowerLimitInput
        {
            set
            {
                this.peaksLowerLimitInput = value;
            }
        }

        /// <summary>
        /// Must hold at least one element, because Compute reads element 0 for the time of maximum
        /// peak.
        /// </summary>
        public DateTimeZone[] TimeOfMaxPeakInput
        {
            set
            {
                this.timeOfMaxPeakInput = value;
            }
        }

        public WeatherAveragerInOut WeatherAveragerInputs
        {
            set { this.weatherAveragerInputs = value; }
        }

        /// <summary>
        /// Read only for EnvInst indices 2 and 3, latitude and longitude, which reach their outputs
        /// through SetString.
        /// </summary>
        public GpsDataInOut GpsDataInputs
        {
            set { this.gpsDataInputs = value; }
        }

        /// <summary>
        /// Builds the table of 66 output descriptors for this buffer. Each entry names an output
        /// parameter in outputParameters, a selector cast to int and an index inside that
        /// selector's input. Compute reads these back as SignalGroup and Signal. Every entry uses
        /// broadband analysis, EDisplayType.BroadBandSlow and TChannels.Ch1, and every entry
        /// receives measurementsSupported unchanged.
        /// </summary>
        public static ArrayList CreateMeasurementOutputs(IParameterCollection outputParameters, 
                                                             bool measurementsSupported)
        {
            // ArrayList stores the entries untyped, so callers must cast each element back to
            // MeasurementOutput.
            ArrayList outputArray = new ArrayList();
            // The six Linst entries use indices 0 to 5. The first three entries use the Fast, Slow
            // and Impulse detectors in that order, and the last three repeat that order. Lspl,
            // Lmax and Lmin below use the same six-slot layout, so linstInput, lsplInput,
            // lmaxInput and lminInput each need at least six elements.
            outputArray.Add(
                new MeasurementOutput(outputParameters, "LACF", null, OutputParameterGroupIndex.None,
                    (int)MeasurementInputSelector.Linst,
                    0, 0,                              // No post processing
                    AnalysisType.BroadBand,
                    DetectorType.Fast,
                    EParameterType.Inst,
                    EParameterGroup.Lp, // Need to set group for measurement parameters to keep special handling of meas parameters in HTModel working.
                    EDisplayType.BroadBandSlow,
                    "LACF", null, null, 1, measurementsSupported, TChannels.Ch1));

            outputArray.Add(
                new MeasurementOutput(outputParameters, "LACS", null, OutputParameterGroupIndex.None,
                    (int)MeasurementInputSelector.Linst,
                    1, 0,                              // No post processing
                    AnalysisType.BroadBand,
                    DetectorType.Slow,
                    EParameterType.Inst,
                    EParameterGroup.Lp,  // Need to set group for measurement parameters to keep special handling of meas parameters in HTModel working.
                    EDisplayType.BroadBandSlow,
                    "LACS", null, null, 1, measurementsSupported, TChannels.Ch1));

            // Index 2, the Impulse slot of the first triple, so Compute gives this output
            // linstInput[2].
            outputArray.Add(
                new MeasurementOutput(outputParameters, "LACI", null, OutputParameterGroupIndex.None,
                    (int)MeasurementInputSelector.Linst,
                    2, 0,                              // No post processing
                    AnalysisType.BroadBand,
                    DetectorType.Impulse,
                    EParameterType.Inst,
                    EParameterGroup.Lp,  // Need to set group for measurement parameters to keep special handling of meas parameters in HTModel working.
                    EDisplayType.BroadBandSlow,
                    "LACI", null, null, 1, measurementsSupported, TChannels.Ch1));

            // Index 3 starts the second Fast, Slow, Impulse triple of the Linst group.
            outputArray.Add(
                new MeasurementOutput(outputParameters, "LCZF", null, OutputParameterGroupIndex.None,
                    (int)MeasurementInputSelector.Linst,
                    3, 0,                              // No post processing
                    AnalysisType.BroadBand,
                    DetectorType.Fast,
                    EParameterType.Inst,
                    EParameterGroup.Lp,  // Need to set group for measurement parameters to keep special handling of meas parameters in HTModel working.
                    EDisplayType.BroadBandSlow,
                    "LCZF", null, null, 1, measurementsSupported, TChannels.Ch1));
            
            outputArray.Add(
                new MeasurementOutput(outputParameters, "LCZS", null, OutputParameterGroupIndex.None,
                    (int)MeasurementInputSelector.Linst,
                    4, 0,                              // No post processing
                    AnalysisType.BroadBand,
                    DetectorType.Slow,
                    EParameterType.Inst,
                    EParameterGroup.Lp,  // Need to set group for measurement parameters to keep special handling of meas parameters in HTModel working.
                    EDisplayType.BroadBandSlow,
                    "LCZS", null, null, 1, measurementsSupported, TChannels.Ch1));
                                                                                                             
            // Index 5, the last slot, means linstInput must be at least six elements long.
            outputArray.Add(
                new MeasurementOutput(outputParameters, "LCZI", null, OutputParameterGroupIndex.None,
                    (int)MeasurementInputSelector.Linst,
                    5, 0,                              // No post processing
                    AnalysisType.BroadBand,
                    DetectorType.Impulse,
                    EParameterType.Inst,
                    EParameterGroup.Lp,  // Need to set group for measurement parameters to keep special handling of meas parameters in HTModel working.
                    EDisplayType.BroadBandSlow,
                    "LCZI", null, null, 1, measurementsSupported, TChannels.Ch1));

            // Max-group
            outputArray.Add(
                new MeasurementOutput(outputParameters, "LACF(SPL)", null, OutputParameterGroupIndex.None,
                    (int)MeasurementInputSelector.Lspl,
                    0, 0,                              // No post processing
                    AnalysisType.BroadBand,
                    DetectorType.Fast,
                    EParameterType.max,
                    EParameterGroup.LSPL,  // Need to set group for measurement parameters to keep special handling of meas parameters in HTModel working.
                    EDisplayType.BroadBandSlow,
                    "LACF(SPL)", null, null, 1, measurementsSupported, TChannels.Ch1));

            // The LSPL entries carry EParameterType.max and read lsplInput instead of linstInput,
            // at the same six indices as the instantaneous entries above. LACS(SPL), for example,
            // receives lsplInput[1].
            outputArray.Add(
                new MeasurementOutput(outputParameters, "LACS(SPL)", null, OutputParameterGroupIndex.None,
                    (int)MeasurementInputSelector.Lspl,
                    1, 0,                              // No post processing
                    AnalysisType.BroadBand,
                    DetectorType.Slow,
                    EParameterType.max,
                    EParameterGroup.LSPL,  // Need to set group for measurement parameters to keep special handling of meas parameters in HTModel working.
                    EDisplayType.BroadBandSlow,
                    "LACS(SPL)", null, null, 1, measurementsSupported, TChannels.Ch1));

            // Index 2 of lsplInput, matching the Impulse detector in the first triple.
            outputArray.Add(
                new MeasurementOutput(outputParameters, "LACI(SPL)", null, OutputParameterGroupIndex.None,
                    (int)MeasurementInputSelector.Lspl,
                    2, 0,                              // No post processing
                    AnalysisType.BroadBand,
                    DetectorType.Impulse,
                    EParameterType.max,
                    EParameterGroup.LSPL,  // Need to set group for measurement parameters to keep special handling of meas parameters in HTModel working.
                    EDisplayType.BroadBandSlow,
                    "LACI(SPL)", null, null, 1, measurementsSupported, TChannels.Ch1));

            // Index 3 of lsplInput, the Fast slot of the second triple.
            outputArray.Add(
                new MeasurementOutput(outputParameters, "LCZF(SPL)", null, OutputParameterGroupIndex.None,
                    (int)MeasurementInputSelector.Lspl,
                    3, 0,                              // No post processing
                    AnalysisType.BroadBand,
                    DetectorType.Fast,
                    EParameterType.max,
                    EParameterGroup.LSPL,  // Need to set group for measurement parameters to keep special handling of meas parameters in HTModel working.
                    EDisplayType.BroadBandSlow,
                    "LCZF(SPL)", null, null, 1, measurementsSupported, TChannels.Ch1));

            outputArray.Add(
                new MeasurementOutput(outputParameters, "LCZS(SPL)", null, OutputParameterGroupIndex.None,
                    (int)MeasurementInputSelector.Lspl,
                    4, 0,                              // No post processing
                    AnalysisType.BroadBand,
                    DetectorType.Slow,
                    EParameterType.max,
                    EParameterGroup.LSPL,  // Need to set group for measurement parameters to keep special handling of meas parameters in HTModel working.
                    EDisplayType.BroadBandSlow,
                    "LCZS(SPL)", null, null, 1, measurementsSupported, TChannels.Ch1));

            // Last LSPL slot, index 5.
            outputArray.Add(
                new MeasurementOutput(outputParameters, "LCZI(SPL)", null, OutputParameterGroupIndex.None,
                    (int)MeasurementInputSelector.Lspl,
                    5, 0,                              // No post processing
                    AnalysisType.BroadBand,
                    DetectorType.Impulse,
                    EParameterType.max,
                    EParameterGroup.LSPL,  // Need to set group for measurement parameters to keep special handling of meas parameters in HTModel working.
                    EDisplayType.BroadBandSlow,
                    "LCZI(SPL)", null, null, 1, measurementsSupported, TChannels.Ch1));

            // Tm5-group
            outputArray.Add(
                new MeasurementOutput(outputParameters, "LAFTeq-Group", null, OutputParameterGroupIndex.Total,
                    (int)MeasurementInputSelector.LTeq,
                    0, 0,                              // No post processing
                    AnalysisType.BroadBand,
                    DetectorType.Fast,
                    EParameterType.Tm5,
                    EParameterGroup.Special,  // Need to set group for measurement parameters to keep special handling of meas parameters in HTModel working.
                    EDisplayType.BroadBandSlow,
                    "LAFTeq", null, null, 1, measurementsSupported, TChannels.Ch1));

            // Maxmax group
            outputArray.Add(
                new MeasurementOutput(outputParameters, "LACFmax-Group", null, OutputParameterGroupIndex.Total,
                    (int)MeasurementInputSelector.Lmax,
                    0, 0,                              // No post processing
                    AnalysisType.BroadBand,
                    DetectorType.Fast,
                    EParameterType.maxmax,
                    EParameterGroup.Lmax,  // Need to set group for measurement parameters to keep special handling of meas parameters in HTModel working.
                    EDisplayType.BroadBandSlow,
                    "LACFmax", null, null, 1, measurementsSupported, TChannels.Ch1));

            // The Lmax entries use EParameterType.maxmax and group index Total, like the LAFTeq
            // entry before them. From here on most entries use Total, while the instantaneous
            // Linst, LSPL, Lpeak1s and EnvInst entries use None.
            outputArray.Add(
                new MeasurementOutput(outputParameters, "LACSmax-Group", null, OutputParameterGroupIndex.Total,
                    (int)MeasurementInputSelector.Lmax,
                    1, 0,                              // No post processing
                    AnalysisType.BroadBand,
                    DetectorType.Slow,
                    EParameterType.maxmax,
                    EParameterGroup.Lmax,  // Need to set group for measurement parameters to keep special handling of meas parameters in HTModel working.
                    EDisplayType.BroadBandSlow,
                    "LACSmax", null, null, 1, measurementsSupported, TChannels.Ch1));

            // Index 2 reads lmaxInput[2], keeping the detector order of the Linst block.
            outputArray.Add(
                new MeasurementOutput(outputParameters, "LACImax-Group", null, OutputParameterGroupIndex.Total,
                    (int)MeasurementInputSelector.Lmax,
                    2, 0,                              // No post processing
                    AnalysisType.BroadBand,
                    DetectorType.Impulse,
                    EParameterType.maxmax,
                    EParameterGroup.Lmax,  // Need to set group for measurement parameters to keep special handling of meas parameters in HTModel working.
                    EDisplayType.BroadBandSlow,
                    "LACImax", null, null, 1, measurementsSupported, TChannels.Ch1));

            outputArray.Add(
                new MeasurementOutput(outputParameters, "LCZFmax-Group", null, OutputParameterGroupIndex.Total,
                    (int)MeasurementInputSelector.Lmax,
                    3, 0,                              // No post processing
                    AnalysisType.BroadBand,
                    DetectorType.Fast,
                    EParameterType.maxmax,
                    EParameterGroup.Lmax,  // Need to set group for measurement parameters to keep special handling of meas parameters in HTModel working.
                    EDisplayType.BroadBandSlow,
                    "LCZFmax", null, null, 1, measurementsSupported, TChannels.Ch1));

            // Index 4 reads lmaxInput[4], the Slow slot of the second triple.
            outputArray.Add(
                new MeasurementOutput(outputParameters, "LCZSmax-Group", null, OutputParameterGroupIndex.Total,
                    (int)MeasurementInputSelector.Lmax,
                    4, 0,                              // No post processing
                    AnalysisType.BroadBand,
                    DetectorType.Slow,
                    EParameterType.maxmax,
                    EParameterGroup.Lmax,  // Need to set group for measurement parameters to keep special handling of meas parameters in HTModel working.
                    EDisplayType.BroadBandSlow,
                    "LCZSmax", null, null, 1, measurementsSupported, TChannels.Ch1));

            outputArray.Add(
                new MeasurementOutput(outputParameters, "LCZImax-Group", null, OutputParameterGroupIndex.Total,
                    (int)MeasurementInputSelector.Lmax,
                    5, 0,                              // No post processing
                    AnalysisType.BroadBand,
                    DetectorType.Impulse,
                    EParameterType.maxmax,
                    EParameterGroup.Lmax,  // Need to set group for measurement parameters to keep special handling of meas parameters in HTModel working.
                    EDisplayType.BroadBandSlow,
                    "LCZImax", null, null, 1, measurementsSupported, TChannels.Ch1));

            // Minmin group
            outputArray.Add(
                new MeasurementOutput(outputParameters, "LACFmin-Group", null, OutputParameterGroupIndex.Total,
                    (int)MeasurementInputSelector.Lmin,
                    0, 0,                              // No post processing
                    AnalysisType.BroadBand,
                    DetectorType.Fast,
                    EParameterType.minmin,
                    EParameterGroup.Lmin,  // Need to set group for measurement parameters to keep special handling of meas parameters in HTModel working.
                    EDisplayType.BroadBandSlow,
                    "LACFmin", null, null, 1, measurementsSupported, TChannels.Ch1));

            // Mirrors the Lmax block, with EParameterType.minmin and values read from lminInput at
            // the same indices.
            outputArray.Add(
                new MeasurementOutput(outputParameters, "LACSmin-Group", null, OutputParameterGroupIndex.Total,
                    (int)MeasurementInputSelector.Lmin,
                    1, 0,                              // No post processing
                    AnalysisType.BroadBand,
                    DetectorType.Slow,
                    EParameterType.minmin,
                    EParameterGroup.Lmin,  // Need to set group for measurement parameters to keep special handling of meas parameters in HTModel working.
                    EDisplayType.BroadBandSlow,
                    "LACSmin", null, null, 1, measurementsSupported, TChannels.Ch1));

            outputArray.Add(
                new MeasurementOutput(outputParameters, "LACImin-Group", null, OutputParameterGroupIndex.Total,
                    (int)MeasurementInputSelector.Lmin,
                    2, 0,                              // No post processing
                    AnalysisType.BroadBand,
                    DetectorType.Impulse,
                    EParameterType.minmin,
                    EParameterGroup.Lmin,  // Need to set group for measurement parameters to keep special handling of meas parameters in HTModel working.
                    EDisplayType.BroadBandSlow,
                    "LACImin", null, null, 1, measurementsSupported, TChannels.Ch1));

            // Index 3 reads lminInput[3], the Fast slot of the second triple.
            outputArray.Add(
                new MeasurementOutput(outputParameters, "LCZFmin-Group", null, OutputParameterGroupIndex.Total,
                    (int)MeasurementInputSelector.Lmin,
                    3, 0,                              // No post processing
                    AnalysisType.BroadBand,
                    DetectorType.Fast,
                    EParameterType.minmin,
                    EParameterGroup.Lmin,  // Need to set group for measurement parameters to keep special handling of meas parameters in HTModel working.
                    EDisplayType.BroadBandSlow,
                    "LCZFmin", null, null, 1, measurementsSupported, TChannels.Ch1));

            outputArray.Add(
                new MeasurementOutput(outputParameters, "LCZSmin-Group", null, OutputParameterGroupIndex.Total,
                    (int)MeasurementInputSelector.Lmin,
                    4, 0,                              // No post processing
                    AnalysisType.BroadBand,
                    DetectorType.Slow,
                    EParameterType.minmin,
                    EParameterGroup.Lmin,  // Need to set group for measurement parameters to keep special handling of meas parameters in HTModel working.
                    EDisplayType.BroadBandSlow,
                    "LCZSmin", null, null, 1, measurementsSupported, TChannels.Ch1));

            // Index 5, the last Lmin slot.
            outputArray.Add(
                new MeasurementOutput(outputParameters, "LCZImin-Group", null, OutputParameterGroupIndex.Total,
                    (int)MeasurementInputSelector.Lmin,
                    5, 0,                              // No post processing
                    AnalysisType.BroadBand,
                    DetectorType.Impulse,
                    EParameterType.minmin,
                    EParameterGroup.Lmin,  // Need to set group for measurement parameters to keep special handling of meas parameters in HTModel working.
                    EDisplayType.BroadBandSlow,
                    "LCZImin", null, null, 1, measurementsSupported, TChannels.Ch1));

            // Peak group
            outputArray.Add(
                new MeasurementOutput(outputParameters, "LACZpeak-Group", null, OutputParameterGroupIndex.Total,
                    (int)MeasurementInputSelector.Lpeak,
                    0, 0,                              // No post processing
                    AnalysisType.BroadBand,
                    DetectorType.Peak,
                    EParameterType.pkmax,
                    EParameterGroup.Lpeak,  // Need to set group for measurement parameters to keep special handling of meas parameters in HTModel working.
                    EDisplayType.BroadBandSlow,
                    "LACZpeak", null, null, 1, measurementsSupported, TChannels.Ch1));

            // Carries a second name, TACZpeak-Result, in the slot that most entries leave null.
            // The occupational-health entries below (TWA, TWAv, EA, the dose and projection
            // entries and the three peak counters) do the same. This entry's selector makes
            // Compute set a DateTimeZone value rather than a level.
            outputArray.Add(
                new MeasurementOutput(outputParameters, "TACZpeak-Group", "TACZpeak-Result", OutputParameterGroupIndex.Total,
                    (int)MeasurementInputSelector.TimeOfMaxPeak,
                    0, 0,                              // No post processing
                    AnalysisType.BroadBand,
                    DetectorType.Peak,
                    EParameterType.pkmax,
                    EParameterGroup.Lpeak,  // Need to set group for measurement parameters to keep special handling of meas parameters in HTModel working.
                    EDisplayType.BroadBandSlow,
                    "TACZpeak", null, null, 1, measurementsSupported, TChannels.Ch1));

            // Uses group index None and EParameterType.pk, unlike the peak entries above, which
            // use Total and pkmax.
            outputArray.Add(
                new MeasurementOutput(outputParameters, "LACZpeak1s", null, OutputParameterGroupIndex.None,
                    (int)MeasurementInputSelector.Lpeak1s,
                    0, 0,                              // No post processing
                    AnalysisType.BroadBand,
                    DetectorType.Peak,
                    EParameterType.pk,
                    EParameterGroup.Lpeak,  // Need to set group for measurement parameters to keep special handling of meas parameters in HTModel working.
                    EDisplayType.BroadBandSlow,
                    "LACZpeak1s", null, null, 1, measurementsSupported, TChannels.Ch1));

            // Im group
            outputArray.Add(
                new MeasurementOutput(outputParameters, "LACIeq-Group", null, OutputParameterGroupIndex.Total,
                    (int)MeasurementInputSelector.LIeq,
                    0, 0,                              // No post processing
                    AnalysisType.BroadBand,
                    DetectorType.ILeq,
                    EParameterType.Im,
                    EParameterGroup.Special,  // Need to set group for measurement parameters to keep special handling of meas parameters in HTModel working.
                    EDisplayType.BroadBandSlow,
                    "LACIeq", null, null, 1, measurementsSupported, TChannels.Ch1));

            // lIeqInput needs two elements: index 0 for LACIeq and index 1 for LCZIeq. leqInput
            // and lEInput follow the same two-slot layout below.
            outputArray.Add(
                new MeasurementOutput(outputParameters, "LCZIeq-Group", null, OutputParameterGroupIndex.Total,
                    (int)MeasurementInputSelector.LIeq,
                    1, 0,                              // No post processing
                    AnalysisType.BroadBand,
                    DetectorType.ILeq,
                    EParameterType.Im,
                    EParameterGroup.Special,  // Need to set group for measurement parameters to keep special handling of meas parameters in HTModel working.
                    EDisplayType.BroadBandSlow,
                    "LCZIeq", null, null, 1, measurementsSupported, TChannels.Ch1));

            // Leq group
            outputArray.Add(
                new MeasurementOutput(outputParameters, "LACeq-Group", null, OutputParameterGroupIndex.Total,
                    (int)MeasurementInputSelector.Leq,
                    0, 0,                              // No post processing
                    AnalysisType.BroadBand,
                    DetectorType.Leq,
                    EParameterType.eq,
                    EParameterGroup.Leq,  // Need to set group for measurement parameters to keep special handling of meas parameters in HTModel working.
                    EDisplayType.BroadBandSlow,
                    "LACeq", null, null, 1, measurementsSupported, TChannels.Ch1));

            // Index 1 reads leqInput[1].
            outputArray.Add(
                new MeasurementOutput(outputParameters, "LCZeq-Group", null, OutputParameterGroupIndex.Total,
                    (int)MeasurementInputSelector.Leq,
                    1, 0,                              // No post processing
                    AnalysisType.BroadBand,
                    DetectorType.Leq,
                    EParameterType.eq,
                    EParameterGroup.Leq,  // Need to set group for measurement parameters to keep special handling of meas parameters in HTModel working.
                    EDisplayType.BroadBandSlow,
                    "LCZeq", null, null, 1, measurementsSupported, TChannels.Ch1));

            // Uses the LE selector, so Compute reads lEInput, even though its detector, type and
            // group match the Leq entries.
            outputArray.Add(
                new MeasurementOutput(outputParameters, "LACE-Group", null, OutputParameterGroupIndex.Total,
                    (int)MeasurementInputSelector.LE,
                    0, 0,                              // No post processing
                    AnalysisType.BroadBand,
                    DetectorType.Leq,
                    EParameterType.eq,
                    EParameterGroup.Leq,  // Need to set group for measurement parameters to keep special handling of meas parameters in HTModel working.
                    EDisplayType.BroadBandSlow,
                    "LACE", null, null, 1, measurementsSupported, TChannels.Ch1));

            // Index 1 of lEInput.
            outputArray.Add(
                new MeasurementOutput(outputParameters, "LCZE-Group", null, OutputParameterGroupIndex.Total,
                    (int)MeasurementInputSelector.LE,
                    1, 0,                              // No post processing
                    AnalysisType.BroadBand,
                    DetectorType.Leq,
                    EParameterType.eq,
                    EParameterGroup.Leq,  // Need to set group for measurement parameters to keep special handling of meas parameters in HTModel working.
                    EDisplayType.BroadBandSlow,
                    "LCZE", null, null, 1, measurementsSupported, TChannels.Ch1));


            // LA(I)eqxx-group

            outputArray.Add(
                new MeasurementOutput(outputParameters, "LAIeq-LAeq-Group", null, OutputParameterGroupIndex.Total,
                    (int)MeasurementInputSelector.LAIeq_LAeq,
                    0, 0,
                    AnalysisType.BroadBand,
                    DetectorType.Leq,
                    EParameterType.eq,
                    EParameterGroup.Special,  // Need to set group for measurement parameters to keep special handling of meas parameters in HTModel working.
                    EDisplayType.BroadBandSlow,
                    "LAIeq-LAeq", null, null, 1, measurementsSupported, TChannels.Ch1));
            
            // Grouped under EParameterGroup.Leq, while the other two difference entries use
            // Special. Each difference entry reads index 0 of its own array.
            outputArray.Add(
                new MeasurementOutput(outputParameters, "LCeq-LAeq-Group", null, OutputParameterGroupIndex.Total,
                    (int)MeasurementInputSelector.LCeq_LAeq,
                    0, 0,
                    AnalysisType.BroadBand,
                    DetectorType.Leq,
                    EParameterType.eq,
                    EParameterGroup.Leq,  // Need to set group for measurement parameters to keep special handling of meas parameters in HTModel working.
                    EDisplayType.BroadBandSlow,
                    "LCeq-LAeq", null, null, 1, measurementsSupported, TChannels.Ch1));

            outputArray.Add(
                new MeasurementOutput(outputParameters, "LAFTeq-LAeq-Group", null, OutputParameterGroupIndex.Total,
                    (int)MeasurementInputSelector.LTeq_LAeq,
                    0, 0,
                    AnalysisType.BroadBand,
                    DetectorType.Leq,
                    EParameterType.eq,
                    EParameterGroup.Special,  // Need to set group for measurement parameters to keep special handling of meas parameters in HTModel working.
                    EDisplayType.BroadBandSlow,
                    "LAFTeq-LAeq", null, null, 1, measurementsSupported, TChannels.Ch1));

            // Measurement group
            outputArray.Add(
                new MeasurementOutput(outputParameters, "OLpct-Group", null, OutputParameterGroupIndex.Total,
                    (int)MeasurementInputSelector.OLPct,
                    0, 0,                              // No post processing
                    AnalysisType.BroadBand,
                    DetectorType.None,
                    EParameterType.Other,
                    EParameterGroup.HouseKeeping,  // Need to set group for measurement parameters to keep special handling of meas parameters in HTModel working.
                    EDisplayType.BroadBandSlow,
                    "OLpct", null, null, 1, measurementsSupported, TChannels.Ch1));

            // The only entry with post-processing, PostProcessing.noLevelCountersPlusExtras. It is
            // also the only entry whose value Compute sets from a whole array rather than one
            // element.
            outputArray.Add(
                new MeasurementOutput(outputParameters, "LAN-Group", null, OutputParameterGroupIndex.Total,
                    (int)MeasurementInputSelector.Statistics,
                    0,
                    PostProcessing.noLevelCountersPlusExtras,
                    AnalysisType.BroadBand,
                    DetectorType.Fast,
                    EParameterType.N,
                    EParameterGroup.LN,
                    EDisplayType.BroadBandSlow,
                    "LAN", null, null, 1, measurementsSupported, TChannels.Ch1));            
            
            // Reads lavInput[0] through the Lav selector.
            outputArray.Add(
                new MeasurementOutput(outputParameters, "LAFSavQ-Group", null, OutputParameterGroupIndex.Total,
                    (int)MeasurementInputSelector.Lav,
                    0, 0,
                    AnalysisType.BroadBand,
                    DetectorType.Fast,EParameterType.lav,
                    EParameterGroup.OccHealthUS,
                    EDisplayType.BroadBandSlow,
                    "LAFSavQ", null, null, 1, measurementsSupported, TChannels.Ch1));

            // TWA and TWAv each read index 0 of their own arrays, tWAInput and tWAvInput.
            outputArray.Add(
                new MeasurementOutput(outputParameters, "TWA-Group", "TWA-Result", OutputParameterGroupIndex.Total,
                    (int)MeasurementInputSelector.TWA,
                    0, 0,
                    AnalysisType.BroadBand,
                    DetectorType.Slow,
                    EParameterType.twa,
                    EParameterGroup.OccHealthUS,
                    EDisplayType.BroadBandSlow,
                    "TWA", null, null, 1, measurementsSupported, TChannels.Ch1));

            outputArray.Add(
                new MeasurementOutput(outputParameters, "TWAv-Group", "TWAv-Result", OutputParameterGroupIndex.Total,
                    (int)MeasurementInputSelector.TWAv,
                    0, 0,
                    AnalysisType.BroadBand,
                    DetectorType.Slow,
                    EParameterType.twav,
                    EParameterGroup.OccHealthUS,
                    EDisplayType.BroadBandSlow,
                    "TWAv", null, null, 1, measurementsSupported, TChannels.Ch1));

            // The EA value is the only one taken from an array of doubles, so Compute sets it with
            // SetDouble.
            outputArray.Add(
                new MeasurementOutput(outputParameters, "EA-Group", "EA-Result", OutputParameterGroupIndex.Total,
                    (int)MeasurementInputSelector.EA,
                    0, 0,
                    AnalysisType.BroadBand,
                    DetectorType.Leq,
                    EParameterType.se,
                    EParameterGroup.OccHealthISOEU,
                    EDisplayType.BroadBandSlow,
                    "EA", null, null, 1, measurementsSupported, TChannels.Ch1));

            // DosePercentage indices 0 and 1 feed two entries: DoseA with a Leq detector and
            // DoseAFSQ with a Fast detector. dosePercentageInput therefore needs two elements.
            // pROJPercentageInput has the same two-slot layout for the two PROJ entries.
            outputArray.Add(
                new MeasurementOutput(outputParameters, "DoseA-Group", "DoseA-Result", OutputParameterGroupIndex.Total,
                    (int)MeasurementInputSelector.DosePercentage,
                    0, 0,
                    AnalysisType.BroadBand,
                    DetectorType.Leq,
                    EParameterType.dose,
                    EParameterGroup.OccHealthISOEU,
                    EDisplayType.BroadBandSlow,
                    "DoseA", null, null, 1, measurementsSupported, TChannels.Ch1));
            
            // Index 1 of the dose group, so DoseAFSQ receives dosePercentageInput[1].
            outputArray.Add(
                new MeasurementOutput(outputParameters, "DoseAFSQ-Group", "DoseAFSQ-Result", OutputParameterGroupIndex.Total,
                    (int)MeasurementInputSelector.DosePercentage,
                    1, 0,
                    AnalysisType.BroadBand,
                    DetectorType.Fast,
                    EParameterType.doseq,
                    EParameterGroup.OccHealthUS,
                    EDisplayType.BroadBandSlow,
                    "DoseAFSQ", null, null, 1, measurementsSupported, TChannels.Ch1));
    
            outputArray.Add(
                new MeasurementOutput(outputParameters, "PROJDoseA-Group", "PROJDoseA-Result", OutputParameterGroupIndex.Total,
                    (int)MeasurementInputSelector.PROJPercentage,
                    0, 0,
                    AnalysisType.BroadBand,
                    DetectorType.Leq,
                    EParameterType.proj,
                    EParameterGroup.OccHealthISOEU,
                    EDisplayType.BroadBandSlow,
                    "PROJDoseA", null, null, 1, measurementsSupported, TChannels.Ch1));

			// Index 1 of the PROJPercentage group, read from pROJPercentageInput[1].
			outputArray.Add(
                new MeasurementOutput(outputParameters, "PROJDoseAFSQ-Group", "PROJDoseAFSQ-Result", OutputParameterGroupIndex.Total,
                    (int)MeasurementInputSelector.PROJPercentage,
                    1, 0,
                    AnalysisType.BroadBand,
                    DetectorType.Fast,
                    EParameterType.projq,
                    EParameterGroup.OccHealthUS,
                    EDisplayType.BroadBandSlow,
                    "PROJDoseAFSQ", null, null, 1, measurementsSupported, TChannels.Ch1));
			
            // The three peak counter entries each use their own selector at index 0 and receive an
            // integer through SetInt32.
            outputArray.Add(
                new MeasurementOutput(outputParameters, "ACZPeaksLimit-Group", "ACZPeaksLimit-Result", OutputParameterGroupIndex.Total,
                    (int)MeasurementInputSelector.PeaksOver,
                    0, 0,
                    AnalysisType.BroadBand,
                    DetectorType.Peak,
                    EParameterType.pksover,
                    EParameterGroup.OccHealthISOEU,
                    EDisplayType.BroadBandSlow,
                    "ACZPeaksLimit", null, null, 1, measurementsSupported, TChannels.Ch1));

            outputArray.Add(
                new MeasurementOutput(outputParameters, "ACZPeaksUpper-Group", "ACZPeaksUpper-Result", OutputParameterGroupIndex.Total,
                    (int)MeasurementInputSelector.PeaksUpperLimit,
                    0, 0,
                    AnalysisType.BroadBand,
                    DetectorType.Peak,
                    EParameterType.pkupplim,
                    EParameterGroup.OccHealthISOEU,
                    EDisplayType.BroadBandSlow,
                    "ACZPeaksUpper", null, null, 1, measurementsSupported, TChannels.Ch1));

            outputArray.Add(
                new MeasurementOutput(outputParameters, "ACZPeaksLower-Group", "ACZPeaksLower-Result", OutputParameterGroupIndex.Total,
                    (int)MeasurementInputSelector.PeaksLowerLimit,
                    0, 0,
                    AnalysisType.BroadBand,
                    DetectorType.Peak,
                    EParameterType.pklowlim,
                    EParameterGroup.OccHealthISOEU,
                    EDisplayType.BroadBandSlow,
                    "ACZPeaksLower", null, null, 1, measurementsSupported, TChannels.Ch1));

            // The ten Weather entries use indices 0 to 9, matching the cases of Compute's Weather
            // switch: three wind direction values, three wind speed values, then the temperature,
            // humidity, pressure and rain gauge averages.
            outputArray.Add(
                new MeasurementOutput(outputParameters, "WindDirectionAverage-Group", null, OutputParameterGroupIndex.Total,
                    (int)MeasurementInputSelector.Weather,
                    0, 0,
                    AnalysisType.BroadBand,
                    DetectorType.None,
                    EParameterType.None,
                    EParameterGroup.EnvInst,
                    EDisplayType.BroadBandSlow,
                    "WindDirectionAverage", null, null, 1, measurementsSupported, TChannels.Ch1));

            outputArray.Add(
                new MeasurementOutput(outputParameters, "WindDirectionMin-Group", null, OutputParameterGroupIndex.Total,
                    (int)MeasurementInputSelector.Weather,
                    1, 0,
                    AnalysisType.BroadBand,
                    DetectorType.None,
                    EParameterType.None,
                    EParameterGroup.EnvInst,
                    EDisplayType.BroadBandSlow,
                    "WindDirectionMin", null, null, 1, measurementsSupported, TChannels.Ch1));

            outputArray.Add(
                new MeasurementOutput(outputParameters, "WindDirectionMax-Group", null, OutputParameterGroupIndex.Total,
                    (int)MeasurementInputSelector.Weather,
                    2, 0,
                    AnalysisType.BroadBand,
                    DetectorType.None,
                    EParameterType.None,
                    EParameterGroup.EnvInst,
                    EDisplayType.BroadBandSlow,
                    "WindDirectionMax", null, null, 1, measurementsSupported, TChannels.Ch1));

            // Index 3 is the first Weather value that Compute sets as a double.
            outputArray.Add(
                new MeasurementOutput(outputParameters, "WindSpeedAverage-Group", null, OutputParameterGroupIndex.Total,
                    (int)MeasurementInputSelector.Weather,
                    3, 0,
                    AnalysisType.BroadBand,
                    DetectorType.None,
                    EParameterType.None,
                    EParameterGroup.EnvInst,
                    EDisplayType.BroadBandSlow,
                    "WindSpeedAverage", null, null, 1, measurementsSupported, TChannels.Ch1));

            outputArray.Add(
                new MeasurementOutput(outputParameters, "WindSpeedMin-Group", null, OutputParameterGroupIndex.Total,
                    (int)MeasurementInputSelector.Weather,
                    4, 0,
                    AnalysisType.BroadBand,
                    DetectorType.None,
                    EParameterType.None,
                    EParameterGroup.EnvInst,
                    EDisplayType.BroadBandSlow,
                    "WindSpeedMin", null, null, 1, measurementsSupported, TChannels.Ch1));

            outputArray.Add(
                new MeasurementOutput(outputParameters, "WindSpeedMax-Group", null, OutputParameterGroupIndex.Total,
                    (int)MeasurementInputSelector.Weather,
                    5, 0,
                    AnalysisType.BroadBand,
                    DetectorType.None,
                    EParameterType.None,
                    EParameterGroup.EnvInst,
                    EDisplayType.BroadBandSlow,
                    "WindSpeedMax", null, null, 1, measurementsSupported, TChannels.Ch1));

            outputArray.Add(
                new MeasurementOutput(outputParameters, "TemperatureAverage-Group", null, OutputParameterGroupIndex.Total,
                    (int)MeasurementInputSelector.Weather,
                    6, 0,
                    AnalysisType.BroadBand,
                    DetectorType.None,
                    EParameterType.None,
                    EParameterGroup.EnvInst,
                    EDisplayType.BroadBandSlow,
                    "TemperatureAverage", null, null, 1, measurementsSupported, TChannels.Ch1));

            outputArray.Add(
                new MeasurementOutput(outputParameters, "HumidityAverage-Group", null, OutputParameterGroupIndex.Total,
                    (int)MeasurementInputSelector.Weather,
                    7, 0,
                    AnalysisType.BroadBand,
                    DetectorType.None,
                    EParameterType.None,
                    EParameterGroup.EnvInst,
                    EDisplayType.BroadBandSlow,
                    "HumidityAverage", null, null, 1, measurementsSupported, TChannels.Ch1));

            outputArray.Add(
                new MeasurementOutput(outputParameters, "PressureAverage-Group", null, OutputParameterGroupIndex.Total,
                    (int)MeasurementInputSelector.Weather,
                    8, 0,
                    AnalysisType.BroadBand,
                    DetectorType.None,
                    EParameterType.None,
                    EParameterGroup.EnvInst,
                    EDisplayType.BroadBandSlow,
                    "PressureAverage", null, null, 1, measurementsSupported, TChannels.Ch1));

            // Index 9, the last case of the Weather switch.
            outputArray.Add(
                new MeasurementOutput(outputParameters, "RainGaugeAverage-Group", null, OutputParameterGroupIndex.Total,
                    (int)MeasurementInputSelector.Weather,
                    9, 0,
                    AnalysisType.BroadBand,
                    DetectorType.None,
                    EParameterType.None,
                    EParameterGroup.EnvInst,
                    EDisplayType.BroadBandSlow,
                    "RainGaugeAverage", null, null, 1, measurementsSupported, TChannels.Ch1));
            
            // The four live environment entries use group index None and indices 0 to 3. Compute
            // maps these to wind direction, wind speed, latitude and longitude.
            outputArray.Add(
                new MeasurementOutput(outputParameters, "WindDirectionInst", null, OutputParameterGroupIndex.None,
                    (int)MeasurementInputSelector.EnvInst,
                    0, 0,
                    AnalysisType.BroadBand,
                    DetectorType.None,
                    EParameterType.None,
                    EParameterGroup.EnvInst,
                    EDisplayType.BroadBandSlow,
                    "WindDirectionInst", null, null, 1, measurementsSupported, TChannels.Ch1));

            outputArray.Add(
                new MeasurementOutput(outputParameters, "WindSpeedInst", null, OutputParameterGroupIndex.None,
                    (int)MeasurementInputSelector.EnvInst,
                    1, 0,
                    AnalysisType.BroadBand,
                    DetectorType.None,
                    EParameterType.None,
                    EParameterGroup.EnvInst,
                    EDisplayType.BroadBandSlow,
                    "WindSpeedInst", null, null, 1, measurementsSupported, TChannels.Ch1));

            // Index 2 sends gpsDataInputs.latitudeInst to this output as a string.
            outputArray.Add(
                new MeasurementOutput(outputParameters, "GPSLatitudeInst", null, OutputParameterGroupIndex.None,
                    (int)MeasurementInputSelector.EnvInst,
                    2, 0,
                    AnalysisType.BroadBand,
                    DetectorType.None,
                    EParameterType.None,
                    EParameterGroup.EnvInst,
                    EDisplayType.BroadBandSlow,
                    "GPSLatitudeInst", null, null, 1, measurementsSupported, TChannels.Ch1));

            outputArray.Add(
                new MeasurementOutput(outputParameters, "GPSLongitudeInst", null, OutputParameterGroupIndex.None,
                    (int)MeasurementInputSelector.EnvInst,
                    3, 0,
                    AnalysisType.BroadBand,
                    DetectorType.None,
                    EParameterType.None,
                    EParameterGroup.EnvInst,
                    EDisplayType.BroadBandSlow,
                    "GPSLongitudeInst", null, null, 1, measurementsSupported, TChannels.Ch1));

            // Reads index 0 of lAeqdTInput, and the next entry reads index 0 of maxLAeqdTInput.
            outputArray.Add(
                new MeasurementOutput(outputParameters, "LAeqdT-Group", null, OutputParameterGroupIndex.Total,
                    (int)MeasurementInputSelector.LAeqdT,
                    0, 0,
                    AnalysisType.BroadBand,
                    DetectorType.Leq,
                    EParameterType.eq,
                    EParameterGroup.Leq, // Need to set group for measurement parameters to keep special handling of meas parameters in HTModel working.
                    EDisplayType.BroadBandSlow,
                    "LAeqdT", null, null, 1, measurementsSupported, TChannels.Ch1));

            outputArray.Add(
                new MeasurementOutput(outputParameters, "MaxLAeqdT-Group", null, OutputParameterGroupIndex.Total,
                    (int)MeasurementInputSelector.MaxLAeqdT,
                    0, 0,
                    AnalysisType.BroadBand,
                    DetectorType.Leq,
                    EParameterType.eq,
                    EParameterGroup.Leq, // Need to set group for measurement parameters to keep special handling of meas parameters in HTModel working.
                    EDisplayType.BroadBandSlow,
                    "MaxLAeqdT", null, null, 1, measurementsSupported, TChannels.Ch1));

            return outputArray;
        }

        /// <summary>
        /// Returns the remaining time staged by Compute, read under
        /// criticalSectionupdateParameters, which is the lock CommandHandler holds around a Compute
        /// call. The value is -1 until the first Compute that has timeRemainingInput set.
        /// </summary>
        public override int TimeRemaining
        {
            get
            {
                try
                {
                    this.criticalSectionupdateParameters.Enter();                    
                    return this.timeRemaining;
                }
                finally
                {
                    this.criticalSectionupdateParameters.Leave();
                }
            }
        }

        /// <summary>
        /// Constructor of SLMSlowDisplayBuffer.
        /// </summary>
        /// <param name="model">The model this measurement belongs to.</param>
        public SLMSlowDisplayBuffer(IMeasurementMachine measurementMachine, ITemplateModelSupport model,
                                      FrontendBase frontend, IParameterCollection outputParameters, IBasicEnvTemplateModel templateModel)
            : base(measurementMachine, model, "SLMSlowDisplayBuffer")
        {
            this.frontend = frontend;
            this.templateModel = templateModel;

            // Both time holders start as fresh objects, with start built from stop. Their DateTime
            // is replaced on the first Compute after Start and cleared to DateTime.MinValue by
            // ResetParameters.
            stopDateTimeZone = new DateTimeZone();
            startDateTimeZone = new DateTimeZone(stopDateTimeZone);
            IParameterArray parameterArray = null;

            // Time parameters return undefined before measurement has run!
            object o = outputParameters["ElapsedTime-Group"];
            // The group entry is expected to be an IParameterArray, and only its element 0 is
            // kept. If the entry is of another type, the as-cast yields null and indexing it
            // throws NullReferenceException, so the constructor fails. The same pattern repeats
            // for the start, stop and overload groups below.
            parameterArray = o as IParameterArray;
            this.elapsedTimeParameter = parameterArray[0];
            this.elapsedTimeParameter.Undefined = true;

            parameterArray = null;
            o = outputParameters["StartDateTime-Group"];
            parameterArray = o as IParameterArray;
            this.startDateTimeParameter = parameterArray[0];
            this.startDateTimeParameter.Undefined = true;

            parameterArray = null;
            o = outputParameters["StopDateTime-Group"];
            parameterArray = o as IParameterArray;
            this.stopDateTimeParameter = parameterArray[0];
            this.stopDateTimeParameter.Undefined = true;

            // The persistent overload parameter is the only group parameter that also gets an
            // UndefinedValue of false, like the momentary overload parameter after it.
            o = outputParameters["PersistentOverload-Group"];
            parameterArray = o as IParameterArray;
            this.persistentOverloadParameter = parameterArray[0];
            this.persistentOverloadParameter.Undefined = true;
            this.persistentOverloadParameter.UndefinedValue = false;

            // MomentaryOverload is looked up by name and used as returned, not unwrapped from a
            // group array.
            this.momentaryOverloadParameter = outputParameters["MomentaryOverload"];
            this.momentaryOverloadParameter.Undefined = true;
            this.momentaryOverloadParameter.UndefinedValue = false;

            // Calibration state more or less just a copy from system parameters.
            this.calibrationStateParameter = model.SystemParameters["CalibrationState"];
            // Taken from model.SystemParameters, not from outputParameters. It is set to Stopped
            // and marked defined immediately, so it shows a value before any Compute has run.
            this.calibrationStateParameter.SetValue(CalibrationState.Stopped);
            this.calibrationStateParameter.Undefined = false;

            // Sound buffer start time
            this.soundBufferStartTimeParameter = outputParameters["SoundBufferStartTime"];
            this.soundBufferStartTimeParameter.Undefined = true;

            // Compute, UpdateParameters and ElapsedTime all enter this lock, so it must exist
            // before any of them runs.
            this.criticalSectionElapsedTime = new CriticalSection();
            // -1 stands for no remaining time received yet, and TimeRemaining reports -1 until
            // Compute replaces it.
            this.timeRemaining = -1;

            // Looked up in model.OutputParameters rather than in the outputParameters argument.
            // The Reset command and UpdateParameters set it to true.
            o = model.OutputParameters["UpdateFinished-Group"];
            parameterArray = o as IParameterArray;
            this.updateFinished = parameterArray[0];
        }

        /// <summary>
        /// Handle commands.
        /// </summary>
        /// <param name="command">Command</param>
        /// <param name="data">Additional required data</param>
        override public void CommandHandler(CommandType command, object data)
        {
            try
            {
                // Every command runs inside criticalSectionupdateParameters, the lock that
                // UpdateParameters and TimeRemaining also take, so a Compute started here and a
                // parameter update never interleave. The finally block releases the lock even when
                // the default case throws.
                this.criticalSectionupdateParameters.Enter();
                switch (command)
                {
                    // Start sets executeStart so that the next Compute takes a fresh start time
                    // from the frontend. Continue only sets running, so a continued run keeps its
                    // earlier start time.
                    case CommandType.Start:
                        {
                            this.executeStart = true;
                            this.running = true;
                        }
                        break;

                    case CommandType.Continue:
                        {
                            this.running = true;
                        }
                        break;

                    // Stop changes only running. All staged values and parameters keep their
                    // current contents.
                    case CommandType.Stop:
                        {
                            this.running = false;
                        }
                        break;

                    // Reset stops the run and copies the averager's current elapsed time when the
                    // averager is connected. Unless updates are suspended, it then resets the
                    // parameters and raises updateFinished.
                    case CommandType.Reset:
                        {
                            this.running = false;
                            if( this.elapsedTimeInput != null)
                            {
                                this.elapsedTime = this.elapsedTimeInput[0];
                            }
                            // If measurement has run for short time then updating parameters is desactivated and
                            // EventWaitHandles are not reset in Compute() method. Therefore a WaitAny-operation in
                            // Helpers can block any succeeding updates if updating is also reactivated. This behaviour
                            // is prevented by resetting the NTF event if SuspendUpdate is true.
                            if (this.SuspendUpdate)
                            {
                                break;
                            }

                            // ResetParameters checks SuspendUpdate itself as well. The earlier
                            // break also keeps updateFinished from being raised while updates are
                            // suspended.
                            this.ResetParameters();
                            // Raised directly here, as UpdateParameters does in its finally block
                            // when freeze mode is off.
                            this.updateFinished.Value = true;
                        }
                        break;

                    case CommandType.AxisDescriptor:
                        {
                            // data must be an AxisDescriptor, or the cast throws
                            // InvalidCastException. A clone of it is stored, and
                            // ForceAxisDescriptorUpdate is then called.
                            this.axisDescriptor = (AxisDescriptor)((AxisDescriptor)data).Clone();
                            this.ForceAxisDescriptorUpdate();
                        }
                        break;

                    case CommandType.Compute:
                        {
                            // data must be a boxed FrontendBase.Timers value for this cast. Only
                            // Timer3 runs Compute, so compute commands for other timers do nothing
                            // in this buffer.
                            if ((FrontendBase.Timers)data == FrontendBase.Timers.Timer3)
                            {
                                this.Compute();
                            }
                        }
                        break;

                    // These commands are accepted and ignored so that they do not reach the
                    // default case.
                    case CommandType.None:
                    case CommandType.BackErase:
                    case CommandType.ResetLogging: case CommandType.ResetPeriodReport: case CommandType.ResetTotalPeriod: case CommandType.ResetTotalPeriodEarlyWarning:
                        {
                        }
                        break;

                    default:
                        // Any other command throws ArgumentOutOfRangeException with the command in
                        // its message, after which the finally block releases the lock.
                        throw new ArgumentOutOfRangeException("SLMSlowDisplayBuffer: Unknown command:" + command);
                }
            }
            finally
            {
                this.criticalSectionupdateParameters.Leave();
            }
        }

        /// <summary>
        /// Fills each measurement output with its current value and stages overload, times,
        /// remaining time and calibration state in fields for UpdateParameters, then calls
        /// OnNewData. When reached through CommandHandler it runs with
        /// criticalSectionupdateParameters held. A direct call does not take that lock.
        /// </summary>
        public void Compute()
        {
            // updateDoneEvent stays reset from this point until UpdateParameters sets it in its
            // finally block.
            this.updateDoneEvent.Reset();
            
            // Handles a pending Start. The start time is copied from the frontend and the stop
            // time is set equal to it, before measurementTimeInput extends the stop time further
            // down.
            if (this.executeStart)
            {
                this.startDateTimeZone = new DateTimeZone(this.frontend.startDateTime);
                this.stopDateTimeZone = new DateTimeZone(this.startDateTimeZone);
                this.executeStart = false;
            }
            
            int noOfOutputs = this.measurementOutputs.Length;

            // Element 0 of each overload array becomes the staged flag. A null array keeps the
            // flag from the previous call.
            if(this.latchedOverloadInput != null)
            {
                this.persistentOverload = this.latchedOverloadInput[0];
            }
            if(this.overloadInput != null)
            {
                this.momentaryOverload = this.overloadInput[0];
            }

            // For each output, the switch reads element o.Signal of the array chosen by
            // o.SignalGroup. A selector with no case here, such as Overload, gives the output
            // nothing in this switch.
            for (int i = 0; i < noOfOutputs; i++)
            {
                MeasurementOutput o = this.measurementOutputs[i];
                
                switch ((MeasurementInputSelector)o.SignalGroup)
                {
                    case MeasurementInputSelector.Lspl:
                        // Example: the LACS(SPL) entry has index 1, so it receives lsplInput[1].
                        o.SetDB100(this.lsplInput[o.Signal]);
                        break;

                    case MeasurementInputSelector.LTeq:
                        o.SetDB100(this.lTeqInput[o.Signal]);
                        break;

                    case MeasurementInputSelector.Lmax:
                        o.SetDB100(this.lmaxInput[o.Signal]);
                        break;

                    case MeasurementInputSelector.Lmin:
                        o.SetDB100(this.lminInput[o.Signal]);
                        break;

                    case MeasurementInputSelector.Lpeak:
                        o.SetDB100(this.lpeakInput[o.Signal]);
                        break;

                    case MeasurementInputSelector.Lpeak1s:
                        o.SetDB100(this.lpeak1sInput[o.Signal]);
                        break;

                    case MeasurementInputSelector.LIeq:
                        o.SetDB100(this.lIeqInput[o.Signal]);
                        break;

                    case MeasurementInputSelector.Leq:
                        o.SetDB100(this.leqInput[o.Signal]);
                        break;

                    case MeasurementInputSelector.LE:
                        o.SetDB100(this.lEInput[o.Signal]);
                        break;

                    case MeasurementInputSelector.OLPct:
                        o.SetDB100(this.oLPctInput[o.Signal]);
                        break;

                    case MeasurementInputSelector.Statistics:
                        // Passes the whole statistics array together with o.Count instead of a
                        // single element.
                        o.SetInt32(this.statisticsInput, o.Count);
                        break;

                    case MeasurementInputSelector.Linst:
                        o.SetDB100(this.linstInput[o.Signal]);
                        break;

                    case MeasurementInputSelector.LAIeq_LAeq:
                        o.SetDB100(this.lAIeq_LAeqInput[o.Signal]);
                        break;

                    case MeasurementInputSelector.LCeq_LAeq:
                        o.SetDB100(this.lCeq_LAeqInput[o.Signal]);
                        break;
                        
                    case MeasurementInputSelector.LTeq_LAeq:
                        o.SetDB100(this.lTeq_LAeqInput[o.Signal]);
                        break;
                    
                    case MeasurementInputSelector.Lav:
                        o.SetDB100(this.lavInput[o.Signal]);
                        break;

                    case MeasurementInputSelector.TWA:
                        o.SetDB100(this.tWAInput[o.Signal]);
                        break;

                    case MeasurementInputSelector.TWAv:
                        o.SetDB100(this.tWAvInput[o.Signal]);
                        break;

                    case MeasurementInputSelector.Lepd:
                        o.SetDB100(this.lepdInput[o.Signal]);
                        break;

                    case MeasurementInputSelector.Lepv:
                        o.SetDB100(this.lepvInput[o.Signal]);
                        break;

                    case MeasurementInputSelector.EA:
                        // EA is read from a double array and set with SetDouble, unlike the level
                        // groups.
                        o.SetDouble(this.eAInput[o.Signal]);
                        break;

                    case MeasurementInputSelector.DosePercentage:
                        // The integer groups go through SetInt32 one element at a time. The
                        // DoseAFSQ entry, for example, has index 1 and gets
                        // dosePercentageInput[1].
                        o.SetInt32(this.dosePercentageInput[o.Signal]);
                        break;

                    case MeasurementInputSelector.PROJPercentage:
                        o.SetInt32(this.pROJPercentageInput[o.Signal]);
                        break;

                    case MeasurementInputSelector.PeaksOver:
                        o.SetInt32(this.peaksOverInput[o.Signal]);
                        break;

                    case MeasurementInputSelector.PeaksUpperLimit:
                        o.SetInt32(this.peaksUpperLimitInput[o.Signal]);
                        break;

                    case MeasurementInputSelector.PeaksLowerLimit:
                        o.SetInt32(this.peaksLowerLimitInput[o.Signal]);
                        break;

                    case MeasurementInputSelector.TimeOfMaxPeak:
                        // Always element 0, whatever o.Signal is.
                        o.SetDateTimeZoneValue(this.timeOfMaxPeakInput[0]);
                        break;

                    case MeasurementInputSelector.Weather:
                        // Indices 0 to 2 are wind direction values set through SetInt16. Indices 3
                        // to 9 are set through SetDouble. An index outside 0 to 9 matches no case
                        // and leaves the output unchanged.
                        switch (o.Signal)
                        {
                            case 0:
                                o.SetInt16(this.weatherAveragerInputs.windDirectionAverage);
                                break;

                            case 1:
                                o.SetInt16(this.weatherAveragerInputs.windDirectionMin);
                                break;

                            case 2:
                                o.SetInt16(this.weatherAveragerInputs.windDirectionMax);
                                break;

                            case 3:
                                o.SetDouble(this.weatherAveragerInputs.windSpeedAverage);
                                break;

                            case 4:
                                o.SetDouble(this.weatherAveragerInputs.windSpeedMin);
                                break;

                            case 5:
                                o.SetDouble(this.weatherAveragerInputs.windSpeedMax);
                                break;

                            case 6:
                                o.SetDouble(this.weatherAveragerInputs.temperatureAverage);
                                break;

                            case 7:
                                o.SetDouble(this.weatherAveragerInputs.humidityAverage);
                                break;

                            case 8:
                                o.SetDouble(this.weatherAveragerInputs.pressureAverage);
                                break;

                            case 9:
                                o.SetDouble(this.weatherAveragerInputs.rainGaugeAverage);
                                break;
                        }
                        break;

                    case MeasurementInputSelector.EnvInst:
                        // Indices 0 and 1 come from weatherAveragerInputs, and indices 2 and 3
                        // come from gpsDataInputs as strings. Any other index does nothing.
                        switch (o.Signal)
                        {
                            case 0: o.SetInt16(this.weatherAveragerInputs.windDirectionInst); break;
                            case 1: o.SetDouble(this.weatherAveragerInputs.windSpeedInst); break;
                            case 2: o.SetString(this.gpsDataInputs.latitudeInst); break;
                            case 3: o.SetString(this.gpsDataInputs.longitudeInst); break;
                        }
                        break;

                        // The two LAeqdT groups read o.Signal like the level groups above.
                        case MeasurementInputSelector.LAeqdT:
                            o.SetDB100(this.lAeqdTInput[o.Signal]);
                            break;
                        case MeasurementInputSelector.MaxLAeqdT:
                            o.SetDB100(this.maxLAeqdTInput[o.Signal]);
                            break;
                }

                // Selectors from noOfMeasurementInputSelectors on belong to a derived buffer,
                // which computes them in its Compute(o) override.
                if (o.SignalGroup >= (int)MeasurementInputSelector.noOfMeasurementInputSelectors)
                    Compute(o);
            }
                        
            // The stop time and elapsed time are updated together inside
            // criticalSectionElapsedTime. The stop time is rebuilt from the start time on each
            // call rather than added to, so repeated calls do not accumulate. With start 10:00:00
            // and measurementTimeInput[0] = 90000, stop becomes 10:01:30 on every call until the
            // measurement time changes.
            this.criticalSectionElapsedTime.Enter();
            if(this.measurementTimeInput != null)
            {
                this.stopDateTimeZone.DateTime = this.startDateTimeZone.DateTime;
                this.stopDateTimeZone.DateTime = this.stopDateTimeZone.DateTime.AddMilliseconds(this.measurementTimeInput[0]);
            }
            if (this.elapsedTimeInput != null)
            {
                this.elapsedTime = this.elapsedTimeInput[0];
            }
            this.criticalSectionElapsedTime.Leave();
            // timeRemaining is written outside criticalSectionElapsedTime. The TimeRemaining
            // getter relies on the update lock that CommandHandler holds instead.
            if (timeRemainingInput != null)
            {
                this.timeRemaining = this.timeRemainingInput[0];          
            }
            if (this.calibrationStateInput != null)
            {
                // Received value already stored in parameter.
                this.calibrationState = (CalibrationState)this.calibrationStateInput[0];
            }

            // Called last, once all outputs and staged fields hold this round's values.
            this.OnNewData();
        }

        /// <summary>
        /// Returns the parameters to their undefined state after a reset. The base values are reset
        /// first, then overload, start and stop time, sound buffer start time and elapsed time. The
        /// stored times become DateTime.MinValue, so UpdateParameters keeps those parameters
        /// undefined until new times arrive. Does nothing while SuspendUpdate is set.
        /// </summary>
        protected internal override void ResetParameters()
        {
            if (this.SuspendUpdate)
            {
                return;
            }
            base.ResetParameters();

            this.momentaryOverloadParameter.Undefined = true;
            this.persistentOverloadParameter.Undefined = true;

            this.stopDateTimeParameter.Undefined = true;
            // DateTime.MinValue is the value UpdateParameters tests to choose between leaving the
            // parameter undefined and publishing a time.
            this.stopDateTimeZone.DateTime = DateTime.MinValue;
            
            this.startDateTimeParameter.Undefined = true;
            this.startDateTimeZone.DateTime = DateTime.MinValue;

            this.soundBufferStartTimeParameter.Undefined = true;
            if (this.soundBufferStartInput != null)
            {
                // This writes into element 0 of the array supplied through SoundBufferStartInput
                // itself, so every holder of that array sees the cleared time.
                this.soundBufferStartInput[0].DateTime = DateTime.MinValue;
            }

            // UndefinedValue is set to TimeSpan.Zero before the parameter is marked undefined.
            this.elapsedTimeParameter.UndefinedValue = TimeSpan.Zero;
            this.elapsedTimeParameter.Undefined = true;
        }

        /// <summary>
        /// Publishes the fields staged by Compute to their parameters under
        /// criticalSectionupdateParameters, after base.UpdateParameters. Its finally block releases
        /// the lock, raises updateFinished unless freezeMode is on, and sets updateDoneEvent. A
        /// waiter is therefore released even if one of the writes throws.
        /// </summary>
        protected internal override void UpdateParameters()
        {
            try
            {
                this.criticalSectionupdateParameters.Enter();
                base.UpdateParameters();

                // Write measurement output parameters with actual values.
                // Write also messages from the Measurement Machine.
                if (this.userInterfaceLock)
                {
                    // The setup parameter is written and the flag is cleared, so each request sets
                    // UserInterfaceLock once.
                    this.model.SetupParameters["UserInterfaceLock"].Value = true;
                    this.userInterfaceLock = false;
                }

                this.momentaryOverloadParameter.SetValue(this.momentaryOverload);
                this.persistentOverloadParameter.SetValue(this.persistentOverload);

                TimeSpan time;

                // A start or stop time still at DateTime.MinValue makes the parameter undefined.
                // Otherwise three values are written to one parameter: the date and time, the time
                // zone index as its Int32 value and the daylight saving flag as its Boolean value.
                if (this.stopDateTimeZone.DateTime.Equals(DateTime.MinValue))
                {
                    this.stopDateTimeParameter.Undefined = true;
                }
                else
                {
                    this.stopDateTimeParameter.ValueDateTime = this.stopDateTimeZone.DateTime;
                    this.stopDateTimeParameter.ValueInt32 = this.stopDateTimeZone.TimeZone.Index;
                    this.stopDateTimeParameter.ValueBoolean = this.stopDateTimeZone.UseDaylightSaving;
                }
                if (this.startDateTimeZone.DateTime.Equals(DateTime.MinValue))
                {
                    this.startDateTimeParameter.Undefined = true;
                }
                else
                {
                    this.startDateTimeParameter.ValueDateTime = this.startDateTimeZone.DateTime;
                    this.startDateTimeParameter.ValueInt32 = this.startDateTimeZone.TimeZone.Index;
                    this.startDateTimeParameter.ValueBoolean = this.startDateTimeZone.UseDaylightSaving;
                }

                // Skipped entirely when no sound buffer array has been set, which leaves the
                // parameter as the constructor or ResetParameters left it.
                if (this.soundBufferStartInput != null)
                {
                    if (this.soundBufferStartInput[0].DateTime == DateTime.MinValue)
                    {
                        this.soundBufferStartTimeParameter.Undefined = true;
                    }
                    else
                    {
                        this.soundBufferStartTimeParameter.ValueDateTime = this.soundBufferStartInput[0].DateTime;
                        this.soundBufferStartTimeParameter.ValueInt32 = this.soundBufferStartInput[0].TimeZone.Index;
                        this.soundBufferStartTimeParameter.ValueBoolean = this.soundBufferStartInput[0].UseDaylightSaving;
                    }
                }

                // Only the read of elapsedTime happens under the elapsed time lock; the TimeSpan
                // is built from the copy. A TimeSpan tick is 100 ns, so milliseconds times 10000
                // gives ticks. For example, 90000 ms becomes 900,000,000 ticks, a TimeSpan of 90
                // seconds.
                this.criticalSectionElapsedTime.Enter();
                time = new TimeSpan(this.elapsedTime * 10000);
                this.criticalSectionElapsedTime.Leave();

                this.elapsedTimeParameter.ValueTimeSpan = time;
                // Written on every update, whether or not a calibration input has arrived since
                // the last one.
                this.calibrationStateParameter.SetValue(this.calibrationState);
            }
            finally
            {
                // Signal to slow measurement that parameters are published
                // so it can continue with NTF handling of this method.
                this.criticalSectionupdateParameters.Leave();
                // Stop updating SLM side if in freeze mode.
                // This parameter does not any longer need any functionality used in other
                // slow display bufers. It is only used in NTF handling when freeze mode is supported i.e. in SLM.
                if (!freezeMode)
                {
                    this.updateFinished.Value = true;
                }
                // Set after the update lock has been released and after updateFinished, ending the
                // wait that Compute started by resetting this event.
                this.updateDoneEvent.Set();
            }
        }

        /// <summary>
        /// Get the elapsed time value, protected by a local monitor
        /// </summary>
        /// <returns>The elapsed time in milliseconds</returns>
        public override long ElapsedTime
        {
            // Reads elapsedTime under criticalSectionElapsedTime, the lock Compute and
            // UpdateParameters use when they touch it. It does not take the update lock, so it can
            // return while an update is in progress.
            get
            {
                try
                {
                    this.criticalSectionElapsedTime.Enter();
                    return this.elapsedTime;
                }
                finally
                {
                    this.criticalSectionElapsedTime.Leave();
                }
            }
        }

    }
}
