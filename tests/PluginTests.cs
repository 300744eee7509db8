using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SqlServerCe;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Brarovo.Front.Api;
using Brarovo.Front.Api.Data.Device;
using Brarovo.Front.Api.Data.Device.Results;
using Brarovo.Front.Api.ZReportExport;
using Brarovo.Front.Api.ZReportExport.Export;
using Brarovo.Front.Api.ZReportExport.InternalServices;
using Brarovo.Front.Api.ZReportExport.Models;
using Newtonsoft.Json;
using Renci.SshNet;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

namespace Tests
{
    /// <summary>
    /// The host and the plug-in it loads, once for all plug-in tests, as the front program has them.
    /// </summary>
    public sealed class LoadedPlugin
    {
        /// <summary>
        /// The terminal JSON file the host reads for the register and restaurant; SetRegister
        /// overwrites it to change what the register reports next.
        /// </summary>
        public readonly string TerminalPath = Path.GetTempFileName();
        /// <summary>
        /// Next's upper bound is exclusive, so this is 10000 to 99999; it becomes DepartmentCode in
        /// the terminal file and the folder under upload/ in UploadPath.
        /// </summary>
        public readonly string StoreNumber = new Random().Next(10000, 100000).ToString();
        /// <summary>
        /// The host writes log lines here under a lock on this writer, and LogText takes the same
        /// lock to read it.
        /// </summary>
        public readonly StringWriter Log = new StringWriter();
        public readonly FrontHost.FrontHost Host;
        public readonly ZReportExportPlugin Plugin;

        public LoadedPlugin()
        {
            // Deleting the data folder before the plug-in exists makes it start from an empty
            // store, so lookups only find records these tests saved.
            var dataFolder = ConfigurationManager.AppSettings["DataStorageDirectoryPath"];
            if (Directory.Exists(dataFolder))
                Directory.Delete(dataFolder, true);
            // The host has to come first because its constructor fills PluginContext, and the
            // plug-in's constructor registers its processor and operation there, as the last test
            // checks.
            Host = new FrontHost.FrontHost(TerminalPath, Log);
            Plugin = new ZReportExportPlugin();
        }
    }

    /// <summary>
    /// Runs a class's tests in the order they are written, so that unloading the plug-in comes last.
    /// </summary>
    public sealed class DeclarationOrder : ITestCaseOrderer
    {
        /// <summary>
        /// Method metadata tokens follow the order in which the class declares its methods, so
        /// sorting by them gives declaration order.
        /// </summary>
        public IEnumerable<T> OrderTestCases<T>(IEnumerable<T> testCases) where T : ITestCase =>
            testCases.OrderBy(testCase => testCase.TestMethod.Method.ToRuntimeMethod().MetadataToken);
    }

    [TestCaseOrderer("Tests.DeclarationOrder", "Tests")]
    public class PluginTests : IClassFixture<LoadedPlugin>
    {
        /// <summary>
        /// Taken once, so every test and UploadPath use the same day even if a run crosses
        /// midnight.
        /// </summary>
        private static readonly DateTime Today = DateTime.Today;
        private readonly LoadedPlugin loaded;

        public PluginTests(LoadedPlugin loaded)
        {
            this.loaded = loaded;
        }

        private void SetRegister(CashRegisterStatus status)
        {
            // Register number 3 is what the failed-close test expects as CashNumber.
            var terminal = new FrontHost.FrontHost.Terminal { DepartmentCode = loaded.StoreNumber, Number = 3, Status = status };
            File.WriteAllText(loaded.TerminalPath, JsonConvert.SerializeObject(terminal));
        }

