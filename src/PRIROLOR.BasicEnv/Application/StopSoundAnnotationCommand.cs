/*
 * Ends a sound annotation by releasing the static state that StartSoundAnnotationCommand filled
 * in. It stops and disposes the recorder, ends disk access on the file, then finishes the
 * annotation. Each step is null-checked, so calling it with nothing recording does nothing.
 */
using PRIROLOR.BasicEnv.Application;
using PRIROLOR.BasicEnv.Storage;
using System.Media;

namespace PRIROLOR.BasicEnv
{
    namespace Application
    {
        internal class StopSoundAnnotationCommand : ModelCommand
        {
            #region Constructors

            public StopSoundAnnotationCommand(Model model)
				: base("StopSoundAnnotation", model)
            {
            }
			#endregion
			#region Methods

            public override void Execute()
            {
                // With no current user the shared recorder, file and annotation are left as they
                // are.
                if (model.CurrentUser == null)
                    return;

								// The recorder is stopped and disposed before disk access ends, so
								// it has finished writing before the file is closed.
								if (StartSoundAnnotationCommand.currentSoundRecorder != null)
								{
									StartSoundAnnotationCommand.currentSoundRecorder.Stop();
									StartSoundAnnotationCommand.currentSoundRecorder.Dispose();
									StartSoundAnnotationCommand.currentSoundRecorder = null;
								}
								if (StartSoundAnnotationCommand.currentFile != null)
								{
									// Passing true to EndDiskAccess closes the access that Start
									// opened for read-write.
									StartSoundAnnotationCommand.currentFile.EndDiskAccess(true);
									StartSoundAnnotationCommand.currentFile = null;
								}
								if (StartSoundAnnotationCommand.currentAnnotation != null)
								{
									// The annotation is finished only after its file has been
									// released.
									StartSoundAnnotationCommand.currentAnnotation.CreateAnnotationEnd();
								StartSoundAnnotationCommand.currentAnnotation = null;
								}
            }

            #endregion
        }
    }
}
