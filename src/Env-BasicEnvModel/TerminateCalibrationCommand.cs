/*
 * Command "TerminateCalibration" that forwards to the SI measurement machine's
 * TerminateCalibration. It is always enabled, and Dispose has nothing to release.
 */
using System;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    class TerminateCalibrationCommand : BasicEnvModelCommand
    {
        public TerminateCalibrationCommand(PRIROLOR.BasicEnv.Application.ITemplateModelSupport model,
            IMeasurementMachine measMachine)
            : base("TerminateCalibration", model, measMachine)
        {
        }

        public override void Execute()
        {
            // With a machine that is not a MeasurementMachineSI the type test skips the call, so
            // Execute does nothing.
            if (measMachine is MeasurementMachineSI)
            {
                ((MeasurementMachineSI)measMachine).TerminateCalibration();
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
