/*
 * Command "CompassEnter" that turns on the SI machine's aural compass feedback by setting
 * siAuralFeedbackCompass.Running to true. CompassExitCommand sets it back to false. It is always
 * enabled and has nothing to dispose.
 */
using System;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    class CompassEnterCommand : BasicEnvModelCommand
    {
        public CompassEnterCommand(PRIROLOR.BasicEnv.Application.ITemplateModelSupport model,
            IMeasurementMachine measMachine)
            : base("CompassEnter", model, measMachine)
        {
        }

        public override void Execute()
        {
            // Only a MeasurementMachineSI carries the compass feedback, so for any other machine
            // type Execute does nothing.
            if (measMachine is MeasurementMachineSI)
            {
                ((MeasurementMachineSI)measMachine).siAuralFeedbackCompass.Running = true;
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
