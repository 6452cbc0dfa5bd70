using System;
using System.Collections.Generic;
using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    public partial class MeasurementMachineFFTBase : MeasurementMachineBase
    {
        #region Event Handlers
        //
        // ParameterAfterChange event handlers
        //
        // Event Handler: BroadBandFreqWeightAfterChangeHandler ()
        protected virtual void BroadBandFreqWeightAfterChangeHandler(Object sender, ParameterEventArgs eventArgs)
        {
            // Any sender that is not an IParameter is ignored, so nothing is pushed to the
            // frontend and the setup is not marked changed.
            IParameter parameter = sender as IParameter;
            if (parameter == null)
            {
                return;
            }

            // Value and Undefined changes both run the full adjustment. A Localization change only
            // marks the setup as changed, and nothing is sent to the frontend.
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Undefined:
                    BroadBandFreqWeight value = (BroadBandFreqWeight)parameter.Value;

                    // This rebuilds the option lists and values of the related parameters,
                    // including HeadphoneOutput. The headphone adjustment and the frontend writes
                    // below read those rebuilt values, so this call has to come first.
                    AdjustParametersToNewBBFreqWeight(value);   //  This function must be called before all IF for BBfreqWeight !
                    AdjustParametersforHeadphone();

                    // To set the front headphone first:
                    if (measurementsSupported)
                    {
                        // The headphone output is written here, before the broadband weighting
                        // reaches the frontend, and written again after it. Each frontend write
                        // then sees a headphone value that matches the option list that was just
                        // rebuilt.
                        frontend.Settings.HeadphoneOutput = (HeadphoneOutputType)systemParameters["HeadphoneOutput"].Value;
                    }

                    #region V/L/T8 PreWeighting Adjustments
                    //---------------------------------------------------------------------
                    // Description	: Adjust PreWeigting and paramter list based on BB Freq Weighting selected
                    IParameter Fparameter = model.SetupParameters["PreWeighting"];
                    PreWeighting p = (PreWeighting)Fparameter.Value;
                    // Only the first element of the value domain is rewritten. This assumes that
                    // element is an explicit list, and the cast throws if it is not.
                    IValueDomainExplicitList valueDomainList = (IValueDomainExplicitList)Fparameter.ValueDomain.Elements[0];
                    // new prewighting object array
                    Object[] preWeightings = new Object[Fparameter.List.Count];
                    // The options list is rebuilt in place, entry for entry, so it keeps the same
                    // length and order. Only the A/B slot changes meaning. For example, with
                    // the list [B, X] and AZ selected, the list becomes [A, X].
                    switch ((BroadBandFreqWeight)parameter.Value)
                    {

                        case BroadBandFreqWeight.AZ:
                        case BroadBandFreqWeight.AC:
                            // If the BB Frequency weighting is not in BZ/BC then Pre-weighting should not include B
                            for (Int32 statusIndex = 0; statusIndex < Fparameter.List.Count; statusIndex++)
                            {
                                PreWeighting temp = (PreWeighting)Fparameter.List[statusIndex].Value;
                                if (temp == PreWeighting.B)
                                {
                                    preWeightings[statusIndex] = PreWeighting.A;
                                }
                                else
                                {
                                    preWeightings[statusIndex] = temp;
                                }
                            }

                            // The current value is moved along with the list so that it stays a
                            // member of the new domain.
                            if (p == PreWeighting.B)
                                p = PreWeighting.A;
                            break;
                        case BroadBandFreqWeight.BZ:
                        case BroadBandFreqWeight.BC:
                            // If the BB Frequency weighting is in BZ/BC then Pre-weighting should include B
                            for (Int32 statusIndex = 0; statusIndex < Fparameter.List.Count; statusIndex++)
                            {
                                PreWeighting temp = (PreWeighting)Fparameter.List[statusIndex].Value;
                                if (temp == PreWeighting.A)
                                {
                                    preWeightings[statusIndex] = PreWeighting.B;
                                }
                                else
                                {
                                    preWeightings[statusIndex] = temp;
                                }
                            }
                            if (p == PreWeighting.A)
                                p = PreWeighting.B;

                            break;
                    }
                    valueDomainList.ListValues = preWeightings;
                    // When PreWeighting is undefined, the value is kept in currentPreWeighting
                    // instead of being assigned. An Undefined result is never stored there, so the
                    // last real choice survives.
                    if (!Fparameter.Undefined)
                    {
                        Fparameter.Value = p;
                    }
                    else
                    {
                        if (p != PreWeighting.Undefined)
                        {
                            this.currentPreWeighting = p;
                        }
                    }

                    #endregion  V/L/T8 PreWeighting Adjustments
                    if (measurementsSupported)
                    {
                        frontend.Settings.BroadBandFreqWeight = value;
                        // !!!!!ATTENTION!!!!! This is necessary in case Peak is ON,
                        // but the csetup is NOT G!
                        value = frontend.Settings.BroadBandFreqWeight;

                        // The AUX setting may have changed.
                        frontend.Settings.AUXOutput = (AUXOutputType)setupParameters["AuxOutput"].Value;

                        // To set the front headphone first:
                        frontend.Settings.HeadphoneOutput = (HeadphoneOutputType)systemParameters["HeadphoneOutput"].Value;
                    }



                    // <-- change parameter list to match frontend version.
                    DisplayBufferBase.SetBroadBandFreqWeight(model, slowMeasurementOutputs, value);
                    // The slow and fast outputs always receive the same weighting, so their
                    // displays stay consistent.
                    DisplayBufferBase.SetBroadBandFreqWeight(model, fastMeasurementOutputs,  value);

                    // This runs only after the frontend and display buffers are updated, so
                    // follow-up actions see the final weighting.
                    this.ActionsAfterChange();
                    this.SetupParameterChanged(true);
                    break;
                case ParameterChange.LocalName:
                    this.SetupParameterChanged(true);
                    break;
            }
        }

        /// <summary>
        /// Unlock the ToneAssessment Parameter when the measurent go to NT Mode
        /// </summary>
        private void UnlockToneAssessmentOnNT(Object sender, EventArgs e)
        {
            // This handler only ever unlocks. When tone assessment is not allowed, it leaves the
            // current enable state alone and never locks it.
            if (this.isToneAssessmentAllowed)
            {
                toneAssessmentParamEnableDisable.isToneAssessmentAllowed = true;
                toneAssessmentParamEnableDisable.Update();
            }
        }

        // Event Handler: PeakFreqWeightAfterChangeHandler ()
        protected virtual void PeakFreqWeightAfterChangeHandler(Object sender, ParameterEventArgs eventArgs)
        {
            var parameter = sender as IParameter;
            if (parameter == null)
            {
                return;
            }
            // This follows the same pattern as the broadband handler: Value and Undefined push the
            // change to the frontend and the displays, and Localization only marks the setup as
            // changed.
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Undefined:
                    var freqWeight = (FreqWeight)parameter.Value;
                    if (measurementsSupported)
                    {
                        frontend.Settings.PeakFreqWeight = freqWeight;
                        // !!!!!ATTENTION!!!!!:  Necessary in case BB is ON, but the setup is NOT V
                        freqWeight = frontend.Settings.PeakFreqWeight;
                    }
                    // The headphone adjustment runs after the frontend accepts the peak weighting,
                    // because the headphone options depend on the weighting in effect.
                    AdjustParametersforHeadphone();
                    // To set the front headphone first:
                    if (measurementsSupported)
                    {
                        frontend.Settings.HeadphoneOutput = (HeadphoneOutputType)systemParameters["HeadphoneOutput"].Value;
                    }


                    // Without frontend support, the user's own value goes to the displays
                    // unchanged.
                    DisplayBufferBase.SetPeakFreqWeight(model, slowMeasurementOutputs, freqWeight);
                    DisplayBufferBase.SetPeakFreqWeight(model, fastMeasurementOutputs,  freqWeight);
                     ActionsAfterChange();
                    SetupParameterChanged(true);
                    break;
                case ParameterChange.LocalName:
                    SetupParameterChanged(true);
                    break;
            }
        }

        /// <summary>
        /// Change certain parameter settings when the broadband frequency weighting changes.
        /// </summary>
        /// <remarks>
        /// The frequency weighting codes that an end user sees is tied to the broadband frequency weighting code.
        /// For example, when BBFW = V the end user sees the F and S frequency weighting settings presented to him
        /// as V and T8 respectively.  The measurement and BB LEQ calculations are internally mapped to F and S, but
        /// only displayed as V and T8.  This function has no effect on 2250-E or 2270.
        /// </remarks>
        /// <param name="freqWeight">The BB freqWeight setting selected by the end user.</param>
        protected void AdjustParametersToNewBBFreqWeight(BroadBandFreqWeight freqWeight)
        {
            IParameter       parameter;
            FreqWeight       freqWeightValue;
            IValueDomainExplicitList   valueDomainList;
            Object[]         valueList;
            int              j;
            FreqWeight       tempFreqWeight;
            HeadphoneOutputType  tempHeadphone;
            HeadphoneOutputType  headphoneValue;
            Object[]         headphoneList;
            int              iHp, iNonv;
            FreqWeight          freqImpulse;
            int                 k;
            FreqWeight          tempFreqImpulse;
            AUXOutputType       tempAUX;
            AUXOutputType       tempAUX2;
            StatisticsBase     tempStatistBase;
            StatisticsBase     statistValue;
            int                 iStat;
            StatisticsBase     tempSB;
            FreqWeight             freqCpbValue;
            int                   iCpb;
            FreqWeight             tempFreqCpb;

            ToleranceFor toleranceValue;
            String localLAF;
            Int16 iNumTolWin;

            // The BZ/BC and AZ/AC branches are mirror images, and each undoes the other's renaming.
            // Any other broadband weighting leaves every parameter untouched.
            if (freqWeight == BroadBandFreqWeight.BC || freqWeight == BroadBandFreqWeight.BZ)
            {
                //  PeakFreqWeight:
                parameter = setupParameters["PeakFreqWeight"];
                freqWeightValue = (FreqWeight)parameter.Value;
                // Each parameter below follows the same steps. First, take its current value.
                // Next, replace the options in place, keeping their order. Then move the value to
                // its renamed option and re-localize the captions.
                valueDomainList = (IValueDomainExplicitList)parameter.ValueDomain.Elements[0];
                valueList = new object[parameter.List.Count];
                for (j = 0; j < parameter.List.Count; j++)
                {
                    tempFreqWeight = (FreqWeight)parameter.List[j].Value;
                    if (tempFreqWeight == FreqWeight.NoFreqWeight)
                    {
                        valueList[j] = FreqWeight.Z;
                    }
                    else
                    {
                        valueList[j] = tempFreqWeight;
                    }

                }
                valueDomainList.ListValues = valueList;
                model.Localization.Localize(parameter, parameter.Name);
                // The value is moved after the list is replaced, so Z is already a valid option
                // when it is assigned.
                if (freqWeightValue == FreqWeight.NoFreqWeight)
                {
                    parameter.Value = FreqWeight.Z;
                }

                //  HeadphoneOutput:
                parameter = systemParameters["HeadphoneOutput"];
                headphoneValue = (HeadphoneOutputType)parameter.Value;
                valueDomainList = (IValueDomainExplicitList)parameter.ValueDomain.Elements[0];
                //  Initial list to build:
                Object[] objList = new Object[5];
                // The list is reset to this fixed set of five before it is filtered. That way the
                // result does not depend on which branch ran last, because the previous pass
                // already replaced InputZWeighted or InputAWeighted.
                objList[0] = HeadphoneOutputType.AnnotationsOnly;
                objList[1] = HeadphoneOutputType.InputZWeighted;
                objList[2] = HeadphoneOutputType.InputBWeighted;
                objList[3] = HeadphoneOutputType.InputCWeighted;
                objList[4] = HeadphoneOutputType.Input;
                headphoneList = objList;
                valueDomainList.ListValues = headphoneList;
                //  Now restrict list as necc:
                valueList = new Object[parameter.List.Count - 1];
                iHp = 0;
                iNonv = 0;
                for (; iHp < parameter.List.Count; iHp++)
                {
                    tempHeadphone = (HeadphoneOutputType)parameter.List[iHp].Value;
                    //  if new V-weighted BB weighting...
                    if (tempHeadphone == HeadphoneOutputType.InputZWeighted)
                    {
                        valueList[iNonv++] = HeadphoneOutputType.InputAWeighted; //  .. switch InputZWeighted to InputAWeighted
                    }
                    else
                    if (tempHeadphone != HeadphoneOutputType.Input)  //  else preserve 2250-E .. no restrictions:
                    {
                        valueList[iNonv++] = tempHeadphone;
                    }
                }
                // A Input value is moved to InputCWeighted while Input is still in the domain, before the shorter
                // list replaces it.
                if (headphoneValue == HeadphoneOutputType.Input)
                {
                    parameter.Value = HeadphoneOutputType.InputCWeighted;
                }
                valueDomainList.ListValues = valueList;

                // A value of InputZWeighted is changed to InputAWeighted only after the new list is in place, because InputAWeighted is
                // not in the five-entry list.
                if (headphoneValue == HeadphoneOutputType.InputZWeighted)
                {
                    parameter.Value = HeadphoneOutputType.InputAWeighted;
                }
                model.Localization.Localize(parameter, parameter.Name);

                //  SoundRecordingFrequencyWeighting:
                parameter = setupParameters["SoundRecordingFrequencyWeighting"];
                freqImpulse = (FreqWeight)parameter.Value;
                valueDomainList = (IValueDomainExplicitList)parameter.ValueDomain.Elements[0];
                valueList = new Object[parameter.List.Count];
                for (k = 0; k < parameter.List.Count; k++)
                {
                    tempFreqImpulse = (FreqWeight)parameter.List[k].Value;
                    if (tempFreqImpulse == FreqWeight.NoFreqWeight)
                    {
                        valueList[k] = FreqWeight.Z;
                    }
                    else
                    {
                        valueList[k] = tempFreqImpulse;
                    }

                }
                valueDomainList.ListValues = valueList;
                if (freqImpulse == FreqWeight.NoFreqWeight)
                {
                    parameter.Value = FreqWeight.Z;
                }

                model.Localization.Localize(parameter, parameter.Name);

                //  AuxOutput:
                parameter = setupParameters["AuxOutput"];
                tempAUX = (AUXOutputType)parameter.Value;
                valueDomainList = (IValueDomainExplicitList)parameter.ValueDomain.Elements[0];
                valueList = new Object[parameter.List.Count];
                for (int n = 0; n < parameter.List.Count; n++)
                {
                    tempAUX2 = (AUXOutputType)parameter.List[n].Value;
                    // AuxOutput pairs are renamed InputZWeighted to InputAWeighted and IntensityZWeighted to IntensityAWeighted. The AZ/AC branch maps them
                    // back.
                    if (tempAUX2 == AUXOutputType.InputZWeighted)
                    {
                        valueList[n] = AUXOutputType.InputAWeighted;
                    }
                    else
                    if (tempAUX2 == AUXOutputType.IntensityZWeighted)
                    {
                        valueList[n] = AUXOutputType.IntensityAWeighted;
                    }
                    else
                    {
                        valueList[n] = tempAUX2;
                    }
                }
                valueDomainList.ListValues = valueList;
                if (tempAUX == AUXOutputType.InputZWeighted)
                {
                    parameter.Value = AUXOutputType.InputAWeighted;
                }
                else
                if (tempAUX == AUXOutputType.IntensityZWeighted)
                {
                    parameter.Value = AUXOutputType.IntensityAWeighted;
                }

                model.Localization.Localize(parameter, parameter.Name);
                //  StatisticsBase:
                parameter = setupParameters["StatisticsBase"];
                statistValue = (StatisticsBase)parameter.Value;
                valueDomainList = (IValueDomainExplicitList)parameter.ValueDomain.Elements[0];
                valueList = new Object[parameter.List.Count];
                for (iStat = 0; iStat < parameter.List.Count; iStat++)
                {
                    tempSB = (StatisticsBase)parameter.List[iStat].Value;
                    // StatisticsBase pairs are renamed LBeq to Leq, LBF to LAF and LBS to LAS. For example,
                    // [LBeq, LBF, LBS, X] becomes [Leq, LAF, LAS, X].
                    if (tempSB == StatisticsBase.LBeq)
                    {
                        valueList[iStat] = StatisticsBase.Leq;
                    }
                    else
                    if (tempSB == StatisticsBase.LBF)
                    {
                        valueList[iStat] = StatisticsBase.LAF;
                    }
                    else
                    if (tempSB == StatisticsBase.LBS)
                    {
                        valueList[iStat] = StatisticsBase.LAS;
                    }
                    else
                    {
                        valueList[iStat] = tempSB;
                    }
                }
                valueDomainList.ListValues = valueList;
                if (statistValue == StatisticsBase.LBeq)
                {
                    parameter.Value = StatisticsBase.Leq;
                }
                else
                if (statistValue == StatisticsBase.LBF)
                {
                    parameter.Value = StatisticsBase.LAF;
                }
                else
                if (statistValue == StatisticsBase.LBS)
                {
                    parameter.Value = StatisticsBase.LAS;
                }

                model.Localization.Localize(parameter, parameter.Name);

                //  CpbFreqWeight:
                parameter = setupParameters["CpbFreqWeight"];
                // CpbFreqWeight and ToleranceFor may be absent and are skipped if missing. The
                // other parameters are looked up without a check and are assumed to exist.
                if (parameter != null)
                {
                    freqCpbValue = (FreqWeight)parameter.Value;
                    valueDomainList = (IValueDomainExplicitList)parameter.ValueDomain.Elements[0];
                    valueList = new Object[parameter.List.Count];
                    for (iCpb = 0; iCpb < parameter.List.Count; iCpb++)
                    {
                        tempFreqCpb = (FreqWeight)parameter.List[iCpb].Value;
                        if (tempFreqCpb == FreqWeight.NoFreqWeight)
                        {
                            valueList[iCpb] = FreqWeight.Z;
                        }
                        else
                        {
                            valueList[iCpb] = tempFreqCpb;
                        }

                    }
                    valueDomainList.ListValues = valueList;
                    model.Localization.Localize(parameter, parameter.Name);
                    if (freqCpbValue == FreqWeight.NoFreqWeight)
                    {
                        parameter.Value = FreqWeight.Z;
                    }
                }

                #region Tolerance Localization and Adjustments
                //---------------------------------------------------------------------
                // Description	: Readjustment of localization to V/T8 weighting case.
                //
                //  Tolerance:
                parameter = setupParameters["ToleranceFor"];
                if (parameter != null)
                {
                    toleranceValue = (ToleranceFor)parameter.Value;
                    valueDomainList = (IValueDomainExplicitList)parameter.ValueDomain.Elements[0];
                    // The tolerance list is replaced by a fixed set of five options rather than
                    // mapped from the old list. Every other option is dropped.
                    valueList = new Object[5];
                    valueList[0] = ToleranceFor.FFT;
                    valueList[1] = ToleranceFor.LAeq;
                    valueList[2] = ToleranceFor.LAF;
                    valueList[3] = ToleranceFor.AverageRPM;
                    valueList[4] = ToleranceFor.InstantaneousRPM;
                    valueDomainList.ListValues = valueList;
                    model.Localization.Localize(parameter, parameter.Name);

                    // Change weighting List	:
                    if (toleranceValue == ToleranceFor.LBeq)
                    {
                        parameter.Value = ToleranceFor.LAeq;
                    }
                    else
                    if (toleranceValue == ToleranceFor.LBF)
                    {
                        parameter.Value = ToleranceFor.LAF;
                    }
                    else
                    {
                        parameter.Value = toleranceValue;
                    }

                    // Change the Localization Name of Graph for the Edit Tolerance Screen
                    model.OutputParameters["ToleranceResultLACeq"].LocalName = (String)model.SetupParameters["ToleranceCaptionLBeq"].Value;
                    model.OutputParameters["ToleranceResultLACF"].LocalName = (String)model.SetupParameters["ToleranceCaptionLBF"].Value;

                    // Change localization of Tolerance curve
                    localLAF = model.Localization.GetString("GUI.FFTSpectrum.Graph.TWLBF");
                    // Tolerance windows are numbered from 1 up to and including MAX_TOL_WINDOWS.
                    // For example, with 3 windows the keys are TW_LAF1 to TW_LAF3, each captioned
                    // with ToleranceCaption1 to ToleranceCaption3 plus the localized suffix.
                    for (iNumTolWin = 1; iNumTolWin <= MAX_TOL_WINDOWS; iNumTolWin++)
                    {
                        model.OutputParameters["TW_LAF" + iNumTolWin].LocalName = model.SetupParameters["ToleranceCaption" + iNumTolWin].Value + localLAF;     
                    }
                }
                #endregion Tolerance Localization and Adjustments

            }  //  if: BZ or BC
            else
            if (freqWeight == BroadBandFreqWeight.AC || freqWeight == BroadBandFreqWeight.AZ)
            {
                //  PeakFreqWeight --> Change x to Linear and also localization
                parameter = setupParameters["PeakFreqWeight"];
                freqWeightValue = (FreqWeight)parameter.Value;
                valueDomainList = (IValueDomainExplicitList)parameter.ValueDomain.Elements[0];
                valueList = new Object[parameter.List.Count];
                for (j = 0; j < parameter.List.Count; j++)
                {
                    tempFreqWeight = (FreqWeight)parameter.List[j].Value;
                    // This is the reverse of the BZ/BC mapping: A is shown as B.
                    if (tempFreqWeight == FreqWeight.Z)
                    {
                        valueList[j] = FreqWeight.NoFreqWeight;
                    }
                    else
                    {
                        valueList[j] = tempFreqWeight;
                    }

                }
                // Here the value is corrected before localizing, while the BZ/BC branch localizes
                // first. In both branches the list is replaced before the value is set.
                valueDomainList.ListValues = valueList;
                if (freqWeightValue == FreqWeight.Z)
                {
                    parameter.Value = FreqWeight.NoFreqWeight;
                }

                model.Localization.Localize(parameter, parameter.Name);

                //  HeadphoneOutput:
                parameter = systemParameters["HeadphoneOutput"];
                headphoneValue = (HeadphoneOutputType)parameter.Value;
                valueDomainList = (IValueDomainExplicitList)parameter.ValueDomain.Elements[0];
                Object[] objList1 = new Object[5];
                objList1[0] = HeadphoneOutputType.AnnotationsOnly;
                objList1[1] = HeadphoneOutputType.InputZWeighted;
                objList1[2] = HeadphoneOutputType.InputBWeighted;
                objList1[3] = HeadphoneOutputType.InputCWeighted;
                objList1[4] = HeadphoneOutputType.Input;
                headphoneList = objList1;
                valueDomainList.ListValues = headphoneList;

                // This is the same one-Input precondition as the BZ/BC branch. For example, [AnnotationsOnly, InputZWeighted, InputBWeighted,
                // InputCWeighted, Input] becomes [AnnotationsOnly, InputZWeighted, InputBWeighted, InputCWeighted], where InputZWeighted is kept rather than renamed.
                valueList = new Object[parameter.List.Count - 1];
                iHp = 0;
                iNonv = 0;
                for (; iHp < parameter.List.Count; iHp++)
                {
                    tempHeadphone = (HeadphoneOutputType)parameter.List[iHp].Value;
                    // After the reset above the list holds no InputAWeighted, so this branch only matters if
                    // that reset is removed.
                    if (tempHeadphone == HeadphoneOutputType.InputAWeighted)
                    {
                        valueList[iNonv++] = HeadphoneOutputType.InputZWeighted; //  .. switch InputAWeighted to InputZWeighted
                    }
                    else
                    if (tempHeadphone != HeadphoneOutputType.Input)  //  else preserve 2250-L
                    {
                        valueList[iNonv++] = tempHeadphone;
                    }
                }
                if (headphoneValue == HeadphoneOutputType.Input)
                {
                    parameter.Value = HeadphoneOutputType.InputCWeighted;
                }

                valueDomainList.ListValues = valueList;

                // The list that was just built never contains InputAWeighted, so a InputAWeighted value is moved to InputZWeighted to
                // stay valid.
                if (headphoneValue == HeadphoneOutputType.InputAWeighted)
                {
                    parameter.Value = HeadphoneOutputType.InputZWeighted;
                }

                model.Localization.Localize(parameter, parameter.Name);
                //  SoundRecordingFrequencyWeighting:
                parameter = setupParameters["SoundRecordingFrequencyWeighting"];
                freqImpulse = (FreqWeight)parameter.Value;
                valueDomainList = (IValueDomainExplicitList)parameter.ValueDomain.Elements[0];
                valueList = new Object[parameter.List.Count];
                for (k = 0; k < parameter.List.Count; k++)
                {
                    tempFreqImpulse = (FreqWeight)parameter.List[k].Value;
                    if (tempFreqImpulse == FreqWeight.Z)
                    {
                        valueList[k] = FreqWeight.NoFreqWeight;
                    }
                    else
                    {
                        valueList[k] = tempFreqImpulse;
                    }

                }
                valueDomainList.ListValues = valueList;
                if (freqImpulse == FreqWeight.Z)
                {
                    parameter.Value = FreqWeight.NoFreqWeight;
                }

                model.Localization.Localize(parameter, parameter.Name);

                //  AuxOutput:
                parameter = setupParameters["AuxOutput"];
                tempAUX = (AUXOutputType)parameter.Value;
                valueDomainList = (IValueDomainExplicitList)parameter.ValueDomain.Elements[0];
                valueList = new Object[parameter.List.Count];
                for (int n = 0; n < parameter.List.Count; n++)
                {
                    tempAUX2 = (AUXOutputType)parameter.List[n].Value;
                    // These AuxOutput mappings reverse the BZ/BC branch: InputAWeighted to InputZWeighted and IntensityAWeighted to IntensityZWeighted.
                    if (tempAUX2 == AUXOutputType.InputAWeighted)
                    {
                        valueList[n] = AUXOutputType.InputZWeighted;
                    }
                    else
                    if (tempAUX2 == AUXOutputType.IntensityAWeighted)
                    {
                        valueList[n] = AUXOutputType.IntensityZWeighted;
                    }
                    else
                    {
                        valueList[n] = tempAUX2;
                    }
                }
                valueDomainList.ListValues = valueList;
                if (tempAUX == AUXOutputType.InputAWeighted)
                {
                    parameter.Value = AUXOutputType.InputZWeighted;
                }
                else
                if (tempAUX == AUXOutputType.IntensityAWeighted)
                {
                    parameter.Value = AUXOutputType.IntensityZWeighted;
                }

                model.Localization.Localize(parameter, parameter.Name);
                //  StatisticsBase:
                parameter = setupParameters["StatisticsBase"];
                tempStatistBase = (StatisticsBase)parameter.Value;
                valueDomainList = (IValueDomainExplicitList)parameter.ValueDomain.Elements[0];
                valueList = new Object[parameter.List.Count];
                for (iStat = 0; iStat < parameter.List.Count; iStat++)
                {
                    tempSB = (StatisticsBase)parameter.List[iStat].Value;
                    // These StatisticsBase mappings reverse the BZ/BC branch: Leq to LBeq, LAF to LBF and
                    // LAS to LBS.
                    if (tempSB == StatisticsBase.Leq)
                    {
                        valueList[iStat] = StatisticsBase.LBeq;
                    }
                    else
                    if (tempSB == StatisticsBase.LAF)
                    {
                        valueList[iStat] = StatisticsBase.LBF;
                    }
                    else
                    if (tempSB == StatisticsBase.LAS)
                    {
                        valueList[iStat] = StatisticsBase.LBS;
                    }
                    else
                    {
                        valueList[iStat] = tempSB;
                    }
                }
                valueDomainList.ListValues = valueList;
                if (tempStatistBase == StatisticsBase.Leq)
                {
                    parameter.Value = StatisticsBase.LBeq;
                }
                else
                if (tempStatistBase == StatisticsBase.LAF)
                {
                    parameter.Value = StatisticsBase.LBF;
                }
                else
                if (tempStatistBase == StatisticsBase.LAS)
                {
                    parameter.Value = StatisticsBase.LBS;
                }

                model.Localization.Localize(parameter, parameter.Name);

                //  CpbFreqWeight:
                parameter = setupParameters["CpbFreqWeight"];
                if (parameter != null)
                {
                    freqCpbValue = (FreqWeight)parameter.Value;
                    valueDomainList = (IValueDomainExplicitList)parameter.ValueDomain.Elements[0];
                    valueList = new Object[parameter.List.Count];
                    for (iCpb = 0; iCpb < parameter.List.Count; iCpb++)
                    {
                        tempFreqCpb = (FreqWeight)parameter.List[iCpb].Value;
                        if (tempFreqCpb == FreqWeight.Z)
                        {
                            valueList[iCpb] = FreqWeight.NoFreqWeight;
                        }
                        else
                        {
                            valueList[iCpb] = tempFreqCpb;
                        }

                    }
                    valueDomainList.ListValues = valueList;
                    if (freqCpbValue == FreqWeight.Z)
                    {
                        parameter.Value = FreqWeight.NoFreqWeight;
                    }

                    model.Localization.Localize(parameter, parameter.Name);
                }

                #region Tolerance Localization and Adjustments
                //---------------------------------------------------------------------
                // Description	: Readjustment of localization to A/F weighting case.
                //
                //  Tolerance:
                parameter = setupParameters["ToleranceFor"];
                if (parameter != null)
                {
                    toleranceValue = (ToleranceFor)parameter.Value;
                    valueDomainList = (IValueDomainExplicitList)parameter.ValueDomain.Elements[0];
                    // This is the fixed A/F set: the B-type options replace LACeq and LACF.
                    valueList = new Object[5];
                    valueList[0] = ToleranceFor.FFT;
                    valueList[1] = ToleranceFor.LBeq;
                    valueList[2] = ToleranceFor.LBF;
                    valueList[3] = ToleranceFor.AverageRPM;
                    valueList[4] = ToleranceFor.InstantaneousRPM;
                    valueDomainList.ListValues = valueList;
                    model.Localization.Localize(parameter, parameter.Name);

                    // Change weighting List	:
                    if (toleranceValue == ToleranceFor.LAeq)
                    {
                        parameter.Value = ToleranceFor.LBeq;
                    }
                    else
                    if (toleranceValue == ToleranceFor.LAF)
                    {
                        parameter.Value = ToleranceFor.LBF;
                    }
                    else
                    {
                        parameter.Value = toleranceValue;
                    }

                    // Change the Localization Name of Graph for the Edit Tolerance Screen
                    model.OutputParameters["ToleranceResultLACeq"].LocalName = (String)model.SetupParameters["ToleranceCaptionLAeq"].Value;
                    model.OutputParameters["ToleranceResultLACF"].LocalName = (String)model.SetupParameters["ToleranceCaptionLAF"].Value;

                    // Change localization of Tolerance curve
                    localLAF = model.Localization.GetString("GUI.FFTSpectrum.Graph.TWLAF");
                    for (iNumTolWin = 1; iNumTolWin <= MAX_TOL_WINDOWS; iNumTolWin++)
                    {
                        model.OutputParameters["TW_LAF" + iNumTolWin].LocalName = model.SetupParameters["ToleranceCaption" + iNumTolWin].Value + localLAF;
                    }
                }
                #endregion Tolerance Localization and Adjustments

            }  //  if: A or AZ/AC
        }  //  void  AdjustParametersToNewBBFreqWeight (BroadBandFreqWeight freqWeight)


        private void LACFAfterChangeHandler(Object sender, ParameterEventArgs eventArgs)
        {
            var parameter = sender as IParameter;
            if ((parameter==null) && parameter.Undefined)
            {
                return;
            }
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Undefined:
                    // Tolerance is not re-checked while a measurement is running or being reset.
                    // In those states the check is left to the running measurement.
                    if (!this.IsRunning() && !isResetMeasurement)
                    {
                        // The flag is set only for the duration of the call, so postProcessing can
                        // tell this path from other callers. If the check throws, the flag stays
                        // set.
                        postProcessing.isCallFromLACF = true;
                        postProcessing.CheckToleranceExceedance(false);
                        postProcessing.isCallFromLACF = false;
                    }
                    break;
            }
        }

        #endregion Event Handlers

    }  //  public class MeasurementMachineFFTBase : MeasurementMachineBase
}
