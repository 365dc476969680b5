/*
 * Wraps Newtonsoft JSON conversion so that any failure is logged through the plugin log and then
 * rethrown unchanged to the caller.
 */
using System;
using Newtonsoft.Json;

namespace Resto.Front.Api.DrabeDex.Extension {
    internal static class JsonExtension {
        internal static string SerializeToJson(this object contract) {
            try {
                // Output is indented; a null object yields the text null.
                return JsonConvert.SerializeObject(contract, Formatting.Indented);
            }
            catch (Exception ex) {
                PluginLog.DebugError(PluginContext.Log, "Couldn't to serialize data.", ex);
                // A bare throw keeps the original stack trace.
                throw;
            }
        }

        internal static T DeserializeFromJson<T>(string json) {
            try {
                return JsonConvert.DeserializeObject<T>(json);
            }
            catch (Exception ex) {
                PluginLog.DebugError(PluginContext.Log, "Couldn't to deserialize data.", ex);
                throw;
            }
        }
    }
}
