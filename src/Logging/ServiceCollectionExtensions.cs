/*
 * Builds the process-wide Serilog logger and registers it with dependency injection: a rolling
 * compact-JSON file sink, a per-name file sink keyed by the scope property
 * Logger.BeginLogFileScope sets, and optional console and Seq sinks. Log.Logger is assigned before
 * AddLogging receives it, and trace output is then routed into Logger.TraceSource.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;
using Serilog;
using Serilog.Configuration;
using Serilog.Formatting.Compact;
using EvteTo.Hub.SfdAgent.Diagnostics;

namespace EvteTo.Hub.SfdAgent.Logging
{
    public static class ServiceCollectionExtensions
    {
        public static IServiceCollection ConfigureLogger(this IServiceCollection serviceCollection, string logFolderPath, string logFileName = null, bool consoleLogging = true, string seqUrl = null)
        {
            // A null folder falls back to the current directory and a null name to the assembly
            // name plus "-.log", e.g. Agent-.log under "."; daily rolling then inserts the date
            // between the hyphen and the extension.
            var logFilePath = Path.Combine(logFolderPath ?? ".", logFileName ?? GetEntryOrExecutingAssemblyName() + "-.log");
            Console.WriteLine($"{DateTime.UtcNow:u} - ConfigureLogger - {nameof(logFilePath)}: {logFilePath}, exists: {File.Exists(logFilePath)}");

            //https://github.com/serilog/serilog-settings-configuration

            var loggerConfiguration = new LoggerConfiguration()
            .MinimumLevel.Information()
            .ReadFrom.AppSettings()
            .Enrich.FromLogContext()
            .Enrich.WithThreadId()
            .Enrich.WithProcessId()
            .Enrich.WithProcessName()
            .WriteTo.Async(x => {
                // Runs inside the async wrapper, so file writes happen on a background worker;
                // past 1 GB or at a day change a new file starts.
                x.File(
                    new CompactJsonFormatter(),
                    logFilePath,
                    shared: true, // Allows the log file to be used by another process.
                    fileSizeLimitBytes: 1073741824, // 1GB
                    rollingInterval: RollingInterval.Day,
                    retainedFileCountLimit: 31, // Keep 31 days of log.
                    rollOnFileSizeLimit: true,
                    encoding: null,
                    levelSwitch: null,
                    hooks: null,
                    flushToDiskInterval: null);
            })
            .WriteTo.Map(Logger.LogNameScopePropertyName, (string logName, LoggerSinkConfiguration x) =>
            {
                // Events without the scope property arrive with a null name and get no extra sink;
                // named events reach both the main file and a non-rolling file of that name in the
                // same folder.
                if (logName != null)
                {
                    x.File(new CompactJsonFormatter(), Path.Combine(logFolderPath ?? ".", logName), shared: true);
                }
            });

            // The console sink is added only when requested and the process is interactive, so a
            // non-interactive service gets none.
            if (consoleLogging)
            {
                Console.WriteLine($"{DateTime.UtcNow:u} - ConfigureLogger - Adding console logging: {Environment.UserInteractive}.");
                loggerConfiguration.WriteToConsole(Environment.UserInteractive);
            }

            if (!string.IsNullOrEmpty(seqUrl))
            {
                Console.WriteLine($"{DateTime.UtcNow:u} - ConfigureLogger - Adding seq: {seqUrl}");
                loggerConfiguration.WriteTo.Seq(seqUrl);
            }

            Console.WriteLine($"{DateTime.UtcNow:u} - ConfigureLogger - Creating logger");

            Log.Logger = loggerConfiguration.CreateLogger();

            Console.WriteLine($"{DateTime.UtcNow:u} - ConfigureLogger - Adding serilog.");

            // AddLogging receives the Log.Logger instance assigned just above; true lets the
            // provider dispose it, flushing the async sink, when the container is disposed.
            serviceCollection.AddLogging(builder =>
            {
                // Turning on Serilog.Extensions.Logging.SerilogLoggerProvider to allow third party code
                // to use the serilog ILogger interface as well
                builder.AddSerilog(Log.Logger, true);
            });

            Console.WriteLine($"{DateTime.UtcNow:u} - ConfigureLogger - Adding Debug.");
            Logger.AddDebug();

            return serviceCollection;
        }

        private static LoggerConfiguration WriteToConsole(this LoggerConfiguration loggerConfiguration, bool shouldWrite)
        {
            // Example: 2019-05-08 11:22:04.176 EDT MACHINE EvteTo.Hub.SfdAgentX (12) [INF] Caller registered without a name provided. {"TraceLevel": "0", "Message": "Caller registered without a name provided.", "TraceType": "TraceEvent", "Arguments": 0}
            const string CONSOLE_OUTPUT_TEMPLATE =
                "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} {MachineName} {ProcessName} ({ThreadId}) [{Level:u3}] {Message:l} {Exception}{NewLine}";
            // Level:u3 prints the level as three upper-case letters and Message:l prints strings
            // without quotes; with shouldWrite false the configuration comes back unchanged.
            return shouldWrite ? loggerConfiguration.WriteTo.Console(outputTemplate: CONSOLE_OUTPUT_TEMPLATE) : loggerConfiguration;
        }

        public static string GetEntryOrExecutingAssemblyName(bool includeFullPath = false)
        {
            try
            {
                // GetEntryAssembly can be null when the process starts from unmanaged code, so the
                // assembly holding this code is the fallback.
                var assembly = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
                return includeFullPath ? new Uri(assembly.CodeBase).LocalPath : assembly.GetName().Name;
            }
            catch (Exception exception)
            {
                Trace.TraceError($"{nameof(Log)}.{nameof(GetEntryOrExecutingAssemblyName)} {exception}");
                return string.Empty;
            }
        }
    }
}
