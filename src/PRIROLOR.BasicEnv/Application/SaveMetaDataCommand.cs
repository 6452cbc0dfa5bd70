/*
 * Saves metadata through the model. With no argument it saves with no project and the flag set to
 * true. With a project and a string argument, the string is parsed as the flag. The command is
 * always enabled and does not check for a user.
 */
using System;
using PRIROLOR.BasicEnv.Application;

namespace PRIROLOR.BasicEnv
{
    namespace Application
    {
        internal class SaveMetaDataCommand : ModelCommand
        {
            #region Constructors

            public SaveMetaDataCommand(Model model)
                : base("SaveMetaData", model)
            {
            }
            #endregion

            #region Methods

            public override void Execute()
            {
                model.SaveMetaData(null, true);
            }
            public override void Execute(IPersistentDataProject project, object obj)
            {
                // obj must be the string "true" or "false" (case-insensitive). A non-string
                // becomes null through 'as', and Boolean.Parse then throws, as it does for any
                // other text.
                bool delete = Boolean.Parse(obj as string);
                model.SaveMetaData(project, delete);
            }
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
}
