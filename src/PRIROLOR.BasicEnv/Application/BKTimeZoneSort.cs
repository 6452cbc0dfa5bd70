/*
 * Orders time-zone objects for IComparer-based sorting. Anything that is not a BKTimeZone,
 * including null, is treated as null and sorts first. Zones then go by ascending Bias. Equal
 * biases fall back to a case-insensitive StandardName comparison under the CurrentCulture read
 * from that namespace's Thread.CurrentThread.
 */
using System;
using System.Collections;

namespace PRIROLOR.BasicEnv.Application
{
    internal class BKTimeZoneSort : IComparer
    {
        public BKTimeZoneSort()
        {
        }

        public virtual int Compare(object x, object y)
        {
            PRIROLOR.Platform.Utility.DotNETExtensions.System.BKTimeZone first = x as PRIROLOR.Platform.Utility.DotNETExtensions.System.BKTimeZone;
            PRIROLOR.Platform.Utility.DotNETExtensions.System.BKTimeZone second = y as PRIROLOR.Platform.Utility.DotNETExtensions.System.BKTimeZone;

            if (first == null)
            {
                if (second == null)
                    return 0;
                return -1;
            }
            if (second == null)
                return 1;

            if (first.Bias < second.Bias)
                return -1;
            if (first.Bias > second.Bias)
                return 1;

            return string.Compare(((TimeZone)first).StandardName, ((TimeZone)second).StandardName, true,
                PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread.CurrentThread.CurrentCulture);
        }
    }
}
