/*
 * Stores the model's current annotation container as a GPS annotation through the template model.
 * Unlike most commands here, it runs without checking for a logged-in user.
 */
using PRIROLOR.BasicEnv.Application;

namespace PRIROLOR.BasicEnv.Application
{
    internal class AddGpsNoteCommand : ModelCommand
    {
        #region Public Methods

        ///<summary>
        ///Constructor
        ///</summary>
        public AddGpsNoteCommand(Model model)
            : base("AddGpsNote", model)
        {
        }

        public override void Execute()
        {
            model.TemplateModel.SaveGpsAnnotation(model.CurrentAnnotationContainer);
        }
        #endregion

        #region Public Properties
        
        /// <summary>
        /// Overridden to return true, so this command is enabled in every state.
        /// </summary>
        public override bool Enabled
        {
            get
            {
                return true;
            }
        }
        #endregion
    }
}
