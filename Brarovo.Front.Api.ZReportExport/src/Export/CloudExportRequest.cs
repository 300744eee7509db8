/*
 * Request body carrying the date whose Z-report is to be exported, serialized as "exportDate".
 */
using System;
using Newtonsoft.Json;
using Brarovo.Front.Api.CloudApi.Client;

namespace Brarovo.Front.Api.ZReportExport.Export
{
    [Serializable]
    public class CloudExportRequest
    {
        [JsonProperty("exportDate")]
        public DateTime ExportDate { get; set; }
    }
}
