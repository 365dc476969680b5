/*
 * Contract that builds an invoices request from a cheque task and its wrapped order, optionally
 * with stored reference data; the variant for refunding an advance payment also reports, through
 * an out flag, whether that refund is partial.
 */
using Resto.Front.Api.Data.Device.Tasks;
using Resto.Front.Api.DrabeDex.Api.Models;
using Resto.Front.Api.DrabeDex.Api.Models.OrderDataWrappers;
using ReferenceData = Resto.Front.Api.DrabeDex.Services.ReferenceManager.ReferenceData;

namespace Resto.Front.Api.DrabeDex.Services.InvoiceFactory
{
    internal interface IInvoiceFactory
    {
        InvoicesRequest CreateInvoiceRequest(ChequeTask chequeTask, OrderWrapper order, ReferenceData referenceData = null);

        InvoicesRequest CreateAdvancePaymentRefund(ChequeTask chequeTask, OrderWrapper order,
            out bool isPartialRefund, ReferenceData referenceData = null);
    }
}
