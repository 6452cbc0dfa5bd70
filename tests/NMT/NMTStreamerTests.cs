/*
 * Runs the streamer against a local server on the loopback address, each test with its own
 * temporary directory for the streamer's SQLite files. NewStreamer builds a StreamerManager on
 * that directory and registers a Datasource that keeps the last setup document it receives.
 * WaitFor polls server counters, stored rows or that document, because sending, storing and
 * committing happen asynchronously. Committed reads the commit state straight from the database
 * files. The tests cover the handshake, buffering while no server is listening, reconnecting, a
 * refused handshake, setup validation, retention of old files and taking over an older single-file
 * datastore.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Mono.Data.Sqlite;
using NMTServer;
using NMTStreamer;
using Xunit;

namespace Tests.NMT
{
    /// <summary>
    /// The NMT streamer against the stand-in server (stubs/NMTServer) on the loopback address.
    /// </summary>
    public class NMTStreamerTests : IDisposable
    {
        private const string Instance = "nmt";
        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets a fresh, uniquely named
        /// directory and no database rows leak between tests.
        /// </summary>
        private readonly string m_dir = Path.Combine(Path.GetTempPath(), "nmt-" + Guid.NewGuid().ToString("N"));

        public NMTStreamerTests()
        {
            Directory.CreateDirectory(m_dir);
        }

        public void Dispose()
        {
            // A failed delete is ignored so that cleanup cannot turn a passing test into a
            // failure.
            try { Directory.Delete(m_dir, true); } catch (IOException) { }
        }

        private StreamerManager NewStreamer(IPAddress address, int port)
        {
            Datasource ds;
            return NewStreamer(address, port, out ds);
        }

        private StreamerManager NewStreamer(IPAddress address, int port, out Datasource ds)
        {
            ds = new Datasource();
            // The temporary directory is passed as the datastore location, and ds is both the
            // notification target in the constructor and the datasource registered just after it.
            StreamerManager sm = new StreamerManager(address.ToString(), port, Instance, 0x0E37, 'A', 100001, m_dir,
                null, ds, true, 10, false, true, 3);
            ((IStreamerManager)sm).RegisterDatasource(ds);
            return sm;
        }

        private static bool WaitFor(Func<bool> condition, int seconds)
        {
            // Polls every 100 ms until the deadline, and checks once more after it, so a condition
            // that becomes true at the last moment still counts. With 30 seconds that is about 300
            // polls.
            for (DateTime end = DateTime.UtcNow.AddSeconds(seconds); DateTime.UtcNow < end; Thread.Sleep(100))
                if (condition())
                    return true;
            return condition();
        }

        private static EnmReportBase NewSetupResult(long timeBegin)
        {
            return new Enm2250SetupResult(EnmNoiseTypes.SETUP_RESULT_TYPE, timeBegin, Guid.NewGuid(), "Success");
        }

        /// <summary>The committed column of the stored row with this begin time, -1 when there is none.</summary>
        private long Committed(long timeBegin)
        {
            // Database files can carry a timestamp in their name, as the retention and upgrade
            // tests show, so every matching file is searched and the first file holding the row
            // answers.
            foreach (string file in Directory.GetFiles(m_dir, "temporaldata*.db"))
            {
                // Pooling=False makes the file handle close on Dispose, so Dispose and the
                // retention test can still delete the files.
                using (SqliteConnection cnn = new SqliteConnection("Data Source=" + file + ";Version=3;Pooling=False"))
                {
                    cnn.Open();
                    using (SqliteCommand cmd = cnn.CreateCommand())
                    {
                        cmd.CommandText = "SELECT committed FROM TemporalData WHERE timeBegin=?";
                        cmd.Parameters.Add(new SqliteParameter { Value = timeBegin });
                        object o = cmd.ExecuteScalar();
                        // ExecuteScalar returns null when no row has this begin time, so the
                        // search continues with the next file.
                        if (o != null)
                            return Convert.ToInt64(o);
                    }
                }
            }
            return -1;
        }

        [Fact]
        public void Streamer_completes_handshake_sends_report_and_stores_commit()
        {
            using (StreamerServer server = new StreamerServer(0, Instance))
            {
                server.Start();
                using (StreamerManager sm = NewStreamer(server.Address, server.Port))
                {
                    // One connection is counted only after a completed handshake; the report is
                    // pushed only after that.
                    Assert.True(WaitFor(() => server.Connections == 1, 30));
                    long t = DateTime.UtcNow.Ticks;
                    ((IStreamerManager)sm).NoiseAcquisition.PushData(NewSetupResult(t));

                    Assert.True(WaitFor(() => server.Reports.Any(r => r.Type == EnmNoiseTypes.SETUP_RESULT_TYPE && r.TimeBegin == t), 30));
                    // The row is stored before sending and is marked committed (1) only once the
                    // server has accepted it.
                    Assert.True(WaitFor(() => Committed(t) == 1, 30));
                }
            }
        }

        [Fact]
        public void Reports_are_buffered_while_server_is_away_and_resent_after_reconnect()
        {
            // Nothing listens on this port yet, so the streamer starts without a connection.
            int port = FreePort();
            using (StreamerManager sm = NewStreamer(IPAddress.Loopback, port))
            {
                long t = DateTime.UtcNow.Ticks;
                ((IStreamerManager)sm).NoiseAcquisition.PushData(NewSetupResult(t));
                // With no server, the report is stored with committed 0, which shows it was
                // buffered rather than dropped.
                Assert.True(WaitFor(() => Committed(t) == 0, 10));

                using (StreamerServer server = new StreamerServer(port, Instance))
                {
                    server.Start();
                    // The buffered report must reach the new server marked Segmented and then be
                    // committed.
                    Assert.True(WaitFor(() => server.Reports.Any(r => r.TimeBegin == t && r.Segmented), 20));
                    Assert.True(WaitFor(() => Committed(t) == 1, 10));
                }
            }
        }

        [Fact]
        public void Streamer_reconnects_at_once_after_the_server_closes_the_connection()
        {
            int port = FreePort();
            using (StreamerManager sm = NewStreamer(IPAddress.Loopback, port))
            {
                using (StreamerServer server = new StreamerServer(port, Instance))
                {
                    server.Start();
                    // Disposing this server closes the connection, which the second server below
                    // must see replaced within 15 s.
                    Assert.True(WaitFor(() => server.Connections == 1, 30));
                }
                // The closed connection is seen when its read ends, not at the keep-alive timeout (30 s).
                using (StreamerServer server = new StreamerServer(port, Instance))
                {
                    server.Start();
                    Assert.True(WaitFor(() => server.Connections == 1, 15), "no reconnect within 15 s");
                }
            }
        }

        [Fact]
        public void Handshake_with_wrong_echo_is_refused()
        {
            using (StreamerServer server = new StreamerServer(0, Instance) { EchoHandshake = false })
            {
                server.Start();
                using (StreamerManager sm = NewStreamer(server.Address, server.Port))
                {
                    // At least two handshakes with no connection counted means the streamer
                    // refused the wrong echo and tried again.
                    Assert.True(WaitFor(() => server.Handshakes >= 2, 10));
                    Assert.Equal(0, server.Connections);
                }
            }
        }

        [Fact]
        public void Server_setup_is_validated_applied_when_valid_and_refused_with_its_reason()
        {
            // The setting begins a day in the past, so it is already due when the server offers
            // it.
            Func<string, Setting> setup = filter => new Setting(Guid.NewGuid(), StreamerServer.SetupType, DateTime.UtcNow.AddDays(-1).Ticks, 0, System.Text.Encoding.UTF8.GetBytes(
                "<TerminalSetup><WeightingFilter>" + filter + "</WeightingFilter><MeasurementControl><type id=\"3\" measure=\"true\"/></MeasurementControl></TerminalSetup>"));
            Func<StreamerServer, string> result = server => string.Concat(server.Reports.Where(r => r.Type == EnmNoiseTypes.SETUP_RESULT_TYPE).Select(r => System.Text.Encoding.UTF8.GetString(r.Payload)));
            foreach (string filter in new[] { "CA", "A" })
                using (StreamerServer server = new StreamerServer(0, Instance) { Setup = setup(filter) })
                {
                    server.Start();
                    Datasource ds;
                    using (StreamerManager sm = NewStreamer(server.Address, server.Port, out ds))
                    {
                        ((IStreamerManager)sm).ReadyForMeasurementSetup();
                        Assert.True(WaitFor(() => result(server).Contains("ValidationResult"), 30));
                        // Only the filter "A" is expected to validate; "CA" must come back with a
                        // validation result that lacks the success text.
                        Assert.Equal(filter == "A", result(server).Contains(">Success<"));
                        // A refused setup must never reach the Datasource. Its shorter wait of 8 s
                        // keeps this expected-false check short.
                        Assert.Equal(filter == "A", WaitFor(() => ds.Document != null, filter == "A" ? 20 : 8));
                    }
                }
        }

        [Fact]
        public void Datastore_retention_deletes_temporal_files_older_than_retention()
        {
            // Names carry a UTC timestamp in yyyyMMddHHmmss; the files are empty because only
            // their names and ages matter here.
            Func<int, string> file = days => Path.Combine(m_dir, "temporaldata" + DateTime.UtcNow.AddDays(-days).ToString("yyyyMMddHHmmss") + ".db");
            string old = file(40), recent = file(20);
            foreach (string path in new[] { old, recent, file(1) })
                File.WriteAllBytes(path, new byte[0]);
            using (StreamerManager sm = NewStreamer(IPAddress.Loopback, FreePort()))
            {
                // Retention is 10 days; its daily timer is run at once.
                object retention = typeof(StreamerManager).GetField("m_DatastoreRetention", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(sm);
                // The private timer handler is invoked by reflection with a null state, so the
                // test does not have to wait a day for the timer.
                retention.GetType().GetMethod("_OnTimer", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(retention, new object[] { null });

                // The delete may run asynchronously, so the old file's removal is polled while the
                // recent file must still exist.
                Assert.True(WaitFor(() => !File.Exists(old), 10));
                Assert.True(File.Exists(recent));
            }
        }

        [Fact]
        public void First_start_after_upgrade_keeps_the_legacy_data_and_moves_its_settings()
        {
            using (SqliteConnection cnn = new SqliteConnection("Data Source=" + Path.Combine(m_dir, "temporaldata.db") + ";Version=3;Pooling=False"))
            {
                cnn.Open();
                using (SqliteCommand cmd = cnn.CreateCommand())
                {
                    // An older layout: one temporaldata.db without a timestamp, a row whose
                    // committed column is never set, and a Settings row of the server setup type.
                    cmd.CommandText = "CREATE TABLE TemporalData (id INTEGER PRIMARY KEY, idChannel INTEGER, timeBegin INTEGER, timeEnd INTEGER, payload BLOB, committed INTEGER);" +
                        "INSERT INTO TemporalData (idChannel, timeBegin, timeEnd, payload) VALUES (3, 630000000000000000, 630000000000000000, x'01');" +
                        "CREATE TABLE Settings (id TEXT, type TEXT, timeBegin INTEGER, timeEnd INTEGER, doc BLOB);" +
                        "INSERT INTO Settings VALUES (@id, @type, 0, 0, x'02');";
                    cmd.Parameters.AddWithValue("@id", Guid.NewGuid().ToString());
                    cmd.Parameters.AddWithValue("@type", StreamerServer.SetupType.ToString());
                    cmd.ExecuteNonQuery();
                }
            }

            // CreateDatastore's own step; its error handling would delete the legacy file and reset.
            MelroRen.DatastoreCreator.SetStrings(m_dir);
            // createDatabase is called directly by reflection so that a failure surfaces as an
            // exception instead of the legacy file being deleted.
            typeof(MelroRen.DatastoreCreator).GetMethod("createDatabase", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);

            // The setup from the legacy Settings table must still be available after the move.
            Assert.True(MelroRen.DatastoreCreator.CheckSetupAvailable());
            // The legacy data must be kept under a fixed timestamped name rather than recreated.
            Assert.True(File.Exists(Path.Combine(m_dir, "temporaldata19970523160000.db")));
        }

        private static int FreePort()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            // Port 0 lets the system choose a free port; the listener is stopped so that the
            // streamer or a server can bind the port afterwards.
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>
        /// Ignores every notification except Setup, which keeps the received document for the setup
        /// test.
        /// </summary>
        private class Datasource : IDatasourceNotification, IConnectionInfo
        {
            public void MessageCountIO(uint MessagesIn, uint MessagesOut) { }
            public void HttpResponse(uint attempts, string response) { }
            public void KeepAliveRoundTrip(int Time_ms) { }
            public void WindowsSocket2ErrorCode(uint attempts, int ErrorCode) { }
            /// <summary>
            /// Volatile so that the polling in WaitFor sees a document stored by the Setup
            /// callback.
            /// </summary>
            public volatile byte[] Document;
            public void Setup(Guid SetupId, long TimeBegin, long TimeEnd, byte[] Document, bool ForceResourceInfoReport) { this.Document = Document; }
            public void TimeSync(long TimeBegin, long Deviation, uint Latency) { }
            public void ResendStatus(ResendStatus_type status) { }
            public void LastCommit() { }
            public void NextSetup(long timeBegin) { }
            public void DatastoreActivity(DatastoreActivity_type state, int count, int max) { }
            public void EnableSoundRecording(bool bEnable) { }
            public void DataStatus(EnmNoiseTypes type, int committed, int saved, bool send) { }
        }
    }
}
