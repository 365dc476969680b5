// Stand-in for the POS host: a plain in-memory host behind the plug-in API. It holds the host's data
// and does what each called member's name says; it does not rebuild the POS (no licence service, no
// fiscal register, no UI). What the host would show goes to Out, the plug-in's log to LogOut.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Device;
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

namespace Resto.Front.Api.Stub
{
    public sealed class Host : IOperationService, INotificationService, ILog, IViewManager
    {
        private readonly Dictionary<string, string> customData = new Dictionary<string, string>();
        private readonly Dictionary<string, Action<(IViewManager, IReceiptPrinter)>> buttons = new Dictionary<string, Action<(IViewManager, IReceiptPrinter)>>();
        private readonly List<IChequeTaskProcessor> processors = new List<IChequeTaskProcessor>();
        private readonly Subject<(CultureInfo culture, CultureInfo uiCulture)> cultureChanged = new Subject<(CultureInfo, CultureInfo)>();
        private readonly Subject<(IOrder order, IViewManager viewManager)> organizationDetailsEdited = new Subject<(IOrder, IViewManager)>();
        private readonly LocalTerminal terminal = new LocalTerminal();
        private readonly ICashRegisterInfo cashRegister = new CashRegister();
        private Order paymentScreenOrder;

        private Host(HostData data)
        {
            Reset(data);
        }

        public static Host Current { get; private set; }

        /// <summary>Makes the host and hands it to plug-ins through PluginContext.</summary>
        public static Host Start(HostData data)
        {
            Current = new Host(data);
            PluginContext.Operations = Current;
            PluginContext.Notifications = Current;
            PluginContext.Log = Current;
            return Current;
        }

        public HostData Data { get; private set; }
        public TextWriter Out { get; set; } = Console.Out;
        public TextWriter LogOut { get; set; } = Console.Error;
        public List<string> Printed { get; } = new List<string>();
        public List<string> Messages { get; } = new List<string>();
        public List<string> Popups { get; } = new List<string>();
        public List<string> LogLines { get; } = new List<string>();

        /// <summary>Answers to dialogs and popups, in order: a number or null for an input dialog, true (OK) or false for a popup.</summary>
        public Queue<object> Answers { get; } = new Queue<object>();

        public IReadOnlyCollection<string> Buttons => buttons.Keys;
        public IReadOnlyCollection<IChequeTaskProcessor> Processors => processors;
        public bool HasNotificationObservers => cultureChanged.HasObservers || organizationDetailsEdited.HasObservers;

        /// <summary>New data, empty custom data and records; what plug-ins registered stays.</summary>
        public void Reset(HostData data)
        {
            Data = data;
            customData.Clear();
            Printed.Clear();
            Messages.Clear();
            Popups.Clear();
            LogLines.Clear();
            Answers.Clear();
            paymentScreenOrder = null;
            PluginContext.IsShutDown = false;
        }

        public Product Product(string number) => Data.Products.FirstOrDefault(p => p.Number == number);

        public IPaymentType PaymentType(string name) => Data.PaymentTypes.FirstOrDefault(p => p.Name == name);

        public Order Order(int number) => Data.Orders.FirstOrDefault(o => o.Number == number);

        #region Host events

        /// <summary>The cashier prints a cheque: every registered processor sees it first; its exception stops the cheque.</summary>
        public void PrintCheque(ChequeTask chequeTask, Guid? pastOrderId = null)
        {
            if (processors.Count == 0)
                Show("no cheque task processor is registered");
            foreach (var processor in processors.ToList())
                processor.BeforeDoChequeAction(chequeTask, cashRegister, new CashRegisterChequeExtensions { PastOrderId = pastOrderId }, this);
        }

        public void PressPluginsMenuButton(string caption)
        {
            if (buttons.TryGetValue(caption, out var onClick))
                onClick((this, null));
            else
                Show($"no plugins-menu button '{caption}'");
        }

        /// <summary>The cashier edits the organization details on the payment screen of the order.</summary>
        public void EditOrganizationDetails(Order order)
        {
            paymentScreenOrder = order;
            organizationDetailsEdited.OnNext((order, this));
        }

        public void ChangeCulture(CultureInfo culture, CultureInfo uiCulture)
        {
            cultureChanged.OnNext((culture, uiCulture));
        }

        #endregion

        #region IOperationService

