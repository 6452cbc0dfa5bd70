using System;
using System.Net.Sockets;
using System.Threading;
using System.IO;
using System.Text;
using System.Collections.Generic;
using PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading;

namespace HttpDownload {
	internal partial class HttpDownload : IHttpDownload {

		public HttpDownload() {
			m_Running = false;
			m_Listeners = new System.Collections.Generic.List<IHttpDownloadListener>();
			m_Tasks = new System.Collections.Generic.Queue<IHttpDownloadTask>();
			m_BackgroundThread = null;
			// Each range request asks for m_cbSegment + 1 bytes because both ends of an HTTP byte
			// range are inclusive, e.g. bytes=0-20480 is 20481 bytes.
			m_cbSegment = 1024*20;
		}

		#region IHttpDownload Members

		/// <summary>
		/// Tasks and listeners must be added before this call, since the background thread reads
		/// both collections without locks.
		/// </summary>
		void IHttpDownload.Start() {
			if(m_Running) {
				throw new HttpDownloadException(HttpDownloadErrorCode.InvalidUsage, "Download is already started");
			}
			m_Running = true;
			// One response must fit here: up to 1024 bytes of headers plus a segment body. It is
			// reallocated on every Start because Stop releases it.
			m_responseBuffer = new byte[1024 + m_cbSegment];

			this.m_BackgroundThread = new PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread(new System.Threading.ThreadStart(ThreadRun));
			this.m_BackgroundThread.Priority = System.Threading.ThreadPriority.Lowest;
			this.m_BackgroundThread.Name = "Http Download";
			this.m_BackgroundThread.IsBackground = true;
			this.m_BackgroundThread.Start();
		}

		/// <summary>
		/// Aborts the worker and waits up to two seconds for it. It then drops queued tasks and
		/// listeners, so a restart needs both to be added again.
		/// </summary>
		private void Stop() {
			if(m_BackgroundThread != null) {
				m_BackgroundThread.Abort();
				m_BackgroundThread.Join(2000); // 2 second
				m_BackgroundThread = null;
				m_Running = false;
				m_responseBuffer = null;
				m_Tasks.Clear();
				m_Listeners.Clear();
			}
		}

		void IHttpDownload.Stop() {
			Stop();
		}

		bool IHttpDownload.Running {
			get {
				return m_Running;
			}
		}

		/// <summary>
		/// Listeners are accepted only while stopped. Adding the same instance twice is rejected.
		/// </summary>
		void IHttpDownload.AddListener(IHttpDownloadListener listener) {
			if(m_Running) {
				throw new HttpDownloadException(HttpDownloadErrorCode.InvalidUsage, "Cannot accept new listeners while running");
			}
			if(m_Listeners.Contains(listener)) {
				throw new HttpDownloadException(HttpDownloadErrorCode.InvalidUsage, "Already added");
			}
			m_Listeners.Add(listener);
		}

		/// <summary>
		/// Same rule as listeners: only while stopped, and a task already queued is rejected.
		/// </summary>
		void IHttpDownload.AddTask(IHttpDownloadTask task) {
			if(m_Running) {
				throw new HttpDownloadException(HttpDownloadErrorCode.InvalidUsage, "Cannot accept new listeners while running");
			}
			if(m_Tasks.Contains(task)) {
				throw new HttpDownloadException(HttpDownloadErrorCode.InvalidUsage, "Already added");
			}
			m_Tasks.Enqueue(task);
		}

		#endregion

		#region IDisposable Members

		public void Dispose() {
			Dispose(true);
			GC.SuppressFinalize(this); // Finalization is now unnecessary.
		}

		protected virtual void Dispose(bool disposing) {
			if(!m_disposed) {
				if(disposing) {
					// Dispose managed resources.
					Stop();
				}
				m_disposed = true;
			}
		}

		#endregion

		#region private
		private const int m_readTimeoutMs = 1000*20; // 20 seconds
		private volatile bool m_Running;			// This needs to be volatile because the thread
													// that sets this state is different than the
													// thread which runs the ThreadRun method
		private System.Collections.Generic.List<IHttpDownloadListener> m_Listeners;	// Unsynchronized
		private System.Collections.Generic.Queue<IHttpDownloadTask> m_Tasks;			// Unsynchronized, implemeted with a Queue
		private PRIROLOR.Platform.Utility.DotNETExtensions.System.Threading.Thread m_BackgroundThread;	// Background thread which runs the downloads,
																	// commences when the object is started.
																	// In order to support calls to Abort,
																	// PRIROLOR.Platform.Utility.DotNETExtensions wrapper class needs to be used
		private int m_cbSegment;	// actual: size of response segment sent via a single response
		private byte[] m_responseBuffer;	// Byte array which gets reused for each ::Read
		private int m_connectionRequests;
		private bool m_disposed;



