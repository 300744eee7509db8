using System;

namespace Brarovo.Front.Api.ZReportExport.Export
{
    /// <summary>
    /// Provides methods to export zReport
    /// </summary>
    public interface IReportExport : IDisposable
    {
        /// <summary>
        /// Exports data to specified path
        /// </summary>
        /// <param name="data"></param>
        /// <param name="fileName"></param>
        /// <param name="path"></param>
        bool Export(string data, string fileName, string path = null);
    }
}
