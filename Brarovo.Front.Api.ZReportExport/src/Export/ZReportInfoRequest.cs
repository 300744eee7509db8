/*
 * Serializable transfer copy of a stored Z-report that CloudService sends to the cloud. The
 * internal constructor copies every value from ZReportInfo, including its fixed CallCpy. The
 * public parameterless constructor lets a serializer build an empty instance and then fill it
 * through the setters.
 */
using System;
using Newtonsoft.Json;
using Brarovo.Front.Api.ZReportExport.Models;

namespace Brarovo.Front.Api.ZReportExport.Export
{
    [Serializable]
    public sealed class ZReportInfoRequest
    {
        public ZReportInfoRequest()
        {
        }

        /// <summary>
        /// Chains to the parameterless constructor first, then copies field by field; a null
        /// zReportInfo throws NullReferenceException on the first read.
        /// </summary>
        internal ZReportInfoRequest(ZReportInfo zReportInfo) : this()
        {
            this.CallCpy = zReportInfo.CallCpy;
            this.RegisterDateTime = zReportInfo.RegisterDateTime;
            this.StoreNumber = zReportInfo.StoreNumber;
            this.SerialNumber = zReportInfo.SerialNumber;
            this.TaxPayerId = zReportInfo.TaxPayerId;
            this.SessionNumber = zReportInfo.SessionNumber;
            this.SalesSumTotal = zReportInfo.SalesSumTotal;
            this.SalesSum = zReportInfo.SalesSum;
            this.RefundsCount = zReportInfo.RefundsCount;
            this.RefundsSum = zReportInfo.RefundsSum;
            this.CancelCount = zReportInfo.CancelCount;
            this.CancelSum = zReportInfo.CancelSum;
            this.CashPaymentSum = zReportInfo.CashPaymentSum;
            this.NonCashPaymentsSum = zReportInfo.NonCashPaymentsSum;
            this.KkmRegistrationNumber = zReportInfo.KkmRegistrationNumber;
            this.SalesCount = zReportInfo.SalesCount;
            this.CashNumber = zReportInfo.CashNumber;
        }

        /// <summary>
        /// JsonProperty with no name keeps the C# property name, here "CallCpy", as the JSON key.
        /// </summary>
        [JsonProperty]
        public string CallCpy { get; set; }
        [JsonProperty]
        public DateTime? RegisterDateTime { get; set; }
        
        [JsonProperty]
        public string StoreNumber { get; set; }
        
        [JsonProperty]
        public string SerialNumber { get; set; }
        
        [JsonProperty]
        public string TaxPayerId { get; set; }
        
        /// <summary>
        /// The nullable types carry through values the stored record lacks: with Newtonsoft's
        /// default settings they are written as JSON null rather than as 0 or a default date.
        /// </summary>
        [JsonProperty]
        public int? SessionNumber { get; set; }
        
        [JsonProperty]
        public double? SalesSumTotal { get; set; }
        
        [JsonProperty]
        public double? SalesSum { get; set; }
        
        [JsonProperty]
        public int? RefundsCount { get; set; }
        
        [JsonProperty]
        public double? RefundsSum { get; set; }
        
        [JsonProperty]
        public int? CancelCount { get; set; }
        
        [JsonProperty]
        public double? CancelSum { get; set; }
        
        [JsonProperty]
        public double? CashPaymentSum { get; set; }
        
        [JsonProperty]
        public double? NonCashPaymentsSum { get; set; }
        
        [JsonProperty]
        public string KkmRegistrationNumber { get; set; }
        
        [JsonProperty]
        public int? SalesCount { get; set; }
        
        [JsonProperty]
        public int? CashNumber { get; set; }
    }
}
