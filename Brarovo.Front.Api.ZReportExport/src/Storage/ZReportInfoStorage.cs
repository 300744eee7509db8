/*
 * Keeps Z-report records in a SQL Server Compact file, ZReportInfo.sdf, in the plugin's data
 * storage directory. The constructor builds the connection string and creates the folder. It
 * recreates the database when the file is missing and makes sure the table exists. Each public
 * method opens a fresh data context on its own connection and disposes it when done, converting
 * between ZReportInfo and its entity on the way.
 */
using System;
using System.IO;
using System.Data.SqlServerCe;
using Brarovo.Front.Api.ZReportExport.Models;

namespace Brarovo.Front.Api.ZReportExport.Storage
{
    internal class ZReportInfoStorage : IDisposable
    {
        private const string DbName = "ZReportInfo";
        private const string DbExtension = ".sdf";
        private const string DbFileName = DbName + DbExtension;
        /// <summary>
        /// {0} takes the full file path. The lock timeout of 300000 ms waits up to five minutes for
        /// a lock, and Flush interval 1 commits to disk every second.
        /// </summary>
        private const string ConnectionStringFormat = @"Persist Security Info = False; Data Source = {0}; File Mode = 'Read Write'; Max Database Size = 2048; SSCE:Default Lock Timeout=300000; Flush interval = 1";

        private string connectionString;
        private SqlCeConnection connection;
        private string databaseFileFullPath;

        /// <summary>
        /// Initialized before the constructor body runs, so PrepareEnvironment can already combine
        /// it into the database path.
        /// </summary>
        private readonly string rootFolderName = PluginContext.Integration.GetDataStorageDirectoryPath();
        
        private static readonly ILog Log = PluginContext.Log;

        public ZReportInfoStorage()
        {
            PrepareEnvironment();
        }

        private ZReportInfoDataContext GetDataContext()
        {
            return new ZReportInfoDataContext(new SqlCeConnection(connectionString));
        }

        private ZReportInfoDataContext GetDataContext(SqlCeConnection connection)
        {
            // Only this overload records the connection for Dispose, so the field ends up holding
            // the one from the last setup step, not the connections made by the public methods.
            this.connection = connection ?? throw new ArgumentNullException(nameof(connection));
            return new ZReportInfoDataContext(connection);
        }

        private void PrepareEnvironment()
        {
            databaseFileFullPath = Path.Combine(rootFolderName, DbFileName);

            Log.InfoFormat("Path to db: {0}", databaseFileFullPath);
            connectionString = string.Format(ConnectionStringFormat, databaseFileFullPath);
            Log.InfoFormat("Connection string: {0}", connectionString);
            Log.Info("Check and open db..");
            CheckAndRestoreStorage();
        }

        private void CheckAndRestoreStorage()
        {
            // CreateDirectory does nothing when the folder already exists, so this runs on every
            // start.
            Directory.CreateDirectory(rootFolderName);
            if (!File.Exists(databaseFileFullPath))
            {
                RecreateDatabaseAndTryRestoreDatabaseData();
            }
            var connection = new SqlCeConnection(connectionString);
            using (var dataContext = GetDataContext(connection))
            {
                // The table check needs an open connection; it is closed again so none stays open
                // between calls.
                connection.Open();
                dataContext.CreateTableIfNotExist(connection);
                connection.Close();
            }
        }

        private void RecreateDatabaseAndTryRestoreDatabaseData()
        {
            Log.Info("Started restoring DB");
            var connection = new SqlCeConnection(connectionString);
            using (var dataContext = GetDataContext(connection))
            {
                Log.Info("Creating clean DB");
                connection.Close();
                dataContext.DeleteDatabase();
                dataContext.CreateDatabase();
            }
        }
        
        public void InsertOrUpdate(ZReportInfo zReportInfo)
        {
            using (var context = GetDataContext())
            {
                context.InsertOrUpdate(zReportInfo.ToEntity());
            }
        }
        
        public ZReportInfo GetZReportInfo(DateTime registerDate)
        {
            using (var context = GetDataContext())
            {
                var zReportInfoEntity = context.GetZReportInfo(registerDate);
                // A date with no row gives null, which CloudService.ZReportExport treats as
                // nothing to export.
                return zReportInfoEntity?.ToModel();
            }
        }

        public void DeleteExpiredReports(DateTime registerDate)
        {
            using (var context = GetDataContext())
            {
                context.DeleteExpiredReports(registerDate);
            }
        }

        public void Dispose()
        {
            connection?.Dispose();
        }
    }
}
