/*
 * Command "InitializeCalibrationDetails" that forwards to the SI measurement machine's
 * InitializeCalibrationDetails. It is always enabled, and Dispose releases nothing.
 */
using System;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    class InitializeCalibrationDetailsCommand : BasicEnvModelCommand
    {
        public InitializeCalibrationDetailsCommand(PRIROLOR.BasicEnv.Application.ITemplateModelSupport model,
            IMeasurementMachine measMachine)
            : base("InitializeCalibrationDetails", model, measMachine)
        {
        }

        public override void Execute()
        {
            // The type test makes Execute a no-op for a machine that is not a
            // MeasurementMachineSI.
            if (measMachine is MeasurementMachineSI)
            {
                ((MeasurementMachineSI)measMachine).InitializeCalibrationDetails();
            }
        }


        #region IDisposable Members

        public override void Dispose() { }

        #endregion

        public override bool Enabled
        {
            get
            {
                return true;
            }
        }
    }
}
