namespace TELNELIN.App.ViewModels;

/// <summary>Why-not texts for the material-preset chip row.</summary>
public static class MaterialPresetWhyNot
{
    /// <summary>Save current: the preset library hasn't loaded.</summary>
    public const string NoLibraryKey = "DisabledReason_MaterialPresetNoLibrary";

    /// <summary>Save current: the material is locked.</summary>
    public const string LockedKey = "DisabledReason_MaterialPresetLocked";

    /// <summary>Save current: the material's shader is unknown.</summary>
    public const string UnknownShaderKey = "DisabledReason_MaterialPresetUnknownShader";

    /// <summary>Apply / Links: no preset chip has been picked.</summary>
    public const string PickPresetKey = "DisabledReason_MaterialPresetPickPreset";

    /// <summary>Apply / Links: the picked preset has no applicable setting left.</summary>
    public const string NothingFitsKey = "DisabledReason_MaterialPresetNothingFits";

    /// <summary>Apply: nothing is ticked.</summary>
    public const string TickTargetKey = "DisabledReason_MaterialPresetTickTarget";

    /// <summary>The target shader doesn't apply.</summary>
    public const string TargetShaderKey = "DisabledReason_MaterialPresetTargetShader";

    /// <summary>Save edited: no name to give the file.</summary>
    public const string NameNeededKey = "DisabledReason_MaterialPresetNameNeeded";

    /// <summary>Save edited: no setting is ticked and it isn't a rename.</summary>
    public const string TickSettingKey = "DisabledReason_MaterialPresetTickSetting";

    /// <summary>Save current, the row's availability gate.</summary>
    public static ReasonKey? SaveCurrent(bool libraryLoaded, bool locked, bool shaderKnown) =>
        !libraryLoaded ? new(NoLibraryKey) : locked ? new(LockedKey) : !shaderKnown ? new(UnknownShaderKey) : null;

    /// <summary>Apply, the definition's own availability gate.</summary>
    public static ReasonKey? Apply(bool presetPicked, int applicable, int ticked) =>
        Links(presetPicked, applicable) is { } link ? (ReasonKey?)link
        : ticked == 0 ? new(TickTargetKey)
        : null;

    /// <summary>The Links chips' gate.</summary>
    public static ReasonKey? Links(bool presetPicked, int applicable) =>
        !presetPicked ? new(PickPresetKey) : applicable == 0 ? new(NothingFitsKey) : null;

    /// <summary>The target shader's gate.</summary>
    public static ReasonKey? Target(bool applicable) => applicable ? null : new(TargetShaderKey);

    /// <summary>Save edited's three-way veto.</summary>
    public static ReasonKey? SaveEdited(string name, bool renameOnly, bool settingTicked) =>
        string.IsNullOrWhiteSpace(name) ? new(NameNeededKey)
        : renameOnly || settingTicked ? null
        : new(TickSettingKey);
}
