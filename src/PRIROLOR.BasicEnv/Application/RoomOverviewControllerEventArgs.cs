using System;

namespace PRIROLOR.BasicEnv.Application{
	/// <summary>
	/// Summary description for RoomOverviewControllerEventArgs.
	/// </summary>
	public class RoomOverviewControllerEventArgs : EventArgs{
		/// <summary>
		/// Public mutable field; the constructor leaves it at zero until a sender assigns it.
		/// </summary>
		public int dropdownReason;
		
		public RoomOverviewControllerEventArgs(){
		}
	}
}
