// Stand-in for the POS front program's plug-in API: only the types and members that the Z-report
// export plug-in uses. The front host program sets PluginContext; the stand-in host is FrontHost.
using System;
using System.Collections.Generic;
using Brarovo.Front.Api.Data.Device;
using Brarovo.Front.Api.Data.Device.Results;
using Brarovo.Front.Api.Data.Device.Tasks;
using Brarovo.Front.Api.Data.Security;
using Brarovo.Front.Api.Devices;
using Brarovo.Front.Api.UI;

namespace Brarovo.Front.Api
{
    /// <summary>
    /// What the host hands to its plug-ins; the host sets every property before it creates them.
    /// </summary>
    public static class PluginContext
    {
        public static ILog Log { get; set; }
        public static IOperationService Operations { get; set; }
        public static IIntegrationService Integration { get; set; }
    }

    public interface ILog
    {
        void Info(string message);
        void InfoFormat(string format, params object[] args);
        void Warn(string message);
        void Error(string message);
        void Error(string message, Exception exception);
    }

    /// <summary>
    /// A plug-in; the host disposes it when it unloads it.
    /// </summary>
    public interface IFrontPlugin : IDisposable
    {
    }

    public interface IOperationService
    {
        /// <summary>
        /// The processor gets the register's events until the returned handle is disposed.
        /// </summary>
        IDisposable RegisterChequeTaskProcessor(IChequeTaskProcessor processor);

        /// <summary>
        /// Other plug-ins reach the operation by plug-in and operation name until the returned handle
        /// is disposed.
        /// </summary>
        IDisposable RegisterExternalOperation<TInput, TOutput>(string pluginName, string operationName, Func<TInput, TOutput> operation);

        /// <summary>
        /// Calls another plug-in's external operation with the fields of its input.
        /// </summary>
        object InvokeExternalOperation(string pluginName, string operationName, params object[] args);

        IRestaurant GetHostRestaurant();
        ICredentials GetDefaultCredentials();

        /// <summary>
        /// Reads the given fields from the register; the others stay null.
        /// </summary>
        CashRegisterStatus GetCashRegisterStatus(ICashRegisterInfo device, IEnumerable<CashRegisterStatusField> fields, ICredentials credentials);
    }

    public interface IIntegrationService
    {
        /// <summary>
        /// The folder where plug-ins keep their data.
        /// </summary>
        string GetDataStorageDirectoryPath();
    }

    public interface IRestaurant
    {
        string DepartmentCode { get; }
    }
}

namespace Brarovo.Front.Api.Attributes
{
    /// <summary>
    /// The licence module the host checks before it loads the plug-in.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PluginLicenseModuleIdAttribute : Attribute
    {
        public PluginLicenseModuleIdAttribute(int moduleId)
        {
        }
    }
}

namespace Brarovo.Front.Api.Devices
{
    public interface ICashRegisterInfo
    {
        int Number { get; }
    }

    /// <summary>
    /// Called by the host before and after each operation of a cash register.
    /// </summary>
    public interface IChequeTaskProcessor
    {
        bool IsPrimary { get; }
        void BeforePayIn(ICashRegisterInfo device, decimal sumToPayIn, bool isCloseSession, IUser cashier, IViewManager viewManager);
        void BeforePayOut(ICashRegisterInfo device, decimal availableSum, ref decimal sumToPayOut, bool isCloseSession, IUser cashier, IViewManager viewManager);
        BeforeDoCheckActionResult BeforeDoCheckAction(ChequeTask chequeTask, ICashRegisterInfo device, CashRegisterChequeExtensions chequeExtensions, IViewManager viewManager);
        void BeforeZReport(ICashRegisterInfo device, decimal cashRest, IUser authUser, IViewManager viewManager);
        void BeforeXReport(ICashRegisterInfo device, IUser authUser, IViewManager viewManager);
        void BeforeOpenSession(ICashRegisterInfo device, IUser authUser, IViewManager viewManager);
        void AfterDoCheckAction(ChequeTask chequeTask, PostResult result, ICashRegisterInfo device, IViewManager viewManager);
        void AfterZReport(ICashRegisterInfo device, PostResult result, IUser authUser, IViewManager viewManager);
        void AfterXReport(ICashRegisterInfo device, PostResult result, IViewManager viewManager);
        void AfterPayIn(ICashRegisterInfo device, decimal sum, PostResult result, IViewManager viewManager);
        void AfterPayOut(ICashRegisterInfo device, decimal sum, PostResult result, IViewManager viewManager);
        void AfterOpenSession(ICashRegisterInfo device, PostResult result, IViewManager viewManager);
    }
}

namespace Brarovo.Front.Api.Data.Device
{
    /// <summary>
    /// The register's counters; a field that was not asked for is null. Sums are in currency units.
    /// </summary>
    public class CashRegisterStatus
    {
        public DateTime? RegisterDateTime { get; set; }
        public string SerialNumber { get; set; }
        public string OfdTaxpayerIdNumber { get; set; }
        public int? SessionNumber { get; set; }
        public double? SalesSumTotal { get; set; }
        public double? SalesSum { get; set; }
        public int? RefundsCount { get; set; }
        public double? RefundsSum { get; set; }
        public double? CashPaymentSum { get; set; }
        public double? NonCashPaymentsSum { get; set; }
        public int? SalesCount { get; set; }
        public string OfdKkmRegistrationNumber { get; set; }
    }

    /// <summary>
    /// The fields of <see cref="CashRegisterStatus"/>, each named as its property, letter case aside.
    /// </summary>
    public enum CashRegisterStatusField
    {
        SalesSumTotal,
        SalesSum,
        RefundsSum,
        CashPaymentSum,
        NonCashPaymentsSum,
        SalesCount,
        RefundsCount,
        OFDKKMRegistrationNumber,
        OFDTaxpayerIdNumber,
        RegisterDateTime,
        SessionNumber,
        SerialNumber
    }

    public class CashRegisterChequeExtensions
    {
    }
}

namespace Brarovo.Front.Api.Data.Device.Results
{
    public class PostResult
    {
        public bool Success { get; set; }
    }

    public class BeforeDoCheckActionResult
    {
    }
}

namespace Brarovo.Front.Api.Data.Device.Tasks
{
    public class ChequeTask
    {
    }
}

namespace Brarovo.Front.Api.Data.Security
{
    public interface IUser
    {
    }

    public interface ICredentials
    {
    }
}

namespace Brarovo.Front.Api.UI
{
    public interface IViewManager
    {
    }
}
