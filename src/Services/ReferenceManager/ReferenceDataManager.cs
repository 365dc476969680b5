/*
 * Stores per-order fiscal state as strings in the plugin's custom data store, each under a prefix
 * plus the order id. ReferenceData and InvoicesRequest are kept as JSON. The order invoice sum,
 * the prepayment refunded flag and the running prepayment sum are kept as ToString text and read
 * back with TryParse, so a missing or unparsable value falls to a default. GetOrderCloseData
 * compares the sum that SetOrderCloseData saved with the current one, so it can only return true
 * after SetOrderCloseData has run for that order and key.
 */
using System;
using Newtonsoft.Json;
using Resto.Front.Api.Data.Device.Tasks;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.DrabeDex.Api.Models;
using Resto.Front.Api.DrabeDex.Api.Models.OrderDataWrappers;
using Resto.Front.Api.DrabeDex.Extension;

namespace Resto.Front.Api.DrabeDex.Services.ReferenceManager
{
    internal class ReferenceDataManager : IReferenceDataManager
    {
        private const string RefDataPref = "RefData_";
        private const string InvoiceRequestPref = "InvoiceRequest_";
        private const string OrderInvoicePref = "OrderInvoice_";
        private const string PrepaymentRefundedPref = "PrepaymentRefunded_";
        private const string PrepaymentSumPref = "PrepaymentSum_";


        private static string ReferenceKey(Guid orderId)
        {
            return $"{RefDataPref}{orderId}";
        }
        internal static string InvoiceRequestKey(Guid orderId)
        {
            return $"{InvoiceRequestPref}{orderId}";
        }

        /// <summary>
        /// A refund on a closed order gets its own "_r" key, so the sums saved for the sale and for
        /// its refund do not overwrite each other. For example, order X uses OrderInvoice_X, and a
        /// refund after closing uses OrderInvoice_X_r.
        /// </summary>
        private static string OrderInvoiceKey(IOrder order, ChequeTask chequeTask)
        {
            return $"{OrderInvoicePref}{order.Id}"
                   + (chequeTask.IsRefund && order.Status == OrderStatus.Closed ? "_r" : string.Empty);
        }

        private static string PrepaymentRefundedKey(Guid orderId)
        {
            return $"{PrepaymentRefundedPref}{orderId}";
        }

        private static string PrepaymentSumKey(Guid orderId)
        {
            return $"{PrepaymentSumPref}{orderId}";
        }

        public ReferenceData GetReferenceData(Guid orderId)
        {
            return GetCustomData<ReferenceData>(ReferenceKey(orderId));
        }

        public InvoicesRequest GetInvoicesRequestData(Guid orderId)
        {
            return GetCustomData<InvoicesRequest>(InvoiceRequestKey(orderId));
        }

        /// <summary>
        /// Returns null when no entry exists under the key; the raw text is logged at debug level
        /// before it is deserialized.
        /// </summary>
        private static T GetCustomData<T>(string key) where T : class
        {
            var jsonData = PluginContext.Operations.TryGetCustomData(key);
            PluginContext.Log.DebugInfo($"GetCustomData: {key} - {jsonData}");
            return jsonData != null ? JsonConvert.DeserializeObject<T>(jsonData) : null;
        }

        public void AddOrUpdateReferenceData(
            OrderWrapper order,
            ReferenceData referenceData,
            InvoiceResult invoiceResult,
            Guid prepaymentId,
            InvoicesRequest invoiceRequest = null)
        {
            // Overwrites the whole stored entry, so the caller must pass the last stored data to
            // keep earlier positions and prepayments.
            ReferenceData data = new ReferenceData(invoiceResult, referenceData, prepaymentId, invoiceRequest);
            PluginContext.Operations.AddOrUpdateCustomData(ReferenceKey(order.Id), JsonConvert.SerializeObject(data));
        }

        /// <summary>
        /// A cheque sum equal to the processed sum is taken as already included; otherwise it is
        /// added. For example, processed 100 and cheque 30 give 130, while processed 100 and cheque
        /// 100 give 100.
        /// </summary>
        private static decimal GetCurrentSum(IOrder order, ChequeTask chequeTask)
        {
            return chequeTask.ResultSum == order.ProcessedPaymentsSum
                ? order.ProcessedPaymentsSum
                : order.ProcessedPaymentsSum + chequeTask.ResultSum;
        }

        /// <summary>
        /// Returns true only when a sum was stored under this order's key and it is larger than the
        /// current sum; a missing order or a missing stored value gives false.
        /// </summary>
        public bool GetOrderCloseData(ChequeTask chequeTask)
        {
            var order = PluginContext.Operations.TryGetOrderById(chequeTask.OrderId);
            if (order == null)
            {
                return false;
            }

            if (!decimal.TryParse(PluginContext.Operations.TryGetCustomData(OrderInvoiceKey(order, chequeTask)),
                out var lastSum))
            {
                return false;
            }

            var currentSum = GetCurrentSum(order, chequeTask);
            return lastSum > currentSum;
        }

        /// <summary>
        /// Records the current sum under the same key that GetOrderCloseData reads later.
        /// </summary>
        public void SetOrderCloseData(ChequeTask chequeTask)
        {
            var order = PluginContext.Operations.TryGetOrderById(chequeTask.OrderId);
            if (order == null)
            {
                return;
            }

            var currentSum = GetCurrentSum(order, chequeTask);
            var orderInvoiceKey = OrderInvoiceKey(order, chequeTask);
            PluginContext.Log.Info($"SetOrderCloseData :: set currentSum :: {orderInvoiceKey} : {currentSum} ");
            PluginContext.Operations.AddOrUpdateCustomData(orderInvoiceKey, currentSum.ToString());
        }

        public void SetIsPrepayRefunded(Guid orderId, bool isRefunded = true)
        {
            PluginContext.Operations.AddOrUpdateCustomData(PrepaymentRefundedKey(orderId), isRefunded.ToString());
        }

        /// <summary>
        /// Missing or unparsable data counts as refunded, so this returns true until false has been
        /// stored with SetIsPrepayRefunded.
        /// </summary>
        public bool IsPrepaymentRefunded(Guid orderId)
        {
            return !bool.TryParse(PluginContext.Operations.TryGetCustomData(PrepaymentRefundedKey(orderId)),
                out var isRefunded) || isRefunded;
        }

        public decimal PrepaymentSum(Guid orderId)
        {
            var sumKey = PrepaymentSumKey(orderId);
            return !decimal.TryParse(PluginContext.Operations.TryGetCustomData(sumKey), out var sum)
                ? decimal.Zero
                : sum;
        }

        /// <summary>
        /// The new value is the stored sum (zero if none) plus the delta, so a negative delta
        /// lowers it. For example, stored 50 and delta -20 store 30.
        /// </summary>
        public void UpdatePrepaymentSum(Guid orderId, decimal paymentDelta)
        {
            var sumKey = PrepaymentSumKey(orderId);
            var sum = PrepaymentSum(orderId);
            PluginContext.Operations.AddOrUpdateCustomData(sumKey, (sum + paymentDelta).ToString()); 
        }
    }
}
