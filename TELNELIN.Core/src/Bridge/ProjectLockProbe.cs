using System.Runtime.Versioning;
using TELNELIN.Core.Storage;

namespace TELNELIN.Core.Bridge;

/// <summary>
/// One process holding a project open, in the shape the ownership vocabulary speaks:
/// kind, and when known when it began. Names live on the Unity surface, not here —
/// <c>TELNELIN.Core</c> carries no launcher DTOs.
/// </summary>
/// <param name="ProcessId">The holder's pid.</param>
/// <param name="Kind">What holds: the lock file itself, or an open handle on the project.</param>
/// <param name="StartedAt">When the process began — the warning's proof it began before we looked.</param>
public sealed record ProjectLockHolder(
    int ProcessId,
    LockHolderKind Kind,
    DateTimeOffset? StartedAt);

/// <summary>
/// Whether anything has a project open — the evidence behind "Unity is not running". A file on
/// disk is not that evidence: Unity never deletes its lock file, the lock belongs to the process
/// and is gone the instant the process is.
/// </summary>
[SupportedOSPlatform("windows")]
public sealed class ProjectLockProbe : IProjectLockProbe
{
    /// <summary>
    /// The current process's id, passed on so the holder query leaves this process out of its
    /// results.
    /// </summary>
    private readonly int _selfProcessId;

    /// <summary>Windows only, matching <see cref="WindowsFolderLockInspector"/>.</summary>
    public ProjectLockProbe() : this(Environment.ProcessId)
    {
    }

    /// <summary>
    /// Takes the id directly so a caller can fix which process counts as itself.
    /// </summary>
    internal ProjectLockProbe(int selfProcessId) => _selfProcessId = selfProcessId;

    /// <summary>
    /// The lock file sits under the project's Temp folder; both Probe and Holders look at this one
    /// path.
    /// </summary>
    internal static string LockFilePath(string projectPath) => Path.Combine(projectPath, "Temp", "UnityLockfile");

    public ProjectLockState Probe(string projectPath)
    {
        // An empty path would resolve the lock file relative to the working directory, so it is
        // rejected up front.
        ArgumentException.ThrowIfNullOrEmpty(projectPath);
        var lockFile = LockFilePath(projectPath);
        if (!File.Exists(lockFile)) return ProjectLockState.Absent;

        try
        {
            // Read access, never write: the probe mutates nothing under the project. Holding the
            // result open just long enough to say which it was.
            using FileStream _ = new(lockFile, FileMode.Open, FileAccess.Read, FileShare.None);
            // An exclusive open succeeded, so no other process has the file open right now.
            return ProjectLockState.Free;
        }
        catch (Exception e) when (e is FileNotFoundException or DirectoryNotFoundException)
        {
            // Gone between the check and the open: clean.
            return ProjectLockState.Absent;
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            // The exclusive open was refused because another process has the file open. Access
            // denied is also read as held.
            return ProjectLockState.Held;
        }
    }

    /// <summary>
    /// Empty when there is no lock file. Otherwise it lists whatever the holder query reports for
    /// that file, excluding this process.
    /// </summary>
    public IReadOnlyList<ProjectLockHolder> Holders(string projectPath)
    {
        ArgumentException.ThrowIfNullOrEmpty(projectPath);
        var lockFile = LockFilePath(projectPath);
        if (!File.Exists(lockFile)) return [];

        List<ProjectLockHolder> holders = [];

        // Scope the query to the file that decided the answer.
        holders.AddRange(WindowsFolderLockInspector
            .QueryRestartManager([lockFile], _selfProcessId)
            .Select(holder => new ProjectLockHolder(holder.ProcessId, holder.Kind, holder.StartedAt)));

        // Wrapped read-only so callers cannot add to the list.
        return holders.AsReadOnly();
    }
}
