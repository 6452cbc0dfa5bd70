/*
 * Describes one file transfer for SendFile: the destination service point and message id, the file
 * path, the time range copied into the header, an optional two-byte prefix, the id used for error
 * reports and an expected length. All values are fixed at construction and exposed read-only.
 */
namespace NMTStreamer
{
	internal class SendFileJob
	{
        /// <summary>
        /// When present, StatusCode and FileType are sent ahead of the file bytes in the first
        /// segment, and failure reports switch to the segmented form carrying the status and
        /// FileType.
        /// </summary>
        internal class FilePrefix
        {
            public byte StatusCode { get; set; }
            public byte FileType { get; set; }
        }

        uint m_servicePoint;
		uint m_messageId;
		string m_filePath;
		MessagePriority m_priority;
		long m_timeBegin;
		long m_timeEnd;
        FilePrefix m_filePrefix;
		uint m_errorMessageId;
		/// <summary>
		/// Zero turns off the length check in SendFile. Any other value must equal the file length,
		/// or the job fails with Error_UnexpectedFileLength.
		/// </summary>
		long m_expectedFileSize;

        public SendFileJob(uint ServicePoint, uint MessageId, string FilePath, MessagePriority priority, long TimeBegin, long TimeEnd, FilePrefix filePrefix, uint errorMessageId, long expectedFileSize)
		{
			m_servicePoint = ServicePoint;
			m_messageId = MessageId;
			m_filePath = FilePath;
			m_priority = priority;
			m_timeBegin = TimeBegin;
			m_timeEnd = TimeEnd;
            m_filePrefix = filePrefix;
			m_errorMessageId = errorMessageId;
			m_expectedFileSize = expectedFileSize;
		}

		public uint ServicePoint
		{
			get { return m_servicePoint; }
		}

		public uint MessageId
		{
			get { return m_messageId; }
		}

		public string FilePath
		{
			get { return m_filePath; }
		}

		public MessagePriority Priority
		{
			get { return m_priority; }
		}

		public long TimeBegin
		{
			get { return m_timeBegin; }
		}

		public long TimeEnd
		{
			get { return m_timeEnd; }
		}

		public FilePrefix GetFilePrefix
        {
			get { return m_filePrefix; }
		}

		public uint ErrorMessageId
        {
			get { return m_errorMessageId; }
		}

		public long ExpectedFileSize
        {
			get {return m_expectedFileSize;}
		}
	}	//  End class SendFileJob
}	//  End namespace NMTStreamer
