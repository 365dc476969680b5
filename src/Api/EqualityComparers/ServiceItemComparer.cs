namespace Resto.Front.Api.DrabeDex.Api.EqualityComparers
{
	using System.Collections.Generic;
	using Resto.Front.Api.Data.Orders;

	/// <summary>
	/// Услуга блюда.
	/// </summary>
	internal class ServiceItemComparer : IEqualityComparer<IOrderServiceItem>
	{
		/// <summary>
		/// Проверка услуга в строке заказа на равенство с другригим услугой.
		/// </summary>
		/// <param name="x">Первая услуга.</param>
		/// <param name="y">Вторая услуга.</param>
		/// <returns>Возвращает true, если услуги идентичны.</returns>
		public bool Equals(IOrderServiceItem x, IOrderServiceItem y)
		{
			// Only service id and price are compared.
			return x.Service.Id == y.Service.Id &&
				x.Price == y.Price;
		}

		/// <summary>
		/// Получение хеш-кода услуги в заказе.
		/// </summary>
		/// <param name="obj">Услуга.</param>
		/// <returns>Возвращает хеш-код услуги в заказе.</returns>
		public int GetHashCode(IOrderServiceItem obj)
		{
			// Hash is per object, so equal services may still produce different hash codes.
			return obj.GetHashCode();
		}
	}
}
