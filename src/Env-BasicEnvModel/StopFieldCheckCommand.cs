/*
 * Command "StopFieldCheck" that forwards to the SI measurement machine's StopFieldCheck. It is
 * always enabled, and Dispose has nothing to free.
 */
using System;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    class StopFieldCheckCommand : BasicEnvModelCommand
    {
        public StopFieldCheckCommand(PRIROLOR.BasicEnv.Application.ITemplateModelSupport model,
            IMeasurementMachine measMachine)
            : base("StopFieldCheck", model, measMachine)
        {
        }

        public override void Execute()
        {
            // The type test limits the call to a MeasurementMachineSI, so Execute does nothing for
            // other machines.
            if (measMachine is MeasurementMachineSI)
            {
                ((MeasurementMachineSI)measMachine).StopFieldCheck();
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
