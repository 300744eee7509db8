/*
 * Turns a stored z-report record into one fixed-width text line, an export file name and an upload
 * folder path. Small extension helpers convert each nullable field to text, writing "N/A" when it
 * is null. CompleteStringToWidth then pads the text on the left with spaces to its column width,
 * and AppendWithDelimiter joins the columns into one line. BuildFileName needs both the serial and
 * session numbers and returns null if either is missing. BuildPath falls back to the export root
 * when the store number is missing.
 */
using System;
using System.Text;
using System.IO;
using System.Linq;
using Brarovo.Front.Api.ZReportExport.Models;

namespace Brarovo.Front.Api.ZReportExport
{
    /// <summary>
    /// Представляет вспомогательные методы для обработки объекта <see cref="ZReportInfo"/>.
    /// </summary>
    internal static class ZReportInfoHelper
    {
        /// <summary>
        /// Shared plugin log, used to warn about a missing store number and to report why a file
        /// name could not be built.
        /// </summary>
        private static readonly ILog Log = PluginContext.Log;

        // Значения по умолчанию
        private const char DefaultDelimiter = ' ';
        /// <summary>
        /// Separates the parts of the export file name, giving names like
        /// Z1_&lt;serial&gt;_&lt;session&gt;_&lt;date&gt;.rfs.
        /// </summary>
        private const char DefaultFilenameDelimiter = '_';

        private const string DefaultFilenameExt = "rfs";

        private const string DefaultStringValue = "N/A";

        private const string DefaultDateFormat = "yyyyMMdd";
        private const string DefaultTimeFormat = "HHmmss";

        /// <summary>
        /// "D" prints an int as plain digits with no grouping. "G" prints a double in general
        /// format using the current culture's decimal separator.
        /// </summary>
        private const string DefaultIntFormat = "D";
        private const string DefaultDoubleFormat = "G";

        /// <summary>
        /// The serial number in the file name is cut or zero-padded to exactly this many
        /// characters.
        /// </summary>
        private const int DefaultFilenameSerialNumberLength = 14;
        /// <summary>
        /// The KKM registration number keeps only its last 16 characters before it is padded to its
        /// column.
        /// </summary>
        private const int DefaultKkmRegNumberLength = 16;

        /// <summary>
        /// A null value gives "N/A", which is then space-padded like any other value, for example
        /// to "     N/A" in the 8-wide date column.
        /// </summary>
        public static string GetDateValueOrDefault(this DateTime? value,
             string format = DefaultDateFormat,
             string defaultValue = DefaultStringValue)
        {
            if (value == null) return defaultValue;
            return ((DateTime)value).ToString(format);
        }

        /// <summary>
        /// Reads the same RegisterDateTime as the date helper, so one field fills both the date
        /// column and the time column.
        /// </summary>
        public static string GetTimeValueOrDefault(this DateTime? value,
             string format = DefaultTimeFormat,
             string defaultValue = DefaultStringValue)
        {
            if (value == null) return defaultValue;
            return ((DateTime)value).ToString(format);
        }

        public static string GetDoubleValueOrDefault(this double? value,
             string format = DefaultDoubleFormat,
             string defaultValue = DefaultStringValue)
        {
            if (value == null) return defaultValue;
            return ((double)value).ToString(format);
        }

        public static string GetIntValueOrDefault(this int? value,
            string format = DefaultIntFormat,
            string defaultValue = DefaultStringValue)
        {
            if (value == null) return defaultValue;
            return ((int)value).ToString(format);
        }

        public static string GetStringValueOrDefault(this string value, string defaultValue = DefaultStringValue)
        {
            return value ?? defaultValue;
        }

        /// <summary>
        /// Null stays null through lifted multiplication. Otherwise the value is scaled by 100, for
        /// example 12.5 becomes 1250.
        /// </summary>
        public static double? ConvertToCoins(this double? value)
        {
            return value * 100;
        }

        /// <summary>
        /// Keeps the last `length` characters by skipping the surplus at the start. For example,
        /// "ABCDEFGHIJ" with length 4 skips 6 characters and gives "GHIJ". Shorter strings are
        /// returned unchanged.
        /// </summary>
        public static string TrimToLength(this string valueString, int length)
        {
            if (valueString.Length <= length) return valueString;
            var removingStartLength = valueString.Length - length;
            return new string(valueString.Skip(removingStartLength).ToArray());
        }

