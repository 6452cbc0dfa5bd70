/*
 * Receives connection statistics: message counts, HTTP responses, socket error codes and
 * keep-alive round-trip times in milliseconds.
 */
namespace NMTStreamer
{
	public interface IConnectionInfo
	{
		void MessageCountIO(uint MessagesIn, uint MessagesOut);
		void HttpResponse(uint attempts, string response);
		void KeepAliveRoundTrip(int Time_ms);
		void WindowsSocket2ErrorCode(uint attempts, int ErrorCode);
	}
}
