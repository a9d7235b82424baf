/*
 * Deletes logs in the folder given as the first argument that are older than 31 days, then builds
 * a service provider whose logging goes to that folder and optionally to the Seq URL in the second
 * argument. It logs each standard-input line at Information until input ends, then emits a Trace
 * warning before the provider is disposed.
 */
using System;
using System.Diagnostics;
using EvteTo.Hub.SfdAgent.Diagnostics;
using EvteTo.Hub.SfdAgent.Logging;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

// Usage: dotnet run --project example -- LOG_FOLDER [SEQ_URL]
var logFolderPath = args[0];
var seqUrl = args.Length > 1 ? args[1] : null;

LogDirectoryManager.DeleteExpiredLogs(logFolderPath, TimeSpan.FromDays(31));

using (var provider = new ServiceCollection().ConfigureLogger(logFolderPath, seqUrl: seqUrl).BuildServiceProvider())
{
    // The TraceSource extension methods log through this static property, so it is given an
    // "Example" category before any tracing runs.
    TraceSourceExtensions.Logger = Logger.CreateLogger("Example");
    var logger = provider.GetRequiredService<ILogger<Program>>();

    string line;
    while ((line = Console.ReadLine()) != null)
    {
        // Each line is a template property, so the text is stored as data and braces in it are not
        // read as a template.
        logger.LogInformation("{Line}", line);
    }

    Trace.TraceWarning("Input ended");
}
