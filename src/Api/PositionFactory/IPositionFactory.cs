/*
 * Contract that builds Position models: one position from a single cheque sale or from a group of
 * sales, and a sequence of positions from past-order items or from a live order's root items.
 */
namespace Resto.Front.Api.DrabeDex.Api.PositionFactory
{
    using System.Collections.Generic;
    using Models;
    using Resto.Front.Api.Data.Device.Tasks;
    using Resto.Front.Api.Data.Orders;

    public interface IPositionFactory
    {
        Position GetPosition(ChequeSale chequeSale);

        Position GetPosition(IEnumerable<ChequeSale> chequeSales);

        IEnumerable<Position> FromItems(IEnumerable<PastOrderItem> items);

        IEnumerable<Position> FromItems(IEnumerable<IOrderRootItem> items);
    }
}
