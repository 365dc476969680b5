/*
 * Builds fiscal invoice requests from a cheque task, its order wrapper and optional reference data
 * for an earlier document. Each public entry point starts from the shared header built by
 * InvoicePrototype, then sets the invoice type, positions and payments. Positions come from order
 * items, from the cheque's sales, or from the reference positions, depending on whether the cheque
 * is a prepayment, a refund, or covers the whole order. Payments come from the same sources. The
 * prepayment sum fetched per order id decides when the prepayment covers the whole order result
 * sum, and in that case amounts are capped at that sum.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Resto.Front.Api.Data.Device.Tasks;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.DrabeDex.Api.Enums;
using Resto.Front.Api.DrabeDex.Api.Models;
using Resto.Front.Api.DrabeDex.Api.Models.OrderDataWrappers;
using Resto.Front.Api.DrabeDex.Api.PaymentFactory;
using Resto.Front.Api.DrabeDex.Api.PositionFactory;
using Resto.Front.Api.DrabeDex.Extension;
using Resto.Front.Api.DrabeDex.Services.Cfg;
using Resto.Front.Api.DrabeDex.Services.PaymentTypeManager;
using Resto.Front.Api.DrabeDex.Services.ReferenceManager;
using ReferenceData = Resto.Front.Api.DrabeDex.Services.ReferenceManager.ReferenceData;

namespace Resto.Front.Api.DrabeDex.Services.InvoiceFactory
{
    /// <summary>
    /// Implements IInvoiceFactory; its public members are CreateInvoiceRequest and
    /// CreateAdvancePaymentRefund.
    /// </summary>
    internal class InvoiceFactory : IInvoiceFactory
    {
        /// <summary>
        /// Supplies the prepayment sum for an order id, which the methods compare with the order
        /// result sum.
        /// </summary>
        private readonly IReferenceDataManager _referenceDataManager;
        private readonly IPositionFactory _positionFactory;
        private readonly IPaymentFactory _paymentFactory;
        private readonly IPaymentTypeManager _paymentTypeManager;
        private readonly SettingsService _settingsService;

        public InvoiceFactory(IReferenceDataManager referenceDataManager, 
            IPositionFactory positionFactory,
            IPaymentFactory paymentFactory,
            IPaymentTypeManager paymentTypeManager,
            SettingsService settingsService)
        {
            _referenceDataManager = referenceDataManager;
            _positionFactory = positionFactory;
            _paymentFactory = paymentFactory;
            _paymentTypeManager = paymentTypeManager;
            _settingsService = settingsService;
        }

        private InvoicesRequest InvoicePrototype(ChequeTask chequeTask, OrderWrapper order, ReferenceData referenceData = null)
        {
            // Customer details on the cheque take priority, and reference data fills in the buyer
            // id and cost center only when those details are absent; both options fall back to "0"
            // when the setting is null.
            var invoice = new InvoicesRequest
            {
                Cashier = order.Waiter?.Name,
                BuyerId = chequeTask.CustomerDetailsInfo?.Code ?? referenceData?.ReferenceBuyerId,
                BuyersCostCenter = chequeTask.CustomerDetailsInfo?.AccountingReasonCode 
                                   ?? referenceData?.ReferenceBuyersCostCenter,
                TransactionType = chequeTask.IsRefund ? TransactionType.Refund : TransactionType.Normal,
                InvoiceNumber = _settingsService.ESIRNumber,
                ReferentDocumentNumber = referenceData?.ReferenceDocumentNumber,
                ReferentDocumentDT = referenceData?.ReferenceDate,
                Options = new InvoiceOptions
                {
                    OmitQRCodeGen = _settingsService?.OmitQRCodeGen ?? "0",
                    OmitTextualRepresentation = _settingsService?.OmitTextualRepresentation ?? "0",
                },
            };
            return invoice;
        }

        private static void SetInvoiceType(InvoicesRequest invoice, ChequeTask chequeTask)
        {
            // Normal unless at least one sale is a prepay or prestorage transfer.
            invoice.InvoiceType = DocumentType.Normal;
            if (IsPrepayment(chequeTask))
            {
                invoice.InvoiceType = DocumentType.Advance;
            }
        }

        private static bool IsPrepayment(ChequeTask chequeTask)
        {
            return chequeTask.Sales.Any(x => x.TransferType == ChequeTransferType.Prepay ||
                                                    x.TransferType == ChequeTransferType.Prestorage);
        }

        private void SetPositions(InvoicesRequest invoice, ChequeTask chequeTask, OrderWrapper order, ReferenceData referenceData)
        {
            // SetInvoiceType must run first, since this branch reads InvoiceType; an advance sale
            // collapses all sales into a single position.
            if (invoice.InvoiceType == DocumentType.Advance)
            {
                invoice.Positions = invoice.TransactionType != TransactionType.Normal
                    ? new List<Position>(AdvancedRefundPositions(order, chequeTask, referenceData)) :
                    new List<Position>(1) {_positionFactory.GetPosition(chequeTask.Sales)};
            }
            else if (!chequeTask.IsRefund || (chequeTask.IsRefund &&
                                                        chequeTask.ResultSum == order.Payments
                                                            .Where(p => p.Status == PaymentStatus.Processed)
                                                            .Sum(p => p.Sum)))
            {
                invoice.Positions = new List<Position>(order.Items);
            }
            else
            {
                invoice.Positions = new List<Position>(chequeTask.Sales
                        .Select(_positionFactory.GetPosition));
            }
        }

        private IEnumerable<Position> AdvancedRefundPositions(OrderWrapper order, ChequeTask chequeTask, ReferenceData referenceData)
        {
            // Partial means more than one prepayment exists and at least one is processed.
            if (IsPartialPrepayRefund(order))
            {
                return AdvancedPartialRefundPositions(chequeTask);
            }

            return AdvancedFullRefundPositions(referenceData, order);
        }

        private IEnumerable<Position> AdvancedFullRefundPositions(ReferenceData referenceData, OrderWrapper order)
        {
            // Missing reference data yields an empty list instead of null.
            var result = referenceData?.ReferencePositions
                .GroupBy(p => p.Name)
                .Select(CombineRefundAdvancedPayment)
                .ToList();

            result ??= new List<Position>();

            var firstPosition = result?.FirstOrDefault();
            var prepaySum = _referenceDataManager.PrepaymentSum(order.Id);
            // When the prepayment covers the order, only the first combined position is kept,
            // repriced to the order sum. For example, groups of 200 and 300 on a 400 order paid
            // 500 in advance give one position of 400.
            if (firstPosition != null && prepaySum >= order.ResultSum)
            {
                firstPosition.TotalAmount = order.ResultSum;
                firstPosition.UnitPrice = order.ResultSum.ToMoneyString();
                return new[] {firstPosition};
            }

            return result;
        }

        private IEnumerable<Position> AdvancedPartialRefundPositions(ChequeTask chequeTask)
        {
            return new[] {_positionFactory.GetPosition(chequeTask.Sales)};
        }

        private static Position CombineRefundAdvancedPayment(IGrouping<string, Position> pGr)
        {
            // Changes the group's first position itself instead of creating a new one, so the
            // reference positions see the new values.
            var p = pGr.First();
            p.Quantity = 1;
            p.TotalAmount = pGr.Sum(position => position.TotalAmount);
            // With quantity fixed at 1, the unit price equals the group total. For example, 150
            // and 250 under one name become quantity 1, total 400.
            p.UnitPrice = (p.Quantity * p.TotalAmount).ToMoneyString();
            var labels = new List<string>();
            // Labels from all positions in the group are merged without duplicates.
            labels.AddRange(pGr.SelectMany(position => position.Labels).Distinct());
            p.Labels = labels;
            
            return p;
        }

        public InvoicesRequest CreateInvoiceRequest(ChequeTask chequeTask, OrderWrapper order, ReferenceData referenceData = null)
        {
            var result = InvoicePrototype(chequeTask, order, referenceData);
            // Read before the steps below because the final-payment branch compares it with the
            // order sum.
            var prepaySum = _referenceDataManager.PrepaymentSum(order.Id);
            result.TotalAmount = chequeTask.ResultSum;
            SetInvoiceType(result, chequeTask);
            SetPositions(result, chequeTask, order, referenceData);
            SetPayments(result, chequeTask, order);

            // Only an ordinary sale settles against an earlier advance. Advance amounts and the
            // remaining amount stay null when there is no reference data.
            if (!IsPrepayment(chequeTask) && !chequeTask.IsRefund)
            {
                result.Options.AdvanceAmount = referenceData?.ReferencePayments.Sum(p => p.Amount);

                // The advance covers everything, so the whole order is booked as advance and every
                // payment amount is zeroed. For example, order 1000 with 1200 prepaid gives
                // advance 1000 and remaining 0.
                if (prepaySum >= order.ResultSum)
                {
                    result.Options.AdvanceAmount = order.ResultSum;
                    result.Payments.ForEach(p => p.Amount = decimal.Zero);
                }

                result.Options.AdvanceTaxAmount = referenceData?.ReferenceTaxes.Sum(p => p.Amount);
                // With order 1000 and reference payments of 300, the remaining amount is 700.
                result.Options.RemainingAmount = order.ResultSum - result.Options.AdvanceAmount;
            }

            return result;
        }

        private void SetPayments(InvoicesRequest result, ChequeTask chequeTask, OrderWrapper order)
        {
            // The condition reduces to a refund of exactly the order result sum.
            if (chequeTask.IsRefund &&
                (!chequeTask.IsRefund || chequeTask.IsRefund && chequeTask.ResultSum == order.ResultSum))
            {
                // A full refund returns all order payments, whatever their status, summed per
                // type; the first payment of each group chooses the mapped payment type.
                result.Payments = new List<Payment>(order.Payments.GroupBy(p => p.Type).Select(p =>
                    _paymentFactory.GetPayment(p.Sum(i => i.Sum),
                        _paymentTypeManager.Get88PaymentType(p.FirstOrDefault()))));
            }
            else
            {
                // Cash payments come first, then card payments, each mapped individually.
                result.Payments = new List<Payment>(chequeTask.CashPayments.Select(_paymentFactory.GetPayment));
                result.Payments.AddRange(chequeTask.CardPayments.Select(_paymentFactory.GetPayment).ToList());
            }
        }

        private InvoicesRequest CreateAdvanceRefundPrototype(ChequeTask chequeTask, OrderWrapper order, ReferenceData referenceData = null)
        {
            var refund = InvoicePrototype(chequeTask, order, referenceData);
            // The refund total is the sum of the processed prepayments, not the cheque task sum;
            // a partial refund then takes the cheque's sum instead.
            refund.TotalAmount = order.Payments.Where(p => p.IsPrepay && p.Status == PaymentStatus.Processed).Sum(p => p.Sum);
            // Both are forced before SetPositions so that it takes the advance-refund branch.
            refund.InvoiceType = DocumentType.Advance;
            refund.TransactionType = TransactionType.Refund;
            SetPositions(refund, chequeTask, order, referenceData);
            return refund;
        }

        public InvoicesRequest CreateAdvancePaymentRefund(ChequeTask chequeTask, OrderWrapper order,
            out bool isPartialRefund, ReferenceData referenceData = null)
        {
            // The out flag tells the caller which of the two refund forms was built.
            isPartialRefund = IsPartialPrepayRefund(order);
            return (isPartialRefund
                ? CreatePartialAdvancePaymentRefund(chequeTask, order, referenceData)
                : CreateFullAdvancePaymentRefund(chequeTask, order, referenceData));
        }

        private static bool IsPartialPrepayRefund(OrderWrapper order)
        {
            var prepayments = order.Payments.Where(p => p.IsPrepay);
            // For example, two prepayments with one processed count as partial; a single
            // prepayment never does.
            return prepayments.Any(p => p.Status == PaymentStatus.Processed) && prepayments.Count() > 1;
        }

        private InvoicesRequest CreateFullAdvancePaymentRefund(ChequeTask chequeTask, OrderWrapper order, ReferenceData referenceData = null)
        {
            var result = CreateAdvanceRefundPrototype(chequeTask, order, referenceData);
            var prepaySum = _referenceDataManager.PrepaymentSum(order.Id);
            var rest = order.ResultSum;
            // Without reference data there are no payments. Whenever the prepayments cover the
            // whole order, the payment types together return the order result sum, each type
            // taking at most its own sum.
            result.Payments = referenceData?.ReferencePayments.GroupBy(p => p.PaymentType)
                .Select(pGr =>
                {
                    var sum = pGr.Sum(p => p.Amount);
                    if (prepaySum >= order.ResultSum)
                    {
                        sum = Math.Min(sum, rest);
                        rest -= sum;
                    }

                    return new Payment
                    {
                        Amount = sum,
                        PaymentType = pGr.Key
                    };
                })
                .ToList() ?? new List<Payment>();
            return result;
        }
        
        private InvoicesRequest CreatePartialAdvancePaymentRefund(ChequeTask chequeTask, OrderWrapper order, ReferenceData referenceData = null)
        {
            var result = CreateAdvanceRefundPrototype(chequeTask, order, referenceData);
            // Positions and payments cover only this cheque, and so does the total.
            result.TotalAmount = chequeTask.ResultSum;
            var payment = new List<ChequePayment>(chequeTask.CashPayments);
            payment.AddRange(chequeTask.CardPayments);
            // Cash and card payments are merged and grouped by the mapped payment type, so several
            // cheque payments of one type become a single summed payment.
            result.Payments = payment.GroupBy(_paymentTypeManager.Get88PaymentType)
                .Select(pGr =>
                {
                    return new Payment
                    {
                        Amount = pGr.Sum(p => p.Sum),
                        PaymentType = pGr.Key
                    };
                })
                .ToList();
            return result;
        }
    }
}
