/*
 * Freezes the image stream through the model's image recorder, and does nothing while no user is
 * logged in.
 */
using PRIROLOR.BasicEnv.Application;

namespace PRIROLOR.BasicEnv
{
    namespace Application
    {
        internal class FreezeImageStreamingCommand : ModelCommand
        {
            #region Constructors

            public FreezeImageStreamingCommand(Model model)
                : base("FreezeImageStreaming", model)
            {
            }

            #endregion

            #region Methods

            public override void Execute()
            {
                // Without a current user the call returns before the recorder is touched.
                if (model.CurrentUser == null)
                    return;

                model.ImageRecorder.FreezeImage();
            }

            #endregion
        }
    }
}
