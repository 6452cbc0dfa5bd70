/*
 * Derives secondary results from a measurement model's output parameters by reacting to their
 * change events. The constructor subscribes handlers to AfterChange on named outputs. Each handler
 * looks its inputs up in model.OutputParameters by name, copies the frequency-axis descriptor to
 * its outputs, and on a value or undefined change writes a result spectrum plus a parallel int
 * status array. When inputs are missing or mismatched it marks both outputs undefined instead.
 * Results chain: the room-average copies feed the L1–L2 and L2–B2 difference handlers, while the
 * S1..S10 levels, the two Leq channels and the two relation spectra feed their own differences and
 * the Dtr average. CheckFor6dBRule and CheckStandardDeviation only set flags in a caller's status
 * array, and Dispose detaches the handlers again.
 */
using System;
using System.Collections;
using PRIROLOR.Platform.Data;
using PRIROLOR.Platform.Utility;
using PRIROLOR.BasicEnv.Application;
using PRIROLOR.BasicEnv.Calculations;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{

    /// <summary>
    /// Holds no results of its own: every computed value is written back into the model's output
    /// parameters, so the object only needs to live while its subscriptions should stay active, and
    /// it must be disposed to detach them.
    /// </summary>
    public class BAPostProcessing : IDisposable
    {
        /// <summary>
        /// Set once by Dispose(bool) so that repeated Dispose calls and the finalizer do nothing
        /// after the first run.
        /// </summary>
        protected bool disposed = false;
        /// <summary>
        /// Source of every input and output parameter looked up by name in the handlers, and of the
        /// setup switches that steer background correction and the checks.
        /// </summary>
        ITemplateModelSupport model;
        /// <summary>
        /// Always cast to MeasurementMachineBA before use, so the instance passed in must be of
        /// that type or the handlers throw InvalidCastException.
        /// </summary>
        IMeasurementMachine measurementMachine;
        /// <summary>
        /// Filled in the constructor with one averager per supported function and handed out
        /// through RoomAverage; nothing else in this class reads it.
        /// </summary>
        Hashtable roomAverage;
        /// <summary>
        /// Six rows by eighteen columns; CheckStandardDeviation picks the row from a room-volume
        /// band and the column from the axis value minus 20. Each entry is tripled before being
        /// compared.
        /// </summary>
        short[][] theoreticalStandardDeviations = new short[][] { new short[] { 392, 370, 336, 295, 247, 198, 150, 114, 84, 76, 72, 64, 57, 54, 55, 49, 47, 43 },
                                              new short[] { 379, 352, 312, 266, 218, 170, 127,  95, 85, 73, 66, 59, 55, 52, 49, 44, 42, 41 },
                                              new short[] { 350, 313, 264, 215, 170, 128,  94,  88, 77, 67, 60, 56, 50, 47, 44, 41, 39, 38 },
                                              new short[] { 324, 280, 227, 181, 139, 103,  92,  81, 70, 63, 57, 53, 47, 44, 43, 41, 37, 35 },
                                              new short[] { 278, 230, 178, 137, 119, 101,  88,  77, 66, 58, 53, 49, 45, 42, 41, 39, 37, 38 },
                                              new short[] { 212, 182, 155, 136, 116,  96,  81,  70, 62, 56, 52, 48, 45, 44, 41, 39, 39, 40 } };
        /// <summary>
        /// Five rows, one per volume band below the last; each entry is multiplied by how far the
        /// volume lies above its band's lower bound and added to the tripled base value. The sixth
        /// band has no row and gets no slope term.
        /// </summary>
        double[][] slopeStandardDeviations = new double[][] { new double[] {-2.6,  -3.6,  -4.8,  -5.8,  -5.8, -5.6, -4.6, -3.8, 0.2, -0.6, -1.2, -1.0, -0.4, -0.4, -1.2, -1.0, -1.0, -0.4 },
                                              new double[] { -1.9333333333333333, -2.6,  -3.2,  -3.4,  -3.2, -2.8, -2.2, -0.4666666666666667, -0.5333333333333333, -0.4, -0.4, -0.2, -0.3333333333333333, -0.3333333333333333, -0.3333333333333333, -0.2, -0.2, -0.2 },
                                              new double[] { -1.3,  -1.65, -1.85, -1.7,  -1.55, -1.25, -0.1, -0.35, -0.35, -0.2, -0.15, -0.15, -0.15, -0.15, -0.05,  0.0, -0.1, -0.15},
                                              new double[] { -0.92, -1.0,  -0.98, -0.88, -0.4,  -0.04, -0.08, -0.08, -0.08, -0.1, -0.08, -0.08, -0.04, -0.04, -0.04, -0.04,  0.0,  0.06},
                                              new double[] { -0.44, -0.32, -0.15333333333333332, -0.006666666666666667, -0.02, -0.03333333333333333, -0.04666666666666667, -0.04666666666666667, -0.02666666666666667, -0.013333333333333334, -0.006666666666666667, -0.006666666666666667, 0.0, 0.013333333333333334, 0.0, 0.0, 0.013333333333333334, 0.013333333333333334 } };


        /// <summary>
        /// Every parameter name used outside the Leq-Ch2 check is dereferenced without a null test,
        /// so the model must define all of them; the dual-channel block is wired only when Leq-Ch2
        /// exists. The handler pairs used here must match those removed in Dispose, or handlers
        /// stay attached.
        /// </summary>
        public BAPostProcessing(ITemplateModelSupport model, IMeasurementMachine measurementMachine)
        {
            this.model = model;
            this.measurementMachine = measurementMachine;

            // The keys are BACalculation.SuppFunc values: L1, L2 and B2 get a Leq averager and T2
            // a reverberation-time averager.
            roomAverage = new Hashtable();
            roomAverage.Add(BACalculation.SuppFunc.L1, new RoomAverageLeq());
            roomAverage.Add(BACalculation.SuppFunc.L2, new RoomAverageLeq());
            roomAverage.Add(BACalculation.SuppFunc.B2, new RoomAverageLeq());
            roomAverage.Add(BACalculation.SuppFunc.T2, new RoomAverageRT());
            IParameter p;

            // Room average
            p = model.OutputParameters["L1RoomAverageSave"];
            // Each room-average handler copies a stored "Save" result into the live spectrum
            // output; writing that output raises its own AfterChange, which drives the difference
            // handlers wired below.
            p.AfterChange += new ParameterEventHandler(L1RoomAverage_AfterChange);
            p = model.OutputParameters["L2RoomAverageSave"];
            p.AfterChange += new ParameterEventHandler(L2RoomAverage_AfterChange);
            p = model.OutputParameters["B2RoomAverageSave"];
            p.AfterChange += new ParameterEventHandler(L2RoomAverage_AfterChange);
            p = model.OutputParameters["B2RoomAverageSave"];
            p.AfterChange += new ParameterEventHandler(B2RoomAverage_AfterChange);
            
            // L1 - L2
            p = model.OutputParameters["L2RoomAverage"];
            // L1L2Difference is attached to both of its inputs so that a change to either one
            // recomputes the difference.
            p.AfterChange += new ParameterEventHandler(L1L2Difference_AfterChange);
            p = model.OutputParameters["L1RoomAverage"];
            p.AfterChange += new ParameterEventHandler(L1L2Difference_AfterChange);

            // As with L1–L2, both inputs of the L2–B2 difference trigger the same handler.
            p = model.OutputParameters["B2RoomAverage"];
            p.AfterChange += new ParameterEventHandler(L2B2Difference_AfterChange);
            p = model.OutputParameters["L2RoomAverage"];
            p.AfterChange += new ParameterEventHandler(L2B2Difference_AfterChange);
            
            // Sx
            for(int i = 0; i < 10; i++) {
                // Builds names S1..S10; SxL1L2Difference_AfterChange later recovers the S-prefix
                // from the sender's name, so all ten positions can share one handler.
                string sNo = (i + 1).ToString();
                p = model.OutputParameters["S" + sNo + "L1"];
                p.AfterChange += new ParameterEventHandler(SxL1L2Difference_AfterChange);
                p = model.OutputParameters["S" + sNo + "L2"];
                p.AfterChange += new ParameterEventHandler(SxL1L2Difference_AfterChange);
            }

            // DLeq
            p = model.OutputParameters["Leq-Ch2"];
            // The indexer returning null for a missing name is what separates single-channel
            // models from dual-channel ones here; DLeq and Dtr are only wired when the second
            // channel exists.
            if (p != null) {
                p.AfterChange += new ParameterEventHandler(DLeq_AfterChange);
                p = model.OutputParameters["LeqStatus-Ch2"];
                p.AfterChange += new ParameterEventHandler(DLeq_AfterChange);
                p = model.OutputParameters["Leq"];
                p.AfterChange += new ParameterEventHandler(DLeq_AfterChange);
                p = model.OutputParameters["LeqStatus"];
                p.AfterChange += new ParameterEventHandler(DLeq_AfterChange);

                // The relation spectra feed Dtr; their status parameters are read inside the
                // handler but not subscribed here.
                p = model.OutputParameters["L1RelationSpectrum"];
                p.AfterChange += new ParameterEventHandler(Dtr_AfterChange);
                p = model.OutputParameters["L2RelationSpectrum"];
                p.AfterChange += new ParameterEventHandler(Dtr_AfterChange);
            }

        }

        /// <summary>
        /// Forwards the L1 room-average "Save" result unchanged: the axis descriptor, the undefined
        /// state and the value are each copied to the live spectrum and status outputs.
        /// </summary>
        private void L1RoomAverage_AfterChange(object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameterSave = model.OutputParameters["L1RoomAverageSave"];
            IParameter parameterSaveStatus = model.OutputParameters["L1RoomAverageSaveStatus"];
            IParameter parameterSpectrum = model.OutputParameters["L1RoomAverage"];
            IParameter parameterSpectrumStatus = model.OutputParameters["L1RoomAverageStatus"];
            AxisDescriptor freqAxis;
            // Only Descriptors, Undefined and Value changes are handled; any other part returns
            // without touching the outputs.
            switch (eventArgs.Part)
            {
                default:
                    return;
                case ParameterChange.Descriptors:
                    // The descriptor stored under key 13L is used as the frequency axis. When it
                    // is present, it is set on both outputs so they share the input's axis; when
                    // it is absent, nothing changes.
                    freqAxis = (AxisDescriptor)parameterSave.Descriptors[13L];
                    if (freqAxis == null)
                        break;
                    ((MeasurementMachineBA)measurementMachine).SetAxisDescriptor(parameterSpectrumStatus, freqAxis);
                    ((MeasurementMachineBA)measurementMachine).SetAxisDescriptor(parameterSpectrum, freqAxis);
                    break;
                // Undefined is propagated to both outputs, so the status never stays defined while
                // the spectrum is undefined.
                case ParameterChange.Undefined:
                    parameterSpectrumStatus.Undefined = true;
                    parameterSpectrum.Undefined = true;
                    break;
                // The status is written before the spectrum, so handlers fired by the spectrum
                // change already see the matching status.
                case ParameterChange.Value:
                    parameterSpectrumStatus.Value = parameterSaveStatus.Value;
                    parameterSpectrum.Value = parameterSave.Value;
                    break;
            }
        }

        /// <summary>
        /// Copies the L2 "Save" levels into the live L2 output, optionally passing them through
        /// background-noise correction. It is also subscribed to B2RoomAverageSave, but it always
        /// reads the L2 parameters.
        /// </summary>
        private void L2RoomAverage_AfterChange(object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameterSave = model.OutputParameters["L2RoomAverageSave"];
            IParameter parameterSaveStatus = model.OutputParameters["L2RoomAverageSaveStatus"];
            IParameter parameterSpectrum = model.OutputParameters["L2RoomAverage"];
            IParameter parameterSpectrumStatus = model.OutputParameters["L2RoomAverageStatus"];
            AxisDescriptor freqAxis;
            switch (eventArgs.Part)
            {
                default:
                    return;
                case ParameterChange.Descriptors:
                    freqAxis = (AxisDescriptor)parameterSave.Descriptors[13L];
                    if (freqAxis == null)
                        break;
                    ((MeasurementMachineBA)measurementMachine).SetAxisDescriptor(parameterSpectrumStatus, freqAxis);
                    ((MeasurementMachineBA)measurementMachine).SetAxisDescriptor(parameterSpectrum, freqAxis);
                    break;
                case ParameterChange.Undefined:
                case ParameterChange.Value:
                    // Undefined and Value share this path, which first checks that both stored
                    // inputs are defined; either one undefined makes both outputs undefined.
                    if (parameterSave.Undefined | parameterSaveStatus.Undefined)
                    {
                        parameterSpectrumStatus.Undefined = true;
                        parameterSpectrum.Undefined = true;
                        return;
                    }
                    // The status array is indexed with the same k as the levels, so it must be at
                    // least as long as leqs.
                    short[] leqs = (short[])parameterSave.Value;
                    int[] status = (int[])parameterSaveStatus.Value;
                    int N = leqs.Length;
                    // BackgroundCorrection works on jagged arrays with one row per measurement
                    // position, so the single spectrum is wrapped as row 0.
                    short[][] U_i = new short[1][];
                    int[][] status_i = new int[1][];
                    U_i[0] = new short[N];
                    status_i[0] = new int[N];
                    // The noise row is filled with the same levels as the signal row, so any
                    // correction compares the spectrum with itself.
                    double[][] backgroundNoise = new double[1][];	// 1 = number of measurement positions
                    backgroundNoise[0] = new double[N];
                    int[] allStatus = new int[1];		// Status for the single speaker position
                    allStatus[0] = 0;
                    // allStatus[0] ORs the flags of every band, so one flagged band marks the
                    // whole position for the correction call.
                    for (int k = 0; k < N; k++)
                    {
                        U_i[0][k] = leqs[k];
                        backgroundNoise[0][k] = leqs[k];
                        status_i[0][k] = status[k];
                        allStatus[0] |= status_i[0][k];
                    }
                    // Correction runs only when the setup switch is on. The arrays go in by ref,
                    // so the results are read back from U_i[0] and status_i[0] after the call
                    // rather than from the locals made before it.
                    if(model.SetupParameters["CorrectForBackgroundNoise"].ValueBoolean)
                        ((MeasurementMachineBA)measurementMachine).BackgroundCorrection(ref U_i, ref status_i, ref allStatus, ref backgroundNoise);

                    // When correction is off these are plain copies of the stored values.
                    parameterSpectrumStatus.Value = status_i[0];
                    parameterSpectrum.Value = U_i[0];
                    break;
            }

        }

        /// <summary>
        /// Same pass-through as the L1 handler, applied to the B2 room-average "Save" result.
        /// </summary>
        private void B2RoomAverage_AfterChange(object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameterSave = model.OutputParameters["B2RoomAverageSave"];
            IParameter parameterSaveStatus = model.OutputParameters["B2RoomAverageSaveStatus"];
            IParameter parameterSpectrum = model.OutputParameters["B2RoomAverage"];
            IParameter parameterSpectrumStatus = model.OutputParameters["B2RoomAverageStatus"];
            AxisDescriptor freqAxis;
            switch (eventArgs.Part)
            {
                default:
                    return;
                case ParameterChange.Descriptors:
                    freqAxis = (AxisDescriptor)parameterSave.Descriptors[13L];
                    if (freqAxis == null)
                        break;
                    ((MeasurementMachineBA)measurementMachine).SetAxisDescriptor(parameterSpectrumStatus, freqAxis);
                    ((MeasurementMachineBA)measurementMachine).SetAxisDescriptor(parameterSpectrum, freqAxis);
                    break;
                case ParameterChange.Undefined:
                    parameterSpectrumStatus.Undefined = true;
                    parameterSpectrum.Undefined = true;
                    break;
                case ParameterChange.Value:
                    parameterSpectrumStatus.Value = parameterSaveStatus.Value;
                    parameterSpectrum.Value = parameterSave.Value;
                    break;
            }
        }



        /// <summary>
        /// Recomputes L1L2RoomAverage per band from the two live room averages whenever either of
        /// them changes.
        /// </summary>
        private void L1L2Difference_AfterChange(object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameterDiff = model.OutputParameters["L1L2RoomAverage"];
            // parameterL1 refers to L2RoomAverage and parameterL2 to L1RoomAverage, so each result
            // entry is L2RoomAverage minus L1RoomAverage.
            IParameter parameterL1 = model.OutputParameters["L2RoomAverage"];
            IParameter parameterL2 = model.OutputParameters["L1RoomAverage"];
            IParameter parameterDiffStatus = model.OutputParameters["L1L2RoomAverageStatus"];
            IParameter parameterL1Status = model.OutputParameters["L2RoomAverageStatus"];
            IParameter parameterL2Status = model.OutputParameters["L1RoomAverageStatus"];
            AxisDescriptor freqAxis;
            switch (eventArgs.Part)
            {
                default:
                    return;
                case ParameterChange.Descriptors:
                    freqAxis = (AxisDescriptor)parameterL1.Descriptors[13L];
                    if (freqAxis == null)
                        break;
                    ((MeasurementMachineBA)measurementMachine).SetAxisDescriptor(parameterDiffStatus, freqAxis);
                    ((MeasurementMachineBA)measurementMachine).SetAxisDescriptor(parameterDiff, freqAxis);
                    break;
                case ParameterChange.Undefined:
                case ParameterChange.Value:
                    // The non-short-circuit | evaluates all four Undefined flags; any one of them
                    // being true leaves the difference undefined.
                    if (parameterL2.Undefined | parameterL1.Undefined | parameterL2Status.Undefined | parameterL1Status.Undefined)
                    {
                        parameterDiffStatus.Undefined = true;
                        parameterDiff.Undefined = true;
                        return;
                    }
                    short[] l1 = (short[])parameterL2.Value;
                    short[] l2 = (short[])parameterL1.Value;
                    int n1 = l1.Length;
                    int n2 = l2.Length;
                    // Spectra of different lengths cannot be subtracted band by band, so the
                    // result is undefined rather than partial.
                    if (n1 != n2)
                    {
                        parameterDiffStatus.Undefined = true;
                        parameterDiff.Undefined = true;
                        return;
                    }
                    short[] l1l2 = new short[n1];
                    int[] status1 = (int[])parameterL2Status.Value;
                    int[] status2 = (int[])parameterL1Status.Value;
                    int[] all = new int[n1];
                    for (int k = 0; k < n1; k++)
                    {
                        // Example: 6500 and 4200 give 2300 at that band. Each band's status is the
                        // OR of the two inputs' flags, so a flag on either side carries into the
                        // difference.
                        l1l2[k] = (short)(l1[k] - l2[k]);
                        all[k] = status1[k] | status2[k];
                    }
                    parameterDiffStatus.Value = all;
                    parameterDiff.Value = l1l2;
                    break;
            }

        }

        /// <summary>
        /// Recomputes L2B2RoomAverage as L2RoomAverage minus B2RoomAverage, band by band, with the
        /// same undefined and length rules as the L1–L2 handler.
        /// </summary>
        private void L2B2Difference_AfterChange(object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameterDiff = model.OutputParameters["L2B2RoomAverage"];
            IParameter parameterL1 = model.OutputParameters["L2RoomAverage"];
            IParameter parameterL2 = model.OutputParameters["B2RoomAverage"];
            IParameter parameterDiffStatus = model.OutputParameters["L2B2RoomAverageStatus"];
            IParameter parameterL1Status = model.OutputParameters["L2RoomAverageStatus"];
            IParameter parameterL2Status = model.OutputParameters["B2RoomAverageStatus"];
            AxisDescriptor freqAxis;
            switch (eventArgs.Part)
            {
                default:
                    return;
                case ParameterChange.Descriptors:
                    freqAxis = (AxisDescriptor)parameterL1.Descriptors[13L];
                    if (freqAxis == null)
                        break;
                    ((MeasurementMachineBA)measurementMachine).SetAxisDescriptor(parameterDiffStatus, freqAxis);
                    ((MeasurementMachineBA)measurementMachine).SetAxisDescriptor(parameterDiff, freqAxis);
                    break;
                case ParameterChange.Undefined:
                case ParameterChange.Value:
                    if (parameterL2.Undefined | parameterL1.Undefined | parameterL2Status.Undefined | parameterL1Status.Undefined)
                    {
                        parameterDiffStatus.Undefined = true;
                        parameterDiff.Undefined = true;
                        return;
                    }
                    // The axis comes from the L2 average, so the difference uses the L2 spectrum's
                    // frequency layout.
                    short[] l1 = (short[])parameterL1.Value;
                    short[] l2 = (short[])parameterL2.Value;
                    int n1 = l1.Length;
                    int n2 = l2.Length;
                    if (n1 != n2)
                    {
                        parameterDiffStatus.Undefined = true;
                        parameterDiff.Undefined = true;
                        return;
                    }
                    short[] l1l2 = new short[n1];
                    int[] status1 = (int[])parameterL1Status.Value;
                    int[] status2 = (int[])parameterL2Status.Value;
                    int[] all = new int[n1];
                    for (int k = 0; k < n1; k++)
                    {
                        l1l2[k] = (short)(l1[k] - l2[k]);
                        all[k] = status2[k] | status1[k];
                    }
                    parameterDiffStatus.Value = all;
                    parameterDiff.Value = l1l2;
                    break;
            }

        }


        /// <summary>
        /// Shared by all ten S positions. It has no Descriptors case, so the Sx difference outputs
        /// never get an axis from here.
        /// </summary>
        private void SxL1L2Difference_AfterChange(object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameterSx = (IParameter)sender;
            string Sx = parameterSx.Name;
            // The prefix is everything before the first 'L': "S3L2" gives "S3" and "S10L1" gives
            // "S10". This selects that position's L1, L2, status and difference parameters.
            int i = Sx.IndexOf('L');
            string S = Sx.Substring(0, i);

            IParameter parameterL1 = model.OutputParameters[S + "L1"];
            IParameter parameterL2 = model.OutputParameters[S + "L2"];
            IParameter parameterL1Status = model.OutputParameters[S + "L1Status"];
            IParameter parameterL2Status = model.OutputParameters[S + "L2Status"];
            IParameter parameterSxDiff = model.OutputParameters[S + "L1L2"];
            IParameter parameterSxDiffStatus = model.OutputParameters[S + "L1L2Status"];


            switch (eventArgs.Part)
            {
                default:
                    return;
                case ParameterChange.Undefined:
                case ParameterChange.Value:

                    // All four inputs must be defined; otherwise the difference and its status are
                    // both cleared to undefined.
                    if (parameterL1.Undefined | parameterL2.Undefined | parameterL1Status.Undefined | parameterL2Status.Undefined)
                    {
                        parameterSxDiffStatus.Undefined = true;
                        parameterSxDiff.Undefined = true;
                        return;
                    }
                    short[] l1 = (short[])parameterL1.Value;
                    short[] l2 = (short[])parameterL2.Value;
                    int n1 = l1.Length;
                    int n2 = l2.Length;
                    if (n1 != n2)
                    {
                        parameterSxDiffStatus.Undefined = true;
                        parameterSxDiff.Undefined = true;
                        return;
                    }
                    short[] l1l2 = new short[n1];
                    int[] status1 = (int[])parameterL1Status.Value;
                    int[] status2 = (int[])parameterL2Status.Value;
                    int[] all = new int[n1];
                    // A zero in the first status entry of either input also leaves the result
                    // undefined. Only index 0 is tested, not every band.
                    if (status1[0] == 0 || status2[0] == 0)
                    {
                        parameterSxDiffStatus.Undefined = true;
                        parameterSxDiff.Undefined = true;
                        return;
                    }
                    for (int k = 0; k < n1; k++)
                    {
                        // As in the room-average differences, each entry is L1 minus L2 and each
                        // status is the OR of both sides.
                        l1l2[k] = (short)(l1[k] - l2[k]);
                        all[k] = status1[k] | status2[k];
                    }
                    parameterSxDiffStatus.Value = all;
                    parameterSxDiff.Value = l1l2;
                    break;
            }

        }

        /// <summary>
        /// Computes DLeq as channel 1 Leq minus channel 2 Leq band by band; it is wired to all four
        /// of its inputs.
        /// </summary>
        private void DLeq_AfterChange(object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameter = (IParameter)sender;
            // Changes from a parameter whose user object has the base local name "B2Pos" are
            // ignored, so DLeq is not recomputed for them. This cast requires every sender's user
            // object to be a BasicEnvUserObject.
            if (((BasicEnvUserObject)((UserObject)parameter.UserObject).SpecificUserObject).BaseLocalName == "B2Pos")
                return;

            IParameter parameterLeq = model.OutputParameters["Leq"];
            IParameter parameterLeq2 = model.OutputParameters["Leq-Ch2"];
            IParameter parameterLeqStatus = model.OutputParameters["LeqStatus"];
            IParameter parameterLeqStatus2 = model.OutputParameters["LeqStatus-Ch2"];
            IParameter parameterDLeq = model.OutputParameters["DLeq"];
            IParameter parameterDLeqStatus = model.OutputParameters["DLeqStatus"];
            AxisDescriptor freqAxis;
            switch (eventArgs.Part)
            {
                default:
                    return;
                case ParameterChange.Descriptors:
                    freqAxis = (AxisDescriptor)parameterLeq.Descriptors[13L];
                    if (freqAxis == null)
                        break;
                    ((MeasurementMachineBA)measurementMachine).SetAxisDescriptor(parameterDLeqStatus, freqAxis);
                    ((MeasurementMachineBA)measurementMachine).SetAxisDescriptor(parameterDLeq, freqAxis);
                    break;
                case ParameterChange.Undefined:
                case ParameterChange.Value:

                    // Any of the two levels or two status arrays being undefined makes both DLeq
                    // outputs undefined.
                    if (parameterLeq.Undefined | parameterLeq2.Undefined | parameterLeqStatus.Undefined | parameterLeqStatus2.Undefined)
                    {
                        parameterDLeqStatus.Undefined = true;
                        parameterDLeq.Undefined = true;
                        return;
                    }
                    short[] L1 = (short[])parameterLeq.Value;
                    short[] L2 = (short[])parameterLeq2.Value;
                    int n1 = L1.Length;
                    int n2 = L2.Length;
                    if (n1 != n2)
                    {
                        parameterDLeqStatus.Undefined = true;
                        parameterDLeq.Undefined = true;
                        return;
                    }
                    short[] LD = new short[n1];
                    int[] status1 = (int[])parameterLeqStatus.Value;
                    int[] status2 = (int[])parameterLeqStatus2.Value;
                    int[] all = new int[n1];
                    // Same first-entry rule as the Sx differences: a zero status at index 0 on
                    // either channel leaves DLeq undefined.
                    if (status1[0] == 0 || status2[0] == 0)
                    {
                        parameterDLeqStatus.Undefined = true;
                        parameterDLeq.Undefined = true;
                        return;
                    }
                    for (int k = 0; k < n1; k++)
                    {
                        // Example: Leq 7000 and Leq-Ch2 6400 give a DLeq of 600 at that band.
                        LD[k] = (short)(L1[k] - L2[k]);
                        all[k] = status1[k] | status2[k];
                    }
                    parameterDLeqStatus.Value = all;
                    parameterDLeq.Value = LD;
                    break;
            }

        }

        /// <summary>
        /// Averages, over several measurements, the per-band power ratio between the two relation
        /// spectra and stores it back as a level spectrum in Dtr. Either relation spectrum changing
        /// triggers a full recompute.
        /// </summary>
        private void Dtr_AfterChange(object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameterThis = (IParameter)sender;
            IParameter parameterL1 = model.OutputParameters["L1RelationSpectrum"];
            IParameter parameterL2 = model.OutputParameters["L2RelationSpectrum"];
            IParameter parameterL1Status = model.OutputParameters["L1RelationStatus"];
            IParameter parameterL2Status = model.OutputParameters["L2RelationStatus"];
            IParameter parameterDtr = model.OutputParameters["Dtr"];
            IParameter parameterDtrStatus = model.OutputParameters["DtrStatus"];
            // The axis is read from whichever relation spectrum raised the event, before the
            // switch, because the Value path also needs its Count as the band count.
            AxisDescriptor freqAxis = (AxisDescriptor)parameterThis.Descriptors[13L];
            switch (eventArgs.Part)
            {
                default:
                    return;
                case ParameterChange.Descriptors:
                    if (freqAxis == null)
                        break;
                    ((MeasurementMachineBA)measurementMachine).SetAxisDescriptor(parameterDtrStatus, freqAxis);
                    ((MeasurementMachineBA)measurementMachine).SetAxisDescriptor(parameterDtr, freqAxis);
                    break;
                case ParameterChange.Undefined:
                case ParameterChange.Value:

                    if (parameterL1.Undefined | parameterL2.Undefined | parameterL1Status.Undefined | parameterL2Status.Undefined)
                    {
                        parameterDtrStatus.Undefined = true;
                        parameterDtr.Undefined = true;
                        return;
                    }
                    short[] leq1 = (short[])parameterL1.Value; // Spectrum of single Leqs
                    short[] leq2 = (short[])parameterL2.Value; // Spectrum of single Leqs
                    int n1 = leq1.Length;
                    int n2 = leq2.Length;
                    if (n1 != n2)
                    {
                        parameterDtrStatus.Undefined = true;
                        parameterDtr.Undefined = true;
                        return;
                    }
                    int[] status1 = (int[])parameterL1Status.Value; //Status of individuals Leqs measurents
                    int[] status2 = (int[])parameterL2Status.Value; //Status of individuals Leqs measurents
                    // Each relation array holds N measurements laid end to end, each numBands
                    // long. Example: 48 entries with 16 bands give N = 3 blocks at offsets 0, 16
                    // and 32, and any leftover entries are ignored.
                    int numBands = freqAxis.Count;
                    int N = n1 / numBands;
                    double[] dPower = new double[numBands];
                    int[] allstatus = new int[numBands];
                    short[] dtr = new short[numBands];
                    // N is 0 when an array is shorter than one block, which would otherwise lead
                    // to an average over nothing.
                    if (status1[0] == 0 || status2[0] == 0 || N == 0)
                    {
                        parameterDtrStatus.Undefined = true;
                        parameterDtr.Undefined = true;
                        return;
                    }

                    // One-row jagged buffers are reused for every block so that
                    // BackgroundCorrection can be applied to the L2 block of each measurement in
                    // turn.
                    short[][] U_i = new short[1][];
                    int[][] status_i = new int[1][];
                    double[][] bgN = new double[1][];
                    U_i[0] = new short[numBands];
                    status_i[0] = new int[numBands];
                    bgN[0] = new double[numBands];
                    int[] allstat = new int[1];

                    // The sign of the ratio is flipped only for a dual-channel template measuring
                    // L1 and L2 separately, for an airborne task, with an external generator; all
                    // four conditions must hold.
                    bool Mirror = (model.TemplateModel.TemplateTypeName == "DUALCHBA"
                                    && (SimmultaneousSeparate)model.SetupParameters["MeasL1andL2"].Value == SimmultaneousSeparate.Separately
                                    && (BACalculation.SuppTask)model.SetupParameters["BATask"].Value == BACalculation.SuppTask.Airborne
                                    && (GeneratorType)model.SetupParameters["GeneratorTypeBAL"].Value == GeneratorType.External);

                    // measL2i_inc is the start of the current block in both arrays and grandPot
                    // counts the blocks actually averaged.
                    int measL2i_inc = 0;
                    int grandPot = 0;
                    for (int i = 0; i < N; i++)
                    {
                        // Exclusion is judged only from the first band of the block in either
                        // array; an excluded block is skipped but the offset still advances below.
                        if (((status1[measL2i_inc] | status2[measL2i_inc]) & CalculationSupport.EXCLUDED) == 0)
                        {
                            allstat[0] = 0;
                            for (int j = 0; j < numBands; j++)
                            {
                                // The L2 block is copied into both the signal and the noise row,
                                // and allstat is reset per block so that flags from one
                                // measurement do not leak into the next.
                                U_i[0][j] = leq2[measL2i_inc + j];
                                bgN[0][j] = leq2[measL2i_inc + j];
                                status_i[0][j] = status2[measL2i_inc + j];
                                allstat[0] |= status_i[0][j];
                            }

                            // With correction enabled, U_i[0] holds the corrected L2 levels after
                            // the call, and those are what the ratio below uses.
                            if (model.SetupParameters["CorrectForBackgroundNoise"].ValueBoolean)
                                ((MeasurementMachineBA)measurementMachine).BackgroundCorrection(ref U_i, ref status_i, ref allstat, ref bgN);


                            for (int j = 0; j < numBands; j++)
                            {
                                // 10^(d/1000) turns a level difference d in the stored short units
                                // into a power ratio. Mirror uses -d, so the ratio is inverted
                                // before the sum.
                                if (Mirror)
                                    dPower[j] += Math.Pow(10, -(leq1[measL2i_inc + j] - U_i[0][j]) / 1000.0);
                                else
                                    dPower[j] += Math.Pow(10, (leq1[measL2i_inc + j] - U_i[0][j]) / 1000.0);
                                allstatus[j] |= (status1[measL2i_inc + j] | status_i[0][j]);
                            }
                            // Only included blocks are counted, so the average below divides by
                            // the number of blocks actually added.
                            grandPot++;
                        }
                        // Advances one whole block whether or not it was included, keeping every
                        // block aligned to its numBands slot.
                        measL2i_inc += numBands;

                    }
                    // If every block was excluded there is nothing to average, so Dtr is set
                    // undefined instead of dividing by zero.
                    if (grandPot == 0)
                    {
                        parameterDtrStatus.Undefined = true;
                        parameterDtr.Undefined = true;
                        return;
                    }
                    // The mean ratio per band is turned back into a level through
                    // BACalculation.Log10 and RoundTodB100; Mirror negates it again, undoing the
                    // earlier inversion.
                    for (int j = 0; j < numBands; j++)
                    {
                        if (Mirror)
                            dtr[j] = BACalculation.RoundTodB100(-BACalculation.Log10(dPower[j] / grandPot));
                        else
                            dtr[j] = BACalculation.RoundTodB100(BACalculation.Log10(dPower[j] / grandPot));
                    }

                    parameterDtrStatus.Value = allstatus;
                    parameterDtr.Value = dtr;
                    break;
            }

        }

        /// <summary>
        /// Flags neighbouring bands whose levels differ by more than 600, modifying the caller's
        /// status array in place; spectrumStatus must be at least as long as spectrum.
        /// </summary>
        public void CheckFor6dBRule(short[] spectrum, int[] spectrumStatus)
        {
            // Only applies when the rule is switched on, the bandwidth is octaves and a standard
            // is chosen; otherwise the status array, including any old flags, is left as it was.
            if ((OffOn)model.SetupParameters["Apply6dBRule"].Value == OffOn.off ||
                 (CpbBandwidth)model.SetupParameters["CPBBandwidth"].Value != CpbBandwidth.Octaves ||
                 (BACalculation.SuppStd)model.SetupParameters["BAStandard"].Value == BACalculation.SuppStd.None)
                return;
            for (int i = 0; i < spectrum.Length; i++)
            {
                // Old rule flags are cleared from every band first, so a recheck removes flags
                // that no longer apply.
                CalculationSupport.Clr(ref spectrumStatus[i], CalculationSupport.VIOLATED6dBRULE);
            }

            // Compares each adjacent pair once, so a spectrum of zero or one band is never
            // flagged.
            for (int i = 0; i < spectrum.Length - 1; i++)
            {
                int all = spectrumStatus[i] | spectrumStatus[i + 1];
                // A pair is skipped when either band carries SERIALMEAS.
                if ((all & CalculationSupport.SERIALMEAS) == 0)	// Check that on source positions are present
                {
                    int diff = Math.Abs(spectrum[i] - spectrum[i + 1]);
                    // Example: 5000 next to 5700 differ by 700 and both bands are flagged; 5000
                    // next to 5600 differ by exactly 600 and are not.
                    if (diff > 600)
                    {
                        spectrumStatus[i] |= CalculationSupport.VIOLATED6dBRULE;
                        spectrumStatus[i + 1] |= CalculationSupport.VIOLATED6dBRULE;
                    }
                }
            }
        }

        /// <summary>
        /// Marks bands whose measured standard deviation is above a limit interpolated from a
        /// room-volume table; only the statuses of bands whose axis values fall between 20 and 37
        /// can change.
        /// </summary>
        public void CheckStandardDeviation(short[] standardDeviation, int[] spectrumStatus, BACalculation.SuppFunc function)
        {
            // The axis of the Leq output defines which table column each standardDeviation entry
            // lines up with; the check is skipped when its Delta is 1.
            AxisDescriptor freqAxis = (AxisDescriptor)model.OutputParameters["Leq"].Descriptors[13L];
            if ((OffOn)model.SetupParameters["ApplyStandardDeviationCheck"].Value == OffOn.off ||
                 (BACalculation.SuppStd)model.SetupParameters["BAStandard"].Value == BACalculation.SuppStd.None ||
                 freqAxis.Delta == 1)
                return;
            // The volume stays 0 for any function other than L1 or L2, which selects the
            // smallest-volume row.
            double theoVol = 0.0;
            if (function == BACalculation.SuppFunc.L2) // Receiving Room
                theoVol = model.SetupParameters["ReceivingRoomVolume"].ValueDouble;
            else if (function == BACalculation.SuppFunc.L1) // Source Room
                theoVol = model.SetupParameters["SourceRoomVolume"].ValueDouble;
            // Each band below keeps its lower bound in theoVol, so the slope is scaled by the
            // distance into the band. Example: 40 falls in case 2 with theoVol 10, giving 3·350 +
            // 10·(−1.3) = 1037 for the first column. Volumes of 250 or more use case 5 with no
            // slope.
            int theoVolCase = 0;
            if (theoVol < 15)
            {
                theoVolCase = 0;
                theoVol -= 10;
            }
            else if (theoVol < 30)
            {
                theoVolCase = 1;
                theoVol -= 15;
            }
            else if (theoVol < 50)
            {
                theoVolCase = 2;
                theoVol -= 30;
            }
            else if (theoVol < 100)
            {
                theoVolCase = 3;
                theoVol -= 50;
            }
            else if (theoVol < 250)
            {
                theoVolCase = 4;
                theoVol -= 100;
            }
            else
            {
                theoVolCase = 5;
                theoVol = 0;
            }

            // One limit per table column, covering axis values 20 through 37. A volume of 0 lands
            // in case 0 with theoVol −10, so the first limit is 3·392 + 26 = 1202.
            double[] theoreticalVals = new double[18];


            int ii;
            for (ii = 0; ii < theoreticalVals.Length; ii++)
            {
                // See Rosetta document ref. BK 10095 Ver. F
                theoreticalVals[ii] = 3 * theoreticalStandardDeviations[theoVolCase][ii] + (theoVolCase < slopeStandardDeviations.Length ? theoVol * slopeStandardDeviations[theoVolCase][ii] : 0.0);
            }


            // lastFreq is the axis value of the last entry in standardDeviation.
            int firstFreq = freqAxis.FirstValue;
            int lastFreq = firstFreq + freqAxis.Count - 1;
            int offsetPrm = 0;
            // The offsets line the two arrays up on the same axis value. Example: an axis starting
            // at 17 gives offsetTheo −3, so offsetPrm becomes 3 and standardDeviation[3] is
            // compared with limit[0].
            int offsetTheo = firstFreq - 20;
            if (offsetTheo < 0)
            {
                offsetPrm = -offsetTheo;
                offsetTheo = 0;
            }

            // The count covers only the overlap of the axis with 20..37. Example: an axis from 17
            // to 40 checks 37 − 20 + 1 = 18 bands; an axis entirely outside that range gives zero
            // or fewer, and nothing is checked.
            int numToCheck = Math.Min(lastFreq, 37) - Math.Max(firstFreq, 20) + 1;
            for (ii = 0; ii < numToCheck; ii++)
            {
                // A band is flagged only when its value is strictly above the limit, and this
                // method never clears the flag.
                if (theoreticalVals[ii + offsetTheo] < standardDeviation[ii + offsetPrm])
                {
                    spectrumStatus[ii + offsetPrm] |= CalculationSupport.STANDARDDEVIATIONEXCEEDED;
                }
            }
        }
        /// <summary>
        /// The keys are BACalculation.SuppFunc values. L1, L2 and B2 map to RoomAverageLeq and T2
        /// maps to RoomAverageRT.
        /// </summary>
        public Hashtable RoomAverage { get { return roomAverage; } }
        // IDisposable
        ~BAPostProcessing()
        {
            // Runs only when Dispose was not called, and then only sets the flag, because the
            // model's parameters may already be finalized.
            Dispose(false);
        }

        #region IDisposable Members
        /// <summary>
        /// Suppressing finalization first means the finalizer cannot run later and repeat the work
        /// that Dispose(true) does here.
        /// </summary>
        public void Dispose()
        {
            GC.SuppressFinalize(this); // never derived from
            Dispose(true);
        }
        // With this bool the dispose can be called many times
        protected virtual void Dispose(bool disposing)
        {
            // The lock keeps two concurrent Dispose calls from both passing the disposed test and
            // detaching the same handlers twice.
            lock (this) // Lock from start to end
            {
                if (!disposed)
                {
                    // Detaching needs the model, so it happens only on an explicit Dispose.
                    // Without it the model's parameters keep this object reachable and keep
                    // calling its handlers.
                    if (disposing)
                    {
                        IParameter p;
                        // Room average
                        p = model.OutputParameters["L1RoomAverageSave"];
                        // Removing a new delegate with the same target and method detaches the one
                        // added in the constructor, because delegate equality compares target and
                        // method.
                        p.AfterChange -= new ParameterEventHandler(L1RoomAverage_AfterChange);
                        p = model.OutputParameters["L2RoomAverageSave"];
                        p.AfterChange -= new ParameterEventHandler(L2RoomAverage_AfterChange);
                        p = model.OutputParameters["B2RoomAverageSave"];
                        p.AfterChange -= new ParameterEventHandler(L2RoomAverage_AfterChange);
                        p = model.OutputParameters["B2RoomAverageSave"];
                        p.AfterChange -= new ParameterEventHandler(B2RoomAverage_AfterChange);

                        // L1 - L2
                        p = model.OutputParameters["L2RoomAverage"];
                        p.AfterChange -= new ParameterEventHandler(L1L2Difference_AfterChange);
                        p = model.OutputParameters["L1RoomAverage"];
                        p.AfterChange -= new ParameterEventHandler(L1L2Difference_AfterChange);

                        // L2 - B2
                        p = model.OutputParameters["B2RoomAverage"];
                        p.AfterChange -= new ParameterEventHandler(L2B2Difference_AfterChange);
                        p = model.OutputParameters["L2RoomAverage"];
                        p.AfterChange -= new ParameterEventHandler(L2B2Difference_AfterChange);

                        // Sx
                        for (int i = 0; i < 10; i++)
                        {
                            string sNo = (i + 1).ToString();
                            p = model.OutputParameters["S" + sNo + "L1"];
                            p.AfterChange -= new ParameterEventHandler(SxL1L2Difference_AfterChange);
                            p = model.OutputParameters["S" + sNo + "L2"];
                            p.AfterChange -= new ParameterEventHandler(SxL1L2Difference_AfterChange);
                        }

                        // DLeq
                        p = model.OutputParameters["Leq-Ch2"];
                        // The dual-channel handlers are detached under the same Leq-Ch2 check used
                        // when they were attached.
                        if (p != null)
                        {
                            p.AfterChange -= new ParameterEventHandler(DLeq_AfterChange);
                            p = model.OutputParameters["LeqStatus-Ch2"];
                            p.AfterChange -= new ParameterEventHandler(DLeq_AfterChange);
                            p = model.OutputParameters["Leq"];
                            p.AfterChange -= new ParameterEventHandler(DLeq_AfterChange);
                            p = model.OutputParameters["LeqStatus"];
                            p.AfterChange -= new ParameterEventHandler(DLeq_AfterChange);

                            p = model.OutputParameters["L1RelationSpectrum"];
                            p.AfterChange -= new ParameterEventHandler(Dtr_AfterChange);
                            p = model.OutputParameters["L2RelationSpectrum"];
                            p.AfterChange -= new ParameterEventHandler(Dtr_AfterChange);

                            p = model.OutputParameters["L1RelationStatus"];
                            p.AfterChange -= new ParameterEventHandler(Dtr_AfterChange);
                            p = model.OutputParameters["L2RelationStatus"];
                            p.AfterChange -= new ParameterEventHandler(Dtr_AfterChange);
                        }




                    }
                    // Release unmanaged resources. If disposing is false, 
                    // only the following code is executed.
                    disposed = true;
                }
            }
        }
        #endregion

    }
}
