/*
 * Command "ContinueCalibration" that forwards to the SI measurement machine's ContinueCalibration.
 * It is always enabled, and its Dispose has nothing to free.
 */
using System;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    class ContinueCalibrationCommand : BasicEnvModelCommand
    {
        public ContinueCalibrationCommand(PRIROLOR.BasicEnv.Application.ITemplateModelSupport model,
            IMeasurementMachine measMachine)
            : base("ContinueCalibration", model, measMachine)
        {
        }

        public override void Execute()
        {
            // The type test skips the call on any machine that is not a MeasurementMachineSI, so
            // Execute is then a no-op.
            if (measMachine is MeasurementMachineSI)
            {
                ((MeasurementMachineSI)measMachine).ContinueCalibration();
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
