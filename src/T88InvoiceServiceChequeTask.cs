/*
 * Cheque task processor that talks to an external invoice service before each cheque is printed.
 * It first requires an open cafe session no older than 24 hours. It then decides whether to
 * reverse advance (prepay) payments, creates and prints the invoice, and finally reverses any
 * prepaid excess over the order total. Exceptions from the service are turned into
 * PaymentActionFailedException. All other device hooks have empty bodies.
 */
using Resto.Front.Api.DrabeDex.Api;
using Resto.Front.Api.DrabeDex.Api.Enums;
using Resto.Front.Api.DrabeDex.Api.Exceptions;
using Resto.Front.Api.DrabeDex.Api.Models;
using Resto.Front.Api.DrabeDex.Api.Models.OrderDataWrappers;
using Resto.Front.Api.DrabeDex.Api.PositionFactory;
using Resto.Front.Api.DrabeDex.Extension;
using Resto.Front.Api.DrabeDex.Resources;
using Resto.Front.Api.DrabeDex.Services.DocumentPrinter;
using Resto.Front.Api.DrabeDex.Services.ReferenceManager;
using Newtonsoft.Json;
using System;
using System.Linq;
using Resto.Front.Api.Data.Device;
using Resto.Front.Api.Data.Device.Results;
using Resto.Front.Api.Data.Device.Tasks;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Devices;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.UI;

namespace Resto.Front.Api.DrabeDex
{
    internal class T88InvoiceServiceChequeTask: IChequeTaskProcessor
    {
        private readonly IT88InvoiceServiceApi _t88Api;
        private readonly IReferenceDataManager _referenceDataManager;
        private readonly IDocumentPrinter _documentPrinter;
        private readonly IPositionFactory _positionFactory;

        /// <summary>
        /// All four collaborators are supplied from outside and stored without checks;
        /// ProcessReceipt uses every one of them.
        /// </summary>
        public T88InvoiceServiceChequeTask(
            IT88InvoiceServiceApi t88API,
            IReferenceDataManager referenceDataManager,
            IDocumentPrinter documentPrinter,
            IPositionFactory positionFactory)
        {
            _t88Api = t88API;
            _referenceDataManager = referenceDataManager;
            _documentPrinter = documentPrinter;
            _positionFactory = positionFactory;
        }

        #region IChequeTaskProcessor Members

        /// <summary>
        /// Gets a value that determines whether the processor is primary. A primary processor is a unique processor whose functionality must be supported by a payment device.
        /// </summary>
        public bool IsPrimary
        {
            get
            {
                // Returns true for every call, so this processor always reports itself as primary.
                return true;
            }
        }

        /// <summary>
        /// Performs actions before the cheque action.
        /// </summary>
        /// <param name="chequeTask">The task on cheque.</param>
        /// <param name="device">Information about device.</param>
        /// <param name="chequeExtensions">Extensions to cheque.</param>
        /// <param name="viewManager">The view manager.</param>
        /// <returns>Returns a <see cref="BeforeDoChequeActionResult"/> value.</returns>
        public BeforeDoChequeActionResult BeforeDoChequeAction(
            ChequeTask chequeTask,
            ICashRegisterInfo device,
            CashRegisterChequeExtensions chequeExtensions,
            IViewManager viewManager)
        {
            try
            {
                // The session check runs before any service call, so a closed or stale session
                // stops the cheque before anything is sent. Its DeviceException is not caught here
                // and propagates unchanged.
                CheckDayShiftTimeout(device);
                ProcessReceipt(chequeTask, chequeExtensions.PastOrderId);
            }
            catch (T88AttentionException ex)
            {
                // The full exception goes only to the log; the cashier sees a generic message.
                PluginLog.DebugError(PluginContext.Log, "FR88AttentionException", ex);

                throw new PaymentActionFailedException("FR88: cannot reach service");
            }
            catch (T88RequestException ex)
            {
                // The service's error object is serialized to JSON for the log, while the thrown
                // message carries only ex.Message.
                var errorString = JsonConvert.SerializeObject(ex.Error);
                PluginLog.DebugError(PluginContext.Log, $"FR88RequestException: {errorString}");

                throw new PaymentActionFailedException($"Invoice creation failed with error: {ex.Message}");
            }

            // A null result asks for no change to the cheque.
            return null;
        }