		/// <summary>
		/// Runs queued tasks in order and stops at the first one that does not succeed, leaving
		/// later tasks in the queue. failedTask ends as the last task dequeued.
		/// </summary>
		private void ThreadRun() {
			HttpDownloadErrorCode errorCode = HttpDownloadErrorCode.Success;
			IHttpDownloadTask failedTask = null;

			while(errorCode == HttpDownloadErrorCode.Success && m_Tasks.Count > 0) {
				failedTask = m_Tasks.Dequeue();
				errorCode = AutoResumeExecute(failedTask);
			}

			// A stop is not reported to listeners as a failure.
			if(errorCode != HttpDownloadErrorCode.DownloadStopped && errorCode != HttpDownloadErrorCode.Success) {
				foreach(IHttpDownloadListener listener in m_Listeners) {
					listener.Failed(failedTask, errorCode);
				}
			}

			// Listeners are dropped after every run. m_Running is cleared last, so AddListener and
			// AddTask stay rejected until cleanup is done.
			m_Listeners.Clear();
			m_Running = false;

		}

		/// <summary>
		/// Removes any earlier copy so the download starts from byte zero, and requires a backslash
		/// in the full path. Any failure maps to InvalidTask, and an abort maps to DownloadStopped.
		/// </summary>
		private HttpDownloadErrorCode PrepareForDownload(IHttpDownloadTask task) {
			try {
				if(File.Exists(task.DestinationFilePath)) {
					File.Delete(task.DestinationFilePath);
				}
				string lastSegment = Path.GetFullPath(task.DestinationFilePath);
				int index = lastSegment.LastIndexOf('\\');
				if(-1 == index) {
					throw new HttpDownloadException(HttpDownloadErrorCode.InvalidTask, "Expecting path separator in destination path");
				}

			}
			catch(System.Threading.ThreadAbortException) {
				return HttpDownloadErrorCode.DownloadStopped;
			}
			catch(Exception) {
				return HttpDownloadErrorCode.InvalidTask;
			}
			return HttpDownloadErrorCode.Success;
		}

		private void Download(IHttpDownloadTask task, ref long completedDownload, ref long totalDownload, ref int retries, ref bool nextTask) {
			FileStream fs = null;
			TcpClient tcpClient = null;
			NetworkStream ns = null;
			long resumePosition = 0;

			try {
				// An existing file is treated as a partial download: its length is the first byte
				// still to fetch. Opening with FileShare.None fails while another handle holds the
				// file.
				if(File.Exists(task.DestinationFilePath)) {
					using(FileStream tempFs = new FileStream(task.DestinationFilePath, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.None)) {
						resumePosition = tempFs.Length;
					}
				}
				Directory.CreateDirectory(Path.GetDirectoryName(task.DestinationFilePath));

				// Append keeps the bytes already on disk, so fileStream.Length stays equal to the
				// next absolute byte position that RangeRequests checks.
				System.IO.FileMode fileMode =  resumePosition != 0 ? System.IO.FileMode.Append : System.IO.FileMode.Create;
				fs = new FileStream(task.DestinationFilePath, fileMode, System.IO.FileAccess.Write, System.IO.FileShare.None);
				// One connection carries the HEAD request and every range request of this call.
				Connect(task, ref tcpClient, ref ns);
				HeadRequest(tcpClient, ns, task, out totalDownload, out nextTask);
				// A 302 has queued a replacement task, so this one ends without writing anything.
				if(nextTask) {
					return;
				}
				if(!RangeRequests(tcpClient, ns, task, ref completedDownload, totalDownload, resumePosition, fs, ref retries)) {
					return;
				}
			}
			catch(Exception e) {
				throw e;
			}
			finally {
				if(fs != null) {
					fs.Close();
				}
				if(ns != null) {
					ns.Close();
					ns = null;
				}
				if(tcpClient != null) {
					tcpClient.Close();
					tcpClient = null;
				}
			}
		}

