/*
 * Initialises the camera through the model's image recorder, and does nothing while no user is
 * logged in.
 */
using PRIROLOR.BasicEnv.Application;

namespace PRIROLOR.BasicEnv
{
    namespace Application
    {
        internal class InitializeCameraCommand : ModelCommand
        {
            #region Constructors

            public InitializeCameraCommand(Model model)
                : base("InitializeCamera", model)
            {
            }

            #endregion

            #region Methods

            public override void Execute()
            {
                // The user check comes first, so no camera setup happens before a login.
                if (model.CurrentUser == null)
                    return;

                model.ImageRecorder.InitialiseCamera();
            }

            #endregion
        }
    }
}
