/*
 * Sends invoices to a remote invoice service over HTTP and keeps per-order reference data in line
 * with what the service returns. Building an instance runs a status check first, so a failed
 * request or an error status makes the constructor throw. A new invoice is built by the invoice
 * factory from the cheque task, a wrapped order and the order's reference data. It is then posted,
 * and the result is recorded through the reference data manager, with the serialized request saved
 * as the order's custom data. Copies resend a stored request aimed at the earlier document, and
 * prepayment reversals post a refund request, optionally forced to a given amount.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json;
using Resto.Front.Api.Data.Device.Tasks;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.DrabeDex.Api.Enums;
using Resto.Front.Api.DrabeDex.Api.Exceptions;
using Resto.Front.Api.DrabeDex.Api.Models;
using Resto.Front.Api.DrabeDex.Api.Models.OrderDataWrappers;
using Resto.Front.Api.DrabeDex.Api.PositionFactory;
using Resto.Front.Api.DrabeDex.Extension;
using Resto.Front.Api.DrabeDex.Resources;
using Resto.Front.Api.DrabeDex.Services.Cfg;
using Resto.Front.Api.DrabeDex.Services.Http;
using Resto.Front.Api.DrabeDex.Services.InvoiceFactory;
using Resto.Front.Api.DrabeDex.Services.ReferenceManager;
namespace Resto.Front.Api.DrabeDex.Api
{
	class T88InvoiceServiceApi : IT88InvoiceServiceApi
	{
		/// <summary>
		/// Gsc status codes starting with this prefix count as errors, and those starting with
		/// WarningCodePrefix as warnings; PinCodeRequiredCode also starts with the warning prefix,
		/// so it both raises a warning and triggers a pin submission.
		/// </summary>
		private const string ErrorCodePrefix = "2";
		private const string WarningCodePrefix = "1";
		private const string PinCodeRequiredCode = "1500";
		
		private const string ApiPath = "/api/v3/";
		private const string StatusPath = "/api/v3/status";
		private const string InvoicePath = "/api/v3/invoices";
		private const string AttentionPath = "/api/v3/attention";
		private const string PinPath = "/api/v3/pin";
		
		/// <summary>
		/// Payment type given to the single payment that the amount-override refund adds when the
		/// factory's request has no payments.
		/// </summary>
		internal static string DefaultPaymentType => "0";

		private readonly IHttpAPIClient _httpClient;
		private readonly IReferenceDataManager _referenceDataManager;
		private readonly IInvoiceFactory _invoiceFactory;
		private readonly IPositionFactory _positionFactory;
		private readonly SettingsService _settingsService;
	
		private readonly ILog Log = PluginContext.Log;
		
		public T88InvoiceServiceApi(IReferenceDataManager referenceDataManager,
			IInvoiceFactory invoiceFactory,
			IHttpAPIClient httpAPIClient,
			IPositionFactory positionFactory,
			SettingsService settingsService)
		{
			_httpClient = httpAPIClient;
			_referenceDataManager = referenceDataManager;
			_invoiceFactory = invoiceFactory;
			_positionFactory = positionFactory;
			_settingsService = settingsService;
			// Runs before the instance can be used; any failure, including a missing pin, surfaces
			// here as a DeviceException and aborts construction.
			CheckStatus();
		}
		public void CheckAttention()
		{
			// Any failure of the attention request, whatever its cause, is replaced by
			// T88AttentionException, and the original exception is not kept.
			try
			{
				_httpClient.SendRequest<object, object>(AttentionPath, HttpMethod.Post);
			}
			catch (Exception)
			{
				throw new T88AttentionException();
			}
		}

		private StatusResponse GetStatus()
		{
			return _httpClient.SendRequest<StatusResponse, object>(StatusPath, HttpMethod.Post);
		}

		public (InvoicesRequest request, InvoiceResult result) CreateInvoice(ChequeTask chequeTask, Guid? pastOrderId = null)
		{
			Log.DebugInfo($"ChequeTask: {chequeTask}\n PastOrderId: {pastOrderId}");
			var order = new OrderWrapper(_positionFactory, chequeTask.OrderId, pastOrderId);
			// When the current order has no reference data, the past order's data is used; a null
			// pastOrderId looks up Guid.Empty.
			var referenceData = _referenceDataManager.GetReferenceData(chequeTask.OrderId) ??
								_referenceDataManager.GetReferenceData(pastOrderId.GetValueOrDefault());

			var invoiceRequest = _invoiceFactory.CreateInvoiceRequest(chequeTask, order, referenceData);
			Log.DebugInfo($"InvoiceRequest: {invoiceRequest}");
			var result = _httpClient.SendRequest<InvoiceResult, InvoicesRequest>(InvoicePath, HttpMethod.Post, invoiceRequest, order.Id.ToString());
			Log.DebugInfo($"InvoiceResult: {result}");

			// An advance invoice with a Normal transaction type starts a new prepayment: the
			// refunded flag is cleared and the stored sum becomes the total of the request's
			// payments, e.g. payments of 30 and 70 record 100.
			if (invoiceRequest.InvoiceType == DocumentType.Advance && invoiceRequest.TransactionType == TransactionType.Normal)
			{
				_referenceDataManager.SetIsPrepayRefunded(order.Id, false);
				_referenceDataManager.UpdatePrepaymentSum(order.Id,
					invoiceRequest.Payments
						.Sum(p => p.Amount));
			}

			// Refunds leave the reference data as it was; other invoices store the result with the
			// task's first prepayment id, or its default value when the task lists none.
			if (!chequeTask.IsRefund)
			{
				_referenceDataManager.AddOrUpdateReferenceData(
					order,
					referenceData,
					result,
					chequeTask.PrepaymentIds.FirstOrDefault(),
					invoiceRequest);
			}
			// Runs for refunds too, so the last sent request is saved under the order's key,
			// replacing any earlier one.
			PluginContext.Operations.AddOrUpdateCustomData(ReferenceDataManager.InvoiceRequestKey(order.Id),
				JsonConvert.SerializeObject(invoiceRequest));
			return (invoiceRequest, result);
		}

		public InvoiceResult CopyInvoice(IOrder order)
		{
			Log.DebugInfo($"Order: {order}");
			// Expects a stored request and reference data for the order; the request is pointed at
			// the referenced document's date and number and re-sent as a Copy.
			var invoiceRequest = _referenceDataManager.GetInvoicesRequestData(order.Id);
			var referenceData = _referenceDataManager.GetReferenceData(order.Id);
			Log.DebugInfo($"ReferenceData: {referenceData}");
			invoiceRequest.ReferentDocumentDT = referenceData.ReferenceDate;
			invoiceRequest.ReferentDocumentNumber = referenceData.ReferenceDocumentNumber;
			invoiceRequest.InvoiceType = DocumentType.Copy;
			return _httpClient.SendRequest<InvoiceResult, InvoicesRequest>(InvoicePath, HttpMethod.Post, invoiceRequest, order.Id.ToString());
		}

		public InvoiceResult StornAdvancedPayment(ChequeTask chequeTask, OrderWrapper order)
		{
			var referenceData = _referenceDataManager.GetReferenceData(order.Id);
			// The factory reports through isPartialRefund whether only part of the prepayment is
			// being reversed.
			var request = _invoiceFactory.CreateAdvancePaymentRefund(chequeTask, order, out bool isPartialRefund, referenceData);
			var result = _httpClient.SendRequest<InvoiceResult, InvoicesRequest>(
				InvoicePath,
				HttpMethod.Post,
				request);
			// The prepayment counts as refunded only when the whole of it was reversed.
			_referenceDataManager.SetIsPrepayRefunded(order.Id, !isPartialRefund);
			// The reference data is refreshed from this result with the first prepayment id, as
			// CreateInvoice does for a new invoice.
			_referenceDataManager.AddOrUpdateReferenceData(
				order,
				referenceData,
				result,
				chequeTask.PrepaymentIds.FirstOrDefault());
			return result;
		}
		
		/// <summary>
		/// Forces the refund to the given sum: the prepayment position, a single payment and the
		/// total are all set to it, e.g. sum 40 over payments of 25 and 75 leaves one payment of
		/// 40. Unlike the other overload, it leaves the refunded flag and the reference data
		/// unchanged.
		/// </summary>
		public InvoiceResult StornAdvancedPayment(ChequeTask chequeTask, OrderWrapper order, decimal sum)
		{
			var referenceData = _referenceDataManager.GetReferenceData(order.Id);
			var request = _invoiceFactory.CreateAdvancePaymentRefund(chequeTask, order, out _, referenceData);
			// The prepayment position is found by its localized name; when none matches, the
			// factory's positions are sent as they are.
			var position = request.Positions.FirstOrDefault(p => p.Name == Language.Prepayment);
			if (position != null)
			{
				position.UnitPrice = sum.ToMoneyString();
				position.TotalAmount = sum;
				request.Positions = new List<Position> {position};
			}

			// Covers both a null and an empty payment list, so the next step always has a payment
			// to rewrite.
			if (request.Payments?.Count is null or 0)
			{
				request.Payments = new List<Payment>()
				{
					new ()
					{
						Amount = sum,
						PaymentType = DefaultPaymentType
					}
				};
			}
			
			var payment = request.Payments.FirstOrDefault();
			if (payment != null)
			{
				payment.Amount = sum;
				request.Payments = new List<Payment> { payment };
			}

			request.TotalAmount = sum;
			
			var result = _httpClient.SendRequest<InvoiceResult, InvoicesRequest>(
				InvoicePath,
				HttpMethod.Post,
				request);
			
			return result;
		}

		private string SendPin()
		{
			// With a configured pin, this posts it and returns the response text; without one, the
			// ArgumentException is caught by CheckStatus and turned into a DeviceException.
			if (_settingsService.PinCode != null) return (_httpClient.SendRequest
				(
					PinPath,
					HttpMethod.Post,
					_settingsService.PinCode));
			throw new ArgumentException("Default pin not set");
		}

		private StatusResponse CheckStatus()
		{
			try
			{
				var status = GetStatus();
				Log.DebugInfo(JsonConvert.SerializeObject(status, Formatting.Indented));
				Log.DebugInfo($"Status codes:\n"+
						$"Gsc: {string.Join(", ", status?.Gsc)}\n" +
						$"Mssc: {string.Join(", ", status?.Mssc)}");
				
				// Any Mssc code, or any Gsc code with the error prefix, fails the check; the
				// T88StatusException is caught below and rethrown as a DeviceException.
				if (status.Mssc.Any() || status.Gsc.Any(c => c.StartsWith(ErrorCodePrefix)))
					throw new T88StatusException(status.Mssc, status.Gsc);
				if (status.Gsc.Any(c => c.StartsWith(WarningCodePrefix))) {
					PluginContext.Operations.AddWarningMessage($"FR88 warning codes: {string.Join(", ", status.Gsc.Where(c => c.StartsWith(WarningCodePrefix)))}",
						this.GetType().Name, TimeSpan.FromSeconds(30));
				}
				if (status.Gsc.Contains(PinCodeRequiredCode))
				{
					SendPin();
				}

				return status;
			}
			catch (Exception ex)
			{
				Log.DebugError("Status check failed", ex);
				// Shows a 30-second error message, then rethrows as a DeviceException that carries
				// only the original exception's message.
				PluginContext.Operations.AddErrorMessage("Status check failed. Check internet connection and FR88 settings and restart plugin", 
					this.GetType().Name, TimeSpan.FromSeconds(30));
				throw new Resto.Front.Api.Exceptions.DeviceException("Status check failed", ex.Message);
			}
		}
	}
}
