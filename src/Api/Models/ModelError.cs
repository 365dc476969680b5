/*
 * One invalid property from an API error and its list of error messages.
 */
namespace Resto.Front.Api.DrabeDex.Api.Models
{
    using System.Collections.Generic;

    using Newtonsoft.Json;

    internal class ModelError
    {
        [JsonProperty("property")]
        public string Property { get; set; }

        [JsonProperty("errors")]
        public List<string> Errors { get; set; }
    }
}
