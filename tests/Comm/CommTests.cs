/*
 * Runs the instrument's remote services on the loopback address and drives them as a client would:
 * the file service, the model facade, the discovery reply, the message channel and the REST
 * interface. RunServer creates a new application domain, builds a ServerHost inside it, lets the
 * test start one service there, runs the client part in the current domain and unloads the domain
 * in finally. ServerHost derives from MarshalByRefObject, so calls on it, including the Executed
 * counter, cross the domain boundary. StandIn builds interface proxies whose members return values
 * from a dictionary keyed by member name, so each service gets a model with only the members it
 * reads.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Text;
using System.Threading;
using PRIROLOR.BasicEnv.Application;
using PRIROLOR.BasicEnv.Communication;
using PRIROLOR.Platform.Communication;
using PRIROLOR.Platform.Utility;
using Xunit;

namespace Tests.Comm
{
    /// <summary>
    /// The instrument's remote access as a PC reaches it over 127.0.0.1: the file service, the
    /// model facade, discovery and the REST back end of the web pages.
    /// Both ends of the remote-call layer register their channel under one name in the process-wide
    /// RemotingAdmin, so the file service and model facade servers run in an application domain of their own.
    /// </summary>
    public class CommTests
    {
        [Fact]
        public void FileServiceStoresListsAndReturnsAFile()
        {
            // The folder is on the local disk both domains share, so the client names server paths
            // directly.
            string root = NewFolder();
            RunServer(host => host.StartFileService(root), () =>
            {
                // The client connects on port 40000 under the channel name that the proxy below
                // also uses.
                using (Connection connection = Connect(40000, "UpDownTest"))
                {
                    var files = new ProxyUpDownServer("UpDownTest", "UpDownloadObject");
                    // 100000 bytes of a repeating pattern, i*7 truncated to a byte, so a misplaced
                    // block would show in the comparison.
                    byte[] data = Enumerable.Range(0, 100000).Select(i => (byte)(i * 7)).ToArray();
                    string file = Path.Combine(root, "user", "a.bin");
                    string list = Path.Combine(root, "list.txt");

                    Assert.True(files.WriteDataToFileAtOnce(file, data));
                    // Writes the listing of the "user" folder to list.txt on the server; a
                    // positive return is taken as success.
                    Assert.True(files.ListDir("user", list, true) > 0);
                    string listing = Encoding.UTF8.GetString(files.ReadDataFromFileAtOnce(list, -1));
                    Assert.Equal(data, files.ReadDataFromFileAtOnce(file, -1));

                    // Listing fields are separated by "<*>"; the first holds the file path and the
                    // third its size in bytes.
                    string[] fields = listing.Trim().Split(new[] { "<*>" }, StringSplitOptions.None);
                    Assert.EndsWith("a.bin", fields[0]);
                    Assert.Equal("100000", fields[2]);
                }
            });
        }

        [Fact]
        public void FacadeReadsAParameterAndExecutesACommand()
        {
            int port = FreePort();
            // The user name and password given here are what the facade's Reset checks in the next
            // test.
            RunServer(host => host.StartRemote(port, "admin", "secret"), host =>
            {
                using (Connection connection = Connect(port, "FacadeTest"))
                {
                    var facade = new ProxyIModelFacade("FacadeTest", "ModelFacadeObject");
                    // The parameter is fetched by its index among the names of collection 0, so
                    // the test does not depend on parameter order.
                    int level = Array.IndexOf(facade.GetParameterNames(0), "Level");
                    string parameter = Encoding.UTF8.GetString(facade.GetParameter(0, level));
                    facade.CommandExecute("Count");

                    Assert.Contains("<Name>Level</Name>", parameter);
                    Assert.Contains("<Value>42</Value>", parameter);
                    Assert.Contains("Count", facade.GetCommandNames());
                    // Executed is read through the ServerHost proxy from the server domain, so 1
                    // shows the command ran there exactly once.
                    Assert.Equal(1, host.Executed);
                }
            });
        }

        [Fact]
        public void FacadeResetNeedsTheWebServerAccount()
        {
            int port = FreePort();
            RunServer(host => host.StartRemote(port, "admin", "secret"), () =>
            {
                using (Connection connection = Connect(port, "ResetTest"))
                {
                    var facade = new ProxyIModelFacade("ResetTest", "ModelFacadeObject");
                    // A wrong password must throw; the right one must return without an exception.
                    Assert.Throws<UnauthorizedAccessException>(() => facade.Reset("admin", "wrong"));
                    facade.Reset("admin", "secret");
                }
            });
        }

        [Fact]
        public void DiscoveryAnswersARequestForTheIPAddress()
        {
            // The server gets a free port as its first argument; the last argument is the "Lab"
            // location that the reply must carry.
            var server = new InstrumentDetectServer(FreePort(), 2250, "1234", null, null, "Lab");
            try
            {
                using (var client = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
                {
                    client.Client.ReceiveTimeout = 2000;
                    // The request text is zero-padded to 50 bytes.
                    byte[] request = new byte[50];
                    Encoding.ASCII.GetBytes("Request for IP address on B&K IDA frame").CopyTo(request, 0);
                    byte[] reply = null;
                    var from = new IPEndPoint(IPAddress.Any, 0);
                    // Up to 15 sends, each waiting up to 2 s, since the server may not listen yet;
                    // a timeout surfaces as SocketException and leads to the next attempt.
                    for (int attempt = 0; reply == null && attempt < 15; attempt++)
                    {
                        // The request goes to port 1024 on loopback, not to the port passed to the
                        // constructor.
                        client.Send(request, request.Length, new IPEndPoint(IPAddress.Loopback, 1024));
                        try { reply = client.Receive(ref from); }
                        catch (SocketException) { }
                    }

                    Assert.NotNull(reply);
                    // The reply must have exactly 368 bytes.
                    Assert.Equal(368, reply.Length);
                    string text = Encoding.ASCII.GetString(reply);
                    Assert.Contains("PRIROLOR2250-1234", text);
                    Assert.Contains("Lab", text);
                }
            }
            finally
            {
                server.Dispose();
            }
        }

        [Fact]
        public void UsbChannelDeliversEachMessageWholeAndInOrder()
        {
            int port = FreePort();
            var admin = new ChannelUsbAdmin(port);
            var received = new BlockingCollection<byte[]>();
            // Every channel the admin accepts gets a handler that queues each received message, so
            // the test thread takes them in arrival order.
            admin.AcceptEvent += (sender, e) => e.Channel.MessageReceivedEvent += (s, m) => received.Add(m.Message);
            admin.StartListen();
            var client = new ChannelUsb(admin, "UsbTest", port, new BinaryFormatter());
            try
            {
                // The admin opens its socket 15 s after StartListen.
                for (int attempt = 0; ; attempt++)
                {
                    // Retried every 100 ms up to 300 times, about 30 s, to cover the delayed
                    // socket; after that the exception propagates.
                    try { client.Connect("0.0.0.1"); break; }
                    catch (NoConnectionException) when (attempt < 300) { Thread.Sleep(100); }
                }
                // One tiny message and one of 100000 bytes, to check that a large message arrives
                // as one piece.
                byte[][] messages = { new byte[] { 1, 2, 3 }, Enumerable.Range(0, 100000).Select(i => (byte)i).ToArray() };
                foreach (byte[] message in messages)
                {
                    client.Send(message, message.Length);
                }

                foreach (byte[] message in messages)
                {
                    // Waits up to 10 s per message; comparing in send order checks both content
                    // and order.
                    Assert.True(received.TryTake(out byte[] got, 10000), "message not received");
                    Assert.Equal(message, got);
                }
            }
            finally
            {
                client.Close();
                admin.StopListen();
            }
        }

        [Fact]
        public void RestAnswersWithTheModelsParameterAndRejectsDeeperPaths()
        {
            int port = FreePort();
            // The REST parser takes only the model; the test hands it the free port through this
            // environment variable before creating it.
            Environment.SetEnvironmentVariable("REMOTEAPI_PORT", port.ToString());
            IParameter level = ParameterFactory.CreateScalarParameter("Level", ParameterDataType.Int32);
            level.ValueInt32 = 42;
            var setup = new ParameterCollection();
            setup.Add(level);
            var model = StandIn.For<IModel>(new Dictionary<string, object>
            {
                { "SetupParameters", setup },
                { "TemplateModel", StandIn.For<ITemplateModel>(new Dictionary<string, object> { { "MeasurementBusy", false } }) },
            });
            using (var rest = new RESTParser(model))
            using (var http = new WebClient())
            {
                string url = "http://127.0.0.1:" + port + "/REST/Setup/Level";
                // Only the first request is retried, because the listener may not be up yet; later
                // requests reach a running server.
                string answer = Retry(() => http.DownloadString(url));
                var error = Assert.Throws<WebException>(() => http.DownloadString(url + "/Extra"));

                // The answer is compared as exact JSON, so a change in spacing or field order
                // fails the test.
                Assert.Equal("{\"Parameters\":[{\"Name\":\"Level\",\"Value\":42,\"Undefined\":false}]}", answer);
                Assert.Equal(HttpStatusCode.NotFound, ((HttpWebResponse)error.Response).StatusCode);
                Assert.Contains("Unknown URI", new StreamReader(error.Response.GetResponseStream()).ReadToEnd());
            }
        }

        /// <summary>
        /// Calls up to 51 times, 100 ms apart, while the call throws WebException; on the 51st
        /// failure the filter is false and the exception reaches the caller.
        /// </summary>
        static T Retry<T>(Func<T> call)
        {
            // The listener and the parser's thread start on their own.
            for (int attempt = 0; ; attempt++)
            {
                try { return call(); }
                catch (WebException) when (attempt < 50) { Thread.Sleep(100); }
            }
        }

        /// <summary>
        /// Same retry scheme for NoConnectionException: up to 51 tries, 100 ms apart.
        /// </summary>
        internal static Connection Connect(int port, string channel)
        {
            for (int attempt = 0; ; attempt++)
            {
                try { return new Connection(port, channel, "127.0.0.1", false, false); }
                catch (NoConnectionException) when (attempt < 50) { Thread.Sleep(100); }
            }
        }

        static void RunServer(Action<ServerHost> start, Action client)
        {
            RunServer(start, host => client());
        }

        static void RunServer(Action<ServerHost> start, Action<ServerHost> client)
        {
            // The new domain copies the current setup, so it loads the same test assembly and can
            // create ServerHost.
            AppDomain domain = AppDomain.CreateDomain("server", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                // Because ServerHost derives from MarshalByRefObject, host is a proxy and its
                // methods run in the new domain.
                var host = (ServerHost)domain.CreateInstanceAndUnwrap(typeof(ServerHost).Assembly.FullName, typeof(ServerHost).FullName);
                start(host);
                client(host);
            }
            finally
            {
                // Unloading runs in finally, so the domain and the servers started in it go away
                // even when the client part fails.
                AppDomain.Unload(domain);
            }
        }

        static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// Binds port 0 to learn a free port from the system and releases it at once for the caller
        /// to bind again.
        /// </summary>
        internal static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }

    /// <summary>The instrument side, in its own application domain.</summary>
    public class ServerHost : MarshalByRefObject
    {
        /// <summary>
        /// Keeps each started server referenced for as long as the host's domain lives.
        /// </summary>
        readonly List<IDisposable> servers = new List<IDisposable>();
        CountCommand count;

        /// <summary>
        /// Read across the domain boundary; count is set only by StartRemote.
        /// </summary>
        public int Executed => count.Executed;

        public void StartFileService(string root)
        {
            // The file service is given a model whose TemplateModel is null.
            var model = StandIn.For<IModel>(new Dictionary<string, object> { { "TemplateModel", null } });
            var files = new UpDownSlmServer(root, model, false);
            files.Initialize();
            servers.Add(files);
        }

        public void StartRemote(int port, string user, string password)
        {
            IParameter level = ParameterFactory.CreateScalarParameter("Level", ParameterDataType.Int32);
            level.ValueInt32 = 42;
            var setup = new ParameterCollection();
            setup.Add(level);
            var commands = new CommandsList();
            commands.Add(count = new CountCommand());
            // The model offers the members the remote server reads: commands, three parameter
            // collections and persistent data holding the web server account; "add_Changed"
            // answers null, so subscribing to its Changed event succeeds and does nothing.
            var model = StandIn.For<IModel>(new Dictionary<string, object>
            {
                { "Commands", commands },
                { "SetupParameters", setup },
                { "OutputParameters", new ParameterCollection() },
                { "SystemParameters", new ParameterCollection() },
                { "PersistentData", StandIn.For<IPersistentData>(new Dictionary<string, object>
                    {
                        { "PasswordProtectBZ5503", true },
                        { "WebServerUserName", user },
                        { "WebServerPassword", password },
                        { "add_Changed", null },
                    }) },
            });
            // Kept in servers so the remote server lives until the domain is unloaded.
            servers.Add(new Remote(model, port));
        }

        class CountCommand : Command
        {
            public int Executed;

            public CountCommand() : base("Count") { }

            /// <summary>
            /// Counts executions; the test reads the number through ServerHost.Executed.
            /// </summary>
            public override void Execute() => Executed++;
        }
    }

    /// <summary>An interface whose properties answer the given values (the model's few members the parts read).</summary>
    class StandIn : RealProxy
    {
        /// <summary>
        /// Maps a member name to its value; a getter is looked up without its "get_" prefix, any
        /// other method by its full name.
        /// </summary>
        readonly Dictionary<string, object> values;

        StandIn(Type type, Dictionary<string, object> values) : base(type)
        {
            this.values = values;
        }

        /// <summary>
        /// Returns the transparent proxy cast to T; every call on it goes to Invoke.
        /// </summary>
        public static T For<T>(Dictionary<string, object> values) => (T)new StandIn(typeof(T), values).GetTransparentProxy();

        public override IMessage Invoke(IMessage message)
        {
            var call = (IMethodCallMessage)message;
            // For example, reading SetupParameters arrives as get_SetupParameters and is looked up
            // as "SetupParameters", while subscribing to Changed arrives as add_Changed.
            string name = call.MethodName.StartsWith("get_") ? call.MethodName.Substring(4) : call.MethodName;
            // A known name returns its value whatever the arguments; an unknown one returns a
            // NotSupportedException naming the method, which the caller sees thrown.
            return values.TryGetValue(name, out object value)
                ? new ReturnMessage(value, null, 0, call.LogicalCallContext, call)
                : new ReturnMessage(new NotSupportedException(call.MethodName), call);
        }
    }
}
