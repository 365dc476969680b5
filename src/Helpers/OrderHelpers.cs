/*
 * Maps tax categories and payment type names to the codes the fiscal service expects. Two lookup
 * tables are parsed once from settings entries of the form "name - code". Products without a
 * mapped VAT fall back to the DefaultVat setting, and unmapped payments fall back to "0". Also
 * finds the restaurant section that holds an order's first table and formats money with two
 * decimals.
 */
using System.Collections.Generic;
using System.Linq;
using Resto.Front.Api.Data.Orders;
using System;
using System.Collections.Specialized;
using System.Globalization;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Device.Tasks;
using Resto.Front.Api.Data.Organization.Sections;
using Resto.Front.Api.Data.Taxes;
using Resto.Front.Api.DrabeDex.Api.Models;
using Resto.Front.Api.DrabeDex.Api.Models.OrderDataWrappers;

namespace Resto.Front.Api.DrabeDex.Helpers
{
    static class OrderHelpers
    {
        static OrderHelpers()
        {
            VatDefines = ParseSettingsDefines(Properties.Settings.Default.Vats);
            PaymentTypes = ParseSettingsDefines(Properties.Settings.Default.PaymentTypes);
        }
        private static Dictionary<string, string> VatDefines { get; set; }
        private static Dictionary<string, string> PaymentTypes { get; set; }

        /// <summary>
        /// Splits each entry on '-' and trims both parts, e.g. "Cash - 1" maps "Cash" to "1"; an
        /// entry with no '-' or a repeated name throws, which fails the static constructor.
        /// </summary>
        private static Dictionary<string, string> ParseSettingsDefines(StringCollection strings)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();

            foreach (string vatDefine in strings)
            {
                var tempVat = vatDefine.Split('-');
                result.Add(tempVat[0].Trim(), tempVat[1].Trim());
            }
            return result;
        }

        /// <summary>
        /// SingleOrDefault returns the section holding the first table, null when none does, and
        /// throws when more than one section lists that table.
        /// </summary>
        internal static IRestaurantSection GetFirstSectionOrDefault(this OrderWrapper order)
        {
            if (order == null)
                throw new ArgumentNullException("order");

            return PluginContext
                .Operations.GetTerminalsGroupRestaurantSections(RestaurantHelpers.CurrentGroup)
                .SingleOrDefault(s => s.Tables.Contains(order.Tables?.FirstOrDefault()));
        }

        /// <summary>
        /// Always two decimals with a dot, e.g. 3.5 gives "3.50".
        /// </summary>
        internal static string ToMoneyString(this decimal value)
        {
            return value.ToString("0.00", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A missing tax category, an unmapped name or an empty mapped value all end with the
        /// default VAT, because a failed TryGetValue leaves result null.
        /// </summary>
        internal static string GetFR88Vat(this IProduct product)
        {
            var result = string.Empty;
            if(product.TaxCategory != null)
                VatDefines.TryGetValue(product.TaxCategory.Name, out result);
            
            if (string.IsNullOrEmpty(result))
                result = GetDefaultFR88Vat();
            
            return result;
        }

        /// <summary>
        /// Throws ArgumentException when the DefaultVat setting is null rather than returning null.
        /// </summary>
        internal static string GetDefaultFR88Vat()
        {
            return Properties.Settings.Default.DefaultVat ?? throw new ArgumentException($"Default Vat value not set");
        }

        /// <summary>
        /// Picks the first tax category with exactly this percent and returns null when no category
        /// matches or its name is not mapped.
        /// </summary>
        internal static string VatByPercent(decimal vatPercent)
        {
            var taxCategory = PluginContext.Operations.GetTaxCategories().FirstOrDefault(t => t.VatPercent == vatPercent);

            if (taxCategory == null)
                return null;

            VatDefines.TryGetValue(taxCategory.Name, out var result);

            return result;
        }

        /// <summary>
        /// Looked up by payment name; an unmapped name gives the default code "0".
        /// </summary>
        internal static string Get88PaymentType(this ChequePayment chequePayment)
        {
            if (!PaymentTypes.TryGetValue(chequePayment.Name, out string result))
                return Get88DefaultPaymentType;
            return result;
        }

        internal static string Get88PaymentType(this PaymentWrapper payment)
        {
            if (!PaymentTypes.TryGetValue(payment.Type.Name, out string result))
                return Get88DefaultPaymentType;
            return result;
        }
        internal static string Get88DefaultPaymentType => "0";
    }
}
