/*
 * Sets the instrument's local date and time to the given value through the model's instrument
 * setup. There is no user check, so this works before login.
 */
using System;
using PRIROLOR.BasicEnv.Application;

namespace PRIROLOR.BasicEnv
{
    namespace Application
    {
        internal class SetLocalDateTimeCommand : ModelCommand
        {
            #region Constructors

            public SetLocalDateTimeCommand(Model model)
                : base("SetLocalDateTime", model)
            {
            }

            #endregion

            #region Methods
            
            public override void Execute(System.DateTime dateTime)
            {
                model.InstrumentSetup.SetLocalDateTime(dateTime);
            }
            #endregion
        }
    }
}
