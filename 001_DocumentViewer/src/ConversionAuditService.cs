/*
 * Collects per-file conversion results in memory and appends them as one session block to a log
 * file for this tool under the user's roaming application data folder. AddEntry is called once per
 * converted file and locks the list, so parallel conversions can record results. WriteReportAsync
 * later formats every collected entry under a header with the session time and output folder,
 * appends the block, and returns the log path. A write error is shown in a message box and null is
 * returned instead of the path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using Document_Viewer.Models;

public class ConversionAuditService
{
    /// <summary>
    /// Results recorded in this session; the list also serves as the lock object in AddEntry.
    /// </summary>
    readonly List<ConversionAuditEntry> _entries = new();

    /// <summary>
    /// Resolves to the roaming AppData folder plus DCR\ConversionReports, shared by all sessions of
    /// the tool.
    /// </summary>
    static readonly string PersistentLogFolder = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
        "DCR", "ConversionReports");

    // toolId resolved once at class-load time
    static readonly int toolId = ApplicationConfig.GetObject.GetToolObject().GetToolIndex();
    /// <summary>
    /// For example, a tool index of 7 gives "7.log", so reports from all sessions of one tool build
    /// up in the same file.
    /// </summary>
    static readonly string PersistentLogFile = Path.Combine(PersistentLogFolder, $"{toolId}.log");

    public void AddEntry(string fileName, string source,
                         string destination, string targetFormat,
                         bool success, string message)
    {
        // Locking the list keeps concurrent Add calls from corrupting its internal array.
        lock (_entries)
        {
            _entries.Add(new ConversionAuditEntry
            {
                FileName = fileName,
                SourcePath = source,
                DestinationPath = destination,
                TargetFormat = targetFormat,
                Success = success,
                Message = message,
            });
        }
    }

    /// <summary>
    /// Appends this session's entries to the persistent log file.
    /// </summary>
    public async Task<string?> WriteReportAsync(string outputFolder)
    {
        try
        {
            // With nothing recorded, nothing is written; the caller still gets the existing log
            // path so earlier reports can be opened, or null if no log exists yet.
            if (!_entries.Any())
                return File.Exists(PersistentLogFile) ? PersistentLogFile : null;

            // Does nothing if the folder exists; it is needed before the first append, which will
            // not create missing folders.
            Directory.CreateDirectory(PersistentLogFolder);

            StringBuilder sb = new StringBuilder();

            // A blank line and an 80-character '=' rule keep this session apart from the previous
            // one in the same file.
            sb.AppendLine();
            sb.AppendLine(new string('=', 80));
            sb.AppendLine($"SESSION: {DateTime.Now:yyyy-MM-dd HH:mm:ss}   (Output folder: {outputFolder})");
            sb.AppendLine(new string('=', 80));

            foreach (ConversionAuditEntry entry in _entries)
            {
                sb.AppendLine($"File        : {entry.FileName}");
                sb.AppendLine($"Source      : {entry.SourcePath}");
                sb.AppendLine($"Destination : {entry.DestinationPath}");
                sb.AppendLine($"Format      : {entry.TargetFormat}");
                sb.AppendLine($"Status      : {(entry.Success ? "SUCCESS" : "FAILED")}");
                sb.AppendLine($"Message     : {entry.Message}");
                sb.AppendLine();
            }

            // AppendAllTextAsync creates the file when it is missing and keeps any earlier
            // content.
            await File.AppendAllTextAsync(PersistentLogFile, sb.ToString());
            return PersistentLogFile;
        }
        catch (UnauthorizedAccessException ex)
        {
            // Access errors show only the message text, while the general handler below shows the
            // full exception with its stack trace.
            MessageBox.Show(
                "Access denied while writing the log file.\n\n" + ex.Message,
                "Log Error", MessageBoxButton.OK, MessageBoxImage.Error);
            return null;
        }
        catch (Exception ex)
        {
            MessageBox.Show(
               $"Failed to write the log file.\n\n{ex}",
                "Log Error", MessageBoxButton.OK, MessageBoxImage.Error);
            return null;
        }
    }

    /// <summary>
    /// Static, so the log location can be found without a service instance.
    /// </summary>
    public static string GetPersistentLogPath() => PersistentLogFile;
}
