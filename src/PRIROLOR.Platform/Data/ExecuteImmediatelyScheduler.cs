/*
 * Runs each work item synchronously on the calling thread, calling Execute again until it returns
 * false; one shared instance is available through TheScheduler.
 */
using System;

namespace PRIROLOR.Platform.Data 
{
  public class ExecuteImmediatelyScheduler : IScheduler, IDisposable 
  {
    static ExecuteImmediatelyScheduler theScheduler = new ExecuteImmediatelyScheduler();
    public static ExecuteImmediatelyScheduler TheScheduler 
    {
      get { return ExecuteImmediatelyScheduler.theScheduler; }
    }
    public void Ready(IExecute execute) 
    {
      while(execute.Execute()) 
      {  
      }
      return;
    }
    public void Dispose() 
    {
    }
  }
}
