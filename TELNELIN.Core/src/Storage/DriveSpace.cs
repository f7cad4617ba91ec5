namespace TELNELIN.Core.Storage;

/// <summary>Reads how much room the drive holding a path has left.</summary>
public interface IFreeSpaceReader
{
    /// <summary>Free bytes on the drive of <paramref name="path"/>; null when it cannot be read.</summary>
    long? FreeBytes(string path);
}

/// <summary>Free space of a path's drive, and the shortfall against what a step needs.</summary>
public static class DriveSpace
{
    /// <summary>The reader over the real drives.</summary>
    public static IFreeSpaceReader Default { get; } = new SystemReader();

    /// <summary>Free bytes on the drive of <paramref name="path"/>; null when it cannot be read.</summary>
    public static long? Read(string path)
    {
        try
        {
            var root = Path.GetPathRoot(Path.GetFullPath(path));
            return string.IsNullOrEmpty(root) ? null : new DriveInfo(root).AvailableFreeSpace;
        }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException or ArgumentException or NotSupportedException)
        {
            return null;
        }
    }

    /// <summary>The shortfall when the drive of <paramref name="path"/> has less than
    /// <paramref name="neededBytes"/> free; null when it has room or cannot be read.</summary>
    public static DiskShortfall? Shortfall(IFreeSpaceReader reader, string path, long neededBytes)
    {
        ArgumentNullException.ThrowIfNull(reader);
        return reader.FreeBytes(path) is { } free && free < neededBytes
            ? new DiskShortfall(Path.GetPathRoot(Path.GetFullPath(path)) ?? path, free, neededBytes)
            : null;
    }

    private sealed class SystemReader : IFreeSpaceReader
    {
        public long? FreeBytes(string path) => Read(path);
    }
}

/// <summary>How much room the editor needs to open a project.</summary>
public static class EditorDiskCheck
{
    /// <summary>A first open, with no Library folder yet, imports every asset.</summary>
    public const long FirstOpenBytes = 5L * 1024 * 1024 * 1024;

    /// <summary>A project the editor has opened before only refreshes its Library.</summary>
    public const long ReopenBytes = 1L * 1024 * 1024 * 1024;

    /// <summary>The room the editor needs to open the project at <paramref name="projectPath"/>.</summary>
    public static long NeededBytes(string projectPath) =>
        Directory.Exists(Path.Combine(projectPath, "Library")) ? ReopenBytes : FirstOpenBytes;
}
