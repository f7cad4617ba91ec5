/*
 * Keeps the per-path Lollipop setups stored on an AvatarProject and converts between them and the
 * bridge's request, result and state types. Find locates a setup by exact path. Record and
 * RecordFromState insert or overwrite a setup from a bridge result or a reported state. Signature
 * and ReplayRequestOf read a setup back. The Journal helpers write session-journal entries for
 * applied or skipped setups.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TELNELIN.Core.Bridge;
using TELNELIN.Core.Domain;
using TELNELIN.Core.Setup;
using TELNELIN.Core.Storage;
using TELNELIN.Core.Telemetry;

namespace TELNELIN.Core.Customization;

/// <summary>
/// The persisted Lollipop story, kept as plain data and free of the UI stack.
/// </summary>
public static class LollipopRows
{
    private const string KeySeparator = "|";

    /// <summary>
    /// Comparison is ordinal and the first match wins, so paths that differ only in case are
    /// separate entries.
    /// </summary>
    public static LollipopSetup? Find(AvatarProject project, string path) =>
        project.LollipopSetups.FirstOrDefault(l => string.Equals(l.Path, path, StringComparison.Ordinal));

    public static string Signature(AvatarProject? project, string? path)
    {
        // An empty string means there is no project or path. It differs from "none", which means
        // the path has no recorded setup.
        if (project is null || path is null)
            return string.Empty;
        LollipopSetup? l = Find(project, path);
        // Every stored field, including the AppliedAt ticks, goes into the key, so re-recording
        // identical colours at a later time still changes the signature.
        return l is null
            ? "none"
            : string.Join(KeySeparator,
                l.Mode,
                l.Base,
                l.Highlight,
                l.Shadow,
                l.Tip,
                l.BodyPath ?? string.Empty,
                l.BodyMaterialIndex?.ToString(CultureInfo.InvariantCulture) ?? string.Empty,
                l.BodyFallback ? "fallback" : string.Empty,
                l.AppliedAt.UtcTicks.ToString(CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// A null or empty BodyPath gives no body pick, and a missing material index falls back to 0.
    /// </summary>
    public static BridgeLollipopBody? BodyPickOf(LollipopSetup? entry) =>
        entry?.BodyPath is { Length: > 0 } path
            ? new BridgeLollipopBody(path, entry.BodyMaterialIndex ?? 0, null, null)
            : null;

    /// <summary>A recorded setup reduced to the colours and the body pick, for a
    /// genuine-only replay.</summary>
    public static BridgeLollipopSetupRequest ReplayRequestOf(LollipopSetup entry) =>
        new(entry.Mode, new BridgeLollipopColors(entry.Base, entry.Highlight, entry.Shadow, entry.Tip),
            BodyPickOf(entry), false);

    /// <summary>The unrecorded configurator paths of the plugs under the given item roots.</summary>
    public static IReadOnlyList<string> Unrecorded(
        AvatarProject project, IEnumerable<BridgePlugInfo> plugs, IReadOnlyCollection<string> itemRoots) =>
        Unrecorded(project, plugs.Where(p =>
            p.ItemRoot is not null && itemRoots.Contains(p.ItemRoot, StringComparer.Ordinal)));

    /// <summary>The carried configurator paths with no recorded setup, over every plug —
    /// the Initialise auto-match's list.</summary>
    public static IReadOnlyList<string> Unrecorded(AvatarProject project, IEnumerable<BridgePlugInfo> plugs)
    {
        // Each path is kept once, in first-seen order, and only paths with no setup in the project
        // are returned.
        return
        [
            .. plugs
                .Where(p => p.ConfiguratorPath is { Length: > 0 })
                .Select(p => p.ConfiguratorPath!)
                .Distinct(StringComparer.Ordinal)
                .Where(path => Find(project, path) is null)
        ];
    }

    /// <summary>
    /// Creates the entry when the path has none, then overwrites every field, so a result with no
    /// body clears the stored body path and index.
    /// </summary>
    public static LollipopSetup Record(
        AvatarProject project, string path, BridgeLollipopSetupResult result, string mode, DateTimeOffset appliedAt)
    {
        LollipopSetup? entry = Find(project, path);
        if (entry is null)
        {
            entry = new LollipopSetup { Path = path };
            project.LollipopSetups.Add(entry);
        }
        entry.Mode = mode;
        entry.Base = result.Colors.Base;
        entry.Highlight = result.Colors.Highlight;
        entry.Shadow = result.Colors.Shadow;
        entry.Tip = result.Colors.Tip;
        entry.BodyPath = result.Body?.Path;
        entry.BodyMaterialIndex = result.Body?.MaterialIndex;
        // Only the exact string "poiyomi" is stored as true; any other fallback value, including
        // null, is stored as false.
        entry.BodyFallback = IsPoiyomiFallback(result.BodyFallback);
        entry.AppliedAt = appliedAt;
        return entry;
    }

    public static bool IsPoiyomiFallback(string? bodyFallback) =>
        string.Equals(bodyFallback, "poiyomi", StringComparison.Ordinal);

    /// <summary>
    /// Requires the state to report an applied setup and all four colours to pass IsHexColor;
    /// otherwise RecordFromState records nothing.
    /// </summary>
    public static bool CanRecordFromState(BridgeLollipopState state) =>
        state.Applied
        && state.Colors is { } colors
        && LollipopSetup.IsHexColor(colors.Base)
        && LollipopSetup.IsHexColor(colors.Highlight)
        && LollipopSetup.IsHexColor(colors.Shadow)
        && LollipopSetup.IsHexColor(colors.Tip);

    public static LollipopSetup? RecordFromState(AvatarProject project, BridgeLollipopState state, DateTimeOffset appliedAt)
    {
        // The second test repeats the colours check only to bind them to colors. It cannot fail
        // once CanRecordFromState has passed.
        if (!CanRecordFromState(state) || state.Colors is not { } colors)
            return null;
        LollipopSetup? entry = Find(project, state.Path);
        if (entry is null)
        {
            entry = new LollipopSetup { Path = state.Path };
            project.LollipopSetups.Add(entry);
        }
        // With no result mode string to copy, the mode comes from the state: "easy" when Specific
        // is set, "generic" otherwise.
        entry.Mode = state.Specific ? "easy" : "generic";
        entry.Base = colors.Base;
        entry.Highlight = colors.Highlight;
        entry.Shadow = colors.Shadow;
        entry.Tip = colors.Tip;
        entry.BodyPath = state.Body?.Path;
        entry.BodyMaterialIndex = state.Body?.MaterialIndex;
        entry.BodyFallback = IsPoiyomiFallback(state.BodyFallback);
        entry.AppliedAt = appliedAt;
        return entry;
    }

    public static void Journal(ISessionJournal? journal, string name, BridgeLollipopSetupResult result)
    {
        // Booleans are written as lowercase "true" or "false" and the version with the invariant
        // culture, so journal values do not vary with locale. Nothing is recorded when journal is
        // null.
        journal?.Record(JournalEventKind.Action, name, new Dictionary<string, string>
        {
            ["mode"] = result.Mode,
            ["poiyomiVersion"] = result.PoiyomiVersion.ToString(CultureInfo.InvariantCulture),
            ["presetFallback"] = result.PresetFallback ? "true" : "false",
            ["moved"] = result.Moved ? "true" : "false",
            ["scaled"] = result.Scaled ? "true" : "false"
        });
    }

    public static void JournalSkipped(ISessionJournal? journal, BridgeException ex, AppPaths? paths = null)
    {
        // Falls back to the exception's JournalCode when no reason is given. The setup log line is
        // written only when paths is supplied.
        string reason = ex.Reason ?? ex.JournalCode;
        journal?.Record(JournalEventKind.Action, "LollipopAutoMatchSkipped", new Dictionary<string, string>
        {
            ["reason"] = reason
        });
        if (paths is not null)
            SetupLog.Write(paths, $"Lollipop skin match skipped ({reason}): {ex.Message}");
    }
}
