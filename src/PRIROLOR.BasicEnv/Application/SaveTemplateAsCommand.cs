/*
 * Passes the given text straight to the model's SaveTemplateAs, with no user check and no
 * validation here.
 */
using System;
using PRIROLOR.BasicEnv.Application;

namespace PRIROLOR.BasicEnv
{
    namespace Application
    {
        internal class SaveTemplateAsCommand : ModelCommand
        {
            #region Constructors

            public SaveTemplateAsCommand(Model model)
                : base("SaveTemplateAs", model)
            {
            }

            #endregion

            #region Methods

            public override void Execute(String info)
            {
                model.SaveTemplateAs(info);
            }
            #endregion
        }
    }
}
