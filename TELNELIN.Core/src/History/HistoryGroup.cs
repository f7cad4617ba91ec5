namespace TELNELIN.Core.History;

/// <summary>
/// A handle onto one project's open history group. Only the handle that opened the
/// group owns it, and disposing that handle ends the group.
/// </summary>
public sealed class HistoryGroup : IDisposable
{
    private readonly ProjectHistory _history;
    private readonly bool _owns;
    private int _disposed;

    internal HistoryGroup(ProjectHistory history, bool owns)
    {
        _history = history;
        _owns = owns;
    }

    /// The cursor position a mid-group undo should restore, or null when it cannot sanely
    /// name one - the group is the oldest step, or another commit has landed over its work.
    public int? Before => _history.GroupBefore();

    /// Whether commits made inside the group landed under its own name - false when
    /// nothing was committed.
    public bool Landed => _history.GroupLanded();

    public void Dispose()
    {
        // Interlocked makes a repeated or concurrent Dispose end the group only once; a handle
        // that doesn't own the group never ends it.
        if (_owns && Interlocked.Exchange(ref _disposed, 1) == 0)
        {
            _history.EndGroup();
        }
    }
}
