/*
 * Routes System.Diagnostics trace output to Kernel.NKDbgPrintfW, each message ending in a CRLF
 * line break.
 */
namespace PRIROLOR.BasicEnv.Tools
{
	using System.Diagnostics;
	using PRIROLOR.Platform.Utility.Win32;

	public class TraceListenerSerial : TraceListener
	{
		public override void Write(string message)
		{
			// Forwarding to WriteLine means even partial Write calls end their output with a line
			// break.
			WriteLine(message);
		}

		public override void WriteLine (string message)
		{
			Kernel.NKDbgPrintfW(message + "\r\n");
		}

	}
}
