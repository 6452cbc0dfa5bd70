/*
 * Command "TerminatePhaseCalibration" that forwards to the SI measurement machine's
 * TerminatePhaseCalibration. It is always enabled, and Dispose has nothing to release.
 */
using System;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    class TerminatePhaseCalibrationCommand : BasicEnvModelCommand
    {
        public TerminatePhaseCalibrationCommand(PRIROLOR.BasicEnv.Application.ITemplateModelSupport model,
            IMeasurementMachine measMachine)
            : base("TerminatePhaseCalibration", model, measMachine)
        {
        }

        public override void Execute()
        {
            // The call runs only on a MeasurementMachineSI, so for any other machine type Execute
            // does nothing at all.
            if (measMachine is MeasurementMachineSI)
            {
                ((MeasurementMachineSI)measMachine).TerminatePhaseCalibration();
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