        /// <summary>
        /// Writes the value followed by delimiterCount copies of the delimiter and returns the same
        /// builder so calls can be chained.
        /// </summary>
        public static StringBuilder AppendWithDelimiter(this StringBuilder builder, string value,
            char delimiter = DefaultDelimiter,
            int delimiterCount = 1)
        {
            builder.Append(value);
            builder.Append(new string(delimiter, delimiterCount));
            return builder;
        }

        /// <summary>
        /// Right-aligns by padding on the left, so "42" at width 6 becomes "    42". A value longer
        /// than the width is not cut, so it widens its column and shifts every column after it.
        /// </summary>
        public static string CompleteStringToWidth(this string value, int length = 0, char completionSymbol = DefaultDelimiter)
        {
            if (length <= value.Length) return value;
            var completionLength = length - value.Length;
            return new string(completionSymbol, completionLength) + value;
        }

        /// <summary>
        /// Формирует строку данных об отчете для экспорта.
        /// </summary>
        public static string BuildExportString(ZReportInfo zReportInfo)
        {
            // A missing store number only logs a warning here. The column is still written,
            // holding "N/A".
            if (zReportInfo.StoreNumber == null)
            {
                Log.Warn($"Store number is empty. Value '{DefaultStringValue}' will be exported. Check department code of the restaurant");
            }

            var exportStringBuilder = new StringBuilder();

            // The first column is followed by two spaces, while each later column gets one.
            exportStringBuilder.AppendWithDelimiter(zReportInfo.CallCpy.CompleteStringToWidth(ColumnsWidth.CallCpy), delimiterCount: 2);
            exportStringBuilder.AppendWithDelimiter(zReportInfo.StoreNumber.GetStringValueOrDefault().CompleteStringToWidth(ColumnsWidth.StoreNumber));
            exportStringBuilder.AppendWithDelimiter(zReportInfo.SerialNumber.GetStringValueOrDefault().CompleteStringToWidth(ColumnsWidth.SerialNumber));
            exportStringBuilder.AppendWithDelimiter(zReportInfo.TaxPayerId.GetStringValueOrDefault().CompleteStringToWidth(ColumnsWidth.TaxPayerId));
            exportStringBuilder.AppendWithDelimiter(zReportInfo.SessionNumber.GetIntValueOrDefault().CompleteStringToWidth(ColumnsWidth.SessionNumber));
            // Sums are written in "G" format exactly as stored, not scaled to coins.
            exportStringBuilder.AppendWithDelimiter(zReportInfo.SalesSumTotal.GetDoubleValueOrDefault().CompleteStringToWidth(ColumnsWidth.SalesSumTotal));
            exportStringBuilder.AppendWithDelimiter(zReportInfo.SalesSum.GetDoubleValueOrDefault().CompleteStringToWidth(ColumnsWidth.SalesSum));
            exportStringBuilder.AppendWithDelimiter(zReportInfo.RefundsCount.GetIntValueOrDefault().CompleteStringToWidth(ColumnsWidth.RefundsCount));
            exportStringBuilder.AppendWithDelimiter(zReportInfo.RefundsSum.GetDoubleValueOrDefault().CompleteStringToWidth(ColumnsWidth.RefundsSum));
            exportStringBuilder.AppendWithDelimiter(zReportInfo.CancelCount.GetIntValueOrDefault().CompleteStringToWidth(ColumnsWidth.CancelCount));
            exportStringBuilder.AppendWithDelimiter(zReportInfo.CancelSum.GetDoubleValueOrDefault().CompleteStringToWidth(ColumnsWidth.CancelSum));
            exportStringBuilder.AppendWithDelimiter(zReportInfo.CashPaymentSum.GetDoubleValueOrDefault().CompleteStringToWidth(ColumnsWidth.CashPaymentSum));
            exportStringBuilder.AppendWithDelimiter(zReportInfo.NonCashPaymentsSum.GetDoubleValueOrDefault().CompleteStringToWidth(ColumnsWidth.NonCashPaymentsSum));
            exportStringBuilder.AppendWithDelimiter(zReportInfo.RegisterDateTime.GetDateValueOrDefault().CompleteStringToWidth(ColumnsWidth.RegisterDate));
            exportStringBuilder.AppendWithDelimiter(zReportInfo.RegisterDateTime.GetTimeValueOrDefault().CompleteStringToWidth(ColumnsWidth.RegisterTime));
            // Trimming to 16 characters and padding to 16 makes this column exactly 16 characters
            // wide.
            exportStringBuilder.AppendWithDelimiter(zReportInfo.KkmRegistrationNumber.GetStringValueOrDefault().TrimToLength(DefaultKkmRegNumberLength).CompleteStringToWidth(ColumnsWidth.KkmRegistrationNumber));
            exportStringBuilder.AppendWithDelimiter(zReportInfo.SalesCount.GetIntValueOrDefault().CompleteStringToWidth(ColumnsWidth.SalesCount));
            // The last column ends with a newline instead of a space, so the result is one line
            // terminated by '\n'.
            exportStringBuilder.AppendWithDelimiter(zReportInfo.CashNumber.GetIntValueOrDefault().CompleteStringToWidth(ColumnsWidth.CashNumber), '\n');

            return exportStringBuilder.ToString();
        }