        private void CheckDayShiftTimeout(ICashRegisterInfo device)
        {
            // A register with no cafe session throws DeviceException at once.
            var cafeSession = PluginContext.Operations.TryGetCafeSessionByCashRegister(device)
                ?? throw new DeviceException(Language.CafeSessionIsClosedError);

            // Uses local time with a strict comparison. A session opened exactly 24 hours ago
            // passes; one opened 25 hours ago throws.
            if (DateTime.Now - cafeSession.OpenTime > TimeSpan.FromHours(24))
            {
                throw new DeviceException(Language.TooLongCafeSessionError);
            }
        }

        private void ProcessReceipt(ChequeTask chequeTask, Guid? pastOrderId = null)
        {
            // Runs before any order data is read. The handler in BeforeDoChequeAction maps a
            // T88AttentionException to the "cannot reach service" failure.
            _t88Api.CheckAttention();

            var order = new OrderWrapper(_positionFactory, chequeTask.OrderId, pastOrderId);

            // A false result skips both the invoice and the difference reversal, so nothing more
            // is sent for this cheque.
            if (!StornAdvancedPayments(chequeTask, order, out var isRefundSent))
            {
                return;
            }

            // The request is kept only to read its InvoiceType for the check below; the result is
            // what gets printed.
            var (invoiceRequest, invoiceResult) = _t88Api.CreateInvoice(chequeTask, pastOrderId);
            _documentPrinter.PrintInvoice(order, invoiceResult);

            // The excess is reversed only if this call already sent a reversal or the invoice is
            // not an Advance document.
            if ((isRefundSent) || (invoiceRequest.InvoiceType != DocumentType.Advance))
            {
                StornPrepaymentDifference(chequeTask, order);
            }
        }

        /// <summary>
        /// Returns whether the invoice should still be created; sets isRefundSent when a reversal
        /// was issued at the service.
        /// </summary>
        private bool StornAdvancedPayments(
            ChequeTask chequeTask,
            OrderWrapper order,
            out bool isRefundSent)
        {
            isRefundSent = false;

            // A deferred query, enumerated again by each Any and All below.
            var prepayPayments = order.Payments.Where(p => p.IsPrepay);

            if (!prepayPayments.Any())
            {
                return true;
            }

            // Example: payments 60 + 40 with ResultSum 100 → paid. A set of payments that are all
            // Refunded also counts as paid, whatever their sum.
            var isOrderPaid = order.Payments.Sum(p => p.Sum) == order.ResultSum
                || order.Payments.All(p => p.Status == PaymentStatus.Refunded);
            var everythingPrepayRefunded = prepayPayments.All(p => p.Status == PaymentStatus.Refunded);
            var prepayRefunded = prepayPayments.Any(p => p.Status == PaymentStatus.Refunded);

            // No prepay refunded and order not fully paid: no reversal, and the invoice proceeds
            // normally.
            if (!(prepayRefunded || isOrderPaid))
            {
                return true;
            }

            // A prepay still pending on an order that isn't fully paid skips the invoice entirely.
            if (prepayPayments.Any(p => p.Status == PaymentStatus.Pending) && !(isOrderPaid))
            {
                return false;
            }

            // A refund cheque with some prepay not yet refunded sends no reversal; the invoice is
            // created only if the order counts as paid.
            if ((chequeTask.IsRefund) && !(everythingPrepayRefunded))
            {
                return isOrderPaid;
            }

            // Refunded in current cafe session
            if (_referenceDataManager.IsPrepaymentRefunded(order.Id))
            {
                // The reference data already records a reversal for this order, so a second one is
                // not sent and no invoice follows.
                return false;
            }

            // Called with no amount, unlike the difference reversal, which passes an explicit sum.
            var prepaymentRefund = _t88Api.StornAdvancedPayment(chequeTask, order);

            // Set before printing, so the caller knows a reversal was sent even if printing
            // throws.
            isRefundSent = true;

            _documentPrinter.PrintInvoice(order, prepaymentRefund);

            // Example: reversal total 150, ResultSum 100 on a refund cheque → order refunded →
            // returns false, so no invoice is created.
            bool isOrderRefunded = (prepaymentRefund.TotalAmount > order.ResultSum) && (chequeTask.IsRefund);

            return isOrderPaid && !isOrderRefunded;
        }

