/*
 * Runs the program's start on the noise monitoring template inside an instrument test, with an
 * NMTServer.StreamerServer on the loopback as the streaming server. InInstrument gets the template
 * name and the name of a public method that takes the root folder. That method starts a server
 * with a setup, powers on, then drives a numbered step machine through Run, advancing one step per
 * pass once its condition holds. Reflection reaches private members of the measurement machine, so
 * the streamer is created and measuring starts the way the machine does after its licence check.
 * StreamerBehindLicenceCheck sets m_data, which Uncommitted reads, so the streamer must exist
 * before any stored reports are counted.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Mono.Data.Sqlite;
using System.Reflection;
using NMTStreamer;
using PRIROLOR.BasicEnv.Application;
using PRIROLOR.BasicEnv.Application.BasicEnv;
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
            // The indexes follow Stream's result: refused, handshakes, connections, realtime
            // levels, buffered short reports, resent short reports, resent half-second reports,
            // saved.
            int[] r = (int[])InInstrument("Noise Monitoring", "Stream");
            Assert.Equal(1, r[0]);
            // Handshakes and connections must be counted at least once, and a count of zero or
            // above 100 fails.
            Assert.InRange(r[1], 1, 100);
            Assert.InRange(r[2], 1, 100);
            // Each report count must be nonzero, and a count above 1000 fails.
            Assert.InRange(r[3], 1, 1000);
            Assert.InRange(r[4], 1, 1000);
            Assert.InRange(r[5], 1, 1000);
            Assert.InRange(r[6], 1, 1000);
            Assert.Equal(1, r[7]);
        }

        [Fact]
        public void RealtimeLevelsGoOnWithOnlyOneFrequencyWeighting()
        {
            // OneWeighting gives 1 only if realtime levels kept arriving after the second
            // weighting was cleared.
            Assert.Equal(1, (int)InInstrument("Noise Monitoring", "OneWeighting"));
        }

        [Fact]
        public void HalfSecondLevelsOfALoneBWeightingGoOutAsTheSecondTypesAsOneSecondLevelsDo()
        {
            // LoneBWeighting gives 1 only if new half-second rows appeared under the second type
            // and none under the first.
            Assert.Equal(1, (int)InInstrument("Noise Monitoring", "LoneBWeighting"));
        }

        /// <summary>
        /// Data folder of the streamer, set by StreamerBehindLicenceCheck and scanned by
        /// Uncommitted; it is null until a streamer is created.
        /// </summary>
        string m_data;

        /// <summary>
        /// Starts on the NMT template (its streamer refused at the licence check), sets the server in the program's
        /// settings and creates the streamer as CreateStreamer does after its check; the server gives it a setup (realtime
        /// levels, half-second Leq, one-minute short reports). Measures behind the check, stops the server and starts another
        /// on its port: streamer refused (1), handshakes answered, streamer connections, realtime levels received while
        /// measuring, short reports buffered in SQLite while the server is away, short and half-second reports resent, its setup saved to the template (1).
        /// </summary>
        public int[] Stream(string root)
        {
            // The setup's time is one day back; the same setting is handed to the restarted
            // server, so both servers give the streamer the same setup.
            Setting setup = new Setting(Guid.NewGuid(), NMTServer.StreamerServer.SetupType, DateTime.UtcNow.AddDays(-1).Ticks, 0, Encoding.UTF8.GetBytes(
                "<TerminalSetup><WeightingFilter>A</WeightingFilter><HalfSecond>true</HalfSecond><RecordingMode>Off</RecordingMode>" +
                "<Short><Duration>60</Duration><L>1</L><L>10</L><L>50</L><L>90</L><L>99</L></Short>" +
                "<MeasurementControl><type id=\"8\" measure=\"true\"/><type id=\"72\" measure=\"true\"/><type id=\"3\" measure=\"true\"/></MeasurementControl>" +
                "<UploadControl><type id=\"8\" send=\"true\"/><type id=\"72\" send=\"true\"/><type id=\"3\" send=\"true\"/></UploadControl></TerminalSetup>"));
            // The port is read back after Start; restarted stays null until step 3.
            NMTServer.StreamerServer server = new NMTServer.StreamerServer(0, "nmt") { Setup = setup }, restarted = null;
            server.Start();
            int port = server.Port;
            // Powering on follows server start, so the server is listening before the streamer is
            // created in step 0.
            PowerOn(root);
            Model model = Model;
            // The step machine advances one case per pass; the counters keep the values that are
            // returned at the end.
            int step = 0, refused = 0, handshakes = 0, connections = 0, received = 0, buffered = 0, saved = 0;
            // Counts reports of a type that arrived marked Segmented on a server, and gives 0
            // while that server is still null.
            Func<NMTServer.StreamerServer, EnmNoiseTypes, int> resent = (s, type) => s == null ? 0 : s.Reports.Count(r => r.Type == type && r.Segmented);
            // Each pass returns false until its condition holds; no step runs until the program is
            // running on an NMTModel template. Run's limit here is 210.
            Run(delegate
                {
                    if (!Running || model.TemplateModel == null || model.TemplateModel.GetType().Name != "NMTModel") return false;
                    object machine = Machine;
                    switch (step)
                    {
                        case 0:
                            // A missing m_StreamerManager right after start means CreateStreamer
                            // stopped at its check, so refused becomes 1.
                            refused = Field(machine, "m_StreamerManager") == null ? 1 : 0;
                            // The private ModelSaveTemplate is invoked before the server settings
                            // change, and its bool result becomes saved.
                            saved = (bool)typeof(Model).GetMethod("ModelSaveTemplate", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(model, null) ? 1 : 0;
                            model.SystemParameters["ServerName"].Value = "127.0.0.1";
                            model.SystemParameters["PortNumber"].Value = port;
                            model.SystemParameters["InstanceName"].Value = "nmt";
                            // The streamer is built with AutoConnect No, which
                            // StreamerBehindLicenceCheck passes on as true.
                            model.SystemParameters["AutoConnect"].Value = NMTAutoConnect.No;
                            StreamerBehindLicenceCheck(machine);
                            step++; break;
                        case 1:
                            // Measuring waits until the server has seen at least one handshake and
                            // one connection.
                            if (server.Handshakes < 1 || server.Connections < 1) break;
                            MeasureBehindLicenceCheck(machine);
                            step++; break;
                        case 2:
                            // The step stays here until at least one realtime level has reached
                            // the server.
                            received = server.Reports.Count(r => r.Type == EnmNoiseTypes.REALTIME_LEQ);
                            if (received == 0) break;
                            // Handshakes and connections are read before Stop, so they count only
                            // the first server.
                            handshakes = server.Handshakes; connections = server.Connections;
                            server.Stop();
                            step++; break;
                        case 3:
                            // With the server away, short reports stay uncommitted in SQLite; the
                            // step waits for at least one.
                            buffered = Uncommitted(EnmNoiseTypes.SHORT_REPORT_TYPE);
                            if (buffered == 0) break;
                            // The new server takes the first one's port and setup, so the streamer
                            // reaches it with unchanged settings.
                            restarted = new NMTServer.StreamerServer(port, "nmt") { Setup = setup };
                            restarted.Start();
                            step++; break;
                        // Finished once the restarted server holds both short and half-second
                        // reports marked Segmented.
                        case 4: return resent(restarted, EnmNoiseTypes.SHORT_REPORT_TYPE) > 0 && resent(restarted, EnmNoiseTypes.LEQ_HALF_SECOND_REPORT_TYPE) > 0;
                    }
                    return false;
                }, 210);
            if (restarted != null) restarted.Stop();
            // The order must match the indexes asserted by the test.
            return new int[] { refused, handshakes, connections, received, buffered, resent(restarted, EnmNoiseTypes.SHORT_REPORT_TYPE), resent(restarted, EnmNoiseTypes.LEQ_HALF_SECOND_REPORT_TYPE), saved };
        }

        /// <summary>
        /// Streams as Stream does, measures and, once realtime levels arrive, gives the display buffer one frequency weighting
        /// (the second none): realtime levels go on (1).
        /// </summary>
        public int OneWeighting(string root)
        {
            // This setup measures and sends a single type, with no short reports.
            NMTServer.StreamerServer server = new NMTServer.StreamerServer(0, "nmt") { Setup = new Setting(Guid.NewGuid(), NMTServer.StreamerServer.SetupType, DateTime.UtcNow.AddDays(-1).Ticks, 0,
                Encoding.UTF8.GetBytes("<TerminalSetup><WeightingFilter>A</WeightingFilter><HalfSecond>true</HalfSecond><RecordingMode>Off</RecordingMode>" +
                "<MeasurementControl><type id=\"8\" measure=\"true\"/></MeasurementControl><UploadControl><type id=\"8\" send=\"true\"/></UploadControl></TerminalSetup>")) };
            server.Start();
            PowerOn(root);
            Model model = Model;
            int step = 0, received = 0;
            // Counts the realtime levels the server has received so far.
            Func<int> levels = () => server.Reports.Count(r => r.Type == EnmNoiseTypes.REALTIME_LEQ);
            Run(delegate
                {
                    if (!Running || model.TemplateModel == null || model.TemplateModel.GetType().Name != "NMTModel") return false;
                    object machine = Machine;
                    switch (step)
                    {
                        case 0:
                            model.SystemParameters["ServerName"].Value = "127.0.0.1";
                            model.SystemParameters["PortNumber"].Value = server.Port;
                            model.SystemParameters["InstanceName"].Value = "nmt";
                            model.SystemParameters["AutoConnect"].Value = NMTAutoConnect.No;
                            StreamerBehindLicenceCheck(machine);
                            step++; break;
                        case 1:
                            if (server.Handshakes < 1 || server.Connections < 1) break;
                            MeasureBehindLicenceCheck(machine);
                            step++; break;
                        case 2:
                            // The weighting is changed only after at least one level has arrived.
                            if (levels() == 0) break;
                            ((NMTDisplayBuffer)Field(machine, "slowDisplayBuffer")).FrequencyWeighting2 = FreqWeight.NoFreqWeight;
                            // The baseline is taken right after the change.
                            received = levels();
                            step++; break;
                        // More than two further levels are needed: with received at 5, levels()
                        // must reach 8.
                        case 3: return levels() > received + 2;
                    }
                    return false;
                }, 120);
            server.Stop();
            // The same test is repeated after Stop, so a run that reached Run's limit gives 0.
            return levels() > received + 2 ? 1 : 0;
        }

        /// <summary>
        /// Streams and measures as OneWeighting does, storing half-second Leq of both types; once realtime levels arrive, gives
        /// the display buffer B and no second weighting: the next minute is stored under the second type only (1).
        /// </summary>
        public int LoneBWeighting(string root)
        {
            // Three types are measured but only one is sent, so the half-second rows of both types
            // stay uncommitted in the data folder.
            NMTServer.StreamerServer server = new NMTServer.StreamerServer(0, "nmt") { Setup = new Setting(Guid.NewGuid(), NMTServer.StreamerServer.SetupType, DateTime.UtcNow.AddDays(-1).Ticks, 0,
                Encoding.UTF8.GetBytes("<TerminalSetup><WeightingFilter>A</WeightingFilter><HalfSecond>true</HalfSecond><RecordingMode>Off</RecordingMode>" +
                "<MeasurementControl><type id=\"8\" measure=\"true\"/><type id=\"72\" measure=\"true\"/><type id=\"63\" measure=\"true\"/></MeasurementControl>" +
                "<UploadControl><type id=\"8\" send=\"true\"/></UploadControl></TerminalSetup>")) };
            server.Start();
            PowerOn(root);
            Model model = Model;
            int step = 0, first = 0, second = 0;
            bool flushed = false;
            // Rows added since step 3's baseline; with a baseline of 40 and 40 rows now, this is
            // 0.
            Func<int> firstAdded = () => Uncommitted(EnmNoiseTypes.LEQ_HALF_SECOND_REPORT_TYPE) - first;
            Func<int> secondAdded = () => Uncommitted(EnmNoiseTypes.LEQ2_HALF_SECOND_REPORT_TYPE) - second;
            // The streamer collects these reports in memory; a flush stores them.
            Func<object, IDatastore> datastore = machine => ((IStreamerManager)Field(machine, "m_StreamerManager")).Datastore;
            // Run's limit here is 180.
            Run(delegate
                {
                    if (!Running || model.TemplateModel == null || model.TemplateModel.GetType().Name != "NMTModel") return false;
                    object machine = Machine;
                    switch (step)
                    {
                        case 0:
                            model.SystemParameters["ServerName"].Value = "127.0.0.1";
                            model.SystemParameters["PortNumber"].Value = server.Port;
                            model.SystemParameters["InstanceName"].Value = "nmt";
                            model.SystemParameters["AutoConnect"].Value = NMTAutoConnect.No;
                            StreamerBehindLicenceCheck(machine);
                            step++; break;
                        case 1:
                            if (server.Handshakes < 1 || server.Connections < 1) break;
                            MeasureBehindLicenceCheck(machine);
                            step++; break;
                        case 2:
                            if (server.Reports.Count(r => r.Type == EnmNoiseTypes.REALTIME_LEQ) == 0) break;
                            NMTDisplayBuffer buffer = (NMTDisplayBuffer)Field(machine, "slowDisplayBuffer");
                            buffer.FrequencyWeighting = FreqWeight.B;
                            buffer.FrequencyWeighting2 = FreqWeight.NoFreqWeight;
                            // Reports collected before the weighting change are flushed first; the
                            // callback sets flushed, so the baselines in step 3 include them.
                            datastore(machine).Enqueue(new FlushCollectionJob(job => flushed = true, true));
                            step++; break;
                        case 3:
                            if (!flushed) break;
                            // The baselines exclude rows of the old weighting from the later
                            // comparison.
                            first = Uncommitted(EnmNoiseTypes.LEQ_HALF_SECOND_REPORT_TYPE);
                            second = Uncommitted(EnmNoiseTypes.LEQ2_HALF_SECOND_REPORT_TYPE);
                            step++; break;
                        case 4:
                            // Each pass of step 4 enqueues another flush and ends once either type
                            // has grown past its baseline.
                            datastore(machine).Enqueue(new FlushCollectionJob(job => { }, true));
                            return firstAdded() + secondAdded() > 0;
                    }
                    return false;
                }, 180);
            server.Stop();
            // Gives 1 only when rows came under the second type alone.
            return secondAdded() > 0 && firstAdded() == 0 ? 1 : 0;
        }

        /// <summary>Reports of the type stored in the streamer's temporal data and not committed by a server.</summary>
        int Uncommitted(EnmNoiseTypes type)
        {
            int count = 0;
            // Every temporaldata*.db in the data folder is counted; with no such file the result
            // is 0. Pooling=False lets each connection release its file when disposed.
            foreach (string file in Directory.GetFiles(m_data, "temporaldata*.db"))
                using (SqliteConnection cnn = new SqliteConnection("Data Source=" + file + ";Version=3;Pooling=False"))
                {
                    cnn.Open();
                    using (SqliteCommand cmd = cnn.CreateCommand())
                    {
                        // Counts uncommitted rows whose idChannel equals the enum's integer value.
                        cmd.CommandText = "SELECT COUNT(*) FROM TemporalData WHERE committed=0 AND idChannel=?";
                        cmd.Parameters.Add(new SqliteParameter { Value = (int)type });
                        count += Convert.ToInt32(cmd.ExecuteScalar());
                    }
                }
            return count;
        }

        /// <summary>What MeasurementMachineNMT.PauseContinue does after its licence check: the transition between Enter and Leave, then the display buffer runs.</summary>
        static void MeasureBehindLicenceCheck(object machine)
        {
            // The transition is done between Enter and Leave, in that order, as the machine does
            // it.
            machine.GetType().GetMethod("Enter", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(machine, null);
            ((NMTMeasurementStateMachine)Field(machine, "stateMachine")).DoTransition(NMTMeasurementStateMachine.StateTransitions.PauseContinue);
            machine.GetType().GetMethod("Leave", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(machine, null);
            object buffer = Field(machine, "slowDisplayBuffer");
            // Clearing SuspendUpdate lets the display buffer run, which the realtime levels of the
            // tests wait on.
            buffer.GetType().GetProperty("SuspendUpdate").SetValue(buffer, false);
        }

        /// <summary>What MeasurementMachineNMT.CreateStreamer does after its licence check, on a data folder of its own (not the internal disk).</summary>
        void StreamerBehindLicenceCheck(object machine)
        {
            // Each call makes a fresh folder under the temp path and points m_data at it, so
            // counts never include another run's files.
            string path = m_data = Path.Combine(Path.GetTempPath(), "nmt-data-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            IParameterCollection system = Model.SystemParameters;
            // The streamer takes the server, port and instance from the system settings set in
            // step 0. DatastoreRetention is divided by 3600 * 24, so 172800 gives 2.
            StreamerManager streamer = new StreamerManager(system["ServerName"].ValueString, system["PortNumber"].ValueInt32, system["InstanceName"].ValueString,
                0x0E37, 'A', (ulong)Model.SetupParameters["BKSerialNumber"].ValueInt64, path, (IStreamerNotification)machine, (IConnectionInfo)machine,
                false, (uint)(system["DatastoreRetention"].ValueInt32 / (3600 * 24)), true, (NMTAutoConnect)system["AutoConnect"].Value == NMTAutoConnect.No, (int)Model.SlmGeneration);
            // Stored in the machine's private field, where the machine's own code and the tests'
            // Field lookups find it.
            machine.GetType().GetField("m_StreamerManager", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(machine, streamer);
            ((IStreamerManager)streamer).RegisterDatasource((IDatasourceNotification)machine);
            ((IStreamerManager)streamer).StartStreamer();
            ((IStreamerManager)streamer).ReadyForMeasurementSetup();
            // The streamer's acquisition is given to both the machine and its slow display buffer,
            // so both work from the same source.
            object acquisition = ((IStreamerManager)streamer).NoiseAcquisition;
            machine.GetType().GetProperty("NoiseAcquisition").SetValue(machine, acquisition);
            object buffer = machine.GetType().GetProperty("SlowDisplayBuffer").GetValue(machine);
            buffer.GetType().GetProperty("NoiseAcquisition").SetValue(buffer, acquisition);
        }
    }
}
