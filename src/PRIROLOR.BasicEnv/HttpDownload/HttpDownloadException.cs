using System;

namespace HttpDownload {
	/// <summary>
	/// Carries an HttpDownloadErrorCode alongside the message.
	/// </summary>
	public class HttpDownloadException : Exception {
		private HttpDownloadErrorCode m_ErrorCode;
		public HttpDownloadErrorCode ErrorCode {
			get {
				return m_ErrorCode;
			}
		}

		/// <summary>
		/// Constructors that take no error code leave ErrorCode at Success, its default value of 0.
		/// </summary>
		public HttpDownloadException() {
		}

		/// <summary>
		/// The normal constructor
		/// </summary>
		/// <param name="ErrorCode">The specific error code for this exception</param>
		/// <param name="extendedInformation">The extended information that will ultimately be displayed on the UserInterface</param>
		public HttpDownloadException(HttpDownloadErrorCode ErrorCode, string extendedInformation)
			: base(extendedInformation) {
			this.m_ErrorCode = ErrorCode;
		}

		/// <summary>
		/// Constructor which automatically creates the error string
		/// </summary>
		/// <param name="extendedInformation">The extended information to be appended to the default error text</param>
		/// <param name="inner">The inner exception that was the cause for the exception</param>
		public HttpDownloadException(string extendedInformation, Exception inner) :
			base(extendedInformation, inner) {
		}

		/// <summary>
		/// The constructor in which to specify all aspects of the exception
		/// </summary>
		/// <param name="extendedInformation">The extended information to be appended to the default error text</param>
		/// <param name="ErrorCode">The specific error code for this exception</param>
		/// <param name="inner">The inner exception</param> 
		public HttpDownloadException(string extendedInformation, HttpDownloadErrorCode ErrorCode, Exception inner)
			: base(extendedInformation, inner) {
			this.m_ErrorCode = ErrorCode;
		}
	}
}
