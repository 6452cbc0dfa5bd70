
namespace NMTStreamer
{
  // This job may be posted to the datastore to provoke a delay for performance testing the JobQueue
  internal class BusyJob : DatastoreJob
  {
    /// <summary>
    /// The delay is held in whole seconds and is only exposed to the job queue here.
    /// </summary>
    private int m_busySecs;

    public BusyJob(JobCompleted jc, int busySecs) : base(jc)
    {
      m_busySecs = busySecs;
    }

    public int BusySecs
    {
      get
      {
        return m_busySecs;
      }
    }
  }
}
