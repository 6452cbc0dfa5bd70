/*
 * Records a sound annotation into the annotation's storage file. The recorder, file and annotation
 * of the current recording are kept in static fields, and StopSoundAnnotationCommand reads and
 * clears those same fields. Start opens the file for read-write access, builds a 16 kHz mono
 * recorder on it and hooks its error event. Any failure routes through the stop command, which
 * releases everything, and then shows a message. Only one recording can run at a time.
 */
using System;
using System.Text;
using PRIROLOR.BasicEnv.Application;
using PRIROLOR.BasicEnv.Storage;
using System.IO;
using System.Media;
using PRIROLOR.Platform.Hardware;

namespace PRIROLOR.BasicEnv
{
    namespace Application
    {
        internal class StartSoundAnnotationCommand : ModelCommand
        {
						/// <summary>
						/// The three static fields are the state shared with
						/// StopSoundAnnotationCommand. A non-null recorder means a recording is in
						/// progress.
						/// </summary>
						internal static SoundAnnotationRecorder currentSoundRecorder;
						internal static IStorageFile currentFile;
						internal static IPersistentDataAnnotation currentAnnotation;
						private const int sampleRate = 16000;
						#region Constructors

            public StartSoundAnnotationCommand(Model model)
                : base("StartSoundAnnotation", model)
            {
							// Building another instance of this command clears the recorder
							// reference, even if a recording is running.
							currentSoundRecorder = null;
            }

						#endregion

						#region Methods
			
            public override void Execute(IPersistentDataAnnotation annotation)
            {
                if (model.CurrentUser == null)
                    return;

								// A second start while recording is ignored, so the running
								// recording and its file are not replaced.
								if (currentSoundRecorder != null) return;
								// we have no recorder, create one and therefore also a file
								currentAnnotation = annotation;
								currentFile = currentAnnotation.StorageFile;
								// The string returned by BeginDiskAccess is what the recorder
								// writes to. The access stays open until the stop command calls
								// EndDiskAccess.
								string diskaccess = currentFile.BeginDiskAccess(FileAccess.ReadWrite);
								try
								{
									// 16000 Hz sampling, mono.
									currentSoundRecorder = new SoundAnnotationRecorder(sampleRate, SoundCardMode.Mono, diskaccess);
									currentSoundRecorder.RecordingError += new SoundAnnotationRecorder.RecordingErrorEventHandler(currentSoundRecorder_RecordingError);
									currentSoundRecorder.Start();
								}
								catch (ArgumentOutOfRangeException)
								{
									currentSoundRecorder_RecordingError(model.Localization.GetString("GUI.General.NoRecordingHarware"));
								}
								catch (ArgumentException)
								{
									currentSoundRecorder_RecordingError(model.Localization.GetString("GUI.General.SoundFormatNotSupported"));
								}
								catch (Exception ex)
								{
									string errorText = Model.GetFullExceptionText(ex, "Cannot record sound");
									currentSoundRecorder_RecordingError(errorText);
								}
            }
						/// <summary>
						/// Also used as the recorder's error handler. Stopping first clears the
						/// shared state, ends disk access and finishes the annotation, and only
						/// then is the error message shown.
						/// </summary>
						void currentSoundRecorder_RecordingError(string strError)
						{
							model.Commands["StopSoundAnnotation"].Execute();
							model.ShowMessage(strError, PopUpSeverity.Error);
						}
						
            #endregion
        }
    }
}