		/// <summary>
		/// Appends into m_responseBuffer after idxRead and advances idxRead, so repeated calls
		/// build one response. Without a stream timeout, the asynchronous read is bounded by
		/// m_readTimeoutMs and becomes an IOException.
		/// </summary>
		private int Read(NetworkStream ns, byte[] buffer, ref int idxRead) {
			int read = 0;
			if(ns.CanTimeout) {
				read = ns.Read(m_responseBuffer, idxRead, m_responseBuffer.Length - idxRead);
			}
			else {
				IAsyncResult asyncResult = ns.BeginRead(m_responseBuffer, idxRead, m_responseBuffer.Length - idxRead, null, null);
				bool isResponseReceived = asyncResult.AsyncWaitHandle.WaitOne(m_readTimeoutMs, false);
				if(!isResponseReceived) {
					throw new IOException("Read timeout");
				}
				read = ns.EndRead(asyncResult);
			}
			idxRead += read;
			return read;
		}

		/// <summary>
		/// Reads headers only. A 302 sets nextTask and leaves contentLength at 0. Otherwise 200 OK
		/// and Accept-Ranges: bytes are required.
		/// </summary>
		private void HeadRequest(TcpClient tcpClient, NetworkStream ns, IHttpDownloadTask task, out long contentLength, out bool nextTask) {
			contentLength = 0;
			nextTask = false;
			string headRequest =
				"HEAD " + task.LocalPath + " HTTP/1.1\r\n" +
				"Host: " + task.Host + "\r\n" +
				"\r\n";
			SendRequest(ns, headRequest);

			string response = "";
			int read = 0;
			int idxRead = 0;
			int iHeaders;
			// Read until we get all the headers
			do {
				// Read from the socket (if some data has already been read,
				// we start reading from idxRead, in order to complete the reception
				// of the headers)
				read = Read(ns, m_responseBuffer, ref idxRead);

				// Find the CRLF CRLF indicating the end of the response headers
				iHeaders = FindIndex(m_responseBuffer, idxRead, s_bytesCRLF2);
				if(iHeaders != -1) {
					// We got all the headers
					// We convert back the headers to string
					response = Encoding.ASCII.GetString(m_responseBuffer, 0, iHeaders + s_bytesCRLF2.Length);
					break;
				}
			} while(read > 0); // Read more until no more bytes are available

			// If we're trying to start a new download, ensure we received the 200 OK reponse and
			// the response contains the Accept-Ranges: bytes header
			string message;
			// If the peer closes before the blank line, response stays empty and the status lookup
			// below throws InvalidHttpResponse.
			int iReply = CheckResponse(response, "200 OK", 0, out message);
			if(-1 == iReply) {
				// Check for 302 page has been moved reponse
				string strStatusCode;
				// strStatusCode is the rest of the status line, e.g. "302 Found".
				GetResponseFieldValue(response, "HTTP/1.1 ", 0, out strStatusCode);
				if(strStatusCode.Contains("302")) {
					string strLocation;
					GetResponseFieldValue(response, "Location: ", 0, out strLocation);
					// The replacement keeps label and destination, gets the default MaxRetry, and
					// runs after every task already queued.
					m_Tasks.Enqueue(HttpDownloadFactory.CreateHttpDownloadTask(strLocation, task.Label, task.DestinationFilePath));
					nextTask = true;
					return;
				} else if(strStatusCode.Contains("404")) {
					throw new HttpDownloadException(HttpDownloadErrorCode.Http404NotFound, strStatusCode);
				} else {
					throw new HttpDownloadException(HttpDownloadErrorCode.UnexpectedHttpStatusCode, strStatusCode);
				}
			}
			CheckResponse(response, "Accept-Ranges: bytes", iReply);

			// Parse Content-Length value
			string strContentLength;
			GetResponseFieldValue(response, "Content-Length: ", iReply, out strContentLength);
			// Throws FormatException when the value is not a number.
			contentLength = long.Parse(strContentLength);
		}

