using System;

namespace PRIROLOR.Platform.Data
{
	/// <summary> 
	/// Summary description for Conditions.
	/// </summary> 
	public class StartStopCondition : ICondition
	{
		/// <summary>
		/// Returns true only if Active.
		/// </summary>
		public StartStopCondition(IEventHandler eventHandler)
		{
			myEventHandler = eventHandler;
		}


		/// <summary>
		/// Passes only while Active is true. Turning Active from false to true calls NewData at
		/// once, so waiting data is evaluated without another event.
		/// </summary>
		public bool TestCondition()
		{
			return active;
		}

		// Property handling Active 
		public bool Active
		{
			get
			{ 
				return active; 
			}
			// Set activate the condition.
			set
			{ 
				// Are we goint to Start Computing ?
				if (active != value)
				{ 
					// Yes, do we have anything to compute ?
					if (active = value) 
						myEventHandler.NewData();
				} 
			} 
		}
		// Private section

		private IEventHandler	myEventHandler;		// Associated EventHandler
		/// <summary>
		/// Starts inactive, so the block is never ready until Active is set.
		/// </summary>
		private bool active	= false;				// Active state, false = not active
	}
} // End of namespace
