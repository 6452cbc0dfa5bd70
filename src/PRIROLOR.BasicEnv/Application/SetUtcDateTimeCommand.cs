/*
 * Sets the instrument's UTC date and time from a tick count given as text. There is no user check,
 * so this works before login.
 */
using System;
using PRIROLOR.BasicEnv.Application;

namespace PRIROLOR.BasicEnv
{
    namespace Application
    {
        internal class SetUtcDateTimeCommand : ModelCommand
        {
            #region Constructors

            public SetUtcDateTimeCommand(Model model)
                : base("SetUtcDateTime", model)
            {
            }

            #endregion

            #region Methods

            public override void Execute(String ticks)
            {
                // The text must be a whole number of 100-nanosecond ticks. Non-numeric text
                // throws, and a tick count outside DateTime's range throws when the value is
                // built.
                Int64 ticksValue = Int64.Parse(ticks);
                // The resulting DateTime has unspecified kind, but it is passed on as UTC.
                DateTime dateTime = new DateTime(ticksValue);
                model.InstrumentSetup.SetUtcDateTime(dateTime);
            }

            #endregion
        }
    }
}
