/*
 * Keeps per-order state for the fiscal integration in the plugin's custom data store, as strings
 * under a prefix plus the order id. Reference data and invoice requests are stored as JSON. The
 * last paid sum, a prepayment-refunded flag and a running prepayment total are stored as plain
 * decimal or bool text. SetOrderCloseData records a sum that GetOrderCloseData later compares with
 * a freshly computed one, so the setter must run first for the getter to return true.
 */
using System;
using Newtonsoft.Json;
using Resto.Front.Api.Data.Device.Tasks;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.DrabeDex.Api.Models;
using Resto.Front.Api.DrabeDex.Api.Models.OrderDataWrappers;
using Resto.Front.Api.DrabeDex.Helpers;

namespace Resto.Front.Api.DrabeDex.Api
{
    static class ReferenceDataManager
    {
        private const string RefDataPref = "RefData_";
        private const string InvoiceRequestPref = "InvoiceRequest_";
        private const string OrderInvoicePref = "OrderInvoice_";
        private const string PrepaymentRefundedPref = "PrepaymentRefunded_";
        private const string PrepaymentSumPref = "PrepaymentSum_";
        
        private static string ReferenceKey(Guid orderId) => $"{RefDataPref}{orderId}";
        internal static string InvoiceRequestKey(Guid orderId) => $"{InvoiceRequestPref}{orderId}";
        /// <summary>
        /// A refund on a closed order gets a "_r" suffix, so its sum is stored apart from the
        /// sale's, e.g. order X gives "OrderInvoice_X" and then "OrderInvoice_X_r".
        /// </summary>
        private static string OrderInvoiceKey(IOrder order, ChequeTask chequeTask) => $"{OrderInvoicePref}{order.Id}{(chequeTask.IsRefund && order.Status == OrderStatus.Closed ? "_r" : string.Empty)}";
        private static string PrepaymentRefundedKey(Guid orderId) => $"{PrepaymentRefundedPref}{orderId}";
        private static string PrepaymentSumKey(Guid orderId) => $"{PrepaymentSumPref}{orderId}";

        internal static ReferenceData GetReferenceData(Guid orderId) => GetCustomData<ReferenceData>(ReferenceKey(orderId));
        internal static InvoicesRequest GetInvoicesRequestData(Guid orderId) => GetCustomData<InvoicesRequest>(InvoiceRequestKey(orderId));

        /// <summary>
        /// A missing key yields null without deserializing, so callers see null rather than an
        /// empty object.
        /// </summary>
        private static T GetCustomData<T>(string key) where T : class
        {
            var referenceData = PluginContext.Operations.TryGetCustomData(key);
            Log.Info("GetCustomData: " + key + " - " + referenceData);
            return referenceData != null ? JsonConvert.DeserializeObject<T>(referenceData) : null;
        }

        /// <summary>
        /// The stored value is replaced whole by a new object built from the previous reference
        /// data passed in, not merged with what is in the store.
        /// </summary>
        internal static void AddOrUpdateReferenceData(OrderWrapper order, ReferenceData referenceData, InvoiceResult invoiceResult, Guid prepaymentId, InvoicesRequest invoiceRequest = null)
        {
            var orderData = new ReferenceData(invoiceResult, referenceData, prepaymentId, invoiceRequest);
            PluginContext.Operations.AddOrUpdateCustomData(ReferenceKey(order.Id), JsonConvert.SerializeObject(orderData));
        }

        /// <summary>
        /// A cheque sum equal to the processed payments is taken as already included, e.g.
        /// processed 100 with cheque 100 gives 100, while processed 100 with cheque 30 gives 130.
        /// </summary>
        private static decimal GetCurrentSum(IOrder order, ChequeTask chequeTask)
        {
            return (chequeTask.ResultSum == order.ProcessedPaymentsSum)
                ? order.ProcessedPaymentsSum
                : order.ProcessedPaymentsSum + chequeTask.ResultSum;
        }

        /// <summary>
        /// Returns true when the amount stored earlier is greater than the current amount. Returns
        /// false when no amount is stored or the order is not found.
        /// </summary>
        internal static bool GetOrderCloseData(ChequeTask chequeTask)
        {
            var order = PluginContext.Operations.TryGetOrderById(chequeTask.OrderId);
            if (order == null)
            {
                return false;
            }

            // Both parsing here and ToString in SetOrderCloseData use the current culture, so the
            // stored text reads back under the same culture.
            if (!decimal.TryParse(PluginContext.Operations.TryGetCustomData(OrderInvoiceKey(order, chequeTask)),
                out var lastSum))
            {
                return false;
            }            

            var currentSum = GetCurrentSum(order, chequeTask);
            return lastSum > currentSum;
        }

        internal static void SetOrderCloseData(ChequeTask chequeTask)
        {
            var order = PluginContext.Operations.TryGetOrderById(chequeTask.OrderId);
            if (order == null)
            {
                return;
            }

            var currentSum = GetCurrentSum(order, chequeTask);
            var key = OrderInvoiceKey(order, chequeTask);

            PluginContext.Log.Info($"SetOrderCloseData :: set currentSum :: {key} : {currentSum} ");
            PluginContext.Operations.AddOrUpdateCustomData(key, currentSum.ToString());
        }

        internal static void SetIsPrepayRefunded(Guid orderId, bool isRefunded = true)
        {
            PluginContext.Operations.AddOrUpdateCustomData(PrepaymentRefundedKey(orderId), isRefunded.ToString());
        }

        internal static bool IsPrepaymentRefunded(Guid orderId)
        {
            // A missing or unparsable flag counts as refunded: no data gives true, "False" gives
            // false and "True" gives true.
            return !bool.TryParse(PluginContext.Operations.TryGetCustomData(PrepaymentRefundedKey(orderId)), out bool value) || value;
        }

        internal static decimal PrepaymentSum(Guid orderId)
        {
            var key = PrepaymentSumKey(orderId);
            // A missing or unparsable sum is treated as zero.
            var prepaymentSum = decimal.TryParse(PluginContext.Operations.TryGetCustomData(key), out decimal value)
                ? value
                : decimal.Zero;

            return prepaymentSum;
        }

        /// <summary>
        /// Read-modify-write of the running total; the delta may be negative, e.g. stored 50 with
        /// delta -20 stores "30".
        /// </summary>
        internal static void UpdatePrepaymentSum(Guid orderId, decimal paymentDelta)
        {
            var key = PrepaymentSumKey(orderId);
            var lastSum = PrepaymentSum(orderId);
            PluginContext.Operations.AddOrUpdateCustomData(key, (lastSum + paymentDelta).ToString());
        }
    }
}
