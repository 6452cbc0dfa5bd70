using PRIROLOR.Platform.Utility;

/// <summary>
/// Tone Assessment param enable disable conditions.
/// </summary>
namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
  /// <summary>
  /// Class to implement Tone Assessment param enable disable conditions.
  /// </summary>
 public class ToneAssessmentParamEnableDisable : ParamEnableDisable
 { 
   #region Member variables

   //Parameter collections variable dealing with Enable/Disable condition
   private IParameter ToneAssessmentStatusParam;
   private IParameter ToneStandardParam;
   private IParameter ToneSeekCriterionParam;
   /// <summary>
   /// ToneAtCursorStatusParam is fetched but not listed, so Update never changes its Enabled state.
   /// </summary>
   private IParameter ToneAtCursorStatusParam;
   private IParameter GainParam;
  internal bool isToneAssessmentAllowed=false;
   internal bool isTransducerMicrophone = false;   
   #endregion Member variables

   /// <summary>
   /// Constructor
   /// </summary>
   /// <param name="setupParameters">Parameterobjects to be Enabled/Disabled</param>
   public ToneAssessmentParamEnableDisable(IParameterCollection setupParameters) : base(setupParameters)
   {
   }

   /// <summary>
   /// Initialize necessary Parameters This API must 
   /// be implemented in derived class
   /// </summary>
   protected override void Initialize()
   {
     ToneAssessmentStatusParam = setupParameters["ToneAssessmentStatus"];
     ToneStandardParam = setupParameters["ToneStandard"];
     ToneSeekCriterionParam = setupParameters["ToneSeekCriterion"];
     ToneAtCursorStatusParam = setupParameters["ToneAtCursorStatus"];
     GainParam = setupParameters["Gain"];
     this.enableDisableParameters.Add(ToneAssessmentStatusParam);
     this.enableDisableParameters.Add(ToneStandardParam);
     this.enableDisableParameters.Add(ToneSeekCriterionParam);
     this.enableDisableParameters.Add(GainParam);
   }
   /// <summary>
   /// Enable/Disable Parameter
   /// </summary>
   protected override void Conditions()
   {
     // The status is disabled only while it is Off, so a status that is already on stays editable
     // and can still be switched off.
     if (((ToneAssessmentState)(setupParameters["ToneAssessmentStatus"].Value)) == ToneAssessmentState.Off && isToneAssessmentAllowed ==false)
     {
       this.disableParameters.Add(this.ToneAssessmentStatusParam);
     }

     if ((ToneAssessmentState)setupParameters["ToneAssessmentStatus"].Value == ToneAssessmentState.Off)
       {
	 this.disableParameters.Add(this.ToneStandardParam);
	 this.disableParameters.Add(this.ToneSeekCriterionParam);
       }

     // Gain needs both a microphone transducer and permission. If either flag is false, Gain is
     // disabled.
     if (!isTransducerMicrophone || !isToneAssessmentAllowed)
       this.disableParameters.Add(this.GainParam);

     // Without a microphone, an Off status is also disabled, even when tone assessment is allowed.
     if (!isTransducerMicrophone && ((ToneAssessmentState)(setupParameters["ToneAssessmentStatus"].Value)) == ToneAssessmentState.Off)
     {
       this.disableParameters.Add(this.ToneAssessmentStatusParam);
     }
   }
 }
}
