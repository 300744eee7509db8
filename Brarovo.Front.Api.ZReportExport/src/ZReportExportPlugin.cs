using System;
using Brarovo.Front.Api.Attributes;
using Brarovo.Front.Api.CloudApi.Client;
using Brarovo.Front.Api.Devices;
using Brarovo.Front.Api.ZReportExport.InternalServices;

namespace Brarovo.Front.Api.ZReportExport
{
    /// <summary>
    /// Плагин выгрузки z-отчета.
    /// </summary>
    // Licensing attribute; the module id value is kept as given and is not interpreted here.
    [PluginLicenseModuleId(21055418)]
    public sealed class ZReportExportPlugin : IFrontPlugin
    {
        private readonly IDisposable zReportTaskProcessorSubscription;
        private readonly IDisposable manualExportSubscription;

        private readonly CloudContext cloudContext = new CloudContext();
        private readonly ServiceFactory serviceFactory; 

        private static readonly ILog Log = PluginContext.Log;

        /// <inheritdoc />
        public ZReportExportPlugin()
        {
            // Registration runs in the constructor, so the cloud context is live before any
            // processor or operation below can be called.
            cloudContext.Register();

            serviceFactory = ServiceFactory.Instance;

            // The returned subscription is the only handle for unregistering the processor, so it
            // is kept for Dispose.
            zReportTaskProcessorSubscription = PluginContext.Operations
                .RegisterChequeTaskProcessor(new ZReportTaskProcessor());
            // Other plugins call this by the pair "ZReportExportPlugin"/"ManualExport" with a
            // four-field tuple; renaming either string or reordering the tuple breaks those
            // callers.
            manualExportSubscription = PluginContext.Operations.RegisterExternalOperation<(DateTime, string, int, Guid), bool>(typeof(ZReportExportPlugin).Name, "ManualExport", data => ManualExport(data.Item1, data.Item2, data.Item3, data.Item4));
        }

        /// <inheritdoc />
        public void Dispose()
        {
            // Disposal follows construction order, with the service factory released last because
            // the processor callbacks still reach it.
            cloudContext.Dispose();

            zReportTaskProcessorSubscription?.Dispose();
            manualExportSubscription?.Dispose();
            serviceFactory.Dispose();
        }

        
        /// <summary>
        ///     Метод для транзитного периода для явного вызова плагина выгрузки z-отчета.
        ///     Можно вызывать из других плагинов, используя: 
        ///     (bool)PluginContext.Operations.InvokeExternalOperation(typeof(ZReportExportPlugin).Name, "ManualExport", requestDate, callerPluginName, callerPluginModuleId, callerTerminalId)
        /// </summary>
        /// <param name="requestDate">Дата за которую необходимо выгрузить z-отчет</param>
        /// <param name="callerPluginName">Имя вызывающего плагина</param>
        /// <param name="callerPluginModuleId">Идентификатор плагина, из которого вызывается метод</param>
        /// <param name="callerTerminalId">Терминал, с которого вызывается метод</param>
        /// <returns>Отработал ли метод штатно</returns>
        [Obsolete("Used only for transitional period from SFTP to Web export")]
        public bool ManualExport(DateTime requestDate, string callerPluginName, int callerPluginModuleId, Guid callerTerminalId)
        {
            Log.Info($"Manual z-report export. Request date: {requestDate}, Caller plugin name: {callerPluginName}, Caller plugin module id: {callerPluginModuleId}, Terminal id: {callerTerminalId}");

            // Looks up the stored record by date, so a manual export can only resend a day whose
            // BeforeZReport already saved data.
            var zReport = ServiceFactory.Instance.Storage.GetZReportInfo(requestDate);

            if (zReport == null)
            {
                Log.Error($"ManualExport. Z-report information for requested date is not found. Request date: {requestDate}");
                return false;
            }

            var exportString = ZReportInfoHelper.BuildExportString(zReport);

            var exportFileName = ZReportInfoHelper.BuildFileName(zReport);
            // A null file name means the serial or session number was missing; nothing is uploaded
            // then.
            if (exportFileName == null)
            {
                Log.Error($"ManualExport. Can't build filename for requested date. Request date: {requestDate}");
                return false;
            }

            var exportPath = ZReportInfoHelper.BuildPath(zReport, ServiceFactory.Instance.ConfigService.ExportPath);

            // The SFTP service is used here without the null check done in AfterZReport, and the
            // upload runs synchronously so the caller gets its result.
            return ServiceFactory.Instance.SftpReportExport.Export(exportString, exportFileName, exportPath);
        }
    }
}