        public ITerminal Terminal => terminal;
        public Guid DeviceId => terminal.DeviceId;
        public IEnumerable<ITerminalsGroup> GetTerminalsGroups() => new[] { terminal.TerminalGroup };
        public IEnumerable<IRestaurantSection> GetTerminalsGroupRestaurantSections(ITerminalsGroup terminalsGroup) => Data.Sections;

        public IHostTerminalSettings GetHostTerminalSettings() =>
            new TerminalSettings { Culture = new CultureInfo(Data.Culture), UICulture = new CultureInfo(Data.UiCulture) };

        public ICafeSession TryGetCafeSessionByCashRegister(ICashRegisterInfo cashRegister) =>
            Data.CafeSessionOpenedHoursAgo is double hours ? new CafeSession { OpenTime = DateTime.Now.AddHours(-hours) } : null;

        public IEnumerable<IOrder> GetOrders(bool includeDeleted = false, bool onlyOpen = false) =>
            Data.Orders.Where(o => (includeDeleted || o.Status != OrderStatus.Deleted)
                && (!onlyOpen || o.Status != OrderStatus.Closed && o.Status != OrderStatus.Deleted));

        public IOrder TryGetOrderById(Guid orderId) => Data.Orders.FirstOrDefault(o => o.Id == orderId);

        public PastOrder GetPastOrder(Guid orderId)
        {
            var order = Data.PastOrders.FirstOrDefault(o => o.Id == orderId)
                ?? throw new InvalidOperationException($"Past order {orderId} not found");
            return new PastOrder
            {
                OrderId = order.Id,
                Waiter = ((IOrder)order).Waiter,
                Items = order.Lines.Select((l, i) => new PastOrderItem
                {
                    Id = new Guid(i + 1, 0, 0, new byte[8]),
                    Product = Product(l.Product),
                    Amount = l.Amount,
                    SumWithDiscounts = l.Sum,
                    VatRate = l.TaxPercent
                }).ToList(),
                Payments = order.Payments.Select(p => new PastOrderPayment { Sum = p.Sum, PaymentType = PaymentType(p.Type), IsPrepay = p.IsPrepay }).ToList()
            };
        }

        public IProduct TryGetProductById(Guid productId) => Data.Products.FirstOrDefault(p => p.Id == productId);
        public IEnumerable<ITaxCategory> GetTaxCategories() => Data.TaxCategories;

        public string TryGetCustomData(string key) => customData.TryGetValue(key, out var value) ? value : null;
        public void AddOrUpdateCustomData(string key, string value) => customData[key] = value;

        public void AddWarningMessage(string message, string source, TimeSpan timeout) => Message("warning", message, source);
        public void AddErrorMessage(string message, string source, TimeSpan timeout) => Message("error", message, source);

        public IPrinterRef TryGetBillPrinter(IRestaurantSection section, bool onlyEnabled) =>
            (section as Section)?.BillPrinter is string name ? new Printer { Name = name } : null;

        public IPrinterRef TryGetReceiptChequePrinter(bool onlyEnabled) =>
            Data.ReceiptPrinter is string name ? new Printer { Name = name } : null;

        public void Print(IPrinterRef printer, Document document, bool asynchronously)
        {
            var lines = document.Markup.Elements().Select(e => e.Name == "qrcode" ? "[QR code] " + e.Value : e.Value);
            var text = $"printed on {printer.Name}:" + Environment.NewLine + string.Join(Environment.NewLine, lines.Select(l => "  | " + l));
            Printed.Add(text);
            Show(text);
        }

        public IDisposable AddButtonToPluginsMenu(string caption, Action<(IViewManager viewManager, IReceiptPrinter receiptPrinter)> onClick)
        {
            buttons.Add(caption, onClick);
            Show($"plugins menu: button '{caption}' added");
            return Disposable.Create(() =>
            {
                buttons.Remove(caption);
                Show($"plugins menu: button '{caption}' removed");
            });
        }

        public IDisposable RegisterChequeTaskProcessor(IChequeTaskProcessor processor)
        {
            processors.Add(processor);
            Show($"cheque task processor {processor.GetType().Name} registered");
            return Disposable.Create(() =>
            {
                processors.Remove(processor);
                Show($"cheque task processor {processor.GetType().Name} unregistered");
            });
        }

