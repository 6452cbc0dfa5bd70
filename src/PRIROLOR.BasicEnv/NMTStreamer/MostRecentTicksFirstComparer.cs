/*
 * Both comparers reverse the natural order, so sorted collections built with them list the most
 * recent ticks or DateTime values first.
 */
using System;
using System.Collections.Generic;
namespace NMTStreamer
{
    class MostRecentTicksFirstComparer : IComparer<long>
    {
        #region IComparer<long> Members
        int IComparer<long>.Compare(long x, long y)
        { 
            if (x == y)
            {
                return 0;
            }
            // When x is below y this returns 1, which places the larger value first: 200 sorts
            // ahead of 100.
            if (x < y)
            {
                return 1;
            }
            return -1;
        }

        #endregion
    }
    class MostRecentDateTimeFirstComparer : IComparer<DateTime>
    {
        #region IComparer<DateTime> Members
        int IComparer<DateTime>.Compare(DateTime x, DateTime y)
        {
            if (x == y)
            {
                return 0;
            }
            if (x < y)
            {
                return 1;
            }
            return -1;
        }

        #endregion
    }
}
