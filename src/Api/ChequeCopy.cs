/*
 * Reprints a copy of a fiscal invoice for an order the user picks by number. OnCopyButtonClick
 * asks for an integer through the view manager in the tuple's first item and looks up the first
 * order with that number. It then asks the invoice service from the DI container for a copy. The
 * copy and a wrapped order go to the document printer, so a copy is requested only after the order
 * is found.
 */
using System.Linq;
using Microsoft.Extensions.DependencyInjection;
using Resto.Front.Api.UI;

namespace Resto.Front.Api.DrabeDex.Api
{    
    internal class ChequeCopy
    {
        public static void OnCopyButtonClick((IViewManager, IReceiptPrinter) actParams)
        {
            Helpers.Log.Info("OnCopyButtonClick");

            const string title = @"Enter order number";
            var orderNumberResult = actParams.Item1.ShowInputDialog(title, Data.View.InputDialogTypes.Integer);

            Helpers.Log.Info($"orderNumberResult: {orderNumberResult}");

            // A null dialog result ends the method with no popup and no invoice request.
            if (orderNumberResult == null) 
                return;

            // The dialog was opened as an Integer input, so its result is read as a number result.
            var orderNumber = (orderNumberResult as Data.View.NumberInputDialogResult).Number;
            // FirstOrDefault gives null when no order has that number; that case is handled below
            // with an error popup.
            var order = PluginContext
                .Operations
                .GetOrders(false)
                .Where(o => o.Number == orderNumber)
                .FirstOrDefault();

            var orderWrapper = new Models.OrderDataWrappers.OrderWrapper(DIContainer.Instance.ServiceHost.Services.GetService<PositionFactory.IPositionFactory>(), order);

            Helpers.Log.Info($"orderNumber:{orderNumber}\norder:{order}");

            if (order == null)
            {
                actParams.Item1.ShowErrorPopup("Order not found");
                return;
            }

            // The order goes to the service in its raw form, while the printer gets the wrapper
            // built above.
            var invoiceResult = DIContainer.Instance.ServiceHost.Services.GetService<IT88InvoiceServiceApi>().CopyInvoice(order);

            Helpers.Log.Info($"InvoiceResult: {invoiceResult}");

            DIContainer.Instance.ServiceHost.Services.GetService<Services.DocumentPrinter.IDocumentPrinter>().PrintInvoice(orderWrapper, invoiceResult);
        }
    }
}
