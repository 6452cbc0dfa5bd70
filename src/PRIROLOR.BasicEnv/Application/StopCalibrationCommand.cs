/*
 * Stops calibration on the model, and does nothing while no user is logged in.
 */
using PRIROLOR.BasicEnv.Application;

namespace PRIROLOR.BasicEnv
{
    namespace Application
    {
        internal class StopCalibrationCommand : ModelCommand
        {
            #region Constructors

            public StopCalibrationCommand(Model model)
                : base("StopCalibration", model)
            {
            }

            #endregion

            #region Methods

            public override void Execute()
            {
                // The stop is only forwarded when a user session exists.
                if (model.CurrentUser == null)
                    return;

                model.StopCalibration();
            }

            #endregion
        }
    }
}
