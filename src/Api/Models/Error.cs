/*
 * Deserialized API error body: a message plus per-property validation errors, each held as a
 * ModelError.
 */
namespace Resto.Front.Api.DrabeDex.Api.Models
{
    using System.Collections.Generic;

    using Newtonsoft.Json;

    internal class Error
    {
        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("modelState")]
        public List<ModelError> ModelState { get; set; }
    }
}
