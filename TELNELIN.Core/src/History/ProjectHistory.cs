using TELNELIN.Core.Domain;
using TELNELIN.Core.Storage;
using LiteDB;
namespace TELNELIN.Core.History;

/// <summary>
/// One project's snapshots, oldest to newest, with a cursor on the current one.
///
/// A new editing step while the cursor is behind the end DISCARDS the redo
/// tail: a bench has one line of work, not a tree of them.
///
/// A group is one user act that fires several HISTORY COMMITS. While it is open, commits
/// on the flow that opened it become one step carrying the group's own step; a commit
/// from any other flow is recorded as usual and marks the group as interleaved.
/// </summary>
public sealed class ProjectHistory
{
    public const int DefaultCap = 64;

    public static readonly TimeSpan DefaultCoalesceWindow = TimeSpan.FromSeconds(1.5);

    /// <summary>
    /// AsyncLocal follows the async flow that opened a group, so commits from other flows can be
    /// told apart from the group's own.
    /// </summary>
    private static readonly AsyncLocal<object?> FlowToken = new();

    HistoryStep? _group;
    Entry? _groupEntry;
    object? _groupToken;
    bool _groupInterleaved;

    private readonly object _gate = new();
    private readonly List<Entry> _entries = new();
    private int _cursor = -1;

    public ProjectHistory(Guid projectId, int cap = DefaultCap, TimeSpan? coalesceWindow = null)
    {
        // Cap below 2 would leave no room for a state beneath the current one, so undo could never
        // run.
        ArgumentOutOfRangeException.ThrowIfLessThan(cap, 2);

        ProjectId = projectId;
        Cap = cap;
        CoalesceWindow = coalesceWindow ?? DefaultCoalesceWindow;
    }

    public Guid ProjectId { get; }
    public int Cap { get; }
    public TimeSpan CoalesceWindow { get; }

    public event EventHandler? Changed;

    public IReadOnlyList<HistoryStep> Steps
    {
        get
        {
            lock (_gate)
            {
                return [.. _entries.Select(e => e.Step)];
            }
        }
    }

    public int Cursor
    {
        get
        {
            lock (_gate)
            {
                return _cursor;
            }
        }
    }

    public int Count
    {
        get
        {
            lock (_gate)
            {
                return _entries.Count;
            }
        }
    }

    public bool IsEmpty => Count == 0;

    public bool CanUndo
    {
        get
        {
            lock (_gate)
            {
                // Undo and redo are blocked while a group is open, because moving the cursor
                // mid-group would split the group's work.
                return _group is null && _cursor > 0;
            }
        }
    }

    public bool CanRedo
    {
        get
        {
            lock (_gate)
            {
                return _group is null && _cursor >= 0 && _cursor < _entries.Count - 1;
            }
        }
    }

    public bool IsGrouping
    {
        get
        {
            lock (_gate)
            {
                return _group is not null;
            }
        }
    }

    public bool IsReachable(int index)
    {
        lock (_gate)
        {
            return index >= 0 && index < _entries.Count;
        }
    }

    /// Marks the OPENED state as the first entry; does nothing once any entry exists.
    public void Seed(AvatarProject before, DateTimeOffset at)
    {
        ArgumentNullException.ThrowIfNull(before);

        lock (_gate)
        {
            if (_entries.Count > 0)
            {
                return;
            }
            _entries.Add(new Entry(new HistoryStep(HistoryStepKind.Opened, "", "") { At = at }, Capture(before)));
            _cursor = 0;
        }

        Changed?.Invoke(this, EventArgs.Empty);
    }

    /// One user act that fires several history commits: those on the flow that opened the
    /// group become ONE step taken from THIS value. A second Group while one is
    /// already open is a no-op returning a handle that owns nothing.
    public HistoryGroup Group(HistoryStep step)
    {
        ArgumentNullException.ThrowIfNull(step);

        lock (_gate)
        {
            if (_group is not null)
            {
                return new HistoryGroup(this, owns: false);
            }
            _group = step;
            _groupEntry = null;
            _groupToken = new object();
            _groupInterleaved = false;
            FlowToken.Value = _groupToken;
        }

        Changed?.Invoke(this, EventArgs.Empty);
        return new HistoryGroup(this, owns: true);
    }

    /// Drops the entries past the cursor.
    public void DiscardRedo()
    {
        lock (_gate)
        {
            if (_cursor < 0 || _cursor >= _entries.Count - 1)
            {
                return;
            }
            _entries.RemoveRange(_cursor + 1, _entries.Count - _cursor - 1);
        }
        Changed?.Invoke(this, EventArgs.Empty);
    }

