/*
 * Keeps Z-report records in a SQL Server Compact table through LINQ to SQL. CreateTableIfNotExist
 * has to run on the connection before the other methods touch the table. InsertOrUpdate looks up
 * the stored record for the same calendar day through GetZReportInfo and swaps it for the new one.
 * DeleteExpiredReports removes rows dated before a cutoff day. Most operations go through
 * ExecuteDatabaseOperation, which logs a failure and rethrows it unchanged.
 */
using System;
using System.Data;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Data.SqlServerCe;
using System.Linq;

namespace Brarovo.Front.Api.ZReportExport.Storage
{
    internal class ZReportInfoDataContext : DataContext
    {
        private static readonly ILog Log = PluginContext.Log;

        /// <summary>
        /// On a missing table this probe throws SqlCeException, and that exception is what leads to
        /// the create command.
        /// </summary>
        private const string CheckTableIsExistsCommand = "SELECT TOP 1 1 FROM [ZReports];";
        private const string CreateTableCommand = @"
            CREATE TABLE [ZReports]
            (
                [Id] uniqueidentifier NOT NULL PRIMARY KEY,
                [RegisterDateTime] datetime NULL,
                [StoreNumber] nvarchar(4000) NULL,
                [SerialNumber] nvarchar(4000) NULL,
                [TaxPayerId] nvarchar(4000) NULL,
                [SessionNumber] int NULL,
                [SalesSumTotal] float NULL,
                [SalesSum] float NULL,
                [RefundsCount] int NULL,
                [RefundsSum] float NULL,
                [CancelCount] int NULL,
                [CancelSum] float NULL,
                [CashPaymentSum] float NULL,
                [NonCashPaymentsSum] float NULL,
                [KkmRegistrationNumber] nvarchar(4000) NULL,
                [SalesCount] int NULL,
                [CashNumber] int NULL
            );";

        private Table<ZReportInfoEntity> zReports => this.GetTable<ZReportInfoEntity>();

        public ZReportInfoDataContext(IDbConnection connection) : base(connection)
        {
        }

        public ZReportInfoDataContext(IDbConnection connection, MappingSource mapping) : base(connection, mapping)
        {
        }

        /// <summary>
        /// Any SqlCeException from the probe starts a CREATE attempt. If the CREATE fails, the
        /// wrapper logs that failure and passes it on.
        /// </summary>
        internal void CreateTableIfNotExist(SqlCeConnection connection)
        {
            ExecuteDatabaseOperation(() =>
            {
                using (var checkCommand = new SqlCeCommand(CheckTableIsExistsCommand, connection))
                {
                    try
                    {
                        checkCommand.ExecuteNonQuery();
                    }
                    catch (SqlCeException)
                    {
                        Log.Warn("ZReports table is not exist. Creating new table");
                        using (var command = new SqlCeCommand(CreateTableCommand, connection))
                            command.ExecuteNonQuery();
                    }
                }
            });
        }

        /// <summary>
        /// The bare throw keeps the original exception and stack trace, so callers see the real
        /// fault after it is logged.
        /// </summary>
        private static void ExecuteDatabaseOperation(Action action)
        {
            try
            {
                action.Invoke();
            }
            catch (Exception ex)
            {
                Log.Error("Database operation failed.", ex);
                throw;
            }
        }

        private static T ExecuteDatabaseOperation<T>(Func<T> func)
        {
            try
            {
                return func.Invoke();
            }
            catch (Exception e)
            {
                Log.Error("Database operation failed.", e);
                throw;
            }
        }

        /// <summary>
        /// A record without RegisterDateTime is skipped with only a warning, and nothing is stored.
        /// The delete and the insert go out in a single SubmitChanges.
        /// </summary>
        public void InsertOrUpdate(ZReportInfoEntity zReportInfo)
        {
            if (!zReportInfo.RegisterDateTime.HasValue)
            {
                Log.Warn($"ZReportInfo has not register date value. Id: {zReportInfo.Id}");
                return;
            }

            ExecuteDatabaseOperation(() =>
            {
                // The match is by day only. With rows stored at 09:00 and 18:00 on one day, only
                // the 18:00 row is replaced, and the 09:00 row stays.
                var storedZReportInfo = GetZReportInfo(zReportInfo.RegisterDateTime.Value);
                if (storedZReportInfo == null)
                {
                    zReports.InsertOnSubmit(zReportInfo);
                }
                else
                {
                    zReports.DeleteOnSubmit(storedZReportInfo);
                    zReports.InsertOnSubmit(zReportInfo);
                }

                SubmitChanges();
            });
        }

        public ZReportInfoEntity GetZReportInfo(DateTime registerDate)
        {
            return ExecuteDatabaseOperation(() =>
            {
                // Rows with a null date are filtered out, and the time of day is ignored on both
                // sides.
                var reportsInfo = zReports
                    .Where(item => item.RegisterDateTime.HasValue && item.RegisterDateTime.Value.Date.Equals(registerDate.Date))
                    .ToArray();

                Log.Info($"GetZReportInfo. For register date: {registerDate.Date} was found {reportsInfo.Length} reports");

                if (!reportsInfo.Any())
                    return null;

                // The later timestamp wins, and on a tie the row met first is kept. For 08:00,
                // 20:00 and 20:00, the result is the first 20:00 row.
                return reportsInfo.Aggregate((a, b) => b.RegisterDateTime > a.RegisterDateTime ? b : a);
            });
        }

        public void DeleteExpiredReports(DateTime expiredDate)
        {
            // The check is strictly less-than on dates. With a cutoff of the 10th at 00:30, a row
            // dated the 9th at 23:59 is deleted, while a row dated the 10th at 00:00 is kept.
            if (!zReports.Any(item => item.RegisterDateTime.Value.Date < expiredDate.Date))
                return;

            // Every row is loaded here. This method is not wrapped in ExecuteDatabaseOperation, so
            // its failures are not logged.
            foreach (var reportInfo in this.zReports)
            {
                if (reportInfo.RegisterDateTime == null)
                    continue;

                if (reportInfo.RegisterDateTime.Value.Date < expiredDate.Date)
                    zReports.DeleteOnSubmit(reportInfo);
            }

            SubmitChanges();
        }
    }
}
