/*
 * Command "SetCalibratorType" that forwards to the SI measurement machine's SetCalibratorType. It
 * is always enabled, and Dispose has nothing to release.
 */
using System;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    class SetCalibratorTypeCommand : BasicEnvModelCommand
    {
        public SetCalibratorTypeCommand(PRIROLOR.BasicEnv.Application.ITemplateModelSupport model,
            IMeasurementMachine measMachine)
            : base("SetCalibratorType", model, measMachine)
        {
        }

        public override void Execute()
        {
            // For machines that are not a MeasurementMachineSI the type test skips the call and
            // Execute has no effect.
            if (measMachine is MeasurementMachineSI)
            {
                ((MeasurementMachineSI)measMachine).SetCalibratorType();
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
