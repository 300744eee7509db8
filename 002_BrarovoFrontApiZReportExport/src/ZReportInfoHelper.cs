using System;
using System.Text;
using System.IO;
using System.Linq;
using Brarovo.Front.Api.ZReportExport.Models;

namespace Brarovo.Front.Api.ZReportExport
{
    internal static class ZReportInfoHelper
    {
        private static readonly ILog Log = PluginContext.Log;

        private const char DefaultDelimiter = ' ';
        private const char DefaultFilenameDelimiter = '_';

        private const string DefaultFilenameExt = "rfs";

        private const string DefaultStringValue = "N/A";

        private const string DefaultDateFormat = "yyyyMMdd";
        private const string DefaultTimeFormat = "HHmmss";

        private const string DefaultIntFormat = "D";
        private const string DefaultDoubleFormat = "G";

        private const int DefaultFilenameSerialNumberLength = 14;
        private const int DefaultKkmRegNumberLength = 16;

        public static string GetDateValueOrDefault(this DateTime? value,
             string format = DefaultDateFormat,
             string defaultValue = DefaultStringValue)
        {
            if (value == null) return defaultValue;
            return ((DateTime)value).ToString(format);
        }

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

        public static double? ConvertToCoins(this double? value)
        {
            const int hundred = 100;
            return value * hundred; 
        }

        public static string TrimToLength(this string valueString, int length)
        {
            if (valueString.Length <= length) return valueString;
            var removingStartLength = valueString.Length - length;
            return new string(valueString.Skip(removingStartLength).ToArray());
        }

        public static StringBuilder AppendWithDelimiter(this StringBuilder builder, string value,
            char delimiter = DefaultDelimiter,
            int delimiterCount = 1)
        {
            builder.Append(value);
            builder.Append(new string(delimiter, delimiterCount));
            return builder;
        }

        public static string CompleteStringToWidth(this string value, int length = 0, char completionSymbol = DefaultDelimiter)
        {
            if (length <= value.Length) return value;
            var completionLength = length - value.Length;
            return new string(completionSymbol, completionLength) + value;
        }

        public static string BuildExportString(ZReportInfo zReportInfo)
        {
            if (zReportInfo.StoreNumber == null)
            {
                Log.Warn($"Store number is empty. Value '{DefaultStringValue}' will be exported. Check department code of the restaurant");
            }

            var exportStringBuilder = new StringBuilder();

            exportStringBuilder.AppendWithDelimiter(zReportInfo.CallCpy.CompleteStringToWidth(ColumnsWidth.CallCpy), delimiterCount: 2);
            exportStringBuilder.AppendWithDelimiter(zReportInfo.StoreNumber.GetStringValueOrDefault().CompleteStringToWidth(ColumnsWidth.StoreNumber));
            exportStringBuilder.AppendWithDelimiter(zReportInfo.SerialNumber.GetStringValueOrDefault().CompleteStringToWidth(ColumnsWidth.SerialNumber));
            exportStringBuilder.AppendWithDelimiter(zReportInfo.TaxPayerId.GetStringValueOrDefault().CompleteStringToWidth(ColumnsWidth.TaxPayerId));
            exportStringBuilder.AppendWithDelimiter(zReportInfo.SessionNumber.GetIntValueOrDefault().CompleteStringToWidth(ColumnsWidth.SessionNumber));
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
            exportStringBuilder.AppendWithDelimiter(zReportInfo.KkmRegistrationNumber.GetStringValueOrDefault().TrimToLength(DefaultKkmRegNumberLength).CompleteStringToWidth(ColumnsWidth.KkmRegistrationNumber));
            exportStringBuilder.AppendWithDelimiter(zReportInfo.SalesCount.GetIntValueOrDefault().CompleteStringToWidth(ColumnsWidth.SalesCount));
            exportStringBuilder.AppendWithDelimiter(zReportInfo.CashNumber.GetIntValueOrDefault().CompleteStringToWidth(ColumnsWidth.CashNumber), '\n');

            return exportStringBuilder.ToString();
        }

        public static string BuildFileName(ZReportInfo zReportInfo, char filenameDelimiter = DefaultFilenameDelimiter)
        {
            if (zReportInfo.SerialNumber == null || zReportInfo.SessionNumber == null)
            {
                Log.Error($"Can't get data from z-report info for filename. SerialNumber: {zReportInfo.SerialNumber}, SessionNumber: {zReportInfo.SessionNumber}");
                return null;
            }

            var fileNameBuilder = new StringBuilder();
            var fileSerialNumber = zReportInfo.SerialNumber
                .TrimToLength(DefaultFilenameSerialNumberLength)
                .CompleteStringToWidth(DefaultFilenameSerialNumberLength, '0');
            var fileSessionNumber = ((int)zReportInfo.SessionNumber).ToString("D4");
            var fileDateTime = DateTime.Today.ToString(DefaultDateFormat);

            fileNameBuilder.AppendWithDelimiter("Z1", filenameDelimiter);
            fileNameBuilder.AppendWithDelimiter(fileSerialNumber, filenameDelimiter);
            fileNameBuilder.AppendWithDelimiter(fileSessionNumber, filenameDelimiter);
            fileNameBuilder.Append(fileDateTime);
            fileNameBuilder.Append('.');
            fileNameBuilder.Append(DefaultFilenameExt);

            return fileNameBuilder.ToString();
        }

        public static string BuildPath(ZReportInfo zReportInfo, string path)
        {
            if (zReportInfo.StoreNumber == null)
            {
                Log.Warn($"Store number is empty. Report will be exported to the export root path '{path}'. Check department code of the restaurant");
                return path;
            }

            return Path.Combine(path, zReportInfo.StoreNumber);
        }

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
    }
}
