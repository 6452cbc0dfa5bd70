/*
 * Orders timer entries by name for sorting, ignoring case; anything that is not a timer, null
 * included, sorts before every timer and ties with other such items.
 */
using System.Collections.Generic;
using System.Collections;

namespace PRIROLOR.BasicEnv.Application
{
    /// <summary>
    /// Comparer for sorting the timer by name.
    /// </summary>
    class TimerComparer : IComparer
    {
        #region IComparer Members

        public virtual int Compare(object x, object y) {
            TimerControl.TimerInformation o1 = x as TimerControl.TimerInformation;
            TimerControl.TimerInformation o2 = y as TimerControl.TimerInformation;

            if (o1 == null) {
                if (o2 == null) {
                    return 0;
                } else {
                    return -1;
                }
            } else {
                if (o2 == null) {
                    return 1;
                } else {
                    // The third argument ignores case, so names differing only in case compare as
                    // equal.
                    return string.Compare(o1.Name, o2.Name, true);
                }
            }
        }

        #endregion
    }

}
