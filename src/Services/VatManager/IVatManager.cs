/*
 * Contract that gives a product's VAT label, optionally for a given VAT percent.
 */
using Resto.Front.Api.Data.Assortment;

namespace Resto.Front.Api.DrabeDex.Services.VatManager
{
    internal interface IVatManager
    {
        string GetVatLabel(IProduct product, decimal? vatPercent = null);
    }
}