        /// <summary>
        /// Payment sums are left null. UploadPath is the file name the tests expect from serial
        /// "ZR0000000001234" and session 7, and SalesSumTotal 1000.5 is expected back as 100050.
        /// </summary>
        private static CashRegisterStatus Status(DateTime registerDateTime, double salesSum, double refundsSum, int refundsCount) => new CashRegisterStatus
        {
            RegisterDateTime = registerDateTime,
            SerialNumber = "ZR0000000001234",
            OfdTaxpayerIdNumber = "ИНН7701234567",
            SessionNumber = 7,
            SalesSumTotal = 1000.5,
            SalesSum = salesSum,
            RefundsCount = refundsCount,
            RefundsSum = refundsSum,
            SalesCount = 12,
            OfdKkmRegistrationNumber = "0001234567890123"
        };

        private string UploadPath => $"upload/{loaded.StoreNumber}/Z1_R0000000001234_0007_{Today:yyyyMMdd}.rfs";

        /// <summary>
        /// Each call opens its own connection with the app-settings credentials and disposes it
        /// after the work.
        /// </summary>
        private static T OnSftpServer<T>(Func<SftpClient, T> work)
        {
            var settings = ConfigurationManager.AppSettings;
            using (var sftp = new SftpClient(settings["Hostname"], int.Parse(settings["Port"]), settings["Username"], settings["Password"]))
            {
                sftp.Connect();
                return work(sftp);
            }
        }

        /// <summary>
        /// Waits up to ten seconds for a background step to make the wanted value.
        /// </summary>
        private static T WaitFor<T>(Func<T> read, T wanted)
        {
            var value = read();
            for (var attempt = 0; attempt < 50 && !Equals(value, wanted); attempt++)
            {
                Thread.Sleep(200);
                value = read();
            }
            return value;
        }

        private string LogText()
        {
            lock (loaded.Log)
                return loaded.Log.ToString();
        }

        [Fact]
        public void AfterZReportUploadsTheRecordWithTheNonZeroSecondReadAndPurgesExpiredRecords()
        {
            // Exactly one processor is registered, the one the plug-in added on load.
            var processor = loaded.Host.Processors.Single();
            // The first read is 31 days old at noon; the successful close below must purge its
            // record.
            var expired = Today.AddDays(-31).AddHours(12);
            SetRegister(Status(expired, 1, 1, 1));
            processor.BeforeZReport(loaded.Host.ReadTerminal(), 0m, null, null);
            // This read is the one before the close for today: sales 200.25, refunds 10.5 in one
            // refund.
            SetRegister(Status(Today.AddHours(10), 200.25, 10.5, 1));
            processor.BeforeZReport(loaded.Host.ReadTerminal(), 0m, null, null);
            // After the close the register shows sales 300.5 but zero refunds.
            SetRegister(Status(Today.AddHours(10), 300.5, 0, 0));

            processor.AfterZReport(loaded.Host.ReadTerminal(), new PostResult { Success = true }, null, null);

            // Expected: sales take the non-zero after-close value, 300.5 × 100 = 30050 coins.
            // Refunds keep the earlier 10.5 → 1050 and count 1, because the later read gave zero
            // for them.
            var saved = ServiceFactory.Instance.Storage.GetZReportInfo(Today);
            Assert.Equal(30050, saved.SalesSum);
            Assert.Equal(1050, saved.RefundsSum);
            Assert.Equal(1, saved.RefundsCount);
            Assert.Null(ServiceFactory.Instance.Storage.GetZReportInfo(expired));
            var expected = ZReportInfoHelper.BuildExportString(saved);
            // The upload runs in the background, so this polls for the file and decodes it as
            // Windows-1251; while the file is absent, null is read.
            Assert.Equal(expected, WaitFor(() => OnSftpServer(sftp => sftp.Exists(UploadPath) ? Encoding.GetEncoding(1251).GetString(sftp.ReadAllBytes(UploadPath)) : null), expected));
        }

