namespace TELNELIN.Core.Bridge;

using System.Globalization;

/// <summary>
/// One rung's record of the workspace entry's scene check — the shape every retriable matrix rung returns.
/// </summary>
/// <param name="SceneClass">The active scene's relationship to the assembly scene, or null when the probe failed (<see cref="WorkspaceScene"/> names the classes).</param>
/// <param name="Dirty">Whether the active scene had unsaved modifications, or null when the probe failed.</param>
/// <param name="SceneCount">The number of loaded scenes, or null when the probe failed.</param>
/// <param name="Outcome">What the entry did about the scene.</param>
/// <param name="Error">The bridge error's journal code, present when the probe or the open failed.</param>
public sealed record WorkspaceSceneStep(
    string? SceneClass,
    bool? Dirty,
    int? SceneCount,
    WorkspaceSceneOutcome Outcome,
    string? Error = null)
{
    /// <summary>
    /// Adds the entry's own fields to a journal report's <c>data</c> payload.
    /// </summary>
    /// <param name="data">The report's data payload.</param>
    /// <returns><paramref name="data"/>, for chaining.</returns>
    public Dictionary<string, string> AddTo(Dictionary<string, string> data)
    {
        // Each optional field is written only when present, so a failed probe leaves any existing
        // scene keys in the payload untouched.
        ArgumentNullException.ThrowIfNull(data);
        if (SceneClass is { } sceneClass)
        {
            data["scene"] = sceneClass;
        }

        if (Dirty is { } dirty)
        {
            // Booleans go out as lowercase literals rather than bool.ToString's "True"/"False".
            data["sceneDirty"] = dirty ? "true" : "false";
        }

        if (SceneCount is { } count)
        {
            // Invariant culture keeps the count free of locale digit grouping or native digits.
            data["sceneCount"] = count.ToString(CultureInfo.InvariantCulture);

        }

        // The enum name with its first letter lowered, e.g. AlreadyActive becomes "alreadyActive"
        // and OpenFailed "openFailed"; this assumes every outcome name is at least one character.
        data["sceneStep"] = Outcome.ToString()[0].ToString().ToLowerInvariant() + Outcome.ToString()[1..];
        if (Error is { } journalCode)
        {
            data["sceneError"] = journalCode;
        }

        return data;
    }
}

/// <summary>
/// The assembly-scene relationship <see cref="WorkspaceScene.Classify"/> names for a scene path.
/// </summary>
public static class WorkspaceScene
{
    /// <summary>The assembly scene the workspace entry keeps active.</summary>
    public const string ScenePath = "Assets/TELNELIN.unity";

    /// <summary>The class for the assembly scene itself.</summary>
    public const string TelnelinScene = "telnelinScene";

    /// <summary>The class for a scene with no path (never saved).</summary>
    public const string Untitled = "untitled";

    /// <summary>The class for any other scene.</summary>
    public const string Other = "other";

    /// <summary>
    /// Names the assembly scene's relationship to a path (what <c>ActiveScene</c> reports), exact and case-
    /// insensitive over path separators normalised to <c>/</c>.
    /// </summary>
    public static string Classify(string? scenePath)
    {
        // Null and empty both mean a scene that was never saved.
        if (string.IsNullOrEmpty(scenePath))
        {
            return WorkspaceScene.Untitled;
        }

        // Backslashes become forward slashes first, so "Assets\\TELNELIN.unity" and "assets/telnelin.unity"
        // both classify as the assembly scene.
        var normalized = scenePath.Replace('\\', '/');
        if (!string.Equals(normalized, WorkspaceScene.ScenePath, StringComparison.OrdinalIgnoreCase))
        {
            return WorkspaceScene.Other;
        }

        return WorkspaceScene.TelnelinScene;
    }

    /// <summary>
    /// Makes the assembly scene the active scene, as the start of every matrix
    /// rung, unless it already is or the active scene has unsaved edits.
    /// </summary>
    /// <param name="bridge">The bridge to query and open through.</param>
    /// <param name="cancellationToken">Cancellation for both awaits.</param>
    /// <returns>The entry's record; its outcome says what happened (a failed open keeps the workspace scene-blind rather than blocked).</returns>
    /// <exception cref="ArgumentNullException"><paramref name="bridge"/> is null.</exception>
    /// <exception cref="OperationCanceledException">The token was canceled.</exception>
    public static async Task<WorkspaceSceneStep> EnsureActiveAsync(IUnityBridgeClient bridge, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(bridge);

        BridgeSceneState state;
        try
        {
            state = await bridge.GetSceneStateAsync(cancellationToken).ConfigureAwait(false);
        }
        catch (BridgeException exception)
        {
            // A failed probe leaves class, dirty flag and count unknown; only the journal code is
            // recorded. Cancellation is not a BridgeException and still propagates.
            return new WorkspaceSceneStep(null, null, null, WorkspaceSceneOutcome.Unread, exception.JournalCode);
        }

        var sceneClass = Classify(state.Path);
        var dirty = state.HasUnsavedChanges;
        var count = state.SceneCount;
        if (sceneClass == WorkspaceScene.TelnelinScene)
        {
            return new WorkspaceSceneStep(sceneClass, dirty, count, WorkspaceSceneOutcome.AlreadyActive);
        }

        // Unsaved edits in another scene are never discarded: the entry declines to open rather
        // than risk losing them.
        if (dirty)
        {
            return new WorkspaceSceneStep(sceneClass, dirty, count, WorkspaceSceneOutcome.KeptUnsaved);
        }

        try
        {
            var opened = await bridge.OpenSceneAsync(cancellationToken).ConfigureAwait(false);
            // A false reply from the open is read as there being no saved assembly scene to open, not
            // as a failure.
            return new WorkspaceSceneStep(sceneClass, dirty, count, opened ? WorkspaceSceneOutcome.Opened : WorkspaceSceneOutcome.NoSavedScene);
        }
        catch (BridgeException exception)
        {
            // A failed open is recorded rather than thrown, so the rung continues without the
            // scene.
            return new WorkspaceSceneStep(sceneClass, dirty, count, WorkspaceSceneOutcome.OpenFailed, exception.JournalCode);
        }
    }
}
