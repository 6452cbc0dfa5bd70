/*
 * Routes setup-parameter change events for a measurement machine to the frontend hardware
 * settings, the sound recording block and persistent calibration data. Most handlers cast the
 * sender to IParameter and switch on which part changed: a Value or Undefined change is pushed to
 * hardware or the block, then ActionsAfterChange and SetupParameterChanged run, while a
 * ValueDomain change only calls SetupParameterChanged. Hardware writes are guarded by
 * measurementsSupported and block writes by a null check on soundRecordingBlock. Per-channel
 * parameters are looked up by joining a base key with Model.ChannelName, so one handler serves
 * every channel. Transducer helpers end by refreshing the full-scale and max-input levels, which
 * therefore reflect the settings just applied.
 */
using System;

using PRIROLOR.BasicEnv.Hardware;
using PRIROLOR.Platform.Utility;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
	/// <summary> Abstract base class for all classes dealing with measurement machine </summary>
	public abstract partial class MeasurementMachineBase : IMeasurementMachine, IDisposable
	{
		#region Protected interface

		/// <summary>
		/// Apply transducer family to this measurement machine, 
		/// set input supply and sensitivity
		/// </summary>
		/// <param name="inputSignal">Hardware supplies input signal</param>
		/// <param name="channel">Interested channel</param>
		/// <param name="family">Transducer family</param>
		protected virtual void TransducerFamily(TInputSignal inputSignal,
									 TChannels channel,
									 FamilyEnum family)
		{
			// When the machine does not support measurements, nothing is sent to the frontend and
			// the full-scale outputs are not refreshed.
			if (measurementsSupported)
			{
				// The channel name is the suffix for every per-channel key below, so "Input" plus
				// the name selects this channel's input parameter.
				String ch = Model.ChannelName(channel);

				// The input is set before the family and the sensitivity, so the later calls work
				// on the input configuration chosen here.
				frontend.Settings.SetInput(channel, inputSignal,
					 (InputEnum)setupParameters["Input" + ch].Value);

				frontend.Settings.SetTransducerFamily(channel, family);

				// The stored sensitivity is applied again after the family change, and the derived
				// handler turns it into hardware settings for this channel.
				SensitivityAfterChangeHandlerDerived(((float)setupParameters["Sensitivity" + ch].ValueSingle), channel);
				// Runs last so the full-scale and max-input levels it reads reflect the new input,
				// family and sensitivity together.
				UpdateFullScale(channel);
			}

		}

		/// <summary>
		/// Apply transducer to this measurement machine
		/// set its ccld supply
		/// </summary>
		/// <param name="inputSignal">Hardware supplies input signal</param>
		/// <param name="channel">Interested channel</param>
		protected virtual void TransducerIsCCLDPowered(TInputSignal inputSignal,
											 TChannels channel)
		{
			// Unlike TransducerFamily, only the input is set here; the family and the sensitivity
			// are left as they are.
			if (measurementsSupported)
			{
				String ch = Model.ChannelName(channel);

				frontend.Settings.SetInput(channel, inputSignal,
					 (InputEnum)setupParameters["Input" + ch].Value);

				// Re-reads the levels, because a change of input supply can alter the full-scale
				// and max-input values the frontend reports.
				UpdateFullScale(channel);
			}
		}


		/// <summary>
		/// Update FullScale level output parameter
		/// </summary>
		/// <param name="channel">Valide channel</param>
		public virtual void UpdateFullScale(TChannels channel)
		{
			// Callable from outside the class; it does nothing when measurements are not
			// supported.
			if (measurementsSupported)
			{
				// A channel the model does not count as in use keeps its old output values.
				if (model.ValidChannelUsed(channel) == false)
					return;

				String ch = Model.ChannelName(channel);
				// The output parameters only mirror values computed by the frontend settings;
				// nothing is calculated here.
				outputParameters["FullScaleLevel" + ch].SetValue(frontend.Settings.GetFullScaleLevel(channel));
				outputParameters["MaxInputLevel" + ch].SetValue(frontend.Settings.GetMaxInputLevel(channel));
				// MaxInputLevel is written to both the output and the setup parameter, so the two
				// stay equal after each refresh.
				setupParameters["MaxInputLevel" + ch].Value = frontend.Settings.GetMaxInputLevel(channel);
			}

		}

		#endregion

		#region Protected methods

		#region Setup Parameter Change Handlers

		/// <summary>Handles the after change event of all microphone parameter</summary>
		protected virtual void MicrophonePartAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
		{
			// A sender that is not an IParameter is ignored without any side effect.
			IParameter parameter = sender as IParameter;
			if (null == parameter) return;

			// The channel is parsed from the parameter name, so the name must carry a channel
			// suffix that Model.GetChannel recognises.
			TChannels channel = Model.GetChannel(parameter.Name);

			switch (eventArgs.Part)
			{
				case ParameterChange.Value:
				case ParameterChange.Undefined:
					// For an unused channel the shared follow-up actions still run, but icons, the
					// changed flag and the full-scale display are not touched.
					if (false == model.ValidChannelUsed(channel))
					{
						ActionsAfterChange();
						return;
					}

					bool undefined = parameter.Undefined;
					// An undefined value on a used channel returns before ActionsAfterChange, so
					// nothing at all happens for it.
					if (undefined) return;

					SetGuiTransducerIcons();

					ActionsAfterChange();
					// Passes false where the sound recording handlers pass true; this group of
					// handlers uses the false variant for every change it reports.
					SetupParameterChanged(false);

					SetGuiFullScale();
					break;

				case ParameterChange.ValueDomain:
					SetupParameterChanged(false);
					break;
			}
		}


		/// <summary>Handles the before change event of TransducerId</summary> 
		protected virtual void TransducerIdBeforeChangeHandler(object sender, ParameterBeforeChangeEventArgs eventArgs)
		{
			IParameter parameter = sender as IParameter;
			if (null == parameter) return;

			ParameterChange part = eventArgs.Part;
		}

		/// <summary>Handles the after change event of TransducerId</summary>
		protected virtual void TransducerIdAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
		{
			IParameter parameter = sender as IParameter;
			if (null == parameter) return;

			ParameterChange part = eventArgs.Part;
			if (part == ParameterChange.Value)
			{
				// Only a Value change reaches the overridable hook; Undefined and ValueDomain
				// changes of TransducerId are dropped here.
				TransducerIdAfterChangeHandlerDerived(sender, eventArgs);
			}
		}


		/// <summary> Handles the after change event of TransducerId </summary>
		protected virtual void TransducerIdAfterChangeHandlerDerived(object sender, ParameterEventArgs eventArgs)
		{
		}

		/// <summary> Handles the change of the windscreen parameter </summary>
		/// <param name="microphoneType">Indentification of the microphone type</param>
		/// <param name="channel">Number of the channel</param>
		protected virtual void WindScreenListAdjuster(MicrophoneType microphoneType, TChannels channel)
		{
			// Rebuilds the windscreen-correction drop-down of one channel so that it offers only
			// the entries stored for the given microphone type.
			String ch = Model.ChannelName(channel);

			IParameter p = setupParameters["WindScreenCorrection" + ch];
			IParameter q = null;

			// remove all entries of drop down list
			int count = p.List.Count;
			ValueDomainListRecord z = null;

			// Removes the first element count times, which empties a list of count entries without
			// indexing past the shrinking end.
			for (int k = 1; k <= count; k++)
			{
				z = p.List[0];			// element 0  always exists if there is at least 1 element in the list.
				p.List.Remove(z);
			}

			// Each type-specific parameter acts as a template: its first one, two or three list
			// entries are copied into the generic list. 4189 and 4190 give three, 4191, 4193,
			// 4950, 4197, 4181 and 4939 give two, and the rest give one.
			switch (microphoneType)
			{
				case MicrophoneType.Unknown:
					// The Unknown case copies one entry from its template and then assigns each
					// generic parameter its own current value instead of a type-specific one.
					q = setupParameters["WindScreenCorrectionUnknown" + ch];

					z = q.List[0];
					p.List.Add(z);

					setupParameters["WindScreenAutoDetect" + ch].Value = setupParameters["WindScreenAutoDetect" + ch].Value;
					setupParameters["WindScreenCorrection" + ch].Value = setupParameters["WindScreenCorrection" + ch].Value;
					break;
				case MicrophoneType.M4189:
					q = setupParameters["WindScreenCorrection4189" + ch];

					z = q.List[0];
					p.List.Add(z);

					z = q.List[1];
					p.List.Add(z);

					z = q.List[2];
					p.List.Add(z);

					// The generic auto-detect and correction values are taken from the
					// type-specific parameters, so the choice stored per microphone type comes
					// back when that type is selected again.
					setupParameters["WindScreenAutoDetect" + ch].Value = setupParameters["WindScreenAutoDetect4189" + ch].Value;
					setupParameters["WindScreenCorrection" + ch].Value = setupParameters["WindScreenCorrection4189" + ch].Value;
					break;
				case MicrophoneType.M4190:
					q = setupParameters["WindScreenCorrection4190" + ch];

					z = q.List[0];
					p.List.Add(z);

					z = q.List[1];
					p.List.Add(z);

					z = q.List[2];
					p.List.Add(z);

					setupParameters["WindScreenAutoDetect" + ch].Value = setupParameters["WindScreenAutoDetect4190" + ch].Value;
					setupParameters["WindScreenCorrection" + ch].Value = setupParameters["WindScreenCorrection4190" + ch].Value;
					break;
				case MicrophoneType.M4191:
					q = setupParameters["WindScreenCorrection4191" + ch];

					z = q.List[0];
					p.List.Add(z);

					z = q.List[1];
					p.List.Add(z);

					setupParameters["WindScreenAutoDetect" + ch].Value = setupParameters["WindScreenAutoDetect4191" + ch].Value;
					setupParameters["WindScreenCorrection" + ch].Value = setupParameters["WindScreenCorrection4191" + ch].Value;
					break;
				case MicrophoneType.M4193:
					q = setupParameters["WindScreenCorrection4193" + ch];

					z = q.List[0];
					p.List.Add(z);

					z = q.List[1];
					p.List.Add(z);

					setupParameters["WindScreenAutoDetect" + ch].Value = setupParameters["WindScreenAutoDetect4193" + ch].Value;
					setupParameters["WindScreenCorrection" + ch].Value = setupParameters["WindScreenCorrection4193" + ch].Value;
					break;
				case MicrophoneType.M49520:
					q = setupParameters["WindScreenCorrection49520" + ch];

					z = q.List[0];
					p.List.Add(z);

					setupParameters["WindScreenAutoDetect" + ch].Value = setupParameters["WindScreenAutoDetect49520" + ch].Value;
					setupParameters["WindScreenCorrection" + ch].Value = setupParameters["WindScreenCorrection49520" + ch].Value;
					break;
				case MicrophoneType.M495290:
					q = setupParameters["WindScreenCorrection495290" + ch];

					z = q.List[0];
					p.List.Add(z);

					setupParameters["WindScreenAutoDetect" + ch].Value = setupParameters["WindScreenAutoDetect495290" + ch].Value;
					setupParameters["WindScreenCorrection" + ch].Value = setupParameters["WindScreenCorrection495290" + ch].Value;
					break;
				case MicrophoneType.M4184A0:
					q = setupParameters["WindScreenCorrection4184A0" + ch];

					z = q.List[0];
					p.List.Add(z);

					setupParameters["WindScreenAutoDetect" + ch].Value = setupParameters["WindScreenAutoDetect4184A0" + ch].Value;
					setupParameters["WindScreenCorrection" + ch].Value = setupParameters["WindScreenCorrection4184A0" + ch].Value;
					break;
				case MicrophoneType.M4184A90:
					q = setupParameters["WindScreenCorrection4184A90" + ch];

					z = q.List[0];
					p.List.Add(z);

					setupParameters["WindScreenAutoDetect" + ch].Value = setupParameters["WindScreenAutoDetect4184A90" + ch].Value;
					setupParameters["WindScreenCorrection" + ch].Value = setupParameters["WindScreenCorrection4184A90" + ch].Value;
					break;
				case MicrophoneType.M4950:
					q = setupParameters["WindScreenCorrection4950" + ch];

					z = q.List[0];
					p.List.Add(z);

					z = q.List[1];
					p.List.Add(z);

					setupParameters["WindScreenAutoDetect" + ch].Value = setupParameters["WindScreenAutoDetect4950" + ch].Value;
					setupParameters["WindScreenCorrection" + ch].Value = setupParameters["WindScreenCorrection4950" + ch].Value;
					break;
				case MicrophoneType.M4197:
					q = setupParameters["WindScreenCorrection4197" + ch];

					z = q.List[0];
					p.List.Add(z);

					z = q.List[1];
					p.List.Add(z);

					setupParameters["WindScreenAutoDetect" + ch].Value = setupParameters["WindScreenAutoDetect4197" + ch].Value;
					setupParameters["WindScreenCorrection" + ch].Value = setupParameters["WindScreenCorrection4197" + ch].Value;
					break;
				case MicrophoneType.M4181:
					q = setupParameters["WindScreenCorrection4181" + ch];

					z = q.List[0];
					p.List.Add(z);

					z = q.List[1];
					p.List.Add(z);

					setupParameters["WindScreenAutoDetect" + ch].Value = setupParameters["WindScreenAutoDetect4181" + ch].Value;
					setupParameters["WindScreenCorrection" + ch].Value = setupParameters["WindScreenCorrection4181" + ch].Value;
					break;
				case MicrophoneType.M4939:
					q = setupParameters["WindScreenCorrection4939" + ch];

					z = q.List[0];
					p.List.Add(z);

					z = q.List[1];
					p.List.Add(z);

					setupParameters["WindScreenAutoDetect" + ch].Value = setupParameters["WindScreenAutoDetect4939" + ch].Value;
					setupParameters["WindScreenCorrection" + ch].Value = setupParameters["WindScreenCorrection4939" + ch].Value;
					// A microphone type with no case here leaves the generic list empty and both
					// generic values unchanged.
					break;
			}
		}

		#endregion

		#region Sound recording Parameter Change Handlers

		/// <summary> 
		/// Handles the after change event of the sound recording parameters
		/// </summary>
		protected virtual void SoundRecordingAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
		{
		}


		/// <summary>
		/// Handles the after change event of soundRecordingSampleFrequency
		/// </summary>
		protected virtual void SoundRecordingSampleFrequencyAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
		{
			// This handler and the other sound recording handlers below pass true to
			// SetupParameterChanged, unlike the microphone handlers.
			IParameter parameter = sender as IParameter;
			if (null == parameter) return;

			switch (eventArgs.Part)
			{
				case ParameterChange.Value:
				case ParameterChange.Undefined:
					if (measurementsSupported)
					{
						// The parameter value is cast straight to the frontend enum, so the
						// parameter's list values must match SoundSampleFrequency.
						frontend.Settings.SoundSampleFreq = (SoundSampleFrequency)parameter.Value;
					}

					ActionsAfterChange();
					SetupParameterChanged(true);
					break;
				case ParameterChange.ValueDomain:
					SetupParameterChanged(true);
					break;
			}
		}


		/// <summary>
		/// Handles the after change event of MaxPeakRecordingLevel parameters
		/// </summary>
		protected virtual void MaxPeakRecordingLevelAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
		{
			IParameter parameter = sender as IParameter;
			if (null == parameter) return;

			// The channel is taken from the suffix of the changed parameter's name.
			TChannels channel = Model.ChannelNumber(parameter.Name);

			switch (eventArgs.Part)
			{
				case ParameterChange.Value:
				case ParameterChange.Undefined:
					if (measurementsSupported)
					{
						// Looks for the list position whose value equals the parameter's double
						// value; that position, not the level in dB, is sent to the frontend as a
						// MaxRecordingLevel.
						IParameter MaxPeakRecordingLevel = setupParameters["MaxPeakRecordingLevel" + Model.ChannelName(channel)];
						int i = 0;
						for (; i < MaxPeakRecordingLevel.List.Count; i++)
						{
							// Example: with list values 0, 10 and 20 and a parameter value of 10,
							// the loop stops at i = 1. With no match, i ends equal to the list
							// count.
							if ((double)MaxPeakRecordingLevel.List[i].Value == parameter.ValueDouble)
								break;
						}

						// Only one channel reaches the frontend for each recording-channel
						// setting: with Channel1 only a change on Ch1 is applied, with
						// BothChannels only a change on Ch2, and any other setting applies
						// nothing.
						switch ((ChannelUsed)setupParameters["SoundRecordingChannel"].Value)
						{
							case ChannelUsed.Channel1:
								if (channel == TChannels.Ch1)
								{
									frontend.Settings.SetMaxRecordingLevel(channel, (MaxRecordingLevel)i);
								}
								break;

							case ChannelUsed.BothChannels:
								if (channel == TChannels.Ch2)
								{
									frontend.Settings.SetMaxRecordingLevel(channel, (MaxRecordingLevel)i);
								}
								break;
						}
					}

					// ActionsAfterChange and the changed flag run even when the frontend write was
					// skipped above.
					ActionsAfterChange();
					SetupParameterChanged(true);
					break;
				case ParameterChange.ValueDomain:
					SetupParameterChanged(true);
					break;
			}
		}


		/// <summary> Handles the after change event of AutomaticGainControl parameter </summary>
		protected virtual void AutomaticGainControlAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
		{
			IParameter parameter = sender as IParameter;
			if (null == parameter) return;

			switch (eventArgs.Part)
			{
				case ParameterChange.Value:
				case ParameterChange.Undefined:
					// The gain query is raised only on a real Value change where
					// automaticGainControlBefore is false and the new value is true; an Undefined
					// change never raises it.
					if (eventArgs.Part == ParameterChange.Value)
					{
						if (automaticGainControlBefore == false &&
							parameter.ValueBoolean == true)
						{
							model.SetupParameters["SoundAutomaticGainQuery"].ValueBoolean = true;
						}
					}

					if (measurementsSupported)
					{
						if ((AutomaticGainControlType)parameter.Value == AutomaticGainControlType.On)
						{
							// Init is forced true while the dependent settings change and then set
							// back to its earlier value, whether that was true or false.
							bool init = this.Init;
							this.Init = true;

							// Automatic Gain Control
							frontend.Settings.SoundRecordingAGC = true;

							// 16 bits per sample
							model.SetupParameters["SoundBitsPerSample"].Value = SoundBitsPerSample.Bits16;

							// Disable PRIROLOR chunk
							soundRecordingBlock.EnableBKChunk = false;
							// Update runs after the chunk flag changes so the enable state of
							// dependent parameters follows the new AGC state.
							soundRecordingParamEnableDisable.Update();

							this.Init = init;
						}
						else
						{
							// Turning AGC off re-enables the chunk but leaves bits per sample at
							// whatever value it has.
							frontend.Settings.SoundRecordingAGC = false;

							// Enable PRIROLOR chunk
							soundRecordingBlock.EnableBKChunk = true;
							soundRecordingParamEnableDisable.Update();
						}
					}

					ActionsAfterChange();
					SetupParameterChanged(true);
					break;
				case ParameterChange.ValueDomain:
					SetupParameterChanged(true);
					break;
			}
		}


		/// <summary>
		/// Handles the after change event of Bits per sample parameter
		/// </summary>
		protected virtual void SoundBitsPerSampleAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
		{
			IParameter parameter = sender as IParameter;
			if (null == parameter) return;

			switch (eventArgs.Part)
			{
				case ParameterChange.Value:
				case ParameterChange.Undefined:
					// Requires both measurement support and an existing recording block; otherwise
					// only the shared follow-up calls run.
					if (measurementsSupported && soundRecordingBlock != null)
					{
						frontend.Settings.SoundBitsPerSample = (SoundBitsPerSample)parameter.Value;
						// The check reads back the frontend value just assigned, so it matches the
						// new parameter value.
						if (frontend.Settings.SoundBitsPerSample == SoundBitsPerSample.Bits24)
						{
							// When bits per sample is 8 and SoundRecordingMaxPeakLevel is more than 0dBPeak
							// return to the default value (0dBPeak)
							TChannels soundRecordingChannel = (TChannels)model.SetupParameters["SoundRecordingChannel"].Value;
							IParameter MaxPeakRecordingLevel = model.SetupParameters["MaxPeakRecordingLevel" + Model.ChannelName(soundRecordingChannel)];
							// Resets that level to the first entry of its list, which is the
							// default named in the comment above.
							MaxPeakRecordingLevel.Value = MaxPeakRecordingLevel.List[0].Value;
						}

						soundRecordingParamEnableDisable.Update();
					}

					ActionsAfterChange();
					SetupParameterChanged(true);
					break;
				case ParameterChange.ValueDomain:
					SetupParameterChanged(true);
					break;
			}
		}


		/// <summary>
		/// Handles the after change event of SoundRecordingChannel parameter
		/// </summary>
		protected virtual void SoundRecordingChannelAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
		{
			IParameter parameter = sender as IParameter;
			if (null == parameter) return;


			switch (eventArgs.Part)
			{
				case ParameterChange.Value:
				case ParameterChange.Undefined:
					if (measurementsSupported && soundRecordingBlock != null)
					{
						// Uses the bits-per-sample setting already in the frontend, so a channel
						// switch while 24 bits are selected resets the newly chosen channel's max
						// peak level.
						if (frontend.Settings.SoundBitsPerSample == SoundBitsPerSample.Bits24)
						{
							// When bits per sample is 8 and SoundRecordingMaxPeakLevel is more than 0dBPeak
							// return to the default value (0dBPeak)
							TChannels soundRecordingChannel = (TChannels)parameter.Value;
							IParameter MaxPeakRecordingLevel = model.SetupParameters["MaxPeakRecordingLevel" + Model.ChannelName(soundRecordingChannel)];
							MaxPeakRecordingLevel.Value = MaxPeakRecordingLevel.List[0].Value;
						}
						soundRecordingParamEnableDisable.Update();
					}
					ActionsAfterChange();
					SetupParameterChanged(true);
					break;
				case ParameterChange.ValueDomain:
					SetupParameterChanged(true);
					break;
			}
		}


		/// <summary>
		/// Handles the after change event of SoundRecordingFrequencyWeighting parameter
		/// </summary>
		protected virtual void SoundRecordingFrequencyWeightingAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
		{
			IParameter parameter = sender as IParameter;
			if (null == parameter) return;


			switch (eventArgs.Part)
			{
				case ParameterChange.Value:
				case ParameterChange.Undefined:
					if (measurementsSupported)
					{
						// Every weighting value is passed to the frontend unchanged, C included.
						if ((FreqWeight)parameter.Value == FreqWeight.C)
							frontend.Settings.SoundRecordingFreqWeight = FreqWeight.C;
						else
							frontend.Settings.SoundRecordingFreqWeight = (FreqWeight)parameter.Value;
					}
					ActionsAfterChange();
					SetupParameterChanged(true);
					break;
				case ParameterChange.ValueDomain:
					SetupParameterChanged(true);
					break;
			}
		}

		/// <summary>
		/// Handles the after change event of MaxInputLevel
		/// </summary>
		protected virtual void MaxInputLevelAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
		{
			IParameter parameter = sender as IParameter;
			if (null == parameter) return;

			TChannels channel = Model.ChannelNumber(parameter.Name);

			switch (eventArgs.Part)
			{
				case ParameterChange.Value:
				case ParameterChange.Undefined:
					// The current value becomes the parameter's default as well, so a later return
					// to defaults keeps this max input level.
					parameter.DefaultValue = parameter.Value;

					// Regenerates this channel's max peak recording level list from the new max
					// input level; the level argument passed is -1 cast to MaxRecordingLevel.
					NewValueListMaxPeakRecordingLevel((double)parameter.Value, unchecked((MaxRecordingLevel)(-1)), channel);

					// This handler neither calls ActionsAfterChange nor marks the setup changed,
					// and ValueDomain changes are ignored.
					break;

				case ParameterChange.ValueDomain:
					break;
			}
		}

		/// <summary>
		/// Handles the after change event of SoundRecordingPreRecordingTime
		/// </summary>
		protected virtual void SoundRecordingPreRecordingTimeAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
		{
			IParameter parameter = sender as IParameter;
			if (null == parameter) return;

			switch (eventArgs.Part)
			{
				case ParameterChange.Value:
				case ParameterChange.Undefined:
					// A TimeSpan has 10,000,000 ticks per second, so integer division gives whole
					// seconds: 2.5 s is 25,000,000 ticks and yields 2.
					long ticks = ((TimeSpan)parameter.Value).Ticks / (long)(1E+7);

					// With no recording block the value is not stored anywhere, but the follow-up
					// calls still run.
					if (soundRecordingBlock != null)
					{
						soundRecordingBlock.PreRecordingSeconds = (int)(ticks);
					}

					ActionsAfterChange();
					SetupParameterChanged(true);
					break;
				case ParameterChange.ValueDomain:
					SetupParameterChanged(true);
					break;
			}
		}

		/// <summary>
		/// Handles the after change event of SoundRecordingPostRecordingTime
		/// </summary>
		protected virtual void SoundRecordingPostRecordingTimeAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
		{
			IParameter parameter = sender as IParameter;
			if (null == parameter) return;

			switch (eventArgs.Part)
			{
				case ParameterChange.Value:
				case ParameterChange.Undefined:
					if (soundRecordingBlock != null)
					{
						// TotalSeconds cast to int also truncates the fraction, so 2.5 s becomes
						// 2, matching the tick division used for the pre-recording time.
						soundRecordingBlock.PostRecordingSeconds = (int)parameter.ValueTimeSpan.TotalSeconds;
					}
					ActionsAfterChange();
					SetupParameterChanged(true);
					break;
				case ParameterChange.ValueDomain:
					SetupParameterChanged(true);
					break;
			}
		}

		/// <summary>
		/// Handles the after change event of SoundRecordingMinimumRecordingTime
		/// </summary>
		protected virtual void SoundRecordingMinimumRecordingTimeAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
		{
			IParameter parameter = sender as IParameter;
			if (null == parameter) return;

			switch (eventArgs.Part)
			{
				case ParameterChange.Value:
				case ParameterChange.Undefined:
					if (soundRecordingBlock != null)
					{
						// The minimum is written only while LimitedRecordingTime is defined and
						// On; otherwise the block keeps its previous minimum until limiting is
						// turned on.
						bool bLimitedRecordingTimeUndefined = setupParameters["LimitedRecordingTime"].Undefined;
						if (bLimitedRecordingTimeUndefined == false &&
							(LimitedRecordingTimeType)setupParameters["LimitedRecordingTime"].Value == LimitedRecordingTimeType.On)
						{
							// Whole seconds only: the fractional part of the TimeSpan is dropped.
							soundRecordingBlock.MinimumRecordingSeconds = (int)(parameter.ValueTimeSpan.TotalSeconds);
						}
					}
					ActionsAfterChange();
					SetupParameterChanged(true);
					break;
				case ParameterChange.ValueDomain:
					SetupParameterChanged(true);
					break;
			}
		}

		/// <summary>
		/// Handles the after change event of SoundRecordingMaximumRecordingTime
		/// </summary>
		protected virtual void SoundRecordingMaximumRecordingTimeAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
		{
			IParameter parameter = sender as IParameter;
			if (null == parameter) return;

			switch (eventArgs.Part)
			{
				case ParameterChange.Value:
				case ParameterChange.Undefined:
					if (soundRecordingBlock != null)
					{
						// Same guard as the minimum: with limiting off or undefined, the block's
						// maximum stays as it was.
						bool bLimitedRecordingTimeUndefined = setupParameters["LimitedRecordingTime"].Undefined;
						if (bLimitedRecordingTimeUndefined == false &&
							(LimitedRecordingTimeType)setupParameters["LimitedRecordingTime"].Value == LimitedRecordingTimeType.On)
						{
							soundRecordingBlock.MaximumRecordingSeconds = (int)(parameter.ValueTimeSpan.TotalSeconds);
						}
					}
					ActionsAfterChange();
					SetupParameterChanged(true);
					break;
				case ParameterChange.ValueDomain:
					SetupParameterChanged(true);
					break;
			}
		}

		/// <summary>
		/// Handles the after change event of LimitedRecordingTime
		/// </summary>
		protected virtual void SoundRecordingLimitedRecordingTimeAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
		{
			IParameter parameter = sender as IParameter;
			if (null == parameter) return;

			switch (eventArgs.Part)
			{
				case ParameterChange.Value:
				case ParameterChange.Undefined:
					// Off clears both limits to 0 in the block; any other value loads both limits
					// from their setup parameters.
					if ((LimitedRecordingTimeType)parameter.Value == LimitedRecordingTimeType.Off)
					{
						if (soundRecordingBlock != null)
						{
							soundRecordingBlock.MinimumRecordingSeconds = 0;
							soundRecordingBlock.MaximumRecordingSeconds = 0;
							if (measurementsSupported)
							{
								// The enable state of dependent parameters is refreshed only when
								// measurements are supported, after the limits change.
								soundRecordingParamEnableDisable.Update();
							}
						}
					}
					else
					{
						// Minimum recording time
						if (soundRecordingBlock != null)
						{
							// Reads from the keys MinimumRecordingTime and MaximumRecordingTime
							// and converts ticks to whole seconds, so turning limiting on restores
							// the stored limits.
							soundRecordingBlock.MinimumRecordingSeconds = (int)(setupParameters["MinimumRecordingTime"].ValueTimeSpan.Ticks / (long)(1E+7));
							soundRecordingBlock.MaximumRecordingSeconds = (int)(setupParameters["MaximumRecordingTime"].ValueTimeSpan.Ticks / (long)(1E+7));
							if (measurementsSupported)
							{
								soundRecordingParamEnableDisable.Update();
							}
						}
					}
					ActionsAfterChange();
					SetupParameterChanged(true);
					break;
				case ParameterChange.ValueDomain:
					SetupParameterChanged(true);
					break;
			}
		}

		/// <summary>
		/// Handles the after change event of TriggerInputType
		/// </summary>
		protected virtual void TriggerInputTypeAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
		{
			IParameter parameter = sender as IParameter;
			if (null == parameter) return;

			switch (eventArgs.Part)
			{
				case ParameterChange.Value:
				case ParameterChange.Undefined:
					// The selected source is stored even when measurements are not supported, so
					// it is known to later code.
					triggerInputSource = (TriggerInputType)parameter.Value;

					if (measurementsSupported)
					{
						// Each of the three listed input types starts the trigger input; any other
						// type leaves it in its current state.
						switch (triggerInputSource)
						{
							case TriggerInputType.VoltageLevel:
								StartStopTriggerInput(true);
								break;
							case TriggerInputType.VoltageAt:
								StartStopTriggerInput(true);
								break;
							case TriggerInputType.ZH0666:
								StartStopTriggerInput(true);
								break;
						}
					}

					ActionsAfterChange();
					SetupParameterChanged(true);
					break;
				case ParameterChange.ValueDomain:
					SetupParameterChanged(true);
					break;
			}
		}

		/// <summary>
		/// Handles the after change event of SetupLockedMode parameter.
		/// </summary>
		protected virtual void SetupLockedModeAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
		{
			IParameter parameter = sender as IParameter;
			if (null == parameter) return;

			switch (eventArgs.Part)
			{
				// Only Value changes matter; Undefined and ValueDomain changes of the lock mode
				// are ignored.
				case ParameterChange.Value:
					// Changes made while a template or project is loading are neither saved nor
					// flagged.
					if (!(this.model.IsLoadingTemplateOrProject))
					{
						if (this.model.CurrentProject == null)
						{
							// With no project open the lock state is saved into the template;
							// IgnoreSetupLocked is raised only for the duration of the save
							// command and then cleared.
							templateModel.IgnoreSetupLocked = true;
							this.model.Commands["SaveTemplate"].Execute();
							templateModel.IgnoreSetupLocked = false;
						}
						else
						{
							// With a project open it is only marked dirty, leaving saving to the
							// project.
							this.model.SystemParameters["ProjectDirty"].SetValue(true);
						}
					}
					break;
			}
		}

		/// <summary>
		/// Has no IParameter check, because it reads only the changed part and never the sender.
		/// </summary>
		protected void SaveNonCritical_AfterChange(object sender, ParameterEventArgs e)
		{
			switch (e.Part)
			{
				case ParameterChange.Value:
				case ParameterChange.Undefined:
					// Value and Undefined changes are reported as non-critical; ValueDomain
					// changes are ignored.
					SetupParameterNotCriticalChanged(true);
					break;
			}
		}

		/// <summary>
		/// Handles the after change event of AutomaticCalibrationReminder parameter.
		/// </summary>
		protected virtual void AutomaticCalibrationReminderAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
		{
			IParameter parameter = sender as IParameter;
			if (null == parameter) return;

			switch (eventArgs.Part)
			{
				case ParameterChange.Value:
				case ParameterChange.Undefined:
					// Persistent data is written only on a real Value change, while the enable
					// states below are updated for both parts.
					if (eventArgs.Part != ParameterChange.Undefined)
					{
						// Back up the setting for next time
						this.model.PersistentData.TransducerDatabase.CalibrationSetup.AutomaticCalibrationReminder = (AutomaticCalibrationReminder)parameter.Value;
						// The accredited reminder is switched on whatever value was chosen for the
						// automatic reminder.
						this.model.PersistentData.TransducerDatabase.CalibrationSetup.AccreditedReminder = AutomaticCalibrationReminder.On;
						// The accredited reminder date is two months before NextCalibration; for
						// example, a next calibration in month 12 gives a reminder in month 10.
						this.model.PersistentData.TransducerDatabase.CalibrationSetup.NextAccreditedCalibrationDateTime = this.model.PersistentData.TransducerDatabase.CalibrationSetup.NextCalibration.AddMonths(-2);
					}

					bool isEnabled = false;
					// The three calibration outputs are enabled only when the reminder is On and
					// disabled for any other value.
					if ((AutomaticCalibrationReminder)parameter.Value == AutomaticCalibrationReminder.On)
						isEnabled = true;

					// All output parameters related with CalibrationReminder
					outputParameters["CalibrationInterval"].Enabled = isEnabled;
					outputParameters["NextCalibration"].Enabled = isEnabled;
					outputParameters["LastCalibration"].Enabled = isEnabled;

					break;
			}
		}

		/// <summary>
		/// Handles the after change event of CalibrationInterval parameter.
		/// - Save the revised CalibrationInterval and next calibration date time
		/// </summary> 
		protected virtual void CalibrationIntervalAfterChangeHandler(object sender, ParameterEventArgs eventArgs)
		{
			IParameter parameter = sender as IParameter;
			if (null == parameter) return;

			switch (eventArgs.Part)
			{
				case ParameterChange.Value:
					// Back up the setting for next time
					this.model.PersistentData.TransducerDatabase.CalibrationSetup.CalibrationInterval = (CalibrationInterval)parameter.Value;

					// Update the next calibration date time
					System.DateTime dt = outputParameters["LastCalibration"].ValueDateTime;
					// A 12-month interval adds 12 months to LastCalibration, and every other
					// interval adds 24; for example, with 12 months the accredited reminder falls
					// 10 months after the last calibration.
					if ((CalibrationInterval)parameter.Value== CalibrationInterval.Months12)
					{
						dt = dt.AddMonths(12);
					}
					else
					{
						dt = dt.AddMonths(24);
					}
					// Only the NextCalibration output is updated; the stored
					// CalibrationSetup.NextCalibration is not written here.
					outputParameters["NextCalibration"].Value = dt;

					this.model.PersistentData.TransducerDatabase.CalibrationSetup.AccreditedReminder = AutomaticCalibrationReminder.On;
					// As in the reminder handler, the accredited reminder date lies two months
					// before the new next calibration date.
					this.model.PersistentData.TransducerDatabase.CalibrationSetup.NextAccreditedCalibrationDateTime = dt.AddMonths(-2);

					break;
			}
		}

		#endregion

		#endregion
	}
}