        [Fact]
        public void ManualExportUploadsTheRecordOfTheDateAndFailsWithoutOne()
        {
            // This removes the file the first test uploaded, so the Exists check below can only
            // pass through ManualExport; SSH.NET's DeleteFile throws when the file is not there.
            OnSftpServer(sftp => { sftp.DeleteFile(UploadPath); return 0; });

            // The host builds the operation's input from these four values. The upload is done by
            // the time it returns, as no waiting follows.
            Assert.True((bool)PluginContext.Operations.InvokeExternalOperation(typeof(ZReportExportPlugin).Name, "ManualExport", Today, "Tests", 1, Guid.NewGuid()));
            Assert.True(OnSftpServer(sftp => sftp.Exists(UploadPath)));
            // No record is stored a hundred days back, so the export reports false.
            Assert.False((bool)PluginContext.Operations.InvokeExternalOperation(typeof(ZReportExportPlugin).Name, "ManualExport", Today.AddDays(-100), "Tests", 1, Guid.NewGuid()));
        }

        [Fact]
        public void CloudExportSendsTheSavedRecordAndNothingWithoutOne()
        {
            // The date with no record is sent first; both requests go through the host's cloud
            // delivery.
            loaded.Host.Run($"cloud-export {Today.AddDays(-100):yyyy-MM-dd}");
            loaded.Host.Run($"cloud-export {Today:yyyy-MM-dd}");

            // The cloud call is logged as this text followed by the JSON body it sends.
            const string route = "CallWeb /api/internal/exchange/z-report-export ";
            // The date is formatted with DateTime's default ToString, as the plug-in logs it.
            var notFound = $"ZReportExport. Z-report information for requested date is not found. Request date: {Today.AddDays(-100)}";
            Assert.True(WaitFor(() => LogText().Contains(notFound) && LogText().Contains(route), true));
            // Assert.Single proves the date without a record produced no call; the JSON after the
            // route text is parsed back into the request.
            var calls = LogText().Split('\n').Where(line => line.Contains(route)).ToArray();
            var sent = JsonConvert.DeserializeObject<ZReportInfoRequest>(Assert.Single(calls).Split(new[] { route }, StringSplitOptions.None)[1]);
            var saved = ServiceFactory.Instance.Storage.GetZReportInfo(Today);
            // "0099" is also the first column of every export line.
            Assert.Equal("0099", sent.CallCpy);
            Assert.Equal(saved.SalesSum, sent.SalesSum);
            Assert.Equal(saved.RegisterDateTime, sent.RegisterDateTime);
            Assert.Equal(loaded.StoreNumber, sent.StoreNumber);
            Assert.Equal("ИНН7701234567", sent.TaxPayerId);
        }

        [Fact]
        public void BeforeZReportSavesSumsInCoinsTheStoreAndTheRegisterAndAFailedCloseDoesNothingMore()
        {
            // This is older than the 31-day record the first test saw purged; it still being found
            // below shows the failed close ran no purge.
            var expired = Today.AddDays(-40);
            SetRegister(Status(expired, 1500.25, 20, 2));

            // The host calls BeforeZReport and then AfterZReport with Success false, so only the
            // before-close save happens.
            loaded.Host.Run("zreport failed");

            var saved = ServiceFactory.Instance.Storage.GetZReportInfo(expired);
            // Sums are stored in coins: 1500.25 → 150025, 1000.5 → 100050, 20 → 2000.
            Assert.Equal(150025, saved.SalesSum);
            Assert.Equal(100050, saved.SalesSumTotal);
            Assert.Equal(2000, saved.RefundsSum);
            Assert.Equal(loaded.StoreNumber, saved.StoreNumber);
            Assert.Equal(3, saved.CashNumber);
            Assert.Equal("ИНН7701234567", saved.TaxPayerId);
        }

