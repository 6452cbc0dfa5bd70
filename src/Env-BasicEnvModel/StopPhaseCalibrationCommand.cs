/*
 * Command "StopPhaseCalibration" that forwards to the SI measurement machine's
 * StopPhaseCalibration. It is always enabled, and Dispose releases nothing at all.
 */
using System;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    class StopPhaseCalibrationCommand : BasicEnvModelCommand
    {
        public StopPhaseCalibrationCommand(PRIROLOR.BasicEnv.Application.ITemplateModelSupport model,
            IMeasurementMachine measMachine)
            : base("StopPhaseCalibration", model, measMachine)
        {
        }

        public override void Execute()
        {
            // Only a MeasurementMachineSI gets the call. With any other machine type Execute
            // returns without effect.
            if (measMachine is MeasurementMachineSI)
            {
                ((MeasurementMachineSI)measMachine).StopPhaseCalibration();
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
