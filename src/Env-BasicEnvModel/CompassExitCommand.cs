/*
 * Command "CompassExit" that stops the SI machine's aural compass feedback by clearing
 * siAuralFeedbackCompass.Running. It pairs with CompassEnterCommand, is always enabled, and
 * Dispose releases nothing.
 */
using System;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    class CompassExitCommand : BasicEnvModelCommand
    {
        public CompassExitCommand(PRIROLOR.BasicEnv.Application.ITemplateModelSupport model,
            IMeasurementMachine measMachine)
            : base("CompassExit", model, measMachine)
        {
        }

        public override void Execute()
        {
            // For a machine that is not a MeasurementMachineSI the feedback is left untouched and
            // Execute returns.
            if (measMachine is MeasurementMachineSI)
            {
                ((MeasurementMachineSI)measMachine).siAuralFeedbackCompass.Running = false;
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
