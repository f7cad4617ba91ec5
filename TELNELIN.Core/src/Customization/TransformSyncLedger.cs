using System.Collections.Concurrent;
using TELNELIN.Core.Domain;

namespace TELNELIN.Core.Customization;

/// <summary>
/// The transform settle ledger. Every transform verb's applied whole-set lands here, keyed to the scene
/// identity of the project it was applied to.
/// </summary>
internal sealed class TransformSyncLedger
{
    /// <summary>The entry for a project's scene. A new scene identity discards everything the old one landed
    /// with, so a reload never carries stale landings into a scene that holds none of them.</summary>
    public Entry On(Guid projectId, SceneKey scene)
    {
        // A null scene would otherwise be stored and later compared as equal to nothing.
        ArgumentNullException.ThrowIfNull(scene);
        // Record equality on SceneKey compares process ID, generation and composition, so a bridge
        // restart, a scene regeneration or any composition change each yields a fresh, empty
        // entry.
        return _entries.AddOrUpdate(
            projectId,
            _ => new Entry(scene),
            (_, kept) => kept.Scene == scene ? kept : new Entry(scene));
    }

    /// <summary>A project leaves the session (close); its entry is dropped.</summary>
    public void Forget(Guid projectId) => _entries.TryRemove(projectId, out _);

    /// <summary>The composition part of a scene identity: base asset, prefab path and instance name, the
    /// applied outfits in order (prefab path, instance name and application time), the standard socket set,
    /// and the lollipop setup paths, one per line.
    /// </summary>
    public static string CompositionOf(AvatarProject project)
    {
        ArgumentNullException.ThrowIfNull(project);
        // Missing base fields become empty lines rather than being skipped, so every field keeps
        // its fixed line position.
        var lines = new List<string> { project.BaseAssetId?.ToString("N") ?? string.Empty, project.BasePrefabPath ?? string.Empty, project.BaseInstanceName ?? string.Empty };
        // Including the application time means re-applying the same outfit changes the key even
        // with identical paths.
        lines.AddRange(project.AppliedOutfits.Select(o => o.PrefabPath + "@" + o.InstanceName + "@" + o.AppliedAt.UtcTicks));
        lines.Add(project.StandardSocketSet is { } sockets ? string.Join(",", sockets.Names) : string.Empty);
        lines.AddRange(project.LollipopSetups.Select(l => l.Path));
        return string.Join("\n", lines);
    }

    private readonly ConcurrentDictionary<Guid, Entry> _entries = new();

    /// <summary>
    /// The scene identity a ledger entry is scoped to: the bridge process ID, the scene generation that process
    /// reached, and the composition key.
    /// </summary>
    public sealed record SceneKey(int ProcessId, int Generation, string Composition);

    /// <summary>Which list a transform verb applies.</summary>
    public enum Verb { Anchors, Sockets, SocketOverrides, PlugOverrides }

    /// <summary>One scene identity's applied-state table, holding the last landed list per verb.</summary>
    public sealed class Entry
    {
        /// <summary>
        /// One slot per Verb value; the array size must grow if a verb is added.
        /// </summary>
        private readonly object?[] _landed = new object?[4];

        public Entry(SceneKey scene) => Scene = scene;

        public SceneKey Scene { get; }

        public void Landed<T>(Verb verb, IReadOnlyList<T> specs)
        {
            ArgumentNullException.ThrowIfNull(specs);
            // A volatile write lets a reader on another thread see the whole list without a lock;
            // a later landing for the same verb replaces the earlier one.
            Volatile.Write(ref _landed[(int)verb], specs);
        }

        /// <summary>Whether the verb's last landed list holds the same specs, in the same order.</summary>
        public bool Unchanged<T>(Verb verb, IReadOnlyList<T> specs)
            => Volatile.Read(ref _landed[(int)verb]) is IReadOnlyList<T> landed && landed.SequenceEqual(specs);
    }
}
