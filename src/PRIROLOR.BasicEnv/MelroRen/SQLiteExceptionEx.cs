using System;

using Mono.Data.Sqlite;
using SQLiteException = Mono.Data.Sqlite.SqliteException;

namespace MelroRen
{
    /// <summary>
    /// Wraps a SQLiteException together with the connection string that was in use, so callers can
    /// report which database failed.
    /// </summary>
    public class SQLiteExceptionEx : System.Exception
    {
        // Custom exception members.
        public SQLiteException Exception
        {
            get { return (SQLiteException)InnerException; }
        }

        public SQLiteErrorCode ErrorCode
        {
            // Safe cast only because the constructor always passes a SQLiteException as the inner
            // exception.
            get { return ((SQLiteException)InnerException).ErrorCode; }
        }

        public string ConnectionString
        {
            get;
            set;
        }

        // Constructor to ease creating a new exception instance.
        public SQLiteExceptionEx(SQLiteException exception, string connectionString)
            : base(exception.Message, exception)
        {
            // Save the supplied parameter as a property.
            ConnectionString = connectionString;
        }
    }
}
