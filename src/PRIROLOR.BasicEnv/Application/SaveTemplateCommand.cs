/*
 * Raises the SaveTemplate transition on the model's state machine for the logged-in user. It
 * refuses while template updates are suspended.
 */
using System;
using PRIROLOR.BasicEnv.Application;

namespace PRIROLOR.BasicEnv
{
    namespace Application
    {
        internal class SaveTemplateCommand : ModelCommand
        {
            #region Constructors

            public SaveTemplateCommand(Model model)
                : base("SaveTemplate", model)
            {
            }

            #endregion

            #region Methods

            public override void Execute()
            {
                if (model.CurrentUser == null)
                    return;

                // While the template model has updates suspended, the save is rejected with an
                // exception rather than skipped.
                if (model.TemplateModel.SuspendUpdate)
                    throw new InvalidOperationException();

                model.StateMachine.DoTransition(ModelStateTransition.SaveTemplate);
            }

            #endregion
        }

    }
}