    /// Records a committed step. Cut here, not passed in, because snapshotting a
    /// different instance than the one being saved would be a bug with no symptom.
    public void Record(AvatarProject after, HistoryStep step)
    {
        ArgumentNullException.ThrowIfNull(after);
        ArgumentNullException.ThrowIfNull(step);

        lock (_gate)
        {
            // Any redo tail is dropped before recording; with cursor 2 of 5 entries, entries 3 and
            // 4 go.
            if (_cursor < _entries.Count - 1)
            {
                _entries.RemoveRange(_cursor + 1, _entries.Count - _cursor - 1);
            }

            BsonDocument snapshot = Capture(after);
            // Looked up by reference because entries are records, and records with equal values
            // would otherwise match.
            int groupIndex = _entries.FindIndex(e => ReferenceEquals(e, _groupEntry));
            bool onGroupedFlow = _group is not null && FlowToken.Value == _groupToken;

            // Replacing in place happens only when the group's entry is still current; otherwise
            // the redo tail is gone or other work sits above it.
            if (onGroupedFlow && groupIndex >= 0 && groupIndex == _cursor)
            {
                // The group's entry is still current: a further turn replaces its snapshot
                // and keeps its step.
                _groupEntry = _entries[groupIndex] with { Snapshot = snapshot };
                _entries[groupIndex] = _groupEntry;
            }
            else if (onGroupedFlow)
            {
                // The group's entry is away from the cursor, or not recorded yet: it moves to
                // the end under the group's step, keeping the time it was first recorded.
                DateTimeOffset at = step.At;
                if (groupIndex >= 0)
                {
                    at = _entries[groupIndex].Step.At;
                    _entries.RemoveAt(groupIndex);
                }
                // A group with no entry yet takes this commit's time.
                _groupEntry = new Entry(_group with { At = at }, snapshot);
                _entries.Add(_groupEntry);
                _cursor = _entries.Count - 1;
            }
            else if (_cursor >= 0 && Coalesces(_entries[_cursor].Step, step))
            {
                // Coalescing replaces the current entry's step too, so the merge window slides:
                // edits 1s apart keep merging past 1.5s in total.
                _entries[_cursor] = new Entry(step, snapshot);
            }
            else
            {
                _entries.Add(new Entry(step, snapshot));
                _cursor = _entries.Count - 1;
            }

            // A commit from another flow after the group's entry landed means the group's
            // work no longer sits alone beneath the cursor.
            if (!onGroupedFlow && groupIndex >= 0)
            {
                _groupInterleaved = true;
            }

            // Trimming from the front shifts every index; the cursor drops with it. Cap 64 with 65
            // entries removes index 0 and moves cursor 64 to 63.
            while (_entries.Count > Cap)
            {
                _entries.RemoveAt(0);
                _cursor--;
            }
        }

        Changed?.Invoke(this, EventArgs.Empty);
    }

    /// Re-cuts the snapshot at the cursor when in-memory state was materialised
    /// rather than committed.
    public void Refresh(AvatarProject current)
    {
        ArgumentNullException.ThrowIfNull(current);

        lock (_gate)
        {
            if (_cursor < 0)
            {
                return;
            }
            Entry refreshed = _entries[_cursor] with { Snapshot = Capture(current) };
            // A refreshed group entry is a new record, so the group reference has to follow it or
            // later lookups would miss it.
            if (ReferenceEquals(_entries[_cursor], _groupEntry))
            {
                _groupEntry = refreshed;
            }
            _entries[_cursor] = refreshed;
        }
    }

    public AvatarProject Snapshot(int index)
    {
        BsonDocument document;
        lock (_gate)
        {
            ArgumentOutOfRangeException.ThrowIfNegative(index);
            ArgumentOutOfRangeException.ThrowIfGreaterThanOrEqual(index, _entries.Count);
            document = _entries[index].Snapshot;
        }

        // Each call maps a fresh project from the stored document, so callers can change it
        // without touching the snapshot.
        return TelnelinDatabase.Mapper.ToObject<AvatarProject>(document);
    }

    /// Points the cursor at an already-present snapshot. Restoring it is
    /// the caller's business - it has to save and sync, which this can't.
    public void MoveTo(int index)
    {
        lock (_gate)
        {
            if (!IsReachableUnlocked(index))
            {
                throw new ArgumentOutOfRangeException(
                    nameof(index),
                    $"history index {index} is not reachable (count {_entries.Count})");
            }
            _cursor = index;
        }
        Changed?.Invoke(this, EventArgs.Empty);
    }

    /// Forgets every snapshot and any open group.
    public void Clear()
    {
        lock (_gate)
        {
            _entries.Clear();
            _cursor = -1;
            _group = null;
            _groupEntry = null;
            _groupToken = null;
            _groupInterleaved = false;
        }
        Changed?.Invoke(this, EventArgs.Empty);
    }

    bool IsReachableUnlocked(int index) => index >= 0 && index < _entries.Count;

    bool Coalesces(HistoryStep previous, HistoryStep next) =>
        previous.Kind != HistoryStepKind.Opened
        && string.Equals(previous.CoalesceKey, next.CoalesceKey, StringComparison.Ordinal)
        && next.At - previous.At <= CoalesceWindow;

    static BsonDocument Capture(AvatarProject project) => TelnelinDatabase.Mapper.ToDocument(project);

    /// Closes the group. Only the flow that opened it clears its flow token.
    internal void EndGroup()
    {
        lock (_gate)
        {
            // Only the opening flow's token is cleared; disposing from another flow leaves that
            // flow's value untouched.
            if (FlowToken.Value == _groupToken)
            {
                FlowToken.Value = null;
            }
            _group = null;
            _groupEntry = null;
            _groupToken = null;
            _groupInterleaved = false;
        }

        Changed?.Invoke(this, EventArgs.Empty);
    }

    /// The restore point an UNDO of this group should land on: the entry just beneath the
    /// group's own entry, or null when the group is the oldest step (there is nothing beneath
    /// it), has not landed, or another commit landed after it.
    internal int? GroupBefore()
    {
        lock (_gate)
        {
            int entryIndex = GroupEntryIndex();
            // Index 0 yields null because no state exists beneath it, and interleaving means the
            // entry beneath is no longer the group's only starting point.
            return entryIndex > 0 && !_groupInterleaved ? entryIndex - 1 : null;
        }
    }

    /// Whether a commit landed the group's entry.
    internal bool GroupLanded()
    {
        lock (_gate)
        {
            return GroupEntryIndex() >= 0;
        }
    }

    int GroupEntryIndex() =>
        _groupEntry is not null ? _entries.FindIndex(e => ReferenceEquals(e, _groupEntry)) : -1;

    private sealed record Entry(HistoryStep Step, BsonDocument Snapshot);
}
