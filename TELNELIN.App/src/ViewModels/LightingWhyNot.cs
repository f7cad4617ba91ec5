namespace TELNELIN.App.ViewModels;

/// <summary>
/// Why the Lighting sub-tabs' Save / Revert buttons and effect controls are dimmed. Shared so
/// the tabs cannot disagree.
/// </summary>
public static class LightingWhyNot
{
    /// <summary>
    /// Save and Revert both wait on unsaved changes and differ only in wording.
    /// </summary>
    public const string NothingToSaveKey = "DisabledReason_LightingNothingToSave";
    public const string NothingToUndoKey = "DisabledReason_LightingNothingToUndo";

    /// <summary>Every per-look effect is toggled off.</summary>
    public const string EffectsOffKey = "DisabledReason_LightingEffectsOff";

    public static ReasonKey? Save(bool dirty) =>
        !dirty ? new ReasonKey(NothingToSaveKey) : null;

    public static ReasonKey? Revert(bool dirty) =>
        !dirty ? new ReasonKey(NothingToUndoKey) : null;

    /// <summary>
    /// One flag dims every effect control together.
    /// </summary>
    public static ReasonKey? Effect(bool effectsOn) => !effectsOn ? new ReasonKey(EffectsOffKey) : null;
}
