/*
 * Decides which measurement-control setup parameters can be edited, based on measurement mode,
 * trigger input and trigger type, tacho, signal type and weighting values plus two flags. The base
 * constructor runs Initialize once, which looks up each parameter by name and registers it. Each
 * Update clears the disable list and has Conditions refill it. It then sets Enabled to false for
 * every registered parameter found in that list and true for the rest. Rules only ever add, so
 * duplicates are harmless and no rule can re-enable what another disabled.
 */
using PRIROLOR.Platform.Utility;

/// <summary>
/// Measurement control param enable disable conditions.
/// </summary>
namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
  /// <summary>
  /// Class to implement Measurement control param enable disable conditions.
  /// </summary>
 public class MeasurementControlParamEnableDisable : ParamEnableDisable
 { 
   #region Member variables
   //Parameter collections variable dealing with Enable/Disable condition
   private IParameter tachoParam;
   private IParameter triggerInputTypeParam;
   private IParameter measurementModeParam; 
   private IParameter averagingTypeParam; 
   private IParameter numberOfAverageSpectraParam;
   private IParameter signalTypeParam;
   private IParameter windowTypeParam;
   private IParameter numberOfTriggersParam;
   private IParameter numberOfSpectraPerTriggerParam;
   private IParameter enhancementParam;
   private IParameter triggerTypeParam;
   private IParameter slopeParam;
   private IParameter delayParam;
   private IParameter holdOffTimeParam;
   private IParameter levelParam;
   private IParameter hysterisisParam;
   private IParameter externalLevelParam;
   private IParameter tachoPullUpParam;//PullUpResistor
   private IParameter preWeightingParam;
   private IParameter postWeightingParam;
   /// <summary>
   /// Read on every Update rather than at construction, so a change takes effect at the next
   /// Update. While false, a PreWeighting of A locks the PreWeighting parameter.
   /// </summary>
   internal bool isToneAssessmentAllowed = false;
   /// <summary>
   /// While false, PullUp is disabled on every Update whatever the other values are.
   /// </summary>
   public bool isMatronSupported = false;
   #endregion Member variables

   /// <summary>
   /// Constructor
   /// </summary>
   /// <param name="setupParameters">Parameterobjects to be Enabled/Disabled</param>
   public MeasurementControlParamEnableDisable(IParameterCollection setupParameters) : base(setupParameters)
   {
   }

   /// <summary>
   /// Initialize necessary Parameters This API must 
   /// be implemented in derived class
   /// </summary>
   protected override void Initialize()
   {
     // Runs from the base constructor, so the lookups happen once. Update later compares these
     // references by identity against the disable list.
     tachoParam = setupParameters["Tacho"];
     triggerInputTypeParam = setupParameters["TriggerInputType"];
     measurementModeParam = setupParameters["MeasurementMode"]; 
     averagingTypeParam = setupParameters["AveragingType"];
     numberOfAverageSpectraParam = setupParameters["NumberOfAverageSpectra"];
     signalTypeParam = setupParameters["SignalType"];
     windowTypeParam = setupParameters["WindowType"];
     numberOfTriggersParam = setupParameters["NumberOfTriggers"];
     numberOfSpectraPerTriggerParam = setupParameters["NumberOfSpectraPerTrigger"];
     enhancementParam = setupParameters["Enhancement"];
     triggerTypeParam = setupParameters["TriggerType"];
     slopeParam = setupParameters["Slope"];
     delayParam = setupParameters["Delay"];
     holdOffTimeParam = setupParameters["HoldOffTime"];
     levelParam = setupParameters["Level"];
     hysterisisParam = setupParameters["Hysterisis"];
     externalLevelParam = setupParameters["ExternalLevel"];
     tachoPullUpParam = setupParameters["PullUp"];
     preWeightingParam = setupParameters["PreWeighting"];
     postWeightingParam = setupParameters["PostWeighting"];
     // Only parameters added here have Enabled set by Update; MeasurementMode is looked up but not
     // added, so its Enabled state is left as it is.
     this.enableDisableParameters.Add(tachoParam);
     this.enableDisableParameters.Add(triggerInputTypeParam);
     this.enableDisableParameters.Add(averagingTypeParam);
     this.enableDisableParameters.Add(numberOfAverageSpectraParam);
     this.enableDisableParameters.Add(signalTypeParam);
     this.enableDisableParameters.Add(windowTypeParam);
     this.enableDisableParameters.Add(numberOfTriggersParam);
     this.enableDisableParameters.Add(numberOfSpectraPerTriggerParam);
     this.enableDisableParameters.Add(enhancementParam);
     this.enableDisableParameters.Add(triggerTypeParam);
     this.enableDisableParameters.Add(slopeParam);
     this.enableDisableParameters.Add(delayParam);
     this.enableDisableParameters.Add(holdOffTimeParam);
     this.enableDisableParameters.Add(levelParam);
     this.enableDisableParameters.Add(hysterisisParam);
     this.enableDisableParameters.Add(externalLevelParam);
     this.enableDisableParameters.Add(tachoPullUpParam);
     this.enableDisableParameters.Add(preWeightingParam);
     this.enableDisableParameters.Add(postWeightingParam);
   }
   /// <summary>
   /// Enable/Disable Parameter
   /// </summary>
   protected override void Conditions()
   {
     // Any trigger input other than VoltageAt disables TriggerType and Tacho; Manual mode may add
     // TriggerType again, and the duplicate changes nothing.
     if ((TriggerInputType)triggerInputTypeParam.Value != TriggerInputType.VoltageAt)     
     {
       this.disableParameters.Add(triggerTypeParam);
       this.disableParameters.Add(tachoParam);
     }

     if ((PreWeighting)preWeightingParam.Value == PreWeighting.A && isToneAssessmentAllowed == false)
     {
       this.disableParameters.Add(preWeightingParam);
     }
     
     // Manual mode disables the trigger settings and Level; modes other than Manual and Triggered
     // reach neither block.
     if ((MeasMode)setupParameters["MeasurementMode"].Value == MeasMode.Manual)
     {
       this.disableParameters.Add(signalTypeParam);      
       this.disableParameters.Add(numberOfTriggersParam);
       this.disableParameters.Add(numberOfSpectraPerTriggerParam);
       this.disableParameters.Add(enhancementParam);
       this.disableParameters.Add(triggerTypeParam);
       this.disableParameters.Add(levelParam);

       // With Tacho On, Manual disables all six tacho-edge settings, including Delay and
       // HoldOffTime, which the Triggered branch never disables.
       if ((TachoEnable)setupParameters["Tacho"].Value == TachoEnable.On)
       {
         this.disableParameters.Add(slopeParam);
         this.disableParameters.Add(delayParam);
         this.disableParameters.Add(holdOffTimeParam);
         this.disableParameters.Add(hysterisisParam);
         this.disableParameters.Add(externalLevelParam);
         this.disableParameters.Add(tachoPullUpParam);
       }
     }

     if ((MeasMode)setupParameters["MeasurementMode"].Value == MeasMode.Triggered)
     {
       this.disableParameters.Add(averagingTypeParam);
       this.disableParameters.Add(numberOfAverageSpectraParam);
       // Continuous disables Enhancement and Transient disables spectra per trigger; any other
       // signal type leaves both enabled.
       if ((SignalType)signalTypeParam.Value == SignalType.Continuous)
       {
	this.disableParameters.Add(enhancementParam);
       }
       if (SignalType.Transient == (SignalType)signalTypeParam.Value)       
       {        
	 this.disableParameters.Add(numberOfSpectraPerTriggerParam);
       }

       // An Internal trigger keeps Level and, with Tacho On, disables hysteresis, slope, external
       // level and pull-up; any other trigger type disables Level instead. Example: Triggered,
       // Internal, Tacho Off, Continuous disables only averaging type, average count and
       // Enhancement here.
       if ((TriggerType)setupParameters["TriggerType"].Value == TriggerType.Internal)
       {
	 if ((TachoEnable)setupParameters["Tacho"].Value == TachoEnable.On)
	 {
	   this.disableParameters.Add(hysterisisParam);
	   this.disableParameters.Add(slopeParam);
	   this.disableParameters.Add(externalLevelParam);
	   this.disableParameters.Add(tachoPullUpParam);
	 }
       }
       else
       {
	 this.disableParameters.Add(levelParam);
       }
     }

     // PostWeighting Z disables PreWeighting and PreWeighting Z, A or C disables PostWeighting, so
     // with PreWeighting C and PostWeighting Z neither stays editable.
     if ((PostWeighting)setupParameters["PostWeighting"].Value == PostWeighting.Z) 
     {
       this.disableParameters.Add(preWeightingParam);
     }

     if ((PreWeighting)setupParameters["PreWeighting"].Value == PreWeighting.Z 
	    || (PreWeighting)setupParameters["PreWeighting"].Value == PreWeighting.A 
	    || (PreWeighting)setupParameters["PreWeighting"].Value == PreWeighting.C)
     {
       this.disableParameters.Add(postWeightingParam);
     }
     // Checked last and on the flag alone, so no earlier state keeps PullUp enabled while the flag
     // is false.
     if (!isMatronSupported)
       this.disableParameters.Add(tachoPullUpParam);
   }
 }
}