        private void StornPrepaymentDifference(ChequeTask chequeTask, OrderWrapper order)
        {
            // Example: 120 prepaid against ResultSum 100 → 20 is reversed. 100 prepaid gives 0 and
            // returns without a call.
            var difference = _referenceDataManager.PrepaymentSum(order.Id) - order.ResultSum;

            if (difference <= 0)
            {
                return;
            }

            var prepaymentRefund = _t88Api.StornAdvancedPayment(chequeTask, order, difference);
            _documentPrinter.PrintInvoice(order, prepaymentRefund);
        }

        /// <summary>
        /// This hook and the device hooks that follow have empty bodies, so no action is taken for
        /// these events.
        /// </summary>
        public void AfterDoChequeAction(ChequeTask chequeTask,
            PostResult result,
            ICashRegisterInfo device,
            IOperationService operationService,
            IViewManager viewManager)
        {
        }

        public void AfterOpenSession(ICashRegisterInfo device,
            PostResult result,
            IViewManager viewManager)
        {
        }

        public void AfterPayIn(ICashRegisterInfo device,
            decimal sum,
            PostResult result,
            IViewManager viewManager)
        {
        }

        public void AfterPayOut(ICashRegisterInfo device,
            decimal sum,
            PostResult result,
            IViewManager viewManager)
        {
        }

        public void AfterXReport(ICashRegisterInfo device,
            PostResult result,
            IViewManager viewManager)
        {
        }

        public void AfterZReport(ICashRegisterInfo device,
            PostResult result,
            IUser authUser,
            IViewManager viewManager)
        {
        }

        public void BeforeOpenSession(ICashRegisterInfo device,
            IUser authUser,
            IViewManager viewManager)
        {
        }

        public void BeforePayIn(ICashRegisterInfo device,
            decimal sumToPayIn,
            bool isCloseSession,
            IUser cashier,
            IViewManager viewManager)
        {
        }

        public void BeforePayOut(ICashRegisterInfo device,
            decimal availableSum,
            ref decimal sumToPayOut,
            bool isCloseSession,
            IUser cashier,
            IViewManager viewManager)
        {
        }

        public void BeforeXReport(ICashRegisterInfo device,
            IUser authUser,
            IViewManager viewManager)
        {
        }

        public void BeforeZReport(ICashRegisterInfo device,
            decimal cashRest,
            IUser authUser,
            IViewManager viewManager)
        {
        }

        /// <summary>
        /// Performs actions before FFD 1.1 correction cheque action.
        /// </summary>
        /// <param name="correctionTask">The correction task.</param>
        /// <param name="device">Information about device.</param>
        /// <param name="viewManager">The view manager.</param>
        /// <returns>Returns a <see cref="BeforeDoChequeActionResult"/> value.</returns>
        public BeforeDoChequeActionResult BeforeDoFfd11CorrectionOnPaymentOrderAction(Ffd11CorrectionTask correctionTask,
                                                                                          ICashRegisterInfo device,
                                                                                          IViewManager viewManager)
        {
            // Returns null, so correction cheques go ahead without changes and without any call to
            // the invoice service.
            return null;
        }

        /// <summary>
        /// Performs actions after FFD 1.1 correction cheque action.
        /// </summary>
        /// <param name="correctionTask">The correction task.</param>
        /// <param name="result">The cheque action result.</param>
        /// <param name="device">Information about device.</param>
        /// <param name="viewManager">The view manager.</param>
        public void AfterDoFfd11CorrectionOnPaymentOrderAction(Ffd11CorrectionTask correctionTask,
                                                                PostResult result,
                                                                ICashRegisterInfo device,
                                                                IOperationService operationService,
                                                                IViewManager viewManager)
        {
        }

        #endregion
    }
}
