// Stand-in for the POS front program: the part of the host that the Z-report export plug-in needs
// and no more. It sets PluginContext, creates the plug-in and reads typed commands from standard
// input. Its cash register is the terminal JSON file named on the command line, read at every
// status request. It checks no plug-in licence.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Reflection;
using Brarovo.Front.Api;
using Brarovo.Front.Api.CloudApi.Client;
using Brarovo.Front.Api.Data.Device;
using Brarovo.Front.Api.Data.Device.Results;
using Brarovo.Front.Api.Data.Security;
using Brarovo.Front.Api.Devices;
using Brarovo.Front.Api.ZReportExport;
using Newtonsoft.Json;

namespace FrontHost
{
    public sealed class FrontHost : IOperationService, IIntegrationService, ILog
    {
        private readonly string terminalPath;
        private readonly TextWriter log;

        public FrontHost(string terminalPath, TextWriter log)
        {
            this.terminalPath = terminalPath;
            this.log = log;
            PluginContext.Log = this;
            PluginContext.Operations = this;
            PluginContext.Integration = this;
        }

        public List<IChequeTaskProcessor> Processors { get; } = new List<IChequeTaskProcessor>();

        /// <summary>
        /// The external operations by "plug-in/operation", each taking the fields of its input.
        /// </summary>
        public Dictionary<string, Func<object[], object>> ExternalOperations { get; } = new Dictionary<string, Func<object[], object>>();

        public static void Main(string[] args)
        {
            var host = new FrontHost(args[0], Console.Out);
            var plugin = new ZReportExportPlugin();
            string command;
            while ((command = Console.ReadLine()) != null && command.Trim() != "quit")
                host.Run(command.Trim());
            plugin.Dispose();
        }

        public void Run(string command)
        {
            var words = command.Split(' ');
            if (command == "zreport" || command == "zreport failed")
                CloseSession(command == "zreport");
            else if (words[0] == "manual-export" && words.Length == 2)
                Console.WriteLine(PluginContext.Operations.InvokeExternalOperation(typeof(ZReportExportPlugin).Name, "ManualExport", DateTime.Parse(words[1]), "FrontHost", 0, Guid.Empty));
            else if (words[0] == "cloud-export" && words.Length == 2)
                CloudContext.Deliver("RequestZReportExport", $"{{\"exportDate\": \"{words[1]}\"}}");
            else
                Console.WriteLine("Commands: zreport, zreport failed, manual-export yyyy-MM-dd, cloud-export yyyy-MM-dd, quit");
        }

        /// <summary>
        /// Closes the register's shift, telling each processor before and after.
        /// </summary>
        private void CloseSession(bool success)
        {
            var register = ReadTerminal();
            foreach (var processor in Processors.ToArray())
                processor.BeforeZReport(register, 0m, null, null);
            foreach (var processor in Processors.ToArray())
                processor.AfterZReport(register, new PostResult { Success = success }, null, null);
        }

        public Terminal ReadTerminal() => JsonConvert.DeserializeObject<Terminal>(File.ReadAllText(terminalPath));

        public IDisposable RegisterChequeTaskProcessor(IChequeTaskProcessor processor)
        {
            Processors.Add(processor);
            return new Registration(() => Processors.Remove(processor));
        }

        public IDisposable RegisterExternalOperation<TInput, TOutput>(string pluginName, string operationName, Func<TInput, TOutput> operation)
        {
            var key = pluginName + "/" + operationName;
            ExternalOperations[key] = fields => operation((TInput)Activator.CreateInstance(typeof(TInput), fields));
            return new Registration(() => ExternalOperations.Remove(key));
        }

        public object InvokeExternalOperation(string pluginName, string operationName, params object[] args) =>
            ExternalOperations[pluginName + "/" + operationName](args);

        public IRestaurant GetHostRestaurant() => ReadTerminal();

        public ICredentials GetDefaultCredentials() => null;

        /// <summary>
        /// The requested fields of the terminal file's status; the register's clock when the file
        /// gives no time.
        /// </summary>
        public CashRegisterStatus GetCashRegisterStatus(ICashRegisterInfo device, IEnumerable<CashRegisterStatusField> fields, ICredentials credentials)
        {
            var stored = ReadTerminal().Status;
            var status = new CashRegisterStatus();
            foreach (var field in fields)
            {
                var property = typeof(CashRegisterStatus).GetProperty(field.ToString(), BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                var value = property.GetValue(stored);
                property.SetValue(status, value ?? (field == CashRegisterStatusField.RegisterDateTime ? DateTime.Now : (object)null));
            }
            return status;
        }

        public string GetDataStorageDirectoryPath() => ConfigurationManager.AppSettings["DataStorageDirectoryPath"];

        public void Info(string message) => Write("INFO", message);
        public void InfoFormat(string format, params object[] args) => Write("INFO", string.Format(format, args));
        public void Warn(string message) => Write("WARN", message);
        public void Error(string message) => Write("ERROR", message);
        public void Error(string message, Exception exception) => Write("ERROR", message + " " + exception);

        private void Write(string level, string message)
        {
            lock (log)
                log.WriteLine($"{DateTime.Now:HH:mm:ss} {level} {message}");
        }

        /// <summary>
        /// The register and the restaurant it stands in, as the terminal file gives them.
        /// </summary>
        public sealed class Terminal : ICashRegisterInfo, IRestaurant
        {
            public string DepartmentCode { get; set; }
            public int Number { get; set; }
            public CashRegisterStatus Status { get; set; }
        }

        private sealed class Registration : IDisposable
        {
            private readonly Action remove;

            public Registration(Action remove)
            {
                this.remove = remove;
            }

            public void Dispose() => remove();
        }
    }
}
