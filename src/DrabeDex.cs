/*
 * Entry point of the plugin: the constructor installs a shared synchronization context, runs a
 * trial check, then calls Subscribe on its subscription collection. If that call throws, the
 * failure is logged and the plugin shuts itself down; on success it logs that the cheque task
 * processor was registered. Dispose releases whatever the collection holds.
 */
using Resto.Front.Api.DrabeDex.Extension;
using System;
using System.Reactive.Disposables;
using Resto.Front.Api.Attributes;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.DrabeDex.Api.Exceptions;

namespace Resto.Front.Api.DrabeDex
{
    [PluginLicenseModuleId(21065001)]
    public sealed class DrabeDex : IFrontPlugin
    {
        /// <summary>
        /// One instance shared process-wide. The constructor sets it as the current context of the
        /// thread that creates the plugin.
        /// </summary>
        internal static readonly System.Threading.SynchronizationContext MainSynchronizationContext =
            new System.Threading.SynchronizationContext();

        private readonly CompositeDisposable subscriptions = new CompositeDisposable();

        public DrabeDex()
        {
            // Set first, so everything the constructor goes on to do runs with this context
            // current on its thread.
            System.Threading.SynchronizationContext.SetSynchronizationContext(MainSynchronizationContext);

            // As written, IsTrialVersionExpired returns false, so this shutdown branch is not
            // taken.
            if (IsTrialVersionExpired())
            {
                PluginContext.Shutdown();
                return;
            }

            try
            {
                // Subscribe is called on the collection that Dispose later releases. Any exception
                // stops registration, and the plugin is then shut down by one of the handlers
                // below.
                subscriptions.Subscribe();
            }
            catch (LicenseRestrictionException ex)
            {
                // License restrictions log only the exception message. Other failures get a
                // message naming the processor that wasn't registered.
                PluginLog.DebugWarn(PluginContext.Log, ex.Message);
                PluginContext.Shutdown();
                return;
            }
            catch (Exception ex)
            {
                PluginLog.DebugWarn(PluginContext.Log, $"{nameof(T88InvoiceServiceChequeTask)} wasn't registered. Reason: {ex.Message}");
                PluginContext.Shutdown();
                return;
            }

            PluginLog.DebugInfo(PluginContext.Log, $"{nameof(T88InvoiceServiceChequeTask)} was successfully registered on server.");
        }

        private static bool IsTrialVersionExpired()
        {
            // Logs and then returns false with no condition, so the caller never shuts down here.
            PluginLog.DebugInfo(PluginContext.Log, "Prod version. No check for trial");
            return false;
        }

        public void Dispose()
        {
            // Releases everything added to the collection, which ends the subscriptions made in
            // the constructor.
            subscriptions.Dispose();
        }
    }
}
