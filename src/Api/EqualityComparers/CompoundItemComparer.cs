namespace Resto.Front.Api.DrabeDex.Api.EqualityComparers
{
	using System.Collections.Generic;
	using System.Linq;
	using Resto.Front.Api.Data.Orders;

	/// <summary>
	/// Идентификация одинаковых позиций в сложном блюде.
	/// </summary>
	internal class CompoundItemComparer : IEqualityComparer<IOrderCompoundItem>
	{
		/// <summary>
		/// Проверка сложного блюда на равенство с другригим сложным блюдом.
		/// </summary>
		/// <param name="x">Первое сложное блюдо.</param>
		/// <param name="y">Второе сложное блюдо.</param>
		/// <returns>Возвращает true, если продукты идентичны.</returns>
		public bool Equals(IOrderCompoundItem x, IOrderCompoundItem y)
		{
			// Both components and the shared modifiers must all match for two compound dishes to
			// be equal.
			return EqualComponent(x.PrimaryComponent, y.PrimaryComponent) &&
				EqualComponent(x.SecondaryComponent, y.SecondaryComponent) &&
				EqualModifiers(x.CommonModifiers, y.CommonModifiers);
		}

		/// <summary>
		/// Проверка компонента сложного блюда на равенство с другригим компонентом.
		/// </summary>
		/// <param name="x">Первый компонент.</param>
		/// <param name="y">Второй компонент.</param>
		/// <returns>Возвращает true, если компоненты равны.</returns>
		private bool EqualComponent(IOrderCompoundItemComponent x, IOrderCompoundItemComponent y)
		{
			// A null component yields a null id, so two missing components count as equal, while
			// one missing and one present does not.
			var xProductId = x?.Product.Id;
			var yProductId = y?.Product.Id;
			if (xProductId == yProductId)
			{
				var xCost = x?.Cost;
				var yCost = y?.Cost;
				if (xCost == yCost)
				{
					return EqualModifiers(x?.Modifiers, y?.Modifiers);
				}
			}
			return false;
		}

		/// <summary>
		/// Проверка модификаторов на равенство.
		/// </summary>
		/// <param name="x">Первые модификаторы.</param>
		/// <param name="y">Вторые модификаторы.</param>
		/// <returns>Возвращает true, если модификаторы равны.</returns>
		private bool EqualModifiers(IEnumerable<IOrderModifierItem> x, IEnumerable<IOrderModifierItem> y)
		{
			// One null side is unequal, both null are equal.
			if ((x == null) != (y == null))
				return false;
			if (x == null)
				return true;
			if (x.Count() == y.Count())
			{
				// Sorting by product id lets the same modifiers in a different order still match;
				// equal ids keep their original order.
				return x.OrderBy(m => m.Product.Id)
					.SequenceEqual(y.OrderBy(m => m.Product.Id), new AssignedModifierComparer());
			}
			return false;
		}

		/// <summary>
		/// Получение хеш-кода сложного блюда в заказе.
		/// </summary>
		/// <param name="obj">Сложное блюдо.</param>
		/// <returns>Возвращает хеш-код сложного блюда в заказе.</returns>
		public int GetHashCode(IOrderCompoundItem obj)
		{
			// Hash is per object, so it does not follow Equals and hash-based lookups treat equal
			// dishes as distinct.
			return obj.GetHashCode();
		}
	}
}
