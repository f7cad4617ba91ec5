namespace TELNELIN.Core.Bridge;

// One runtime question with a mirror in C#, named after it.
public interface IProjectLockProbe
{
    /// <summary>
    /// Absent means no lock file, Free means a lock file with no holder, and Held means some
    /// process has it.
    /// </summary>
    ProjectLockState Probe(string projectPath);

    /// <summary>
    /// Empty when no process holds the lock.
    /// </summary>
    IReadOnlyList<ProjectLockHolder> Holders(string projectPath);

}
