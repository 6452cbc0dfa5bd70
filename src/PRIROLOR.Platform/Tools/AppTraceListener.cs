/*
 * Writes trace messages to a file, one message per line, flushing after each one so the file stays
 * current. A flag set by the finalizer stops all output once finalization starts.
 */
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;

namespace PRIROLOR.Platform.Tools
{
    /// <summary>
    /// Specialized version of TextWriterTraceListener.
    /// </summary>
    public class AppTraceListener : TextWriterTraceListener
    {
        #region Public methods

        /// <summary>
        /// Writes the message line.
        /// </summary>
        public override void Write(string message)
        {
            // Every Write becomes a full line, so a partial write is never joined to the next
            // message.
            WriteLine(message);
        }

        /// <summary>
        /// Writes the indentation on the current line.
        /// </summary>
        protected override void WriteIndent()
        {
            NeedIndent = false;
            // Pads with IndentLevel times IndentSize spaces; for example, level 2 with size 4
            // gives 8 spaces.
            base.Write(new string(' ', IndentLevel * IndentSize));
        }

        /// <summary>
        /// Writes the message line.
        /// </summary>
        public override void WriteLine(string message)
        {
            // Once the finalizer has set the flag, messages are dropped.
            if (m_isFinalized)
                return;

            base.WriteLine(message);
            // Flushing after each line keeps the file complete even if the listener is never
            // disposed.
            base.Flush();
        }

        #endregion

        #region Protected members

        protected override void Dispose(bool disposing)
        {
            // Only an explicit dispose releases the writer; the finalizer passes false and leaves
            // it alone.
            if (disposing)
                base.Dispose(disposing);
        }

        #endregion

        #region Public constructor

        /// <summary>
        /// FileMode.Create truncates an existing file, and FileShare.ReadWrite lets other processes
        /// open the file while tracing runs.
        /// </summary>
        public AppTraceListener(string fileName)
            : base(new FileStream(fileName, FileMode.Create, FileAccess.Write, FileShare.ReadWrite))
        {
        }
        #endregion

        #region Private members

        ~AppTraceListener()
        {
            m_isFinalized = true;
            Dispose(false);
        }

        bool m_isFinalized = false;
        #endregion
    }
}
