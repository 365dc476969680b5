namespace Resto.Front.Api.DrabeDex.Api.EqualityComparers
{
	using System.Collections.Generic;
	using Resto.Front.Api.Data.Orders;

	/// <summary>
	/// Модификатор продукта блюда и модификатор модификатора.
	/// </summary>
	internal class AssignedModifierComparer : IEqualityComparer<IOrderModifierItem>
	{
		/// <summary>
		/// Проверка модификатора на равенство с другригим модификатором.
		/// </summary>
		/// <param name="x">Первый модификатор.</param>
		/// <param name="y">Второй модификатор.</param>
		/// <returns>Возвращает true, если продукты идентичны.</returns>
		public bool Equals(IOrderModifierItem x, IOrderModifierItem y)
		{
			// Two modifiers count as equal when product and price match; amount is not compared.
			return x.Product.Id == y.Product.Id &&
				x.Price == y.Price;
		}

		/// <summary>
		/// Получение хеш-кода модификатора в заказе.
		/// </summary>
		/// <param name="obj">Модификатор.</param>
		/// <returns>Возвращает хеш-код модификатора в заказе.</returns>
		public int GetHashCode(IOrderModifierItem obj)
		{
			// The hash comes from the object itself, not from product and price, so equal
			// modifiers can hash apart; hash-based LINQ such as Distinct may keep both.
			return obj.GetHashCode();
		}
	}
}
