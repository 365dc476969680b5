// Stand-in for the POS host: the in-memory data that the plain host (Host.cs) serves to the plug-in.
// Items refer to products, payment types and tables by number or name; the host resolves them.
using System;
using System.Collections.Generic;
using System.Linq;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization.Sections;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Data.Taxes;

namespace Resto.Front.Api.Stub
{
    public class HostData
    {
        public List<TaxCategory> TaxCategories { get; set; } = new List<TaxCategory>();
        public List<Product> Products { get; set; } = new List<Product>();
        public List<PaymentType> PaymentTypes { get; set; } = new List<PaymentType>();
        public List<Section> Sections { get; set; } = new List<Section>();
        public string ReceiptPrinter { get; set; }

        /// <summary>Hours since the cafe session was opened; null while it is closed.</summary>
        public double? CafeSessionOpenedHoursAgo { get; set; }

        public string Culture { get; set; } = "en-US";
        public string UiCulture { get; set; } = "en-US";
        public List<Order> Orders { get; set; } = new List<Order>();

        /// <summary>Orders of closed cafe sessions: found by GetPastOrder only.</summary>
        public List<Order> PastOrders { get; set; } = new List<Order>();
    }

    public class TaxCategory : ITaxCategory
    {
        public string Name { get; set; }
        public decimal VatPercent { get; set; }
    }

    public class Product : IProduct
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public string Number { get; set; }
        public string Name { get; set; }
        public string TaxCategory { get; set; }

        ITaxCategory IProduct.TaxCategory => Host.Current.Data.TaxCategories.FirstOrDefault(t => t.Name == TaxCategory);
    }

    public class PaymentType : IPaymentType
    {
        public string Name { get; set; }
    }

    public class Table : ITable
    {
        public int Number { get; set; }
    }

    public class Section : IRestaurantSection
    {
        public string Name { get; set; }
        public string BillPrinter { get; set; }
        public List<Table> Tables { get; set; } = new List<Table>();

        IEnumerable<ITable> IRestaurantSection.Tables => Tables;
    }

    internal class User : IUser
    {
        public string Name { get; set; }
    }

    /// <summary>One priced line of an order: a product, modifier, service or compound half.</summary>
    internal struct Line
    {
        public string Product;
        public decimal Amount;
        public decimal Sum;
        public decimal? TaxPercent;
    }

    public class Order : IOrder
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public int Number { get; set; }
        public int Table { get; set; }
        public string Waiter { get; set; }
        public OrderStatus Status { get; set; }
        public List<ProductItem> Products { get; set; } = new List<ProductItem>();
        public List<ServiceItem> Services { get; set; } = new List<ServiceItem>();
        public List<CompoundItem> Compounds { get; set; } = new List<CompoundItem>();
        public List<PaymentItem> Payments { get; set; } = new List<PaymentItem>();

        internal IEnumerable<Line> Lines => Products.SelectMany(p => p.Lines)
            .Concat(Services.Select(s => new Line { Product = s.Service, Amount = 1, Sum = s.ResultSum, TaxPercent = s.TaxPercent }))
            .Concat(Compounds.SelectMany(c => c.Lines));

        public decimal ResultSum => Lines.Sum(l => l.Sum);
        public decimal ProcessedPaymentsSum => Payments.Where(p => p.Status == PaymentStatus.Processed).Sum(p => p.Sum);

        IUser IOrder.Waiter => Waiter == null ? null : new User { Name = Waiter };
        IReadOnlyList<IOrderRootItem> IOrder.Items => Products.Cast<IOrderRootItem>().Concat(Services).Concat(Compounds).ToList();
        IReadOnlyList<IPaymentItem> IOrder.Payments => Payments;
        IReadOnlyList<ITable> IOrder.Tables => Host.Current.Data.Sections.SelectMany(s => s.Tables).Where(t => t.Number == Table).Take(1).ToList();
    }

    public class ModifierItem : IOrderModifierItem
    {
        public string Product { get; set; }
        public decimal Amount { get; set; }
        public decimal Price { get; set; }
        public decimal ResultSum { get; set; }
        public decimal? TaxPercent { get; set; }

        internal Line Line => new Line { Product = Product, Amount = Amount, Sum = ResultSum, TaxPercent = TaxPercent };
        IProduct IOrderModifierItem.Product => Host.Current.Product(Product);
    }

    public class ProductItem : IOrderProductItem
    {
        public string Product { get; set; }
        public decimal Amount { get; set; }
        public decimal Price { get; set; }
        public decimal ResultSum { get; set; }
        public decimal? TaxPercent { get; set; }
        public List<ModifierItem> Modifiers { get; set; } = new List<ModifierItem>();

        internal IEnumerable<Line> Lines => new[] { new Line { Product = Product, Amount = Amount, Sum = ResultSum, TaxPercent = TaxPercent } }
            .Concat(Modifiers.Select(m => m.Line));

        IProduct IOrderProductItem.Product => Host.Current.Product(Product);
        IEnumerable<IOrderModifierItem> IOrderProductItem.AssignedModifiers => Modifiers;
    }

    public class ServiceItem : IOrderServiceItem
    {
        public string Service { get; set; }
        public decimal Price { get; set; }
        public decimal Cost { get; set; }
        public decimal ResultSum { get; set; }
        public decimal? TaxPercent { get; set; }

        IProduct IOrderServiceItem.Service => Host.Current.Product(Service);
    }

    public class CompoundComponent : IOrderCompoundItemComponent
    {
        public string Product { get; set; }
        public decimal Cost { get; set; }
        public decimal ResultSum { get; set; }
        public decimal? TaxPercent { get; set; }
        public List<ModifierItem> Modifiers { get; set; } = new List<ModifierItem>();

        IProduct IOrderCompoundItemComponent.Product => Host.Current.Product(Product);
        IEnumerable<IOrderModifierItem> IOrderCompoundItemComponent.Modifiers => Modifiers;
    }

    public class CompoundItem : IOrderCompoundItem
    {
        public decimal Amount { get; set; }
        public CompoundComponent Primary { get; set; }
        public CompoundComponent Secondary { get; set; }
        public List<ModifierItem> CommonModifiers { get; set; } = new List<ModifierItem>();

        internal IEnumerable<Line> Lines => new[] { Primary, Secondary }.Where(c => c != null)
            .SelectMany(c => c.Modifiers.Select(m => m.Line)
                .Prepend(new Line { Product = c.Product, Amount = Amount, Sum = c.ResultSum, TaxPercent = c.TaxPercent }))
            .Concat(CommonModifiers.Select(m => m.Line));

        IOrderCompoundItemComponent IOrderCompoundItem.PrimaryComponent => Primary;
        IOrderCompoundItemComponent IOrderCompoundItem.SecondaryComponent => Secondary;
        IEnumerable<IOrderModifierItem> IOrderCompoundItem.CommonModifiers => CommonModifiers;
    }

    public class PaymentItem : IPaymentItem
    {
        public string Type { get; set; }
        public decimal Sum { get; set; }
        public PaymentStatus Status { get; set; }
        public bool IsPrepay { get; set; }

        IPaymentType IPaymentItem.Type => Host.Current.PaymentType(Type);
        IPaymentItemAdditionalData IPaymentItem.AdditionalData => null;
    }
}
