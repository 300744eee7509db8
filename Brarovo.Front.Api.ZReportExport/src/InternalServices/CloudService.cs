/*
 * Triggers a Z-report upload to the cloud for a given date. RequestZReportExport, the
 * cloud-callable entry, logs and hands the work to the thread pool, so it returns before the
 * lookup or the upload happens. ZReportExport reads the stored report for that date and stops with
 * an error log when none is found. Otherwise it posts the report as a ZReportInfoRequest to the
 * internal export route.
 */
using System;
using System.Threading.Tasks;
using Brarovo.Front.Api.CloudApi.Client;
using Brarovo.Front.Api.ZReportExport.Export;
using Brarovo.Front.Api.ZReportExport.Models;

namespace Brarovo.Front.Api.ZReportExport.InternalServices
{
    public class CloudService
    {
        private readonly CloudApiClient cloudApiClient;
        
        private const string ZReportExportRoute = "/api/internal/exchange/z-report-export";
        private static readonly ILog Log = PluginContext.Log;

        public CloudService()
        {
            cloudApiClient = new CloudApiClient();
        }

        [CloudOperation]
        public void RequestZReportExport(CloudExportRequest request)
        {
            Log.Info($"RequestZReportExport. Request date: {request.ExportDate}");
            Task.Run(() => ZReportExport(request.ExportDate));
        }

        public void ZReportExport(DateTime requestDate)
        {
            Log.Info($"ZReportExport. Request date: {requestDate}");
            var storageZReportInfo = ServiceFactory.Instance.Storage.GetZReportInfo(requestDate);
            if (storageZReportInfo == null)
            {
                Log.Error($"ZReportExport. Z-report information for requested date is not found. Request date: {requestDate}");
                return;
            }

            // Converting to the request type adds the fixed CallCpy value, which the stored record
            // does not carry.
            var zReportInfoRequest = new ZReportInfoRequest(storageZReportInfo);
            Log.Info("ZReportExport. Call web operation");
            cloudApiClient.CallWeb(ZReportExportRoute, zReportInfoRequest);
        }
    }
}
