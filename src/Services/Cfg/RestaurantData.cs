/*
 * Exposes the terminal group, read from the plugin operations on first access and cached for the
 * rest of the process.
 */
using System;
using Resto.Front.Api.Data.Organization;

namespace Resto.Front.Api.DrabeDex.Services.Cfg {
    internal static class RestaurantData {
        private static readonly Lazy<ITerminalsGroup> CurrentGroupInternal = new(() =>
        PluginContext.Operations.Terminal.TerminalGroup);

        internal static ITerminalsGroup CurrentGroup => CurrentGroupInternal.Value;
    }
}
