/*
 * Describes a captured unhandled exception: the exception, a list of traced exceptions, a
 * terminating flag, and text for each UnhandledExceptionType category that can be built, read with
 * an indent, or set.
 */
using System;
using System.Collections.Generic;

namespace PRIROLOR.Platform.Utility
{
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public interface IUnhandledException
    {
        Exception Exception { get; }
        IList<Exception> ExceptionTrace { get; }
        bool IsTerminating { get; }

        void ConstructTexts();
        string Information(UnhandledExceptionType type, int indent);
        void SetInformation(UnhandledExceptionType type, string information);
    }
}
