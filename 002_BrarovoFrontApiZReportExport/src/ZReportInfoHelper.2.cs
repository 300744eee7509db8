using Brarovo.Front.Api.ZReportExport.Models;
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace Brarovo.Front.Api.ZReportExport
{
    /// <summary>
    /// Представляет вспомогательные методы для обработки объекта <see cref="ZReportInfo"/>.
    /// </summary>
    internal static class ZReportInfoHelper
    {
        private static readonly ILog Log = PluginContext.Log;

        // Значения по умолчанию
        private const char DefaultDelimiter = ' ';
        private const char DefaultFilenameDelimiter = '_';
        private const string DefaultFilenameExt = "rfs";
        private const string DefaultStringValue = "N/A";
        private const string DefaultDateFormat = "yyyyMMdd";
        private const string DefaultTimeFormat = "HHmmss";
        private const string DefaultIntFormat = "D";
        private const string DefaultDoubleFormat = "G";
        /// <summary>
        /// Width of the serial number part of the file name, left-padded with zeros.
        /// </summary>
        private const int DefaultFilenameSerialNumberLength = 14;
        private const int DefaultKkmRegNumberLength = 16;

        /// <summary>
        /// Ширины колонок в экспортируемых данных.
        /// </summary>
        private static class ColumnsWidth
        {
            public const int CallCpy = 4;
            public const int StoreNumber = 5;
            public const int SerialNumber = 16;
            public const int TaxPayerId = 14;
            public const int SessionNumber = 6;
            public const int SalesSumTotal = 14;
            public const int SalesSum = 10;
            public const int RefundsCount = 4;
            public const int RefundsSum = 8;
            public const int CancelCount = 4;
            public const int CancelSum = 8;
            public const int CashPaymentSum = 10;
            public const int NonCashPaymentsSum = 10;
            public const int RegisterDate = 8;
            public const int RegisterTime = 6;
            public const int KkmRegistrationNumber = 16;
            public const int SalesCount = 6;
            public const int CashNumber = 3;
        }

        /// <summary>
        /// Null dates become "N/A" so a missing value still fills its fixed-width column.
        /// </summary>
        public static string GetDateValueOrDefault(
            this DateTime? value,
            string format = DefaultDateFormat,
            string defaultValue = DefaultStringValue)
        {
            if (value == null)
            {
                return defaultValue;
            }

            return value.Value.ToString(format);
        }

        public static string GetTimeValueOrDefault(
            this DateTime? value,
            string format = DefaultTimeFormat,
            string defaultValue = DefaultStringValue)
        {
            if (value == null)
            {
                return defaultValue;
            }

            return value.Value.ToString(format);
        }

        public static string GetDoubleValueOrDefault(
            this double? value,
            string format = DefaultDoubleFormat,
            string defaultValue = DefaultStringValue)
        {
            if (value == null)
            {
                return defaultValue;
            }

            return value.Value.ToString(format);
        }

        public static string GetIntValueOrDefault(
            this int? value,
            string format = DefaultIntFormat,
            string defaultValue = DefaultStringValue)
        {
            if (value == null)
            {
                return defaultValue;
            }

            return value.Value.ToString(format);
        }

        public static string GetStringValueOrDefault(this string value, string defaultValue = DefaultStringValue)
        {
            return value ?? defaultValue;
        }

        /// <summary>
        /// Turns currency units into hundredths; null stays null. Example: 12.5 becomes 1250.
        /// </summary>
        public static double? ConvertToCoins(this double? value)
        {
            return value * 100;
        }

        /// <summary>
        /// Keeps the rightmost characters. Example: "ABCDEFG" trimmed to 4 gives "DEFG".
        /// </summary>
        public static string TrimToLength(this string valueString, int length)
        {
            if (valueString.Length <= length)
            {
                return valueString;
            }

            var skipCount = valueString.Length - length;
            return new string(valueString.Skip(skipCount).ToArray());
        }

        public static StringBuilder AppendWithDelimiter(this StringBuilder builder, string value, char delimiter = DefaultDelimiter, int delimiterCount = 1)
        {
            builder.Append(value);
            builder.Append(new string(delimiter, delimiterCount));

            return builder;
        }

        /// <summary>
        /// Pads on the left to right-align the value; longer values are returned unchanged and will
        /// shift every later column.
        /// </summary>
        public static string CompleteStringToWidth(this string value, int length = 0, char completionSymbol = ' ')
        {
            if (length <= value.Length)
            {
                return value;
            }

            var completionCount = length - value.Length;
            var completionString = new string(completionSymbol, completionCount);

            return completionString + value;
        }

        /// <summary>
        /// Формирует строку данных об отчете для экспорта.
        /// </summary>
        public static string BuildExportString(ZReportInfo zReportInfo)
        {
            var sb = new StringBuilder();

            // The first column is followed by two spaces, unlike the rest.
            sb.AppendWithDelimiter((zReportInfo.CallCpy).CompleteStringToWidth(ColumnsWidth.CallCpy), DefaultDelimiter, 2);
            sb.AppendWithDelimiter((zReportInfo.StoreNumber).CompleteStringToWidth(ColumnsWidth.StoreNumber));
            sb.AppendWithDelimiter((zReportInfo.SerialNumber.GetStringValueOrDefault(DefaultStringValue)).CompleteStringToWidth(ColumnsWidth.SerialNumber));
            sb.AppendWithDelimiter((zReportInfo.TaxPayerId.GetStringValueOrDefault(DefaultStringValue)).CompleteStringToWidth(ColumnsWidth.TaxPayerId));
            sb.AppendWithDelimiter((zReportInfo.SessionNumber.GetIntValueOrDefault(DefaultIntFormat, DefaultStringValue)).CompleteStringToWidth(ColumnsWidth.SessionNumber));
            sb.AppendWithDelimiter((zReportInfo.SalesSumTotal.GetDoubleValueOrDefault(DefaultDoubleFormat, DefaultStringValue)).CompleteStringToWidth(ColumnsWidth.SalesSumTotal));
            sb.AppendWithDelimiter((zReportInfo.SalesSum.GetDoubleValueOrDefault(DefaultDoubleFormat, DefaultStringValue)).CompleteStringToWidth(ColumnsWidth.SalesSum));
            sb.AppendWithDelimiter((zReportInfo.RefundsCount.GetIntValueOrDefault(DefaultIntFormat, DefaultStringValue)).CompleteStringToWidth(ColumnsWidth.RefundsCount));
            sb.AppendWithDelimiter((zReportInfo.RefundsSum.GetDoubleValueOrDefault(DefaultDoubleFormat, DefaultStringValue)).CompleteStringToWidth(ColumnsWidth.RefundsSum));
            sb.AppendWithDelimiter((zReportInfo.CancelCount.GetIntValueOrDefault(DefaultIntFormat, DefaultStringValue)).CompleteStringToWidth(ColumnsWidth.CancelCount));
            sb.AppendWithDelimiter((zReportInfo.CancelSum.GetDoubleValueOrDefault(DefaultDoubleFormat, DefaultStringValue)).CompleteStringToWidth(ColumnsWidth.CancelSum));
            sb.AppendWithDelimiter((zReportInfo.CashPaymentSum.GetDoubleValueOrDefault(DefaultDoubleFormat, DefaultStringValue)).CompleteStringToWidth(ColumnsWidth.CashPaymentSum));
            sb.AppendWithDelimiter((zReportInfo.NonCashPaymentsSum.GetDoubleValueOrDefault(DefaultDoubleFormat, DefaultStringValue)).CompleteStringToWidth(ColumnsWidth.NonCashPaymentsSum));
            sb.AppendWithDelimiter((zReportInfo.RegisterDateTime.GetDateValueOrDefault(DefaultDateFormat, DefaultStringValue)).CompleteStringToWidth(ColumnsWidth.RegisterDate));
            sb.AppendWithDelimiter((zReportInfo.RegisterDateTime.GetTimeValueOrDefault(DefaultTimeFormat, DefaultStringValue)).CompleteStringToWidth(ColumnsWidth.RegisterTime));
            // The registration number is trimmed first so that an overlong value keeps its last 16
            // characters and its column width holds.
            sb.AppendWithDelimiter((zReportInfo.KkmRegistrationNumber.GetStringValueOrDefault(DefaultStringValue).TrimToLength(DefaultKkmRegNumberLength)).CompleteStringToWidth(ColumnsWidth.KkmRegistrationNumber));
            sb.AppendWithDelimiter((zReportInfo.SalesCount.GetIntValueOrDefault(DefaultIntFormat, DefaultStringValue)).CompleteStringToWidth(ColumnsWidth.SalesCount));
            // The last column is closed by a newline instead of a space.
            sb.AppendWithDelimiter((zReportInfo.CashNumber.GetIntValueOrDefault(DefaultIntFormat, DefaultStringValue)).CompleteStringToWidth(ColumnsWidth.CashNumber), '\n');

            return sb.ToString();
        }

        /// <summary>
        /// Формирует имя файла для экспорта отчета.
        /// </summary>
        public static string BuildFileName(ZReportInfo zReportInfo, char filenameDelimiter = DefaultFilenameDelimiter)
        {
            // Both values go into the file name, so it cannot be built without them.
            if (zReportInfo.SerialNumber == null || zReportInfo.SessionNumber == null)
            {
                Log.Error("Can't get data from z-report info for filename. SerialNumber: " + zReportInfo.SerialNumber + ", SessionNumber: " + zReportInfo.SessionNumber);
                return null;
            }

            var sb = new StringBuilder();

            // Example: serial "123456" becomes "00000000123456"; serial "ABCDEFGHIJKLMNOP" becomes
            // "CDEFGHIJKLMNOP".
            var fileNameSerial = zReportInfo.SerialNumber.TrimToLength(DefaultFilenameSerialNumberLength).CompleteStringToWidth(DefaultFilenameSerialNumberLength, '0');
            var fileNameSession = zReportInfo.SessionNumber.Value.ToString("D4");
            // The name uses today's date, not the register's date, so a manual export for an older
            // date carries the date of the export day.
            var fileNameDate = DateTime.Today.ToString(DefaultDateFormat);

            sb.AppendWithDelimiter("Z1", filenameDelimiter);
            sb.AppendWithDelimiter(fileNameSerial, filenameDelimiter);
            sb.AppendWithDelimiter(fileNameSession, filenameDelimiter);
            sb.Append(fileNameDate);
            sb.Append('.');
            sb.Append(DefaultFilenameExt);

            return sb.ToString();
        }

        /// <summary>
        /// Формирует путь для выгрузки отчета.
        /// </summary>
        public static string BuildPath(ZReportInfo zReportInfo, string path)
        {
            // Puts each store's reports in a subfolder named after its store number.
            return Path.Combine(path, zReportInfo.StoreNumber);
        }
    }
}
