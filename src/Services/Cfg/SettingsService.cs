/*
 * Gives typed read access to the plugin's stored settings and checks them once at construction, so
 * a service instance only exists when the validator finds every checked setting filled in.
 */
using System;
using System.Collections.Specialized;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.DrabeDex.Resources;
using Resto.Front.Api.DrabeDex.Properties;

namespace Resto.Front.Api.DrabeDex.Services.Cfg {
    internal class SettingsService {
        internal static readonly TimeSpan TrialPeriod = TimeSpan.FromDays(7);

        internal const int ModuleId = 21065001;

        /// <summary>
        /// A failed check aborts construction with a PluginSettingsException carrying one line per
        /// empty setting.
        /// </summary>
        public SettingsService() {
            var validate = new Validate(this);
            if (!validate.IsValidConfig(out var error)) {
                throw new PluginSettingsException(error);
            }
        }

        /// <summary>
        /// Each property reads Settings.Default on every access, so values are not captured at
        /// construction.
        /// </summary>
        public string OmitTextualRepresentation => Settings.Default.OmitTextualRepresentation;

        public StringCollection Vats => Settings.Default.Vats;

        public StringCollection PaymentTypes => Settings.Default.PaymentTypes;

        public string PinCode => Settings.Default.PinCode;

        public string OmitQRCodeGen => Settings.Default.OmitQRCodeGen;

        public string DefaultVat => Settings.Default.DefaultVat;

        public string Host => Settings.Default.Host;

        public int Port => Settings.Default.Port;

        public string ESIRNumber => Settings.Default.ESIRNumber;
    }
}
