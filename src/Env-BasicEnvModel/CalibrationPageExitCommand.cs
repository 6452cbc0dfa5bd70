/*
 * Command registered as "CalibrationPageExit" that casts the template model to SIModel and
 * refreshes its display from the current project. It is always enabled and Dispose frees nothing.
 */
using System;

namespace PRIROLOR.BasicEnv.Application.BasicEnv
{
    class CalibrationPageExitCommand : BasicEnvModelCommand
    {
        public CalibrationPageExitCommand(PRIROLOR.BasicEnv.Application.ITemplateModelSupport model,
            IMeasurementMachine measMachine)
            : base("CalibrationPageExit", model, measMachine)
        {
        }

        /// <summary>
        /// The cast has no type check, so a template model that is not an SIModel makes Execute
        /// throw InvalidCastException.
        /// </summary>
        public override void Execute()
        {
            ((BasicEnv.SIModel)model.TemplateModel).UpdateDisplayFromCurrentProject();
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
