using PRIROLOR.Platform.Utility;


/// <summary>
/// Tolerance window param enable disable conditions.
/// </summary>
namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
  /// <summary>
  /// Class to implement Tolerance window param enable disable conditions.
  /// </summary>
 public class ToleranceWindowParamEnableDisable : ParamEnableDisable
 { 
   #region Member variables

   //Parameter collections variable dealing with Enable/Disable condition
   private IParameter toleranceFor;
   /// <summary>
   /// toleranceFor, toleranceWindowNumber and toleranceWindowCheck are never added to
   /// disableParameters, so they stay enabled after every Update.
   /// </summary>
   private IParameter toleranceWindowNumber;
   private IParameter toleranceWindowCheck;
   private IParameter toleranceWindowValue;
   private IParameter toleranceWindowUpperLimit;
   private IParameter toleranceWindowLowerLimit;
   private IParameter toleranceFreqRangeUpperLimit;
   private IParameter toleranceFreqRangeLowerLimit;
   private IParameter toleranceCaption;

   #endregion Member variables

   /// <summary>
   /// Constructor
   /// </summary>
   /// <param name="setupParameters">Parameterobjects to be Enabled/Disabled</param>
   public ToleranceWindowParamEnableDisable(IParameterCollection setupParameters) : base(setupParameters)
   {
   }

   /// <summary>
   /// Initialize necessary Parameters This API must 
   /// be implemented in derived class
   /// </summary>
   protected override void Initialize()
   {
     toleranceFor = setupParameters["ToleranceFor"];
     toleranceWindowNumber = setupParameters["ToleranceWindowNumber"];
     toleranceWindowCheck = setupParameters["ToleranceCheck"];
     toleranceWindowValue  = setupParameters["ToleranceValue"];
     toleranceCaption = setupParameters["ToleranceCaption"];
     toleranceWindowUpperLimit = setupParameters["ToleranceWindowUpperLimit"];
     toleranceWindowLowerLimit = setupParameters["ToleranceWindowLowerLimit"];
     toleranceFreqRangeUpperLimit = setupParameters["ToleranceFreqRangeUpperLimit"];
     toleranceFreqRangeLowerLimit = setupParameters["ToleranceFreqRangeLowerLimit"];
     this.enableDisableParameters.Add(toleranceFor);     
     this.enableDisableParameters.Add(toleranceWindowNumber);
     this.enableDisableParameters.Add(toleranceWindowCheck);
     this.enableDisableParameters.Add(toleranceWindowValue);
     this.enableDisableParameters.Add(toleranceCaption);
     this.enableDisableParameters.Add(toleranceFreqRangeUpperLimit);
     this.enableDisableParameters.Add(toleranceFreqRangeLowerLimit);
     this.enableDisableParameters.Add(toleranceWindowUpperLimit);
     this.enableDisableParameters.Add(toleranceWindowLowerLimit);
   }
   /// <summary>
   /// Enable/Disable Parameter
   /// </summary>
   protected override void Conditions()
   {
     // For the FFT windows, everything except the window number stays editable only with the check On.
     // Other checks disable the caption, both ranges and the value.
     if ((ToleranceFor)toleranceFor.Value == ToleranceFor.FFT)
     {
       if ((ToleranceCheck)toleranceWindowCheck.Value != ToleranceCheck.On)
       {
	 this.disableParameters.Add(toleranceCaption);
	 this.disableParameters.Add(toleranceFreqRangeUpperLimit);
	 this.disableParameters.Add(toleranceFreqRangeLowerLimit);
	 this.disableParameters.Add(toleranceWindowUpperLimit);
	 this.disableParameters.Add(toleranceWindowLowerLimit);
	 this.disableParameters.Add(toleranceWindowValue);
       }       
     }
     else
     {
       this.disableParameters.Add(toleranceWindowNumber);
       this.disableParameters.Add(toleranceFreqRangeUpperLimit);
       this.disableParameters.Add(toleranceFreqRangeLowerLimit);
       this.disableParameters.Add(toleranceWindowValue);
       if ((ToleranceCheck)toleranceWindowCheck.Value != ToleranceCheck.On)
       {
	 this.disableParameters.Add(toleranceCaption);
	 this.disableParameters.Add(toleranceWindowUpperLimit);
	 this.disableParameters.Add(toleranceWindowLowerLimit);	         
       }
     }
   }
 }
}
