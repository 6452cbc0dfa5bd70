/*
 * Selects a template for the logged-in user by its path and raises NewTemplateSelected on the
 * model's state machine. It returns quietly when no user is logged in. It throws
 * InvalidOperationException when the path does not resolve or when the transition fails; the
 * transition failure is also written to the debug log.
 */
using System;
using PRIROLOR.BasicEnv.Application;
using PRIROLOR.BasicEnv.DebugTraces;

namespace PRIROLOR.BasicEnv.Application
{
    internal class LoadTemplateCommand : ModelCommand
    {
        #region Constructors

        public LoadTemplateCommand(Model model) : base("LoadTemplateCommand", model) { }

        #endregion

        #region Methods

        public override void Execute(String info)
        {
            if (model.CurrentUser == null)
                return;

            IPersistentDataUser user = model.CurrentUser;
            if (user == null)
            {
                throw new InvalidOperationException("LoadTemplateCommand.Execute - no current user, cannot execute");
            }

            // The path is resolved through the user object, so only templates reachable from the
            // current user can be loaded.
            IPersistentDataTemplate template = user.GetTemplateFromPath(info);
            if (template == null)
                throw new InvalidOperationException("LoadTemplateCommand.Execute - template not found, cannot execute");

            // Any exception from the transition is traced, then rethrown as
            // InvalidOperationException carrying only its message.
            try
            {
                model.StateMachine.DoTransition(ModelStateTransition.NewTemplateSelected, template);
            }
            catch (Exception e)
            {
                DebugPrint.Trace("LoadTemplateCommand.Execute failed: " + e.Message);
                throw new InvalidOperationException("LoadTemplateCommand.Execute failed: " + e.Message);
            }
        }

        #endregion
    }
}
