/*
 * Carries a parameter number and its value as a string to event handlers, in public fields set by
 * the constructor.
 */
using System;

namespace PRIROLOR.BasicEnv.Presentation
{
    public class GetValueEventArgs : EventArgs
    {
        public short parameterNumber;
        public string value;

        public GetValueEventArgs(short parameter_number, string value_fromVUCS)
        {
            parameterNumber = parameter_number;
            value = value_fromVUCS;
        }
    }
}
