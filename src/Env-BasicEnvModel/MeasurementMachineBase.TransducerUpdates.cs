/*
 * Keeps the per-channel setup parameters and the sound-recording block in step with the attached
 * transducer and the current recording settings. UpdateWindScreenParameters reads the transducer
 * kind and, for microphones, the microphone type. It calls WindScreenListAdjuster, then sets the
 * Enabled flag, and sometimes the Value, of the SoundField, WindScreenAutoDetect and
 * WindScreenCorrection parameters, each keyed by parameter name plus channel name. TransducerName
 * passes a name to the recording block only for a single matching channel, and
 * SoundRecordingOnImageCapture starts an image-event recording with a time limit taken from the
 * setup. These methods share the setupParameters, model and soundRecordingBlock fields of the
 * partial class.
 */
using System;
using System.Collections;

using PRIROLOR;
using PRIROLOR.BasicEnv;
using PRIROLOR.BasicEnv.Application;
using PRIROLOR.BasicEnv.Hardware;
using PRIROLOR.BasicEnv.DebugTraces;
using PRIROLOR.Platform.Utility;
using PRIROLOR.Platform.Utility.Win32;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    public abstract partial class MeasurementMachineBase : IMeasurementMachine, IDisposable
    {
        #region Methods

        #region Protected methods
        /// <summary>
        /// Sets which windscreen and sound-field controls a channel offers, based on what is
        /// attached. The accelerometer flag is checked first, so it wins if both flags are true.
        /// The transducer is cast to PersistentDataMicrophoneTransducer only on the microphone
        /// path, so a transducer of another type there throws InvalidCastException. With neither
        /// flag set, or a microphone type not listed in the switch, no parameter is touched and
        /// WindScreenListAdjuster is not called.
        /// </summary>
        private void UpdateWindScreenParameters(IPersistentDataTransducer transducer, bool isMicrophone, bool isAccelerometer, TChannels channel)
        {

            // The channel name is appended to each parameter key, so every lookup below reaches
            // the parameter of this channel only; for example "SoundField" plus the name of Ch1.
            String channelName = Model.ChannelName(channel);
            if (isAccelerometer)
            {
                // An accelerometer gets no sound-field or windscreen options: both windscreen
                // values are forced to Off and NoCorrection before being locked, so no stale
                // correction stays active while the controls are disabled.
                setupParameters["SoundField" + channelName].Enabled = false;
                setupParameters["WindScreenAutoDetect" + channelName].Value = WindScreenAutoDetect.Off;
                setupParameters["WindScreenAutoDetect" + channelName].Enabled = false;
                setupParameters["WindScreenCorrection" + channelName].Value = WindScreenCorrection.NoCorrection;
                setupParameters["WindScreenCorrection" + channelName].Enabled = false;
            }
            else if (isMicrophone)
            {
                MicrophoneType type = ((PersistentDataMicrophoneTransducer)transducer).MicrophoneType;
                switch (type)
                {
                    // An unknown microphone is handled like an accelerometer, except that the
                    // windscreen list is adjusted first for the type.
                    case MicrophoneType.Unknown:

                        WindScreenListAdjuster(type, channel);
                        setupParameters["SoundField" + channelName].Enabled = false;
                        setupParameters["WindScreenAutoDetect" + channelName].Value = WindScreenAutoDetect.Off;
                        setupParameters["WindScreenAutoDetect" + channelName].Enabled = false;
                        setupParameters["WindScreenCorrection" + channelName].Value = WindScreenCorrection.NoCorrection;
                        setupParameters["WindScreenCorrection" + channelName].Enabled = false;
                        break;

                    // On the top socket, auto-detect can be toggled, and manual correction is
                    // enabled only while auto-detect is not On, so the two never both drive the
                    // correction. On any other input, auto-detect is locked and correction is
                    // manual. The auto-detect value itself is left as it was.
                    case MicrophoneType.M4189:

                        WindScreenListAdjuster(type, channel);
                        setupParameters["SoundField" + channelName].Enabled = true;
                        if (((InputEnum)setupParameters["Input" + channelName].Value) == InputEnum.TopSocket)
                        {
                            setupParameters["WindScreenAutoDetect" + channelName].Enabled = true;
                            if (((WindScreenAutoDetect)setupParameters["WindScreenAutoDetect" + channelName].Value) == WindScreenAutoDetect.On)
                            {
                                setupParameters["WindScreenCorrection" + channelName].Enabled = false;
                            }
                            else
                            {
                                setupParameters["WindScreenCorrection" + channelName].Enabled = true;
                            }
                        }
                        else
                        {
                            setupParameters["SoundField" + channelName].Enabled = true;
                            setupParameters["WindScreenAutoDetect" + channelName].Enabled = false;
                            setupParameters["WindScreenCorrection" + channelName].Enabled = true;
                        }
                        break;



                    // Same rules as the case above; a change to one of these two cases usually
                    // needs the same change in the other.
                    case MicrophoneType.M4190:

                        WindScreenListAdjuster(type, channel);
                        setupParameters["SoundField" + channelName].Enabled = true;
                        if (((InputEnum)setupParameters["Input" + channelName].Value) == InputEnum.TopSocket)
                        {
                            setupParameters["WindScreenAutoDetect" + channelName].Enabled = true;
                            if (((WindScreenAutoDetect)setupParameters["WindScreenAutoDetect" + channelName].Value) == WindScreenAutoDetect.On)
                            {
                                setupParameters["WindScreenCorrection" + channelName].Enabled = false;
                            }
                            else
                            {
                                setupParameters["WindScreenCorrection" + channelName].Enabled = true;
                            }
                        }
                        else
                        {
                            setupParameters["SoundField" + channelName].Enabled = true;
                            setupParameters["WindScreenAutoDetect" + channelName].Enabled = false;
                            setupParameters["WindScreenCorrection" + channelName].Enabled = true;
                        }

                        break;

                    // Gives the same end state as the two cases above; only the order in which the
                    // three flags are written differs.
                    case MicrophoneType.M4191:
                        WindScreenListAdjuster(type, channel);
                        if (((InputEnum)setupParameters["Input" + channelName].Value) == InputEnum.TopSocket)
                        {
                            setupParameters["SoundField" + channelName].Enabled = true;
                            if (((WindScreenAutoDetect)setupParameters["WindScreenAutoDetect" + channelName].Value) == WindScreenAutoDetect.On)
                            {
                                setupParameters["WindScreenCorrection" + channelName].Enabled = false;
                            }
                            else
                            {
                                setupParameters["WindScreenCorrection" + channelName].Enabled = true;
                            }
                            setupParameters["WindScreenAutoDetect" + channelName].Enabled = true;
                        }
                        else
                        {
                            setupParameters["SoundField" + channelName].Enabled = true;
                            setupParameters["WindScreenAutoDetect" + channelName].Enabled = false;
                            setupParameters["WindScreenCorrection" + channelName].Enabled = true;
                        }
                        break;

                    // Identical to the previous case.
                    case MicrophoneType.M4193:
                        WindScreenListAdjuster(type, channel);
                        if (((InputEnum)setupParameters["Input" + channelName].Value) == InputEnum.TopSocket)
                        {
                            setupParameters["SoundField" + channelName].Enabled = true;
                            if (((WindScreenAutoDetect)setupParameters["WindScreenAutoDetect" + channelName].Value) == WindScreenAutoDetect.On)
                            {
                                setupParameters["WindScreenCorrection" + channelName].Enabled = false;
                            }
                            else
                            {
                                setupParameters["WindScreenCorrection" + channelName].Enabled = true;
                            }
                            setupParameters["WindScreenAutoDetect" + channelName].Enabled = true;
                        }
                        else
                        {
                            setupParameters["SoundField" + channelName].Enabled = true;
                            setupParameters["WindScreenAutoDetect" + channelName].Enabled = false;
                            setupParameters["WindScreenCorrection" + channelName].Enabled = true;
                        }
                        break;

                    // This type gets a fixed UA1679 correction that the user cannot change.
                    // Auto-detect is forced Off and locked whatever the input socket is.
                    case MicrophoneType.M49520:

                        WindScreenListAdjuster(type, channel);
                        setupParameters["SoundField" + channelName].Enabled = true;
                        setupParameters["WindScreenCorrection" + channelName].Value = WindScreenCorrection.UA1679;
                        setupParameters["WindScreenCorrection" + channelName].Enabled = false;
                        setupParameters["WindScreenAutoDetect" + channelName].Value = WindScreenAutoDetect.Off;
                        setupParameters["WindScreenAutoDetect" + channelName].Enabled = false;
                        break;

                    // Same fixed UA1679 correction and locked auto-detect as the previous case.
                    case MicrophoneType.M495290:

                        WindScreenListAdjuster(type, channel);
                        setupParameters["SoundField" + channelName].Enabled = true;
                        setupParameters["WindScreenCorrection" + channelName].Value = WindScreenCorrection.UA1679;
                        setupParameters["WindScreenCorrection" + channelName].Enabled = false;
                        setupParameters["WindScreenAutoDetect" + channelName].Value = WindScreenAutoDetect.Off;
                        setupParameters["WindScreenAutoDetect" + channelName].Enabled = false;
                        break;

                    // This type gets a fixed UA1070 correction, locked, with auto-detect forced
                    // Off.
                    case MicrophoneType.M4184A0:

                        // The list is adjusted before the correction value is written, so the
                        // value set next can be chosen from the adjusted list.
                        WindScreenListAdjuster(type, channel);
                        setupParameters["SoundField" + channelName].Enabled = true;
                        setupParameters["WindScreenCorrection" + channelName].Value = WindScreenCorrection.UA1070;
                        setupParameters["WindScreenCorrection" + channelName].Enabled = false;
                        setupParameters["WindScreenAutoDetect" + channelName].Value = WindScreenAutoDetect.Off;
                        setupParameters["WindScreenAutoDetect" + channelName].Enabled = false;

                        break;

                    // Same fixed UA1070 setup as the previous case.
                    case MicrophoneType.M4184A90:
                        WindScreenListAdjuster(type, channel);
                        setupParameters["SoundField" + channelName].Enabled = true;
                        setupParameters["WindScreenCorrection" + channelName].Value = WindScreenCorrection.UA1070;
                        setupParameters["WindScreenCorrection" + channelName].Enabled = false;
                        setupParameters["WindScreenAutoDetect" + channelName].Value = WindScreenAutoDetect.Off;
                        setupParameters["WindScreenAutoDetect" + channelName].Enabled = false;
                        break;

                    // For this and the following three types, the user may pick the correction,
                    // and its current value is kept. Auto-detect is always Off and locked,
                    // whatever the input socket is.
                    case MicrophoneType.M4950:

                        WindScreenListAdjuster(type, channel);
                        setupParameters["SoundField" + channelName].Enabled = true;
                        setupParameters["WindScreenCorrection" + channelName].Enabled = true;
                        setupParameters["WindScreenAutoDetect" + channelName].Value = WindScreenAutoDetect.Off;
                        setupParameters["WindScreenAutoDetect" + channelName].Enabled = false;
                        break;

                    case MicrophoneType.M4197:

                        WindScreenListAdjuster(type, channel);
                        setupParameters["SoundField" + channelName].Enabled = true;
                        setupParameters["WindScreenCorrection" + channelName].Enabled = true;
                        setupParameters["WindScreenAutoDetect" + channelName].Value = WindScreenAutoDetect.Off;
                        setupParameters["WindScreenAutoDetect" + channelName].Enabled = false;
                        break;

                    case MicrophoneType.M4181:

                        WindScreenListAdjuster(type, channel);
                        setupParameters["SoundField" + channelName].Enabled = true;
                        setupParameters["WindScreenCorrection" + channelName].Enabled = true;
                        setupParameters["WindScreenAutoDetect" + channelName].Value = WindScreenAutoDetect.Off;
                        setupParameters["WindScreenAutoDetect" + channelName].Enabled = false;
                        break;

                    case MicrophoneType.M4939:

                        WindScreenListAdjuster(type, channel);
                        setupParameters["SoundField" + channelName].Enabled = true;
                        setupParameters["WindScreenCorrection" + channelName].Enabled = true;
                        setupParameters["WindScreenAutoDetect" + channelName].Value = WindScreenAutoDetect.Off;
                        setupParameters["WindScreenAutoDetect" + channelName].Enabled = false;
                        break;
                }

            }

        }
        /// <summary>
        /// Sends a transducer name to the recording block only when the sound recording uses
        /// exactly one channel and that channel is the caller's. For example, with
        /// SoundRecordingChannel set to Channel2, a call for Ch1 changes nothing and a call for Ch2
        /// sets the name. With BothChannels the name is never set. An unused channel, a missing
        /// recording block, or measurementsSupported being false makes the call a no-op.
        /// </summary>
        protected void TransducerName(string name, TChannels channel)
        {
            if (!model.ValidChannelUsed(channel) || soundRecordingBlock == null)
            {
                return;
            }

            if (measurementsSupported)
            {
                // Reads the recording channel choice fresh on each call, so the result follows the
                // current setup rather than the one in force when the transducer was attached.
                ChannelUsed channelsUsed = ((ChannelUsed)setupParameters["SoundRecordingChannel"].Value);


                switch (channelsUsed)
                {
                    case ChannelUsed.BothChannels:
                        break;
                    case ChannelUsed.Channel1:
                        if (channel == TChannels.Ch1)
                        {
                            soundRecordingBlock.TransducerName = name;
                        }
                        break;
                    case ChannelUsed.Channel2:
                        if (channel == TChannels.Ch2)
                        {
                            soundRecordingBlock.TransducerName = name;
                        }
                        break;
                }
            }
        }
        /// <summary>
        /// Empty hook that subclasses may override to react to an accelerometer on the channel.
        /// </summary>
        protected virtual void Accelerometer(TChannels channel)
        {

        }
        /// <summary>
        /// Deletes every sound-recording annotation from the current device's annotation job. It
        /// works in two passes: the first collects names by index, the second deletes by name.
        /// Deleting inside the index loop would move later entries while the scan walks the list.
        /// Any exception is traced and swallowed, so deletions done before the failure remain and
        /// the caller is not told.
        /// </summary>
        public void RemoveSoundRecordingAnnotations()
        {

            try
            {
                IPersistentDataAnnotationCollection annotations = model.CurrentDevice.AnnotationJob.Annotations;

                ArrayList list = new ArrayList();
                // Count is read once before the loop, so the scan covers the annotations present
                // at the start.
                int count = annotations.Count;
                for (int i = 0; i < count; i++)
                {
                    if (annotations[i].Type == PersistentDataAnnotationType.SoundRec)
                    {
                        list.Add(annotations[i].Name);
                    }
                }
                count = list.Count;
                for (int i = 0; i < count; i++)
                {
                    // Each annotation is looked up again by its name, so the lookup does not
                    // depend on the index positions that earlier deletions may have moved.
                    annotations[(string)list[i]].Delete();
                }
            }
            catch (Exception e)
            {
                DebugPrint.Trace("Remove Sound Recording Annotations: " + e.Message);
            }

        }
        /// <summary>
        /// Empty hook; subclasses override it to check a tone-assessment license.
        /// </summary>
        internal virtual void CheckForToneAssessmentLicense() { }
        /// <summary>
        /// Starts an ImageEvent recording when an image is captured. It acts only if the actual
        /// recording mode is ImageEvent or Manual and the view finder is active, either by flag or
        /// by the ImageControl system parameter. Any failure is traced and then rethrown as a new
        /// Exception with a fixed message in place of the original one.
        /// </summary>
        protected virtual void SoundRecordingOnImageCapture()
        {

            try
            {
                IParameter imageControl = model.SystemParameters["ImageControl"];
                ImageControlMode imageMode = (ImageControlMode)imageControl.Value;
                if (actualRecordingMode == SoundRecordingMode.ImageEvent || actualRecordingMode == SoundRecordingMode.Manual)
                {
                    if (isViewFinderModeON != false || imageMode == ImageControlMode.ViewFinder)
                    {//In both case it's the same, because in viewFinder mode is  ImageControlMode.ImageControlAutoSnapshot
                        // If LimitedRecordingTime is undefined, MaximumRecordingSeconds keeps
                        // whatever value the block already had.
                        bool undefined = setupParameters["LimitedRecordingTime"].Undefined; ;
                        if (!undefined)
                        {
                            if ((LimitedRecordingTimeType)setupParameters["LimitedRecordingTime"].Value == LimitedRecordingTimeType.Off)
                            {
                                // With the limit Off, the maximum is set to 1 second.
                                soundRecordingBlock.MaximumRecordingSeconds = 1;
                            }
                            else
                            {
                                IParameter parameter = setupParameters["MaximumRecordingTime"];
                                // The whole-second part of the span is kept and 1 is added, so the
                                // result is at least 1. For example, 00:00:30.7 gives 30 + 1 = 31,
                                // and 00:00:00 gives 1.
                                soundRecordingBlock.MaximumRecordingSeconds = (int)parameter.ValueTimeSpan.TotalSeconds + 1; //Add 1 in case is 00:00:00
                            }
                        }
                        // The limit is set before this call, so the recording starts with the
                        // maximum chosen above.
                        this.SoundRecording(SoundRecordingMode.ImageEvent, true);

                    }
                }
            }
            catch
            {
                DebugPrint.Trace("Error doing Sound Recording on image capture");
                throw new Exception("Error doing Sound Recording on image capture");
            }
        }

        #endregion Protected methods

        #endregion Methods

        #region Properties

        #region Public properties
        /// <summary>
        /// Plain wrapper over currentUnit. It does no validation and accepts null.
        /// </summary>
        public IUnit CurrentUnit
        {
            get { return currentUnit; }
            set { currentUnit = value; }
        }
        #endregion Public properties

        #endregion Properties
    }
}
