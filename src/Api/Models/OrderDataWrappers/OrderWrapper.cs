/*
 * Presents a live order or a past order behind one read-only view. Each member reads the live
 * IOrder first and falls back to the PastOrder when it is absent. Payments from either source are
 * copied into PaymentWrapper values, and positions are built by the injected position factory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization.Sections;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.DrabeDex.Api.PositionFactory;
using Resto.Front.Api.DrabeDex.Services.Cfg;

namespace Resto.Front.Api.DrabeDex.Api.Models.OrderDataWrappers
{
	public class OrderWrapper
	{
		private IEnumerable<Position> items;

		private readonly IPositionFactory _positionFactory;

		public OrderWrapper(IPositionFactory positionFactory, IOrder order, PastOrder pastOrder = null)
		{
			Order = order;
			PastOrder = pastOrder;
			_positionFactory = positionFactory;
		}

		/// <summary>
		/// The past order is fetched only when no live order exists for orderId and a past-order id
		/// is supplied; otherwise PastOrder stays null.
		/// </summary>
		public OrderWrapper(IPositionFactory positionFactory, Guid orderId, Guid? pastOrderId = null)
		{
			Order = PluginContext.Operations.TryGetOrderById(orderId);
			_positionFactory = positionFactory;
			if (Order == null && pastOrderId.HasValue) PastOrder = PluginContext.Operations.GetPastOrder(pastOrderId.Value);
		}

		private IOrder Order { get; set; }
		private PastOrder PastOrder { get; set; }
		/// <summary>
		/// With no live order, these members read PastOrder directly, so at least one of the two
		/// must be set.
		/// </summary>
		public Guid Id => Order?.Id ?? PastOrder.OrderId;

		public IUser Waiter => Order?.Waiter ?? PastOrder?.Waiter;

		public decimal ResultSum => Order?.ResultSum ?? PastOrder.Items.Sum(i => i.SumWithDiscounts);

		/// <summary>
		/// Built once and cached in items; the past-order items are used when the factory returns
		/// null for the live items.
		/// </summary>
		public IEnumerable<Position> Items => items ?? (items = _positionFactory.FromItems(Order?.Items) 
			?? _positionFactory.FromItems(PastOrder.Items));

		public IEnumerable<PaymentWrapper> Payments => Order?.Payments?.Select(p => new PaymentWrapper(p))
			?? PastOrder.Payments.Select(p => new PaymentWrapper(p));

		public IReadOnlyList<ITable> Tables => Order?.Tables;

		/// <summary>
		/// SingleOrDefault throws if more than one section contains the first table.
		/// </summary>
		public IRestaurantSection GetFirstSectionOrDefault()
			=> PluginContext.Operations.GetTerminalsGroupRestaurantSections(RestaurantData.CurrentGroup)
				.SingleOrDefault(s => s.Tables.Contains(Tables?.FirstOrDefault()));
	}

	public class PaymentWrapper
	{
		internal PaymentWrapper(IPaymentItem paymentItem)
		{
			Sum = paymentItem.Sum;
			Status = paymentItem.Status;
			Type = paymentItem.Type;
			IsPrepay = paymentItem.IsPrepay;
		}

		internal PaymentWrapper(PastOrderPayment paymentItem)
		{
			Sum = paymentItem.Sum;
			// Every past-order payment is reported as Processed.
			Status = PaymentStatus.Processed;
			Type = paymentItem.PaymentType;
			IsPrepay = paymentItem.IsPrepay;
		}

		public decimal Sum { get; private set; }

		public PaymentStatus Status { get; private set; }

		public IPaymentType Type { get; private set; }

		public bool IsPrepay { get; private set; }
	}
}
