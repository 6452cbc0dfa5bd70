/*
 * Turns per-band Leq levels into noise ratings (NC, NR, RC, NCB) with their curves and criteria
 * texts, plus loudness, and writes each result to the model's output parameters. The levels come
 * from the live "CPBLACZeq" parameter, or from its "-Result" copy in logging templates. Work is
 * event-driven: adding or removing a listener on any output, a change of the levels, and changes
 * to setup or system parameters each lead here. A rating is computed only when its own outputs
 * have AfterChange listeners. SetStatusIndication first writes a bit set to "NoiseSelection" from
 * listener counts, and recalculation then reads those bits back and updates them. Initialize,
 * called by the constructor, wires every handler, and Dispose removes the same set by name.
 */
using System;
using System.Text;

using PRIROLOR.Platform.Utility;
using PRIROLOR.BasicEnv.Hardware;
using PRIROLOR.BasicEnv.Application;
using PRIROLOR.BasicEnv.Calculations;
using System.Reflection;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    /// <summary>
    /// Derives noise ratings, room and balanced noise criteria, their curves and loudness from the
    /// CPB Leq band levels. It keeps the "NoiseSelection" status bits in step with which outputs
    /// currently have listeners.
    /// </summary>
    public class PostProcessingNoise
    {
        const int MAX_LEQ_EVENT_HANDLERS = 2;
        /// <summary>
        /// Threshold for output parameters: a count of at least 1 means some consumer is attached
        /// to that output. Every status indicator and every out-of-range check compares against it.
        /// </summary>
        const int MAX_NOISE_EVENT_HANDLERS = 1;
        /// <summary>
        /// Correction passed to the loudness calculation. Only CalculateSoundFieldCorrection sets
        /// it and only ReCalculateLoudness reads it. Construction does not call
        /// CalculateSoundFieldCorrection, so the value stays 0 until a watched setup or system
        /// parameter changes.
        /// </summary>
        short soundFieldCorrection;
        protected ITemplateModelSupport model;
        /// <summary>
        /// Fixed at construction. It chooses the source of the levels and which handlers Initialize
        /// wires, and Dispose relies on the same value to remove exactly those handlers.
        /// </summary>
        bool isLoggingTemplate;
        /// <summary>
        /// Used only to read the running elapsed time by reflection in ReCalculate(String).
        /// </summary>
        private IMeasurementMachine measurementMachine;
        protected bool disposed;
        private bool suspendUpdate;

        /// <summary>
        /// Set by ActualLeqCPBParameter, not by Initialize. It stays null until
        /// SetStatusIndication, MeasurementMachine_EventChanged or ReCalculate first runs, and the
        /// status indicator properties dereference it without a null check.
        /// </summary>
        private IParameter parameterLzeq;

        /// <summary>
        /// NC outputs: the rating value, its per-band curve, and the decisive band. The NR fields
        /// below follow the same pattern.
        /// </summary>
        private IParameter paramNC;
        private IParameter paramNC_Curve;
        private IParameter paramNCDecisiveBand;

        /// <summary>
        /// The calculators are created once with the object and reused for every recalculation.
        /// </summary>
        private NoiseCriterion noiseCriterion = new NoiseCriterion();

        private IParameter paramNR;
        private IParameter paramNR_Curve;
        private IParameter paramNRDecisiveBand;

        private NoiseRating noiseRating = new NoiseRating();

        /// <summary>
        /// RC outputs: the rating, a localized criteria text and five per-band curves. The NCB
        /// fields below have the same shape.
        /// </summary>
        private IParameter paramRC;
        private IParameter paramRCCriteria;
        private IParameter paramRCref_Curve;
        private IParameter paramRCrumbly_Curve;
        private IParameter paramRChissy_Curve;
        private IParameter paramRCrv1_Curve;
        private IParameter paramRCrv2_Curve;

        private RoomCriterion roomCriterionObj = new RoomCriterion();

        private IParameter paramNCB;
        private IParameter paramNCBCriteria;
        private IParameter paramNCBref_Curve;
        private IParameter paramNCBrumbly_Curve;
        private IParameter paramNCBhissy_Curve;
        private IParameter paramNCBrv1_Curve;
        private IParameter paramNCBrv2_Curve;

        private BalancedNoiseCriterion balancednoiseCriterion = new BalancedNoiseCriterion();

        private IParameter paramLoudness;
        private IParameter paramLoudnessLevel;
        /// <summary>
        /// Written with the full name because an unqualified Loudness inside this namespace
        /// resolves to the enclosing Application namespace's Loudness enum, which is read from
        /// CPBLoudness in CalculateSoundFieldCorrection.
        /// </summary>
        private PRIROLOR.BasicEnv.Calculations.Loudness loudness = new PRIROLOR.BasicEnv.Calculations.Loudness();
        #region Constructor

        /// <summary>
        /// Initialize dereferences each parameter it looks up, so the model must already contain
        /// all of them when this runs. No status bits or results are computed here; the first ones
        /// come from later events.
        /// </summary>
        public PostProcessingNoise(ITemplateModelSupport model, bool isLoggingTemplate, IMeasurementMachine measurementMachine)
        {
            this.model = model;
            this.isLoggingTemplate = isLoggingTemplate;
            this.measurementMachine = measurementMachine;
            Initialize(false);
        }

        /// <summary>
        /// Wired only in non-logging templates, on AfterChange of the live levels. New or undefined
        /// levels re-run every rating. An EventRegister part clears all outputs to their no-value
        /// markers instead, and every other part is ignored.
        /// </summary>
        private void LeqAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;
            if (parameter == null)
                return;

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Undefined:
                    // Goes through the public ReCalculate, which ignores its argument and
                    // re-checks every rating.
                    ReCalculate(parameter);
                    break;

                case ParameterChange.EventRegister:
                    // Writes the no-value markers and undefined states rather than computing
                    // anything.
                    ResetParameters();
                    break;
            }
        }

        /// <summary>
        /// Logging templates compute from the "-Result" copy of the levels instead of the live
        /// "CPBLACZeq". This is re-evaluated before each use.
        /// </summary>
        private void ActualLeqCPBParameter()
        {
            parameterLzeq = model.OutputParameters["CPBLACZeq"];
            if (isLoggingTemplate)
                parameterLzeq = model.OutputParameters["CPBLACZeq-Result"];
        }
        /// <summary>
        /// Rebuilds the whole "NoiseSelection" value from listener counts and logging setup.
        /// Because it starts from 0, any SpectrumDataNotInLUT bit that a ReCalculate method set
        /// earlier is dropped until the next recalculation raises it again.
        /// </summary>
        private void SetStatusIndication()
        {
            // The indicator properties below read the parameterLzeq field, so it must point at the
            // current source before they run.
            ActualLeqCPBParameter();

            int outLinearNoiseSelections = 0;

            // The four rating indicators are ORed into one bit set. NoiseNone is added only when
            // none of them contributes a bit, and loudness is added after that check so it never
            // suppresses NoiseNone.
            outLinearNoiseSelections = StatusIndicatorNC | StatusIndicatorNR | StatusIndicatorNCB | StatusIndicatorRC;

            if (outLinearNoiseSelections == 0)
                outLinearNoiseSelections |= (int)NoiseSelectionStatus.NoNoiseParameterSelected;

            outLinearNoiseSelections |= StatusIndicatorLoudness;

            // Names of the three setup slots that hold which parameters a logging template
            // records. They are compared as strings with "CPBLACZeq-Profile".
            string paramName1 = "CpbLoggingParameter1";
            string paramName2 = "CpbLoggingParameter2";
            string paramName3 = "CpbLoggingParameter3";

            if (isLoggingTemplate)
            {
                // Both selectors are read only in logging templates. The nested checks run only
                // when the CpbLoggingSelector lookup is not null.
                IParameter param = model.SetupParameters["CpbLoggingSelector"];
                IParameter resultSelectorParam = model.SetupParameters["ResultSelector"];

                if (param != null)
                {
                    // With three logged parameters, NoisePB is set only when none of the three
                    // slots logs "CPBLACZeq-Profile". With one logged parameter, the slots are not
                    // checked. In both cases the PFR result group never gets NoisePB.
                    if ((ParametersToLog)param.Value == ParametersToLog.Selected)
                    {
                        if (model.SetupParameters[paramName1].ValueString != "CPBLACZeq-Profile"
                            && model.SetupParameters[paramName2].ValueString != "CPBLACZeq-Profile"
                            && model.SetupParameters[paramName3].ValueString != "CPBLACZeq-Profile")
                        {
                            // Example: with Selected and no slot set to "CPBLACZeq-Profile", a
                            // ResultSelector at Logged sets LZeqNotLogged, while a ResultSelector
                            // at Total leaves it clear.
                            if ((OutputParameterGroupIndex)resultSelectorParam.Value != OutputParameterGroupIndex.Total)
                            {
                                outLinearNoiseSelections |= (int)NoiseSelectionStatus.LZeqNotLogged;
                            }
                        }
                    }
                    else if ((ParametersToLog)param.Value == ParametersToLog.All)
                        if ((OutputParameterGroupIndex)resultSelectorParam.Value != OutputParameterGroupIndex.Total)
                        {
                            outLinearNoiseSelections |= (int)NoiseSelectionStatus.LZeqNotLogged;
                        }
                }

            }
            // This write is what ReCalculate and MeasurementMachine_EventChanged read back, so it
            // must happen before either of them runs.
            model.OutputParameters["NoiseSelection"].SetValue(outLinearNoiseSelections);
        }

        /// <summary>
        /// Reads only listener counts, never any values. Example: with 2 Leq listeners and 1 on
        /// NC_Curve the result is LZeqAndNCSelected; with 1 Leq listener it is OnlyNoiseSelected
        /// instead. A listener on NC or NCDecisiveBand adds NoiseParamonValuePanel on its own.
        /// </summary>
        private int StatusIndicatorNC
        {
            get
            {
                int outNoiseSelections = 0;

                // "Above or at afterchangeCount" listeners on the Leq parameter means something
                // besides this class also consumes the levels. The curve is then reported as NC;
                // otherwise only the Linear bit is raised for it.
                if (parameterLzeq.NumberAfterChangeEventHandlers >= afterchangeCount && paramNC_Curve.NumberAfterChangeEventHandlers >= MAX_NOISE_EVENT_HANDLERS)
                    outNoiseSelections |= (int)NoiseSelectionStatus.LZeqAndNCSelected;

                // This is the complement of the Leq test above, so at most one of
                // LZeqAndNCSelected and OnlyNoiseSelected comes from this property.
                if (parameterLzeq.NumberAfterChangeEventHandlers < afterchangeCount && paramNC_Curve.NumberAfterChangeEventHandlers >= MAX_NOISE_EVENT_HANDLERS)
                    outNoiseSelections |= (int)NoiseSelectionStatus.OnlyNoiseSelected;

                // This is independent of the curve tests, so a value-panel listener alone can make
                // the indicator non-zero and suppress NoNoiseParameterSelected.
                if (paramNC.NumberAfterChangeEventHandlers >= MAX_NOISE_EVENT_HANDLERS || paramNCDecisiveBand.NumberAfterChangeEventHandlers >= MAX_NOISE_EVENT_HANDLERS)
                    outNoiseSelections |= (int)NoiseSelectionStatus.NoiseParamonValuePanel;

                return outNoiseSelections;
            }
        }

        /// <summary>
        /// Same rules as StatusIndicatorNC, applied to the NR outputs. OnlyNoiseSelected and
        /// NoiseParamonValuePanel are shared bits, so after the OR in SetStatusIndication they no
        /// longer show which rating raised them.
        /// </summary>
        private int StatusIndicatorNR
        {
            get
            {
                int outNoiseSelections = 0;

                if (parameterLzeq.NumberAfterChangeEventHandlers >= afterchangeCount && paramNR_Curve.NumberAfterChangeEventHandlers >= MAX_NOISE_EVENT_HANDLERS)
                    outNoiseSelections |= (int)NoiseSelectionStatus.LZeqAndNRSelected;

                if (parameterLzeq.NumberAfterChangeEventHandlers < afterchangeCount && paramNR_Curve.NumberAfterChangeEventHandlers >= MAX_NOISE_EVENT_HANDLERS)
                    outNoiseSelections |= (int)NoiseSelectionStatus.OnlyNoiseSelected;

                if (paramNR.NumberAfterChangeEventHandlers >= MAX_NOISE_EVENT_HANDLERS || paramNRDecisiveBand.NumberAfterChangeEventHandlers >= MAX_NOISE_EVENT_HANDLERS)
                    outNoiseSelections |= (int)NoiseSelectionStatus.NoiseParamonValuePanel;

                return outNoiseSelections;
            }
        }

        /// <summary>
        /// A listener on any one of the five NCB curves counts. For the value-panel bit, the
        /// criteria text takes the place that the decisive band has for NC and NR.
        /// </summary>
        private int StatusIndicatorNCB
        {
            get
            {
                int outNoiseSelections = 0;

                if (parameterLzeq.NumberAfterChangeEventHandlers >= afterchangeCount)
                {
                    if (paramNCBref_Curve.NumberAfterChangeEventHandlers >= MAX_NOISE_EVENT_HANDLERS
                    || paramNCBrumbly_Curve.NumberAfterChangeEventHandlers >= MAX_NOISE_EVENT_HANDLERS
                    || paramNCBhissy_Curve.NumberAfterChangeEventHandlers >= MAX_NOISE_EVENT_HANDLERS
                    || paramNCBrv1_Curve.NumberAfterChangeEventHandlers >= MAX_NOISE_EVENT_HANDLERS
                    || paramNCBrv2_Curve.NumberAfterChangeEventHandlers >= MAX_NOISE_EVENT_HANDLERS
                        )
                        outNoiseSelections |= (int)NoiseSelectionStatus.LZeqAndNCBSelected;
                }

                if (parameterLzeq.NumberAfterChangeEventHandlers < afterchangeCount)
                {
                    if (paramNCBref_Curve.NumberAfterChangeEventHandlers >= MAX_NOISE_EVENT_HANDLERS
                    || paramNCBrumbly_Curve.NumberAfterChangeEventHandlers >= MAX_NOISE_EVENT_HANDLERS
                    || paramNCBhissy_Curve.NumberAfterChangeEventHandlers >= MAX_NOISE_EVENT_HANDLERS
                    || paramNCBrv1_Curve.NumberAfterChangeEventHandlers >= MAX_NOISE_EVENT_HANDLERS
                    || paramNCBrv2_Curve.NumberAfterChangeEventHandlers >= MAX_NOISE_EVENT_HANDLERS
                        )
                        outNoiseSelections |= (int)NoiseSelectionStatus.OnlyNoiseSelected;
                }

                if (paramNCB.NumberAfterChangeEventHandlers >= MAX_NOISE_EVENT_HANDLERS || paramNCBCriteria.NumberAfterChangeEventHandlers >= MAX_NOISE_EVENT_HANDLERS)
                    outNoiseSelections |= (int)NoiseSelectionStatus.NoiseParamonValuePanel;

                return outNoiseSelections;
            }
        }

        /// <summary>
        /// Mirrors StatusIndicatorNCB for the RC curves, the RC value and the RC criteria text.
        /// </summary>
        private int StatusIndicatorRC
        {
            get
            {
                int outNoiseSelections = 0;

                if (parameterLzeq.NumberAfterChangeEventHandlers >= afterchangeCount)
                {
                    if (paramRCref_Curve.NumberAfterChangeEventHandlers >= MAX_NOISE_EVENT_HANDLERS
                    || paramRCrumbly_Curve.NumberAfterChangeEventHandlers >= MAX_NOISE_EVENT_HANDLERS
                    || paramRChissy_Curve.NumberAfterChangeEventHandlers >= MAX_NOISE_EVENT_HANDLERS
                    || paramRCrv1_Curve.NumberAfterChangeEventHandlers >= MAX_NOISE_EVENT_HANDLERS
                    || paramRCrv2_Curve.NumberAfterChangeEventHandlers >= MAX_NOISE_EVENT_HANDLERS
                        )
                        outNoiseSelections |= (int)NoiseSelectionStatus.LZeqAndRCSelected;
                }

                if (parameterLzeq.NumberAfterChangeEventHandlers < afterchangeCount)
                {
                    if (paramRCref_Curve.NumberAfterChangeEventHandlers >= MAX_NOISE_EVENT_HANDLERS
                    || paramRCrumbly_Curve.NumberAfterChangeEventHandlers >= MAX_NOISE_EVENT_HANDLERS
                    || paramRChissy_Curve.NumberAfterChangeEventHandlers >= MAX_NOISE_EVENT_HANDLERS
                    || paramRCrv1_Curve.NumberAfterChangeEventHandlers >= MAX_NOISE_EVENT_HANDLERS
                    || paramRCrv2_Curve.NumberAfterChangeEventHandlers >= MAX_NOISE_EVENT_HANDLERS
                        )
                        outNoiseSelections |= (int)NoiseSelectionStatus.OnlyNoiseSelected;
                }

                if (paramRC.NumberAfterChangeEventHandlers >= MAX_NOISE_EVENT_HANDLERS || paramRCCriteria.NumberAfterChangeEventHandlers >= MAX_NOISE_EVENT_HANDLERS)
                    outNoiseSelections |= (int)NoiseSelectionStatus.NoiseParamonValuePanel; //Parameter with eventhandler

                return outNoiseSelections;
            }
        }
        /// <summary>
        /// Either loudness output with at least one listener raises LoudnessSelected.
        /// SetStatusIndication adds this bit after the NoNoiseParameterSelected test.
        /// </summary>
        private int StatusIndicatorLoudness
        {
            get
            {
                int outLoudnessSelections = 0;
                if (paramLoudness.NumberAfterChangeEventHandlers >= MAX_NOISE_EVENT_HANDLERS || paramLoudnessLevel.NumberAfterChangeEventHandlers >= MAX_NOISE_EVENT_HANDLERS)
                {
                    outLoudnessSelections |= (int)NoiseSelectionStatus.LoudnessSelected;
                }
                return outLoudnessSelections;
            }
        }

        /// <summary>
        /// The rating is computed only when at least one of its outputs has a listener, so
        /// unobserved ratings cost nothing.
        /// </summary>
        private void CalculateNC()
        {
            // A count above 0 is the same test as at least MAX_NOISE_EVENT_HANDLERS. Unlike the
            // status indicators, this gate tolerates null fields.
            if ((paramNC != null && paramNC.NumberAfterChangeEventHandlers > 0)
                || (paramNCDecisiveBand != null && paramNCDecisiveBand.NumberAfterChangeEventHandlers > 0)
                || (paramNC_Curve != null && paramNC_Curve.NumberAfterChangeEventHandlers > 0)
            )
            {
                // "NC" matches the first name group in ReCalculate(String), which then runs
                // ReCalculateNC only.
                ReCalculate("NC");
            }
        }

        /// <summary>
        /// Same gate as CalculateNC over the three NR outputs. It dispatches with "NR".
        /// </summary>
        private void CalculateNR()
        {
            if ((paramNR != null && paramNR.NumberAfterChangeEventHandlers > 0)
                || (paramNRDecisiveBand != null && paramNRDecisiveBand.NumberAfterChangeEventHandlers > 0)
                || (paramNR_Curve != null && paramNR_Curve.NumberAfterChangeEventHandlers > 0)
            )
            {
                ReCalculate("NR");
            }
        }

        private void CalculateNCB()
        {
            // All seven NCB outputs count here, including the criteria text and both RV curves.
            if ((paramNCB != null && paramNCB.NumberAfterChangeEventHandlers > 0)
                || (paramNCBCriteria != null && paramNCBCriteria.NumberAfterChangeEventHandlers > 0)
                || (paramNCBref_Curve != null && paramNCBref_Curve.NumberAfterChangeEventHandlers > 0)
                || (paramNCBrumbly_Curve != null && paramNCBrumbly_Curve.NumberAfterChangeEventHandlers > 0)
                || (paramNCBhissy_Curve != null && paramNCBhissy_Curve.NumberAfterChangeEventHandlers > 0)
                || (paramNCBrv1_Curve != null && paramNCBrv1_Curve.NumberAfterChangeEventHandlers > 0)
                || (paramNCBrv2_Curve != null && paramNCBrv2_Curve.NumberAfterChangeEventHandlers > 0)
            )
            {
                ReCalculate("NCB");
            }
        }

        private void CalculateRC()
        {
            // Same seven-output gate as CalculateNCB, applied to the RC outputs.
            if ((paramRC != null && paramRC.NumberAfterChangeEventHandlers > 0)
                || (paramRCCriteria != null && paramRCCriteria.NumberAfterChangeEventHandlers > 0)
                || (paramRCref_Curve != null && paramRCref_Curve.NumberAfterChangeEventHandlers > 0)
                || (paramRCrumbly_Curve != null && paramRCrumbly_Curve.NumberAfterChangeEventHandlers > 0)
                || (paramRChissy_Curve != null && paramRChissy_Curve.NumberAfterChangeEventHandlers > 0)
                || (paramRCrv1_Curve != null && paramRCrv1_Curve.NumberAfterChangeEventHandlers > 0)
                || (paramRCrv2_Curve != null && paramRCrv2_Curve.NumberAfterChangeEventHandlers > 0)
            )
            {
                ReCalculate("RC");
            }
        }

        /// <summary>
        /// Loudness is defined here only for third-octave bands. With octave bands this leaves the
        /// loudness outputs unchanged; ReCalculateLoudness is what marks them undefined.
        /// </summary>
        private void CalculateLoudness()
        {
            // If this lookup gives null, loudness is skipped and its outputs keep whatever they
            // held.
            IParameter parameterBandwidth = model.SetupParameters["CPBBandwidth"];
            if (parameterBandwidth != null)
            {
                CpbBandwidth bandwidthParameter = (CpbBandwidth)parameterBandwidth.Value;
                if (bandwidthParameter == CpbBandwidth.ThirdOctaves)
                {
                    if ((paramLoudness != null && paramLoudness.NumberAfterChangeEventHandlers > 0)
                        || (paramLoudnessLevel != null && paramLoudnessLevel.NumberAfterChangeEventHandlers > 0)
                       )
                    {
                        // ReCalculate reads CPBBandwidth again, and ReCalculateLoudness repeats
                        // the third-octave check by comparing the enum name as a string.
                        ReCalculate("Loudness");
                    }
                }
            }
        }

        /// <summary>
        /// The parameter argument is not used. Every rating is re-checked and each one recalculates
        /// only if it has listeners.
        /// </summary>
        public void ReCalculate(IParameter parameter)
        {
            CalculateNC();
            CalculateNR();
            CalculateNCB();
            CalculateRC();
            CalculateLoudness();
        }

        /// <summary>
        /// Wired only in logging templates. A change in which parameters are logged re-derives the
        /// status bits only; no rating is recalculated here.
        /// </summary>
        protected virtual void CpbLoggingSelectorAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;
            if (parameter == null)
                return;

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Undefined:
                    SetStatusIndication();
                    break;
            }

        }
        /// <summary>
        /// This is the threshold of Leq AfterChange listeners that the status indicators compare
        /// against. It is the same value as MAX_LEQ_EVENT_HANDLERS but is kept as a separate field.
        /// </summary>
        private int afterchangeCount = 2;
        /// <summary>
        /// Only value changes are handled here. Switching to the Profile group also clears the
        /// derived results, so stale ratings are not shown.
        /// </summary>
        void ResultSelector_AfterChange(object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;
            if (parameter == null)
                return;

            // Undefined changes of the selector are ignored. Only a new value re-derives status.
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                    OutputParameterGroupIndex resultSelector = (OutputParameterGroupIndex)parameter.Value;

                        // This runs before the reset so that the LZeqNotLogged bit already matches
                        // the new group.
                        SetStatusIndication();

                        // Only the Logged group clears the outputs. Any other group keeps the last
                        // results until the next recalculation.
                        if (resultSelector == OutputParameterGroupIndex.Logged)
                        {
                            ResetParameters();
                        }
                    
                        break;
            }

        }

        /// <summary>
        /// A change of CPBLoudness only updates soundFieldCorrection. The loudness outputs pick up
        /// the new correction the next time ReCalculateLoudness runs.
        /// </summary>
        protected virtual void LoudnessFieldAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;
            if (parameter == null)
                return;

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Undefined:
                    CalculateSoundFieldCorrection();
                    break;
            }
        }

        /// <summary>
        /// One handler is shared by ChannelUsed and by the microphone type, free-field flag,
        /// transducer id, input and sound-field parameters of both channels.
        /// </summary>
        protected virtual void SoundFieldConditionAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter parameter = sender as IParameter;
            if (parameter == null)
                return;

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                case ParameterChange.Undefined:
                    CalculateSoundFieldCorrection();
                    break;
            }
        }

        /// <summary>
        /// Sets soundFieldCorrection for loudness. An explicit CPBLoudness choice is used as the
        /// number directly. InputSetting instead takes it from the SoundField setup for the listed
        /// pressure microphones, or from the transducer's free-field flag for the rest: 0 when
        /// free-field, 1 when not.
        /// </summary>
        public void CalculateSoundFieldCorrection()
        {
            // Becomes true only for the Microphone family with one of the two listed microphone
            // types. Every other case takes the free-field branch.
            bool pressureMicrophone = false;
            ChannelUsed param = (ChannelUsed)model.SetupParameters["ChannelUsed"].Value;

            // This channel-name suffix selects the per-channel system and setup parameters read
            // below.
            String chName = "";
            // When both channels are used, the correction follows channel 0.
            if ((param == ChannelUsed.Channel1) || (param == ChannelUsed.Channel1))
            {
                chName = PRIROLOR.BasicEnv.Application.Model.ChannelName((PRIROLOR.BasicEnv.Hardware.TChannels)((param == ChannelUsed.Channel1) ? 0 : 1));
            }
            else
            {
                chName = PRIROLOR.BasicEnv.Application.Model.ChannelName(PRIROLOR.BasicEnv.Hardware.TChannels.Ch1);
            }


            String transducerFamilyName = "TransducerFamily" + chName;
            String micTypeParameterName = "MicrophoneType" + chName;
            // Both lookups use the same suffix, so the family and the microphone type always come
            // from the same channel.
            IParameter transducerFamilyValue = model.SystemParameters[transducerFamilyName];
            IParameter micTypeParameterValue = model.SystemParameters[micTypeParameterName];

            // If either system parameter is undefined, the previous soundFieldCorrection is kept
            // unchanged.
            if (transducerFamilyValue.Undefined || micTypeParameterValue.Undefined)
                return;

            FamilyEnum family = (FamilyEnum)transducerFamilyValue.Value;

            // Only microphones that are not of the locate-unit family are checked against the
            // pressure microphone list.
            if (family == FamilyEnum.Microphone)
            {
                // Example: a Microphone family with type M4191 is a pressure microphone. The same
                // type under any other family is not.
                if ((MicrophoneType.M4190 == (MicrophoneType)micTypeParameterValue.Value) ||
                    (MicrophoneType.M4191 == (MicrophoneType)micTypeParameterValue.Value))
                {
                    pressureMicrophone = true;
                }
            }
            
            String SoundField = "SoundField" + chName;
            String Loudness = "CPBLoudness";
            // In the pressure branch, the numeric value of this SoundField enum becomes the
            // correction itself.
            PRIROLOR.BasicEnv.Application.SoundField soundField = (PRIROLOR.BasicEnv.Application.SoundField)model.SetupParameters[SoundField].Value;
            // Auto means the correction is derived from the transducer. Any other CPBLoudness
            // value is cast to short and used as is, in both branches.
            PRIROLOR.BasicEnv.Application.Loudness loudness = (PRIROLOR.BasicEnv.Application.Loudness)model.SetupParameters[Loudness].Value;

            if (pressureMicrophone)
            {
                // Example: a pressure microphone with Auto copies the SoundField setup value. A
                // non-Auto choice overrides the SoundField setting entirely.
                if (loudness == PRIROLOR.BasicEnv.Application.Loudness.Auto)
                    soundFieldCorrection = (short)soundField;
                else
                    soundFieldCorrection = (short)loudness;

            }
            else
            {
                String TransducerIsFreeField = "TransducerIsFreeField" + chName;
                // This system flag is read only for transducers that are not pressure microphones.
                bool intransducerFreeField = model.SystemParameters[TransducerIsFreeField].ValueBoolean;
                short noFreefield = 1;
                if (intransducerFreeField)
                    noFreefield = 0;

                // Example: a free-field transducer under Auto gives 0, any other transducer under
                // Auto gives 1, and a non-Auto choice gives its own number.
                if (loudness == PRIROLOR.BasicEnv.Application.Loudness.Auto)
                    soundFieldCorrection = noFreefield;
                else
                    soundFieldCorrection = (short)loudness;
            }

        }

        /// <summary>
        /// The same handler is shared by the Leq source and every output parameter, so any listener
        /// change re-derives the status bits and the results.
        /// </summary>
        protected void MeasurementMachine_EventChanged(object sender, ParameterEventChangeArgs eventArgs)
        {
            // Only AfterChange listener changes are handled here. Changes to other event kinds
            // fall through without effect.
            switch (eventArgs.Event)
            {
                case ParameterEvent.AfterChange:
                    // Refreshes the source field first, because both branches below read it
                    // through the status indicators or ReCalculate.
                    ActualLeqCPBParameter();
                    if (eventArgs.EventChange == ParameterEventChange.Add)
                    {
                        SetStatusIndication();
                        // This is read back right after SetStatusIndication so the NoiseNone and
                        // Loudness checks see the fresh bits.
                        int noiseSelection = model.OutputParameters["NoiseSelection"].ValueInt32;
                        // Example: if only Loudness has a listener, the indicators give 0, so
                        // NoNoiseParameterSelected is set and the four rating calls are skipped,
                        // while LoudnessSelected lets CalculateLoudness run.
                        if ((noiseSelection & (int)NoiseSelectionStatus.NoNoiseParameterSelected) != (int)NoiseSelectionStatus.NoNoiseParameterSelected)
                        {
                            CalculateNC();
                            CalculateNR();
                            CalculateNCB();
                            CalculateRC();
                        }

                        if ((noiseSelection & (int)NoiseSelectionStatus.LoudnessSelected) == (int)NoiseSelectionStatus.LoudnessSelected)
                        {
                            CalculateLoudness();
                        }

                    }

                    // For an undefined change, all calculations run without checking the selection
                    // bits. Each Calculate method still requires listeners before it does any
                    // work.
                    if (eventArgs.EventChange == ParameterEventChange.Remove)
                    {
                        // On Remove, the status bits are rebuilt and every Calculate method is
                        // called. Each one still does work only for outputs that keep listeners.
                        SetStatusIndication();
                        CalculateNC();
                        CalculateNR();
                        CalculateNCB();
                        CalculateRC();
                        CalculateLoudness();
                    }

                    break;
            }

        }


        /// <summary>
        /// The createFuntionBlocks argument is not used. Every handler wired here has a matching
        /// removal in Dispose(bool), and any new subscription needs one there as well.
        /// </summary>
        public void Initialize(bool createFuntionBlocks)
        {

            // Output parameters are looked up once here and cached in the fields. Dispose looks
            // them up again by name instead of using the fields.
            paramNC = model.OutputParameters["NC"];
            paramNC_Curve = model.OutputParameters["NC_Curve"];
            paramNCDecisiveBand = model.OutputParameters["NCDecisiveBand"];

            paramNR = model.OutputParameters["NR"];
            paramNR_Curve = model.OutputParameters["NR_Curve"];
            paramNRDecisiveBand = model.OutputParameters["NRDecisiveBand"];

            paramRC = model.OutputParameters["RC"];
            paramRCCriteria = model.OutputParameters["RCCriteria"];
            paramRCref_Curve = model.OutputParameters["RC_Reference"];
            paramRCrumbly_Curve = model.OutputParameters["RC_Rumbly"];
            paramRChissy_Curve = model.OutputParameters["RC_Hissy"];
            paramRCrv1_Curve = model.OutputParameters["RC_RV1"];
            paramRCrv2_Curve = model.OutputParameters["RC_RV2"];

            paramNCB = model.OutputParameters["NCB"];
            paramNCBCriteria = model.OutputParameters["NCBCriteria"];
            paramNCBref_Curve = model.OutputParameters["NCB_Reference"];
            paramNCBrumbly_Curve = model.OutputParameters["NCB_Rumbly"];
            paramNCBhissy_Curve = model.OutputParameters["NCB_Hissy"];
            paramNCBrv1_Curve = model.OutputParameters["NCB_RV1"];
            paramNCBrv2_Curve = model.OutputParameters["NCB_RV2"];

            paramLoudness = model.OutputParameters["Loudness"];
            paramLoudnessLevel = model.OutputParameters["Loudness_Level"];
            // This local shadows the field on purpose. The field is set by ActualLeqCPBParameter,
            // while subscriptions always target the live "CPBLACZeq".
            IParameter parameterLzeq = null;

            parameterLzeq = model.OutputParameters["CPBLACZeq"];
            // The live levels' EventChanged is wired in both template kinds, so a listener change
            // on them always reaches MeasurementMachine_EventChanged.
            parameterLzeq.EventChanged += new ParameterEventChangeHandler(MeasurementMachine_EventChanged);

            if (isLoggingTemplate)
            {
                // The empty AfterChange handler gives the "-Result" copy a subscriber from this
                // class. The EventChanged wiring is what triggers recalculation.
                model.OutputParameters["CPBLACZeq-Result"].AfterChange += new ParameterEventHandler(PostProcessingNoise_AfterChange);
                model.OutputParameters["CPBLACZeq-Result"].EventChanged += new ParameterEventChangeHandler(MeasurementMachine_EventChanged);

            }
            // Every output shares MeasurementMachine_EventChanged. Attaching or detaching a
            // consumer on any of them re-derives the status and may start a calculation.
            paramNC.EventChanged += new ParameterEventChangeHandler(MeasurementMachine_EventChanged);
            paramNCDecisiveBand.EventChanged += new ParameterEventChangeHandler(MeasurementMachine_EventChanged);
            paramNC_Curve.EventChanged += new ParameterEventChangeHandler(MeasurementMachine_EventChanged);

            paramNR.EventChanged += new ParameterEventChangeHandler(MeasurementMachine_EventChanged);
            paramNRDecisiveBand.EventChanged += new ParameterEventChangeHandler(MeasurementMachine_EventChanged);
            paramNR_Curve.EventChanged += new ParameterEventChangeHandler(MeasurementMachine_EventChanged);

            paramNCB.EventChanged += new ParameterEventChangeHandler(MeasurementMachine_EventChanged);
            paramNCBCriteria.EventChanged += new ParameterEventChangeHandler(MeasurementMachine_EventChanged);
            paramNCBhissy_Curve.EventChanged += new ParameterEventChangeHandler(MeasurementMachine_EventChanged);
            paramNCBref_Curve.EventChanged += new ParameterEventChangeHandler(MeasurementMachine_EventChanged);
            paramNCBrumbly_Curve.EventChanged += new ParameterEventChangeHandler(MeasurementMachine_EventChanged);
            paramNCBrv1_Curve.EventChanged += new ParameterEventChangeHandler(MeasurementMachine_EventChanged);
            paramNCBrv2_Curve.EventChanged += new ParameterEventChangeHandler(MeasurementMachine_EventChanged);

            paramRC.EventChanged += new ParameterEventChangeHandler(MeasurementMachine_EventChanged);
            paramRCCriteria.EventChanged += new ParameterEventChangeHandler(MeasurementMachine_EventChanged);
            paramRChissy_Curve.EventChanged += new ParameterEventChangeHandler(MeasurementMachine_EventChanged);
            paramRCref_Curve.EventChanged += new ParameterEventChangeHandler(MeasurementMachine_EventChanged);
            paramRCrumbly_Curve.EventChanged += new ParameterEventChangeHandler(MeasurementMachine_EventChanged);
            paramRCrv1_Curve.EventChanged += new ParameterEventChangeHandler(MeasurementMachine_EventChanged);
            paramRCrv2_Curve.EventChanged += new ParameterEventChangeHandler(MeasurementMachine_EventChanged);

            paramLoudness.EventChanged += new ParameterEventChangeHandler(MeasurementMachine_EventChanged);
            paramLoudnessLevel.EventChanged += new ParameterEventChangeHandler(MeasurementMachine_EventChanged);

            // Only non-logging templates react to AfterChange on the live levels. Logging
            // templates are driven through EventChanged on the "-Result" copy.
            if (!isLoggingTemplate)
            {
                parameterLzeq.AfterChange += new ParameterEventHandler(LeqAfterChangeHandler);



            }
            // CPBLoudness and ChannelUsed feed CalculateSoundFieldCorrection, which is the only
            // input to loudness that is not read in ReCalculate.
            model.SetupParameters["CPBLoudness"].AfterChange += new ParameterEventHandler(LoudnessFieldAfterChangeHandler);
            model.SetupParameters["ChannelUsed"].AfterChange += new ParameterEventHandler(SoundFieldConditionAfterChangeHandler);

            // Both channels are subscribed regardless of ChannelUsed, so switching channels later
            // is picked up without re-wiring.
            for (int i = 0; i < 2; i++)
            {
                // Index i, cast to the channel enum, gives the suffix for channel 0 and then
                // channel 1. Dispose builds the same names to remove these handlers.
                String chName = PRIROLOR.BasicEnv.Application.Model.ChannelName((PRIROLOR.BasicEnv.Hardware.TChannels)i);
                model.SystemParameters["MicrophoneType" + chName].AfterChange += new ParameterEventHandler(SoundFieldConditionAfterChangeHandler);
                model.SystemParameters["TransducerIsFreeField" + chName].AfterChange += new ParameterEventHandler(SoundFieldConditionAfterChangeHandler);
                model.SystemParameters["TransducerId" + chName].AfterChange += new ParameterEventHandler(SoundFieldConditionAfterChangeHandler);
                model.SetupParameters["Input" + chName].AfterChange += new ParameterEventHandler(SoundFieldConditionAfterChangeHandler);
                model.SetupParameters["SoundField" + chName].AfterChange += new ParameterEventHandler(SoundFieldConditionAfterChangeHandler);
            }

            //Needed to show the indication
            if (isLoggingTemplate)
            {
                // Only logging templates have a result group and a logging selection, so only they
                // re-derive status when these change.
                model.SetupParameters["ResultSelector"].AfterChange += new ParameterEventHandler(ResultSelector_AfterChange);
                model.SetupParameters["CpbLoggingSelector"].AfterChange += new ParameterEventHandler(CpbLoggingSelectorAfterChangeHandler);
            }


        }

        /// <summary>
        /// This does nothing when called. As a subscriber it gives the "-Result" copy an
        /// AfterChange handler from this class, which is counted in that copy's AfterChange handler
        /// count.
        /// </summary>
        void PostProcessingNoise_AfterChange(object sender, ParameterEventArgs e)
        {
        }

        public void SuspendUpdate(bool suspendUpdate)
        {
            this.suspendUpdate = suspendUpdate;
        }

        #endregion

        #region Methodes 

        /// <summary>
        /// Called for an EventRegister change of the live levels and when the result group switches
        /// to Logged.
        /// </summary>
        public void ResetParameters()
        {
            ResetNoiseParameters();
            ResetLoudnessParameters();
        }


        /// <summary>
        /// Goes through the model by name. These are the same parameters that Initialize caches in
        /// paramLoudness and paramLoudnessLevel.
        /// </summary>
        private void ResetLoudnessParameters()
        {
            model.OutputParameters["Loudness"].Undefined = true;
            model.OutputParameters["Loudness_Level"].Undefined = true;
        }

        /// <summary>
        /// -32768 (short.MinValue) and double.MinValue act as the "no value" markers for the
        /// ratings and decisive bands, matching the checks in ReCalculateNC and ReCalculateNR. The
        /// criteria texts and curves are marked undefined instead.
        /// </summary>
        private void ResetNoiseParameters()
        {

            int outLinearNoiseSelections = 0;
            IParameter parameter;

            parameter = model.OutputParameters["NoiseSelection"];
            // Reads the current bits so that the listener-derived selection survives the reset.
            outLinearNoiseSelections = parameter.ValueInt32;

            // Only the out-of-range flag is cleared. A zero selection is left unwritten.
            if (outLinearNoiseSelections != 0)
            {
                // Every bit except the out-of-range flag is kept and written back.
                outLinearNoiseSelections &= ~(int)NoiseSelectionStatus.SpectrumDataNotInLUT;
                model.OutputParameters["NoiseSelection"].SetValue(outLinearNoiseSelections);
            }

            paramNC.SetValue((short)(-32768));
            paramNCDecisiveBand.SetValue(double.MinValue);

            paramNR.SetValue((short)(-32768));
            paramNRDecisiveBand.SetValue(double.MinValue);

            paramNCB.SetValue((short)(-32768));
            // Criteria texts have no numeric marker, so Undefined is used for them.
            paramNCBCriteria.Undefined = true;

            paramRC.SetValue((short)(-32768));
            paramRCCriteria.Undefined = true;

            paramNC_Curve.Undefined = true;
            paramNR_Curve.Undefined = true;

            paramNCBref_Curve.Undefined = true;
            paramNCBrumbly_Curve.Undefined = true;
            paramNCBhissy_Curve.Undefined = true;
            paramNCBrv1_Curve.Undefined = true;
            paramNCBrv2_Curve.Undefined = true;

            paramRCref_Curve.Undefined = true;
            paramRCrumbly_Curve.Undefined = true;
            paramRChissy_Curve.Undefined = true;
            paramRCrv1_Curve.Undefined = true;
            paramRCrv2_Curve.Undefined = true;

        }

        /// <summary>
        /// Gathers the shared inputs once, reads the levels, then runs the calculation that the
        /// name selects. Each name appears in only one list below, so at most one calculation runs
        /// per call.
        /// </summary>
        private void ReCalculate(String param)
        {

            // These four setup values are read and cast before any early return. A missing
            // parameter fails here, even when nothing is recalculated.
            InstrumentTypes instrumentName = model.InstrumentType;
            bool isExtendedOn = (bool)model.SetupParameters["ExtendedLowFrequency"].Value;
            CpbBandwidth bandwidth = (CpbBandwidth)model.SetupParameters["CPBBandwidth"].Value;
            FreqWeight frequencyWeight = (FreqWeight)model.SetupParameters["CpbFreqWeight"].Value;

            ActualLeqCPBParameter();
            // In a logging template, a set NoisePB bit means the profile is not among the logged
            // results. SetStatusIndication sets that bit, and while it is set every calculation is
            // skipped.
            if (isLoggingTemplate)
            {
                int selection = model.OutputParameters["NoiseSelection"].ValueInt32;
                if ((selection & (int)NoiseSelectionStatus.LZeqNotLogged) == (int)NoiseSelectionStatus.LZeqNotLogged)
                    return;
            }
            // Stays 0 if neither branch below yields time. Each ReCalculate method treats 0 as
            // having no averaged result.
            long elapsedTime = 0;

            // While measuring, time comes from the machine itself. Otherwise it comes from the
            // stored "ElapsedTime" output.
            if ((States)model.OutputParameters["MeasState"].Value == States.Running)
            {
                // The measurement machine is only known through its interface here, so its
                // "ElapsedTime" property is read by reflection. The value read is divided by 1000
                // before use.
                Type classType = Type.GetType(measurementMachine.GetType().ToString());
                PropertyInfo info = classType.GetProperty("ElapsedTime");
                elapsedTime = (long)info.GetValue(measurementMachine, null) / 1000;
            }
            else
            {
                IParameter elapsedTimeParameter = model.OutputParameters["ElapsedTime"];
                // Ticks are 100 ns each, so dividing by 10000 gives milliseconds and dividing by
                // 1000 again gives whole seconds. For example, 125,000,000 ticks becomes 12500 ms
                // and then 12 s.
                elapsedTime = (int)(elapsedTimeParameter.ValueTimeSpan.Ticks / 10000) / 1000;
            }

            // Nothing is recalculated until the band levels exist. The elapsed time is still read
            // first, so this check must stay ahead of the cast of Value to Int16[].
            if (parameterLzeq.Undefined) return;
            // The levels are expected as Int16 per band. Their length fixes the length of every
            // curve array built for RC and NCB.
            Int16[] leqValues = (Int16[])parameterLzeq.Value;

            if (param == "NC"
                || param == "NCDecisiveBand"
                || param == "NC_Curve"
            )
            {
                // All five calculations get the same inputs. Only loudness additionally uses the
                // soundFieldCorrection field.
                ReCalculateNC(instrumentName, leqValues, isExtendedOn, bandwidth, frequencyWeight, elapsedTime);
            }

            if (param == "NR"
                || param == "NRDecisiveBand"
                || param == "NR_Curve"
            )
            {
                ReCalculateNR(instrumentName, leqValues, isExtendedOn, bandwidth, frequencyWeight, elapsedTime);
            }


            if (param == "NCB"
                || param == "NCBCriteria"
                || param == "NCB_Reference"
                || param == "NCB_Rumbly"
                || param == "NCB_Hissy"
                || param == "NCB_RV1"
                || param == "NCB_RV2"
            )
            {
                ReCalculateNCB(instrumentName, leqValues, isExtendedOn, bandwidth, frequencyWeight, elapsedTime);
            }


            if (param == "RC"
                || param == "RCCriteria"
                || param == "RC_Reference"
                || param == "RC_Rumbly"
                || param == "RC_Hissy"
                || param == "RC_RV1"
                || param == "RC_RV2"
            )
            {
                ReCalculateRC(instrumentName, leqValues, isExtendedOn, bandwidth, frequencyWeight, elapsedTime);
            }

            if (param == "Loudness"
                || param == "Loudness_Level"
            )
            {
                // The bandwidth is passed here but checked again inside by its enum name.
                ReCalculateLoudness(instrumentName, leqValues, isExtendedOn, bandwidth, frequencyWeight, elapsedTime);
            }

        }



        /// <summary>
        /// Allocates zeroed curves, runs the RC calculator, updates the out-of-range flag, and
        /// publishes the value, a localized criteria text and five curves. With zero elapsed time,
        /// only the curves are cleared.
        /// </summary>
        private void ReCalculateRC(InstrumentTypes instrumentName, Int16[] LeqValues, bool isExtendedOn, CpbBandwidth bandwidth, FreqWeight frequencyWeight, long elapsedTime)
        {
            // This is a one-element array so that orTab[0] can be passed by ref.
            ValueOutsideLUTForParameter[] orTab = new ValueOutsideLUTForParameter[1];

            // One slot per band, so the calculator receives curves of the same length as the
            // levels.
            short[] RefCurve = new short[LeqValues.Length];
            short[] RumblyCurve = new short[LeqValues.Length];
            short[] HissyCurve = new short[LeqValues.Length];
            short[] RV1 = new short[LeqValues.Length];
            short[] RV2 = new short[LeqValues.Length];

            // Outputs of the calculator: the rating value and the criteria bits decoded below.
            short parameter = 0;
            int criteria = 0;

            int i;
            // The new arrays are already zero, so this loop only restates the starting state of
            // the curves handed to Calculate.
            for (i = 0; i < LeqValues.Length; i++)
            {
                RefCurve[i] = 0;
                RumblyCurve[i] = 0;
                HissyCurve[i] = 0;
                RV1[i] = 0;
                RV2[i] = 0;
            }
            // The current selection is the starting point, so the listener-derived bits written by
            // SetStatusIndication are preserved.
            int outNoiseSelectAligned = model.OutputParameters["NoiseSelection"].ValueInt32;
            // The out-of-range flag is cleared first and set again only by this run. The value is
            // written back after the branch even when elapsedTime is 0.
            outNoiseSelectAligned &= ~(int)NoiseSelectionStatus.SpectrumDataNotInLUT;

            // With zero elapsed time there is no averaged level, so the curves are marked
            // undefined. The RC value and criteria text are left as they are.
            if (elapsedTime != 0)
            {
                // Fills the rating, the criteria bits, all five curves and the out-of-range mask
                // through ref arguments. The bandwidth, weighting and instrument are passed as
                // enum names.
                roomCriterionObj.Calculate(LeqValues, isExtendedOn, bandwidth.ToString(), frequencyWeight.ToString(), elapsedTime, instrumentName.ToString(), ref parameter, ref criteria, ref RefCurve, ref RumblyCurve, ref HissyCurve, ref RV1, ref RV2, ref orTab[0]);

                // The out-of-range flag is raised only if a consumer is watching the value or one
                // of the first three curves. The RV curves do not count.
                if (paramRC.NumberAfterChangeEventHandlers >= MAX_NOISE_EVENT_HANDLERS
                    || paramRCref_Curve.NumberAfterChangeEventHandlers >= MAX_NOISE_EVENT_HANDLERS
                    || paramRCrumbly_Curve.NumberAfterChangeEventHandlers >= MAX_NOISE_EVENT_HANDLERS
                    || paramRChissy_Curve.NumberAfterChangeEventHandlers >= MAX_NOISE_EVENT_HANDLERS
                )
                {
                    // This is a bit-mask test, so the RC bit counts even when orTab[0] carries
                    // other bits as well.
                    if (((int)orTab[0] & (int)ValueOutsideLUTForParameter.RC) == (int)ValueOutsideLUTForParameter.RC)
                    {
                        outNoiseSelectAligned |= (int)NoiseSelectionStatus.SpectrumDataNotInLUT;
                    }
                }
                // The value is written even when the out-of-range flag is set. The flag and the
                // value are published together at the end.
                paramRC.SetValue(parameter);

                string criteriaString = "";

                // These are criteria bits: 1 = R, 2 = H, 4 = RV, 8 = N. R and H combine as "R H".
                // N replaces whatever was built before it, and RV is appended last, so for example
                // bits 0x9 give "N" and 0xD give "N RV".
                bool r = (criteria & 0x1) == 0x1;
                bool h = (criteria & 0x2) == 0x2;
                bool rv = (criteria & 0x4) == 0x4;
                bool n = (criteria & 0x8) == 0x8;

                if (r && !h)
                {
                    criteriaString = model.Localization.GetString("GUI.FrequencyAnalyzer.R");
                }

                if (!r)
                {
                    if (h)
                    {
                        criteriaString = model.Localization.GetString("GUI.FrequencyAnalyzer.H");
                    }
                }

                if (r)
                {
                    if (h)
                    {
                        criteriaString = model.Localization.GetString("GUI.FrequencyAnalyzer.R")
                            + " " + model.Localization.GetString("GUI.FrequencyAnalyzer.H");
                    }
                }

                if (n)
                {
                    criteriaString = model.Localization.GetString("GUI.FrequencyAnalyzer.N");
                }

                // Example: bits 0x4 alone give "RV", bits 0x7 give "R H RV", and bits 0 leave the
                // text empty.
                if (rv && criteriaString == "")
                {
                    criteriaString = model.Localization.GetString("GUI.FrequencyAnalyzer.RV");
                }
                else if (rv && criteriaString != "")
                {
                    criteriaString = criteriaString + " " + model.Localization.GetString("GUI.FrequencyAnalyzer.RV");
                }

                // An empty text is written as a value, not marked Undefined. Only the reset path
                // marks the criteria Undefined.
                paramRCCriteria.SetValue(criteriaString);

                // The curves are written after the value and the criteria, in reference, rumbly,
                // hissy, RV1, RV2 order.
                paramRCref_Curve.SetValue(RefCurve);
                paramRCrumbly_Curve.SetValue(RumblyCurve);
                paramRChissy_Curve.SetValue(HissyCurve);
                paramRCrv1_Curve.SetValue(RV1);
                paramRCrv2_Curve.SetValue(RV2);
            }
            else
            {
                paramRCref_Curve.Undefined = true;
                paramRCrumbly_Curve.Undefined = true;
                paramRChissy_Curve.Undefined = true;
                paramRCrv1_Curve.Undefined = true;
                paramRCrv2_Curve.Undefined = true;
            }


            // This is written in both branches. With zero elapsed time, the out-of-range flag is
            // still cleared.
            model.OutputParameters["NoiseSelection"].SetValue(outNoiseSelectAligned);
        }


        /// <summary>
        /// This has the same flow and criteria-bit handling as ReCalculateRC, but for the balanced
        /// noise criterion and its NCB flag.
        /// </summary>
        private void ReCalculateNCB(InstrumentTypes instrumentName, Int16[] LeqValues, bool isExtendedOn, CpbBandwidth bandwidth, FreqWeight frequencyWeight, long elapsedTime)
        {
            // A one-element array so that its slot can be passed by ref, as in ReCalculateRC.
            ValueOutsideLUTForParameter[] orTab = new ValueOutsideLUTForParameter[1];

            short[] RefCurve = new short[LeqValues.Length];
            short[] RumblyCurve = new short[LeqValues.Length];
            short[] HissyCurve = new short[LeqValues.Length];
            short[] RV1 = new short[LeqValues.Length];
            short[] RV2 = new short[LeqValues.Length];

            short parameter = 0;
            int criteria = 0;

            int i;
            // The arrays are already zero after allocation. This loop only restates that starting
            // state.
            for (i = 0; i < LeqValues.Length; i++)
            {
                RefCurve[i] = 0;
                RumblyCurve[i] = 0;
                HissyCurve[i] = 0;
                RV1[i] = 0;
                RV2[i] = 0;
            }
            int outNoiseSelectAligned = model.OutputParameters["NoiseSelection"].ValueInt32;
            outNoiseSelectAligned &= ~(int)NoiseSelectionStatus.SpectrumDataNotInLUT;
            if (elapsedTime != 0)
            {
                // Same argument order and ref outputs as the RC calculator, but using the
                // balanced-criterion object.
                balancednoiseCriterion.Calculate(LeqValues, isExtendedOn, bandwidth.ToString(), frequencyWeight.ToString(), elapsedTime, instrumentName.ToString(), ref parameter, ref criteria, ref RefCurve, ref RumblyCurve, ref HissyCurve, ref RV1, ref RV2, ref orTab[0]);

                if (paramNCB.NumberAfterChangeEventHandlers >= MAX_NOISE_EVENT_HANDLERS
                    || paramNCBref_Curve.NumberAfterChangeEventHandlers >= MAX_NOISE_EVENT_HANDLERS
                    || paramNCBrumbly_Curve.NumberAfterChangeEventHandlers >= MAX_NOISE_EVENT_HANDLERS
                    || paramNCBhissy_Curve.NumberAfterChangeEventHandlers >= MAX_NOISE_EVENT_HANDLERS
                )
                {
                    // Tested as a mask against the NCB bit, with the same listener gate as RC: the
                    // value or the first three curves, but not RV1 or RV2.
                    if (((int)orTab[0] & (int)ValueOutsideLUTForParameter.NCB) == (int)ValueOutsideLUTForParameter.NCB)
                    {
                        outNoiseSelectAligned |= (int)NoiseSelectionStatus.SpectrumDataNotInLUT;
                    }
                }
                // The criteria decoding below is a copy of the RC one. Any change to the text
                // rules has to be made in both places.
                paramNCB.SetValue(parameter);

                string criteriaString = "";

                bool r = (criteria & 0x1) == 0x1;
                bool h = (criteria & 0x2) == 0x2;
                bool rv = (criteria & 0x4) == 0x4;
                bool n = (criteria & 0x8) == 0x8;

                if (r && !h)
                {
                    criteriaString = model.Localization.GetString("GUI.FrequencyAnalyzer.R");
                }

                if (!r)
                {
                    if (h)
                    {
                        criteriaString = model.Localization.GetString("GUI.FrequencyAnalyzer.H");
                    }
                }

                if (r)
                {
                    if (h)
                    {
                        criteriaString = model.Localization.GetString("GUI.FrequencyAnalyzer.R")
                            + " " + model.Localization.GetString("GUI.FrequencyAnalyzer.H");

                    }
                }

                if (n)
                {
                    criteriaString = model.Localization.GetString("GUI.FrequencyAnalyzer.N");
                }

                if (rv && criteriaString == "")
                {
                    criteriaString = model.Localization.GetString("GUI.FrequencyAnalyzer.RV");
                }
                else if (rv && criteriaString != "")
                {
                    criteriaString = criteriaString + " " + model.Localization.GetString("GUI.FrequencyAnalyzer.RV");
                }

                // As with RC, bits 0 produce an empty text and not Undefined.
                paramNCBCriteria.SetValue(criteriaString);

                paramNCBref_Curve.SetValue(RefCurve);
                paramNCBrumbly_Curve.SetValue(RumblyCurve);
                paramNCBhissy_Curve.SetValue(HissyCurve);
                paramNCBrv1_Curve.SetValue(RV1);
                paramNCBrv2_Curve.SetValue(RV2);
            }
            else
            {
                // Zero elapsed time clears only the five curves. The NCB value and criteria text
                // keep their previous values.
                paramNCBref_Curve.Undefined = true;
                paramNCBrumbly_Curve.Undefined = true;
                paramNCBhissy_Curve.Undefined = true;
                paramNCBrv1_Curve.Undefined = true;
                paramNCBrv2_Curve.Undefined = true;
            }

            // Written in both branches, so the out-of-range flag is always cleared or refreshed.
            model.OutputParameters["NoiseSelection"].SetValue(outNoiseSelectAligned);
        }


        private void ReCalculateNR(InstrumentTypes instrumentName, Int16[] LeqValues, bool isExtendedOn, CpbBandwidth bandwidth, FreqWeight frequencyWeight, long elapsedTime)
        {
            // Starts at 0 and is filled by the calculator through ref. It is compared below by
            // equality only.
            ValueOutsideLUTForParameter OR = 0;
            short[] NRCurve;

            short parameter = 0;
            double decisiveBand = 0;

            int outNoiseSelect = model.OutputParameters["NoiseSelection"].ValueInt32;
            outNoiseSelect &= ~(int)NoiseSelectionStatus.SpectrumDataNotInLUT;
            if (elapsedTime != 0)
            {
                // The curve is the return value here, unlike RC and NCB, which fill preallocated
                // arrays by ref.
                NRCurve = noiseRating.Calculate(LeqValues, isExtendedOn, bandwidth.ToString(), frequencyWeight.ToString(), elapsedTime, instrumentName.ToString(), ref parameter, ref decisiveBand, ref OR);

                // Unlike RC and NCB, the flag is taken here by direct equality and without
                // checking for listeners.
                if (OR == ValueOutsideLUTForParameter.NR)
                {
                    outNoiseSelect |= (int)NoiseSelectionStatus.SpectrumDataNotInLUT;
                }

                // The value is written before the decisive band, so a consumer of NR may briefly
                // see the old band.
                paramNR.SetValue(parameter);

                // A rating of -32768 means no result, so the decisive band is forced to the
                // matching double.MinValue marker.
                if (parameter != -32768)
                {
                    paramNRDecisiveBand.SetValue(decisiveBand);
                }
                else
                {
                    paramNRDecisiveBand.SetValue(double.MinValue);
                }

                paramNR_Curve.SetValue(NRCurve);
                // This write is repeated after the branch. On zero elapsed time, that second write
                // still clears the out-of-range flag.
                model.OutputParameters["NoiseSelection"].SetValue(outNoiseSelect);
            }
            else
            {
                // Unlike RC and NCB, zero elapsed time here also forces the value and decisive
                // band to their no-value markers. Example: elapsedTime 0 leaves NR at -32768, the
                // band at double.MinValue, and the curve Undefined.
                paramNR_Curve.Undefined = true;
                paramNR.SetValue((short)(-32768));
                paramNRDecisiveBand.SetValue(double.MinValue);
            }

            // This runs in both branches. In the zero-time case it writes the selection with the
            // out-of-range flag cleared.
            model.OutputParameters["NoiseSelection"].SetValue(outNoiseSelect);

        }

        /// <summary>
        /// This mirrors ReCalculateNR, except that the selection is written only in the computed
        /// branch, so zero elapsed time leaves the flag untouched.
        /// </summary>
        private void ReCalculateNC(InstrumentTypes instrumentName, Int16[] LeqValues, bool isExtendedOn, CpbBandwidth bandwidth, FreqWeight frequencyWeight, long elapsedTime)
        {
            ValueOutsideLUTForParameter OR = 0;
            short[] NCCurve;

            short parameter = 0;
            double decisiveBand = 0;

            int outNoiseSelect = model.OutputParameters["NoiseSelection"].ValueInt32;
            outNoiseSelect &= ~(int)NoiseSelectionStatus.SpectrumDataNotInLUT;
            if (elapsedTime != 0)
            {
                // Same inputs and ref outputs as the NR calculation, with the NC curve returned.
                NCCurve = noiseCriterion.Calculate(LeqValues, isExtendedOn, bandwidth.ToString(), frequencyWeight.ToString(), elapsedTime, instrumentName.ToString(), ref parameter, ref decisiveBand, ref OR);

                // Compared by equality, so the flag is raised only when OR holds exactly the NC
                // value.
                if (OR == ValueOutsideLUTForParameter.NC)
                {
                    outNoiseSelect |= (int)NoiseSelectionStatus.SpectrumDataNotInLUT;
                }

                paramNC.SetValue(parameter);

                // Pairs the -32768 rating marker with the double.MinValue band marker, as
                // ResetNoiseParameters does.
                if (parameter != -32768)
                {
                    paramNCDecisiveBand.SetValue(decisiveBand);
                }
                else
                {
                    paramNCDecisiveBand.SetValue(double.MinValue);
                }

                paramNC_Curve.SetValue(NCCurve);

                // This is the only write of the selection in this method. The zero-time branch
                // below never touches it.
                model.OutputParameters["NoiseSelection"].SetValue(outNoiseSelect);

            }
            else
            {
                // Zero elapsed time forces the same markers that ResetNoiseParameters writes for
                // NC.
                paramNC_Curve.Undefined = true;
                paramNC.SetValue((short)(-32768));
                paramNCDecisiveBand.SetValue(double.MinValue);
            }  
        }

        /// <summary>
        /// Computes loudness only for third-octave data with some elapsed time. Otherwise both
        /// loudness outputs are marked undefined.
        /// </summary>
        private void ReCalculateLoudness(InstrumentTypes instrumentName, Int16[] LeqValues, bool isExtendedOn, CpbBandwidth bandwidth, FreqWeight frequencyWeight, long elapsedTime)
        {
            Double value = 0;
            Double loudnesLevel = 0;
            // The enum name is compared as a string. It must match "ThirdOctaves" exactly, the
            // value CalculateLoudness checks directly.
            if (elapsedTime != 0 && bandwidth.ToString() == "ThirdOctaves")
            {
                // soundFieldCorrection comes from the last CalculateSoundFieldCorrection call, or
                // 0 if that has not run yet.
                loudness.Calculate(LeqValues, isExtendedOn, frequencyWeight.ToString(), soundFieldCorrection, instrumentName.ToString(), ref value, ref loudnesLevel);
                // double.MinValue from the loudness calculation means no result, so both outputs
                // are marked undefined.
                if (value == double.MinValue)
                {
                    paramLoudness.Undefined = true;
                    paramLoudnessLevel.Undefined = true;
                }
                else
                {
                    paramLoudness.SetValue(value);
                    paramLoudnessLevel.SetValue(loudnesLevel);
                }
            }
            else
            {
                // Uses model lookups by name instead of the cached fields. Initialize maps both
                // fields to these same names.
                model.OutputParameters["Loudness"].Undefined = true;
                model.OutputParameters["Loudness_Level"].Undefined = true;
            }
        }

        #endregion

        #region Dispose

        /// <summary>
        /// Passes false, and all of Dispose(bool)'s work is inside the disposing branch, so
        /// finalization does nothing to the model.
        /// </summary>
        ~PostProcessingNoise()
        {
            Dispose(false);
        }

        /// <summary>
        /// Finalization is suppressed before unsubscribing. The finalizer path passes false and so
        /// never touches the model.
        /// </summary>
        public void Dispose()
        {
            GC.SuppressFinalize(this);
            Dispose(true);
        }

        /// <summary>
        /// All unsubscriptions happen only when disposing is true. The lock wraps the whole body.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // The lock on this serializes concurrent Dispose calls. Removing a handler that is not
            // subscribed has no effect, so a repeated Dispose only repeats no-op removals.
            lock (this)
            {
                if (disposing)
                {
                    IParameter parameterLzeq;
                    // Fetched again by name, since the field of the same name may point at the
                    // "-Result" copy.
                    parameterLzeq = model.OutputParameters["CPBLACZeq"];
                    // A new delegate instance removes the earlier subscription, because delegates
                    // with the same target object and method compare equal.
                    parameterLzeq.EventChanged -= new ParameterEventChangeHandler(MeasurementMachine_EventChanged);

                    if (isLoggingTemplate)
                    {
                        // These run only under the same isLoggingTemplate value that Initialize
                        // used to add them.
                        model.OutputParameters["CPBLACZeq-Result"].EventChanged -= new ParameterEventChangeHandler(MeasurementMachine_EventChanged);
                        model.OutputParameters["CPBLACZeq-Result"].AfterChange -= new ParameterEventHandler(PostProcessingNoise_AfterChange);

                    }

                    model.OutputParameters["NC"].EventChanged -= new ParameterEventChangeHandler(MeasurementMachine_EventChanged);
                    model.OutputParameters["NCDecisiveBand"].EventChanged -= new ParameterEventChangeHandler(MeasurementMachine_EventChanged);
                    model.OutputParameters["NC_Curve"].EventChanged -= new ParameterEventChangeHandler(MeasurementMachine_EventChanged);

                    model.OutputParameters["NR"].EventChanged -= new ParameterEventChangeHandler(MeasurementMachine_EventChanged);
                    model.OutputParameters["NRDecisiveBand"].EventChanged -= new ParameterEventChangeHandler(MeasurementMachine_EventChanged);
                    model.OutputParameters["NR_Curve"].EventChanged -= new ParameterEventChangeHandler(MeasurementMachine_EventChanged);

                    model.OutputParameters["NCB_Reference"].EventChanged -= new ParameterEventChangeHandler(MeasurementMachine_EventChanged);
                    model.OutputParameters["NCB_Rumbly"].EventChanged -= new ParameterEventChangeHandler(MeasurementMachine_EventChanged);
                    model.OutputParameters["NCB_Hissy"].EventChanged -= new ParameterEventChangeHandler(MeasurementMachine_EventChanged);
                    model.OutputParameters["NCB_RV1"].EventChanged -= new ParameterEventChangeHandler(MeasurementMachine_EventChanged);
                    model.OutputParameters["NCB_RV2"].EventChanged -= new ParameterEventChangeHandler(MeasurementMachine_EventChanged);

                    model.OutputParameters["RC_Reference"].EventChanged -= new ParameterEventChangeHandler(MeasurementMachine_EventChanged);
                    model.OutputParameters["RC_Rumbly"].EventChanged -= new ParameterEventChangeHandler(MeasurementMachine_EventChanged);
                    model.OutputParameters["RC_Hissy"].EventChanged -= new ParameterEventChangeHandler(MeasurementMachine_EventChanged);
                    model.OutputParameters["RC_RV1"].EventChanged -= new ParameterEventChangeHandler(MeasurementMachine_EventChanged);
                    model.OutputParameters["RC_RV2"].EventChanged -= new ParameterEventChangeHandler(MeasurementMachine_EventChanged);

                    model.OutputParameters["RC"].EventChanged -= new ParameterEventChangeHandler(MeasurementMachine_EventChanged);
                    model.OutputParameters["RCCriteria"].EventChanged -= new ParameterEventChangeHandler(MeasurementMachine_EventChanged);

                    model.OutputParameters["NCB"].EventChanged -= new ParameterEventChangeHandler(MeasurementMachine_EventChanged);
                    model.OutputParameters["NCBCriteria"].EventChanged -= new ParameterEventChangeHandler(MeasurementMachine_EventChanged);

                    model.OutputParameters["Loudness"].EventChanged -= new ParameterEventChangeHandler(MeasurementMachine_EventChanged);
                    model.OutputParameters["Loudness_Level"].EventChanged -= new ParameterEventChangeHandler(MeasurementMachine_EventChanged);

                    // Matches the conditional subscription of LeqAfterChangeHandler in Initialize.
                    if (!isLoggingTemplate)
                    {
                        parameterLzeq = model.OutputParameters["CPBLACZeq"];
                        parameterLzeq.AfterChange -= new ParameterEventHandler(LeqAfterChangeHandler);
                    }

                    model.SetupParameters["CPBLoudness"].AfterChange -= new ParameterEventHandler(LoudnessFieldAfterChangeHandler);
                    model.SetupParameters["ChannelUsed"].AfterChange -= new ParameterEventHandler(SoundFieldConditionAfterChangeHandler);

                    // Rebuilds the same per-channel names as Initialize's loop, so both channels
                    // are unsubscribed whatever ChannelUsed is.
                    for (int i = 0; i < 2; i++)
                    {
                        string name = PRIROLOR.BasicEnv.Application.Model.ChannelName((PRIROLOR.BasicEnv.Hardware.TChannels)i);

                        model.SystemParameters["MicrophoneType" + name].AfterChange -= new ParameterEventHandler(SoundFieldConditionAfterChangeHandler);
                        model.SystemParameters["TransducerIsFreeField" + name].AfterChange -= new ParameterEventHandler(SoundFieldConditionAfterChangeHandler);
                        model.SystemParameters["TransducerId" + name].AfterChange -= new ParameterEventHandler(SoundFieldConditionAfterChangeHandler);
                        model.SetupParameters["Input" + name].AfterChange -= new ParameterEventHandler(SoundFieldConditionAfterChangeHandler);
                        model.SetupParameters["SoundField" + name].AfterChange -= new ParameterEventHandler(SoundFieldConditionAfterChangeHandler);
                    }

                    //Needed to show the indication
                    if (isLoggingTemplate)
                    {
                        // Logging-only handlers are removed under the same flag that added them.
                        model.SetupParameters["ResultSelector"].AfterChange -= new ParameterEventHandler(ResultSelector_AfterChange);
                        model.SetupParameters["CpbLoggingSelector"].AfterChange -= new ParameterEventHandler(CpbLoggingSelectorAfterChangeHandler);
                    }
                }
            }
        }

        #endregion

    }
}
