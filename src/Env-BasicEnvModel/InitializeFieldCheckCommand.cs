/*
 * Command "InitializeFieldCheck" that forwards to the SI measurement machine's
 * InitializeFieldCheck. It is always enabled, and its Dispose has nothing to release.
 */
using System;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    class InitializeFieldCheckCommand : BasicEnvModelCommand
    {
        public InitializeFieldCheckCommand(PRIROLOR.BasicEnv.Application.ITemplateModelSupport model,
            IMeasurementMachine measMachine)
            : base("InitializeFieldCheck", model, measMachine)
        {
        }

        public override void Execute()
        {
            // With any machine other than a MeasurementMachineSI the call is skipped and nothing
            // happens.
            if (measMachine is MeasurementMachineSI)
            {
                ((MeasurementMachineSI)measMachine).InitializeFieldCheck();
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