		/// <summary>
		/// Fetches firstBytePos..lastBytePos and writes the body only once all of it is in the
		/// buffer. If the connection ends earlier, nothing is written and the method returns
		/// normally. RangeRequests then detects the short file.
		/// </summary>
		private void RangeRequest(TcpClient tcpClient, NetworkStream ns, IHttpDownloadTask task, long firstBytePos, long lastBytePos, long totalDownload, FileStream fileStream, ref int retries) {
			int contentLength = 0;
			string rangeRequest =
				"GET " + task.LocalPath + " HTTP/1.1\r\n" +
				"Host: " + task.Host + "\r\n" +
				"Range: bytes=" + firstBytePos + "-" + lastBytePos + "\r\n" +
				"\r\n";

			SendRequest(ns, rangeRequest);

			// We use the response headers
			string response = "";
			int read = 0;
			int idxRead = 0;
			bool gotHeaders = false;
			int iContent = 0;
			// Read the headers
			do {
				read = Read(ns, m_responseBuffer, ref idxRead);
				if(!gotHeaders) {
					int iHeaders = FindIndex(m_responseBuffer, idxRead, s_bytesCRLF2);
					if(iHeaders != -1) {
						// We got all the headers
						iContent = iHeaders + s_bytesCRLF2.Length;
						// We convert back the response headers headers to string
						response = Encoding.ASCII.GetString(m_responseBuffer, 0, iHeaders + s_bytesCRLF2.Length);
						gotHeaders = true;
						string message;
						// Both capitalisations of the reason phrase are accepted.
						int iResponse = CheckResponse(response, "206 Partial content", 0, out message);
						if(-1 == iResponse) {
							iResponse = CheckResponse(response, "206 Partial Content", 0, out message);
							if(-1 == iResponse) {
								throw new HttpDownloadException(HttpDownloadErrorCode.InvalidHttpResponse, message);
							}
						}

						string strContentLength;
						GetResponseFieldValue(response, "Content-Length: ", iResponse, out strContentLength);
						contentLength = int.Parse(strContentLength);
						// If we're requesting a range, ensure the content-length matches the length of requested range
						if(contentLength != (lastBytePos - firstBytePos) + 1) {
							throw new HttpDownloadException(HttpDownloadErrorCode.InvalidHttpResponse, "Unexpected Content-Length");
						}

						string strContentRange;
						GetResponseFieldValue(response, "Content-Range: bytes ", iResponse, out strContentRange);
						// "0-20480/100000" splits into 0, 20480 and 100000, and each part must
						// match the request and the HEAD length.
						string[] contentRanges = strContentRange.Split(new char[] { '-', '/' });
						if(3 != contentRanges.Length) {
							throw new HttpDownloadException(HttpDownloadErrorCode.InvalidHttpResponse, "Unexpected Content-Range reponse. Number of byte values");
						}
						if(long.Parse(contentRanges[0]) != firstBytePos) {
							throw new HttpDownloadException(HttpDownloadErrorCode.InvalidHttpResponse, "Unexpected Content-Range reponse. First byte position");
						}
						if(long.Parse(contentRanges[1]) != lastBytePos) {
							throw new HttpDownloadException(HttpDownloadErrorCode.InvalidHttpResponse, "Unexpected Content-Range reponse. Last byte position");
						}
						if(long.Parse(contentRanges[2]) != totalDownload) {
							throw new HttpDownloadException(HttpDownloadErrorCode.InvalidHttpResponse, "Unexpected Content-Range reponse. Total content length");
						}
					}
				}
				if(gotHeaders) {
					// We save the contentLength socket bytes of content
					// (after the header) in the output stream
					if((idxRead - iContent) == contentLength) {
						fileStream.Write(m_responseBuffer, iContent, contentLength);
						retries = 0; // Ok we were ale to retrieve all the bytes
						break;
					}
					else if((idxRead - iContent) > contentLength) {
						throw new HttpDownloadException(HttpDownloadErrorCode.InvalidHttpResponse, "Response content exceeded expected size");
					}
				}
			} while(read > 0);
		}
		
		// return false if the downloads were stopped.
		private bool RangeRequests(TcpClient tcpClient, NetworkStream ns, IHttpDownloadTask task, ref long completedDownload, long totalDownload, long resumePosition, FileStream fileStream, ref int retries) {
			// Segments start at the resume position and are clamped to the last byte. E.g. a total
			// of 30000 from 0 gives 0-20480, then 20481-29999.
			long firstBytePos = resumePosition;
			long lastBytePos = firstBytePos + m_cbSegment;
			if(lastBytePos > totalDownload - 1) {
				lastBytePos = totalDownload - 1;
			}

			long previousProgress = -1;

			// HTTP range downloading
			while(true) {
				RangeRequest(tcpClient, ns, task, firstBytePos, lastBytePos, totalDownload, fileStream, ref retries);

				// The file must end exactly after this segment. A body cut short leaves it shorter
				// and ends the task with false.
				if(lastBytePos + 1 != fileStream.Length) {
					return false;
				}
				completedDownload = lastBytePos + 1;
				// Integer percent, e.g. 20481 of 100000 gives 20.
				long percentComplete = (100 * completedDownload) / totalDownload;

				// Reports the first segment and the last one. Otherwise it reports only once the
				// percentage exceeds the last reported value by more than 5.
				if(((-1 == previousProgress)) || (completedDownload == totalDownload) || (percentComplete > (previousProgress + 5))) {
					previousProgress = percentComplete;
					foreach(IHttpDownloadListener listener in m_Listeners) {
						listener.Progress(task, completedDownload, totalDownload, 0, HttpDownloadErrorCode.Success);
					}
				}
				if(lastBytePos == (totalDownload - 1)) { // We had downloaded to the last byte. We're done
					return true;
				}
				else {
					// No more initial range to download. Next range. 
					firstBytePos = lastBytePos + 1;
					lastBytePos = firstBytePos + m_cbSegment;
					if(lastBytePos > totalDownload - 1)
						lastBytePos = totalDownload - 1;					
				}
			}
		}

