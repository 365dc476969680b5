/*
 * Adds a plugins-menu button that reprints a fiscal cheque copy for an order chosen by number.
 * Clicking asks for the number, finds the matching order among the terminal's orders, asks the T88
 * invoice API for a copy, and sends the result to the document printer. The button stays
 * registered until Dispose; StartAsync and StopAsync do nothing.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Hosting;
using Resto.Front.Api.Data.View;
using Resto.Front.Api.UI;
using Resto.Front.Api.DrabeDex.Api;
using Resto.Front.Api.DrabeDex.Api.Models.OrderDataWrappers;
using Resto.Front.Api.DrabeDex.Api.PositionFactory;
using Resto.Front.Api.DrabeDex.Extension;
using Resto.Front.Api.DrabeDex.Services.DocumentPrinter;

namespace Resto.Front.Api.DrabeDex.Services.EventHandlers {
    internal class ChequeCopy : IHostedService, IDisposable {
        private readonly IDisposable _subscription;
        private readonly IT88InvoiceServiceApi _t88Api;
        private readonly IDocumentPrinter _documentPrinter;
        private readonly IPositionFactory _positionFactory;

        public ChequeCopy(IT88InvoiceServiceApi t88Api, IDocumentPrinter documentPrinter,
            IPositionFactory positionFactory) {
            // Keeping the returned handle lets Dispose remove the button later.
            _subscription = PluginContext.Operations.AddButtonToPluginsMenu("cyveTia cheque copy", OnCopyButtonClick);

            _documentPrinter = documentPrinter;
            _positionFactory = positionFactory;
            _t88Api = t88Api;
        }
        
        #region Methods

        private void OnCopyButtonClick((IViewManager viewManager, IReceiptPrinter receiptPrinter) actParams) {
            PluginLog.StartMethod(PluginContext.Log);

            var orderNumberResult =
                actParams.viewManager.ShowInputDialog(
                    "Enter order number",
                    InputDialogTypes.Number);
            PluginLog.DebugInfo(PluginContext.Log, $"orderNumberResult: {orderNumberResult}");

            // Null means the dialog was dismissed, so nothing is looked up or printed.
            if (orderNumberResult == null) {
                return;
            }

            var orderNumber = (orderNumberResult as NumberInputDialogResult).Number;

            // Takes the first order whose number matches; if several share it, only that one is
            // copied.
            var order = PluginContext.Operations.GetOrders(false, false)
                .Where(o => o.Number == orderNumber)
                .FirstOrDefault();
            OrderWrapper orderWrapper = new OrderWrapper(_positionFactory, order, null);
            PluginLog.DebugInfo(PluginContext.Log, $"orderNumber:{orderNumber}\norder:{order}");
            // An unknown number shows an error popup and stops before the invoice API is called.
            if (order == null) {
                actParams.viewManager.ShowErrorPopup("Order not found", null);
                return;
            }

            // The copy is requested with the raw order, while printing uses the wrapper, whose
            // first section selects the bill printer.
            var invoiceResult = _t88Api.CopyInvoice(order);
            PluginLog.DebugInfo(PluginContext.Log, $"InvoiceResult: {invoiceResult}");

            _documentPrinter.PrintInvoice(orderWrapper, invoiceResult);
            PluginLog.FinishMethod(PluginContext.Log);
        }

        public Task StartAsync(CancellationToken cancellationToken) {
            return Task.CompletedTask;
        }

        public Task StopAsync(CancellationToken cancellationToken) {
            return Task.CompletedTask;
        }

        #endregion //Methods

        #region other

        public void Dispose() {
            _subscription.Dispose();
        }

        #endregion //other
    }
}
