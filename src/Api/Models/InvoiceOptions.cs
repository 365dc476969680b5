/*
 * Optional invoice settings serialized to JSON; the two omit flags are strings, and the three
 * amounts are nullable decimals.
 */
namespace Resto.Front.Api.DrabeDex.Api.Models
{
    using Newtonsoft.Json;

    internal class InvoiceOptions
    {
        [JsonProperty("omitQRCodeGen")]
        public string OmitQRCodeGen { get; set; }

        [JsonProperty("omitTextualRepresentation")]
        public string OmitTextualRepresentation { get; set; }

        /// <summary>
        /// A null amount is written as JSON null unless the serializer settings ignore nulls.
        /// </summary>
        [JsonProperty("advanceAmount")]
        public decimal? AdvanceAmount { get; set; }

        [JsonProperty("advanceTaxAmount")]
        public decimal? AdvanceTaxAmount { get; set; }

        [JsonProperty("remainingAmount")]
        public decimal? RemainingAmount { get; set; }
    }
}
