/*
 * Starts a CIC calibration on the model for the logged-in user. The parameterless overload uses
 * ManualCIC, and the other takes the type as a boxed CICType.
 */
using System;

using PRIROLOR.BasicEnv.Application;

namespace PRIROLOR.BasicEnv
{
    namespace Application
    {
        internal class StartCICCalibrationCommand : ModelCommand
        {
            #region Constructors

            public StartCICCalibrationCommand(Model model)
                : base("StartCICCalibration", model)
            {
            }

            #endregion

            #region Methods

            public override void Execute()
            {
                if (model.CurrentUser == null)
                    return;
                model.StartCICCalibration(CICType.ManualCIC);
            }

            /// <summary>
            /// value must be a boxed CICType or a compatible enum. A null or any other type makes
            /// the unboxing cast throw.
            /// </summary>
            public override void Execute(Object value)
            {
                if (model.CurrentUser == null)
                    return;
                model.StartCICCalibration((CICType)value);
            }

            #endregion
        }
    }
}
