using System.Text.Json;

namespace TELNELIN.Core.Upload;

/// <summary>
/// Consume-once reader for the engine's project-local decimation
/// checkpoint marker. The marker names the cache a fresh cut has
/// decimated beyond its committed checkpoint.
/// </summary>
public static class DecimationCutMarker
{
    /// <summary>Project-local marker path the engine writes.</summary>
    public static string PathFor(string projectPath) =>
        Path.Combine(projectPath, "Library", "TELNELIN", "decimation-cut.json");

    /// <summary>
    /// Reads and consumes the marker. Shape-only markers (no
    /// <c>path</c>) and unreadable or missing markers return null;
    /// the marker is mutable local cache state and never survives a
    /// read.
    /// </summary>
    public static string? TryTake(string projectPath)
    {
        string marker = PathFor(projectPath);
        try
        {
            // No marker is the common case and returns before any parse or delete.
            if (!File.Exists(marker))
            {
                return null;
            }

            string? path = null;
            // The document is disposed before the delete so its buffers are released first.
            using (JsonDocument document = JsonDocument.Parse(File.ReadAllText(marker)))
            {
                if (document.RootElement.TryGetProperty("path", out JsonElement pathElement)
                    && pathElement.ValueKind == JsonValueKind.String)
                {
                    path = pathElement.GetString();
                }
            }

            // Deletion happens for shape-only markers too, so a marker without a usable path is
            // consumed and does not come back.
            File.Delete(marker);
            // An empty or whitespace path reads the same as no path.
            return string.IsNullOrWhiteSpace(path) ? null : path;
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException or JsonException)
        {
            // Corrupt or unreadable marker: no refresh beats a failed deploy.
            return null;
        }
    }
}
