// Stand-in for the package Serilog.Settings.AppSettings, which no registry here serves.
// Reads the "serilog:" keys of the app.config <appSettings> and hands them, without that prefix,
// to Serilog's own key-value settings reader.
using System.Configuration;
using System.Linq;
using Serilog.Configuration;

namespace Serilog
{
    internal static class AppSettingsLoggerConfigurationExtensions
    {
        /// <summary>
        /// The prefix is fixed; the library's AppSettings() also accepts a settingPrefix argument.
        /// </summary>
        private const string SETTING_PREFIX = "serilog:";

        public static LoggerConfiguration AppSettings(this LoggerSettingsConfiguration settingConfiguration)
        {
            var settings = ConfigurationManager.AppSettings;
            return settingConfiguration.KeyValuePairs(settings.AllKeys
                .Where(key => key != null && key.StartsWith(SETTING_PREFIX))
                .ToDictionary(key => key.Substring(SETTING_PREFIX.Length), key => settings[key]));
        }
    }
}
