namespace TELNELIN.Core.Storage;

/// <summary>The recycle bin could not take a file or folder because something still holds it open.</summary>
public sealed class RecycleBinInUseException : IOException
{
    public RecycleBinInUseException(string path, Exception inner)
        : base($"'{path}' is in use and could not be moved to the recycle bin", inner) => Path = path;

    /// <summary>The file or folder that was in use.</summary>
    public string Path { get; }
}
