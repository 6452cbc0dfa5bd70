/*
 * Logs the current user out by raising the Logout transition on the model's state machine. No user
 * check is done here, so the state machine decides what a logout means in each state.
 */
using PRIROLOR.BasicEnv.Application;

namespace PRIROLOR.BasicEnv
{
    namespace Application
    {
        internal class LogoutCommand : ModelCommand
        {
            #region Constructors

            public LogoutCommand(Model model)
                : base("Logout", model)
            {
            }

            #endregion

            #region Methods

            public override void Execute()
            {
                model.StateMachine.DoTransition(ModelStateTransition.Logout);
            }

			#endregion
        }
    }
}
