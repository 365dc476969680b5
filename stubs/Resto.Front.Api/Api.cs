// Stand-in for the POS host's plug-in API (Resto.Front.Api): the types that the DrabeDex plug-in
// uses, written from its calls only. The in-memory host behind them is in Stub/.
using System;
using System.Collections.Generic;
using System.Globalization;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Device;
using Resto.Front.Api.Data.Device.Results;
using Resto.Front.Api.Data.Device.Tasks;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Organization.Sections;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Print;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Data.Taxes;
using Resto.Front.Api.Data.View;
using Resto.Front.Api.Devices;
using Resto.Front.Api.UI;

namespace Resto.Front.Api
{
    /// <summary>What the host hands to a plug-in; the stand-in host fills it.</summary>
    public static class PluginContext
    {
        public static IOperationService Operations { get; internal set; }
        public static INotificationService Notifications { get; internal set; }
        public static ILog Log { get; internal set; }

        /// <summary>Set when the plug-in asked the host to unload it.</summary>
        public static bool IsShutDown { get; internal set; }

        /// <summary>
        /// In this stub Shutdown only raises IsShutDown, and nothing stops, disposes or unloads the
        /// plug-in. The real host's call shuts the plug-in down.
        /// </summary>
        public static void Shutdown()
        {
            IsShutDown = true;
        }
    }

    public interface IFrontPlugin : IDisposable
    {
    }

    public interface ILog
    {
        void Info(string message);
        void Warn(string message);
        void Error(string message);
        void Error(string message, Exception exception);
    }

    public interface IOperationService
    {
        ITerminal Terminal { get; }
        Guid DeviceId { get; }
        IEnumerable<ITerminalsGroup> GetTerminalsGroups();
        IEnumerable<IRestaurantSection> GetTerminalsGroupRestaurantSections(ITerminalsGroup terminalsGroup);
        IHostTerminalSettings GetHostTerminalSettings();
        ICafeSession TryGetCafeSessionByCashRegister(ICashRegisterInfo cashRegister);

        IEnumerable<IOrder> GetOrders(bool includeDeleted = false, bool onlyOpen = false);
        IOrder TryGetOrderById(Guid orderId);
        PastOrder GetPastOrder(Guid orderId);
        IProduct TryGetProductById(Guid productId);
        IEnumerable<ITaxCategory> GetTaxCategories();

        string TryGetCustomData(string key);
        void AddOrUpdateCustomData(string key, string value);

        void AddWarningMessage(string message, string source, TimeSpan timeout);
        void AddErrorMessage(string message, string source, TimeSpan timeout);

        IPrinterRef TryGetBillPrinter(IRestaurantSection section, bool onlyEnabled);
        IPrinterRef TryGetReceiptChequePrinter(bool onlyEnabled);
        void Print(IPrinterRef printer, Document document, bool asynchronously);

        IDisposable AddButtonToPluginsMenu(string caption, Action<(IViewManager viewManager, IReceiptPrinter receiptPrinter)> onClick);
        IDisposable RegisterChequeTaskProcessor(IChequeTaskProcessor processor);

        /// <summary>Runs the edit on the open payment screen; false when no payment screen is open.</summary>
        bool TryEditCurrentPaymentScreen(Func<(IOrder order, IPaymentScreenContext context, IOperationService service), object> edit);
        ICredentials GetDefaultCredentials();
        IPaymentItem AddPaymentItem(decimal sum, IPaymentItemAdditionalData additionalData, IPaymentType paymentType, IOrder order, ICredentials credentials);
        void DeletePaymentItem(IPaymentItem paymentItem, IOrder order, ICredentials credentials);
    }

    public interface INotificationService
    {
        IObservable<(CultureInfo culture, CultureInfo uiCulture)> CurrentCultureChanged { get; }
        IObservable<(IOrder order, IViewManager viewManager)> BeforeOrganizationDetailsEdited { get; }
    }
}

namespace Resto.Front.Api.Attributes
{
    /// <summary>The licence module that the host's licence service checks before it loads the plug-in.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PluginLicenseModuleIdAttribute : Attribute
    {
        public PluginLicenseModuleIdAttribute(int moduleId)
        {
            ModuleId = moduleId;
        }

        public int ModuleId { get; }
    }
}

namespace Resto.Front.Api.Exceptions
{
    public class LicenseRestrictionException : Exception
    {
        public LicenseRestrictionException(string message) : base(message) { }
    }

    public class PluginSettingsException : Exception
    {
        public PluginSettingsException(string message) : base(message) { }
    }

    public class DeviceException : Exception
    {
        public DeviceException() : base("Device error") { }
        public DeviceException(string message) : base(message) { }
        public DeviceException(string message, string details) : base(message + ": " + details) { }
    }

    public class PaymentActionFailedException : Exception
    {
        public PaymentActionFailedException(string message) : base(message) { }
    }
}

namespace Resto.Front.Api.Extensions
{
    public static class OperationServiceExtensions
    {
        public static IOrder GetOrderById(this IOperationService operations, Guid orderId)
        {
            return operations.TryGetOrderById(orderId) ?? throw new InvalidOperationException($"Order {orderId} not found");
        }
    }
}

namespace Resto.Front.Api.Devices
{
    public interface IChequeTaskProcessor
    {
        bool IsPrimary { get; }
        BeforeDoChequeActionResult BeforeDoChequeAction(ChequeTask chequeTask, ICashRegisterInfo device, CashRegisterChequeExtensions chequeExtensions, IViewManager viewManager);
        void AfterDoChequeAction(ChequeTask chequeTask, PostResult result, ICashRegisterInfo device, IOperationService operationService, IViewManager viewManager);
        void AfterOpenSession(ICashRegisterInfo device, PostResult result, IViewManager viewManager);
        void AfterPayIn(ICashRegisterInfo device, decimal sum, PostResult result, IViewManager viewManager);
        void AfterPayOut(ICashRegisterInfo device, decimal sum, PostResult result, IViewManager viewManager);
        void AfterXReport(ICashRegisterInfo device, PostResult result, IViewManager viewManager);
        void AfterZReport(ICashRegisterInfo device, PostResult result, IUser authUser, IViewManager viewManager);
        void BeforeOpenSession(ICashRegisterInfo device, IUser authUser, IViewManager viewManager);
        void BeforePayIn(ICashRegisterInfo device, decimal sumToPayIn, bool isCloseSession, IUser cashier, IViewManager viewManager);
        void BeforePayOut(ICashRegisterInfo device, decimal availableSum, ref decimal sumToPayOut, bool isCloseSession, IUser cashier, IViewManager viewManager);
        void BeforeXReport(ICashRegisterInfo device, IUser authUser, IViewManager viewManager);
        void BeforeZReport(ICashRegisterInfo device, decimal cashRest, IUser authUser, IViewManager viewManager);
        BeforeDoChequeActionResult BeforeDoFfd11CorrectionOnPaymentOrderAction(Ffd11CorrectionTask correctionTask, ICashRegisterInfo device, IViewManager viewManager);
        void AfterDoFfd11CorrectionOnPaymentOrderAction(Ffd11CorrectionTask correctionTask, PostResult result, ICashRegisterInfo device, IOperationService operationService, IViewManager viewManager);
    }
}

namespace Resto.Front.Api.UI
{
    public interface IViewManager
    {
        /// <summary>Null when the user cancels the dialog.</summary>
        IInputDialogResult ShowInputDialog(string title, InputDialogTypes dialogType);
        void ShowErrorPopup(string message, string details = null);
        bool ShowOkCancelPopup(string title, string message, string okText, string cancelText);
    }

    public interface IReceiptPrinter
    {
    }
}
