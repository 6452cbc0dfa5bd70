/*
 * Passes the given text to the model as the new current job, with no user check or parsing in this
 * command.
 */
using System;
using PRIROLOR.BasicEnv.Application;

namespace PRIROLOR.BasicEnv
{
    namespace Application
    {
        internal class SetCurrentJobCommand : ModelCommand
        {
            #region Constructors

            public SetCurrentJobCommand(Model model)
                : base("SetCurrentJob", model)
            {
            }

            #endregion

            #region Methods
            
            public override void Execute(System.String info)
            {
                model.SetCurrentJob(info);
            }

			#endregion
        }
    }
}
