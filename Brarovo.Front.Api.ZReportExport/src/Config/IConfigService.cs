/*
 * Read-only export settings; in ConfigService the four SFTP values are readable only when
 * IsSftpConfigInitialized is true.
 */
namespace Brarovo.Front.Api.ZReportExport.Config
{
    internal interface IConfigService
    {
        int StorageDaysLimit { get; }
        string ExportPath { get; }
        string Hostname { get; }
        int Port { get; }
        string Username { get; }
        string Password { get; }
        bool IsSftpConfigInitialized { get; }
    }
}
