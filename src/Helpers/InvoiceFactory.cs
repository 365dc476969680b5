/*
 * Builds InvoicesRequest objects for a cheque from the cheque task, its order and optional
 * reference data from an earlier document. CreateInvoiceRequest handles sales, refunds and
 * prepayment sales, while CreateAdvancePaymentRefund handles refunds of prepayments and reports
 * whether the refund was partial. Both start from InvoicePrototype for the shared header fields,
 * then fill type, positions and payments. SetPositions reads the InvoiceType and TransactionType
 * already set, so it must run after them. Prepayment totals come from
 * ReferenceDataManager.PrepaymentSum, keyed by order id, and decide whether an earlier advance
 * covers the whole order.
 */
using System.Linq;
using Resto.Front.Api.Data.Device.Tasks;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.DrabeDex.Api;
using Resto.Front.Api.DrabeDex.Api.Enums;
using Resto.Front.Api.DrabeDex.Api.Models;
using Resto.Front.Api.DrabeDex.Api.Models.OrderDataWrappers;
using Resto.Front.Api.DrabeDex.Properties;
using System.Collections.Generic;

namespace Resto.Front.Api.DrabeDex.Helpers
{
    static class InvoiceFactory
    {
        /// <summary>
        /// Fills the header fields that every request shares. Buyer ID and cost center come from
        /// the cheque's customer details first and fall back to the reference data. The referent
        /// document fields stay null when there is no reference data. The QR and text options
        /// become "0" when their setting is null.
        /// </summary>
        static InvoicesRequest InvoicePrototype(ChequeTask chequeTask, OrderWrapper order, ReferenceData referenceData = null)
        {
            var invoice = new InvoicesRequest()
            {
                Cashier = order.Waiter?.Name,
                BuyerId = chequeTask.CustomerDetailsInfo?.Code ?? referenceData?.ReferenceBuyerId,
                BuyersCostCenter = chequeTask.CustomerDetailsInfo?.AccountingReasonCode ?? referenceData?.ReferenceBuyersCostCenter,
                TransactionType = chequeTask.IsRefund ? TransactionType.Refund : TransactionType.Sale,
                InvoiceNumber = Settings.Default.ESIRNumber,
                ReferentDocumentNumber = referenceData?.ReferenceDocumentNumber,
                ReferentDocumentDT = referenceData?.ReferenceDate,
                Options = new InvoiceOptions()
                {
                    OmitQRCodeGen = Settings.Default?.OmitQRCodeGen ?? "0",
                    OmitTextualRepresentation = Settings.Default?.OmitTextualRepresentation ?? "0"
                }
            };
            return invoice;
        }

        /// <summary>
        /// A cheque is an advance document if any of its sales is a prepayment or voucher transfer;
        /// otherwise it is normal.
        /// </summary>
        private static void SetInvoiceType(InvoicesRequest invoice, ChequeTask chequeTask)
        {
            invoice.InvoiceType = DocumentType.Normal;
            if (IsPrepayment(chequeTask))
            {
                invoice.InvoiceType = DocumentType.Advance;
            }
        }

        private static bool IsPrepayment(ChequeTask chequeTask)
        {
            return chequeTask.Sales.Any(IsPrepaymentChequeSale);
        }

        private static bool IsPrepaymentChequeSale(ChequeSale s)
        {
            return s.TransferType == ChequeTransferType.Payment || s.TransferType == ChequeTransferType.Voucher;
        }

        /// <summary>
        /// Chooses positions by the type already set on the invoice. An advance sale gets one
        /// position built from all cheque sales, and an advance refund goes to
        /// AdvancedRefundPositions. A non-advance sale, or a refund whose sum equals the sum of the
        /// order's closed payments, lists the whole order's items. A refund of any other sum lists
        /// only the cheque's sales.
        /// </summary>
        private static void SetPositions(InvoicesRequest invoice, ChequeTask chequeTask, OrderWrapper order, ReferenceData referenceData)
        {
            if (invoice.InvoiceType == DocumentType.Advance)
            {
                invoice.Positions = invoice.TransactionType != TransactionType.Sale 
                    ? new List<Position>(AdvancedRefundPositions(order, chequeTask, referenceData)) 
                    : new List<Position> { new Position(chequeTask.Sales) };
            }
            else if (!chequeTask.IsRefund || chequeTask.IsRefund && chequeTask.ResultSum == order.Payments.Where(p => p.Status == PaymentStatus.Closed).Sum(p => p.Sum))
            {
                invoice.Positions = new List<Position>();
                invoice.Positions.AddRange(order.Items);
            }
            else
            {
                invoice.Positions = new List<Position>();
                invoice.Positions.AddRange(chequeTask.Sales.Select(s => new Position(s)));
            }
        }

