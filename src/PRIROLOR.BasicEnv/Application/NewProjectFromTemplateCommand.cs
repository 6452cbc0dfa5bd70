/*
 * Starts a new project from the template at the given path by raising NewTemplateSelected on the
 * model's state machine.
 */
using System;
using PRIROLOR.BasicEnv.Application;

namespace PRIROLOR.BasicEnv.Application
{
    internal class NewProjectFromTemplateCommand : ModelCommand
    {
        #region Constructors

        public NewProjectFromTemplateCommand(Model model) : base("NewProjectFromTemplate", model) { }

        #endregion

        #region Methods

        public override void Execute(string templatePath)
        {
            IPersistentDataUser user = model.CurrentUser;
            // Unlike the other user-guarded commands, this one throws when no user is logged in
            // instead of returning silently.
            if (user == null)
            {
                throw new InvalidOperationException("NewProjectFromTemplateCommand.Execute - no current user, cannot execute");
            }

            IPersistentDataTemplate template = user.GetTemplateFromPath(templatePath);
            // An unknown template path is not an error: the command returns without changing
            // state.
            if (template == null)
            {
                return;
            }

            model.StateMachine.DoTransition(ModelStateTransition.NewTemplateSelected, template);
        }
        #endregion
    }
}
