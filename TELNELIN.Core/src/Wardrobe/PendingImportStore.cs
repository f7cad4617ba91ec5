/*
 * Persists one PendingImport record per project as a JSON file under the app root's
 * sessions/pending-imports folder, named by the project id as 32 hex digits without hyphens. Write
 * overwrites any earlier record, Read returns null when the file is missing, unreadable or not
 * valid JSON, and Clear deletes it. Each method swallows IO and access errors, so callers get no
 * signal when a record could not be saved or removed.
 */
using System.Text.Json;
using TELNELIN.Core.Storage;

namespace TELNELIN.Core.Wardrobe;

public sealed class PendingImportStore
{
    private readonly string _directory;

    public PendingImportStore(AppPaths paths)
    {
        ArgumentNullException.ThrowIfNull(paths);
        _directory = Path.Combine(paths.Root, "sessions", "pending-imports");
    }

    private string FileFor(Guid projectId) => Path.Combine(_directory, projectId.ToString("N") + ".json");

    public void Write(PendingImport record)
    {
        ArgumentNullException.ThrowIfNull(record);
        try
        {
            Directory.CreateDirectory(_directory);
            File.WriteAllText(FileFor(record.ProjectId), JsonSerializer.Serialize(record));
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
        }
    }

    public PendingImport? Read(Guid projectId)
    {
        try
        {
            var path = FileFor(projectId);
            if (!File.Exists(path))
            {
                return null;
            }

            return JsonSerializer.Deserialize<PendingImport>(File.ReadAllText(path));
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or JsonException)
        {
            return null;
        }
    }

    public void Clear(Guid projectId, string? packagePath = null)
    {
        try
        {
            // With a package path given, the file is deleted only if the stored record names that
            // package, ignoring case; a missing or unreadable record still falls through to the
            // delete.
            if (packagePath is not null)
            {
                var record = Read(projectId);
                if (record is not null && !string.Equals(record.PackagePath, packagePath, StringComparison.OrdinalIgnoreCase))
                {
                    return;
                }
            }

            File.Delete(FileFor(projectId));
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
        }
    }
}
