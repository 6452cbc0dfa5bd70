/*
 * Adds no outputs or subscriptions of its own. Initialize runs the OutputsCPB wiring through
 * base.Initialize and clears a separate once-flag, and disposal forwards to the base in the same
 * order as OutputsCPB.
 */
using System;

namespace PRIROLOR.BasicEnv.Application
{
	public class OutputsLogging : OutputsCPB
	{
    private bool disposed = false;

    private bool initialize = true;

    public OutputsLogging()
      : base()
    {
    }

    internal override void Initialize()
    {
      base.Initialize();
      if (initialize)
      {
        initialize = false;
      }
    }

    ~OutputsLogging()
    {
      Dispose(false);
    }

    public override void Dispose()
    {
      GC.SuppressFinalize(this);
      Dispose(true);
    }

    protected override void Dispose(bool disposing)
    {
      base.Dispose(disposing);
      if (disposing)
      {
        disposed = true;
      }
    }
  }
}
