using System;

namespace PRIROLOR.BasicEnv.Application
{
	/// <summary>
	/// Number of garbage collections since Start, for the performance indicator.
	/// </summary>
	public static class GCCount
	{
		private static int startCount;
		private static bool running;

		public static void Start()
		{
			startCount = GC.CollectionCount(0);
			running = true;
		}

		public static void Stop()
		{
			running = false;
		}

		public static int m_Count
		{
			get { return running ? GC.CollectionCount(0) - startCount : 0; }
		}
	}
}
