/*
 * Appends timestamped INFO and ERROR lines to a per-day file under the application-data folder.
 * Each write builds one line, creates the folder if needed and appends under a process-wide lock.
 * The exception overload puts the exception's full text, including its message, on the lines after
 * the message.
 */
using System;
using System.IO;

namespace TorveVia.Toolkit.Services;

/// <summary>
/// Appends the toolkit's support log to %AppData%\TorveViaToolkit\Logs, one file a day, where
/// SupportBundleService picks it up.
/// </summary>
public sealed class ToolkitLogger
{
    /// <summary>
    /// Static so every instance in the process shares one lock, and appends from different
    /// instances don't interleave.
    /// </summary>
    private static readonly object WriteLock = new();

    private readonly string logFolder;

    public ToolkitLogger()
    {
        logFolder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "TorveViaToolkit",
            "Logs");
    }

    public void Info(string message)
    {
        Write("INFO", message);
    }

    public void Error(string message)
    {
        Write("ERROR", message);
    }

    public void Error(string message, Exception exception)
    {
        Write("ERROR", $"{message}{Environment.NewLine}{exception}");
    }

    private void Write(string level, string message)
    {
        // Read once, so the line's timestamp and the file's date always agree, both in local time.
        var now = DateTime.Now;
        var line = $"{now:yyyy-MM-dd HH:mm:ss} [{level}] {message}{Environment.NewLine}";

        lock (WriteLock)
        {
            // Run on every write, so a deleted log folder is simply recreated.
            Directory.CreateDirectory(logFolder);
            File.AppendAllText(Path.Combine(logFolder, $"Toolkit_{now:yyyyMMdd}.log"), line);
        }
    }
}
