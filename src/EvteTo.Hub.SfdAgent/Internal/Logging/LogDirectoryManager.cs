using System;
using System.Diagnostics;
using System.IO;

namespace EvteTo.Hub.SfdAgent.Logging
{
    /// <summary>
    /// Used to manage log files contained in a log folder.
    /// </summary>
    public class LogDirectoryManager
    {
        /// <summary>
        /// See /// <paramref name="logFolderPath"/> - FullPath name of the folder where the log files are created
        /// See /// <paramref name="validAge"/> - Specify log files should be deleted older than this TimeSpan age.  Use TimeSpan.Zero to delete all old log files regardless of age.
        /// </summary>
        public static void DeleteExpiredLogs(string logFolderPath, TimeSpan validAge)
        {
            // Any failure, such as a locked file, ends the loop and is only traced. Files not yet
            // reached stay.
            try
            {
                if (string.IsNullOrEmpty(logFolderPath) || !Directory.Exists(logFolderPath))
                {
                    // No op, if the folder does not exist, or the information is not valid
                    return;
                }

                // Local time, matching GetLastAccessTime. Example: validAge of 7 days checked at
                // 10:00 deletes files last accessed before 10:00 seven days earlier.
                var dtExpiredTime = DateTime.Now.Subtract(validAge);
                // Only *.log files directly in the folder are considered.
                foreach (var logFile in Directory.EnumerateFiles(logFolderPath, "*.log"))
                {
                    // Zero skips the age comparison and deletes every *.log file.
                    if (validAge == TimeSpan.Zero || File.GetLastAccessTime(logFile) < dtExpiredTime)
                    {
                        File.Delete(logFile);
                    }
                }
            }
            catch (Exception exception)
            {
                Trace.TraceError($"{nameof(LogDirectoryManager)}.{nameof(DeleteExpiredLogs)} - {exception}");
            }
        }
    }
}
