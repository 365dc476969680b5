/*
 * Routes messages to the plugin log, with Info and Warn written only when the WriteLog setting is
 * on, while both Error overloads write regardless.
 */
using System;
using Resto.Front.Api.DrabeDex.Properties;

namespace Resto.Front.Api.DrabeDex.Helpers
{
    internal static class Log
    {
        /// <summary>
        /// Read once when the class is first used, so later changes to the setting do not affect
        /// this process.
        /// </summary>
        private static readonly bool WriteLog = Settings.Default.WriteLog;

        internal static void Info(string message)
        {
            if(WriteLog) 
                PluginContext.Log.Info(message);
        }
        internal static void Warn(string message)
        {
            if (WriteLog)
                PluginContext.Log.Warn(message);
        }
        internal static void Error(string message, Exception e)
        {
            PluginContext.Log.Error(message, e);
        }

        internal static void Error(string message)
        {
            PluginContext.Log.Error(message);
        }
    }
}
