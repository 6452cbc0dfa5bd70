/*
 * Reloads the model's current template by raising NewTemplateSelected with it again. It throws
 * when no user is logged in and does nothing when no template is loaded.
 */
using System;
using PRIROLOR.BasicEnv.Application;

namespace PRIROLOR.BasicEnv.Application
{
    internal class ResetTemplateCommand : ModelCommand
    {
        #region Constructors

        public ResetTemplateCommand(Model model) : base("ResetTemplate", model) { }
        
        #endregion

        #region Methods

        public override void Execute()
        {
            IPersistentDataUser user = model.CurrentUser;
            if (user == null)
            {
                throw new InvalidOperationException("NewProjectFromTemplateCommand.Execute - no current user, cannot execute");
            }

            // If no template has been selected there is nothing to reset, so the command returns
            // without a transition.
            IPersistentDataTemplate template = model.CurrentTemplate;
            if (template == null)
            {
                return;
            }

            // The same template object is passed back through the selection transition.
            model.StateMachine.DoTransition(ModelStateTransition.NewTemplateSelected, template);
        }

        #endregion
    }
}
