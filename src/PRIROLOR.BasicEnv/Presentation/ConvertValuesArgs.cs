/*
 * Event data that passes an array of doubles to event handlers.
 */
using System;

namespace PRIROLOR.BasicEnv.Presentation
{
    public class ConvertValuesArgs : EventArgs
    {
        public double[] Values;
        public ConvertValuesArgs(double[] values)
        {
            // Keeps the caller's array itself rather than a copy, so changes to its elements are
            // seen by both sides.
            this.Values = values;
        }
    }
}
