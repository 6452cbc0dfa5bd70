/*
 * Command "InitializePhaseCalibration" that forwards to the SI measurement machine's
 * InitializePhaseCalibration. It is always enabled, and Dispose frees nothing.
 */
using System;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    class InitializePhaseCalibrationCommand : BasicEnvModelCommand
    {
        public InitializePhaseCalibrationCommand(PRIROLOR.BasicEnv.Application.ITemplateModelSupport model,
            IMeasurementMachine measMachine)
            : base("InitializePhaseCalibration", model, measMachine)
        {
        }

        public override void Execute()
        {
            // Only a MeasurementMachineSI receives the call, so with any other machine type
            // Execute does nothing at all.
            if (measMachine is MeasurementMachineSI)
            {
                ((MeasurementMachineSI)measMachine).InitializePhaseCalibration();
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
