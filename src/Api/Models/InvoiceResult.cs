/*
 * Deserialized invoice response, read by the JSON property names shown: identifiers, counters, tax
 * breakdown, verification data, signature and business location details.
 */
namespace Resto.Front.Api.DrabeDex.Api.Models
{
    using System.Collections.Generic;

    using Newtonsoft.Json;

    public class InvoiceResult
    {
        [JsonProperty("requestedBy")]
        public string RequestedBy { get; set; }

        /// <summary>
        /// The date and time arrive as a string and are not parsed here.
        /// </summary>
        [JsonProperty("sdcDateTime")]
        public string SdcDateTime { get; set; }

        /// <summary>
        /// The invoice counter and its extension are kept as strings, while the total and per-type
        /// counters below are integers.
        /// </summary>
        [JsonProperty("invoiceCounter")]
        public string InvoiceCounter { get; set; }

        [JsonProperty("invoiceCounterExtension")]
        public string InvoiceCounterExtension { get; set; }

        [JsonProperty("invoiceNumber")]
        public string InvoiceNumber { get; set; }

        /// <summary>
        /// One TaxItem per tax entry in the response; stays null if the property is absent.
        /// </summary>
        [JsonProperty("taxItems")]
        public List<TaxItem> TaxItems { get; set; }

        [JsonProperty("verificationUrl")]
        public string VerificationUrl { get; set; }

        /// <summary>
        /// The QR code is kept as the string received.
        /// </summary>
        [JsonProperty("verificationQRCode")]
        public string VerificationQRCode { get; set; }

        [JsonProperty("journal")]
        public string Journal { get; set; }

        [JsonProperty("messages")]
        public string Messages { get; set; }

        [JsonProperty("signedBy")]
        public string SignedBy { get; set; }

        [JsonProperty("encryptedInternalData")]
        public string EncryptedInternalData { get; set; }

        [JsonProperty("signature")]
        public string Signature { get; set; }

        /// <summary>
        /// Non-nullable numbers: a missing property leaves 0, and a JSON null fails deserialization
        /// under Newtonsoft's default settings.
        /// </summary>
        [JsonProperty("totalCounter")]
        public int TotalCounter { get; set; }

        [JsonProperty("transactionTypeCounter")]
        public int TransactionTypeCounter { get; set; }

        [JsonProperty("totalAmount")]
        public decimal TotalAmount { get; set; }

        [JsonProperty("taxGroupRevision")]
        public int TaxGroupRevision { get; set; }

        [JsonProperty("businessName")]
        public string BusinessName { get; set; }

        [JsonProperty("tin")]
        public string Tin { get; set; }

        [JsonProperty("locationName")]
        public string LocationName { get; set; }

        [JsonProperty("address")]
        public string Address { get; set; }

        [JsonProperty("district")]
        public string District { get; set; }

        [JsonProperty("mrc")]
        public string Mrc { get; set; }
    }
}
