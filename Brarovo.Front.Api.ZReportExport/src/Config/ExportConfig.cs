using System;

namespace Brarovo.Front.Api.ZReportExport.Config
{
    /// <summary>
    /// Export config
    /// </summary>
    [Serializable]
    public class ExportConfig
    {
        /// <summary>
        /// Applies only when an ExportConfig is used without being overwritten. ConfigService
        /// always replaces it with the parsed value.
        /// </summary>
        private const int DefaultStorageDaysLimit = 30;
        
        /// <summary>
        /// Configuration for sftp connection
        /// </summary>
        public SftpConfig SftpConfig { get; set; } = new SftpConfig();
        
        /// <summary>
        /// The path to save csv reports.
        /// </summary>
        public string ExportPath { get; set; } = string.Empty;
        
        /// <summary>
        /// How many days to store reports
        /// </summary>
        public int StorageDaysLimit { get; set; }

        /// <summary/>
        public ExportConfig()
        {
            // Also used when deserialization does not supply a value.
            StorageDaysLimit = DefaultStorageDaysLimit;
        }
    }
}
