/*
 * Connection callbacks: OnConnect supplies the sender that OnDisconnect withdraws, and OnMessage
 * delivers payloads.
 */
namespace NMTStreamer
{
	public interface IStreamerNotification
	{
		void OnDisconnect();
		void OnConnect(ISendMessage sm);
		void OnMessage(uint idServicePoint, uint idMessage, byte[] payload);
	}
}
