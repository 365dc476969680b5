/*
 * Turns cheque sales, past-order items and live order items into Position records carrying name,
 * product number, quantity, unit price, total and VAT labels from IVatManager. Live orders flow
 * through FromItems: items are grouped by kind (product, service, compound), and the kind's
 * comparer finds equal items within each kind. FromIOrderRootItem expands each cluster into item,
 * component and modifier positions, and CombineItems merges those by Gtin. Zero-sum items are
 * dropped along the way. Cheque sales map one to one, or collapse into a single prepayment
 * position.
 */
namespace Resto.Front.Api.DrabeDex.Api.PositionFactory
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Models;
    using Resto.Front.Api.Data.Assortment;
    using Resto.Front.Api.Data.Device.Tasks;
    using Resto.Front.Api.Data.Orders;
    using Resto.Front.Api.DrabeDex.Extension;
    using Resto.Front.Api.DrabeDex.Services.VatManager;

    using EqualityComparers;

    using Resources;


    internal class PositionFactory : IPositionFactory
    {
        /// <summary>
        /// Supplies VAT labels; each single-item overload asks it for exactly one label.
        /// </summary>
        private readonly IVatManager _vatManager;

        public PositionFactory(IVatManager vatManager)
        {
            _vatManager = vatManager;
        }

        public Position GetPosition(ChequeSale chequeSale)
        {
            // The lookup may yield no product, leaving Gtin null and passing null to the VAT
            // manager; quantity and total fall back to 0 when null.
            var product = PluginContext.Operations.TryGetProductById(chequeSale.ProductId);
            
            var position = new Position
            {
                Gtin = product?.Number,
                Name = chequeSale.Name,
                Quantity = chequeSale.Amount ?? 0,
                Labels = new List<String>
                {
                    _vatManager.GetVatLabel(product, null)
                },
                UnitPrice = (chequeSale.Price - (chequeSale.DiscountSum / chequeSale.Amount)).GetValueOrDefault().ToMoneyString(),
                TotalAmount = chequeSale.Sum ?? 0
            };

            return position;
        }

        /// <summary>
        /// Collapses several cheque sales into one prepayment line of quantity 1, with unit price
        /// and total equal to the summed sales and null sums counted as zero: sales of 30 and 20
        /// give one line priced 50. The sequence is enumerated twice, once for the sum and once for
        /// labels.
        /// </summary>
        public Position GetPosition(IEnumerable<ChequeSale> chequeSales)
        {
            decimal totalAmount = chequeSales.Sum(c => c.Sum ?? decimal.Zero);

            var position = new Position
            {
                Gtin = null,
                Labels = new List<String>(),
                Name = Language.Prepayment,
                Quantity = Decimal.One,
                UnitPrice = totalAmount.ToMoneyString(),
                TotalAmount = totalAmount        
            };

            // One VAT label per sale, taken from its product; duplicates are kept, unlike in
            // CombineItems, which makes labels distinct.
            var labels = chequeSales.Select(cs =>
            {
                var product = PluginContext.Operations.TryGetProductById(cs.ProductId);
                
                return _vatManager.GetVatLabel(product, null);
            });

            position.Labels.AddRange(labels);

            return position;
        }

        /// <summary>
        /// Services count as quantity 1, priced by Price with Cost as the total, so no division is
        /// needed.
        /// </summary>
        private Position GetPosition(IOrderServiceItem item)
        {
            var position = new Position
            {
                Gtin = item.Service.Number,
                Name = item.Service.Name,
                Quantity = Decimal.One,
                Labels = new List<String>
                {
                    _vatManager.GetVatLabel(item.Service, item.TaxPercent)
                },
                UnitPrice = item.Price.ToMoneyString(),
                TotalAmount = item.Cost
            };

            return position;
        }

        /// <summary>
        /// The unit price comes from the discounted result sum, not a list price: ResultSum 15 over
        /// Amount 3 gives 5.
        /// </summary>
        private Position GetPosition(IOrderProductItem item)
        {
            var position = new Position
            {
                Gtin = item.Product.Number,
                Name = item.Product.Name,
                Quantity = item.Amount,
                Labels = new List<String>
                {
                    _vatManager.GetVatLabel(item.Product, item.TaxPercent)
                },
                UnitPrice = (item.ResultSum / item.Amount).ToMoneyString(),
                TotalAmount = item.ResultSum
            };

            return position;
        }

        /// <summary>
        /// Past-order items use the discounted sum and their recorded VAT rate, priced per unit as
        /// SumWithDiscounts divided by Amount.
        /// </summary>
        public Position GetPosition(PastOrderItem item)
        {
            var position = new Position
            {
                Gtin = item.Product.Number,
                Name = item.Product.Name,
                Quantity = item.Amount,
                Labels = new List<String>
                {
                    _vatManager.GetVatLabel(item.Product, item.VatRate)
                },
                UnitPrice = (item.SumWithDiscounts / item.Amount).ToMoneyString(),
                TotalAmount = item.SumWithDiscounts
            };

            return position;
        }

        /// <summary>
        /// Modifiers are priced like product items, as ResultSum per unit.
        /// </summary>
        private Position GetPosition(IOrderModifierItem item)
        {
            var position = new Position
            {
                Gtin = item.Product.Number,
                Name = item.Product.Name,
                Quantity = item.Amount,
                Labels = new List<String>
                {
                    _vatManager.GetVatLabel(item.Product, item.TaxPercent)
                },
                UnitPrice = (item.ResultSum / item.Amount).ToMoneyString(),
                TotalAmount = item.ResultSum
            };

            return position;
        }

        /// <summary>
        /// Quantity comes from the enclosing compound item, not the component, so the unit price is
        /// the component's result sum over that amount: ResultSum 12 with amount 2 gives 6.
        /// </summary>
        private Position GetPosition(IOrderCompoundItemComponent item, decimal amount)
        {
            var position = new Position
            {
                Gtin = item.Product?.Number,
                Name = item.Product.Name,
                Quantity = amount,
                Labels = new List<String>
                {
                    _vatManager.GetVatLabel(item.Product, item.TaxPercent)
                },
                UnitPrice = (item.ResultSum / amount).ToMoneyString(),
                TotalAmount = item.ResultSum
            };

            return position;
        }

        /// <summary>
        /// A product with a zero result sum yields nothing, not even its modifiers; otherwise the
        /// product line comes first, followed by modifiers with a positive sum.
        /// </summary>
        private IEnumerable<Position> FromProductItem(IOrderProductItem item)
        {
            if (item.ResultSum == decimal.Zero) return Array.Empty<Position>();

            var positions = new List<Position>
            {
                GetPosition(item)
            };
            positions.AddRange(FromModifiers(item.AssignedModifiers));

            return positions;
        }

        /// <summary>
        /// Same zero-sum rule as for products; no modifiers are read for services.
        /// </summary>
        private IEnumerable<Position> FromServiceItem(IOrderServiceItem serviceItem)
        {
            return serviceItem.ResultSum == decimal.Zero
                ? Array.Empty<Position>()
                : new[] { GetPosition(serviceItem) };
        }

        /// <summary>
        /// Order is primary component lines, then secondary, then common modifiers; common
        /// modifiers are kept even when both components are zero-sum or null.
        /// </summary>
        private IEnumerable<Position> FromCompoundItem(IOrderCompoundItem compoundItem)
        {
            var positions = FromCompoundItemComponent(compoundItem.PrimaryComponent, compoundItem.Amount);
            positions.AddRange(FromCompoundItemComponent(compoundItem.SecondaryComponent, compoundItem.Amount));
            positions.AddRange(FromModifiers(compoundItem.CommonModifiers));

            return positions;
        }

        /// <summary>
        /// A null or zero-sum component contributes an empty list, so the caller can AddRange
        /// without checks.
        /// </summary>
        private List<Position> FromCompoundItemComponent(IOrderCompoundItemComponent component, decimal amount)
        {
            if (component == null || component.ResultSum == decimal.Zero)
            {
                return new List<Position>();
            }

            var positions = new List<Position>
            {
                GetPosition(component, amount)
            };
            positions.AddRange(FromModifiers(component.Modifiers));

            return positions;
        }

        /// <summary>
        /// Only modifiers with a strictly positive sum become positions, so negative ones are
        /// dropped too, unlike the equals-zero test on items. Evaluation is deferred until the
        /// caller's AddRange enumerates it.
        /// </summary>
        private IEnumerable<Position> FromModifiers(IEnumerable<IOrderModifierItem> modifierItems)
        {
            return modifierItems
                .Where(m => m.ResultSum > decimal.Zero)
                .Select(GetPosition);
        }

        /// <summary>
        /// Dispatches on the runtime kind of a root item; any other kind throws
        /// NotSupportedException.
        /// </summary>
        public IEnumerable<Position> FromIOrderRootItem(IOrderRootItem item)
        {
            switch (item)
            {
                case IOrderProductItem productItem:
                    return FromProductItem(productItem);
                case IOrderServiceItem serviceItem:
                    return FromServiceItem(serviceItem);
                case IOrderCompoundItem compoundItem:
                    return FromCompoundItem(compoundItem);
                default:
                    throw new NotSupportedException($"{item.GetType().Name} not supported.");
            }
        }

        /// <summary>
        /// Past-order items give one position each, in Id order, with no merging.
        /// </summary>
        public IEnumerable<Position> FromItems(IEnumerable<PastOrderItem> items)
        {
            return items
                .OrderBy(i => i.Id)
                .Select(GetPosition);
        }

        public IEnumerable<Position> FromItems(IEnumerable<IOrderRootItem> items)
        {
            // Null input gives null rather than an empty sequence.
            if (items == null) return null;

            // GroupBy is deferred, so an unsupported item kind throws when the foreach below first
            // enumerates the groups, not here. Groups come out in the order each kind first
            // appears.
            var groupedItems = items.GroupBy(i =>
            {
                switch (i)
                {
                    case IOrderProductItem _:
                        return typeof(IOrderProductItem);
                    case IOrderServiceItem _:
                        return typeof(IOrderServiceItem);
                    case IOrderCompoundItem _:
                        return typeof(IOrderCompoundItem);
                    default:
                        throw new NotSupportedException($"{i.GetType().Name} not supported.");
                }
            });

            // Each comparer decides which items of its kind count as the same and are merged into
            // one set of positions.
            var productComparer = new ProductItemComparer();
            var serviceComparer = new ServiceItemComparer();
            var compoundComparer = new CompoundItemComparer();

            var positions = new List<Position>();
            foreach (var groupedItem in groupedItems)
            {
                var item = new List<Position>();
                // No default is needed: the grouping key has already thrown for any other kind,
                // and item would stay empty.
                switch (groupedItem.Key)
                {
                    case Type productItemType when productItemType == typeof(IOrderProductItem):
                        item = FromItems(groupedItem, productComparer).ToList();
                        break;
                    case Type serviceItemType when serviceItemType == typeof(IOrderServiceItem):
                        item = FromItems(groupedItem, serviceComparer).ToList();
                        break;
                    case Type compoundItemType when compoundItemType == typeof(IOrderCompoundItem):
                        item = FromItems(groupedItem, compoundComparer).ToList();
                        break;
                }

                positions.AddRange(item);
            }

            return positions;
        }

        /// <summary>
        /// Expands every item into positions and merges those sharing a Gtin, null included:
        /// quantities and totals are summed, labels made distinct, and the name and unit price
        /// taken from the first. Two equal products of quantity 2 and total 10 become one line of
        /// quantity 4 and total 20; their modifiers merge separately by their own Gtin. The unit
        /// price is not recomputed from the merged totals.
        /// </summary>
        private IEnumerable<Position> CombineItems(IEnumerable<IOrderRootItem> items)
        {
            var positions = new List<Position>();

            positions.AddRange(items.SelectMany(FromIOrderRootItem)
                .GroupBy(p => p.Gtin)
                .Select(p => new Position
                {
                    Gtin = p.Key,
                    Labels = new List<string>(p.SelectMany(i => i.Labels).Distinct()),
                    Name = p.FirstOrDefault().Name,
                    Quantity = p.Sum(i => i.Quantity),
                    TotalAmount = p.Sum(i => i.TotalAmount),
                    UnitPrice = p.FirstOrDefault().UnitPrice
                }));

            return positions;
        }

        /// <summary>
        /// Repeatedly takes the first remaining item, gathers every later item the comparer deems
        /// equal, merges that cluster through CombineItems and removes it, until none remain. For
        /// A, B, A2 where A equals A2, the first pass merges A and A2 and the second emits B alone.
        /// Cost grows with the square of the item count.
        /// </summary>
        private IEnumerable<Position> FromItems<T>(IEnumerable<IOrderRootItem> items, IEqualityComparer<T> equalityComparer) where T : IOrderRootItem
        {
            var positions = new List<Position>();
            var itemsLeft = new List<T>();
            // The cast succeeds because the caller passes only the group whose key matches T.
            itemsLeft.AddRange(items.Cast<T>());

            while (itemsLeft.Count() > 0)
            {
                var item = itemsLeft.FirstOrDefault();
                itemsLeft.Remove(item);
                var itemsToCombine = new List<IOrderRootItem>() { item };
                foreach (var leftItem in itemsLeft)
                {
                    if (equalityComparer.Equals(item, leftItem))
                    {
                        itemsToCombine.Add(leftItem);
                    }
                }

                positions.AddRange(CombineItems(itemsToCombine));
                // Removal uses default equality on the gathered instances, not the comparer, so
                // only the exact items just merged leave the list.
                itemsLeft.RemoveAll(i => itemsToCombine.Contains(i));
            }

            return positions;
        }
    }
}
