namespace NMTStreamer
{
	///<summary>
	///Each node on the network is actually an ordered sequence of Streamer sessions
	///that become interconnected and allow send and receive over the network.
	///
	///The method here all are asynchronous, and actually come from the streamer
	///thread. The datastore handles an event of a non-null instance for this interface
	///to mean that the client is connected. When the instance of ISendMessage
	///is null that is the event that the client is disconnected.
	///</summary>
	public interface ISendMessage
	{
		///<summary>
		///This method is asynchronous. Calling this method does not guarantee
		///that the message will be sent by the network immediately. Any
		///call may return without throwing an exception. This method
		///will not, however, allow the network suite to find portions of the
		///stored message in an inconsistent state. 
		///</summary>
		void SendMessage(uint servicePoint, uint idMessage, byte[] payload, MessagePriority priority);
		
		/// <summary>
		/// Overload that sends an already built message.
		/// </summary>
		void SendMessage(StreamerMessage sm);
	}


}
