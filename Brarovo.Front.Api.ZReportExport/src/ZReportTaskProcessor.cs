/*
 * Exports each shift's totals at shift close. BeforeZReport reads the register's totals while the
 * shift is still open and stores them in the shared storage under their date. AfterZReport runs
 * only if the close succeeded: it loads today's record, reads the register again, and fills in any
 * nonzero later values. It then saves the record and builds the export line, file name and path
 * with ZReportInfoHelper. It starts an SFTP upload in the background and then purges old records.
 * Both hooks reach storage and config through ServiceFactory.Instance, and the record is found by
 * date, so BeforeZReport must run first.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Brarovo.Front.Api.Data.Device;
using Brarovo.Front.Api.Data.Device.Results;
using Brarovo.Front.Api.Data.Device.Tasks;
using Brarovo.Front.Api.Data.Security;
using Brarovo.Front.Api.Devices;
using Brarovo.Front.Api.UI;
using Brarovo.Front.Api.ZReportExport.Export;
using Brarovo.Front.Api.ZReportExport.InternalServices;
using Brarovo.Front.Api.ZReportExport.Models;

namespace Brarovo.Front.Api.ZReportExport
{
    internal sealed class ZReportTaskProcessor : Devices.IChequeTaskProcessor
    {
        private readonly ILog Log = PluginContext.Log;

        // Only these fields are requested from the register; a field left out of the list will
        // not be filled in.
        private static readonly List<CashRegisterStatusField> CashRegisterStatusFields = new List<CashRegisterStatusField>
        {
            CashRegisterStatusField.SalesSumTotal, 
            CashRegisterStatusField.SalesSum, 
            CashRegisterStatusField.RefundsSum,
            CashRegisterStatusField.CashPaymentSum,
            CashRegisterStatusField.NonCashPaymentsSum,
            CashRegisterStatusField.SalesCount,
            CashRegisterStatusField.RefundsCount,
            CashRegisterStatusField.OFDKKMRegistrationNumber, 
            CashRegisterStatusField.OFDTaxpayerIdNumber, 
            CashRegisterStatusField.RegisterDateTime, 
            CashRegisterStatusField.SessionNumber,
            CashRegisterStatusField.SerialNumber
        };

        public ZReportTaskProcessor()
        {
        }

        /// <summary>
        /// Has no setter or initializer, so it always reads false.
        /// </summary>
        public bool IsPrimary { get; }

        public void BeforePayIn(ICashRegisterInfo device, decimal sumToPayIn, bool isCloseSession, IUser cashier, IViewManager viewManager)
        {
        }

        public void BeforePayOut(ICashRegisterInfo device, decimal availableSum, ref decimal sumToPayOut, bool isCloseSession, IUser cashier, IViewManager viewManager)
        {
        }

        /// <summary>
        /// Only returns a new result with its defaults; this plugin does not inspect or change
        /// cheques.
        /// </summary>
        public BeforeDoCheckActionResult BeforeDoCheckAction(ChequeTask chequeTask, ICashRegisterInfo device, CashRegisterChequeExtensions chequeExtensions, IViewManager viewManager)
        {
            return new BeforeDoCheckActionResult();
        }

        /// <summary>
        /// Removes stored records older than today minus the configured number of days. Example: a
        /// limit of 30 on the 31st keeps records from the 1st onward.
        /// </summary>
        public void DeleteExpiredReports()
        {
            var storageDaysLimit = ServiceFactory.Instance.ConfigService.StorageDaysLimit;
            // Negates the configured day count to step back from today. Example: a limit of 0
            // passes today's date itself.
            var deleteReportsDate = DateTime.Today.AddDays(-storageDaysLimit);
            ServiceFactory.Instance.Storage.DeleteExpiredReports(deleteReportsDate);
        }

        /// <summary>
        /// Runs before the shift closes, while the register still holds the shift totals, and saves
        /// them for AfterZReport to export.
        /// </summary>
        public void BeforeZReport(ICashRegisterInfo device, decimal cashRest, IUser authUser, IViewManager viewManager)
        {
            Log.Info("BeforeZReport started");

            // The device number becomes the CashNumber column, the last field of the export line.
            var cashRegisterNumber = device.Number;
            // The department code becomes StoreNumber. If it is null, the export writes "N/A" and
            // uploads to the export root path.
            var department = PluginContext.Operations.GetHostRestaurant().DepartmentCode;
            var credentials = PluginContext.Operations.GetDefaultCredentials();

            try
            {
                // The read is inside the try so that a register failure is logged before it is
                // rethrown.
                var status = PluginContext.Operations.GetCashRegisterStatus(device, CashRegisterStatusFields, credentials);

                Log.Info($"BeforeZReport. Cash register status: {FormatStatus(status)}");

                // CancelCount and CancelSum are always zero because no cancel fields are requested
                // from the register. Sums are stored in hundredths, so 1234.56 becomes 123456.
                var zReportInfo = new ZReportInfo
                {
                    RegisterDateTime = status.RegisterDateTime,
                    StoreNumber = department,
                    SerialNumber = status.SerialNumber,
                    TaxPayerId = status.OfdTaxpayerIdNumber,
                    SessionNumber = status.SessionNumber,
                    SalesSumTotal = status.SalesSumTotal.ConvertToCoins(),
                    SalesSum = status.SalesSum.ConvertToCoins(),
                    RefundsCount = status.RefundsCount,
                    RefundsSum = status.RefundsSum.ConvertToCoins(),
                    CancelCount = 0,
                    CancelSum = 0.0,
                    CashPaymentSum = status.CashPaymentSum.ConvertToCoins(),
                    NonCashPaymentsSum = status.NonCashPaymentsSum.ConvertToCoins(),
                    SalesCount = status.SalesCount,
                    KkmRegistrationNumber = status.OfdKkmRegistrationNumber,
                    CashNumber = cashRegisterNumber
                };

                // Saves by insert or update, so rerunning the close on the same day replaces the
                // earlier totals.
                ServiceFactory.Instance.Storage.InsertOrUpdate(zReportInfo);
            }
            catch (Exception ex) // Данный код только для логирования. Обработка исключений остается для core части 
            {
                Log.Error("Error occurred while working with info from cash register", ex);
                // The exception is rethrown after logging, so a failed read is reported to the
                // host and not silently ignored.
                throw;
            }

            // Reached only when the status read and the save both succeeded.
            Log.Info("BeforeZReport is finished");
        }

        /// <summary>
        /// Left empty: this plugin acts only around the Z report.
        /// </summary>
        public void BeforeXReport(ICashRegisterInfo device, IUser authUser, IViewManager viewManager)
        {
        }

        public void BeforeOpenSession(ICashRegisterInfo device, IUser authUser, IViewManager viewManager)
        {
        }

        public void AfterDoCheckAction(ChequeTask chequeTask, PostResult result, ICashRegisterInfo device, IViewManager viewManager)
        {
        }

        public void AfterZReport(ICashRegisterInfo device, PostResult result, IUser authUser, IViewManager viewManager)
        {
            // An unsuccessful close exports nothing and keeps old records.
            if (!result.Success)
            {
                Log.Warn("AfterZReport is skipped because session closing was not successful. PostResult.Success is false");
                return;
            }

            Log.Info("AfterZReport is started");

            // Looks up by today's date, which assumes the close finishes on the same calendar day
            // as BeforeZReport.
            var requestDate = DateTime.Today;
            // Returns the record that BeforeZReport saved for this date, or null if that hook did
            // not run or failed today.
            var exportReport = ServiceFactory.Instance.Storage.GetZReportInfo(requestDate);

            if (exportReport == null)
            {
                Log.Error($"AfterZReport. Z-report information for requested date is not found. Request date: {requestDate}");
                return;
            }

            // Set to true only when the status call returns without throwing. This lets the later
            // branch tell a failed read apart from a read that returned null.
            var canExportAfter = false;
            CashRegisterStatus statusAfter = null;

            try
            {
                var credentials = PluginContext.Operations.GetDefaultCredentials();
                // Reads the same field list again, now after the close, for comparison with the
                // stored values.
                statusAfter = PluginContext.Operations.GetCashRegisterStatus(device, CashRegisterStatusFields, credentials);
                canExportAfter = true;
                Log.Info($"AfterZReport. Cash register status: {FormatStatus(statusAfter)}");
            }
            catch (Exception ex)
            {
                Log.Error($"AfterZReport. Failed to read cash register status after Z-report. The Before snapshot will be exported", ex);
            }

            if (!(statusAfter is null))
            {
                try
                {
                    // Works on a clone, and exportReport is reassigned only after the merge and
                    // the save both succeed. Any exception here leaves the before snapshot as the
                    // one exported.
                    var exportedReport = exportReport.Clone();
                    MergeAfterSnapshot(exportedReport, statusAfter);

                    // Overwrites the stored record, so a later ManualExport resends the merged
                    // values.
                    ServiceFactory.Instance.Storage.InsertOrUpdate(exportedReport);
                    exportReport = exportedReport;
                }
                catch (Exception ex)
                {
                    Log.Error($"AfterZReport. Failed to merge or save Z-report snapshot after Z-report. The Before snapshot will be exported", ex);
                }
            }
            else if (canExportAfter)
            {
                Log.Error($"AfterZReport. Cash register status after Z-report is empty. The Before snapshot will be exported");
            }

            // From this point exportReport is either the merged copy or the untouched before
            // snapshot.
            var exportString = ZReportInfoHelper.BuildExportString(exportReport);

            var exportFileName = ZReportInfoHelper.BuildFileName(exportReport);
            // Without a serial or session number, no file is produced. The early return also skips
            // purging expired reports.
            if (exportFileName == null)
            {
                Log.Error($"AfterZReport. Can't build filename for requested date. Request date: {requestDate}");
                return;
            }

            var exportPath = ZReportInfoHelper.BuildPath(exportReport, ServiceFactory.Instance.ConfigService.ExportPath);

            // A null service means the SFTP settings are not configured. The export line is built
            // but not sent.
            IReportExport sftpExportService = ServiceFactory.Instance.SftpReportExport;

            if (sftpExportService == null)
            {
                Log.Info("AfterZReport. ZReport sftp export is not used. Sftp settings is not configured");
            }
            else
            {
                Log.Info("AfterZReport. ZReport sftp export started");
                // The upload is not awaited, so closing the shift does not wait on the network;
                // its result and any failure are not seen here.
                Task.Run(() => { sftpExportService.Export(exportString, exportFileName, exportPath); });
            }

            Log.Info("AfterZReport. Deleting expired reports started");
            // Purging runs even when no export was started.
            DeleteExpiredReports();

            Log.Info("AfterZReport is finished");
        }

        /// <summary>
        /// Only the seven sum and count fields are merged. Serial, tax payer id, session number,
        /// registration number and register time keep their values from before the close. The later
        /// sums are turned into hundredths before they are compared.
        /// </summary>
        private void MergeAfterSnapshot(ZReportInfo report, CashRegisterStatus after)
        {
            report.SalesSumTotal = Select(nameof(report.SalesSumTotal), report.SalesSumTotal, after.SalesSumTotal.ConvertToCoins());
            report.SalesSum = Select(nameof(report.SalesSum), report.SalesSum, after.SalesSum.ConvertToCoins());
            report.RefundsSum = Select(nameof(report.RefundsSum), report.RefundsSum, after.RefundsSum.ConvertToCoins());
            report.CashPaymentSum = Select(nameof(report.CashPaymentSum), report.CashPaymentSum, after.CashPaymentSum.ConvertToCoins());
            report.NonCashPaymentsSum = Select(nameof(report.NonCashPaymentsSum), report.NonCashPaymentsSum, after.NonCashPaymentsSum.ConvertToCoins());
            report.SalesCount = Select(nameof(report.SalesCount), report.SalesCount, after.SalesCount);
            report.RefundsCount = Select(nameof(report.RefundsCount), report.RefundsCount, after.RefundsCount);
        }

        /// <summary>
        /// Prefers the value read after the close unless it is null or zero. Example: before 5000
        /// and after 0 gives 5000; before 5000 and after 7000 gives 7000. Each choice is logged
        /// with both values.
        /// </summary>
        private T? Select<T>(string fieldName, T? before, T? after) where T : struct
        {
            // default(T) is 0 for int and 0.0 for double, so a zero reading after the close counts
            // as missing.
            var useBefore = after == null || after.Value.Equals(default(T));
            var selected = useBefore ? "Before" : "After";

            Log.Info($"AfterZReport. {fieldName}: Before={FormatLogValue(before)}, After={FormatLogValue(after)}, selected={selected}");

            return useBefore ? before : after;
        }

        /// <summary>
        /// Prints "null" for a missing value so the log shows it as absent rather than as an empty
        /// string.
        /// </summary>
        private static string FormatLogValue<T>(T? value) where T : struct
        {
            return value?.ToString() ?? "null";
        }

        /// <summary>
        /// Builds a single log line from the requested status fields, with "null" for the whole
        /// status or for any missing field.
        /// </summary>
        private static string FormatStatus(CashRegisterStatus status)
        {
            if (status == null)
                return "null";

            return $"SerialNumber={status.SerialNumber ?? "null"}, " +
                $"OfdTaxpayerIdNumber={status.OfdTaxpayerIdNumber ?? "null"}, " +
                $"SessionNumber={FormatLogValue(status.SessionNumber)}, " +
                $"SalesSumTotal={FormatLogValue(status.SalesSumTotal)}, " +
                $"SalesSum={FormatLogValue(status.SalesSum)}, " +
                $"SalesCount={FormatLogValue(status.SalesCount)}, " +
                $"RefundsSum={FormatLogValue(status.RefundsSum)}, " +
                $"RefundsCount={FormatLogValue(status.RefundsCount)}, " +
                $"CashPaymentSum={FormatLogValue(status.CashPaymentSum)}, " +
                $"NonCashPaymentsSum={FormatLogValue(status.NonCashPaymentsSum)}, " +
                $"RegisterDateTime={FormatLogValue(status.RegisterDateTime)}, " +
                $"OfdKkmRegistrationNumber={status.OfdKkmRegistrationNumber ?? "null"}";
        }

        /// <summary>
        /// Left empty, like the other hooks not tied to the Z report.
        /// </summary>
        public void AfterXReport(ICashRegisterInfo device, PostResult result, IViewManager viewManager)
        {
        }

        public void AfterPayIn(ICashRegisterInfo device, decimal sum, PostResult result, IViewManager viewManager)
        {
        }

        public void AfterPayOut(ICashRegisterInfo device, decimal sum, PostResult result, IViewManager viewManager)
        {
        }

        public void AfterOpenSession(ICashRegisterInfo device, PostResult result, IViewManager viewManager)
        {
        }
    }
}
