/*
 * Contract for records kept per order id: reference data and an invoices request, saved together
 * with an invoice result and a prepayment id. It also holds a flag for whether the prepayment was
 * refunded, and a prepayment sum that is updated by a delta.
 */
using System;
using Resto.Front.Api.DrabeDex.Api.Models;
using Resto.Front.Api.DrabeDex.Api.Models.OrderDataWrappers;

namespace Resto.Front.Api.DrabeDex.Services.ReferenceManager
{
    internal interface IReferenceDataManager
    {
        ReferenceData GetReferenceData(Guid orderId);

        InvoicesRequest GetInvoicesRequestData(Guid orderId);

        void AddOrUpdateReferenceData(
            OrderWrapper order,
            ReferenceData referenceData,
            InvoiceResult invoiceResult,
            Guid prepaymentId,
            InvoicesRequest invoiceRequest = null);

        void SetIsPrepayRefunded(Guid orderId, bool isRefunded = true);

        bool IsPrepaymentRefunded(Guid orderId);

        decimal PrepaymentSum(Guid orderId);

        void UpdatePrepaymentSum(Guid orderId, decimal paymentDelta);
    }
}
