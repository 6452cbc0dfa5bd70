using System;

namespace NMTStreamer
{
	/// <summary>
	/// Holds a collected payload together with its time span, channel and
	/// whether it has been committed.
	/// </summary>
	class CollectedPayload
	{
		/// <summary>
		/// This is plain state only. Nothing here checks that TimeBegin &lt;= TimeEnd or that
		/// Payload is non-null.
		/// </summary>
		public Byte[] Payload { get; set; }
		public Boolean Committed { get; set; }
		public Int64 TimeBegin { get; set; }
		public Int64 TimeEnd { get; set; }
		public EnmNoiseTypes IdChannel { get; set; }
	}
}
