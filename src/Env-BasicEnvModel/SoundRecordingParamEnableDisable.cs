/*
 * Decides which sound-recording setup parameters can be edited, based on recording mode, the
 * limited-time and gain-control switches, the channel used and the bit depth. Initialize registers
 * eleven parameters looked up by name. On each Update, Conditions fills the disable list, and the
 * base class disables exactly the registered parameters it contains and enables the rest. The mode
 * and channel parameters read in Conditions are not registered, so Update never changes their
 * Enabled state.
 */
using System;
using PRIROLOR.Platform.Utility;

/// <summary>
/// Sound recording param enable disable conditions.
/// </summary>
namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
  /// <summary>
  /// Class to implement Sound recording param enable disable conditions.
  /// </summary>
 public class SoundRecordingParamEnableDisable: ParamEnableDisable
 { 
   #region Member variables

  //Parameter collections variable dealing with Enable/Disable condition
  private IParameter sampleFrequencyParam;
  private IParameter automaticGainControlParam;
  private IParameter maxPeakRecordingLevelParam;
  private IParameter maxPeakRecordingLevelParamCh2;
  private IParameter soundRecordingFrequencyWeightingParam;
  private IParameter preRecordingTimeParam;
  private IParameter postRecordingTimeParam;
  private IParameter minimumRecordingTimeParam;
  private IParameter maximumRecordingTimeParam;
  private IParameter limitedRecordingTimeParam;
  private IParameter bitsPerSampleParam;

  #endregion Member variables

   /// <summary>
   /// Constructor
   /// </summary>
   /// <param name="setupParameters">Parameterobjects to be Enabled/Disabled</param>
   public SoundRecordingParamEnableDisable(IParameterCollection setupParameters) : base(setupParameters)
   {
   }

   /// <summary>
   /// Initialize necessary Parameters This API must 
   /// be implemented in derived class
   /// </summary>
   protected override void Initialize()
   {
     sampleFrequencyParam = setupParameters["SoundSampleFrequency"];
     automaticGainControlParam = setupParameters["SoundRecordingAutomaticGainControl"];
     maxPeakRecordingLevelParam = setupParameters["MaxPeakRecordingLevel"];
     // The ChannelUsed rule disables whichever of this and the first-channel peak level is not in
     // use.
     maxPeakRecordingLevelParamCh2 = setupParameters["MaxPeakRecordingLevel-Ch2"];
     soundRecordingFrequencyWeightingParam = setupParameters["SoundRecordingFrequencyWeighting"];
     preRecordingTimeParam = setupParameters["PreRecordingTime"];
     postRecordingTimeParam = setupParameters["PostRecordingTime"];
     minimumRecordingTimeParam = setupParameters["MinimumRecordingTime"];
     maximumRecordingTimeParam = setupParameters["MaximumRecordingTime"];
     limitedRecordingTimeParam = setupParameters["LimitedRecordingTime"];
     bitsPerSampleParam = setupParameters["SoundBitsPerSample"];
     this.enableDisableParameters.Add(sampleFrequencyParam);
     this.enableDisableParameters.Add(automaticGainControlParam);
     this.enableDisableParameters.Add(maxPeakRecordingLevelParam);
     this.enableDisableParameters.Add(maxPeakRecordingLevelParamCh2);
     this.enableDisableParameters.Add(soundRecordingFrequencyWeightingParam);
     this.enableDisableParameters.Add(preRecordingTimeParam);
     this.enableDisableParameters.Add(postRecordingTimeParam);
     this.enableDisableParameters.Add(minimumRecordingTimeParam);
     this.enableDisableParameters.Add(maximumRecordingTimeParam);
     this.enableDisableParameters.Add(limitedRecordingTimeParam);
     this.enableDisableParameters.Add(bitsPerSampleParam);
   }
   /// <summary>
   /// Enable/Disable Parameter
   /// </summary>
   protected override void Conditions()
   {
     // Automatic mode disables all eleven registered parameters; later rules only add duplicates,
     // so nothing here is editable in that mode.
     if ((SoundRecordingMode)setupParameters["SoundRecordingMode"].Value == SoundRecordingMode.Automatic)
     {
       this.disableParameters.Add(sampleFrequencyParam);
       this.disableParameters.Add(automaticGainControlParam);
       this.disableParameters.Add(maxPeakRecordingLevelParam);
       this.disableParameters.Add(maxPeakRecordingLevelParamCh2);
       this.disableParameters.Add(soundRecordingFrequencyWeightingParam);
       this.disableParameters.Add(preRecordingTimeParam);
       this.disableParameters.Add(postRecordingTimeParam);
       this.disableParameters.Add(minimumRecordingTimeParam);
       this.disableParameters.Add(maximumRecordingTimeParam);
       this.disableParameters.Add(limitedRecordingTimeParam);
       this.disableParameters.Add(bitsPerSampleParam);
     }
     // Manual mode disables only the pre, post and minimum recording times. A mode that is neither
     // Automatic nor Manual leaves the remaining rules to decide alone.
     if ((SoundRecordingMode)setupParameters["SoundRecordingMode"].Value == SoundRecordingMode.Manual)
     {
       this.disableParameters.Add(preRecordingTimeParam);
       this.disableParameters.Add(postRecordingTimeParam);
       this.disableParameters.Add(minimumRecordingTimeParam);
     }

     // With LimitedRecordingTime On, both minimum and maximum time are disabled, while the switch
     // itself stays editable outside Automatic mode.
     if ((LimitedRecordingTimeType)setupParameters["LimitedRecordingTime"].Value == LimitedRecordingTimeType.On)
     {
       this.disableParameters.Add(minimumRecordingTimeParam);
       this.disableParameters.Add(maximumRecordingTimeParam);
     }

     // With gain control On, both peak levels and the bit depth are disabled, while the gain
     // switch itself stays editable outside Automatic mode.
     if ((AutomaticGainControlType)setupParameters["SoundRecordingAutomaticGainControl"].Value == AutomaticGainControlType.On)
     {
       this.disableParameters.Add(maxPeakRecordingLevelParam);
       this.disableParameters.Add(maxPeakRecordingLevelParamCh2);
       this.disableParameters.Add(bitsPerSampleParam);
     }

     // Exactly one peak level is disabled here: Ch2 for Channel1, and Ch1 for any other value.
     // Example: Manual, limited time Off, gain Off, Channel1 and a bit depth other than 24 leave 7
     // of 11 enabled. Only pre, post, minimum time and the Ch2 peak are disabled.
     if ((ChannelUsed)setupParameters["ChannelUsed"].Value == ChannelUsed.Channel1)
        this.disableParameters.Add(this.maxPeakRecordingLevelParamCh2);
     else
        this.disableParameters.Add(this.maxPeakRecordingLevelParam);

     // At 24 bits both peak levels are disabled regardless of channel.
     if((SoundBitsPerSample)setupParameters["SoundBitsPerSample"].Value == SoundBitsPerSample.Bits24)
     {
       this.disableParameters.Add(maxPeakRecordingLevelParam);
       this.disableParameters.Add(maxPeakRecordingLevelParamCh2);
     }
   }
 }
}
