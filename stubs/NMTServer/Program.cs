// Stand-in for the remote noise monitoring server of the NMT streamer: runs StreamerServer on the
// loopback address until Enter is pressed. The streamer reaches it through its settings
// (ServerName, PortNumber, InstanceName system parameters).
using System;
using System.IO;
using NMTStreamer;

namespace NMTServer
{
    public static class Program
    {
        /// <summary>Arguments: port (0 takes a free one), instance name and, optionally, a terminal setup document to give.</summary>
        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: NMTServer PORT INSTANCE [SETUP.xml]");
                return 1;
            }
            using (StreamerServer server = new StreamerServer(int.Parse(args[0]), args[1]))
            {
                if (args.Length > 2)
                    server.Setup = new Setting(Guid.NewGuid(), StreamerServer.SetupType, DateTime.UtcNow.Ticks, 0, File.ReadAllBytes(args[2]));
                server.Start();
                Console.WriteLine("Listening on {0}:{1}, instance {2}", server.Address, server.Port, args[1]);
                Console.ReadLine();
            }
            return 0;
        }
    }
}
