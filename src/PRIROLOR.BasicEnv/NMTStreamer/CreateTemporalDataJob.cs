namespace NMTStreamer
{
	/// <summary>
	/// Has no data of its own; queuing it is the whole request to start recording.
	/// </summary>
	internal class CreateTemporalDataJob : TemporalDataJob
	{

		///<summary>
		///Instrument will launch this job when due time is reach and
		///it should start recording
		///</summary>
		public CreateTemporalDataJob(JobCompleted jc)
			: base(jc)
		{
		}

		public override string ToString()
		{
			return "Create Temporal Data";
		}
	}

}
