/*
 * Contract that prints an invoice for a wrapped order from the device's invoice result.
 */
using Resto.Front.Api.DrabeDex.Api.Models;
using Resto.Front.Api.DrabeDex.Api.Models.OrderDataWrappers;

namespace Resto.Front.Api.DrabeDex.Services.DocumentPrinter {
    internal interface IDocumentPrinter {
        void PrintInvoice(OrderWrapper order, InvoiceResult invoiceResult);
    }
}
