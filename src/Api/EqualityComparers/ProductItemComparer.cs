namespace Resto.Front.Api.DrabeDex.Api.EqualityComparers
{
	using System.Collections.Generic;
	using System.Linq;
	using Resto.Front.Api.Data.Orders;

	/// <summary>
	/// Продукт блюда.
	/// </summary>
	internal class ProductItemComparer : IEqualityComparer<IOrderProductItem>
	{
		/// <summary>
		/// Проверка продукта строки заказа на равенство с другригим продуктом.
		/// </summary>
		/// <param name="x">Первый продукт.</param>
		/// <param name="y">Второй продукт.</param>
		/// <returns>Возвращает true, если продукты идентичны.</returns>
		public bool Equals(IOrderProductItem x, IOrderProductItem y)
		{
			if (x.Product.Id == y.Product.Id &&
				x.Price == y.Price)
			{
				// Two null lists are equal; a null and a non-null list differ in count.
				if (x.AssignedModifiers?.Count() == y.AssignedModifiers?.Count())
					return x.AssignedModifiers?
						.SequenceEqual(y.AssignedModifiers, new AssignedModifierComparer()) ?? true;
			}
			return false;
		}

		/// <summary>
		/// Получение хеш-кода продукта в заказе.
		/// </summary>
		/// <param name="obj">Продукт.</param>
		/// <returns>Возвращает хеш-код продукта в заказе.</returns>
		public int GetHashCode(IOrderProductItem obj)
		{
			return obj.GetHashCode();
		}
	}
}
