/*
 * Declares invoice operations that return an InvoiceResult: creating an invoice from a cheque task
 * (also returning its InvoicesRequest), copying one for an order, and StornAdvancedPayment for a
 * wrapped order.
 */
using System;
using Resto.Front.Api.Data.Device.Tasks;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.DrabeDex.Api.Models;
using Resto.Front.Api.DrabeDex.Api.Models.OrderDataWrappers;

namespace Resto.Front.Api.DrabeDex.Api
{
	internal interface IT88InvoiceServiceApi
	{
		void CheckAttention();

		(InvoicesRequest request, InvoiceResult result) CreateInvoice(ChequeTask chequeTask, Guid? pastOrderId = null);

		/// <summary>
		/// Unlike the other operations, this takes only the order and no cheque task.
		/// </summary>
		InvoiceResult CopyInvoice(IOrder order);

		InvoiceResult StornAdvancedPayment(ChequeTask chequeTask, OrderWrapper order);

		/// <summary>
		/// This overload takes an explicit sum, which the two-argument form does not.
		/// </summary>
		InvoiceResult StornAdvancedPayment(ChequeTask chequeTask, OrderWrapper order, decimal sum);
	}
}
