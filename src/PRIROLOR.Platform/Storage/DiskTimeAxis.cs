using System;
using PRIROLOR.Platform.Data;
using PRIROLOR.Platform.Storage;

namespace PRIROLOR.Platform.Storage
{
	/// <summary>
	/// The DiskTimeAxis defines a "regular" time axis
	/// </summary>
	public class DiskTimeAxis : IStorageTimeAxis
	{
		/// <summary>
		/// Constructor with no initialization
		/// </summary>
		public DiskTimeAxis(DiskSignalGroup signalGroup)
		{
			// The sentinels -1 and DateTime.MinValue mark the axis as unconfigured for
			// IsConfigured.
			periodTime = -1;
			startTime = DateTime.MinValue;
			this.signalGroup = signalGroup;
		}
		
		/// <summary>
		/// Constructor that performs the initialization by copying the underlying values of the passed timeAxis.
		/// </summary>
		public DiskTimeAxis(DiskSignalGroup signalGroup, ITimeAxis timeAxis)
		{
			periodTime = timeAxis.PeriodTime;
			startTime = timeAxis.StartTime;
			this.signalGroup = signalGroup;
		}
		
		/// <summary>
		/// Constructor that performs the intialization with the passed storage values
		/// </summary>
		public DiskTimeAxis(DiskSignalGroup signalGroup, long periodTime, DateTime startTime)
		{
			this.periodTime = periodTime;
			this.startTime = startTime;
			this.signalGroup = signalGroup;
		}
		
		/// <summary>Get the start time of the axis</summary>
		public DateTime StartTime
		{
			get{ return startTime;}
			set{ startTime = value;}
		}//StartTime

		/// <summary>Get the period, i.e. stride</summary>
		public long PeriodTime
		{
			get{ return periodTime;}
			set{ periodTime = value;}
		}
			
		/// <summary>Get the signal group that owns this TimeAxis</summary>
		public ISignalGroup SignalGroup
		{
			get{ return signalGroup; }
		}
		
		/// <summary>Return true if the axis has been configured</summary>
		public bool IsConfigured
		{
			get
			{
				// Zero counts as a valid period; only a negative period or the minimum start time
				// means unconfigured.
				return (startTime != DateTime.MinValue && periodTime >= 0);
			}
		}

		/// <summary>Disk format storage for time axis property</summary>
		private DiskSignalGroup signalGroup;
		
		/// <summary>Disk format storage for time axis property</summary>
		private DateTime startTime;
		
		/// <summary>Disk format storage fot time axis property</summary>
	    private long periodTime;
	}//class DiskTimeAxis
}//namespace
