/*
 * Wraps Newtonsoft serialization to indented JSON and deserialization so that any failure is
 * logged before it is rethrown.
 */
using System;
using Newtonsoft.Json;

namespace Resto.Front.Api.DrabeDex.Helpers
{
    internal static class JsonHelper
    {
        internal static string SerializeToJson<T>(T contract, bool logJson = true)
        {
            try
            {
                var data = JsonConvert.SerializeObject(contract, Formatting.Indented);

                return data;
            }
            catch (Exception e)
            {
                Log.Error("Couldn't to serialize data.", e);
                // A bare throw keeps the original exception and stack trace for the caller.
                throw;
            }
        }

        internal static T DeserializeFromJson<T>(string json, bool logJson = true)
        {
            try
            {
                return JsonConvert.DeserializeObject<T>(json);
            }
            catch (Exception e)
            {
                Log.Error("Couldn't to deserialize data.", e);
                throw;
            }
        }
    }   
}
