using System;

namespace Brarovo.Front.Api.ZReportExport.Config
{
    /// <summary>
    /// Sftp settings from config
    /// </summary>
    [Serializable]
    public class SftpConfig
    {
        /// <summary>
        /// Hostname to export csv.
        /// </summary>
        public string Hostname { get; set; } = string.Empty;
        
        /// <summary>
        /// Port to export csv.
        /// </summary>
        public int Port { get; set; }
        
        /// <summary>
        /// Username to export csv.
        /// </summary>
        public string Username { get; set; } = string.Empty;
        
        /// <summary>
        /// Password to export csv.
        /// </summary>
        public string Password { get; set; } = string.Empty;
    }
}
