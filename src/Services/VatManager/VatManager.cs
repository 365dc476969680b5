/*
 * Turns a product's tax category into a fiscal VAT label, using a category-name to label map
 * parsed from settings plus a required default label. GetVatLabel uses the product's own category
 * when no percent is given or the percent matches the category's. Otherwise it searches all tax
 * categories for that percent, and any lookup that finds nothing falls back to the default.
 */
using Resto.Front.Api.DrabeDex.Extension;
using Resto.Front.Api.DrabeDex.Services.Cfg;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Taxes;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Resto.Front.Api.DrabeDex.Services.VatManager
{
    internal class VatManager: IVatManager
    {
        public readonly string DefaultVat;

        private Dictionary<string, string> VatDefines { get; set; }

        public VatManager(SettingsService settingsService)
        {
            VatDefines = settingsService.Vats.ParseSettingsDefines();
            // A null setting throws here, so the manager cannot be built without a default label.
            DefaultVat = settingsService.DefaultVat ?? throw new ArgumentException("Default Vat value not set");
        }

        /// <summary>
        /// Get fiscal servise vat type
        /// </summary>
        public string GetVatLabel(IProduct product, decimal? vatPercent = null)
        {
            // Example: product category at 20%, vatPercent 10 → VatByPercent(10). If no category
            // has 10%, or it has no define, the result is null and the ?? returns DefaultVat. With
            // a null product and no percent, null == null holds, and GetFR88Vat(null) returns
            // DefaultVat.
            return (vatPercent == product?.TaxCategory?.VatPercent || !vatPercent.HasValue
                ? GetFR88Vat(product)
                : VatByPercent(vatPercent.Value)) ?? DefaultVat;
        }

        private string GetFR88Vat(IProduct product)
        {
            var vatDefinition = string.Empty;

            if (product?.TaxCategory != null)
            {
                // A missing key leaves vatDefinition null, and the IsNullOrEmpty check below
                // covers both that case and an empty define.
                VatDefines.TryGetValue(product.TaxCategory.Name, out vatDefinition);
            }

            return string.IsNullOrEmpty(vatDefinition) ? DefaultVat : vatDefinition;
        }

        private string VatByPercent(decimal vatPercent)
        {
            // If several categories share the same percent, the first one returned wins.
            var taxCategory = PluginContext.Operations.GetTaxCategories().FirstOrDefault(t => t.VatPercent == vatPercent);

            if (taxCategory == null)
            {
                return null;
            }

            VatDefines.TryGetValue(taxCategory.Name, out var label);

            return label;
        }
    }
}
