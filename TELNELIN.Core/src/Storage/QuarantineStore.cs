using System.Globalization;

namespace TELNELIN.Core.Storage;

/// <summary>
/// Keeps bytes that failed validation in <see cref="AppPaths.QuarantineDirectory"/> for the user
/// to inspect, instead of letting them be overwritten. Each set-aside file gets a time-stamped
/// name and a <c>.reason.txt</c> beside it saying why.
/// </summary>
public sealed class QuarantineStore
{
    private const string ReasonSuffix = ".reason.txt";

    private readonly TimeProvider _time;

    public QuarantineStore(AppPaths paths, TimeProvider? timeProvider = null)
    {
        ArgumentNullException.ThrowIfNull(paths);
        DirectoryPath = paths.QuarantineDirectory;
        _time = timeProvider ?? TimeProvider.System;
    }

    /// <summary>The folder the set-aside files are moved into.</summary>
    public string DirectoryPath { get; }

    /// <summary>
    /// Moves <paramref name="file"/> into the quarantine folder and records
    /// <paramref name="reason"/> beside it. True when the file was moved or was not there to
    /// move; false when it could not be moved, and then it is left where it was.
    /// </summary>
    public bool TrySetAsideFile(string file, string reason)
    {
        if (!File.Exists(file))
        {
            return true;
        }

        try
        {
            Directory.CreateDirectory(DirectoryPath);
            var stamp = _time.GetUtcNow().UtcDateTime.ToString("yyyyMMdd-HHmmss-fff", CultureInfo.InvariantCulture);
            var target = Path.Combine(DirectoryPath, $"{stamp}-{Path.GetFileName(file)}");
            for (var n = 2; File.Exists(target); n++)
            {
                target = Path.Combine(DirectoryPath, $"{stamp}-{n}-{Path.GetFileName(file)}");
            }

            File.Move(file, target);
            try
            {
                File.WriteAllText(target + ReasonSuffix, reason);
            }
            catch (Exception error) when (error is IOException or UnauthorizedAccessException)
            {
                // The file itself is safe; only the note is missing.
            }

            return true;
        }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException)
        {
            return false;
        }
    }

    /// <summary>How many set-aside files the quarantine folder holds.</summary>
    public int CountEntries() =>
        Directory.Exists(DirectoryPath)
            ? Directory.EnumerateFiles(DirectoryPath).Count(f => !f.EndsWith(ReasonSuffix, StringComparison.Ordinal))
            : 0;
}
