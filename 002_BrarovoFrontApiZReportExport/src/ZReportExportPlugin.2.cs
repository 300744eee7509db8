using System;

using Brarovo.Front.Api.Attributes;
using Brarovo.Front.Api.CloudApi.Client;
using Brarovo.Front.Api.ZReportExport.InternalServices;

namespace Brarovo.Front.Api.ZReportExport
{
    /// <summary>
    /// Licensing attribute; the module id value is kept as given and is not interpreted here.
    /// </summary>
    [PluginLicenseModuleId(21055418)]
    public sealed class ZReportExportPlugin : IFrontPlugin
    {
        private readonly IDisposable zReportTaskProcessorSubscription;
        private readonly CloudContext cloudContext = new CloudContext();
        private readonly ServiceFactory serviceFactory;

        private static readonly ILog Log = PluginContext.Log;

        public ZReportExportPlugin()
        {
            // Registration runs in the constructor, so the cloud context is live before any
            // processor or operation below can be called.
            cloudContext.Register(null);
            serviceFactory = ServiceFactory.Instance;
            // The returned subscription is the only handle for unregistering the processor, so it
            // is kept for Dispose.
            zReportTaskProcessorSubscription = PluginContext.Operations.RegisterChequeTaskProcessor(new ZReportTaskProcessor());

            // Other plugins call this by the pair "ZReportExportPlugin"/"ManualExport" with a
            // four-field tuple; renaming either string or reordering the tuple breaks those
            // callers.
            PluginContext.Operations.RegisterExternalOperation<(DateTime requestDate, string callerPluginName, int callerPluginModuleId, Guid callerTerminalId), bool>(
                "ZReportExportPlugin",
                "ManualExport",
                data => ManualExport(data.requestDate, data.callerPluginName, data.callerPluginModuleId, data.callerTerminalId));
        }

        public void Dispose()
        {
            // Disposal follows construction order, with the service factory released last because
            // the processor callbacks still reach it.
            cloudContext.Dispose();
            zReportTaskProcessorSubscription?.Dispose();
            serviceFactory.Dispose();
        }

        [Obsolete("Used only for transitional period from SFTP to Web export")]
        public bool ManualExport(DateTime requestDate, string callerPluginName, int callerPluginModuleId, Guid callerTerminalId)
        {
            Log.Info($"Manual z-report export. Request date: {requestDate}, Caller plugin name: {callerPluginName}, Caller plugin module id: {callerPluginModuleId}, Terminal id: {callerTerminalId}");

            // Looks up the stored record by date, so a manual export can only resend a day whose
            // BeforeZReport already saved data.
            var zReportInfo = ServiceFactory.Instance.Storage.GetZReportInfo(requestDate);
            if (zReportInfo == null)
            {
                Log.Error($"ManualExport. Z-report information for requested date is not found. Request date: {requestDate}");
                return false;
            }

            var exportString = ZReportInfoHelper.BuildExportString(zReportInfo);
            var exportFileName = ZReportInfoHelper.BuildFileName(zReportInfo);
            // A null file name means the serial or session number was missing; nothing is uploaded
            // then.
            if (exportFileName == null)
            {
                Log.Error($"ManualExport. Can't build filename for requested date. Request date: {requestDate}");
                return false;
            }

            var exportPath = ZReportInfoHelper.BuildPath(zReportInfo, ServiceFactory.Instance.ConfigService.ExportPath);
            // The SFTP service is used here without the null check done in AfterZReport, and the
            // upload runs synchronously so the caller gets its result.
            return ServiceFactory.Instance.SftpReportExport.Export(exportString, exportFileName, exportPath);
        }
    }
}
