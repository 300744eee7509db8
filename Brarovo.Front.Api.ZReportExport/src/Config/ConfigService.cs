/*
 * Loads the export plugin settings from appSettings once, in the constructor, and exposes them
 * through IConfigService. StorageDaysLimit and ExportPath are always read. The four SFTP values
 * are read only when all of their keys are present, and IsSftpConfigInitialized records which case
 * happened. Any failure while reading is logged and rethrown, so a bad configuration makes
 * construction itself fail. The SFTP properties read through config.SftpConfig, which is null when
 * the keys are missing, so callers must check IsSftpConfigInitialized before reading them.
 */
using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Linq;

namespace Brarovo.Front.Api.ZReportExport.Config
{
    /// <summary>
    /// Export plugin configuration
    /// </summary>
    internal sealed class ConfigService : IConfigService
    {
        /// <summary>
        /// App settings keys configuration
        /// </summary>
        private static class ConfigKeys
        {
            public const string Hostname = "Hostname";
            public const string Port = "Port";
            public const string Username = "Username";
            public const string Password = "Password";
            public const string ExportPath = "ExportPath";
            public const string StorageDaysLimit = "StorageDaysLimit";

            public static readonly string[] SftpConfigKeys = { Hostname, Port, Username, Password };
        }
        
        /// <summary>
        /// Configuration from app settings
        /// </summary>
        private readonly ExportConfig config;
        
        /// <summary>
        /// Instance field initializers run before the constructor body, so Log is already set when
        /// GetConfigFromAppSettings logs.
        /// </summary>
        private readonly ILog Log = PluginContext.Log;
        
        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigService"/> class.
        /// </summary>
        public ConfigService()
        {
            config = GetConfigFromAppSettings();
        }

        private ExportConfig GetConfigFromAppSettings()
        {
            var result = new ExportConfig();
            try
            {
                NameValueCollection appSettings = ConfigurationManager.AppSettings;
                string[] keys = appSettings.AllKeys;

                // This key is required: if it is absent the indexer yields null and int.Parse
                // throws, which the general catch logs and rethrows; a non-numeric value ends in
                // the FormatException catch.
                result.StorageDaysLimit = int.Parse(appSettings[ConfigKeys.StorageDaysLimit]);
                result.ExportPath = appSettings[ConfigKeys.ExportPath];

                foreach (var sftpConfigKey in ConfigKeys.SftpConfigKeys)
                {
                    // Only the presence of a key is checked, so a key with an empty value passes
                    // here; an empty Port then fails in int.Parse below.
                    if (keys.Contains(sftpConfigKey)) continue;
                    Log.Warn("Sftp settings is not configured");
                    // The first missing key ends the read with SFTP disabled, for example when
                    // Hostname, Port and Username are set but Password is not.
                    result.SftpConfig = null;
                    IsSftpConfigInitialized = false;
                    return result;
                }
                
                result.SftpConfig = new SftpConfig
                {
                    Hostname = appSettings[ConfigKeys.Hostname],
                    Port = int.Parse(appSettings[ConfigKeys.Port]),
                    Username = appSettings[ConfigKeys.Username],
                    Password = appSettings[ConfigKeys.Password]
                };
                IsSftpConfigInitialized = true;
            }
            catch (ConfigurationErrorsException ex)
            {
                Log.Error("Error while opening config file", ex);
                // Each catch only adds its own log message; the bare throw keeps the original
                // exception and stack trace.
                throw;
            }
            catch (FormatException ex)
            {
                Log.Error("Error while parse integer values from config", ex);
                throw;
            }
            catch (Exception ex)
            {
                Log.Error("Error while reading values from config", ex);
                throw;
            }

            return result;
        }

        /// <summary>
        /// How much days store reports
        /// </summary>
        public int StorageDaysLimit => config.StorageDaysLimit;

        /// <summary>
        /// The path to save csv reports.
        /// </summary>
        public string ExportPath => config.ExportPath;
        
        /// <summary>
        /// Hostname to export csv.
        /// </summary>
        public string Hostname => config.SftpConfig.Hostname;
        
        /// <summary>
        /// Port to export csv.
        /// </summary>
        public int Port => config.SftpConfig.Port;
        
        /// <summary>
        /// Username to export csv.
        /// </summary>
        public string Username => config.SftpConfig.Username;
        
        /// <summary>
        /// Password to export csv.
        /// </summary>
        public string Password => config.SftpConfig.Password;
        
        /// <summary>
        /// Whether sftp configuration is present
        /// </summary>
        public bool IsSftpConfigInitialized { get; private set; }
    }
}
