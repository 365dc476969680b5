/*
 * Assembly-level attribute that holds a build date string and parses it on each read as
 * day.month.year in the ru-RU culture.
 */
using System;
using System.Globalization;

namespace Resto.Front.Api.DrabeDex.Attributes
{
	[AttributeUsage(AttributeTargets.Assembly,
		Inherited = false, AllowMultiple = false)]
	sealed class BuildDateTimeAttribute : Attribute
	{
		private readonly string _date;

		public DateTime BuildDateTime
		{
			get
			{
				// ParseExact throws FormatException when the stored string doesn't match.
				return DateTime.ParseExact(_date,
					"dd.MM.yyyy",
					new CultureInfo("ru-Ru"));
			}
		}

		public BuildDateTimeAttribute(string buildDateTime)
		{
			_date = buildDateTime;
		}
	}
}
