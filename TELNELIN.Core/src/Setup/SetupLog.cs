using TELNELIN.Core.Storage;

namespace TELNELIN.Core.Setup;

/// <summary>
/// The append-only setup log, written as <c>setup.log</c> in the logs folder.
/// </summary>
public static class SetupLog
{
    public static void Write(AppPaths paths, string message)
    {
        ArgumentNullException.ThrowIfNull(paths);
        try
        {
            // The timestamp uses the local offset in round-trip form, so lines from different time
            // zones still sort and parse.
            File.AppendAllText(
                Path.Combine(paths.LogsDirectory, "setup.log"),
                $"[{DateTimeOffset.Now:O}] {message}{Environment.NewLine}");
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // Diagnostics never break the action they narrate.
        }
    }
}
