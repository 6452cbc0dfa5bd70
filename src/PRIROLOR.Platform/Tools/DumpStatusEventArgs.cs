/*
 * Carries a requested dump level to DumpStatus handlers, wrapped in a new TraceSwitch whose Level
 * is set from the constructor argument.
 */
using System;
using System.Diagnostics;

namespace PRIROLOR.Platform.Tools
{
    public class DumpStatusEventArgs : EventArgs
    {
        TraceSwitch traceSwitch;

        public DumpStatusEventArgs(TraceLevel level)
        {
            traceSwitch = new TraceSwitch("Dump Switch", "");
            traceSwitch.Level = level;
        }

        public TraceSwitch TraceSwitch
        {
            get { return traceSwitch; }
        }
    }
}
