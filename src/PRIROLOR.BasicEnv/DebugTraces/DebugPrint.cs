/*
 * Forwards trace text, prefixed with the calling thread's name in parentheses, to a native
 * library, and lets callers toggle that library's file output.
 */
using Thread = PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread;
using System.Runtime.InteropServices;

namespace PRIROLOR.BasicEnv.DebugTraces
{
    public class DebugPrint
    {
        [DllImport("DebugPrintNative.dll", CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "DebugTrace")]
        private static extern void DebugTrace(string trace, bool traceToFile);

        /// <summary>
        /// Native switch for file output, separate from the per-call traceToFile argument that
        /// DebugTrace takes.
        /// </summary>
        [DllImport("DebugPrintNative.dll", CharSet = CharSet.Unicode, SetLastError = true, EntryPoint = "DebugTraceToFile")]
        private static extern void DebugTraceToFile(bool bEnable);

        /// <summary>
        /// Defaults traceToFile to true.
        /// </summary>
        public static void Trace(string trace)
        {
                Trace(trace, true);
        }

        public static void Trace(string trace, bool traceToFile)
        {
            // For example, "hi" traced on a thread named Worker is sent as " (Worker) hi".
            DebugTrace(" ("+ Thread.CurrentThread.Name + ") " + trace, traceToFile);
        }

        public static void TraceToFile(bool bEnable)
        {
            DebugTraceToFile(bEnable);
        }
    }
}
