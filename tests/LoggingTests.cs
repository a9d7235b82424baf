/*
 * Tests the Serilog setup: the daily compact-JSON file and debug listener from ConfigureLogger,
 * the assembly-name helper, category loggers from Logger, per-scope log files and cleanup of
 * expired logs. Each file test logs into its own new temporary folder and reads the files only
 * after the provider is disposed.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using EvteTo.Hub.SfdAgent.Diagnostics;
using EvteTo.Hub.SfdAgent.Logging;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Xunit;

// The tests share Log.Logger, Trace.Listeners and TraceSourceExtensions.Logger.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EvteTo.Hub.SfdAgent.Logging.Tests
{
    public class LoggingTests
    {
        private static string NewFolder() => Directory.CreateTempSubdirectory().FullName;

        /// <summary>
        /// The main log is named after the entry assembly, a hyphen, the local date as yyyyMMdd and
        /// ".log".
        /// </summary>
        private static string MainLog(string folder) =>
            File.ReadAllText(Path.Combine(folder, $"{ServiceCollectionExtensions.GetEntryOrExecutingAssemblyName()}-{DateTime.Now:yyyyMMdd}.log"));

        [Fact]
        public void ConfigureLogger_WritesCompactJsonToTheDailyFileAndInstallsTheDebugListener()
        {
            var folder = NewFolder();
            using (var provider = new ServiceCollection().ConfigureLogger(folder, consoleLogging: false).BuildServiceProvider())
            {
                provider.GetRequiredService<ILogger<LoggingTests>>().LogWarning("Disk {Free} low", 42);
            }

            var line = MainLog(folder).Trim();
            Assert.StartsWith("{\"@t\":", line);
            // These are compact JSON keys: @t is the timestamp, @mt the template and @l the level.
            // The argument 42 is kept as a number property named after its placeholder.
            Assert.Contains("\"@mt\":\"Disk {Free} low\",\"@l\":\"Warning\",\"Free\":42", line);
            Assert.Contains($"\"SourceContext\":\"{typeof(LoggingTests).FullName}\"", line);
            Assert.Contains(Trace.Listeners.Cast<TraceListener>(), l => l.GetType().Name == "DebugTraceListener");
        }

        [Fact]
        public void GetEntryOrExecutingAssemblyName_GivesTheNameOrTheFullPath()
        {
            var name = Assembly.GetEntryAssembly().GetName().Name;
            Assert.Equal(name, ServiceCollectionExtensions.GetEntryOrExecutingAssemblyName());
            // With true the helper returns the full path of the assembly's .dll file, not just its
            // name.
            var path = ServiceCollectionExtensions.GetEntryOrExecutingAssemblyName(true);
            Assert.Equal(name + ".dll", Path.GetFileName(path));
            Assert.True(File.Exists(path));
        }

        [Fact]
        public void CreateLogger_WritesThroughSerilogUnderTheCategory()
        {
            var sink = CapturingSink.Install();

            Logger.CreateLogger("Jobs").LogInformation("started");
            Logger.CreateLogger<LoggingTests>().LogError("failed");

            // The generic overload uses the type's full name as the category.
            Assert.Equal($"INF Jobs: started{Environment.NewLine}ERR {typeof(LoggingTests).FullName}: failed{Environment.NewLine}", sink.Output.ToString());
        }

        [Fact]
        public void BeginLogFileScope_WritesEachScopeToItsOwnFileAndAllToTheMainLog()
        {
            var folder = NewFolder();
            using (var provider = new ServiceCollection().ConfigureLogger(folder, consoleLogging: false).BuildServiceProvider())
            {
                var logger = provider.GetRequiredService<ILogger<LoggingTests>>();
                // The scope's file name resolves inside the configured folder, as the reads below
                // show.
                using (logger.BeginLogFileScope("deploy-1.log"))
                {
                    logger.LogInformation("first deploy");
                }

                using (logger.BeginLogFileScope("deploy-2.log"))
                {
                    logger.LogInformation("second deploy");
                }

                logger.LogInformation("no scope");
            }

            var first = File.ReadAllText(Path.Combine(folder, "deploy-1.log"));
            var second = File.ReadAllText(Path.Combine(folder, "deploy-2.log"));
            Assert.Contains("first deploy", first);
            // Each scoped event carries the file name as a property.
            Assert.Contains("\"EvteTo.Hub.SfdAgent.Log.Name\":\"deploy-1.log\"", first);
            Assert.DoesNotContain("second deploy", first);
            Assert.Contains("second deploy", second);
            Assert.DoesNotContain("no scope", first + second);
            // Three lines are expected: both scoped events plus the unscoped one, so scoped events
            // also reach the main log.
            Assert.Equal(3, MainLog(folder).Trim().Split('\n').Length);
        }

        [Fact]
        public void DeleteExpiredLogs_DeletesOldLogsThenAllLogsAndLeavesOtherFiles()
        {
            var folder = NewFolder();
            string Create(string name, int daysAgo)
            {
                var path = Path.Combine(folder, name);
                File.WriteAllText(path, name);
                // Only the last access time is set back, so expiry here depends on that time.
                File.SetLastAccessTime(path, DateTime.Now.AddDays(-daysAgo));
                return path;
            }

            var old = Create("old.log", 10);
            var recent = Create("recent.log", 1);
            var other = Create("other.txt", 10);

            // With a 5-day limit, old.log (10 days) goes and recent.log (1 day) stays.
            LogDirectoryManager.DeleteExpiredLogs(folder, TimeSpan.FromDays(5));
            Assert.False(File.Exists(old));
            Assert.True(File.Exists(recent));

            LogDirectoryManager.DeleteExpiredLogs(folder, TimeSpan.Zero);
            Assert.False(File.Exists(recent));
            // A zero limit removes every .log file, while other.txt survives despite its age
            // because only .log files are affected.
            Assert.True(File.Exists(other));

            // A missing folder and an empty path must pass without an exception.
            LogDirectoryManager.DeleteExpiredLogs(Path.Combine(folder, "missing"), TimeSpan.Zero);
            LogDirectoryManager.DeleteExpiredLogs("", TimeSpan.Zero);
        }
    }
}
