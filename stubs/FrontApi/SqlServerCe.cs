// Stand-in for SQL Server Compact (System.Data.SqlServerCe), which has no build for Mono: it hands
// on to SQLite through Mono.Data.Sqlite. The database is the file named by Data Source; the other
// keywords of the SQL CE connection string are ignored.
using System.Data.Common;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeConnection : DbConnection
    {
        private readonly SqliteConnection connection;
        private readonly string dataSource;

        public SqlCeConnection(string connectionString)
        {
            ConnectionString = connectionString;
            dataSource = (string)new DbConnectionStringBuilder { ConnectionString = connectionString }["Data Source"];
            connection = new SqliteConnection("Data Source=" + dataSource);
        }

        public override string ConnectionString { get; set; }
        public override string Database => connection.Database;
        public override string DataSource => dataSource;
        public override string ServerVersion => connection.ServerVersion;
        public override ConnectionState State => connection.State;
        public override void ChangeDatabase(string databaseName) => connection.ChangeDatabase(databaseName);
        public override void Open() => connection.Open();
        public override void Close() => connection.Close();
        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) => connection.BeginTransaction(isolationLevel);
        protected override DbCommand CreateDbCommand() => connection.CreateCommand();

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                connection.Dispose();
            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// Runs T-SQL on the connection; SELECT TOP n is run as SQLite's LIMIT n.
    /// </summary>
    public sealed class SqlCeCommand : IDisposable
    {
        private static readonly Regex SelectTop = new Regex(@"^\s*SELECT\s+TOP\s+(\d+)\s+(.*?);?\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private readonly string commandText;
        private readonly SqlCeConnection connection;

        public SqlCeCommand(string commandText, SqlCeConnection connection)
        {
            this.commandText = commandText;
            this.connection = connection;
        }

        public int ExecuteNonQuery()
        {
            using (var command = connection.CreateCommand())
            {
                command.CommandText = SelectTop.Replace(commandText, "SELECT $2 LIMIT $1;");
                try
                {
                    return command.ExecuteNonQuery();
                }
                catch (SqliteException ex)
                {
                    throw new SqlCeException(ex.Message, ex);
                }
            }
        }

        // Each run opens and closes its own SQLite command, so nothing is held between runs.
        public void Dispose()
        {
        }
    }

    public class SqlCeException : DbException
    {
        public SqlCeException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
