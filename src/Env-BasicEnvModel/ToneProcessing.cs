/*
 * Keeps the tone-assessment setup parameters, the DM and ISO tone calculators and the measurement
 * machine in step. The constructor subscribes AfterChange handlers on nine setup parameters. Those
 * handlers push the new value into a calculator where one applies, and tell the measurement
 * machine through a reflected ToneParametersChanged call. AdjustCPBISOFrequencyRange narrows the
 * selectable lists of the ISO low-mid and mid-high frequency parameters against each other,
 * cutting them from a master list captured once at initialisation. RestoreDefaultSetupForStandard,
 * reached from PauseContinue and Reset, compares the setup with per-standard defaults, may ask the
 * user, writes the defaults and then calls ToneSelected to force the matching CPB weighting.
 */
using System;
using System.Reflection;
using PRIROLOR.BasicEnv.Application;
using PRIROLOR.BasicEnv.Calculations;
using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    /// <summary>
    /// Responsible for Tone Assessment parameter handling
    /// </summary>
    public class ToneProcessing: IDisposable
    {
        #region members

        /// <summary>
        /// Number of CPB spectrum values; it sizes spectrumData.
        /// </summary>
        const byte noOfCPBSpectrumValues = 33;
        private short[] spectrumData = new short[noOfCPBSpectrumValues];
        /// <summary>
        /// Backs IsCPBDisplayMsgBox. While true, RestoreDefaultSetupForStandard may ask the user
        /// before restoring; a No answer clears it.
        /// </summary>
        private bool isCPBChkBoxClicked = true;
        /// <summary>
        /// Set through DspCPBBandwidthForTA. Any value other than ExtendedLowThirdOctaves makes
        /// AdjustCPBISOFrequencyRange start the low-mid list at entry 3 and send 6.3, 8 and 10 Hz
        /// low-mid selections back to their default.
        /// </summary>
        private DSPCpbBandwidth dspCPBBandwidthForTA = DSPCpbBandwidth.ThirdOctaves;

        /// <summary>
        /// Refreshed after license, status and standard changes; it receives the model output
        /// parameters during initialisation.
        /// </summary>
        internal CPBTAParamEnableDisable cpbTAParamEnableDisable;

        /// <summary>Instance of CPBToneDM to calculate Z-value of Cpb tonality Code to evaluate Delta-Lnew vale as per ECMA-74, DIN 45681
        /// and ISO 226 2003 Guidelines</summary>
        protected CPBToneDM cpbToneDM;
        /// <summary>Instance of CPBToneISO to calculate low mid frequency and high mid frequency as per ISO 1996-2</summary>
        protected CPBToneISO cpbToneISO;
        /// <summary>
        /// Display texts that the code pairs, entry by entry, with originalListOfFrequencies: entry
        /// 13 is 125 Hz, entry 14 is 160 Hz and entry 18 is 400 Hz. AdjustCPBISOFrequencyRange
        /// copies slices of it as the ListTexts of the two ISO frequency parameters.
        /// </summary>
        private string[] FrequencyList = new string[] { 
                                                 "6.3 Hz","8 Hz","10 Hz","12.5 Hz","16 Hz","20 Hz", 
                                                 "25 Hz","31.5 Hz","40 Hz","50 Hz","63 Hz","80 Hz",
                                                 "100 Hz","125 Hz","160 Hz","200 Hz","250 Hz","315 Hz","400 Hz",
                                                 "500 Hz","630 Hz","800 Hz","1 kHz","1.25 kHz","1.6 kHz",
                                                 "2 kHz","2.5 kHz","3.15 kHz","4 kHz","5 kHz","6.3 kHz",
                                                 "8 kHz","10 kHz","12.5 kHz","16 kHz","20 kHz"};
        /// <summary>
        /// Full list of frequency values, taken from the low-mid parameter's value domain during
        /// initialisation, before any narrowing. Every narrowed list is cut from it, and
        /// AdjustCPBISOFrequencyRange only reads it.
        /// </summary>
        private object[] originalListOfFrequencies;
        /// <summary>
        /// Backing value for ExtendedLowFrequency; the calculators receive their own copies through
        /// the setter.
        /// </summary>
        private bool extendedLowFrequency;
        /// <summary>
        /// Last tone assessment state seen by TAStatusAfterChangeHandler. It starts at the enum's
        /// zero value, so a first change to that same state is not reported to the measurement
        /// machine.
        /// </summary>
        private CPBToneAssessmentState oldcpbTAStateParamValue;

        /// <summary>
        /// Pending-default flags for the ISO frequency pair. They combine by addition: low-mid (1)
        /// plus mid-high (2) gives both (3).
        /// </summary>
        private const Int16 SET_NO_FREQ_TO_DEFAULT = 0;
        private const Int16 SET_LOW_MID_TO_DEFAULT = 1;
        private const Int16 SET_MID_HIGH_TO_DEFAULT = 2;
        private const Int16 SET_BOTH_FREQ_TO_DEFAULT = 3;
        /// <summary>
        /// Set by RestoreDefaultSetupForStandard just before it calls AdjustCPBISOFrequencyRange
        /// and put back to 0 afterwards; the switch in that method turns it into forced defaults.
        /// </summary>
        private Int16 setLowMidHighFreqToDefault = SET_NO_FREQ_TO_DEFAULT;

        /// <summary>
        /// Cached from the model in InitializeToneProcessing. Handler subscription and removal both
        /// go through setupParameters.
        /// </summary>
        protected IParameterCollection outputParameters;
        protected IParameterCollection systemParameters;
        protected IParameterCollection setupParameters;

        private IMeasurementMachine measMachine;
        private MeasurementStateMachine stateMachine;
        private ITemplateModelSupport model;
        private IBasicEnvTemplateModel templateModel;
        /// <summary>
        /// Chooses between the regular and the viewer calculator instances in
        /// InitializeToneProcessing.
        /// </summary>
        private bool measurementsSupported;
        /// <summary>
        /// Read once from the measurement machine's ToneLicense property during initialisation.
        /// </summary>
        private bool haveToneLicense;
        /// <summary>
        /// True only while Reset is inside RestoreDefaultSetupForStandard; it enables the
        /// ToneEnter/ToneLeave step there.
        /// </summary>
        private bool isResetCalled;
        /// <summary>
        /// Enables the CPB logging checks in IsRestoreDefaultSetupRequired and
        /// RestoreDefaultSetupForStandard.
        /// </summary>
        private bool isLoggingTemplate;
        /// <summary>
        /// Runtime type of the measurement machine, used to look up ToneLicense, ElapsedTime,
        /// ToneEnter, ToneLeave and ToneParametersChanged by name.
        /// </summary>
        private Type typeMeasurementMachine;        
        /// <summary>
        /// Guards Dispose(bool), so the handlers are removed at most once.
        /// </summary>
        protected bool disposed;

        #endregion

        /// <summary>
        /// Constructor of the ToneProcessing class
        /// </summary>
        /// <param name="model"></param>
        /// <param name="templateModel"></param>
        /// <param name="measMachine"></param>
        /// <param name="stateMachine"></param>
        /// <param name="isLoggingTemplate"></param>
        /// <param name="measurementsSupported"></param>
        public ToneProcessing(ITemplateModelSupport model, IBasicEnvTemplateModel templateModel, IMeasurementMachine measMachine, 
            MeasurementStateMachine stateMachine, bool isLoggingTemplate, bool measurementsSupported)
        {
            // All fields must be assigned before InitializeToneProcessing runs, because it reads
            // model, measMachine and measurementsSupported.
            this.model = model;            
            this.templateModel = templateModel;
            this.measurementsSupported = measurementsSupported;
            
            this.measMachine = measMachine;
            this.stateMachine = stateMachine;
            this.isLoggingTemplate = isLoggingTemplate;
            InitializeToneProcessing();
        }

        /// <summary>
        /// Initializes ToneProcessing class.
        /// </summary>
        public void InitializeToneProcessing()
        {
            // The three collections are cached from the model. The handler wiring at the end of
            // this method uses setupParameters.
            setupParameters = model.SetupParameters;
            outputParameters = model.OutputParameters;
            systemParameters = model.SystemParameters;

            cpbTAParamEnableDisable = new CPBTAParamEnableDisable(setupParameters);

            // When measurements are supported, the regular calculator instances are used;
            // otherwise the viewer instances are used.
            if (measurementsSupported)
            {
                cpbToneDM = CPBToneDM.Instance();
                cpbToneISO = CPBToneISO.Instance();
            }
            else
            {
                cpbToneDM = CPBToneDM.ViewerInstance();
                cpbToneISO = CPBToneISO.ViewerInstance();
            }

            originalListOfFrequencies = new object[(int)CPBFrequencyList.NumberOfFrequencies];
            // Capturing the low-mid list here, before any call to AdjustCPBISOFrequencyRange,
            // keeps the full, un-narrowed set. Later narrowing assigns new arrays to the value
            // domain and leaves this field as it is.
            IValueDomainExplicitList originalIsoLowMidFreqVD = ((IValueDomainExplicitList)model.SetupParameters["ISOLowMidFrequency"].ValueDomain.Elements[0]);
            originalListOfFrequencies = originalIsoLowMidFreqVD.ListValues;

            cpbTAParamEnableDisable.ModelOutputParameters = model.OutputParameters;

            // The type is resolved from the machine's runtime type name so that members can be
            // reached by name. ToneLicense is read once here, and the value must be a boolean for
            // the cast.
            typeMeasurementMachine = Type.GetType(measMachine.GetType().ToString());
            PropertyInfo mParam = typeMeasurementMachine.GetProperty("ToneLicense");
            haveToneLicense = (bool)mParam.GetValue(measMachine, null);

            // Subscribed last, after the calculators and the master list exist, because the
            // handlers use both. Each call adds one more subscription per handler, while Dispose
            // removes one.
            InitializeToneParameterEventHandlers();
        }

        /// <summary>
        /// Subscribes to AfterChange on nine setup parameters. ToneAdjustment and the three ISO
        /// band criteria share CPBToneSetupAfterChangeHandler. Dispose(true) removes the same nine
        /// subscriptions.
        /// </summary>
        private void InitializeToneParameterEventHandlers()
        {
            setupParameters["CPBToneAssessmentStatus"].AfterChange += new ParameterEventHandler(TAStatusAfterChangeHandler);
            setupParameters["CPBToneStandard"].AfterChange += new ParameterEventHandler(TAStandardAfterChangeHandler);
            setupParameters["ToneAdjustment"].AfterChange += new ParameterEventHandler(CPBToneSetupAfterChangeHandler);
            setupParameters["ISOLowBandCriteria"].AfterChange += new ParameterEventHandler(CPBToneSetupAfterChangeHandler);
            setupParameters["ISOMidBandCriteria"].AfterChange += new ParameterEventHandler(CPBToneSetupAfterChangeHandler);
            setupParameters["ISOHighBandCriteria"].AfterChange += new ParameterEventHandler(CPBToneSetupAfterChangeHandler);
            setupParameters["ISOLowMidFrequency"].AfterChange += new ParameterEventHandler(CPBISOLowMidFrequencyAfterChangeHandler);
            setupParameters["ISOMidHighFrequency"].AfterChange += new ParameterEventHandler(CPBISOMidHighFrequencyAfterChangeHandler);
            setupParameters["CPBToneDMStandard"].AfterChange += new ParameterEventHandler(CPBToneDMStandardAfterChangeHandler);
        }

        /// <summary>
        /// Property to retrieve the CPB display message box
        /// </summary>
        public bool IsCPBDisplayMsgBox
        {
            get
            {
                return this.isCPBChkBoxClicked;
            }
            set
            {
                this.isCPBChkBoxClicked = value;
            }
        }

        /// <summary>
        /// enum to distinguish if lower or upper frequency adjustment happens as Tone Assessment Standard parameters gets reverted to default value.
        /// </summary>
        enum AdjustFreqType
        {
            /// <summary>
            /// SetLower narrows the mid-high list using the low-mid selection; SetHigher narrows
            /// the low-mid list using the mid-high selection.
            /// </summary>
            SetLower,
            SetHigher
        }

        /// <summary>
        ///  Adjust CPB ISO Frequency Range auto option enabled/disabled, based on the cpb bandwidth and iso frequency selection.
        /// </summary>
        /// <param name="adjustFreqType">enum(AdjustFreqType) enum to distinguish if lower or upper frequency adjustment happens.</param>
        private void AdjustCPBISOFrequencyRange(AdjustFreqType adjustFreqType)
        {
            IParameter isoLowMidFreqParam = setupParameters["ISOLowMidFrequency"];
            IParameter isoMidHighFreqParam = setupParameters["ISOMidHighFrequency"];
            // isAutoSetValid means the bandwidth is not extended low. The two State flags say
            // whether low-mid must become 125 Hz and whether mid-high must become 400 Hz.
            bool isAutoSetValid = false;
            bool setLowMidHighFreqToDefaultState = false;
            bool setMidHighFreqToDefaultState = false;

            if (dspCPBBandwidthForTA != DSPCpbBandwidth.ExtendedLowThirdOctaves)
            {
                isAutoSetValid = true;
            }
            int totalNoOfFreq = (int)CPBFrequencyList.NumberOfFrequencies;
            // These locals shadow the fields of the same names. Inside this method the
            // this.-qualified names are the full lists, and the bare names are the narrowed copies
            // being built.
            object[] originalListOfFrequencies = null;
            string[] FrequencyList = null;

            // Returns only when both parameters are missing.
            if (isoLowMidFreqParam == null && isoMidHighFreqParam == null)
            {
                return;
            }
            if (isAutoSetValid)
            {
                // In this mode the low-mid list starts at entry 3, so a low-mid of 6.3, 8 or 10 Hz
                // lies below it and is sent back to its default. A mid-high of 8 or 10 Hz is sent
                // back too, but only together with such a low-mid.
                if (((CPBFrequencyList)isoLowMidFreqParam.Value == CPBFrequencyList.Hz10) || ((CPBFrequencyList)isoLowMidFreqParam.Value == CPBFrequencyList.Hz6_3)
                    || ((CPBFrequencyList)isoLowMidFreqParam.Value == CPBFrequencyList.Hz8))
                {
                    setLowMidHighFreqToDefaultState = true;
                    if (((CPBFrequencyList)isoMidHighFreqParam.Value == CPBFrequencyList.Hz10) || ((CPBFrequencyList)isoMidHighFreqParam.Value == CPBFrequencyList.Hz8))
                    {
                        setMidHighFreqToDefaultState = true;
                    }
                }
            }
            // Pending restores from RestoreDefaultSetupForStandard switch the flags on in addition
            // to the automatic checks above; a value of 0 leaves them as computed.
            switch (setLowMidHighFreqToDefault)
            {
                case SET_LOW_MID_TO_DEFAULT:
                    setLowMidHighFreqToDefaultState = true;
                    break;

                case SET_MID_HIGH_TO_DEFAULT:
                    setMidHighFreqToDefaultState = true;
                    break;

                case SET_BOTH_FREQ_TO_DEFAULT:
                    setLowMidHighFreqToDefaultState = true;
                    setMidHighFreqToDefaultState = true;
                    break;
            }

            // SetLower rebuilds the mid-high choices as the frequencies after the low-mid one.
            // Example: a low-mid found at entry 13 (125 Hz) gives index 14, so the mid-high list
            // runs from 160 Hz to the end of the master list.
            if (adjustFreqType == AdjustFreqType.SetLower)
            {
                IValueDomainExplicitList isoMidHighFreqElements = (IValueDomainExplicitList)isoMidHighFreqParam.ValueDomain.Elements[0];
                Int16 index = 0;
                Int16 i;

                // When low-mid is about to become 125 Hz, the list is cut as if it already were:
                // from entry 14, the one after 125 Hz.
                if (setLowMidHighFreqToDefaultState)
                    index = 14;
                else
                {
                    // Finds the low-mid value's position. If the value is not in the master list,
                    // index stays 0 and becomes 1 after the increment.
                    for (i = 0; i < totalNoOfFreq; i++)
                    {
                        if (((CPBFrequencyList)isoLowMidFreqParam.Value) == ((CPBFrequencyList)this.originalListOfFrequencies[i]))
                        {
                            index = i;
                            break;
                        }
                    }
                    index++;
                }

                // New arrays of totalNoOfFreq - index entries, copied from the master lists
                // starting at offset index.
                originalListOfFrequencies = new object[totalNoOfFreq - index];
                FrequencyList = new string[totalNoOfFreq - index];

                for (i = 0; i < (totalNoOfFreq - index); i++)
                {
                    originalListOfFrequencies[i] = this.originalListOfFrequencies[i + (int)index];
                    FrequencyList[i] = this.FrequencyList[i + (int)index];
                }
                // Values and texts are replaced together, so they stay aligned entry by entry.
                isoMidHighFreqElements.ListValues = originalListOfFrequencies;
                isoMidHighFreqElements.ListTexts = FrequencyList;
                // The default is written after the list is replaced. When the cut starts at entry
                // 14, 400 Hz (entry 18) lies inside the new list.
                if (setMidHighFreqToDefaultState)
                {
                    isoMidHighFreqParam.Value = CPBFrequencyList.Hz400;
                }
            }
            else if (adjustFreqType == AdjustFreqType.SetHigher)
            {
                // SetHigher rebuilds the low-mid choices as the frequencies before the mid-high
                // one. Index 18 is the 400 Hz entry, used when mid-high is being defaulted. The
                // lower bound is entry 3 when auto set applies and entry 0 otherwise.
                IValueDomainExplicitList isoLowMidFreqElements = (IValueDomainExplicitList)isoLowMidFreqParam.ValueDomain.Elements[0];
                Int16 index = 18;
                Int16 indexFor125Hz = 3;
                Int16 indexForMidHighFreq = 0;

                // Finds the mid-high value's position; if the value is not found,
                // indexForMidHighFreq stays 0.
                for (int i = 0; i < totalNoOfFreq; i++)
                {
                    if (((CPBFrequencyList)isoMidHighFreqParam.Value) == ((CPBFrequencyList)this.originalListOfFrequencies[i]))
                    {
                        indexForMidHighFreq = (Int16)i;
                        break;
                    }
                }
                if (isAutoSetValid)
                {
                    if (setMidHighFreqToDefaultState)
                        indexForMidHighFreq = index;

                    // Example: a mid-high at entry 18 (400 Hz) gives 18 - 3 = 15 entries, namely
                    // entries 3 to 17, ending at 315 Hz.
                    originalListOfFrequencies = new object[indexForMidHighFreq - indexFor125Hz];
                    FrequencyList = new string[indexForMidHighFreq - indexFor125Hz];
                    for (int i = 0; i < (indexForMidHighFreq - 3); i++)
                    {
                        originalListOfFrequencies[i] = this.originalListOfFrequencies[i + indexFor125Hz];
                        FrequencyList[i] = this.FrequencyList[i + indexFor125Hz];
                    }
                }
                else
                {
                    // With extended low bandwidth the list starts at the first master entry, so
                    // 6.3 to 10 Hz stay selectable. A mid-high at entry 18 gives entries 0 to 17.
                    originalListOfFrequencies = new object[(int)indexForMidHighFreq];
                    FrequencyList = new string[(int)indexForMidHighFreq];

                    for (int i = 0; i < (int)indexForMidHighFreq; i++)
                    {
                        originalListOfFrequencies[i] = this.originalListOfFrequencies[i];
                        FrequencyList[i] = this.FrequencyList[i];
                    }
                }
                isoLowMidFreqElements.ListValues = originalListOfFrequencies;
                isoLowMidFreqElements.ListTexts = FrequencyList;
                // 125 Hz is entry 13, which lies above both lower bounds. The default written here
                // is therefore one of the new choices whenever the mid-high limit is above entry
                // 13.
                if (setLowMidHighFreqToDefaultState)
                {
                    isoLowMidFreqParam.Value = CPBFrequencyList.Hz125;
                }
            }
        }

        /// <summary>
        /// Determines TA standard (DIN45681, ECMA) depending on the cpb bandwidth and cpb freq weight setting
        /// </summary>
        internal void ToneSelected()
        {
            // Starts at 1 and drops to 0 when a weighting written below does not read back as
            // requested. Standards other than ISO and DM change nothing and report 1. The result
            // is written to ToneSelectedStatus, which RestoreDefaultSetupForStandard reads.
            int toneSelected = 1;
            IParameter toneStandardParam = ((IModel)this.model).SetupParameters["CPBToneStandard"];

            // For ISO the CPB weighting becomes A. A broadband pair containing Z is
            // first swapped for one that keeps A (AZ to AC, CZ to CA).
            if ((CPBToneStandard)toneStandardParam.Value == CPBToneStandard.ISO)
            {
                if ((BroadBandFreqWeight)((IModel)this.model).SetupParameters["BroadBandFreqWeight"].Value == BroadBandFreqWeight.AZ)
                {
                    ((IModel)this.model).SetupParameters["BroadBandFreqWeight"].SetValue(BroadBandFreqWeight.AC);
                    // The write is read back. Only if AC took hold is the CPB weighting set to A;
                    // otherwise the status becomes 0.
                    if ((BroadBandFreqWeight)((IModel)this.model).SetupParameters["BroadBandFreqWeight"].Value == BroadBandFreqWeight.AC)
                    {
                        ((IModel)this.model).SetupParameters["CpbFreqWeight"].SetValue(FreqWeight.A);
                    }
                    else
                    {
                        toneSelected = 0;
                    }
                }
                else if ((BroadBandFreqWeight)((IModel)this.model).SetupParameters["BroadBandFreqWeight"].Value == BroadBandFreqWeight.CZ)
                {
                    ((IModel)this.model).SetupParameters["BroadBandFreqWeight"].SetValue(BroadBandFreqWeight.AC);
                    if ((BroadBandFreqWeight)((IModel)this.model).SetupParameters["BroadBandFreqWeight"].Value == BroadBandFreqWeight.AC)
                    {
                        ((IModel)this.model).SetupParameters["CpbFreqWeight"].SetValue(FreqWeight.A);
                    }
                    else
                    {
                        toneSelected = 0;
                    }
                }
                else if ((BroadBandFreqWeight)((IModel)this.model).SetupParameters["BroadBandFreqWeight"].Value == BroadBandFreqWeight.AC || (BroadBandFreqWeight)((IModel)this.model).SetupParameters["BroadBandFreqWeight"].Value == BroadBandFreqWeight.AC)
                {
                    ((IModel)this.model).SetupParameters["CpbFreqWeight"].SetValue(FreqWeight.A);
                    // Read back after the write. A broadband pair other than AZ, CZ or AC skips
                    // all three branches and leaves the status at 1.
                    if ((FreqWeight)((IModel)this.model).SetupParameters["CpbFreqWeight"].Value != FreqWeight.A)
                    {
                        toneSelected = 0;
                    }
                }
            }
            else if (CPBToneStandard.DM == (CPBToneStandard)toneStandardParam.Value)
            {
                IParameter cpbFreqWeightParam = ((IModel)this.model).SetupParameters["CpbFreqWeight"];

                // For DM the CPB weighting is set to Z, but only when it differs, and then
                // read back to confirm.
                if ((FreqWeight)FreqWeight.Z != (FreqWeight)cpbFreqWeightParam.Value)
                {
                    ((IModel)this.model).SetupParameters["CpbFreqWeight"].SetValue(FreqWeight.Z);
                    if ((FreqWeight)((IModel)this.model).SetupParameters["CpbFreqWeight"].Value != FreqWeight.Z)
                    {
                        toneSelected = 0;
                    }
                }
            }
            ((IModel)this.model).OutputParameters["ToneSelectedStatus"].SetValue(toneSelected);
        }

        /// <summary>
        /// Publishes the license flag read during initialisation. Without a license, the assessment
        /// status is forced Off before the flag is cleared. In both cases the enable/disable helper
        /// refreshes after the values are written.
        /// </summary>
        internal void CheckForToneAssessmentLicense()
        {
            if (haveToneLicense)
            {
                this.model.OutputParameters["ToneAssessmentLicense"].SetValue(true);
                cpbTAParamEnableDisable.Update();
            }
            else
            {
                this.model.SetupParameters["CPBToneAssessmentStatus"].Value = CPBToneAssessmentState.Off;
                this.model.OutputParameters["ToneAssessmentLicense"].SetValue(false);
                cpbTAParamEnableDisable.Update();
            }
        }

        /// <summary>
        /// Function to display popup only when relevant parameters are changed.
        /// </summary>
        internal void RestoreDefaultSetupForStandard()
        {            
            // answer stays Ok when no question is asked. Ok leads to neither branch below, so
            // nothing is restored and IsRestoreDefaultAccepted is set false.
            PopUpAnswer answer = PopUpAnswer.Ok;
            bool isRunning = IsRunning();
            bool restoreDefaultSetup = false;            
            string askString = null;            
       
            // When the setup already matches the standard's defaults, nothing is written,
            // including no IsRestoreDefaultAccepted output.
            if (IsRestoreDefaultSetupRequired())
            {
                // The question is asked only while isCPBChkBoxClicked is set and tone assessment
                // is On.
                if (isCPBChkBoxClicked && (CPBToneAssessmentState)this.model.SetupParameters["CPBToneAssessmentStatus"].Value == CPBToneAssessmentState.On)
                {
                    askString = ((IModel)this.model).Localization.GetString("GUI.ToneAssessmentMessages.RestoreDefaultSettings");
                    answer = model.QueryUser(askString, PopUpButtons.YesAndNo, PopUpSeverity.Information, ((IModel)this.model).Localization.GetString("GUI.General.MessageBoxPrompt") );                    
                }
                if (answer == PopUpAnswer.Yes)
                {
                    restoreDefaultSetup = true;
                }
                else if (answer == PopUpAnswer.No || answer == PopUpAnswer.No)
                {
                    // A No answer clears isCPBChkBoxClicked and still restores this time. Later
                    // calls then skip the question, keep answer at Ok and report the restore as
                    // not accepted.
                    isCPBChkBoxClicked = false;
                    if (answer == PopUpAnswer.No)
                    {
                        restoreDefaultSetup = true;
                    }
                }
                if (restoreDefaultSetup)
                {
                    // ISO defaults: tone adjustment 5, low-mid 125 Hz, mid-high 400 Hz, band
                    // criteria 15, 8 and 5. Each value is written only when it differs.
                    if ((CPBToneStandard)this.model.SetupParameters["CPBToneStandard"].Value == CPBToneStandard.ISO)
                    {
                        if ((Double)this.model.SetupParameters["ToneAdjustment"].Value != 5)
                        {
                            this.model.SetupParameters["ToneAdjustment"].Value = 5.0;
                        }
                        if ((CPBFrequencyList)this.model.SetupParameters["ISOLowMidFrequency"].Value != CPBFrequencyList.Hz125)
                        {
                            // Low-mid sets the flag to 1 by assignment and mid-high adds 2.
                            // Starting from 0, both differing gives 3, only mid-high gives 2 and
                            // only low-mid gives 1.
                            setLowMidHighFreqToDefault = SET_LOW_MID_TO_DEFAULT;
                        }
                        if ((CPBFrequencyList)this.model.SetupParameters["ISOMidHighFrequency"].Value != CPBFrequencyList.Hz400)
                        {
                            setLowMidHighFreqToDefault += SET_MID_HIGH_TO_DEFAULT;
                        }
                        if ((Double)this.model.SetupParameters["ISOLowBandCriteria"].Value != 15)
                        {
                            this.model.SetupParameters["ISOLowBandCriteria"].Value = 15.0;
                        }
                        if ((Double)this.model.SetupParameters["ISOMidBandCriteria"].Value != 8)
                        {
                            this.model.SetupParameters["ISOMidBandCriteria"].Value = 8.0;
                        }
                        if ((Double)this.model.SetupParameters["ISOHighBandCriteria"].Value != 5)
                        {
                            this.model.SetupParameters["ISOHighBandCriteria"].Value = 5.0;
                        }
                        // The flag makes AdjustCPBISOFrequencyRange write 125 Hz and/or 400 Hz
                        // while it rebuilds both lists. SetLower runs before SetHigher. The flag
                        // is then cleared, so later adjustments apply only the automatic rules.
                        if (setLowMidHighFreqToDefault != SET_NO_FREQ_TO_DEFAULT)
                        {
                            AdjustCPBISOFrequencyRange(AdjustFreqType.SetLower);
                            AdjustCPBISOFrequencyRange(AdjustFreqType.SetHigher);
                            setLowMidHighFreqToDefault = SET_NO_FREQ_TO_DEFAULT;
                        }
                    }
                    else if ((CPBToneStandard)this.model.SetupParameters["CPBToneStandard"].Value == CPBToneStandard.DM)
                    {
                        // For DM, only the ISO 226 version is restored here; the Z
                        // weighting is applied by ToneSelected below.
                        if ((CPBToneDMStandardISO226)this.model.SetupParameters["CPBToneDMStandard"].Value != CPBToneDMStandardISO226.ISO_2003)
                        {
                            this.model.SetupParameters["CPBToneDMStandard"].Value = CPBToneDMStandardISO226.ISO_2003;
                        }
                    }

                    // ToneSelected forces A for ISO or Z for DM and writes ToneSelectedStatus,
                    // which the next lines read back.
                    ToneSelected();
                    // Ends true only when the weighting took hold and, for logging templates, the
                    // logging setup also accepted the required values.
                    bool setZOption = true;

                    if ((Int16)model.OutputParameters["ToneSelectedStatus"].ValueInt64 != 1)
                    {
                        setZOption = false;
                    }
                    else
                    {
                        //set z frequency weighting for logging measurement.
                        if (isLoggingTemplate && ((ParametersToLog)this.model.SetupParameters["CpbLoggingSelector"].Value) != ParametersToLog.None)
                        {
                            // The selector is moved to Selected and read back. If the write did
                            // not take, setZOption stays false and the slots are left untouched.
                            this.model.SetupParameters["CpbLoggingSelector"].SetValue(ParametersToLog.Selected);
                            setZOption = false;
                            if (((ParametersToLog)this.model.SetupParameters["CpbLoggingSelector"].Value) == ParametersToLog.Selected)
                            {
                                setZOption = true;
                                string parameter1 = string.Empty;
                                string parameter2 = string.Empty;
                                string parameter3 = string.Empty;
                                // tempParam starts as the marker "None" and becomes the name of
                                // the first logging slot whose value is "None". With no free slot,
                                // the first slot is overwritten. Example: slots holding X, None,
                                // None pick CpbLoggingParameter2.
                                string tempParam = "None";

                                parameter1 = "CpbLoggingParameter1";
                                parameter2 = "CpbLoggingParameter2";
                                parameter3 = "CpbLoggingParameter3";

                                #region find out where None exists.

                                if (this.model.SetupParameters[parameter1].ValueString == "None")
                                {
                                    tempParam = parameter1;
                                }
                                else if (this.model.SetupParameters[parameter2].ValueString == "None")
                                {
                                    tempParam = parameter2;
                                }
                                else if (this.model.SetupParameters[parameter3].ValueString == "None")
                                {
                                    tempParam = parameter3;
                                }
                                if (tempParam == "None")
                                {
                                    tempParam = parameter1;
                                }
                                #endregion

                                // ISO needs CPBLACZeq-Profile and any other standard needs
                                // CPBLACZFmin-Profile in one of the three slots. The profile is
                                // written only when no slot already holds it, and the write is
                                // read back.
                                if ((CPBToneStandard)this.model.SetupParameters["CPBToneStandard"].Value == CPBToneStandard.ISO)
                                {
                                    if (this.model.SetupParameters[parameter1].ValueString != "CPBLACZeq-Profile"
                                        && this.model.SetupParameters[parameter2].ValueString != "CPBLACZeq-Profile"
                                        && this.model.SetupParameters[parameter3].ValueString != "CPBLACZeq-Profile")
                                    {
                                        this.model.SetupParameters[tempParam].Value = "CPBLACZeq-Profile";
                                        // A write that did not take clears setZOption.
                                        if (this.model.SetupParameters[tempParam].ValueString != "CPBLACZeq-Profile")
                                        {
                                            setZOption = false;
                                        }
                                    }
                                }
                                else
                                {
                                    if (this.model.SetupParameters[parameter1].ValueString != "CPBLACZFmin-Profile"
                                        && this.model.SetupParameters[parameter2].ValueString != "CPBLACZFmin-Profile"
                                        && this.model.SetupParameters[parameter3].ValueString != "CPBLACZFmin-Profile")
                                    {
                                        this.model.SetupParameters[tempParam].Value = "CPBLACZFmin-Profile";
                                        if (this.model.SetupParameters[tempParam].ValueString != "CPBLACZFmin-Profile")
                                        {
                                            setZOption = false;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // Runs only during Reset with a running measurement. isRunning was read at the
                    // start of this method, before any setup writes.
                    if (isRunning && isResetCalled)
                    {
                        if (setZOption)
                        {
                            MethodInfo mInfo = typeMeasurementMachine.GetMethod("ToneEnter");
                            mInfo.Invoke(measMachine, null);
                            // A paused measurement is continued between ToneEnter and ToneLeave.
                            if (stateMachine.CurrentState == MeasurementStateMachine.States.Paused)
                            {
                                stateMachine.DoTransition(MeasurementStateMachine.StateTransitions.PauseContinue);
                            }
                            mInfo = typeMeasurementMachine.GetMethod("ToneLeave");
                            mInfo.Invoke(measMachine, null);
                        }
                    }

                    // Written whenever a restore was chosen, even when setZOption ended false.
                    this.model.OutputParameters["IsRestoreDefaultAccepted"].SetValue(true);
                }
                else
                {
                    // Reports a restore that was declined, or one for which no question was asked.
                    this.model.OutputParameters["IsRestoreDefaultAccepted"].SetValue(false);
                }
            }
        }

        /// <summary>
        /// Returns true when the setup is off the standard's defaults. For ISO these are tone
        /// adjustment 5, 125 Hz, 400 Hz, band criteria 15, 8 and 5, and CPB weighting A. For any
        /// other standard, it returns true when the DM standard is ISO_DiffusedField or the CPB
        /// weighting is not Z.
        /// </summary>
        private bool IsRestoreDefaultSetupRequired()
        {
            string graphOneString = (string)this.model.OutputParameters["GraphOneParameter"].Value;
            bool isRestoreDefaultRequired = false;
             
            int index = graphOneString.IndexOf("-Result");
            if (index != -1)
            {
                graphOneString = graphOneString.Substring(0, index);
            }
            if ((CPBToneStandard)this.model.SetupParameters["CPBToneStandard"].Value == CPBToneStandard.ISO)
            {
                if ((Double)this.model.SetupParameters["ToneAdjustment"].Value != 5
                    || (CPBFrequencyList)this.model.SetupParameters["ISOLowMidFrequency"].Value != CPBFrequencyList.Hz125
                    || (CPBFrequencyList)this.model.SetupParameters["ISOMidHighFrequency"].Value != CPBFrequencyList.Hz400
                    || (Double)this.model.SetupParameters["ISOLowBandCriteria"].Value != 15
                    || (Double)this.model.SetupParameters["ISOMidBandCriteria"].Value != 8
                    || (Double)this.model.SetupParameters["ISOHighBandCriteria"].Value != 5
                    || (FreqWeight)this.model.SetupParameters["CpbFreqWeight"].Value != FreqWeight.A)
                {
                    isRestoreDefaultRequired = true;
                }
            }
            else
                if ((CPBToneDMStandardISO226)this.model.SetupParameters["CPBToneDMStandard"].Value == CPBToneDMStandardISO226.ISO_DiffusedField

                    || (FreqWeight)this.model.SetupParameters["CpbFreqWeight"].Value != FreqWeight.Z)
                {
                    isRestoreDefaultRequired = true;
                }
            // The logging settings are checked only when the weighting settings pass. A logging
            // template with CPB logging All always needs a restore. Any other non-None selector
            // needs one when none of the three slots holds the Z profile for the standard.
            if (!isRestoreDefaultRequired)
            {
                if (isLoggingTemplate && ((ParametersToLog)this.model.SetupParameters["CpbLoggingSelector"].Value) != ParametersToLog.None)
                {
                    if (((ParametersToLog)this.model.SetupParameters["CpbLoggingSelector"].Value) == ParametersToLog.All)
                    {
                        isRestoreDefaultRequired = true;

                    }
                    else
                    {
                        string parameter1 = string.Empty;
                        string parameter2 = string.Empty;
                        string parameter3 = string.Empty;                        
                
                        parameter1 = "CpbLoggingParameter1";                        
                        parameter2 = "CpbLoggingParameter2";
                        parameter3 = "CpbLoggingParameter3";

                        string zOption = string.Empty;
                        if ((CPBToneStandard)this.model.SetupParameters["CPBToneStandard"].Value == CPBToneStandard.ISO)
                        {
                            zOption = "CPBLACZeq-Profile";
                        }
                        else
                        {
                            zOption = "CPBLACZFmin-Profile";
                        }


                        if (this.model.SetupParameters[parameter1].ValueString != zOption
                        && this.model.SetupParameters[parameter2].ValueString != zOption
                        && this.model.SetupParameters[parameter3].ValueString != zOption)
                        {
                            isRestoreDefaultRequired = true;
                        }
                    }
                }
            }
            return isRestoreDefaultRequired;
        }

        /// <summary>
        /// Publishes the license flag as true regardless of haveToneLicense, refreshes the
        /// enable/disable helper, then may run the restore.
        /// </summary>
        internal void PauseContinue()
        {
            this.model.OutputParameters["ToneAssessmentLicense"].SetValue(true);
            cpbTAParamEnableDisable.Update();
            // ElapsedTime is read by reflection and unboxed as long, so the property must exist
            // and return exactly a long.
            PropertyInfo elapsedTimeParam = typeMeasurementMachine.GetProperty("ElapsedTime");
            long elapsedTimeVal = (long)elapsedTimeParam.GetValue(measMachine, null);
            // Defaults are restored only while tone assessment is On and CPB bandwidth is third octaves,
            // and only before the measurement has started (elapsed time 0 and not Running) or once
            // it is Stored.
            if ((CPBToneAssessmentState)model.SetupParameters["CPBToneAssessmentStatus"].Value == CPBToneAssessmentState.On)
            {
                if ((elapsedTimeVal == 0 && stateMachine.CurrentState != MeasurementStateMachine.States.Running)
                    || stateMachine.CurrentState == MeasurementStateMachine.States.Stored)
                {                
                    if ((CpbBandwidth)this.model.SetupParameters["CPBBandwidth"].Value == CpbBandwidth.ThirdOctaves)
                    {
                        RestoreDefaultSetupForStandard();
                    }
                }                
            }
        }

        internal void Reset()
        {
            PropertyInfo elapsedTimeParam = typeMeasurementMachine.GetProperty("ElapsedTime");
            long elapsedTimeVal = (long)elapsedTimeParam.GetValue(measMachine, null);
            // Restores only at the very start of a running measurement (elapsed time 0), with tone
            // assessment On and CPB bandwidth third octaves.
            if ((CPBToneAssessmentState)model.SetupParameters["CPBToneAssessmentStatus"].Value == CPBToneAssessmentState.On
                && stateMachine.CurrentState == MeasurementStateMachine.States.Running && elapsedTimeVal == 0
                && (CpbBandwidth)this.model.SetupParameters["CPBBandwidth"].Value == CpbBandwidth.ThirdOctaves)
            {
                // isResetCalled brackets the call, so the ToneEnter/ToneLeave step in
                // RestoreDefaultSetupForStandard runs only from here.
                isResetCalled = true;
                RestoreDefaultSetupForStandard();
                isResetCalled = false;
            }
        }

        internal bool ExtendedLowFrequency
        {
            set
            {
                // Both calculators get the value through one chained assignment. The getter
                // returns only the stored copy.
                cpbToneDM.IsExtendedLowFrequencyOn = cpbToneISO.IsExtendedLowFrequencyOn = value;
                this.extendedLowFrequency = value;
            }
            get
            {
                return this.extendedLowFrequency;
            }
        }

        private bool IsRunning()
        {
            bool isMeasRunning = false;

            // A null state machine counts as not running.
            if (stateMachine != null && stateMachine.CurrentState == MeasurementStateMachine.States.Running)
            {
                isMeasRunning = true;
            }
            return isMeasRunning;
        }

        public DSPCpbBandwidth DspCPBBandwidthForTA
        {
            set
            {
                // Stored before the rebuild because AdjustCPBISOFrequencyRange reads it to choose
                // the lower bound and the automatic defaults. SetLower runs first, so the mid-high
                // list and any 400 Hz default are settled before the low-mid list is cut from
                // them.
                dspCPBBandwidthForTA = value;
                AdjustCPBISOFrequencyRange(AdjustFreqType.SetLower);
                AdjustCPBISOFrequencyRange(AdjustFreqType.SetHigher);
            }
        }
        #region EventHandlers

        /// <summary>
        /// Event handler to change the value of CPB ISO Low Mid Frequency 
        /// </summary>
        /// <param name="sender">contains the parameter whose value got changed</param>
        /// <param name="eventArgs">contains the type of event occured</param>
        protected virtual void CPBISOLowMidFrequencyAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter param = sender as IParameter;

            if (param == null)
            {
                return;
            }

            Double value = 0;
            // Offsets added to the enum's integer value before it reaches the calculator: 0.5 for
            // the 12.5 Hz and 31.5 Hz members and 0.3 for 6.3 Hz. All other members pass their
            // integer value unchanged.
            const double NEAREST_TO_62_99Hz = 0.5;
            //6.3 Hz
            const double NEAREST_TO_6_3Hz = 0.3;
            
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                    value = ((Int32)param.Value);
                    if ((CPBFrequencyList)param.Value == CPBFrequencyList.Hz12_5 || (CPBFrequencyList)param.Value == CPBFrequencyList.Hz31_5)
                    {
                        value += NEAREST_TO_62_99Hz;
                    }
                    else if ((CPBFrequencyList)param.Value == CPBFrequencyList.Hz6_3)
                    {
                        value += NEAREST_TO_6_3Hz;
                    }
                    cpbToneISO.LowMidFrequency = value;
                    // After the calculator is updated, the mid-high list is narrowed to the
                    // frequencies after the new low-mid, and then the measurement machine is
                    // notified.
                    AdjustCPBISOFrequencyRange(AdjustFreqType.SetLower);
                    MethodInfo mInfo = typeMeasurementMachine.GetMethod("ToneParametersChanged");
                    mInfo.Invoke(measMachine, new object[] { true });
                    break;
                // UserObject changes only notify the measurement machine.
                case ParameterChange.UserObject:
                    mInfo = typeMeasurementMachine.GetMethod("ToneParametersChanged");
                    mInfo.Invoke(measMachine, new object[] { true });
                    break;
            }
        }

        /// <summary>
        /// Event handler to change the value of CPB ISO Mid High Frequency 
        /// </summary>
        /// <param name="sender">contains the parameter whose value got changed</param>
        /// <param name="eventArgs">contains the type of event occured</param>
        protected virtual void CPBISOMidHighFrequencyAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter param = sender as IParameter;

            if (param == null)
            {
                return;
            }

            Double value = 0;
            const double NEAREST_TO_62_99Hz = 0.5;
            //6.3 Hz
            const double NEAREST_TO_6_3 = 0.3;

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                    value = ((Int32)param.Value);
                    if ((CPBFrequencyList)param.Value == CPBFrequencyList.Hz12_5 || (CPBFrequencyList)param.Value == CPBFrequencyList.Hz31_5)
                    {
                        value += NEAREST_TO_62_99Hz;
                    }
                    else if ((CPBFrequencyList)param.Value == CPBFrequencyList.Hz6_3)
                    {
                        value += NEAREST_TO_6_3;
                    }

                    // Uses the same offsets as the low-mid handler, then narrows the low-mid list
                    // to the frequencies before the new mid-high.
                    cpbToneISO.MidHighFrequency = value;
                    AdjustCPBISOFrequencyRange(AdjustFreqType.SetHigher);
                    MethodInfo mInfo = typeMeasurementMachine.GetMethod("ToneParametersChanged");
                    mInfo.Invoke(measMachine, new object[] { true });
                    break;
                case ParameterChange.UserObject:
                    mInfo = typeMeasurementMachine.GetMethod("ToneParametersChanged");
                    mInfo.Invoke(measMachine, new object[] { true });
                    break;
            }
        }

        /// <summary>
        /// Event handler to change the measurement state of the parameter
        /// </summary>
        /// <param name="sender">contains the parameter whose value got changed</param>
        /// <param name="eventArgs">contains the type of event occured</param>
        protected void TAStatusAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter param = sender as IParameter;

            if (param == null)
            {
                return;
            }
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                    cpbTAParamEnableDisable.Update();
                    // Update runs on every value event, but ToneParametersChanged is invoked only
                    // when the state differs from the last one recorded.
                    if (oldcpbTAStateParamValue != (CPBToneAssessmentState)param.Value)
                    {
                        oldcpbTAStateParamValue = (CPBToneAssessmentState)param.Value;
                        MethodInfo mInfo = typeMeasurementMachine.GetMethod("ToneParametersChanged");
                        mInfo.Invoke(measMachine, new object[] { true });
                    }
                    break;
            }
        }

        /// <summary>
        /// Event handler to change the cpb tone standard.
        /// </summary>
        /// <param name="sender">contains the parameter whose value got changed</param>
        /// <param name="eventArgs">contains the type of event occured</param>
        protected void TAStandardAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter param = sender as IParameter;

            if (param == null)
            {
                return;
            }
            MethodInfo mInfo;
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                    // Standard changes refresh the enable/disable helper before notifying; no
                    // calculator value is set here.
                    cpbTAParamEnableDisable.Update();
                    mInfo = typeMeasurementMachine.GetMethod("ToneParametersChanged");
                    mInfo.Invoke(measMachine, new object[] { true });
                    break;
            }
        }

        /// <summary>
        /// Event handler to change the setup parameters such as tone adjustment, ISO low mid high frequency values, ISO low mid high criteria, freq and time weightings.
        /// </summary>
        /// <param name="sender">contains the parameter whose value got changed</param>
        /// <param name="eventArgs">contains the type of event occured</param>
        protected void CPBToneSetupAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter param = sender as IParameter;
            if (param == null)
            {
                return;
            }
            MethodInfo mInfo;

            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                    // Parameters are told apart by name. ToneAdjustment matches none of the three,
                    // so it only notifies.
                    if (param.Name == ((IModel)this.model).SetupParameters["ISOLowBandCriteria"].Name)
                    {
                        cpbToneISO.LowBandCriterion = param.ValueDouble;
                    }
                    else if (param.Name == ((IModel)this.model).SetupParameters["ISOMidBandCriteria"].Name)
                    {
                        cpbToneISO.MidBandCriterion = param.ValueDouble;
                    }
                    else if (param.Name == ((IModel)this.model).SetupParameters["ISOHighBandCriteria"].Name)
                    {
                        cpbToneISO.HighBandCriterion = param.ValueDouble;
                    }
                    mInfo = typeMeasurementMachine.GetMethod("ToneParametersChanged");
                    mInfo.Invoke(measMachine, new object[] { true });
                    break;
            }
        }

        /// <summary>
        /// Event handler to change the auto to user then update the DM options based on the ISO 226 version
        /// </summary>
        /// <param name="sender">contains the parameter whose value got changed</param>
        /// <param name="eventArgs">contains the type of event occured</param>
        protected virtual void CPBToneDMStandardAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
        {
            IParameter param = sender as IParameter;

            if (param == null)
            {
                return;
            }

            MethodInfo mInfo;
            switch (eventArgs.Part)
            {
                case ParameterChange.Value:
                    // ISO_FreeField selects the 1987 reference and ISO_2003 selects the 2003
                    // reference. Every other value, ISO_DiffusedField included, selects the
                    // ECMA-418 reference.
                    if (CPBToneDMStandardISO226.ISO_FreeField == (CPBToneDMStandardISO226)param.Value)
                    {
                        cpbToneDM.ToneISO226Version = CPBToneDM.ToneISO226RefVersion.ISO226_1987;
                    }
                    else if ((CPBToneDMStandardISO226)param.Value == CPBToneDMStandardISO226.ISO_2003)
                    {
                        cpbToneDM.ToneISO226Version = CPBToneDM.ToneISO226RefVersion.ISO226_2003;
                    }
                    else
                    {
                        cpbToneDM.ToneISO226Version = CPBToneDM.ToneISO226RefVersion.ISO226_ECMA418;
                    }
                    mInfo = typeMeasurementMachine.GetMethod("ToneParametersChanged");
                    mInfo.Invoke(measMachine, new object[] { true });
                    break;
                case ParameterChange.UserObject:
                    mInfo = typeMeasurementMachine.GetMethod("ToneParametersChanged");
                    mInfo.Invoke(measMachine, new object[] { true });
                    break;
            }
        }
        #endregion

        #region Freeing

        /// <summary>
        /// The finalizer only marks the object disposed. Handler removal touches other managed
        /// objects, so it runs only through Dispose().
        /// </summary>
        ~ToneProcessing()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            // Finalization is suppressed before the cleanup runs.
            GC.SuppressFinalize(this);
            Dispose(true);
        }

        private void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    // Removing a new delegate works because delegates with the same target and
                    // method compare equal. Each line removes one subscription added in
                    // InitializeToneParameterEventHandlers.
                    setupParameters["CPBToneAssessmentStatus"].AfterChange -= new ParameterEventHandler(TAStatusAfterChangeHandler);
                    setupParameters["CPBToneStandard"].AfterChange -= new ParameterEventHandler(TAStandardAfterChangeHandler);
                    setupParameters["ToneAdjustment"].AfterChange -= new ParameterEventHandler(CPBToneSetupAfterChangeHandler);
                    setupParameters["ISOLowBandCriteria"].AfterChange -= new ParameterEventHandler(CPBToneSetupAfterChangeHandler);
                    setupParameters["ISOMidBandCriteria"].AfterChange -= new ParameterEventHandler(CPBToneSetupAfterChangeHandler);
                    setupParameters["ISOHighBandCriteria"].AfterChange -= new ParameterEventHandler(CPBToneSetupAfterChangeHandler);
                    setupParameters["ISOLowMidFrequency"].AfterChange -= new ParameterEventHandler(CPBISOLowMidFrequencyAfterChangeHandler);
                    setupParameters["ISOMidHighFrequency"].AfterChange -= new ParameterEventHandler(CPBISOMidHighFrequencyAfterChangeHandler);
                    setupParameters["CPBToneDMStandard"].AfterChange -= new ParameterEventHandler(CPBToneDMStandardAfterChangeHandler);
                }
                // Set on both paths, so later calls do nothing.
                disposed = true;
            }
        }
        #endregion
    }
}
