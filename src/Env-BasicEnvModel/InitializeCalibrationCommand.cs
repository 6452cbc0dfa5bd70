/*
 * Command "InitializeCalibration" that forwards to the SI measurement machine's
 * InitializeCalibration. It is always enabled, and Dispose has nothing to free.
 */
using System;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    class InitializeCalibrationCommand : BasicEnvModelCommand
    {
        public InitializeCalibrationCommand(PRIROLOR.BasicEnv.Application.ITemplateModelSupport model,
            IMeasurementMachine measMachine)
            : base("InitializeCalibration", model, measMachine)
        {
        }

        public override void Execute()
        {
            // Only a MeasurementMachineSI has this operation, so with any other machine type
            // Execute returns without effect.
            if (measMachine is MeasurementMachineSI)
            {
                ((MeasurementMachineSI)measMachine).InitializeCalibration();
            }
        }


        #region IDisposable Members

        public override void Dispose() {}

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
