/*
 * Opens a project for viewing by raising the ViewProject transition on the model's state machine
 * with the given project. It does nothing when no user is logged in.
 */
using PRIROLOR.BasicEnv.Application;
using PRIROLOR.BasicEnv.DebugTraces;

namespace PRIROLOR.BasicEnv
{
    namespace Application
    {
        internal class ViewProjectCommand : ModelCommand
        {
            #region Constructors

            public ViewProjectCommand(Model model)
                : base("ViewProjectCommand", model)
            {
            }

            #endregion

            #region Methods

            public override void Execute(IPersistentDataProject project)
            {
                if (model.CurrentUser == null)
                    return;

                // The project object is passed as given. Any check for a null or invalid project
                // is left to the state machine.
                model.StateMachine.DoTransition(ModelStateTransition.ViewProject, project);
            }

            #endregion
        }
    }
}
