using System;
using System.Data.Linq.Mapping;

namespace Brarovo.Front.Api.ZReportExport.Storage
{
    /// <summary>
    /// Maps to the ZReports table; one row per saved z-report.
    /// </summary>
    [Table(Name = "ZReports")]
    internal sealed class ZReportInfoEntity
    {
        /// <summary>
        /// Идентификатор записи.
        /// </summary>
        [Column(IsPrimaryKey = true, CanBeNull = false)]
        public Guid Id = Guid.NewGuid();

        /// <summary>
        /// Дата регистрации отчета.
        /// </summary>
        [Column(CanBeNull = true)]
        public DateTime? RegisterDateTime { get; set; }

        /// <summary>
        /// Номер торговой точки.
        /// </summary>
        [Column(CanBeNull = true)]
        public string StoreNumber { get; set; }

        /// <summary>
        /// Серийный номер ККМ.
        /// </summary>
        [Column(CanBeNull = true)]
        public string SerialNumber { get; set; }

        /// <summary>
        /// Идентификатор налогоплательщика.
        /// </summary>
        [Column(CanBeNull = true)]
        public string TaxPayerId { get; set; }

        /// <summary>
        /// Номер смены.
        /// </summary>
        [Column(CanBeNull = true)]
        public int? SessionNumber { get; set; }

        /// <summary>
        /// Сумма всех продаж.
        /// </summary>
        [Column(CanBeNull = true)]
        public double? SalesSumTotal { get; set; }

        /// <summary>
        /// Сумма продаж.
        /// </summary>
        [Column(CanBeNull = true)]
        public double? SalesSum { get; set; }

        /// <summary>
        /// Количество возвратов.
        /// </summary>
        [Column(CanBeNull = true)]
        public int? RefundsCount { get; set; }

        /// <summary>
        /// Сумма возвратов.
        /// </summary>
        [Column(CanBeNull = true)]
        public double? RefundsSum { get; set; }

        /// <summary>
        /// Количество отмен.
        /// </summary>
        [Column(CanBeNull = true)]
        public int? CancelCount { get; set; }

        /// <summary>
        /// Сумма отмен.
        /// </summary>
        [Column(CanBeNull = true)]
        public double? CancelSum { get; set; }

        /// <summary>
        /// Сумма наличных.
        /// </summary>
        [Column(CanBeNull = true)]
        public double? CashPaymentSum { get; set; }

        /// <summary>
        /// Сумма безналичного расчета.
        /// </summary>
        [Column(CanBeNull = true)]
        public double? NonCashPaymentsSum { get; set; }

        /// <summary>
        /// Регистрационный номер ККМ.
        /// </summary>
        [Column(CanBeNull = true)]
        public string KkmRegistrationNumber { get; set; }

        /// <summary>
        /// Количество продаж.
        /// </summary>
        [Column(CanBeNull = true)]
        public int? SalesCount { get; set; }

        /// <summary>
        /// Номер кассы.
        /// </summary>
        [Column(CanBeNull = true)]
        public int? CashNumber { get; set; }
    }
}
