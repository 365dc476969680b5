/*
 * Checks by reflection that the settings service's properties hold non-empty values, and collects
 * one message per failing property. IsValidConfig logs the current settings, runs CheckSetting,
 * and returns its verdict with the joined messages through the out parameter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Resto.Front.Api.DrabeDex.Extension;

namespace Resto.Front.Api.DrabeDex.Services.Cfg {
    internal sealed class Validate {
        /// <summary>
        /// Properties of these types are never checked, so integers such as Port and string
        /// collections such as Vats are not reported.
        /// </summary>
        private static readonly List<Type> SkipTypes = new List<Type> {
            typeof(int), typeof(double), typeof(bool), typeof(System.Collections.Generic.IEnumerable<string>),
            typeof(TimeSpan),
            typeof(DateTime), typeof(System.Collections.Specialized.StringCollection)
        };

        private readonly SettingsService _settingsProvider;
        private readonly ILog _log;

        public Validate(SettingsService settings) {
            _settingsProvider = settings;
            _log = PluginContext.Log;
        }

        public bool IsValidConfig(out string error) {
            PluginLog.StartMethod(_log);
            PluginLog.DebugInfo(_log, "Current settings :", _settingsProvider);

            bool result = CheckSetting(out error);

            PluginLog.FinishMethod(_log);
            return result;
        }

        private bool CheckSetting(out string error) {
            error = string.Empty;
            bool isValid = true;
            StringBuilder errorMessages = new StringBuilder();
            foreach (PropertyInfo propertyInfo in typeof(SettingsService)
                         .GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)) {
                if (SkipTypes.Contains(propertyInfo.PropertyType)) {
                    continue;
                }

                // Properties the compiler marks as nullable count as optional and are skipped.
                if (propertyInfo.CustomAttributes.Any(a => a.AttributeType.Name == "NullableAttribute")) {
                    continue;
                }

                var settingName = propertyInfo.Name;
                // A value that is not a string casts to null and is reported as empty, just like a
                // null or empty string.
                if (!string.IsNullOrEmpty(propertyInfo.GetValue(_settingsProvider) as string)) {
                    continue;
                }

                var message = $"{settingName} is null or empty";
                PluginLog.DebugError(_log, message);
                errorMessages.AppendLine(message);
                isValid = false;
            }

            // Empty when every property passes; otherwise messages are newline-separated, for
            // example "Host is null or empty".
            error = errorMessages.ToString();
            return isValid;
        }
    }
}
