/*
 * Formats a decimal as money text with two decimals and a dot separator, so 5 becomes "5.00".
 */
using System.Globalization;

namespace Resto.Front.Api.DrabeDex.Extension {
    internal static class DecimalExtension {
        internal static string ToMoneyString(this decimal value) {
            return value.ToString("0.00", CultureInfo.InvariantCulture);
        }
    }
}
