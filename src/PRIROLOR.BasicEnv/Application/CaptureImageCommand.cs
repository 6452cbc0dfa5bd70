/*
 * Asks the model's image recorder to capture an image, and does nothing while no user is logged
 * in.
 */
using PRIROLOR.BasicEnv.Application;

namespace PRIROLOR.BasicEnv
{
    namespace Application
    {
        internal class CaptureImageCommand : ModelCommand
        {
            #region Constructors

            public CaptureImageCommand(Model model)
                : base("CaptureImage", model)
            {
            }

            #endregion

            #region Methods

            public override void Execute()
            {
                // This silent return keeps a capture from being started when there is no user
                // session.
                if (model.CurrentUser == null)
                    return;

                model.ImageRecorder.CaptureImage();
            }

            #endregion
        }
    }
}
