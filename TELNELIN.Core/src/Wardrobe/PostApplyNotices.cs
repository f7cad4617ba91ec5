namespace TELNELIN.Core.Wardrobe;

/// <summary>One watched moment from an apply — a fact the UI must not silently drop.</summary>
public abstract record PostApplyNotice(Guid ProjectId);

public sealed record EditorToolNotice(Guid ProjectId, string ToolName, string ItemName) : PostApplyNotice(ProjectId);

public sealed record MissingScriptsStrippedNotice(Guid ProjectId, string AvatarName, string BaseName, int Count) : PostApplyNotice(ProjectId);

public sealed record EarlierBaseFilesKeptNotice(Guid ProjectId, string AvatarName, string BaseName) : PostApplyNotice(ProjectId);

/// <summary>
/// Holds apply notices per project until the user dismisses them; safe to call from several
/// threads.
/// </summary>
public sealed class PostApplyNotices
{
    private readonly object _gate = new();
    private readonly List<PostApplyNotice> _pending = new();

    public event EventHandler? Changed;

    public IReadOnlyList<PostApplyNotice> Pending
    {
        get
        {
            lock (_gate)
            {
                // Hands out a copy so callers can enumerate while other threads report or dismiss.
                return _pending.ToArray();
            }
        }
    }

    /// <summary>The still-undismissed notices of one project, oldest first.</summary>
    public IReadOnlyList<PostApplyNotice> PendingFor(Guid? projectId)
    {
        if (projectId is not { } id)
        {
            return Array.Empty<PostApplyNotice>();
        }

        lock (_gate)
        {
            return _pending.Where(n => n.ProjectId == id).ToList();
        }
    }

    public void Report(PostApplyNotice notice)
    {
        ArgumentNullException.ThrowIfNull(notice);
        lock (_gate)
        {
            _pending.Add(notice);
        }

        // Raised outside the lock so handlers can read Pending without deadlocking.
        Changed?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>Removes exactly the notices the user was shown — any newer one stays for the next change.</summary>
    public void Dismiss(IReadOnlyCollection<PostApplyNotice> shown)
    {
        ArgumentNullException.ThrowIfNull(shown);
        int removed;
        lock (_gate)
        {
            // Matches by reference, since equal records from separate applies are separate notices
            // and an unshown twin must stay.
            removed = _pending.RemoveAll(n => shown.Any(s => ReferenceEquals(s, n)));
        }

        // No event when nothing was removed, such as a repeated dismiss.
        if (removed > 0)
        {
            Changed?.Invoke(this, EventArgs.Empty);
        }
    }
}
