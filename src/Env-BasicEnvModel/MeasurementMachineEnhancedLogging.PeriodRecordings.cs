using System;
using PRIROLOR.Platform.Data;
using PRIROLOR.Platform.Utility;
using PRIROLOR.BasicEnv.Storage;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
	/// <summary>
	/// Enhanced logging CPB measurement machine: the report (period) recording.
	/// </summary>
	internal partial class MeasurementMachineEnhancedLogging : MeasurementMachineLoggingCPB, IMeasurementMachine
	{
		/// <summary>
		/// Creates a new report recording in the temporary project, with one signal group for each
		/// enhanced logging output that has Save set. It returns false if the report display buffer
		/// is missing or the storage layer returns null. If an exception is thrown, any half-opened
		/// recording is closed, openRecording is set back to null and the exception is rethrown.
		/// </summary>
		public bool CreatePeriodRecording(out IStorageOpenRecording openRecording)
		{
			IStorageRecording storageRecording = null;
			openRecording = null;

			if (this.reportLoggingDisplayBuffer == null)
			{
				return false;
			}

			// The report buffer's parameter lock is held while outputs are bound to the new
			// recording, so the buffer never updates an output whose SaveSignal is only half set.
			// The finally block releases it on every path, including the early false returns.
			this.reportLoggingDisplayBuffer.CriticalSectionUpdateParameters.Enter();
			try
			{
				try
				{
					int nrOfMeasurementOutputs = enhancedLoggingMeasurementOutputs.Length;

					IPersistentDataProject temporaryProject = this.model.TemporaryProject;
					IStorageFolder openStorageFolder = temporaryProject.StorageFolder;
					storageRecording = openStorageFolder.CreateRecording("PeriodLoggingData");

					if (storageRecording == null)
					{
						return false;
					}

					openRecording = storageRecording.CreateBegin();

					if (openRecording == null)
					{
						return false;
					}

					IParameter currentParameter = ((IModel)this.model).SetupParameters["LoggingPeriodTimespan-Report"];
					// One value per block, and the period comes from the report logging period
					// setup. StartTime is left at MinValue here, so it is not a real start time
					// yet.
					openRecording.BlockSize = 1;
					openRecording.PeriodTime = (long)BKTimeSpan.FromSeconds(currentParameter.ValueTimeSpan.TotalSeconds);
					openRecording.StartTime = DateTime.MinValue;

					for (int index = 0; index < nrOfMeasurementOutputs; index++)
					{
						MeasurementOutput currentMeasurementOutput = this.enhancedLoggingMeasurementOutputs[index];
						if (currentMeasurementOutput.Save == false)
						{
							continue;
						}

						IStorageSignalGroup storageSignalGroup = openRecording.CreateSignalGroup(currentMeasurementOutput.Parameter.Name);
						storageSignalGroup.DataType = currentMeasurementOutput.SaveDataType;

						// Vector outputs store Count values per sample. Scalars get an empty
						// dimension array.
						if (currentMeasurementOutput.IsVector == true)
						{
							storageSignalGroup.Dimensions = new int[] { currentMeasurementOutput.Count };
						}
						else
						{
							storageSignalGroup.Dimensions = new int[] { };
						}

						// Each output is bound to the recording before its save signal is created,
						// so the output's later writes go to this recording.
						currentMeasurementOutput.SetOpenRecording(openRecording);
						currentMeasurementOutput.SaveSignal = storageSignalGroup.CreateSignal(((BasicEnvUserObject)((UserObject)currentMeasurementOutput.Parameter.UserObject).SpecificUserObject).BaseLocalName);
					}
				}
				catch (Exception)
				{
					// Only a recording that actually opened is closed. The out parameter is
					// cleared so a caller never receives a closed handle.
					if (openRecording != null)
					{
						openRecording.Close();
					}
					openRecording = null;
					throw;
				}
			}
			finally
			{
				this.reportLoggingDisplayBuffer.CriticalSectionUpdateParameters.Leave();
			}

			return true;
		}

		/// <summary>
		/// Closes the report (period) recordings; a recording that cannot be closed any more (for
		/// example a full device) is released anyway.
		/// </summary>
		public void ClosePeriodRecordings()
		{
			if (reportLoggingDisplayBuffer != null)
			{
				reportLoggingDisplayBuffer.CriticalSectionUpdateParameters.Enter();
			}
			try
			{
				for (int i = 0; i < openReportLoggingRecording.Length; i++)
				{
					if (openReportLoggingRecording[i] != null)
					{
						try
						{
							openReportLoggingRecording[i].Close();
						}
						catch (System.IO.IOException)
						{
						}
						openReportLoggingRecording[i] = null;
					}
				}
			}
			finally
			{
				if (reportLoggingDisplayBuffer != null)
				{
					reportLoggingDisplayBuffer.CriticalSectionUpdateParameters.Leave();
				}
			}
		}
	}
}
