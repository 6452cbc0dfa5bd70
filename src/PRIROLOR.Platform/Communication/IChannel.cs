/*
 * Declares a connection to a remote peer that raises events on connect, on disconnect and for each
 * message sent or received. It exposes both endpoints and the formatter that encodes data, and
 * sends raw byte messages.
 */
using System;

namespace PRIROLOR.Platform.Communication
{
    public delegate void ChannelMessageDelegate(object sender, ChannelMessageEventArgs e);

	public interface IChannel : IDisposable
	{
		event EventHandler ConnectEvent;
		event EventHandler DisconnectEvent;
        event ChannelMessageDelegate MessageReceivedEvent;
        event ChannelMessageDelegate MessageSentEvent;

		void Close();
		int RemotePort { get; }
		string RemoteHostName { get; }
		IFormatter Formatter { get; }
		string LocalHostName { get; }
		int LocalPort { get; }
		string Name { get; }
        bool UpdateLastCommunicationTime { get; set; }

		/// <summary>
		/// Connect to a 'named' remote service
		/// </summary>
		/// <param name="remoteName">named service as "hostname:port"</param>
		void Connect(string remoteName);

		void Send(byte[] message, int length);
	}
}