        [Fact]
        public void ExportLineHasFixedWidthColumns()
        {
            var report = new ZReportInfo
            {
                StoreNumber = "42", SerialNumber = "SN1", TaxPayerId = "7701", SessionNumber = 5, SalesSumTotal = 1, SalesSum = 2,
                RefundsCount = 3, RefundsSum = 4, CancelCount = 0, CancelSum = 0, CashPaymentSum = 5, NonCashPaymentsSum = 6,
                RegisterDateTime = new DateTime(2026, 3, 9, 8, 5, 1), KkmRegistrationNumber = "00012345678901234567", SalesCount = 7, CashNumber = 8
            };
            // Each value is right-aligned in a fixed width. The register time appears as date then
            // time without separators. The 20-character registration number keeps only its last 16
            // characters, "2345678901234567".
            Assert.Equal("0099     42              SN1           7701      5              1          2    3        4    0        0          5          6 20260309 080501 2345678901234567      7   8\n",
                ZReportInfoHelper.BuildExportString(report));
            // An empty report puts N/A in every column at the same widths.
            Assert.Equal("0099    N/A              N/A            N/A    N/A            N/A        N/A  N/A      N/A  N/A      N/A        N/A        N/A      N/A    N/A              N/A    N/A N/A\n",
                ZReportInfoHelper.BuildExportString(new ZReportInfo()));
        }

        [Fact]
        public void NoFileNameWithoutSerialOrSessionAndTheExportRootWithoutStore()
        {
            // A file name needs both the serial and the session number; with no store, the path is
            // the root folder alone.
            Assert.Null(ZReportInfoHelper.BuildFileName(new ZReportInfo { SessionNumber = 1 }));
            Assert.Null(ZReportInfoHelper.BuildFileName(new ZReportInfo { SerialNumber = "1" }));
            Assert.Equal("upload", ZReportInfoHelper.BuildPath(new ZReportInfo(), "upload"));
        }

        [Fact]
        public void SavingTheSameDayAgainReplacesTheRecord()
        {
            var day = Today.AddDays(-5);
            // Records are keyed by day: the second save, at an earlier hour of the same day,
            // replaces the first, so SalesSum reads 2.
            ServiceFactory.Instance.Storage.InsertOrUpdate(new ZReportInfo { RegisterDateTime = day.AddHours(10), SalesSum = 1 });
            ServiceFactory.Instance.Storage.InsertOrUpdate(new ZReportInfo { RegisterDateTime = day.AddHours(9), SalesSum = 2 });

            Assert.Equal(2, ServiceFactory.Instance.Storage.GetZReportInfo(day).SalesSum);
        }

        [Fact]
        public void ExportFailsWhenNothingListensOnThePort()
        {
            // Port 0 lets the system pick a free port, and stopping the listener leaves nothing
            // listening there, so the export must fail.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var settings = ConfigurationManager.AppSettings;

            using (var export = new SftpReportExport(settings["Hostname"], port, settings["Username"], settings["Password"]))
                Assert.False(export.Export("line", "file.rfs", "upload"));
        }

        [Fact]
        public void LoadRegistersTheProcessorTheOperationAndTheTableAndDisposeRemovesThem()
        {
            Assert.IsType<ZReportTaskProcessor>(loaded.Host.Processors.Single());
            Assert.Contains("ZReportExportPlugin/ManualExport", loaded.Host.ExternalOperations.Keys);
            // The plug-in's table file in its data folder; the SQL CE classes here open it as
            // SQLite.
            var dataFile = Path.Combine(ConfigurationManager.AppSettings["DataStorageDirectoryPath"], "ZReportInfo.sdf");
            using (var connection = new SqlCeConnection("Data Source = " + dataFile))
            {
                connection.Open();
                // This throws SqlCeException if the ZReports table is missing, so no assert is
                // needed.
                new SqlCeCommand("SELECT TOP 1 1 FROM [ZReports];", connection).ExecuteNonQuery();
            }

            // Unloading has to be the last test: the fixture is shared, and after this no
            // processor or operation remains for any other test.
            loaded.Plugin.Dispose();

            Assert.Empty(loaded.Host.Processors);
            Assert.Empty(loaded.Host.ExternalOperations);
        }
    }
}
