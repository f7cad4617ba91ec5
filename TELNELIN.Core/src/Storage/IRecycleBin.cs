namespace TELNELIN.Core.Storage;

/// <summary>Moves files and folders to the system's recycle bin instead of deleting them.</summary>
public interface IRecycleBin
{
    /// <summary>Moves the file or folder at <paramref name="path"/> to the recycle bin.</summary>
    void MoveToRecycleBin(string path);
}
