/*
 * Finds the terminals group whose terminals include this device's id on first use and caches it.
 * If First finds no match, Lazy caches that exception too and rethrows it on every later read.
 */
using System;
using System.Linq;
using Resto.Front.Api.Data.Organization;

namespace Resto.Front.Api.DrabeDex.Helpers
{
    internal static class RestaurantHelpers
    {
        internal static ITerminalsGroup CurrentGroup => CurrentGroupInternal.Value;

        private static readonly Lazy<ITerminalsGroup> CurrentGroupInternal = new Lazy<ITerminalsGroup>(() => 
            PluginContext
                .Operations
                .GetTerminalsGroups()
                .First(g => g.Terminals.Any(t => t.DeviceId.Equals(PluginContext.Operations.DeviceId))));
    }
}
