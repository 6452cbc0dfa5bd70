using SQLiteConnection = Mono.Data.Sqlite.SqliteConnection;

namespace NMTStreamer
{
    /// <summary>
    /// One temporal data file: its path, connection string, the connection while it is open
    /// (null when closed) and the Environment.TickCount of its last use (0 when closed).
    /// </summary>
    public class TemporalDataInfo
    {
        public string FilePath { get; set; }
        public string ConnectionString { get; set; }
        public SQLiteConnection Connection { get; set; }
        public int LastUseTickCount { get; set; }
    }
}
