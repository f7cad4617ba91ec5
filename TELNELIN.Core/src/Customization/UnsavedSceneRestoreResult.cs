using TELNELIN.Core.Domain;

namespace TELNELIN.Core.Customization;

/// <summary>
/// What restoring the unsaved scene did: its outcome, the areas it restored, and the
/// areas still pending.
/// </summary>
public sealed record UnsavedSceneRestoreResult(
    UnsavedSceneRestoreOutcome Outcome,
    SceneEditAreas Areas,
    SceneEditAreas Pending)
{
    /// <summary>Nothing loaded, so no detection ran, so no notice may show.</summary>
    public static readonly UnsavedSceneRestoreResult Nothing =
        new(UnsavedSceneRestoreOutcome.Nothing, SceneEditAreas.None, SceneEditAreas.None);

    /// <summary>
    /// Only a pending restore shows a notice. Settled restores and empty ones never show a notice,
    /// even when Settled restored areas.
    /// </summary>
    public bool ShowsNotice => Outcome == UnsavedSceneRestoreOutcome.Pending;
}
