/*
 * Hands out one ProjectHistory per project id, built on first request with the cap and window
 * given here. Forget drops it, so a later HistoryOf starts empty.
 */
using System.Collections.Concurrent;
using TELNELIN.Core.Domain;
namespace TELNELIN.Core.History;

/// <summary>
/// One ProjectHistory per project id.
/// </summary>
public sealed class ProjectHistories : IProjectHistories
{
    int cap;
    TimeSpan? coalesceWindow;
    private readonly ConcurrentDictionary<Guid, ProjectHistory> _histories = new();

    /// <summary>
    /// Cap is not checked here; below 2, HistoryOf throws when it builds a history.
    /// </summary>
    public ProjectHistories(int cap = ProjectHistory.DefaultCap, TimeSpan? coalesceWindow = null)
    {
        this.cap = cap;
        this.coalesceWindow = coalesceWindow;
    }

    public ProjectHistory HistoryOf(Guid projectId) =>
        _histories.GetOrAdd(projectId, id => new ProjectHistory(id, cap, coalesceWindow));

    public void Forget(Guid projectId) => _histories.TryRemove(projectId, out _);
}