        public bool TryEditCurrentPaymentScreen(Func<(IOrder order, IPaymentScreenContext context, IOperationService service), object> edit)
        {
            if (paymentScreenOrder == null)
                return false;
            edit((paymentScreenOrder, new PaymentScreen { OrderId = paymentScreenOrder.Id, Payments = paymentScreenOrder.Payments.ToList() }, this));
            return true;
        }

        public ICredentials GetDefaultCredentials() => new Credentials();

        public IPaymentItem AddPaymentItem(decimal sum, IPaymentItemAdditionalData additionalData, IPaymentType paymentType, IOrder order, ICredentials credentials)
        {
            var item = new PaymentItem { Type = paymentType.Name, Sum = sum, Status = PaymentStatus.New };
            ((Order)order).Payments.Add(item);
            Show($"order {order.Number}: payment {item.Type} {sum} added");
            return item;
        }

        public void DeletePaymentItem(IPaymentItem paymentItem, IOrder order, ICredentials credentials)
        {
            if (((Order)order).Payments.Remove((PaymentItem)paymentItem))
                Show($"order {order.Number}: {(paymentItem.IsPrepay ? "prepayment" : "payment")} {paymentItem.Type.Name} {paymentItem.Sum} deleted");
        }

        #endregion

        #region INotificationService

        public IObservable<(CultureInfo culture, CultureInfo uiCulture)> CurrentCultureChanged => cultureChanged;
        public IObservable<(IOrder order, IViewManager viewManager)> BeforeOrganizationDetailsEdited => organizationDetailsEdited;

        #endregion

        #region IViewManager: answered from Answers

        public IInputDialogResult ShowInputDialog(string title, InputDialogTypes dialogType)
        {
            // With nothing queued this stub returns null, as if the dialog were cancelled; the
            // real host waits for the cashier instead.
            var answer = Answers.Count > 0 ? Answers.Dequeue() : null;
            Popup($"input dialog '{title}': {answer ?? "cancelled"}");
            return answer == null ? null : new NumberInputDialogResult(Convert.ToInt32(answer));
        }

        public void ShowErrorPopup(string message, string details = null) => Popup($"error popup: {message} {details}".TrimEnd());

        public bool ShowOkCancelPopup(string title, string message, string okText, string cancelText)
        {
            // With nothing queued this stub answers Cancel at once; the real host waits for the
            // cashier to choose.
            var ok = Answers.Count > 0 && Convert.ToBoolean(Answers.Dequeue());
            Popup($"popup '{title}': {message} [{okText}] / [{cancelText}]: {(ok ? "OK" : "Cancel")}");
            return ok;
        }

        #endregion

        #region ILog

        public void Info(string message) => Log("INFO", message);
        public void Warn(string message) => Log("WARN", message);
        public void Error(string message) => Log("ERROR", message);
        public void Error(string message, Exception exception) => Log("ERROR", message + Environment.NewLine + exception);

        #endregion

        public void Show(string text) => Out.WriteLine(text);

        private void Popup(string text)
        {
            Popups.Add(text);
            Show(text);
        }

        private void Message(string kind, string message, string source)
        {
            Messages.Add(message);
            Show($"host {kind} message from {source}: {message}");
        }

        private void Log(string level, string message)
        {
            var line = $"[{level}] {message}";
            LogLines.Add(line);
            LogOut.WriteLine(line);
        }

        private sealed class LocalTerminal : ITerminal, ITerminalsGroup
        {
            public Guid DeviceId { get; } = Guid.NewGuid();
            public ITerminalsGroup TerminalGroup => this;
            public IEnumerable<ITerminal> Terminals => new[] { this };
        }

        private sealed class TerminalSettings : IHostTerminalSettings
        {
            public CultureInfo Culture { get; set; }
            public CultureInfo UICulture { get; set; }
        }

        private sealed class CafeSession : ICafeSession
        {
            public DateTime OpenTime { get; set; }
        }

        private sealed class Printer : IPrinterRef
        {
            public string Name { get; set; }
        }

        private sealed class PaymentScreen : IPaymentScreenContext
        {
            public Guid OrderId { get; set; }
            public IEnumerable<IPaymentItem> Payments { get; set; }
        }

        private sealed class CashRegister : ICashRegisterInfo
        {
        }

        private sealed class Credentials : ICredentials
        {
        }
    }
}
