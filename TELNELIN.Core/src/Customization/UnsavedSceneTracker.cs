using System.Collections.Concurrent;
using TELNELIN.Core.Domain;

namespace TELNELIN.Core.Customization;

/// <summary>Counts scene-mutating work on each project so completions can be compared across awaits.</summary>
public sealed class UnsavedSceneTracker
{
    /// <summary>
    /// Counts are never decremented or removed, so a count only grows and equality with a snapshot
    /// means no write happened in between.
    /// </summary>
    private readonly ConcurrentDictionary<Guid, long> _writes = new();

    /// The number of unsaved writes counted for the project so far.
    public long Generation(Guid projectId) => _writes.GetValueOrDefault(projectId);

    /// Every project this process has marked since it started, order unspecified.
    public IReadOnlyCollection<Guid> MarkedProjects => _writes.Keys.ToArray();

    /// <summary>
    /// Counts the write and accumulates <paramref name="area"/> on the record's unsaved edits so a later
    /// body reload replays exactly the areas that changed.
    /// </summary>
    public void MarkUnsaved(AvatarProject record, SceneEditAreas area)
    {
        ArgumentNullException.ThrowIfNull(record);
        // The first write stores 1, so a Generation of 0 means no write was ever counted.
        _writes.AddOrUpdate(record.Id, 1, static (_, count) => count + 1);
        // Areas only accumulate here. Only MarkSaved clears them, and it clears all areas at once.
        record.UnsavedSceneEdits |= area;
    }

    /// Clears the record's unsaved edits unless another write was counted since <paramref name="generationBeforeSave"/>.
    public bool MarkSaved(AvatarProject record, long generationBeforeSave)
    {
        ArgumentNullException.ThrowIfNull(record);
        // A write counted during the save changes the count, so the flags are kept. Example:
        // snapshot 3, a write during the save makes it 4, and this returns false.
        if (Generation(record.Id) != generationBeforeSave) return false;
        record.UnsavedSceneEdits = SceneEditAreas.None;
        return true;
    }

    /// Fires once per write with the record as it stands afterwards.
    public event Action<AvatarProject>? Recorded;

    public void Record(AvatarProject record, SceneEditAreas area, bool saved, long generationBeforeSave)
    {
        // Whether MarkSaved actually cleared the flags is ignored. Recorded fires either way.
        if (saved) MarkSaved(record, generationBeforeSave);
        else MarkUnsaved(record, area);
        Recorded?.Invoke(record);
    }
}
