namespace TELNELIN.Core.Storage;

/// <summary>Finds the processes that hold files inside a folder open.</summary>
public interface IFolderLockInspector
{
    /// <summary>The processes holding something inside <paramref name="folderPath"/>; empty when none.</summary>
    IReadOnlyList<LockHolder> FindLockHolders(string folderPath);
}
