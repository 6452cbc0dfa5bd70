/*
 * Tests the remote-call layer of PRIROLOR.Platform.Communication: its BinaryFormatter (not the
 * .NET one), ChannelTcp message framing over loopback, and RemoteChannelAdmin calls between two
 * peers. A ChannelTcpAdmin listens on a port taken from FreePort and raises AcceptEvent with the
 * server-side channel of each connection; a ChannelTcp client then connects through
 * ConnectWithRetry. Received messages are put into BlockingCollections and awaited with timeouts,
 * so a lost message fails the test instead of hanging it. Each channel test disposes its clients
 * and stops listening in finally.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;
using PRIROLOR.Platform.Communication;
using Xunit;

namespace Tests.Platform
{
    /// <summary>The remote-call layer: its binary serialization and the TCP channel framing.</summary>
    public class RemotingTests
    {
        /// <summary>
        /// Sequential layout keeps X before Y in declared order for the struct that is written and
        /// read back by its Type below.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct Sample
        {
            public int X;
            public short Y;
        }

        [Fact]
        public void BinaryFormatterReadsBackWhatItWrote()
        {
            var formatter = new BinaryFormatter();
            byte[] buffer = new byte[4];    // too small on purpose: writing grows it
            int offset = 0;
            // Each Write may replace buffer with a larger array and moves offset past what it
            // wrote. Both are passed by ref for that reason.
            formatter.Write(-123456, ref buffer, ref offset);
            formatter.Write("Grüße", ref buffer, ref offset);
            // A null string is written as well, so that null and the text after it can both be
            // told apart when read back.
            formatter.Write((string)null, ref buffer, ref offset);
            formatter.Write(2.5, ref buffer, ref offset);
            formatter.Write(new[] { 1, -2, 3 }, ref buffer, ref offset);
            formatter.Write(typeof(Sample), new Sample { X = 7, Y = -9 }, ref buffer, ref offset);
            // Marks the end of the written data; the last assert checks that reading consumed
            // exactly this many bytes.
            int written = offset;

            offset = 0;
            formatter.Read(buffer, ref offset, out int number);
            formatter.Read(buffer, ref offset, out string text);
            // A null string must read back as null, not as an empty string.
            formatter.Read(buffer, ref offset, out string nullText);
            formatter.Read(buffer, ref offset, out double real);
            formatter.Read(buffer, ref offset, out int[] numbers);
            formatter.Read(buffer, ref offset, typeof(Sample), out object sample);

            Assert.Equal(-123456, number);
            Assert.Equal("Grüße", text);
            Assert.Null(nullText);
            Assert.Equal(2.5, real);
            Assert.Equal(new[] { 1, -2, 3 }, numbers);
            Assert.Equal(new Sample { X = 7, Y = -9 }, (Sample)sample);
            Assert.Equal(written, offset);
        }

        [Fact]
        public void ChannelDeliversEachMessageWholeAndInOrder()
        {
            int port = FreePort();
            var admin = new ChannelTcpAdmin(port, false);
            var received = new BlockingCollection<byte[]>();
            string acceptedName = null;
            // The handler runs for each accepted connection and subscribes to the server-side
            // channel. Received messages are collected in arrival order.
            admin.AcceptEvent += (sender, e) =>
            {
                acceptedName = e.Channel.Name;
                e.Channel.MessageReceivedEvent += (s, m) => received.Add(m.Message);
            };
            admin.StartListen();
            // "TestChannel" is the name the server side later reports through e.Channel.Name.
            var client = new ChannelTcp(admin, "TestChannel", port, new BinaryFormatter(), false);
            try
            {
                ConnectWithRetry(client);
                byte[][] messages =
                {
                    new byte[] { 1, 2, 3 },
                    Enumerable.Range(0, 100000).Select(i => (byte)i).ToArray(),    // larger than one 64 KiB block
                    new byte[] { 0x1b, 0, 0, 0, 0 },
                };
                foreach (byte[] message in messages)
                {
                    // Send gets an explicit length; here it is the whole array, including the
                    // 100000-byte message.
                    client.Send(message, message.Length);
                }

                foreach (byte[] message in messages)
                {
                    // Messages are taken in sending order, each within 10 s. This checks that the
                    // large message arrives whole and that none are merged or reordered.
                    Assert.True(received.TryTake(out byte[] got, 10000), "message not received");
                    Assert.Equal(message, got);
                }
                // acceptedName is set on the accept callback's thread; by now a message has
                // arrived over that connection.
                Assert.Equal("TestChannel", acceptedName);
            }
            finally
            {
                client.Dispose();
                admin.StopListen();
            }
        }

        [Fact]
        public void PreReleaseFormatReadsBackANullString()
        {
            var formatter = new BinaryFormatter();
            byte[] buffer = new byte[4];
            int offset = 0;
            // WriteString and ReadString are tested on their own: a null followed by "after" must
            // read back as null, then "after", with neither consuming the other's bytes.
            formatter.WriteString(null, ref buffer, ref offset);
            formatter.WriteString("after", ref buffer, ref offset);

            offset = 0;
            Assert.Null(formatter.ReadString(buffer, ref offset));
            Assert.Equal("after", formatter.ReadString(buffer, ref offset));
        }

        /// <summary>Answers only once the other side's call has arrived too, so both calls wait at once.</summary>
        class MeetingStub : IRemotingStub
        {
            /// <summary>
            /// The count of two is shared by the calls from both peers, since both sides use the
            /// same stub instance. Each Invoke signals and then waits up to 10 s for the other.
            /// </summary>
            public CountdownEvent Both = new CountdownEvent(2);
            public string ObjectName { get { return "Peer"; } }
            public object Object { get { return this; } }
            public void Invoke(string methodName, byte[] argBuffer, IFormatter formatter, ref byte[] answerBuffer, ref int answerBufferLength)
            {
                Both.Signal();
                Both.Wait(10000);
                // No answer data is returned; only the fact that each call completes is counted.
                answerBufferLength = 0;
            }
        }

        [Fact]
        public void CallsCrossingEachOtherBothGetTheirAnswer()
        {
            int port = FreePort();
            var admin = new ChannelTcpAdmin(port, false);
            // One table and one stub serve both sides, so both incoming calls meet at the same
            // CountdownEvent.
            var stubs = new Hashtable { { "Peer", new MeetingStub() } };
            RemoteChannelAdmin server = null;
            var accepted = new ManualResetEvent(false);
            admin.AcceptEvent += (sender, e) =>
            {
                // The server-side RemoteChannelAdmin is created on the accept callback. accepted
                // is set after it, so the test uses server only once it has been assigned.
                server = new RemoteChannelAdmin(e.Channel, stubs);
                accepted.Set();
            };
            admin.StartListen();
            var client = new ChannelTcp(admin, "TestChannel", port, new BinaryFormatter(), false);
            try
            {
                var clientSide = new RemoteChannelAdmin(client, stubs);
                ConnectWithRetry(client);
                Assert.True(accepted.WaitOne(10000), "connection not accepted");
                int answered = 0;
                // Each side calls the other on its own background thread, so both calls are
                // outstanding at once. A call that never returns does not keep the process alive.
                Thread[] calls = Array.ConvertAll(new[] { clientSide, server }, side => new Thread(() =>
                {
                    try
                    {
                        side.SendCall("Peer", "Meet", null, 0);
                        Interlocked.Increment(ref answered);
                    }
                    catch (Exception) { }
                }) { IsBackground = true });
                foreach (Thread call in calls) call.Start();
                // Join is bounded at 10 s per thread. The assert then counts whichever calls got
                // their answer.
                foreach (Thread call in calls) call.Join(10000);
                Assert.Equal(2, answered);
            }
            finally
            {
                client.Dispose();
                admin.StopListen();
            }
        }

        [Fact]
        public void AClientThatDisconnectsLeavesTheOtherClientFromItsHostConnected()
        {
            int port = FreePort();
            var admin = new ChannelTcpAdmin(port, false);
            var accepted = new BlockingCollection<IChannel>();
            var received = new BlockingCollection<byte[]>();
            admin.AcceptEvent += (sender, e) =>
            {
                e.Channel.MessageReceivedEvent += (s, m) => received.Add(m.Message);
                accepted.Add(e.Channel);
            };
            admin.StartListen();
            var first = new ChannelTcp(admin, "First", port, new BinaryFormatter(), false);
            var second = new ChannelTcp(admin, "Second", port, new BinaryFormatter(), false);
            try
            {
                ConnectWithRetry(first);
                // The first server channel is discarded. Because second connects only after this,
                // the next channel taken belongs to second.
                Assert.True(accepted.TryTake(out _, 10000), "first connection not accepted");
                ConnectWithRetry(second);
                Assert.True(accepted.TryTake(out IChannel secondServer, 10000), "second connection not accepted");
                var gone = new ManualResetEvent(false);
                // The handler is subscribed before second is disposed, so the disconnect event
                // cannot be missed.
                secondServer.DisconnectEvent += (s, e) => gone.Set();

                second.Dispose();
                Assert.True(gone.WaitOne(10000), "disconnect not seen");
                // Both server channels feed the same collection, but only first sends after the
                // disconnect. Anything received therefore came over the first connection.
                first.Send(new byte[] { 1, 2, 3 }, 3);

                Assert.True(received.TryTake(out byte[] got, 5000), "the first client's channel was closed");
            }
            finally
            {
                first.Dispose();
                second.Dispose();
                admin.StopListen();
            }
        }

        static int FreePort()
        {
            // Port 0 lets the operating system pick an unused port. It is read back from
            // LocalEndpoint and released by Stop, so ChannelTcpAdmin can bind it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        static void ConnectWithRetry(ChannelTcp client)
        {
            // The admin starts listening on its own thread.
            for (int attempt = 0; ; attempt++)
            {
                try
                {
                    client.Connect("127.0.0.1");
                    return;
                }
                catch (NoConnectionException) when (attempt < 50)
                {
                    Thread.Sleep(100);
                }
            }
        }
    }
}
