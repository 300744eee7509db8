using System;
using System.IO;
using Renci.SshNet;

namespace Brarovo.Front.Api.ZReportExport.Export
{
    /// <summary>
    /// Implementation of <see cref="IReportExport"/>, that uploads report to sftp. 
    /// </summary>
    public class SftpReportExport : IReportExport
    {
        private readonly string host;
        private readonly int port;
        private readonly string username;
        private readonly string password;
        
        /// <summary>
        /// A single client is created per instance and is reused for every export, connecting and
        /// disconnecting each time.
        /// </summary>
        private readonly SftpClient sftpClient;
        private readonly object sync = new object();
        
        private static readonly ILog Log = PluginContext.Log;

        /// <summary>
        /// Initializes new instance of <see cref="SftpReportExport"/>
        /// </summary>
        /// <param name="host">sftp host</param>
        /// <param name="port">sftp port</param>
        /// <param name="username">sftp username</param>
        /// <param name="password">sftp password</param>
        public SftpReportExport(string host, int port, string username, string password)
        {
            this.host = host;
            this.port = port;
            this.username = username;
            this.password = password;
            
            sftpClient = new SftpClient(host, port, username, password);
        }
        
        /// <summary>
        /// Exports data to the sftp path
        /// </summary>
        /// <param name="data"></param>
        /// <param name="fileName"></param>
        /// <param name="path"></param>
        public bool Export(string data, string fileName, string path = null)
        {
            // Serializes exports and Dispose, because the shared client cannot run two connect and
            // write cycles at once.
            lock (sync)
            {
                try
                {
                    sftpClient.Connect();
                    // Logs and returns false on a failed connect, so callers get false rather than
                    // an exception.
                    if (!sftpClient.IsConnected)
                    {
                        Log.Error($"Couldn't connect to sftp server. Host: {host}, Port: {port}");
                        return false;
                    }

                    var pathToWrite = fileName;
                    if (!string.IsNullOrWhiteSpace(path))
                    {
                        if (!sftpClient.Exists(path))
                            sftpClient.CreateDirectory(path);
                        // The server separates names with '/', whatever the local separator is.
                        pathToWrite = Path.Combine(path, fileName).Replace(Path.DirectorySeparatorChar, '/');
                    }

                    // Files are written as Windows-1251 text, so characters outside that code page
                    // are replaced.
                    var encoding = System.Text.Encoding.GetEncoding(1251);
                    // Overwrites any file that already has the same name.
                    sftpClient.WriteAllText(pathToWrite, data, encoding);
                }
                catch (Exception ex)
                {
                    Log.Error($"Exception thrown while working with sftp client. Exception: {ex}");
                    return false;
                }
                finally
                {
                    // Always disconnects, on success and on failure alike, so the next Export
                    // starts from a closed client.
                    sftpClient.Disconnect();
                }
            }

            return true;
        }

        /// <summary>
        /// Disposes sftp connection
        /// </summary>
        public void Dispose()
        {
            lock (sync)
            {
                sftpClient?.Dispose();
            }
        }
    }
}
