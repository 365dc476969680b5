/*
 * Reads the Host and Port custom settings from cash register settings and falls back to built-in
 * defaults when a setting is absent. It also formats the main settings as a block of aligned text
 * for logging. A fixed list of payment groups and an empty default tax item list are kept as well.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Resto.Front.Api.Data.Device.Results;
using Resto.Front.Api.Data.Device.Settings;

namespace Resto.Front.Api.DrabeDex.Helpers
{
    internal static class SettingsHelpers
    {
        internal const int DefaultPortNumber = 80;

        private static readonly List<FiscalRegisterPaymentType> PaymentGroups = new List<FiscalRegisterPaymentType>
        {
            new FiscalRegisterPaymentType{Id = "0", Name="Other"},
            new FiscalRegisterPaymentType{Id = "1", Name="Cash"},
            new FiscalRegisterPaymentType{Id = "2", Name="Card"},
            new FiscalRegisterPaymentType{Id = "3", Name="Check"},
            new FiscalRegisterPaymentType{Id = "4", Name="WireTransfer"},
            new FiscalRegisterPaymentType{Id = "5", Name="Voucher"},
            new FiscalRegisterPaymentType{Id = "6", Name="MobileMoney"}
        };

        /// <summary>
        /// Port default is 80, limited to 0 to 65535 as an integer setting.
        /// </summary>
        private static readonly DeviceNumberSetting DefaultPort = new DeviceNumberSetting
        {
            Name = "Port",
            Label = "Port",
            Value = DefaultPortNumber,
            MaxValue = 65535,
            MinValue = 0,
            SettingKind = DeviceNumberSettingKind.Integer
        };

        private static readonly DeviceStringSetting DefaultHost = new DeviceStringSetting
        {
            Name = "Host",
            Label = "Host",
            Value = "http://localhost",
            MaxLength = 255
        };

        internal static readonly List<FiscalRegisterTaxItem> DefaultTaxItems =
            new List<FiscalRegisterTaxItem>();

        internal static string GetHost(this CashRegisterSettings settings)
        {
            var host = settings.GetCustomSetting(DefaultHost);

            return host.Value;
        }

        /// <summary>
        /// A Port setting whose value is null still yields 80.
        /// </summary>
        internal static int GetPort(this CashRegisterSettings settings)
        {
            var port = settings.GetCustomSetting(DefaultPort);

            return (int) (port.Value ?? DefaultPortNumber);
        }

        /// <summary>
        /// Settings are matched by Name only; a repeated name makes SingleOrDefault throw, and a
        /// same-named setting of another type makes the cast throw.
        /// </summary>
        private static TSetting GetCustomSetting<TSetting>(
            this CashRegisterSettings settings,
            TSetting defaultSetting)
            where TSetting : DeviceSetting
        {
            var setting =
                (TSetting) settings.Settings.SingleOrDefault(x => x.Name == defaultSetting.Name) ?? defaultSetting;

            return setting;
        }

        /// <summary>
        /// Tax items are joined with a newline and padding so each continues under the value
        /// column, e.g. "1: VAT" then, on the next line, "2: Zero".
        /// </summary>
        internal static string DumpToString(this CashRegisterSettings settings)
        {
            var taxItemsString = string.Join(Environment.NewLine + "                     ",
                settings.FiscalRegisterTaxItems.Select(t => t.TaxId + ": " + t.TaxName));

            return Environment.NewLine + "************************************************************" +
                   $"{Environment.NewLine}DeviceId             {settings.DeviceId}" +
                   Environment.NewLine + "Code                 " + settings.FactoryCode +
                   Environment.NewLine + "FriendlyName         " + settings.FriendlyName +
                   $"{Environment.NewLine}Autorun              {settings.Autorun}" +
                   Environment.NewLine + "Host                 " + settings.GetHost() +
                   $"{Environment.NewLine}Port                 {settings.GetPort()}" +
                   Environment.NewLine + "TaxItems             "+ taxItemsString +
                   Environment.NewLine + "************************************************************";
        }

    }
}
