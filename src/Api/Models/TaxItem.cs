/*
 * One tax line of an invoice result: category, label, rate, category name and amount, deserialized
 * as int, string and decimal values.
 */
namespace Resto.Front.Api.DrabeDex.Api.Models
{
    using Newtonsoft.Json;
    
    public class TaxItem
    {
        [JsonProperty("categoryType")]
        public int CategoryType { get; set; }

        [JsonProperty("label")]
        public string Label { get; set; }

        [JsonProperty("amount")]
        public decimal Amount { get; set; }

        [JsonProperty("rate")]
        public decimal Rate { get; set; }

        [JsonProperty("categoryName")]
        public string CategoryName { get; set; }
    }
}
