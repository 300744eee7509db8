/*
 * Holds the in-memory Z-report record and the extension methods that map it to and from
 * ZReportInfoEntity, the storage row type. The two converters copy the same sixteen values field
 * by field. CallCpy is not among them, because it has no setter on the model and comes out the
 * same for every instance. Clone gives callers a separate copy of a record.
 */
using System;
using Brarovo.Front.Api.ZReportExport.Storage;

namespace Brarovo.Front.Api.ZReportExport.Models
{
    internal static class Converters
    {
        /// <summary>
        /// A null entity throws NullReferenceException; ZReportInfoStorage calls this through ?. so
        /// that a missing row becomes a null model.
        /// </summary>
        public static ZReportInfo ToModel(this ZReportInfoEntity entity)
        {
            return new ZReportInfo
            {
                RegisterDateTime = entity.RegisterDateTime,
                StoreNumber = entity.StoreNumber,
                SerialNumber = entity.SerialNumber,
                TaxPayerId = entity.TaxPayerId,
                SessionNumber = entity.SessionNumber,
                SalesSumTotal = entity.SalesSumTotal,
                SalesSum = entity.SalesSum,
                RefundsCount = entity.RefundsCount,
                RefundsSum = entity.RefundsSum,
                CancelCount = entity.CancelCount,
                CancelSum = entity.CancelSum,
                CashPaymentSum = entity.CashPaymentSum,
                NonCashPaymentsSum = entity.NonCashPaymentsSum,
                KkmRegistrationNumber = entity.KkmRegistrationNumber,
                SalesCount = entity.SalesCount,
                CashNumber = entity.CashNumber
            };
        }

        /// <summary>
        /// Used by ZReportInfoStorage.InsertOrUpdate; a field added to the model must be added here
        /// and in ToModel, or it drops out on a round trip.
        /// </summary>
        public static ZReportInfoEntity ToEntity(this ZReportInfo info)
        {
            return new ZReportInfoEntity
            {
                RegisterDateTime = info.RegisterDateTime,
                StoreNumber = info.StoreNumber,
                SerialNumber = info.SerialNumber,
                TaxPayerId = info.TaxPayerId,
                SessionNumber = info.SessionNumber,
                SalesSumTotal = info.SalesSumTotal,
                SalesSum = info.SalesSum,
                RefundsCount = info.RefundsCount,
                RefundsSum = info.RefundsSum,
                CancelCount = info.CancelCount,
                CancelSum = info.CancelSum,
                CashPaymentSum = info.CashPaymentSum,
                NonCashPaymentsSum = info.NonCashPaymentsSum,
                KkmRegistrationNumber = info.KkmRegistrationNumber,
                SalesCount = info.SalesCount,
                CashNumber = info.CashNumber
            };
        }
    }

    internal sealed class ZReportInfo
    {
        /// <summary>
        /// Computed on each read and the same for every instance, so it needs no storage and is
        /// unaffected by Clone and the converters.
        /// </summary>
        public string CallCpy => "0099";
        public DateTime? RegisterDateTime { get; set; }
        public string StoreNumber { get; set; }
        public string SerialNumber { get; set; }
        public string TaxPayerId { get; set; }
        public int? SessionNumber { get; set; }
        public double? SalesSumTotal { get; set; }
        public double? SalesSum { get; set; }
        public int? RefundsCount { get; set; }
        public double? RefundsSum { get; set; }
        public int? CancelCount { get; set; }
        public double? CancelSum { get; set; }
        public double? CashPaymentSum { get; set; }
        public double? NonCashPaymentsSum { get; set; }
        public string KkmRegistrationNumber { get; set; }
        public int? SalesCount { get; set; }
        public int? CashNumber { get; set; }

        /// <summary>
        /// A copy of the record; every value is a number, a date or a string, so none is shared.
        /// </summary>
        public ZReportInfo Clone()
        {
            // MemberwiseClone copies each field value directly into a new object without calling a
            // constructor.
            return (ZReportInfo)MemberwiseClone();
        }
    }
}
