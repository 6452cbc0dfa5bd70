/*
 * Stops the CIC calibration on the model, and does nothing while no user is logged in.
 */
using PRIROLOR.BasicEnv.Application;

namespace PRIROLOR.BasicEnv
{
    namespace Application
    {

        internal class StopCICCalibrationCommand : ModelCommand
        {
            #region Constructors

            public StopCICCalibrationCommand(Model model)
                : base("StopCICCalibration", model)
            {
            }

            #endregion

            #region Methods

            public override void Execute()
            {
                // With no user the stop request is dropped, so the model is not called.
                if (model.CurrentUser == null)
                    return;

                model.StopCICCalibration();
            }

            #endregion
        }
    }
}
