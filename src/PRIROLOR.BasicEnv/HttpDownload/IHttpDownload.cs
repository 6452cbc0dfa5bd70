/*
 * Declares the public contract: the error codes, the downloader, the listener callbacks and the
 * task description. A caller adds listeners and tasks, then calls Start. The implementation
 * rejects these additions while it is running, and it reports progress and failure through the
 * listener methods.
 */
using System;

namespace HttpDownload {
	/// <summary>
	/// This enumeration defines the possible error codes returned from any call to a method in the Http class
	/// </summary> 
	public enum HttpDownloadErrorCode {
		Success = 0,
		// Generic error
        Error,
		// Http
		InvalidTask,
		InvalidUsage,
		InvalidHttpResponse,
		UnexpectedHttpStatusCode,
		// Socket
		SocketError,
		SocketError_HostNotFound,
		SocketError_NetworkIsDown,
		SocketError_NetworkUnreachable,
		SocketError_ConnectionTimedOut,
		SocketError_ConnectionRefused,
		SocketError_NoRouteToHost,
		/// <summary>
		/// Counting from Success = 0, this value is 13. The worker thread does not send Failed to
		/// listeners for this code.
		/// </summary>
		DownloadStopped,
		// I/O
		IOError = 15,
		Http404NotFound = 17
	}

    public interface IHttpDownload: IDisposable {
        void Start();
        void Stop();
        bool Running { get;}
        void AddListener(IHttpDownloadListener listener);
        void AddTask(IHttpDownloadTask task);
    }

    public interface IHttpDownloadListener {
        void Completed(IHttpDownloadTask Task, double TransferRate, double TransferTime);
        void Failed(IHttpDownloadTask task, HttpDownloadErrorCode errorCode);
        void Progress(IHttpDownloadTask Task, long Completed, long Total, int Retries, HttpDownloadErrorCode errorCode);
    }

    public interface IHttpDownloadTask {
        string URI { get; }
        string Label { get; }
        string DestinationFilePath { get; }
        int MaxRetry { get; }

        int Port { get; }
        string Host { get; }
        string LocalPath { get;}
    }
}
