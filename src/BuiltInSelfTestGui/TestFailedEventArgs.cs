using System;

namespace PRIROLOR.BasicEnv.Tools
{
	/// <summary>
	/// The arguments of a TestErrorHandler event
	/// </summary>
	class TestFailedEventArgs : System.EventArgs
	{
		/// <summary>
		/// This is the text passed to Log with the FAILED result.
		/// </summary>
		public readonly string Description;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="description">The test's description for circulating information to the respective event handlers</param>
		public TestFailedEventArgs(string description)
		{
			Description = description;
		}
	}
}
