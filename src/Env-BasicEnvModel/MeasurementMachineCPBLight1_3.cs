/*
 * Sets up a CPB measurement machine restricted to third-octave bands, pinning CPBBandwidth to
 * ThirdOctaves and refusing any other value as well as extended low frequency. Trigger-input and
 * sound-recording lists are cut down by index according to SLM generation, measurement support and
 * frontend settings. Two CPB function blocks are built, wired to element 1 of the frontend CPB
 * outputs, and their results feed a CPBLightSlowDisplayBuffer; each Create step must precede its
 * Connect step. Tone assessment depends on measurement support and a license check.
 */
#region Using directives

using System.Collections.Generic;

using PRIROLOR.Platform.Utility;

using Calc = PRIROLOR.BasicEnv.Calculations;

#endregion

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
	public class MeasurementMachineCPBLight1_3 : MeasurementMachineCPB
	{
		#region Конструктори / Destructors

		public MeasurementMachineCPBLight1_3(ITemplateModelSupport model, IBasicEnvTemplateModel templateModel, IParameterCollection outputParameters, bool measurementsSupported)
			: base(model, templateModel, outputParameters, measurementsSupported)
		{
		}

		#endregion

		#region Методи / Methods

		/// <summary>
		/// The disposed check keeps base disposal from running twice.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (!disposed)
				{
				base.Dispose(disposing);
				}
		}

		/// <summary>
		/// Non-IParameter senders and non-Value changes pass without setting Fail; a new value
		/// other than ThirdOctaves is rejected.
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
					if ((DSPCpbBandwidth) eventArgs.NewValue != DSPCpbBandwidth.ThirdOctaves)
						{
						eventArgs.Fail = true;
						}
					break;
				}
		}

		/// <summary>
		/// A true value always fails. A false value is accepted only after ConfirmChange approves a
		/// setup change, and ActionsBeforeChange runs before it takes effect; a refusal sets Fail.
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
		/// LightThirdFrequencyList is returned no matter which CPBBandwidth value is read.
		/// </summary>
		protected override string[] TaiSILSetFrequencyList()
		{
			CpbBandwidth cpbBandwidth = (CpbBandwidth)setupParameters["CPBBandwidth"].Value;

			return CPBParameterGroup.LightThirdFrequencyList;
		}

		/// <summary>
		/// The value is set to ThirdOctaves and the parameter made disabled and inactive before
		/// InternalInitializeExtraSetupParameters runs, so the user cannot change it.
		/// </summary>
		public override void InitializeExtraSetupParameters()
		{
			setupParameters["CPBBandwidth"].Value = DSPCpbBandwidth.ThirdOctaves;
			setupParameters["CPBBandwidth"].Enabled = false;
			setupParameters["CPBBandwidth"].Active = false;

			InternalInitializeExtraSetupParameters();
		}

		public override void InitializeExtraSetupParameterEvents()
		{
			InternalInitializeExtraSetupParameterEvents();
		}

		/// <summary>
		/// Nothing changes below generation 4. The descending removal order (4, 3, then 1 when
		/// Matron is unsupported) keeps every index pointing at its original entry; fewer than five
		/// entries would make the indexer fail.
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
		/// Indices 9 down to 3 are removed highest first so none shifts before its turn; ten
		/// entries are required. From ten (0–9), generation 4 or later leaves 0, 1, 2, 4, and
		/// earlier generations also drop 4, leaving three.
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
			// Breaking after the first C match stops the loop from running on a list whose Count
			// and positions just changed.
			for (int i = 0; i < param.List.Count; i++)
			{
				if ((FreqWeight) param.List[i].Value == FreqWeight.C)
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
		/// Fans each command out to the function blocks and then both display buffers; any field
		/// still null at that point throws NullReferenceException.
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
		/// The OutputsCPB cast throws if the frontend supplies another outputs type, and maxMinCpb
		/// and leqAveragerCpb must already exist.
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
		/// Works only while slowDisplayBuffer is the CPBLightSlowDisplayBuffer made by
		/// CreateCPBLightDisplayBuffers; wires max, min, Leq and the SIL, PSIL, SIL3 and TaiSIL Leq
		/// outputs.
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
			// Short-circuit evaluation skips the license check entirely when measurements are
			// unsupported.
			get { return measurementsSupported && lC.IsToneAssessmentLicenseAvailable(); }
		}

		/// <summary>
		/// The argument, not the field, chooses outputs and weightings. Null checks allow calls
		/// before the buffers exist, while the arrays stay in fields. Unsupported measurements fall
		/// back to AC broadband, A peak and A CPB weighting, set identically on slow and fast
		/// outputs.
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
