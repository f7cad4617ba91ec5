using TELNELIN.Core.Domain;

namespace TELNELIN.Core.History;

// `Commit` finalises the blob (the meta binding); `CommitInFlight` persists an interrupted domain the caller restores (or deliberately
// leaves behind).
public interface IProjectCommitter
{
    /// <summary>
    /// Commit adds a history step; CommitQuietly saves without adding one.
    /// </summary>
    void Commit(AvatarProject project, HistoryStep historyStep);

    void CommitQuietly(AvatarProject project);

    void CommitInFlight(AvatarProject project);

    /// <summary>
    /// Index is the history position being restored, so the saved project and the history agree on
    /// where it stands.
    /// </summary>
    void CommitRestored(AvatarProject project, int index);

}
