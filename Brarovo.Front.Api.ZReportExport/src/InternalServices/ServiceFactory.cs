/*
 * Lazily creates one shared holder that builds the report storage, the configuration service, an
 * SFTP exporter (only when SFTP settings are present) and a cloud service, then hands them out
 * through properties. Disposable services are pushed onto a stack as they are built, so Dispose
 * releases them in reverse order. Storage, ConfigService and CloudService check the initialized
 * flag before returning.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brarovo.Front.Api.ZReportExport.Config;
using Brarovo.Front.Api.ZReportExport.Export;
using Brarovo.Front.Api.ZReportExport.Storage;

namespace Brarovo.Front.Api.ZReportExport.InternalServices
{
    internal sealed class ServiceFactory : IDisposable
    {
        /// <summary>
        /// A stack makes Dispose release the SFTP exporter before the storage that was pushed
        /// first.
        /// </summary>
        private readonly Stack<IDisposable> subscriptions = new Stack<IDisposable>();

        private readonly bool isInitialized;

        private readonly ZReportInfoStorage storage;
        private readonly IConfigService configService;
        private readonly IReportExport sftpReportExport;
        private readonly CloudService cloudService;

        private static ServiceFactory instance;

        /// <summary>
        /// First access runs the constructor; later accesses return the stored object.
        /// </summary>
        public static ServiceFactory Instance { get { return instance ?? (instance = new ServiceFactory()); } }

        private ServiceFactory()
        {
            storage = new ZReportInfoStorage();
            subscriptions.Push(storage);
            configService = new ConfigService();
            // When false, sftpReportExport stays null and nothing is pushed for it.
            if (configService.IsSftpConfigInitialized)
            {
                sftpReportExport = new SftpReportExport(configService.Hostname,
                                                        configService.Port,
                                                        configService.Username,
                                                        configService.Password);
                subscriptions.Push(sftpReportExport);
            }
            cloudService = new CloudService();
            // Set only after every service above has been built.
            isInitialized = true;
        }

        private void CheckServiceIsInitialized()
        {
            if (!isInitialized)
                throw new InvalidOperationException("ServiceFactory is not initialized");
        }

        public void Dispose()
        {
            // Pops until the stack is empty, so a second Dispose call finds nothing left to
            // release.
            while (subscriptions.Any())
            {
                var subscription = subscriptions.Pop();
                subscription?.Dispose();
            }
        }

        public bool IsInitialized { get { return isInitialized; } }

        public ZReportInfoStorage Storage
        {
            get
            {
                CheckServiceIsInitialized();
                return storage;
            }
        }

        public IConfigService ConfigService
        {
            get
            {
                CheckServiceIsInitialized();
                return configService;
            }
        }

        [Obsolete("Used only for transitional period from SFTP to Web export")]
        public IReportExport SftpReportExport
        {
            // Has no initialization check, and returns null when SFTP settings were not
            // initialized.
            get { return sftpReportExport; }
        }

        public CloudService CloudService
        {
            get
            {
                CheckServiceIsInitialized();
                return cloudService;
            }
        }
    }
}