		/// <summary>
		/// The request counter is per connection. The read timeout is set only where the stream
		/// supports it, and Read bounds the other case itself.
		/// </summary>
		private void Connect(IHttpDownloadTask task, ref TcpClient tcpClient, ref NetworkStream ns) {
			m_connectionRequests = 0;
			tcpClient = new TcpClient();
			tcpClient.Connect(task.Host, task.Port);
			ns = tcpClient.GetStream();
			if(ns.CanTimeout) {
				ns.ReadTimeout = m_readTimeoutMs;
			}
		}

		/// <summary>
		/// Requests are ASCII-encoded, so any other character in host or path is sent as '?'.
		/// </summary>
		private void SendRequest(NetworkStream ns, string s) {
			byte[] bytesMessage = Encoding.ASCII.GetBytes(s);
			ns.Write(bytesMessage, 0, bytesMessage.Length);
			m_connectionRequests++;
		}

		// Return the index of the 'fieldName' header if found in response, else throw an exception
		private int CheckResponse(string response, string fieldName, int startIndex) {
			int index = response.IndexOf(fieldName, startIndex);
			if(-1 == index) {
				throw new HttpDownloadException(HttpDownloadErrorCode.InvalidHttpResponse, "'" + fieldName + "' not found in response");
			}
			return index;
		}

		/// <summary>
		/// Same search as above, but a miss returns -1 with a message instead of throwing.
		/// </summary>
		private int CheckResponse(string response, string fieldName, int startIndex, out string errorMessage) {
			errorMessage = "";
			int index = response.IndexOf(fieldName, startIndex);
			if(-1 == index) {
				errorMessage = "'" + fieldName + "' not found in response";
			}
			return index;
		}

		/// <summary>
		/// Returns the text between fieldName and the next CRLF, e.g. "Content-Length: 512\r\n"
		/// gives "512". The match is case-sensitive, and either part missing throws
		/// InvalidHttpResponse.
		/// </summary>
		private void GetResponseFieldValue(string response, string fieldName, int startIndex, out string fieldValue) {
			int fieldIndex = CheckResponse(response, fieldName, startIndex);
			int lineEnd = response.IndexOf("\r\n", fieldIndex);
			if(-1 == lineEnd) {
				throw new HttpDownloadException(HttpDownloadErrorCode.InvalidHttpResponse, "CRLF not found in response");
			}
			fieldValue = response.Substring(fieldIndex + fieldName.Length, lineEnd - (fieldIndex + fieldName.Length));
		}

		/// <summary>
		/// Searches the current Byte Array with another Byte 
		/// Array for an exact match.
		/// </summary>
		/// <param name="Source"> 
		/// Search this instance.
		/// </param>
		/// <param name="ToFind"> 
		/// Find this pattern in Source.
		/// </param>
		/// <returns>
		/// The zero-based index position of ToFind if that 
		/// sequence is found, else -1.  
		/// If ToFind is not found, the method returns -1.
		/// </returns>
		private int FindIndex(byte[] Source, int endIndexSource, byte[] ToFind) {
			// Only the first endIndexSource bytes are searched and a match must lie wholly inside
			// them, so stale bytes later in the reused buffer are ignored.
			for(int Position = 0; Position < endIndexSource; Position++) {
				int i = 0;
				for(; i < ToFind.Length && Position+i < endIndexSource; i++) {
					if(Source[Position + i] != ToFind[i]) {
						break; // no match at this starting position
					}
				}

				if(i == ToFind.Length) {
					return Position; // found a match!
				}
			}
			return -1; // no match found
		}
		/// <summary>
		/// The empty line that ends HTTP headers.
		/// </summary>
		static private byte[] s_bytesCRLF2 = Encoding.ASCII.GetBytes("\r\n\r\n");

		#endregion
	}
}
