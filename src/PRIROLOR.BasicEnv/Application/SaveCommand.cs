/*
 * Raises the Save transition on the model's state machine for the logged-in user. The
 * parameterless overload first asks the template model whether saving is allowed. The overload
 * that takes an object skips that check.
 */
using PRIROLOR.BasicEnv.Application;

namespace PRIROLOR.BasicEnv
{
    namespace Application
    {
        internal class SaveCommand : ModelCommand
        {
            #region Constructors

            public SaveCommand(Model model)
                : base("Save", model)
            {
            }

            #endregion

            #region Methods

            public override void Execute()
            {
                if (model.CurrentUser == null)
                    return;

                // The template model can veto saving. When it does, the command silently does
                // nothing.
                if (model.TemplateModel.CommandAllowed("Save"))
                {
                    model.StateMachine.DoTransition(ModelStateTransition.Save);
                }
            }

            /// <summary>
            /// The argument is ignored. This path saves whenever a user is logged in, regardless of
            /// the template's CommandAllowed answer.
            /// </summary>
            public override void Execute(object obj)
            {

                if (model.CurrentUser == null)
                    return;

                model.StateMachine.DoTransition(ModelStateTransition.Save);
                
            }


            #endregion
        }
    }
}
