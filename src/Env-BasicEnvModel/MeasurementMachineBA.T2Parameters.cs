/*
 * Copies the reverberation setup from a project's setup parameter collection into the model's
 * setup parameters for the BA measurement machine. The two methods run the same sequence on the
 * same nineteen keys in the same order, so a key added to one must be added to the other. Each
 * copy is bracketed by ActionsBeforeChange and Enter at the start and by Leave and
 * ActionsAfterChange at the end. Init is raised for the duration of the copy and then restored.
 */
using PRIROLOR.BasicEnv.Application.BasicEnv;
using PRIROLOR.Platform.Utility;
using PRIROLOR.Platform.Utility.DotNETExtensions.System;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
	public partial class MeasurementMachineBA : MeasurementMachineBase, IMeasurementMachine
	{
		/// <summary>
		/// Every listed key must exist in both collections. A missing key would fail at its indexer
		/// partway through the copy.
		/// </summary>
		internal void SetParametersForT2AndNoDataInOtherFunctions(
										PRIROLOR.Platform.Utility.ParameterCollection projectSetupParameters)
		{
			ActionsBeforeChange();
			Enter();
			// The previous Init value is saved so it can be restored afterwards. Example: if Init
			// was already true on entry, it is still true on exit instead of being reset to false.
			bool init = this.Init;
			this.Init = true;
			// Bandwidth and the frequency limits come first, ahead of the reverberation-specific
			// values.
			model.SetupParameters["CPBBandwidth"].Value = projectSetupParameters["CPBBandwidth"].Value;
			model.SetupParameters["LowerFrequency"].Value = projectSetupParameters["LowerFrequency"].Value;
			model.SetupParameters["HigherFrequency"].Value = projectSetupParameters["HigherFrequency"].Value;
			model.SetupParameters["ReverbPlannedMeas"].Value = projectSetupParameters["ReverbPlannedMeas"].Value;
			// These two counts are copied through ValueInt32, while every other key is copied
			// through Value.
			model.SetupParameters["NoOfReverbSources"].ValueInt32 = projectSetupParameters["NoOfReverbSources"].ValueInt32;
			model.SetupParameters["NoOfT2PerSource"].ValueInt32 = projectSetupParameters["NoOfT2PerSource"].ValueInt32;
			model.SetupParameters["ReverbMeasFlow"].Value = projectSetupParameters["ReverbMeasFlow"].Value;
			model.SetupParameters["ReverbAutoSave"].Value = projectSetupParameters["ReverbAutoSave"].Value;
			model.SetupParameters["MaxDecayTime"].Value = projectSetupParameters["MaxDecayTime"].Value;
			model.SetupParameters["Excitation"].Value = projectSetupParameters["Excitation"].Value;
			model.SetupParameters["NoOfDecays"].Value = projectSetupParameters["NoOfDecays"].Value;
			model.SetupParameters["TriggerLevel"].Value = projectSetupParameters["TriggerLevel"].Value;
			model.SetupParameters["TriggerRepeat"].Value = projectSetupParameters["TriggerRepeat"].Value;
			model.SetupParameters["GeneratorType"].Value = projectSetupParameters["GeneratorType"].Value;
			model.SetupParameters["NoiseType"].Value = projectSetupParameters["NoiseType"].Value;
			model.SetupParameters["NoiseLevel"].Value = projectSetupParameters["NoiseLevel"].Value;
			model.SetupParameters["EscapeTime"].Value = projectSetupParameters["EscapeTime"].Value;
			model.SetupParameters["BuildUpTime"].Value = projectSetupParameters["BuildUpTime"].Value;
			model.SetupParameters["SoundSourceEqualizationType"].Value = projectSetupParameters["SoundSourceEqualizationType"].Value;
			// Restores the caller's Init before Leave and ActionsAfterChange, so those steps see
			// the original state.
			this.Init = init;
			Leave();
			ActionsAfterChange();
		}

		/// <summary>
		/// Same steps and keys as SetParametersForT2AndNoDataInOtherFunctions; only the calling
		/// case differs.
		/// </summary>
		internal void SetParametersForT2AndDataInL1orL2orB2(
										PRIROLOR.Platform.Utility.ParameterCollection projectSetupParameters)
		{
			ActionsBeforeChange();
			Enter();
			bool init = this.Init;
			// Raised while copying, exactly as in the method above.
			this.Init = true;
			model.SetupParameters["CPBBandwidth"].Value = projectSetupParameters["CPBBandwidth"].Value;
			model.SetupParameters["LowerFrequency"].Value = projectSetupParameters["LowerFrequency"].Value;
			model.SetupParameters["HigherFrequency"].Value = projectSetupParameters["HigherFrequency"].Value;
			model.SetupParameters["ReverbPlannedMeas"].Value = projectSetupParameters["ReverbPlannedMeas"].Value;
			model.SetupParameters["NoOfReverbSources"].ValueInt32 = projectSetupParameters["NoOfReverbSources"].ValueInt32;
			model.SetupParameters["NoOfT2PerSource"].ValueInt32 = projectSetupParameters["NoOfT2PerSource"].ValueInt32;
			model.SetupParameters["ReverbMeasFlow"].Value = projectSetupParameters["ReverbMeasFlow"].Value;
			model.SetupParameters["ReverbAutoSave"].Value = projectSetupParameters["ReverbAutoSave"].Value;
			model.SetupParameters["MaxDecayTime"].Value = projectSetupParameters["MaxDecayTime"].Value;
			model.SetupParameters["Excitation"].Value = projectSetupParameters["Excitation"].Value;
			model.SetupParameters["NoOfDecays"].Value = projectSetupParameters["NoOfDecays"].Value;
			model.SetupParameters["TriggerLevel"].Value = projectSetupParameters["TriggerLevel"].Value;
			model.SetupParameters["TriggerRepeat"].Value = projectSetupParameters["TriggerRepeat"].Value;
			model.SetupParameters["GeneratorType"].Value = projectSetupParameters["GeneratorType"].Value;
			model.SetupParameters["NoiseType"].Value = projectSetupParameters["NoiseType"].Value;
			model.SetupParameters["NoiseLevel"].Value = projectSetupParameters["NoiseLevel"].Value;
			model.SetupParameters["EscapeTime"].Value = projectSetupParameters["EscapeTime"].Value;
			model.SetupParameters["BuildUpTime"].Value = projectSetupParameters["BuildUpTime"].Value;
			model.SetupParameters["SoundSourceEqualizationType"].Value = projectSetupParameters["SoundSourceEqualizationType"].Value;
			this.Init = init;
			Leave();
			ActionsAfterChange();
		}
	}
}
