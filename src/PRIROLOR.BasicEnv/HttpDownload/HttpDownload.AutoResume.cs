using System;
using System.IO;
using System.Net.Sockets;

namespace HttpDownload {
	internal partial class HttpDownload {
		/// <summary>
		/// Runs one task to its end. A connection that breaks, or a body cut short, is resumed from
		/// the bytes already on disk until MaxRetry failures follow one another (a segment that
		/// arrives whole sets retries back to 0). Http errors end the task at once.
		/// </summary>
		private HttpDownloadErrorCode AutoResumeExecute(IHttpDownloadTask task) {
			long completedDownload = 0;
			long totalDownload = 0;
			int retries = 0;
			DateTime start = DateTime.Now;
			while(true) {
				HttpDownloadErrorCode errorCode = HttpDownloadErrorCode.IOError;
				bool nextTask = false;
				try {
					Download(task, ref completedDownload, ref totalDownload, ref retries, ref nextTask);
					if(nextTask) {
						return HttpDownloadErrorCode.Success;
					}
					if(completedDownload == totalDownload) {
						double seconds = (DateTime.Now - start).TotalSeconds;
						foreach(IHttpDownloadListener listener in m_Listeners) {
							listener.Completed(task, seconds > 0 ? totalDownload / seconds : 0, seconds);
						}
						return HttpDownloadErrorCode.Success;
					}
				}
				catch(System.Threading.ThreadAbortException) {
					return HttpDownloadErrorCode.DownloadStopped;
				}
				catch(HttpDownloadException e) {
					return e.ErrorCode;
				}
				catch(SocketException e) {
					errorCode = SocketErrorCode(e.SocketErrorCode);
				}
				catch(IOException) {
				}
				retries++;
				if(retries > task.MaxRetry) {
					return errorCode;
				}
				foreach(IHttpDownloadListener listener in m_Listeners) {
					listener.Progress(task, completedDownload, totalDownload, retries, errorCode);
				}
			}
		}

		private static HttpDownloadErrorCode SocketErrorCode(SocketError error) {
			switch(error) {
				case System.Net.Sockets.SocketError.HostNotFound: return HttpDownloadErrorCode.SocketError_HostNotFound;
				case System.Net.Sockets.SocketError.NetworkDown: return HttpDownloadErrorCode.SocketError_NetworkIsDown;
				case System.Net.Sockets.SocketError.NetworkUnreachable: return HttpDownloadErrorCode.SocketError_NetworkUnreachable;
				case System.Net.Sockets.SocketError.TimedOut: return HttpDownloadErrorCode.SocketError_ConnectionTimedOut;
				case System.Net.Sockets.SocketError.ConnectionRefused: return HttpDownloadErrorCode.SocketError_ConnectionRefused;
				case System.Net.Sockets.SocketError.HostUnreachable: return HttpDownloadErrorCode.SocketError_NoRouteToHost;
				default: return HttpDownloadErrorCode.SocketError;
			}
		}
	}
}