        /// <summary>
        /// Tells partial and full prepayment refunds apart with IsPartialPrepayRefund, the same
        /// test CreateAdvancePaymentRefund uses.
        /// </summary>
        private static IEnumerable<Position> AdvancedRefundPositions(OrderWrapper order, ChequeTask chequeTask, ReferenceData referenceData)
        {
            return IsPartialPrepayRefund(order)
                ? AdvancedPartialRefundPositions(chequeTask)
                : AdvancedFullRefundPositions(referenceData, order);
        }

        private static IEnumerable<Position> AdvancedFullRefundPositions(ReferenceData referenceData, OrderWrapper order)
        {
            // Reference positions with the same name are merged into one each; with no reference
            // data the list is empty.
            var list = referenceData?.ReferencePositions.GroupBy(p => p.Name).Select(CombineRefundAdvancedPayment).ToList() ?? new List<Position>();
            var refundPositions = list.FirstOrDefault();
            var prepaySum = ReferenceDataManager.PrepaymentSum(order.Id);
            // If nothing was merged, or the recorded prepayment falls short of the order total,
            // all merged positions are returned unchanged. Otherwise only the first is kept and
            // set to the order total: with a prepayment of 1200 and an order of 1000, one position
            // of 1000 is returned.
            if (refundPositions == null || prepaySum < order.ResultSum)
            {
                return list;
            }
            refundPositions.TotalAmount = order.ResultSum;
            refundPositions.UnitPrice = order.ResultSum.ToMoneyString();

            return new[] { refundPositions };
        }

        private static IEnumerable<Position> AdvancedPartialRefundPositions(ChequeTask chequeTask)
        {
            return new[] { new Position(chequeTask.Sales) };
        }

        /// <summary>
        /// Merges a name group into its first element, changing that object in place. Quantity
        /// becomes 1, and the total and unit price both become the group sum, so positions of 300
        /// and 200 give one position of 500.
        /// </summary>
        private static Position CombineRefundAdvancedPayment(IGrouping<string, Position> pGr)
        {
            var result = pGr.First();
            result.Quantity = 1;
            result.TotalAmount = pGr.Sum(p => p.TotalAmount);
            result.UnitPrice = (result.Quantity * result.TotalAmount).ToMoneyString();
            result.Labels = new List<string>();
            result.Labels.AddRange(pGr.SelectMany(p => p.Labels).Distinct());
            return result;
        }

        /// <summary>
        /// Builds the request for a regular cheque, with the cheque sum as total. Payments are set
        /// before the advance block because that block may zero them.
        /// </summary>
        public static InvoicesRequest CreateInvoiceRequest(ChequeTask chequeTask, OrderWrapper order, ReferenceData referenceData = null)
        {
            var result = InvoicePrototype(chequeTask, order, referenceData);
            var prepaymentSum = ReferenceDataManager.PrepaymentSum(order.Id);
            result.TotalAmount = chequeTask.ResultSum;
            SetInvoiceType(result, chequeTask);
            SetPositions(result, chequeTask, order, referenceData);
            SetPayments(result, chequeTask, order);
            // For a normal sale closing an order that had prepayments, the request states the
            // advance already paid and what remains. With reference payments of 400 on an order of
            // 1000, the advance is 400 and the remaining amount 600. If the recorded prepayment is
            // 1200, the advance is capped at 1000, every payment amount is set to 0 and the
            // remaining amount is 0. Without reference data these amounts stay null.
            if (!IsPrepayment(chequeTask) && !chequeTask.IsRefund)
            {
                result.Options.AdvanceAmount = referenceData?.ReferencePayments.Sum(p => p.Amount);
                if (prepaymentSum >= order.ResultSum)
                {
                    result.Options.AdvanceAmount = order.ResultSum;
                    result.Payments.ForEach(p => { p.Amount = 0; });
                }

                result.Options.AdvanceTaxAmount = referenceData?.ReferenceTaxes.Sum(p => p.Amount);
                result.Options.RemainingAmount = order.ResultSum - result.Options.AdvanceAmount;
            }

            return result;
        }

        private static void SetPayments(InvoicesRequest result, ChequeTask chequeTask, OrderWrapper order)
        {
            // Cheque payments are used for sales and for refunds whose sum differs from the order
            // total. A refund of the full order total instead rebuilds payments from the order:
            // one per payment type, with its summed amount and a type code from the group's first
            // payment, or "0" if there is none.
            if (!chequeTask.IsRefund || chequeTask.IsRefund && chequeTask.ResultSum != order.ResultSum)
            {
                result.Payments = new List<Payment>();
                result.Payments.AddRange(chequeTask.CashPayments.Select(p => new Payment(p)));
                result.Payments.AddRange(chequeTask.CardPayments.Select(p => new Payment(p)));
            }
            else
            {
                result.Payments = new List<Payment>();
                result.Payments.AddRange(
                    order.Payments
                        .GroupBy(p => p.Type)
                        .Select(p => new Payment(p.Sum(i => i.Sum), p.FirstOrDefault()?.Get88PaymentType() ?? "0")));
            }
        }

