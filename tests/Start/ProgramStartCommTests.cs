using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using PRIROLOR.BasicEnv.Application;
using PRIROLOR.BasicEnv.Communication;
using Tests.Comm;
using Xunit;

namespace Tests.Start
{
    /// <summary>
    /// Remote access as the program's Main starts it, on the instrument model of a copy of the factory
    /// data: a PC on 127.0.0.1 reads a setting through the model facade and runs a model command, stores,
    /// lists and fetches a file, and finds the instrument by discovery.
    /// </summary>
    public class ProgramStartCommTests : InstrumentTest
    {
        [Fact]
        public void ServersOfTheProgramsStartAnswerAClient()
        {
            int port = (int)InInstrument(null, "Serve");

            using (CommTests.Connect(port, "PcFacade"))
            {
                var facade = new ProxyIModelFacade("PcFacade", "ModelFacadeObject");
                int location = Array.IndexOf(facade.GetParameterNames(2), "LocationID");
                Assert.Contains("<Value><String>Lab 3</String></Value>", Encoding.UTF8.GetString(facade.GetParameter(2, location)));
                // The model's own rule answers: a job path must not be blank.
                Assert.Throws<ArgumentException>(() => facade.CommandExecute("SetCurrentJob", ""));
            }

            using (CommTests.Connect(40000, "PcFiles"))
            {
                var files = new ProxyUpDownServer("PcFiles", "UpDownloadObject");
                string usersRoot = files.GetLocalUsersRoot();
                string file = Path.Combine(usersRoot, "Users", "User", "fromPC.bin");
                string list = Path.Combine(usersRoot, "list.txt");
                byte[] data = Enumerable.Range(0, 3000).Select(i => (byte)i).ToArray();
                Assert.True(files.WriteDataToFileAtOnce(file, data));
                Assert.True(files.ListDir("Users", list, false) > 0);
                Assert.Contains("fromPC.bin<*>", Encoding.UTF8.GetString(files.ReadDataFromFileAtOnce(list, -1)));
                Assert.Equal(data, files.ReadDataFromFileAtOnce(file, -1));
            }

            using (var client = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                client.Client.ReceiveTimeout = 2000;
                byte[] request = Encoding.ASCII.GetBytes("Request for IP address on B&K IDA frame".PadRight(50, '\0'));
                string reply = null;
                var from = new IPEndPoint(IPAddress.Any, 0);
                for (int attempt = 0; reply == null && attempt < 15; attempt++)
                {
                    client.Send(request, request.Length, new IPEndPoint(IPAddress.Loopback, 1024));
                    try { reply = Encoding.ASCII.GetString(client.Receive(ref from)); }
                    catch (SocketException) { }
                }
                Assert.Contains("PRIROLOR2270-Unit7", reply);
                Assert.Contains("Lab 3", reply);
            }
        }

        InstrumentDetectServer detect;

        /// <summary>Starts the model and the servers as Main does, in the instrument's domain; the remote access port.</summary>
        public object Serve(string root)
        {
            File.WriteAllText(Path.Combine(root, "PersistentData.xml"),
                "<Settings><Value Name=\"InstrumentName\">Unit7</Value><Value Name=\"LocationID\">Lab 3</Value></Settings>");
            int port = CommTests.FreePort();
            Model = new Model(typeof(Program).Assembly, Program.ResourceContext, root, null, ModelMode.Instrument, ModelFlags.None, InstrumentTypes.Type2270);
            Remote remote = new Remote(Model, port);
            Model.ModelUsers.Add(remote);
            UpDownSlmServer upDown = new UpDownSlmServer(Model.PersistentData.MainTopDirectoryPath, Model, false);
            upDown.Initialize();
            detect = new InstrumentDetectServer(CommTests.FreePort(), 2270, Model.PersistentData.InstrumentName,
                remote.TheServerConnectionHandler, null, Model.PersistentData.LocationID);
            detect.UpDown = upDown.ConnectionHandler;
            return port;
        }
    }
}
