using System;
using Brarovo.Front.Api.Data.Device;
using Brarovo.Front.Api.Data.Device.Results;
using Brarovo.Front.Api.Data.Device.Tasks;
using Brarovo.Front.Api.Data.Security;
using Brarovo.Front.Api.Devices;
using Brarovo.Front.Api.UI;
using Brarovo.Front.Api.ZReportExport.InternalServices;
using Brarovo.Front.Api.ZReportExport.Models;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace Brarovo.Front.Api.ZReportExport
{
    internal sealed class ZReportTaskProcessor : IChequeTaskProcessor
    {
        private readonly ILog Log = PluginContext.Log;

        public void BeforePayIn(ICashRegisterInfo device, decimal sumToPayIn, bool isCloseSession, IUser cashier, IViewManager viewManager)
        {
        }

        public void BeforePayOut(ICashRegisterInfo device, decimal availableSum, ref decimal sumToPayOut, bool isCloseSession, IUser cashier, IViewManager viewManager)
        {
        }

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
            var deleteDate = DateTime.Today.AddDays(-storageDaysLimit);
            ServiceFactory.Instance.Storage.DeleteExpiredReports(deleteDate);
        }

        /// <summary>
        /// Runs before the shift closes, while the register still holds the shift totals, and saves
        /// them for AfterZReport to export.
        /// </summary>
        public void BeforeZReport(ICashRegisterInfo device, decimal cashRest, IUser authUser, IViewManager viewManager)
        {
            Log.Info("BeforeZReport started");

            var cashRegisterNumber = device.Number;
            var storeId = PluginContext.Operations.GetHostRestaurant().DepartmentCode;
            var credentials = PluginContext.Operations.GetDefaultCredentials();
            // Only these fields are requested from the register; a field left out of the list will
            // not be filled in.
            var needFields = new List<CashRegisterStatusField>
            {
                CashRegisterStatusField.OfdKkmRegistrationNumber,
                CashRegisterStatusField.OfdTaxpayerIdNumber,
                CashRegisterStatusField.CashPaymentsSum,
                CashRegisterStatusField.NonCashPaymentsSum,
                CashRegisterStatusField.RefundsCount,
                CashRegisterStatusField.RefundsSum,
                CashRegisterStatusField.RegisterDateTime,
                CashRegisterStatusField.SalesCount,
                CashRegisterStatusField.SalesSum,
                CashRegisterStatusField.SalesSumTotal,
                CashRegisterStatusField.SerialNumber,
                CashRegisterStatusField.SessionNumber,
            };

            try
            {
                var deviceInfo = PluginContext.Operations.GetCashRegisterStatus(device, needFields, credentials);
                var zReportInfo = new ZReportInfo
                {
                    RegisterDateTime = deviceInfo.RegisterDateTime,
                    StoreNumber = storeId,
                    SerialNumber = deviceInfo.SerialNumber,
                    TaxPayerId = deviceInfo.OfdTaxpayerIdNumber,
                    SessionNumber = deviceInfo.SessionNumber,
                    SalesSumTotal = deviceInfo.SalesSumTotal.ConvertToCoins(),
                    SalesSum = deviceInfo.SalesSum.ConvertToCoins(),
                    RefundsCount = deviceInfo.RefundsCount,
                    RefundsSum = deviceInfo.RefundsSum.ConvertToCoins(),
                    CancelCount = 0,
                    CancelSum = 0,
                    CashPaymentSum = deviceInfo.CashPaymentSum.ConvertToCoins(),
                    NonCashPaymentsSum = deviceInfo.NonCashPaymentsSum.ConvertToCoins(),
                    SalesCount = deviceInfo.SalesCount,
                    KkmRegistrationNumber = deviceInfo.OfdKkmRegistrationNumber,
                    CashNumber = cashRegisterNumber,
                };

                // Saves by insert or update, so rerunning the close on the same day replaces the
                // earlier totals.
                ServiceFactory.Instance.Storage.InsertOrUpdate(zReportInfo);
            }
            catch (Exception e)
            {
                Log.Error("Error occurred while working with info from cash register", e);
                // The exception is rethrown after logging, so a failed read is reported to the
                // host and not silently ignored.
                throw;
            }

            Log.Info("BeforeZReport is finished");
        }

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
            var zReportInfo = ServiceFactory.Instance.Storage.GetZReportInfo(DateTime.Today);
            if (zReportInfo == null)
            {
                Log.Error($"AfterZReport. Z-report information for requested date is not found. Request date: {DateTime.Today}");
                return;
            }

            var exportString = ZReportInfoHelper.BuildExportString(zReportInfo);
            var exportFileName = ZReportInfoHelper.BuildFileName(zReportInfo);
            if (exportFileName == null)
            {
                Log.Error($"AfterZReport. Can't build filename for requested date. Request date: {DateTime.Today}");
                return;
            }
            var exportPath = ZReportInfoHelper.BuildPath(zReportInfo, ServiceFactory.Instance.ConfigService.ExportPath);

            var sftpExportService = ServiceFactory.Instance.SftpReportExport;
            if (sftpExportService == null)
            {
                Log.Info("AfterZReport. ZReport sftp export is not used. Sftp settings is not configured");
            }
            else
            {
                Log.Info("AfterZReport. ZReport sftp export started");
                // The upload is not awaited, so closing the shift does not wait on the network;
                // its result and any failure are not seen here.
                Task.Run(() => sftpExportService.Export(exportString, exportFileName, exportPath));
            }

            Log.Info("AfterZReport. Deleting expired reports started");
            // Purging runs even when no export was started.
            DeleteExpiredReports();

            Log.Info("AfterZReport is finished");
        }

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

        public bool IsPrimary { get; }
    }
}