        /// <summary>
        /// Shared start for both prepayment refund paths. The invoice is forced to an advance
        /// refund before SetPositions runs, so its positions come from AdvancedRefundPositions.
        /// </summary>
        private static InvoicesRequest CreateAdvanceRefundPrototype(ChequeTask chequeTask, OrderWrapper order, ReferenceData referenceData = null)
        {
            var result = InvoicePrototype(chequeTask, order, referenceData);
            // The refund total is the sum of closed prepayments only, not the cheque sum; a partial
            // refund then takes the cheque's sum instead.
            result.TotalAmount = order.Payments.Where(p => p.IsPrepay && p.Status == PaymentStatus.Closed).Sum(p => p.Sum);
            result.InvoiceType = DocumentType.Advance;
            result.TransactionType = TransactionType.Refund;
            SetPositions(result, chequeTask, order, referenceData);
            return result;
        }

        /// <summary>
        /// Public entry for refunding prepayments; the out flag tells the caller which of the two
        /// paths built the request.
        /// </summary>
        public static InvoicesRequest CreateAdvancePaymentRefund(ChequeTask chequeTask, OrderWrapper order, out bool isPartialRefund, ReferenceData referenceData = null)
        {
            isPartialRefund = IsPartialPrepayRefund(order);
            return isPartialRefund
                ? CreatePartialAdvancePaymentRefund(chequeTask, order, referenceData)
                : CreateFullAdvancePaymentRefund(chequeTask, order, referenceData);
        }

        /// <summary>
        /// A refund counts as partial when the order has more than one prepayment and at least one
        /// of them is closed. Two prepayments with one closed take the partial path, while a single
        /// closed prepayment takes the full one.
        /// </summary>
        private static bool IsPartialPrepayRefund(OrderWrapper order)
        {
            var prepayments = order.Payments.Where(p => p.IsPrepay);
            return prepayments.Any(p => p.Status == PaymentStatus.Closed) && prepayments.Count() > 1;
        }

        private static InvoicesRequest CreateFullAdvancePaymentRefund(ChequeTask chequeTask, OrderWrapper order, ReferenceData referenceData = null)
        {
            var result = CreateAdvanceRefundPrototype(chequeTask, order, referenceData);
            var prepaymentSum = ReferenceDataManager.PrepaymentSum(order.Id);
            // rest is captured by the lambda below and shared across the payment-type groups,
            // which run in order as AddRange enumerates them.
            var rest = order.ResultSum;
            result.Payments = new List<Payment>();
            // Without reference data there are no payments.
            result.Payments.AddRange(
                referenceData?.ReferencePayments
                    .GroupBy(p => p.PaymentType)
                    .Select(pGr =>
                    {
                        var amount = pGr.Sum(p => p.Amount);
                        // When the prepayment covers the order, the payment-type groups together
                        // return the order total, each group taking at most its own sum.
                        if (prepaymentSum >= order.ResultSum)
                        {
                            //вернуть сумму предоплаты
                            amount = System.Math.Min(amount, rest);
                            // With an order of 1000, a prepayment sum of 1200 and groups of 700
                            // and 500, the first group returns 700 and the second 300.
                            rest -= amount;
                        }
                        return new Payment
                        {
                            Amount = amount,
                            PaymentType = pGr.Key
                        };
                    }) ?? Enumerable.Empty<Payment>());

            return result;
        }

        private static InvoicesRequest CreatePartialAdvancePaymentRefund(ChequeTask chequeTask, OrderWrapper order, ReferenceData referenceData = null)
        {
            var result = CreateAdvanceRefundPrototype(chequeTask, order, referenceData);
            // Positions and payments cover only this cheque, and so does the total.
            result.TotalAmount = chequeTask.ResultSum;
            // A copy, so the task's own CashPayments list stays as it is.
            var payments = new List<ChequePayment>(chequeTask.CashPayments);
            payments.AddRange(chequeTask.CardPayments);
            result.Payments = new List<Payment>();
            // Payments are grouped by their type code, so cash and card entries with the same code
            // merge into one amount.
            result.Payments.AddRange(
                payments
                    .GroupBy(p => p.Get88PaymentType())
                    .Select(pGr => new Payment
                    {
                        Amount = pGr.Sum(p => p.Sum),
                        PaymentType = pGr.Key
                    }));

            return result;
        }
    }
}
