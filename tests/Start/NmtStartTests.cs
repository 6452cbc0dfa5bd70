using System;
using System.IO;
using System.Reflection;
using NMTStreamer;
using PRIROLOR.BasicEnv.Application;
using PRIROLOR.Platform.Utility;
using Xunit;

namespace Tests.Start
{
    /// <summary>The program's start on the noise monitoring template, its streamer reaching the stand-in server.</summary>
    public class NmtStartTests : InstrumentTest
    {
        [Fact]
        public void NmtLoadsAndItsStreamerConnectsBehindTheLicenceCheck()
        {
            int[] r = (int[])InInstrument("Noise Monitoring", "Stream");
            Assert.Equal(1, r[0]);
            Assert.InRange(r[1], 1, 100);
            Assert.InRange(r[2], 1, 100);
        }

        /// <summary>
        /// Starts on the NMT template (its streamer refused at the licence check), sets the server in the program's
        /// settings and creates the streamer as CreateStreamer does after its check: streamer refused (1), handshakes answered, streamer connections (GET echoed, POST accepted).
        /// </summary>
        public int[] Stream(string root)
        {
            using (NMTServer.StreamerServer server = new NMTServer.StreamerServer(0, "nmt"))
            {
                server.Start();
                PowerOn(root);
                Model model = Model;
                int step = 0, refused = 0;
                Run(delegate
                    {
                        if (!Running || model.TemplateModel == null || model.TemplateModel.GetType().Name != "NMTModel") return false;
                        object machine = Machine;
                        switch (step)
                        {
                            case 0:
                                refused = Field(machine, "m_StreamerManager") == null ? 1 : 0;
                                model.SystemParameters["ServerName"].Value = "127.0.0.1";
                                model.SystemParameters["PortNumber"].Value = server.Port;
                                model.SystemParameters["InstanceName"].Value = "nmt";
                                model.SystemParameters["AutoConnect"].Value = NMTAutoConnect.No;
                                StreamerBehindLicenceCheck(machine);
                                step++; break;
                            case 1: return server.Handshakes >= 1 && server.Connections >= 1;
                        }
                        return false;
                    }, 60);
                return new int[] { refused, server.Handshakes, server.Connections };
            }
        }

        /// <summary>What MeasurementMachineNMT.CreateStreamer does after its licence check, on a data folder of its own (not the internal disk).</summary>
        void StreamerBehindLicenceCheck(object machine)
        {
            string path = Path.Combine(Path.GetTempPath(), "nmt-data-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            IParameterCollection system = Model.SystemParameters;
            StreamerManager streamer = new StreamerManager(system["ServerName"].ValueString, system["PortNumber"].ValueInt32, system["InstanceName"].ValueString,
                0x0E37, 'A', (ulong)Model.SetupParameters["BKSerialNumber"].ValueInt64, path, (IStreamerNotification)machine, (IConnectionInfo)machine,
                false, (uint)(system["DatastoreRetention"].ValueInt32 / (3600 * 24)), true, (NMTAutoConnect)system["AutoConnect"].Value == NMTAutoConnect.No, (int)Model.SlmGeneration);
            machine.GetType().GetField("m_StreamerManager", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(machine, streamer);
            ((IStreamerManager)streamer).RegisterDatasource((IDatasourceNotification)machine);
            ((IStreamerManager)streamer).StartStreamer();
            ((IStreamerManager)streamer).ReadyForMeasurementSetup();
            object acquisition = ((IStreamerManager)streamer).NoiseAcquisition;
            machine.GetType().GetProperty("NoiseAcquisition").SetValue(machine, acquisition);
            object buffer = machine.GetType().GetProperty("SlowDisplayBuffer").GetValue(machine);
            buffer.GetType().GetProperty("NoiseAcquisition").SetValue(buffer, acquisition);
        }
    }
}
