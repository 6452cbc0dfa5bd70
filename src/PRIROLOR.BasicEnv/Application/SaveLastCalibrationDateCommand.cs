/*
 * Writes a calibration timestamp to the model's LastCalibration output parameter, either parsed
 * from text or taken from the current clock. Nothing happens when no user is logged in, when the
 * text does not parse, or when the parameter does not exist.
 */
using System;
using PRIROLOR.BasicEnv.Application;

namespace PRIROLOR.BasicEnv
{
    namespace Application
    {
        internal class SaveLastCalibrationDateCommand : ModelCommand
        {
            #region Constructors

            public SaveLastCalibrationDateCommand(Model model)
                : base("SaveLastCalibrationDate", model)
            {
            }

            #endregion

            #region Methods

            public override void Execute(String newDateAndTime)
            {
                if (model.CurrentUser == null)
                    return;

                // Fields are expected in the order day, month, year, hour, minute, second,
                // separated by any of these characters. A NUL is included so a NUL-separated
                // string also splits.
                char[] delimiterChars = { '-', '/', '.', ':', ' ', '\x0' };
                String[] words = newDateAndTime.Split(delimiterChars);

                // Exactly six fields are required. A trailing separator or a doubled space adds an
                // empty field, so the input is rejected without any error.
                if (words.Length != 6)
                    return;
                DateTime parsedTime;

                try
                {
                    int day = Int32.Parse(words[0]);
                    int month = Int32.Parse(words[1]);
                    // Only the last two digits of the year are kept and moved into the 2000s. For
                    // example, 7 and 107 both give 2007.
                    int year = 2000 + (Int32.Parse(words[2]) % 100);
                    int hour = Int32.Parse(words[3]);
                    int min = Int32.Parse(words[4]);
                    int sec = Int32.Parse(words[5]);
                    parsedTime = new DateTime(year, month, day, hour, min, sec);
                }
                catch
                {
                    // A non-numeric field, or a value DateTime rejects (such as month 13), ends
                    // the command silently and leaves the stored value unchanged.
                    return;
                }

                if (model.OutputParameters["LastCalibration"] != null)
                {
                    model.OutputParameters["LastCalibration"].ValueDateTime = parsedTime;
                }
            }

            public override void Execute()
            {
                if (model.CurrentUser == null)
                    return;
                // get current date and time and save it
                if (model.OutputParameters["LastCalibration"] != null)
                {
                    // DateTime.Now is local time, and the text overload also builds a local-time
                    // value with unspecified kind.
                    model.OutputParameters["LastCalibration"].ValueDateTime = DateTime.Now;
                }
            }

            #endregion
        }
    }
}
