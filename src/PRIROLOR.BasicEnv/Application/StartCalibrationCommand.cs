/*
 * Starts calibration on the model, and does nothing while no user is logged in.
 */
using PRIROLOR.BasicEnv.Application;

namespace PRIROLOR.BasicEnv
{
    namespace Application
    {
        internal class StartCalibrationCommand : ModelCommand
        {
            #region Constructors

            public StartCalibrationCommand(Model model)
                : base("StartCalibration", model)
            {
            }

            #endregion

            #region Methods

            public override void Execute()
            {
                // The calibration is started only when a user session exists.
                if (model.CurrentUser == null)
                    return;

                model.StartCalibration();
            }

            #endregion
        }
    }
}
