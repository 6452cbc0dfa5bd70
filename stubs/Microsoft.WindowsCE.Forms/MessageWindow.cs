// Stand-in for MessageWindow of the Windows CE assembly Microsoft.WindowsCE.Forms: a window that
// only receives messages. Its handle comes from the coredll stand-in (stubs/native/coredll/messages.c),
// which delivers SendMessage to WndProc at once and PostMessage through this window (see Post).
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace Microsoft.WindowsCE.Forms
{
	public class MessageWindow : IDisposable
	{
		// posted != 0 for a message given by PostMessage.
		private delegate int MessageCallback(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam, int posted);
		private delegate IntPtr CaptureCallback();

		[DllImport("coredll.dll")]
		private static extern IntPtr MessageWindowCreate(MessageCallback callback);
		[DllImport("coredll.dll")]
		private static extern void MessageWindowDestroy(IntPtr hWnd);
		[DllImport("coredll.dll")]
		private static extern void MessageWindowSetCaptureCallback(CaptureCallback callback);

		private static readonly CaptureCallback captureCallback = FindCapture;
		private readonly MessageCallback callback;
		private readonly SynchronizationContext context;
		private IntPtr hWnd;

		static MessageWindow()
		{
			MessageWindowSetCaptureCallback(captureCallback);
		}

		public MessageWindow()
		{
			// Posted messages run on the thread that made the window, through its message loop.
			this.context = SynchronizationContext.Current;
			this.callback = this.Receive;
			this.hWnd = MessageWindowCreate(this.callback);
		}

		public IntPtr Hwnd
		{
			get { return this.hWnd; }
		}

		protected virtual void WndProc(ref Message m)
		{
		}

		public void Dispose()
		{
			if (this.hWnd != IntPtr.Zero)
				MessageWindowDestroy(this.hWnd);
			this.hWnd = IntPtr.Zero;
		}

		private int Receive(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam, int posted)
		{
			if (posted != 0 && this.context != null)
			{
				this.context.Post(delegate { this.Deliver(hWnd, msg, wParam, lParam); }, null);
				return 1;
			}
			return this.Deliver(hWnd, msg, wParam, lParam);
		}

		private int Deliver(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam)
		{
			Message m = Message.Create(hWnd, msg, wParam, lParam);
			this.WndProc(ref m);
			return m.Result.ToInt32();
		}

		// coredll GetCapture: the window of this process that holds the mouse capture, as the
		// windowing layer of Mono's System.Windows.Forms (XplatUI) knows it.
		private static IntPtr FindCapture()
		{
			Type xplatUI = typeof(Control).Assembly.GetType("System.Windows.Forms.XplatUI");
			MethodInfo grabInfo = xplatUI == null ? null : xplatUI.GetMethod("GrabInfo", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public);
			if (grabInfo == null)
				return IntPtr.Zero;
			object[] args = new object[3];
			grabInfo.Invoke(null, args);
			return (IntPtr)args[0];
		}
	}
}
