/*
 * Turns room-averaged sound levels and reverberation times into a reduction spectrum, its status
 * bits and three single-number ratings for the airborne, facade or impact task. ResultCalculations
 * reads the setup and takes source-room (L1) and receiving-room (L2) averages from the
 * post-processing room averages. For traffic facade formulas in a separate dual-channel set-up, it
 * takes them from the Dtr outputs instead. It then may correct for background noise and fetches
 * reverberation times unless the chosen formula needs no room correction. The task's calculator
 * fills the spectrum and status, results go to the output parameters, and missing averages or
 * reverberation data clear the displays and end the run. The other members store room parameters
 * in a "Data" recording, replace axis descriptors and mark named groups of output parameters
 * undefined.
 */
using System;
using System.Collections.Generic;
using PRIROLOR.Platform.Data;
using PRIROLOR.Platform.Utility;
using PRIROLOR.BasicEnv.Storage;
using PRIROLOR.BasicEnv.Calculations;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    public partial class MeasurementMachineBA : MeasurementMachineBase, IMeasurementMachine
    {
        /// <summary>
        /// Calculates reduction values
        /// </summary>
        public void ResultCalculations()
        {
            // Leaves without touching any output when result calculation is switched off or
            // frequency changes are being ignored, so the values already on display stay as they
            // are.
            if (!doResultCalculations || ignoreFrequencyValueChanges)
            {
                return;
            }

            // Task and standard together pick which data-gathering branch runs below and which
            // calculator method runs in the final switch.
            BACalculation.SuppTask functionX = (BACalculation.SuppTask)setupParameters["BATask"].Value;
            BACalculation.SuppStd standard = (BACalculation.SuppStd)setupParameters["BAStandard"].Value;
            // Receiving-room volume, partition area and T0 pass unchanged into every calculator
            // call; the partition area is not given to the impact calculation.
            double VR = setupParameters["ReceivingRoomVolume"].ValueDouble;
            double S  = setupParameters["PartitionArea"].ValueDouble;
            double T0 = setupParameters["T0"].ValueDouble;

            BandwidthCpb Bandwidth = (BandwidthCpb)setupParameters["CPBBandwidth"].Value;

            // ReducedArea is fixed at 20 and reaches only the airborne calculation.
            double ReducedArea = 20;
            // setupParameters variables needed for calculation ////////////////////////////
            int selectedReductionParameter = (int)setupParameters["SelectedReductionParameter"].Value;

            // Cr and CL, like corrOILR and corrOITL below, are consumed only by the facade
            // calculation.
            short Cr = setupParameters["Cr"].ValueInt16;
            short CL = setupParameters["CL"].ValueInt16;



            short corrOILR = setupParameters["CorrOILR"].ValueInt16;
            short corrOITL = setupParameters["CorrOITL"].ValueInt16;

            BACalculation.TrafficType TrafficType = (BACalculation.TrafficType)setupParameters["TrafficType"].Value;
            // Both location values are constant 1 here; the first goes to the airborne
            // single-value calls, the second to the facade ones.
            short LocationROI_DnT = 1;
            short LocationROIL_DnT = 1;
            
            // The rubber-hammer flag and the floor type reach only the impact calculations.
            bool rubberHammerOnOff = (OffOn)setupParameters["RubberHammer"].Value == OffOn.on;

            BACalculation.FloorType Floor = (BACalculation.FloorType)setupParameters["Floor"].Value;

            // Variables that get their values inside this scope ///////////////////////
            int RI;
            // Difram receives the reduction spectrum. DifFold1 collects per-band status bits, and
            // the L1L2DIFFSER marks are OR-ed into it before the calculators run. All of these
            // arrays are sized to the reduction x-axis.
            short[] Difram;
            int[] DifFold1;
            short[] Diflefttosee;

            IParameter outputParameterReductionSpectrum = outputParameters["ReductionSpectrum"];
            // The x-axis descriptor of the ReductionSpectrum output, taken under key 13L, fixes
            // the band count and the first band for every per-band array below.
            AxisDescriptor XaxisRed = (AxisDescriptor)outputParameterReductionSpectrum.Descriptors[13L];

            Difram = new short[XaxisRed.Count];
            DifFold1 = new int[XaxisRed.Count];
            RI = 0;
            Diflefttosee = new short[XaxisRed.Count];

            // iS and iE are the first and last band values; for example FirstValue 5 with Count 16
            // gives iS = 5 and iE = 20.
            short iS = (short)XaxisRed.FirstValue;
            short iE = (short)(iS + XaxisRed.Count - 1);

            // refCurve is handed to every single-value call and, after the VP1 call, shown through
            // RefCurveOnOff.
            short[] refCurve = new short[XaxisRed.Count];

            //shorts that get values in for-loop
            short SPL = 0, ST_a = 0, ST = 0, RST = 0, DiffStat = 0, dummy = 0;

            // Used MultiChannel. use [x][0] for one single channel
            short[][] Leq = new short[1][];
            // Each jagged array starts with one row. A branch either fills row 0 or replaces the
            // whole array with one row per level source. The names ending in Source, st1 and
            // Statu_st1 hold L1 data, Receiver, st and Statu_st hold L2 data, and Leq is shared
            // and overwritten by each fetch.
            short[][] Leq_Source = new short[1][];
            double[][] Leq_st1 = new double[1][];
            int[][] Statu_st1 = new int[1][];
            short[][] Leq_Receiver = new short[1][];
            double[][] Leq_st = new double[1][];
            int[][] Statu_st = new int[1][];

            //Initialize stuff for Ensemble averaging
            double[] TOREL = null;
            // TOREL, Testst and Status are filled only when room correction applies; otherwise the
            // calculators receive null arrays and a zero status.
            int[] Testst = null;
            int Status = 0;
            // These receive the reverberation-time arrays from the T2 room average; row 0 or row 1
            // is picked later by CalculateUsing.
            short[][] RSTarr;
            double[][] TOREL20;
            int[][] TeststArr;
            short[][] ensembleCurves;
            short[] ensembleStatus;
            short[] RT;


            BACalculation.Sound_Insulation_Calc value_Sound_Insulation_Calc = new BACalculation.Sound_Insulation_Calc();
            BACalculation.Impact_calc value_Impact_calc = new BACalculation.Impact_calc();
            BACalculation.Background_Correction_calc value_Background_Correction_calc = new BACalculation.Background_Correction_calc();

            // Copies the reference-curve increment into both calculators: OneTenthDB sets 10 and
            // OneDB sets 100, while any other value leaves their own initial setting.
            switch (referenceCurveIncrement)
            {
                case ReferenceCurveIncrement.OneTenthDB:
                    value_Sound_Insulation_Calc.referenceCurveIncrement = 10;
                    value_Impact_calc.referenceCurveIncrement = 10;
                    break;
                case ReferenceCurveIncrement.OneDB:
                    value_Sound_Insulation_Calc.referenceCurveIncrement = 100;
                    value_Impact_calc.referenceCurveIncrement = 100;
                    break;
            }
            // True only for the DUALCHBA template measuring L1 and L2 separately, with the facade
            // task and the internal generator.
            bool SeparateIsolationForWideNarrowBand = false;
            if (model.TemplateModel.TemplateTypeName == "DUALCHBA" &&
                (SimmultaneousSeparate)model.SetupParameters["MeasL1andL2"].Value == SimmultaneousSeparate.Separately &&
                functionX == BACalculation.SuppTask.Facade &&
                (GeneratorType)model.SetupParameters["GeneratorTypeBAL"].Value == GeneratorType.Internal)
            {
                SeparateIsolationForWideNarrowBand = true;
            }
            // Marks a facade task whose selected formula is one of the traffic formulas; it forces
            // a single curve and skips background correction further down.
            bool functionFalse = false;
            if (functionX == BACalculation.SuppTask.Facade &&
                BACalculation.isTrafficFormula((BACalculation.Facade_Formula)selectedReductionParameter))
            {
                functionFalse = true;
            }
            //Comment: Warning (false) for Traffic formulas has been satisfied only in the case of narrow-band measureemnts
            if (functionFalse && SeparateIsolationForWideNarrowBand == false)
            {
                // Without the separate dual-channel set-up a traffic formula yields no result: the
                // displays are cleared and nothing further is computed.
                ClearDisplayedValues();
                return;
            }
            else if (functionFalse && SeparateIsolationForWideNarrowBand == true)
            {
                // In the separate dual-channel case the source-side levels come from the Dtr
                // output and its status from DtrStatus rather than from room averages; a missing
                // or undefined one clears the displays.
                IParameter paramDtr = model.OutputParameters["Dtr"];
                IParameter paramStat = model.OutputParameters["DtrStatus"];

                if (paramDtr == null || paramStat == null)
                {
                    ClearDisplayedValues();
                    return;
                }

                if (paramDtr.Undefined || paramStat.Undefined)
                {
                    ClearDisplayedValues();
                    return;
                }


                Leq_Source[0] = (short[])paramDtr.Value;
                // Dtr values are widened into Leq_st1 and Leq_st is zeroed at the same length.
                // Statu_st[0] is the same array instance as Statu_st1[0], so the
                // serial-measurement comparison further down finds no difference in any band.
                // Leq_Receiver stays unfilled on this path.
                int nw = Leq_Source[0].Length;

                Leq_st1[0] = new double[nw];
                Leq_st[0] = new double[nw];
                Statu_st1[0] = (int[])paramStat.Value;
                Statu_st[0] = Statu_st1[0];

                for (int i = 0; i < nw; i++)
                {
                    Leq_st1[0][i] = Leq_Source[0][i];
                    Leq_st[0][i] = 0;
                }

            }
            else if (functionX == BACalculation.SuppTask.Impact)
            {
                // Impact needs only the L2 room average. ISO rounds it to 0.1, NEN returns one row
                // per source by replacing the whole arrays, and every other standard returns one
                // plain averaged row.
                if (standard == BACalculation.SuppStd.ISO)
                {
                    ((RoomAverageLeq)(templateModel as BAModel).BAPostProcessing.RoomAverage[BACalculation.SuppFunc.L2])
                        .GetAverageLeqRoundTo01(out Leq_Receiver[0], out Leq_st[0], out Statu_st[0], out Leq[0]);
                }
                else if (standard == BACalculation.SuppStd.NEN)
                {
                    ((RoomAverageLeq)(templateModel as BAModel).BAPostProcessing.RoomAverage[BACalculation.SuppFunc.L2])
                        .GetAverageLeqPerSource(out Leq_Receiver, out Leq_st, out Statu_st, out Leq);
                }
                else
                {
                    ((RoomAverageLeq)(templateModel as BAModel).BAPostProcessing.RoomAverage[BACalculation.SuppFunc.L2])
                        .GetAverageLeq(out Leq_Receiver[0], out Leq_st[0], out Statu_st[0], out Leq[0]);
                }


                if (Leq_Receiver == null || Leq_st == null || Statu_st == null || Leq[0] == null)
                {
                    ClearDisplayedValues();
                    return;
                }
                // Each returned row is checked for standard deviation against the matching L2
                // status row.
                for (int i = 0; i < Leq.GetLength(0); i++)
                {
                    (templateModel as BAModel).BAPostProcessing.CheckStandardDeviation(Leq[i], Statu_st[i], BACalculation.SuppFunc.L2);
                }
            }
            else if
                  (
                  (standard == BACalculation.SuppStd.ISO && functionX == BACalculation.SuppTask.Airborne) ||
                  (standard == BACalculation.SuppStd.NEN || standard == BACalculation.SuppStd.NEN2006)
                  )

            {
                // Reached for ISO airborne and for every NEN or NEN2006 task other than impact,
                // since impact and traffic facade cases were handled above. Both rooms are read
                // per source, one row per level source, and ISO rounds to 0.1.
                if (standard == BACalculation.SuppStd.ISO)
                {
                    ((RoomAverageLeq)(templateModel as BAModel).BAPostProcessing.RoomAverage[BACalculation.SuppFunc.L1])
                            .GetAverageLeqPerSourceRoundTo01(out Leq_Source, out Leq_st1, out Statu_st1, out Leq);
                }
                else
                {
                    ((RoomAverageLeq)(templateModel as BAModel).BAPostProcessing.RoomAverage[BACalculation.SuppFunc.L1])
                            .GetAverageLeqPerSource(out Leq_Source, out Leq_st1, out Statu_st1, out Leq);
                }


                if (Leq_Source == null || Leq_st1 == null || Statu_st1 == null || Leq == null)

                {
                    ClearDisplayedValues();
                    return;
                }
                // Source-room rows get the standard deviation check and the 6 dB rule check; the
                // receiving-room rows further down get only the standard deviation check.
                for (int i = 0; i < Leq.GetLength(0); i++)
                {
                    (templateModel as BAModel).BAPostProcessing.CheckStandardDeviation(Leq[i], Statu_st1[i], BACalculation.SuppFunc.L1);
                    (templateModel as BAModel).BAPostProcessing.CheckFor6dBRule(Leq_Source[i], Statu_st1[i]);
                }

                
                // The L2 fetch overwrites Leq, so the L1 rows in Leq are no longer needed once the
                // checks above have run.
                if (standard == BACalculation.SuppStd.ISO)
                {
                    ((RoomAverageLeq)(templateModel as BAModel).BAPostProcessing.RoomAverage[BACalculation.SuppFunc.L2])
                        .GetAverageLeqPerSourceRoundTo01(out Leq_Receiver, out Leq_st, out Statu_st, out Leq);
                }
                else
                {
                    ((RoomAverageLeq)(templateModel as BAModel).BAPostProcessing.RoomAverage[BACalculation.SuppFunc.L2])
                        .GetAverageLeqPerSource(out Leq_Receiver, out Leq_st, out Statu_st, out Leq);
                }

                if (Leq_Receiver == null || Leq_st == null || Statu_st == null || Leq == null)
                {
                    ClearDisplayedValues();
                    return;
                }
                for (int i = 0; i < Leq.GetLength(0); i++)
                {
                    (templateModel as BAModel).BAPostProcessing.CheckStandardDeviation(Leq[i], Statu_st[i], BACalculation.SuppFunc.L2);
                }
            }
            else
            {
                // Remaining cases are ISO facade with a non-traffic formula and airborne or facade
                // under any standard other than ISO, NEN and NEN2006. Each reads a single averaged
                // row for L1 and then for L2, and ISO rounds to 0.1.
                if (standard == BACalculation.SuppStd.ISO)
                {
                    ((RoomAverageLeq)(templateModel as BAModel).BAPostProcessing.RoomAverage[BACalculation.SuppFunc.L1])
                        .GetAverageLeqRoundTo01(out Leq_Source[0], out Leq_st1[0], out Statu_st1[0], out Leq[0]);
                }
                else
                {
                    ((RoomAverageLeq)(templateModel as BAModel).BAPostProcessing.RoomAverage[BACalculation.SuppFunc.L1])
                        .GetAverageLeq(out Leq_Source[0], out Leq_st1[0], out Statu_st1[0], out Leq[0]);
                }

                if (Leq_Source[0] == null || Leq_st1[0] == null || Statu_st1[0] == null || Leq[0] == null)
                {
                    ClearDisplayedValues();
                    return;
                }
                for (int i = 0; i < Leq.GetLength(0); i++)
                {
                    (templateModel as BAModel).BAPostProcessing.CheckStandardDeviation(Leq[i], Statu_st1[i], BACalculation.SuppFunc.L1);
                    (templateModel as BAModel).BAPostProcessing.CheckFor6dBRule(Leq_Source[i], Statu_st1[i]);
                }

                if (standard == BACalculation.SuppStd.ISO)
                {
                    ((RoomAverageLeq)(templateModel as BAModel).BAPostProcessing.RoomAverage[BACalculation.SuppFunc.L2])
                        .GetAverageLeqRoundTo01(out Leq_Receiver[0], out Leq_st[0], out Statu_st[0], out Leq[0]);
                }
                else
                {
                    ((RoomAverageLeq)(templateModel as BAModel).BAPostProcessing.RoomAverage[BACalculation.SuppFunc.L2])
                        .GetAverageLeq(out Leq_Receiver[0], out Leq_st[0], out Statu_st[0], out Leq[0]);
                }

                if (Leq_Receiver[0] == null || Leq_st[0] == null || Statu_st[0] == null || Leq[0] == null)
                {
                    ClearDisplayedValues();
                    return;
                }
                for (int i = 0; i < Leq.GetLength(0); i++)
                {
                    (templateModel as BAModel).BAPostProcessing.CheckStandardDeviation(Leq[i], Statu_st[i], BACalculation.SuppFunc.L2);
                }
            }



            // Airborne D and NR and facade Dls2m, Dtr2m and OILR need no reverberation time. For
            // these the room-correction block is skipped, so TOREL and Testst stay null and Status
            // stays 0.
            bool noRoomCorrection = false;

            if (functionX == BACalculation.SuppTask.Airborne)
            {
                if (selectedReductionParameter == (int)BACalculation.Airb_Formula.D ||
                    selectedReductionParameter == (int)BACalculation.Airb_Formula.NR)
                {
                    noRoomCorrection = true;
                }
            }
            else if (functionX == BACalculation.SuppTask.Facade)
            {
                switch (selectedReductionParameter)
                {
                    case (int)BACalculation.Facade_Formula.Dls2m:
                    case (int)BACalculation.Facade_Formula.Dtr2m:
                    case (int)BACalculation.Facade_Formula.OILR:
                        noRoomCorrection = true;
                        break;
                }
            }

            // Because && binds before ||, several level sources are used for ISO airborne, for any
            // NEN task including impact, and for NEN2006 except impact. A traffic facade formula
            // always gets a single curve.
            int numOfCurves = 1;
            if (functionFalse == false)
            {
                if (standard == BACalculation.SuppStd.ISO && functionX == BACalculation.SuppTask.Airborne ||
                    (standard == BACalculation.SuppStd.NEN || (standard == BACalculation.SuppStd.NEN2006 && functionX != BACalculation.SuppTask.Impact)))
                {
                    numOfCurves = setupParameters["NoOfLevelSources"].ValueInt32;
                }
            }

            // Every curve starts with DATAPRESENT for the impact-source and background statuses;
            // the background correction can change StatusBackground1.
            int[] StatusImpactSource = new int[numOfCurves];
            int[] StatusBackground1 = new int[numOfCurves];
            for (int curve = 0; curve < numOfCurves; curve++)
            {
                StatusImpactSource[curve] = CalculationSupport.DATAPRESENT;
                StatusBackground1[curve] = CalculationSupport.DATAPRESENT;
            }

            // Correction for Background noise
            if (functionFalse == false &&
                setupParameters["CorrectForBackgroundNoise"].ValueBoolean)
            {
                // Runs only when no traffic formula is selected and the setup enables it; the L2
                // arrays and StatusBackground1 are passed by reference so the correction may
                // replace them.
                BackgroundCorrection(ref Leq_Receiver, ref Statu_st, ref StatusBackground1, ref Leq_st);

            }
            if (!noRoomCorrection)
            {
                // With ensemble averaging off (regression, as the relations are loaded), the ensemble
                // curves and status must also be present. Otherwise only the reverberation times, their
                // tolerances and the test flags are required.
                if (ensembleAveraging == EnsembleAveraging.off)
                {
                    ((RoomAverageRT)(templateModel as BAModel).BAPostProcessing.RoomAverage[BACalculation.SuppFunc.T2])
                                                                .GetAverageRTEnsemble(out RSTarr, out TOREL20, out TeststArr, out ensembleCurves, out ensembleStatus);
                    // Any of the five ensemble outputs missing clears the displays and stops, so
                    // reverberation data must be complete before a result is shown.
                    if (RSTarr == null ||
                        TOREL20 == null ||
                        TeststArr == null ||
                        ensembleCurves == null ||
                        ensembleStatus == null)
                    {
                        ClearDisplayedValues();
                        return;
                    }
                }
                else
                {
                    ((RoomAverageRT)(templateModel as BAModel).BAPostProcessing.RoomAverage[BACalculation.SuppFunc.T2])
                                                                .GetAverageRT(out RSTarr, out TOREL20, out TeststArr);
                    if (RSTarr == null ||
                        TOREL20 == null ||
                        TeststArr == null)
                    {
                        ClearDisplayedValues();
                        return;
                    }
                }

                // Row 0 of the reverberation arrays is used when CalculateUsing is exactly "T20";
                // any other string selects row 1.
                if (setupParameters["CalculateUsing"].ValueString == "T20")
                {
                    RT = RSTarr[0];
                    TOREL = TOREL20[0];
                    Testst = TeststArr[0];
                }
                else
                {
                    RT = RSTarr[1];
                    TOREL = TOREL20[1];
                    Testst = TeststArr[1];
                }

                // Status ORs the test flags of every band, so a flag raised in any one band shows
                // in the overall status; for example band flags 0x1 and 0x4 give 0x5.
                Status = 0;
                for (int i = 0; i < Testst.Length; i++)
                {
                    Status |= Testst[i];
                }
            }
            int j, k;

            // For non-impact tasks, a band whose SERIALMEAS bit differs between source and
            // receiving status gets L1L2DIFFSER. A source row with the bit and a receiver row
            // without it gives a nonzero XOR and sets the mark, while both set or both clear give
            // zero. Every row folds into the same DifFold1 band. Statu_st1 must have at least as
            // many rows and bands as Statu_st, and the band count must not exceed the x-axis
            // count.
            if (functionX != BACalculation.SuppTask.Impact)
            {
                for (j = 0; j < Statu_st.Length; j++)
                {
                    for (k = 0; k < Statu_st[0].Length; k++)
                    {
                        if (((Statu_st1[j][k] ^ Statu_st[j][k]) & CalculationSupport.SERIALMEAS) != 0)
                        {
                            DifFold1[k] |= CalculationSupport.L1L2DIFFSER;
                        }
                    }
                }
            }

            int index;

            // Each task's calculator fills Difram, DifFold1 and RI, which are published at once.
            // It then computes three single-number ratings from that same spectrum, each for its
            // own selected rating parameter. Only the ST result of each rating is stored, and only
            // the VP1 call's reference curve, SPL and ST_a go to RefCurveOnOff.
            switch (functionX)
            {
                case BACalculation.SuppTask.Airborne:
                    value_Sound_Insulation_Calc.Calculate_Airborne_Sound_Insulation
                        (standard, (BACalculation.Airb_Formula)selectedReductionParameter,
                        VR, S, T0, ReducedArea,
                        Leq_st1, Statu_st1, StatusImpactSource, Leq_st, Statu_st, StatusBackground1,
                        TOREL, Testst, Status,
                        Difram, DifFold1, out RI);
                    // Airborne and impact results get the reference-curve increment bit stamped
                    // into RI before RI is published; facade results do not.
                    UpdateRefCurveIncrementStatus(ref RI, standard);
                    outputParameterReductionSpectrum.Value = Difram;
                    outputParameters["ReductionStatus"].SetValue(RI);
                    outputParameters["ReductionSpectrumStatus"].SetValue(DifFold1);

                    index = (int)setupParameters["SelectedReductionRatingParameterVP1"].Value;

                    value_Sound_Insulation_Calc.Calc_Airborne_SingleValue(standard,
                                        (BACalculation.Airb_SingleVal)index, VR, S, T0, LocationROI_DnT, Bandwidth,
                                        Difram, DifFold1, iS, iE, RI, refCurve,
                                        out SPL, out ST_a, out ST, out RST, out DiffStat, out dummy);
                    outputParameters["ReductionRatingVP1"].SetValue(ST);


                    // Diflefttosee refers to the same array as refCurve, not a copy.
                    Diflefttosee = refCurve;

                    RefCurveOnOff(Diflefttosee, Difram, SPL, ST_a);

                    index = (int)setupParameters["SelectedReductionRatingParameterVP2"].Value;

                    value_Sound_Insulation_Calc.Calc_Airborne_SingleValue(standard,
                                (BACalculation.Airb_SingleVal)index, VR, S, T0, LocationROI_DnT, Bandwidth,
                                Difram, DifFold1, iS, iE, RI, refCurve,
                                out SPL, out ST_a, out ST, out RST, out DiffStat, out dummy);
                    outputParameters["ReductionRatingVP2"].SetValue(ST);

                    index = (int)setupParameters["SelectedReductionRatingParameterVP3"].Value;

                    value_Sound_Insulation_Calc.Calc_Airborne_SingleValue(standard,
                                (BACalculation.Airb_SingleVal)index, VR, S, T0, LocationROI_DnT, Bandwidth,
                                Difram, DifFold1, iS, iE, RI, refCurve,
                                out SPL, out ST_a, out ST, out RST, out DiffStat, out dummy);
                    outputParameters["ReductionRatingVP3"].SetValue(ST);
                    break;
                case BACalculation.SuppTask.Facade:
                    value_Sound_Insulation_Calc.Calculate_Facade_Sound_Insulation
                        (standard, (BACalculation.Facade_Formula)selectedReductionParameter,
                        VR, S, T0, corrOILR, corrOITL, Cr, CL,
                        Leq_st1, Statu_st1, StatusImpactSource, Leq_st, Statu_st, StatusBackground1,
                        TOREL, Testst, Status,
                        Difram, DifFold1, out RI);
                    // RI is published as the facade calculator returned it, without the
                    // increment-bit update used for the other two tasks.
                    outputParameterReductionSpectrum.Value = Difram;
                    outputParameters["ReductionStatus"].SetValue(RI);
                    outputParameters["ReductionSpectrumStatus"].SetValue(DifFold1);

                    index = (int)setupParameters["SelectedReductionRatingParameterVP1"].Value;


                    // The facade single-value calls also receive the traffic type, which the
                    // airborne and impact calls don't take.
                    value_Sound_Insulation_Calc.Calc_Facade_SingleValue(standard,
                        (BACalculation.Facade_SingleVal)index, VR, S, T0, TrafficType, LocationROIL_DnT, Bandwidth,
                        Difram, DifFold1, iS, iE, RI, refCurve,
                        out SPL, out ST_a, out ST, out RST, out DiffStat, out dummy);

                    outputParameters["ReductionRatingVP1"].SetValue(ST);

                    Diflefttosee = refCurve;

                    RefCurveOnOff(Diflefttosee, Difram, SPL, ST_a);

                    index = (int)setupParameters["SelectedReductionRatingParameterVP2"].Value;
                    value_Sound_Insulation_Calc.Calc_Facade_SingleValue(standard,
                                (BACalculation.Facade_SingleVal)index, VR, S, T0, TrafficType, LocationROIL_DnT, Bandwidth,
                                Difram, DifFold1, iS, iE, RI, refCurve,
                                out SPL, out ST_a, out ST, out RST, out DiffStat, out dummy);
                    outputParameters["ReductionRatingVP2"].SetValue(ST);


                    index = (int)setupParameters["SelectedReductionRatingParameterVP3"].Value;
                    value_Sound_Insulation_Calc.Calc_Facade_SingleValue(standard,
                                (BACalculation.Facade_SingleVal)index, VR, S, T0, TrafficType, LocationROIL_DnT, Bandwidth,
                                Difram, DifFold1, iS, iE, RI, refCurve,
                                out SPL, out ST_a, out ST, out RST, out DiffStat, out dummy);
                    outputParameters["ReductionRatingVP3"].SetValue(ST);
                    break;
                case BACalculation.SuppTask.Impact:
                    value_Impact_calc.Calculate_Impact_Sound_Insulation
                        (standard, (BACalculation.Impact_Formula)selectedReductionParameter,
                        VR, T0, iS, rubberHammerOnOff, Floor,
                        Leq_st, Statu_st, StatusBackground1,
                        TOREL, Testst, Status,
                        Difram, DifFold1, out RI);
                    UpdateRefCurveIncrementStatus(ref RI, standard);
                    outputParameterReductionSpectrum.Value = Difram;
                    outputParameters["ReductionStatus"].SetValue(RI);
                    outputParameters["ReductionSpectrumStatus"].SetValue(DifFold1);

                    index = (int)setupParameters["SelectedReductionRatingParameterVP1"].Value;


                    // The impact single-value calls take no partition area but do take the
                    // rubber-hammer flag and floor type.
                    value_Impact_calc.Calc_Impact_SingleValue(standard,
                        (BACalculation.Impact_SingleVal)index, VR, T0, Bandwidth, rubberHammerOnOff, Floor,
                        Difram, DifFold1, iS, iE, RI, refCurve,
                        out SPL, out ST_a, out ST, out RST, out DiffStat, out dummy);

                    outputParameters["ReductionRatingVP1"].SetValue(ST);



                    Diflefttosee = refCurve;

                    RefCurveOnOff(Diflefttosee, Difram, SPL, ST_a);
                    index = (int)setupParameters["SelectedReductionRatingParameterVP2"].Value;
                    value_Impact_calc.Calc_Impact_SingleValue(standard,
                                (BACalculation.Impact_SingleVal)index, VR, T0, Bandwidth, rubberHammerOnOff, Floor,
                                Difram, DifFold1, iS, iE, RI, refCurve,
                                out SPL, out ST_a, out ST, out RST, out DiffStat, out dummy);
                    outputParameters["ReductionRatingVP2"].SetValue(ST);

                    index = (int)setupParameters["SelectedReductionRatingParameterVP3"].Value;
                    value_Impact_calc.Calc_Impact_SingleValue(standard,
                                (BACalculation.Impact_SingleVal)index, VR, T0, Bandwidth, rubberHammerOnOff, Floor,
                                Difram, DifFold1, iS, iE, RI, refCurve,
                                out SPL, out ST_a, out ST, out RST, out DiffStat, out dummy);
                    outputParameters["ReductionRatingVP3"].SetValue(ST);
                    break;
            }

            // Results are saved only when measurements are supported and no template or project is
            // loading, so recalculations made during loading write nothing.
            if (model.IsLoadingTemplateOrProject == false && measurementsSupported)
            {
                SaveReductionParameters();
            }
        }

        /// <summary>
        /// For standards other than NEN and NEN2006, sets or clears only the
        /// REFCURVEINCREMENTTENTHDB bit of the status according to the ReferenceCurveIncrement
        /// setup parameter, leaving all other bits untouched. OneTenthDB sets the bit and OneDB
        /// clears it. For NEN and NEN2006, and for any other increment value, the status is left
        /// unchanged.
        /// </summary>
        public void UpdateRefCurveIncrementStatus(ref int ReductionStatus, BACalculation.SuppStd standard)
        {
            if (standard != BACalculation.SuppStd.NEN2006 &&
                standard != BACalculation.SuppStd.NEN)
            {
                IParameter reductionIncrementParam = model.SetupParameters["ReferenceCurveIncrement"];
                switch ((ReferenceCurveIncrement)reductionIncrementParam.Value)
                {
                    case ReferenceCurveIncrement.OneTenthDB:
                        ReductionStatus |= (int)CalculationSupport.REFCURVEINCREMENTTENTHDB;
                        break;
                    case ReferenceCurveIncrement.OneDB:
                        ReductionStatus &= ~(int)CalculationSupport.REFCURVEINCREMENTTENTHDB;
                        break;
                }
            }
        }

        /// <summary>
        /// Returns a zero-based source number from a name such as "S2R1": 'R' is found at 2, the
        /// text from 1 with length 1 is "2", and 2 - 1 gives 1. "S12R" gives 11. A name with no
        /// 'R', or whose second character is 'x' or 'z', returns 0, the same as the first source.
        /// int.Parse throws FormatException when the characters before 'R' are not digits.
        /// </summary>
        private int SourceNumber(string name)
        {
            int srcnumr = 0;

            int index = name.IndexOf('R');    // Finding R
            if (index >= 0)
            {
                string ss = name.Substring(1, 1);

                if (ss != "x" && ss != "z")   // if it's not an Rx- or Rz-source
                {
                    srcnumr = int.Parse(name.Substring(1, index - 1)) - 1; // removed S to to leave R <number>
                }
            }
            return srcnumr;
        }

        #region room calculations

        /// <summary>
        /// Writes the parameters into the function's "Data" recording only in Instrument mode,
        /// creating the recording when it is absent. It returns true if writing threw and false on
        /// success. Outside Instrument mode it returns true without writing anything.
        /// </summary>
        protected bool SaveRoomParameters(IPersistentDataFunction function, IParameterCollection parameters)
        {
            if ((ModelMode)systemParameters["ModelMode"].Value == ModelMode.Instrument)
            {
                bool recordingError = false;

                IStorageRecording recording = function.StorageFolder.GetRecording("Data");
                if (recording == null)
                {
                    recording = function.StorageFolder.CreateRecording("Data");
                }

                try
                {
                    ((BAModel)templateModel).WriteRecording(recording, parameters, "");
                }
                catch (Exception)
                {
                    recordingError = true;
                }
                finally
                {
                    // Disposing in finally releases the recording even when WriteRecording throws.
                    if (recording != null)
                    {
                        recording.Dispose();
                        recording = null;
                    }
                }

                return recordingError;
            }

            return true;
        }

        /// <summary>
        /// Returns true, meaning no signal or bad data, unless some short[] parameter value holds
        /// more than a single zero. For example {0} still counts as no signal, while {3} or {0, 0}
        /// returns false. A missing or empty "Data" recording also returns true.
        /// </summary>
        protected bool LoadRoomParameters(IPersistentDataFunction function, IParameterCollection parameters)
        {
            bool noSignalsOrError = true;

            IStorageRecording recording = null;
            ParameterRecording parameterRecording = null;

            recording = function.StorageFolder.GetRecording("Data");
            if (recording != null && recording.Size > 0)
            {
                parameterRecording = new ParameterRecording(model, true, recording, parameters);

                if (parameterRecording != null)
                {
                    IDataDescriptorCollection descriptors = new DataDescriptorCollection();
                    // Parameters are created from the opened recording before Read, so the read
                    // values have targets in the collection.
                    BasicEnvModel.CreateParameters(parameterRecording.OpenRecording, parameters);
                    parameterRecording.Read(descriptors);

                    foreach (IParameter param in parameters)
                    {
                        short[] vs = param.Value as short[];

                        // Values are assumed to be arrays containing always at least one member
                        // Bad data is indicated by setting all members in the value array to zero
                        if (vs != null)
                        {
                            if (vs.Length != 1 || vs[0] != 0)
                            {
                                noSignalsOrError = false;
                                break;
                            }

                            int[] vss = param.Value as int[];
                            if (vss != null)
                            {
                                if (vss.Length != 1 || vss[0] != 0)
                                {
                                    noSignalsOrError = false;
                                    break;
                                }
                            }
                        }
                    }

                    // The break above leaves only the loop, so the recording is still closed once
                    // a signal is found.
                    parameterRecording.Close();
                }
            }

            return noSignalsOrError;
        }


        #endregion

        #region Fix axis descriptor for single channel systems
        /// <summary>
        /// Removes any descriptor at key 13L with the new descriptor's category and then adds the
        /// new one; when none exists, the new descriptor is simply added.
        /// </summary>
        internal void SetAxisDescriptor(IParameter param, AxisDescriptor axisDescriptor)
        {
            IDescriptor descriptor = param.Descriptors[13L, axisDescriptor.Category];
            if (descriptor != null)
            {
                param.Descriptors.Remove(descriptor);
            }

            param.Descriptors.Add(axisDescriptor);
        }
        #endregion

        #region Private functions for undefining parameters
        /// <summary>
        /// Names are built by appending the suffix to the function's enum name, so L1 gives
        /// "L1RelationStatus". If the function is the current BAFunction, the live Leq outputs are
        /// cleared too, and the channel-2 ones only when they exist. signalUI then sets
        /// RelationsLoaded to true.
        /// </summary>
        internal void UndefineRelationParametersLeq(BACalculation.SuppFunc function, bool signalUI)
        {
            int noOfSrc = 1;
            if (Planned(function))
            {
                noOfSrc = setupParameters["NoOfLevelSources"].ValueInt32;
            }

            outputParameters[function + "RelationStatus"].Undefined = true;
            outputParameters[function + "RelationSpectrum"].Undefined = true;

            if (function == (BACalculation.SuppFunc)setupParameters["BAFunction"].Value)
            {
                outputParameters["Leq"].Undefined = true;
                outputParameters["LeqStatus"].Undefined = true;
                IParameter param = outputParameters["Leq-Ch2"];
                if (param != null)
                    param.Undefined = true;
                param = outputParameters["LeqStatus-Ch2"];
                if (param != null)
                    param.Undefined = true;
            }

            if (signalUI)
            {
                outputParameters["RelationsLoaded"].Value = true;
            }
        }

        /// <summary>
        /// Clears the room-average save outputs for the function. When a planned function has more
        /// than one level source and isn't B2, the per-source outputs are cleared too; three
        /// sources for L2 clear S1L2 to S3L2 and their Status outputs.
        /// </summary>
        internal void UndefineRoomParametersLeq(BACalculation.SuppFunc function)
        {
            int noOfSrc = 1;
            if (Planned(function))
            {
                noOfSrc = setupParameters["NoOfLevelSources"].ValueInt32;
            }

            outputParameters[function + "RoomAverageSaveStatus"].Undefined = true;
            outputParameters[function + "RoomAverageSave"].Undefined = true;

            if (noOfSrc > 1 && function != BACalculation.SuppFunc.B2)
            {
                for (int i = 0; i < noOfSrc; i++)
                {
                    string strNo = (i + 1).ToString();

                    outputParameters["S" + strNo + function.ToString() + "Status"].Undefined = true;
                    outputParameters["S" + strNo + function.ToString()].Undefined = true;
                }
            }
            
        }

        /// <summary>
        /// For every name in rtInternalParamNames except "None", clears the relation spectrum and
        /// status and the base output and its status, then clears the room averages and ensemble
        /// regressions. Each of these outputs must exist, as the indexer result is used directly.
        /// </summary>
        internal void UndefineRelationAndRoomParameters()
        {
            string[] rtInternalParamNames = BuildingAcousticsSetupParameterGroup.rtInternalParamNames;
            foreach (string function in rtInternalParamNames)
            {
                if (function != "None")
                {
                    outputParameters[function + "RelationSpectrum"].Undefined = true;
                    outputParameters[function + "RelationStatus"].Undefined = true;
                    outputParameters[function].Undefined = true;
                    outputParameters[function + "Status"].Undefined = true;
                }
            }

            UndefineCommonRoomParameters();
            UndefineEnsambleRoommParameters();
        }

        /// <summary>
        /// Clears the room average and its status for every internal name except "None".
        /// </summary>
        private void UndefineCommonRoomParameters()
        {
            string[] rtInternalParamNames = BuildingAcousticsSetupParameterGroup.rtInternalParamNames;

            foreach (string function in rtInternalParamNames)
            {
                if (function != "None")
                {
                    outputParameters[function + "RoomAverage"].Undefined = true;
                    outputParameters[function + "RoomAverageStatus"].Undefined = true;
                }
            }
        }

        /// <summary>
        /// Besides clearing each regression output and ReverberationDecayRoomAverage, removes the
        /// descriptor found at key 13L from each of them when one is present.
        /// </summary>
        private void UndefineEnsambleRoommParameters()
        {
            string[] rtInternalParamNames = BuildingAcousticsSetupParameterGroup.rtInternalParamNames;
            IParameter Rparam;
            IDescriptor Rdescriptor;

            foreach (string function in rtInternalParamNames)
            {
                if (function != "None")
                {
                    Rparam = outputParameters[function + "RoomAverageRegression"];
                    Rparam.Undefined = true;
                    Rdescriptor = Rparam.Descriptors[13L];
                    if (Rdescriptor != null)
                    {
                        Rparam.Descriptors.Remove(Rdescriptor);
                    }
                }
            }

            Rparam = outputParameters["ReverberationDecayRoomAverage"];
            Rparam.Undefined = true;
            Rdescriptor = Rparam.Descriptors[13L];
            if (Rdescriptor != null)
            {
                Rparam.Descriptors.Remove(Rdescriptor);
            }
        }

        /// <summary>
        /// Reads the recording into the given collection; the using block disposes the
        /// ParameterRecording even when Read throws, and the descriptor collection is local and
        /// discarded afterwards.
        /// </summary>
        private void LoadSaveParametersClone(IParameterCollection saveParametersClone, IStorageRecording recording)
        {
            IDataDescriptorCollection descriptors = new DataDescriptorCollection();

            using (ParameterRecording parameterRecording = new ParameterRecording(model, true, recording, saveParametersClone))
            {
                parameterRecording.Read(descriptors);
            }
        }
        #endregion
    }
}