        /// <summary>
        /// Формирует имя файла для экспорта отчета.
        /// </summary>
        public static string BuildFileName(ZReportInfo zReportInfo, char filenameDelimiter = DefaultFilenameDelimiter)
        {
            // Both fields appear in the file name. The null result is what ManualExport checks to
            // stop the export.
            if (zReportInfo.SerialNumber == null || zReportInfo.SessionNumber == null)
            {
                Log.Error($"Can't get data from z-report info for filename. SerialNumber: {zReportInfo.SerialNumber}, SessionNumber: {zReportInfo.SessionNumber}");
                return null;
            }

            var fileNameBuilder = new StringBuilder();
            // For example, serial "12345" gets nine leading zeros and becomes "00000000012345". A
            // longer serial keeps only its last 14 characters.
            var fileSerialNumber = zReportInfo.SerialNumber
                .TrimToLength(DefaultFilenameSerialNumberLength)
                .CompleteStringToWidth(DefaultFilenameSerialNumberLength, '0');
            // Session 7 becomes "0007". Numbers above 9999 keep all their digits.
            var fileSessionNumber = ((int)zReportInfo.SessionNumber).ToString("D4");
            // The date in the name is the machine's current date, not the report's
            // RegisterDateTime.
            var fileDateTime = DateTime.Today.ToString(DefaultDateFormat);

            // Only the first three parts are followed by the delimiter. The date comes right after
            // the session number, then ".rfs" is added.
            fileNameBuilder.AppendWithDelimiter("Z1", filenameDelimiter);
            fileNameBuilder.AppendWithDelimiter(fileSerialNumber, filenameDelimiter);
            fileNameBuilder.AppendWithDelimiter(fileSessionNumber, filenameDelimiter);
            fileNameBuilder.Append(fileDateTime);
            fileNameBuilder.Append('.');
            fileNameBuilder.Append(DefaultFilenameExt);

            return fileNameBuilder.ToString();
        }

        /// <summary>
        /// Формирует путь для выгрузки отчета.
        /// </summary>
        public static string BuildPath(ZReportInfo zReportInfo, string path)
        {
            // Without a store number there is no subfolder name, so the export root itself is
            // used.
            if (zReportInfo.StoreNumber == null)
            {
                Log.Warn($"Store number is empty. Report will be exported to the export root path '{path}'. Check department code of the restaurant");
                return path;
            }

            // Puts each store's reports in a subfolder named after its store number. The path is on
            // the sftp server, so it is separated with '/'.
            return Path.Combine(path, zReportInfo.StoreNumber).Replace(Path.DirectorySeparatorChar, '/');
        }

        /// <summary>
        /// Ширины колонок в экспортируемых данных.
        /// </summary>
        private static class ColumnsWidth
        {
            /// <summary>
            /// The widths are listed in the order BuildExportString writes its columns. When every
            /// value fits, a line holds 152 column characters, 18 separating spaces and the
            /// newline, 171 characters in all.
            /// </summary>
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
    }
}
