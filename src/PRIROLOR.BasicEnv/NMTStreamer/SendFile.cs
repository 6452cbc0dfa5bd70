/*
 * Streams files to a connected peer on one background thread. Callers enqueue SendFileJob items,
 * and the consumer thread takes them in order, reads each file in buffer-sized chunks and sends a
 * header followed by numbered segments over the current ISendMessage. The connect and disconnect
 * callbacks swap that sender and toggle an abort flag. Each segment waits for its completion
 * callback before the next one goes out. Pause and dispose queue a null stop marker and join the
 * thread, and Resume starts a new thread. Failures become status codes that are reported to the
 * job's error message id.
 */
using System;
using System.IO;
using System.Threading;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace NMTStreamer
{
	class SendFile : IDisposable, ISendFile, IStreamerNotification
	{
		bool m_disposed;
		ISendMessage m_sendMessage;
		/// <summary>
		/// Auto-reset signal that wakes the consumer when a job or the stop marker is queued; a Set
		/// with no waiter is kept until the next wait.
		/// </summary>
		AutoResetEvent m_consumerEvent;
		/// <summary>
		/// FIFO of pending jobs in which a null entry is the stop marker; guarded by
		/// m_jobListLocker.
		/// </summary>
		List<SendFileJob> m_jobList;
		Object m_jobListLocker;

		public SendFile()
		{
			m_sendMessage = null;

			m_consumerEvent = new AutoResetEvent(false);
			m_jobList = new List<SendFileJob>();
			m_jobListLocker = new Object();

			startConsumer();
		}

		#region IDisposable Members
		void IDisposable.Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if( !m_disposed )
			{
				if( disposing )
				{
					stopConsumer();
				}
				m_disposed = true;
			}
		}
		#endregion

		#region ISendFile Members
		SendFileQueueResult_type ISendFile.Enqueue(SendFileJob job, int QueueLimit)
		{
			return Enqueue(job, QueueLimit);
		}
		#endregion
		#region Consumer Thread
		Thread m_consumerThread;
		/// <summary>
		/// Id shared by one header and all of its segments; it advances once per file or segmented
		/// error and wraps before reaching MAX.
		/// </summary>
		ushort m_segmentMessageId;
		/// <summary>
		/// Scratch buffer holding ten segments' worth of data; it is created lazily and reused by
		/// the consumer thread for every job.
		/// </summary>
		byte [] m_readBuffer;
		/// <summary>
		/// Released by SendMessageComplete, by disconnect or by stop; sendFile blocks on it after
		/// each segment, so only one segment is outstanding at a time.
		/// </summary>
		AutoResetEvent m_waitSendComplete;
		/// <summary>
		/// Set on disconnect or stop to end the segment loops; cleared again on connect and on
		/// start.
		/// </summary>
		volatile bool m_abortSend;
		volatile bool m_IsPaused;	//  added just to track pause state


		/// <summary>
		/// Order matters here. The marker is queued first, then the abort flag and the send-wait
		/// release free a thread blocked mid-file, and the consumer event wakes an idle thread, so
		/// Join can return.
		/// </summary>
		private void stopConsumer()
		{
			lock(m_jobListLocker)
			{
				m_jobList.Add(null);
			}
			m_abortSend = true;
			m_waitSendComplete.Set();

			m_consumerEvent.Set();
			if( null != m_consumerThread )
			{
				m_consumerThread.Join();
			}
			FileLog.WriteLine(this, FileLog.Category.I, "Consumer thread terminated");
			m_IsPaused = true;
		}

		/// <summary>
		/// Builds a new thread on every call, so Resume after Pause runs a fresh consumer; the
		/// segment id restarts at MIN and the send-wait event is replaced.
		/// </summary>
		private void startConsumer()
		{
			m_consumerThread = new Thread(new ThreadStart(_ThreadRun));
			m_consumerThread.Name = "NMT Streamer File Sender";
			m_consumerThread.Priority = ThreadPriority.BelowNormal;

			m_segmentMessageId = StreamerConstants.SEND_FILE_SEGMENT_MESSAGE_ID_MIN;
			m_waitSendComplete = new AutoResetEvent(false);
			m_abortSend = false;

			FileLog.WriteLine(this, FileLog.Category.I, "Starting consumer thread...");
			m_consumerThread.Start();
			m_IsPaused = false;
		}

		void ISendFile.Pause()
		{
			stopConsumer();
		}

		void ISendFile.Resume()
		{
			startConsumer();
		}

		bool ISendFile.IsPaused
		{
			get { return m_IsPaused; }
		}

		#endregion
		#region IStreamerNotification Members
		/// <summary>
		/// Clearing the sender makes Enqueue report NotConnected and makes in-progress sends return
		/// at their next check; the Set releases any segment wait.
		/// </summary>
		void IStreamerNotification.OnDisconnect()
		{
			m_sendMessage = null;
			m_abortSend = true;
			m_waitSendComplete.Set();
		}

		/// <summary>
		/// Reset discards a completion signal left over from the disconnect so the next segment
		/// really waits; the queue is emptied of jobs from the previous connection.
		/// </summary>
		void IStreamerNotification.OnConnect(ISendMessage sm)
		{
			m_sendMessage = sm;
			m_abortSend = false;
			m_waitSendComplete.Reset();

			//  Kill any jobs in the background send thread from last time around
			lock (m_jobListLocker)
			{
				m_jobList.Clear();
			}
		}

		/// <summary>
		/// Incoming messages are ignored by this sender.
		/// </summary>
		void IStreamerNotification.OnMessage(uint idServicePoint, uint idMessage, byte[] payload)
		{
		}
		#endregion

		[DllImport("coredll.dll", SetLastError = true)]
		public static extern int CloseHandle(IntPtr hObject);

		[DllImport("coredll.dll", SetLastError = true, CharSet = CharSet.Unicode)]
		static extern IntPtr CreateFile(string lpFileName, uint dwDesiredAccess, uint dwShareMode, IntPtr lpSecurityAttributes, UInt32 dwCreationDisposition, UInt32 dwFlagsAndAttributes, IntPtr hTemplateFile);

		#region Private Methods
		/// <summary>
		/// The sender is read once so the connected check uses a single snapshot. For example, with
		/// QueueLimit 5 and 5 entries queued the result is QueueLimit; with 4 entries the job is
		/// added, Success is returned and the consumer is woken. A limit of 0 or less never accepts
		/// a job.
		/// </summary>
		private SendFileQueueResult_type Enqueue(SendFileJob job, int QueueLimit)
		{
			ISendMessage sm = m_sendMessage;
			SendFileQueueResult_type retVal = SendFileQueueResult_type.Error;
			int count = 0;
			if( null == sm )
			{
				retVal = SendFileQueueResult_type.NotConnected;
			}
			else
			{
				lock( m_jobListLocker )
				{
					count = m_jobList.Count;
					if( count < QueueLimit )
					{
						m_jobList.Add(job);
						++count;
						retVal = SendFileQueueResult_type.Success;
						m_consumerEvent.Set();
					}
					else
					{
						retVal = SendFileQueueResult_type.QueueLimit;
					}
				}
			}

			return retVal;
		}

		/// <summary>
		/// The read buffer holds ten segments, so each file read feeds up to ten segment messages.
		/// </summary>
		static readonly int m_ReadFactor = 10;

		/// <summary>
		/// The stop marker is checked before a job is taken, so stop wins over queued work; only
		/// the marker is removed and any remaining jobs stay queued. When the queue is empty, the
		/// thread sleeps on the consumer event.
		/// </summary>
		void _ThreadRun()
		{
			while (true)
			{
				SendFileJob job = null;
				lock (m_jobListLocker)
				{
					if (m_jobList.Count > 0)
					{
						if (m_jobList.Contains(null))
						{
							FileLog.WriteLine(this, FileLog.Category.I, string.Format("Stopping thread"));
							m_jobList.Remove(null);
							break;
						}
						job = m_jobList[0];
						m_jobList.RemoveAt(0);
					}
				}

				if (job == null)
				{
					m_consumerEvent.WaitOne();
				}
				else
				{
					sendFile(job);
				}
			}
		}

		/// <summary>
		/// Jobs with a file prefix get the segmented form. Other jobs get one 9-byte message:
		/// TimeBegin as an 8-byte long, then the status byte. Without a connection, nothing is
		/// sent.
		/// </summary>
		private void sendErrorMessage(SendFileJob job, EnmStreamerErrorCode errorCode)
		{
			if (null != job.GetFilePrefix)
			{
				sendErrorMessageSegmented(job, errorCode);
			}
			else
			{
				ISendMessage sm = m_sendMessage;
				if( null == sm )
				{
					return;
				}

				byte [] payload;
				using (MemoryStream ms = new MemoryStream())
				{
					using (BinaryWriter binWriter = new BinaryWriter(ms))
					{
						binWriter.Write(job.TimeBegin);
						binWriter.Write((byte)errorCode);
						payload = ms.ToArray();
					}
				}

				sm.SendMessage(job.ServicePoint, job.ErrorMessageId, payload, MessagePriority.Normal);
			}
		}

		/// <summary>
		/// Sends a header and one segment carrying the status byte plus, when a prefix exists, the
		/// file type byte. The only caller passes prefixed jobs, so the payload is 2 bytes there.
		/// No completion wait is used, and exceptions are only logged.
		/// </summary>
		private void sendErrorMessageSegmented(SendFileJob job, EnmStreamerErrorCode StatusCode)
		{
			try
			{
				// The id wraps before it reaches MAX: if MIN were 1 and MAX 4, successive ids
				// would run 2, 3, 1, 2.
				m_segmentMessageId++;
				if (StreamerConstants.SEND_FILE_SEGMENT_MESSAGE_ID_MAX == m_segmentMessageId)
				{
					m_segmentMessageId = StreamerConstants.SEND_FILE_SEGMENT_MESSAGE_ID_MIN;
				}

				if (null == m_readBuffer)
				{
					m_readBuffer = new byte[SegmentHeaderMessage.SegmentDataSize * m_ReadFactor];
				}

				uint payloadLen = 1;
				if (null != job.GetFilePrefix)
				{
					payloadLen++;
				}

				SegmentHeaderMessage hdr = new SegmentHeaderMessage
				(
					job.ServicePoint,
					job.ErrorMessageId,
					MessagePriority.Normal,
					m_segmentMessageId,
					job.TimeBegin,
					job.TimeEnd,
					payloadLen
				);

				ISendMessage sm = m_sendMessage;
				if( null == sm )
				{
					return;
				}
				sm.SendMessage(hdr);

				m_readBuffer[0] = (byte)StatusCode;
				if (null != job.GetFilePrefix)
				{
					m_readBuffer[1] = job.GetFilePrefix.FileType;
				}

				SegmentMessage segm = new SegmentMessage
				(
					job.ServicePoint,
					job.ErrorMessageId,
					MessagePriority.Normal,
					m_segmentMessageId,
					0,
					m_readBuffer,
					0,
					(int)payloadLen
				);

				ISendMessage sm1 = m_sendMessage;
				if( null == sm1 )
				{
					return;
				}
				sm1.SendMessage(segm);
			}
			catch (Exception e)
			{
            	FileLog.WriteLine(this, FileLog.Category.E, e.ToString());
			}
		}

		/// <summary>
		/// Polls by opening the file with no sharing, up to 30 times, sleeping one second after
		/// each sharing violation, so it waits about 30 seconds at most. A successful open closes
		/// the handle at once, and any other error returns without waiting.
		/// </summary>
		private void waitForFileCompletion(String filePath)
		{
			const uint GENERIC_READ = 0x80000000;
			const uint FILE_SHARE_NONE = 0x0;
			const uint OPEN_EXISTING = 3;
			IntPtr NULL = System.IntPtr.Zero;

			for (int i = 0; i < 30; i++)
			{
				IntPtr ptr = CreateFile(filePath, GENERIC_READ, FILE_SHARE_NONE, NULL, OPEN_EXISTING, 0, NULL);
				// -1 is INVALID_HANDLE_VALUE, the failure result of CreateFile.
				if ((int)ptr == -1)
				{
					int retVal = Marshal.GetLastWin32Error();
					// 32 (0x00000020) = ERROR_SHARING_VIOLATION 32 - The process cannot access the file because it is being used by another process.
					if (32 == retVal)
					{
						FileLog.WriteLine(this, "Waiting for " + filePath);
						Thread.Sleep(1000);
                    }
					else
                    {
						return;
					}
				}
				else
				{
					CloseHandle(ptr);
					return;
				}
			}
		}

		/// <summary>
		/// Runs on the consumer thread. It checks that the file exists, waits for the writer to
		/// release it, then validates the length: zero bytes, or a mismatch with a non-zero
		/// ExpectedFileSize, becomes an error code. Otherwise it reads buffer-sized chunks, sends
		/// the header once before the first chunk's segments, and sends each chunk as segments that
		/// wait for completion. Any non-success code is reported after the stream is closed.
		/// </summary>
		private void sendFile(SendFileJob job)
		{
			EnmStreamerErrorCode StatusCode = EnmStreamerErrorCode.Success;
			FileStream fs = null;
			bool deleteFile = false;

			try
			{
				m_segmentMessageId++;
				if (StreamerConstants.SEND_FILE_SEGMENT_MESSAGE_ID_MAX == m_segmentMessageId)
				{
					m_segmentMessageId = StreamerConstants.SEND_FILE_SEGMENT_MESSAGE_ID_MIN;
				}

				if (null == m_readBuffer)
				{
					m_readBuffer = new byte[SegmentHeaderMessage.SegmentDataSize * m_ReadFactor];
				}

				if (!File.Exists(job.FilePath))
				{
					StatusCode = EnmStreamerErrorCode.Error_FileNotFound;
				}
				else
				{
					// Wait for file to be closed
					waitForFileCompletion(job.FilePath);
                    fs = new FileStream(job.FilePath, FileMode.Open, FileAccess.Read, FileShare.None);
					if( 0 == fs.Length )
					{
						StatusCode = EnmStreamerErrorCode.Error_FileZeroByte;
					}
					else if ((0 != job.ExpectedFileSize) && (fs.Length != job.ExpectedFileSize))
					{
						StatusCode = EnmStreamerErrorCode.Error_UnexpectedFileLength;
					}
					else
					{
						ushort segmentNumber = 0;
						int iRead;
						int iHeaderSent = 0;
						do
						{
							// Pauses 200 ms before every buffer read, including the final read
							// that returns 0, which paces large files.
							Thread.Sleep(200);

							int size = (SegmentHeaderMessage.SegmentDataSize * m_ReadFactor);
							int offset = 0;
							// The first buffer gives up two bytes to the prefix, and iRead counts
							// them, so a 950-byte file yields a 952-byte chunk.
							if (segmentNumber == 0 && null != job.GetFilePrefix)
							{
								size -= 2;
								offset = 2;		// Add StatusCode and FileType to front of payload
								m_readBuffer[0] = job.GetFilePrefix.StatusCode;
								m_readBuffer[1] = job.GetFilePrefix.FileType;
								iRead = 2 + fs.Read(m_readBuffer, offset, size);
							}
							else
							{
								iRead = fs.Read(m_readBuffer, offset, size);
							}

							if( 0 == iHeaderSent )
							{
								// File the header out with the file size, etc.
								long fsSize = fs.Length;
								// Files above 104,857,600 bytes (100 MiB) throw here, and the
								// catch maps that to Error_Argument; the check runs only after the
								// first read.
								if( 1024*1024*100 < fsSize )
								{
									throw new ArgumentOutOfRangeException("Reached maximum file length");
								}
								// The header length includes the two prefix bytes, matching what
								// the segments carry.
								uint payloadLen = (uint)fsSize;
								if (null != job.GetFilePrefix)
								{
									payloadLen += 2;
								}

								SegmentHeaderMessage hdr = new SegmentHeaderMessage
								(
									job.ServicePoint,
									job.MessageId,
									MessagePriority.Low,
									m_segmentMessageId,
									job.TimeBegin,
									job.TimeEnd,
									payloadLen
								);

								ISendMessage sm = m_sendMessage;
								if (null == sm)
								{
									return;
								}
								sm.SendMessage(hdr);
							}
							++iHeaderSent;

							if( 0 != iRead )
							{
								int iOffset = 0;
								while( (iOffset < iRead) && !m_abortSend )
								{
									int length = SegmentHeaderMessage.SegmentDataSize;
									// Only the last, short piece of a chunk is trimmed. With a
									// segment size of 100 and iRead 352, the segments are 100,
									// 100, 100 and 352 % 100 = 52 bytes; segment numbers continue
									// across chunks.
									if( (iOffset + SegmentHeaderMessage.SegmentDataSize) > iRead )
									{
										length = iRead % SegmentHeaderMessage.SegmentDataSize;
									}

									SegmentMessage segm = new SegmentMessage
									(
										job.ServicePoint,
										job.MessageId,
										MessagePriority.Low,
										m_segmentMessageId,
										segmentNumber,
										m_readBuffer,
										iOffset,
										length
									);
									// This callback releases the wait below; without it the thread
									// would block until a disconnect or stop.
									segm.Complete = SendMessageComplete;

									ISendMessage sm = m_sendMessage;
									// Losing the connection mid-file returns without sending an
									// error message; the finally block still closes the stream.
									if( null == sm )
									{
										return;
									}
									sm.SendMessage(segm);
									m_waitSendComplete.WaitOne();

									iOffset += SegmentHeaderMessage.SegmentDataSize;
									++segmentNumber;
								}
							}

						} while( (iRead != 0) && !m_abortSend );
					}
				}
			}
			catch (Exception e)
			{
				// Exception types not listed keep Error_FileNotRead. DirectoryNotFoundException
				// and PathTooLongException derive from IOException, so they must be tested before
				// it. Only the IOException branch marks the file for deletion.
				int hr = Marshal.GetHRForException(e);
				FileLog.WriteLine(this, FileLog.Category.E, string.Format("Exception 0x{0}: {1}", hr.ToString("X"), e.ToString()));
				StatusCode = EnmStreamerErrorCode.Error_FileNotRead;
				if( e is System.IO.DirectoryNotFoundException )
				{
					StatusCode = EnmStreamerErrorCode.Error_DirectoryNotFound;
				}
				else if( e is System.IO.PathTooLongException )
				{
					StatusCode = EnmStreamerErrorCode.Error_PathTooLong;
				}
				else if( e is System.IO.IOException )
				{
					StatusCode = EnmStreamerErrorCode.Error_IOException;
					deleteFile = true;
				}
				else if( e is System.UnauthorizedAccessException )
				{
					StatusCode = EnmStreamerErrorCode.Error_FileSharingAccessViolation;
				}
				else if( e is OutOfMemoryException )
				{
					StatusCode = EnmStreamerErrorCode.Error_OutOfMemory;
				}
				else if( (e is ArgumentNullException) || (e is ArgumentException) || (e is ArgumentOutOfRangeException) )
				{
					StatusCode = EnmStreamerErrorCode.Error_Argument;
                }
			}
			finally
			{
				if (null != fs)
				{
					fs.Close();
				}
			}

			// Both steps run after the finally block has closed the stream, so the file is no
			// longer held open when it is deleted.
			if (EnmStreamerErrorCode.Success != StatusCode)
			{
				sendErrorMessage(job, StatusCode);
			}

			if (deleteFile)
			{
				// Deletion failures are logged and swallowed so the consumer thread keeps running.
				try
				{
					FileLog.WriteLine(this, FileLog.Category.I, "Deleting unreadable file " + job.FilePath);
					System.IO.File.Delete(job.FilePath);
				}
				catch (Exception e)
				{
					FileLog.WriteLine(this, FileLog.Category.E, e.ToString());
				}
			}
		}

		/// <summary>
		/// Assigned as each segment's Complete callback; setting the event releases the wait in
		/// sendFile.
		/// </summary>
		private void SendMessageComplete()
		{
			m_waitSendComplete.Set();
		}
		#endregion
	}
}
