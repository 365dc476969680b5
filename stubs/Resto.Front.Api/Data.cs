// Stand-in for the POS host's plug-in API (Resto.Front.Api.Data): the data types that the DrabeDex
// plug-in uses, written from its calls only. The in-memory host behind them is in Stub/.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Linq;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Organization.Sections;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Data.Taxes;

namespace Resto.Front.Api.Data.Assortment
{
    public interface IProduct
    {
        Guid Id { get; }
        string Number { get; }
        string Name { get; }
        ITaxCategory TaxCategory { get; }
    }
}

namespace Resto.Front.Api.Data.Taxes
{
    public interface ITaxCategory
    {
        string Name { get; }
        decimal VatPercent { get; }
    }
}

namespace Resto.Front.Api.Data.Security
{
    public interface IUser
    {
        string Name { get; }
    }

    public interface ICredentials
    {
    }
}

namespace Resto.Front.Api.Data.Organization
{
    public interface ITerminalsGroup
    {
        IEnumerable<ITerminal> Terminals { get; }
    }

    public interface ITerminal
    {
        Guid DeviceId { get; }
        ITerminalsGroup TerminalGroup { get; }
    }

    public interface IHostTerminalSettings
    {
        CultureInfo Culture { get; }
        CultureInfo UICulture { get; }
    }

    public interface ICafeSession
    {
        DateTime OpenTime { get; }
    }
}

namespace Resto.Front.Api.Data.Organization.Sections
{
    public interface IRestaurantSection
    {
        IEnumerable<ITable> Tables { get; }
    }

    public interface ITable
    {
    }
}

namespace Resto.Front.Api.Data.Payments
{
    public interface IPaymentType
    {
        string Name { get; }
    }

    public interface IPaymentItemAdditionalData
    {
    }

    /// <summary>The payment screen that TryEditCurrentPaymentScreen edits.</summary>
    public interface IPaymentScreenContext
    {
        Guid OrderId { get; }
        IEnumerable<Orders.IPaymentItem> Payments { get; }
    }
}

namespace Resto.Front.Api.Data.Orders
{
    public enum OrderStatus
    {
        New,
        Bill,
        Closed,
        Deleted
    }

    public enum PaymentStatus
    {
        New,
        Pending,
        Processed,
        Refunded
    }

    public interface IOrder
    {
        Guid Id { get; }
        int Number { get; }
        OrderStatus Status { get; }
        IUser Waiter { get; }
        decimal ResultSum { get; }
        decimal ProcessedPaymentsSum { get; }
        IReadOnlyList<IOrderRootItem> Items { get; }
        IReadOnlyList<IPaymentItem> Payments { get; }
        IReadOnlyList<ITable> Tables { get; }
    }

    public interface IOrderRootItem
    {
    }

    public interface IOrderProductItem : IOrderRootItem
    {
        IProduct Product { get; }
        decimal Amount { get; }
        decimal Price { get; }
        decimal ResultSum { get; }
        decimal? TaxPercent { get; }
        IEnumerable<IOrderModifierItem> AssignedModifiers { get; }
    }

    public interface IOrderServiceItem : IOrderRootItem
    {
        IProduct Service { get; }
        decimal Price { get; }
        decimal Cost { get; }
        decimal ResultSum { get; }
        decimal? TaxPercent { get; }
    }

    public interface IOrderCompoundItem : IOrderRootItem
    {
        decimal Amount { get; }
        IOrderCompoundItemComponent PrimaryComponent { get; }
        IOrderCompoundItemComponent SecondaryComponent { get; }
        IEnumerable<IOrderModifierItem> CommonModifiers { get; }
    }

    public interface IOrderCompoundItemComponent
    {
        IProduct Product { get; }
        decimal Cost { get; }
        decimal ResultSum { get; }
        decimal? TaxPercent { get; }
        IEnumerable<IOrderModifierItem> Modifiers { get; }
    }

    public interface IOrderModifierItem
    {
        IProduct Product { get; }
        decimal Amount { get; }
        decimal Price { get; }
        decimal ResultSum { get; }
        decimal? TaxPercent { get; }
    }

    public interface IPaymentItem
    {
        decimal Sum { get; }
        PaymentStatus Status { get; }
        IPaymentType Type { get; }
        bool IsPrepay { get; }
        IPaymentItemAdditionalData AdditionalData { get; }
    }

    /// <summary>An order of a closed cafe session.</summary>
    public class PastOrder
    {
        public Guid OrderId { get; set; }
        public IUser Waiter { get; set; }
        public List<PastOrderItem> Items { get; set; } = new List<PastOrderItem>();
        public List<PastOrderPayment> Payments { get; set; } = new List<PastOrderPayment>();
    }

    public class PastOrderItem
    {
        public Guid Id { get; set; }
        public IProduct Product { get; set; }
        public decimal Amount { get; set; }
        public decimal SumWithDiscounts { get; set; }
        public decimal? VatRate { get; set; }
    }

    public class PastOrderPayment
    {
        public decimal Sum { get; set; }
        public IPaymentType PaymentType { get; set; }
        public bool IsPrepay { get; set; }
    }
}

namespace Resto.Front.Api.Data.Device
{
    public interface ICashRegisterInfo
    {
    }
}

namespace Resto.Front.Api.Data.Device.Results
{
    public class BeforeDoChequeActionResult
    {
    }

    public class PostResult
    {
    }
}

namespace Resto.Front.Api.Data.Device.Tasks
{
    public enum ChequeTransferType
    {
        Sale,
        Prepay,
        Prestorage
    }

    public class ChequeTask
    {
        public Guid OrderId { get; set; }
        public bool IsRefund { get; set; }
        public decimal ResultSum { get; set; }
        public List<ChequeSale> Sales { get; set; } = new List<ChequeSale>();
        public List<ChequePayment> CashPayments { get; set; } = new List<ChequePayment>();
        public List<ChequePayment> CardPayments { get; set; } = new List<ChequePayment>();
        public List<Guid> PrepaymentIds { get; set; } = new List<Guid>();
        public CustomerDetailsInfo CustomerDetailsInfo { get; set; }
    }

    public class ChequeSale
    {
        public Guid ProductId { get; set; }
        public string Name { get; set; }
        public decimal? Amount { get; set; }
        public decimal Price { get; set; }
        public decimal DiscountSum { get; set; }
        public decimal? Sum { get; set; }
        public ChequeTransferType TransferType { get; set; }
    }

    public class ChequePayment
    {
        public string Name { get; set; }
        public decimal Sum { get; set; }
    }

    public class CustomerDetailsInfo
    {
        public string Code { get; set; }
        public string AccountingReasonCode { get; set; }
    }

    public class CashRegisterChequeExtensions
    {
        /// <summary>Set when the cheque refunds an order of a closed cafe session.</summary>
        public Guid? PastOrderId { get; set; }
    }

    public class Ffd11CorrectionTask
    {
    }
}

namespace Resto.Front.Api.Data.Print
{
    public interface IPrinterRef
    {
        string Name { get; }
    }

    public class Document
    {
        public XElement Markup { get; set; }
    }
}

namespace Resto.Front.Api.Data.View
{
    public enum InputDialogTypes
    {
        Number,
        Integer
    }

    public interface IInputDialogResult
    {
    }

    public class NumberInputDialogResult : IInputDialogResult
    {
        public NumberInputDialogResult(int number)
        {
            Number = number;
        }

        public int Number { get; }
    }
}
