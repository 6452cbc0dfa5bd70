/*
 * Passes the channel involved in an accepted remote connection to event handlers. ChannelTcp
 * creates this object once the peer's first frame has named the channel.
 */
namespace PRIROLOR.Platform.Communication
{
	using System;

	/// <summary>
	/// Event arguments used for event delegates of type ChannelAdminAcceptEventDelegate.
	/// The object is constructed by the class ChannelTcpAdmin when events occur for a remoting admin.
	/// </summary>
	public class ChannelAdminAcceptEventArgs : System.EventArgs
	{
		/// <summary>
		/// Channel being associated with the accept from a remote host
		/// </summary>
		public IChannel Channel {get {return channel;}}

		/// <summary>
		/// The channel is stored as given; no null check is made.
		/// </summary>
		public ChannelAdminAcceptEventArgs(IChannel channel)
		{
			this.channel = channel;
		}
		private IChannel channel;
	}
}
