/*
 * Sets up a CPB measurement machine limited to octave bands: CPBBandwidth is pinned to Octaves and
 * greyed out, other bandwidths and extended low frequency are refused, and trigger-input and
 * sound-recording choices are trimmed. The Create methods fill the block and buffer fields that
 * the Connect methods then read, so creation must come before wiring. Frontend CPB outputs feed
 * the CPB blocks, whose outputs feed the slow display buffer, and frontend commands are fanned out
 * to every block and buffer.
 */
#region Using directives

using System.Collections.Generic;

using PRIROLOR.Platform.Utility;

using Calc = PRIROLOR.BasicEnv.Calculations;

#endregion

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
	public class MeasurementMachineCPBLight1_1 : MeasurementMachineCPB
	{
		#region Конструктори / Destructors

		public MeasurementMachineCPBLight1_1(ITemplateModelSupport model, IBasicEnvTemplateModel templateModel, IParameterCollection outputParameters, bool measurementsSupported)
			: base(model, templateModel, outputParameters, measurementsSupported)
		{
		}

		#endregion

		#region Методи / Methods

		/// <summary>
		/// Runs base disposal only while the disposed flag is still false, so a repeated Dispose
		/// call does nothing here.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (!disposed)
				{
				base.Dispose(disposing);
				}
		}

		/// <summary>
		/// Leaves Fail untouched for a non-IParameter sender or a change to a part other than
		/// Value; for a Value change, any bandwidth but Octaves fails.
		/// </summary>
		protected override void CpbBandwidthBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
		{
			var par = sender as IParameter;
			if (par == null)
				{
				return;
				}
			ParameterChange change = eventArgs.Part;
			switch (change)
				{
				case ParameterChange.Value:
					if ((DSPCpbBandwidth) eventArgs.NewValue != DSPCpbBandwidth.Octaves)
						{
						eventArgs.Fail = true;
						}
					break;
				}
		}

		/// <summary>
		/// Switching on (true) is always refused. Switching off needs setup-change confirmation: if
		/// confirmed, ActionsBeforeChange runs before the value is applied; if declined, the change
		/// fails.
		/// </summary>
		protected override void ExtendedLowFrequencyBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
		{
			var par = sender as IParameter;
			if (par == null)
				{
				return;
				}
			ParameterChange change = eventArgs.Part;
			switch (change)
				{
				case ParameterChange.Value:
					if ((bool) eventArgs.NewValue)
						{
						eventArgs.Fail = true;
						}
					else
					{
						if (ConfirmChange(ConfirmedChange.Setup))
						{
							ActionsBeforeChange();
						}
						else
						{
							eventArgs.Fail = true;
						}

					}
					break;
				}
		}

		/// <summary>
		/// Returns LightFrequencyList in every case.
		/// </summary>
		protected override string[] TaiSILSetFrequencyList()
		{
			CpbBandwidth cpbBandwidth = (CpbBandwidth)setupParameters["CPBBandwidth"].Value;

			return CPBParameterGroup.LightFrequencyList;
		}

		/// <summary>
		/// Fixes the bandwidth at Octaves and disables and deactivates the parameter before the
		/// shared extra setup runs, so setup offers no other bandwidth.
		/// </summary>
		public override void InitializeExtraSetupParameters()
		{
			setupParameters["CPBBandwidth"].Value = DSPCpbBandwidth.Octaves;
			setupParameters["CPBBandwidth"].Enabled = false;
			setupParameters["CPBBandwidth"].Active = false;

			InternalInitializeExtraSetupParameters();
		}

		public override void InitializeExtraSetupParameterEvents()
		{
			InternalInitializeExtraSetupParameterEvents();
		}

		/// <summary>
		/// Older generations (below 4) are left untouched. Entries are removed from the highest
		/// index down (4, then 3, then 1), so each index still names its original position; the
		/// list must hold at least five entries.
		/// </summary>
		protected override void InitializeTriggerInputSetupParameters()
		{
			if ((int)model.SlmGeneration >= 4)
			{
				setupParameters["TriggerInputType"].Enabled = true;
				setupParameters["TriggerInputType"].Value = TriggerInputType.VoltageLevel;
				if (measurementsSupported)
				{
					IParameter param = setupParameters["TriggerInputType"];
					ValueDomainListRecord record = param.List[4];
					param.List.Remove(record);
					record = param.List[3];
					param.List.Remove(record);
					if (!frontend.Settings.MatronSupported)
					{
						param = setupParameters["TriggerInputType"];
						record = param.List[1];
						param.List.Remove(record);
					}
				}
			}
		}

		/// <summary>
		/// Removes SoundRecordingMode entries top-down so lower indices do not shift, which needs
		/// at least ten entries. With ten entries (0–9), generation 4 or later keeps 0, 1, 2, 4;
		/// earlier generations also lose 4, keeping 0, 1, 2.
		/// </summary>
		protected override void AdjustSoundRecordingSetupParameters()
		{
			IParameter param = setupParameters["SoundRecordingMode"];
			ValueDomainListRecord record = null;
			soundRecordingBlock.PostRecordingOffset = 1;
			record = param.List[9];
			param.List.Remove(record);
			record = param.List[8];
			param.List.Remove(record);
			record = param.List[7];
			param.List.Remove(record);
			record = param.List[6];
			param.List.Remove(record);
			record = param.List[5];
			param.List.Remove(record);
			if ((int)model.SlmGeneration < 4)
			{
				record = param.List[4];
				param.List.Remove(record);
			}
			record = param.List[3];
			param.List.Remove(record);
			param = setupParameters["SoundRecordingFrequencyWeighting"];
			// Only the first C entry is removed; the break matters because the removal shifts
			// later entries and changes Count.
			for (int i = 0; i < param.List.Count; i++)
			{
				if ((FreqWeight)param.List[i].Value == FreqWeight.C)
				{
					record = param.List[i];
					param.List.Remove(record);
					break;
				}
			}
		}

		public override void DisconnectSetupParameterEventHandlers()
		{
			InternalDisconnectSetupParameterEventHandlers();
		}

		/// <summary>
		/// Every field called here must exist before the first command arrives, or the call throws
		/// NullReferenceException; a newly added block needs its own line to receive commands.
		/// </summary>
		protected override void frontend_ExecuteCommand(CommandType command, object data)
		{
			taktMax.CommandHandler(command, data);
			maxMinPeak.CommandHandler(command, data);
			leqAverager.CommandHandler(command, data);
			movingLAeq.CommandHandler(command, data);
			weatherAverager.CommandHandler(command, data);
			gpsData.CommandHandler(command, data);
			statistics.CommandHandler(command, data);
			maxMinCpb.CommandHandler(command, data);
			leqAveragerCpb.CommandHandler(command, data);
			leqDifferences.CommandHandler(command, data);
			stateFunctionBlock.CommandHandler(command, data);
			soundRecordingBlock.CommandHandler(command, data);
			calibration.CommandHandler(command, data);
			slowDisplayBuffer.CommandHandler(command, data);
			fastDisplayBuffer.CommandHandler(command, data);
		}

		protected override void CreateDisplayBuffers()
		{
			CreateCPBLightDisplayBuffers();
		}

		protected void CreateCPBLightDisplayBuffers()
		{
			slowDisplayBuffer = new CPBLightSlowDisplayBuffer(this, model, frontend, outputParameters, templateModel);
			fastDisplayBuffer = new CPBFastDisplayBuffer(this, model, outputParameters);
		}

		protected override void CreateFunctionBlocks()
		{
			CreateSLMFunctionBlocks();
			CreateStateFunctionBlock();
			CreateCPBLightFunctionBlocks();
		}

		protected void CreateCPBLightFunctionBlocks()
		{
			leqAveragerCpb = new LeqAveragerCpb();
			maxMinCpb = new MaxMinCpb();
		}

		protected override void ConnectFunctionBlocksToFrontend()
		{
			ConnectSLMFunctionBlocksToFrontend();
			ConnectCPBLightFunctionBlocksToFrontend();
		}

		/// <summary>
		/// Needs CreateCPBLightFunctionBlocks to have run and frontend.Outputs to be an OutputsCPB,
		/// or the cast throws; element 1 of each CPB output array is used.
		/// </summary>
		protected void ConnectCPBLightFunctionBlocksToFrontend()
		{
			OutputsCPB frontOutputs = (OutputsCPB)frontend.Outputs;
			maxMinCpb.CpbMaxInput = frontOutputs.CpbMaxOutput[1];
			maxMinCpb.CpbMinInput = frontOutputs.CpbMinOutput[1];
			leqAveragerCpb.LeqCpbInput = frontOutputs.CpbLeqOutput[1];
			leqAveragerCpb.FreqWeightCPB = frontend.Settings.CpbFreqWeight;
		}

		protected override void ConnectDisplayBuffersToFunctionBlocks()
		{
			ConnectSLMDisplayBuffersToFunctionBlocks();
			ConnectCPBLightDisplayBuffersToFunctionBlocks();
		}

		/// <summary>
		/// The cast holds only because CreateCPBLightDisplayBuffers builds a
		/// CPBLightSlowDisplayBuffer; an override creating another type would make it throw.
		/// </summary>
		protected void ConnectCPBLightDisplayBuffersToFunctionBlocks()
		{
			CPBLightSlowDisplayBuffer cpbBuff = (CPBLightSlowDisplayBuffer)slowDisplayBuffer;
			cpbBuff.LmaxCpbInput = maxMinCpb.CpbMaxOutput;
			cpbBuff.LminCpbInput = maxMinCpb.CpbMinOutput;
			cpbBuff.LeqCpbInput = leqAveragerCpb.LeqCpbOutput;
			cpbBuff.LeqSILInput = leqAveragerCpb.LeqSILOutput;
			cpbBuff.LeqPSILInput = leqAveragerCpb.LeqPSILOutput;
			cpbBuff.LeqSIL3Input = leqAveragerCpb.LeqSIL3Output;
			cpbBuff.LeqTaiSILInput = leqAveragerCpb.LeqTaiSILOutput;
		}

		#endregion

		#region Свойства / Properties

		public override bool ToneLicense
		{
			get { return false; }
		}

		/// <summary>
		/// The parameter shadows the field, so the caller's value picks both the outputs and the
		/// weightings. The buffers are null-checked because they may not exist yet. Without
		/// measurement support, AC, A and A are used, applied alike to slow and fast outputs.
		/// </summary>
		public override void CreateSetMeasurementOutputs(bool measurementsSupported)
		{
			slowMeasurementOutputs =
				(MeasurementOutput[])CPBLightSlowDisplayBuffer.CreateMeasurementOutputs(outputParameters, measurementsSupported).
					ToArray(typeof (MeasurementOutput));
			fastMeasurementOutputs =
				(MeasurementOutput[])CPBFastDisplayBuffer.CreateMeasurementOutputs(outputParameters, measurementsSupported).
					ToArray(typeof (MeasurementOutput));


			if (slowDisplayBuffer != null)
				{
				slowDisplayBuffer.MeasurementOutputs = slowMeasurementOutputs;
				}
			if (fastDisplayBuffer != null)
				{
				fastDisplayBuffer.MeasurementOutputs = fastMeasurementOutputs;
				}
			BroadBandFreqWeight broadBandFreqWeight;
			FreqWeight peakFreqWeight;
			FreqWeight cpbFreqWeight;
			if (measurementsSupported)
				{
				broadBandFreqWeight = (BroadBandFreqWeight)frontend.Settings.BroadBandFreqWeight;
				peakFreqWeight = (FreqWeight)frontend.Settings.PeakFreqWeight;
				cpbFreqWeight = frontend.Settings.CpbFreqWeight;
				}
			else
				{
				broadBandFreqWeight = BroadBandFreqWeight.AC;
				peakFreqWeight = FreqWeight.A;
				cpbFreqWeight = FreqWeight.A;
				}
			DisplayBufferBase.SetBroadBandFreqWeight(model, slowMeasurementOutputs, broadBandFreqWeight);
			DisplayBufferBase.SetPeakFreqWeight(model, slowMeasurementOutputs, peakFreqWeight);
			DisplayBufferBase.SetCPBFreqWeight(model, slowMeasurementOutputs, cpbFreqWeight);
			DisplayBufferBase.SetBroadBandFreqWeight(model, fastMeasurementOutputs, broadBandFreqWeight);
			DisplayBufferBase.SetPeakFreqWeight(model, fastMeasurementOutputs, peakFreqWeight);
			DisplayBufferBase.SetCPBFreqWeight(model, fastMeasurementOutputs, cpbFreqWeight);
		}
		#endregion
	}
}
