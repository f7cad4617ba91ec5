namespace TELNELIN.App.ViewModels;

/// <summary>Why-not texts for the lighting-preset chip row.</summary>
public static class LightingPresetWhyNot
{
    /// <summary>Save's only veto: no name to give the file.</summary>
    public const string NameNeededKey = "DisabledReason_LightingPresetNameNeeded";

    /// <summary>Save's only veto.</summary>
    public static ReasonKey? Save(string name)
        => string.IsNullOrWhiteSpace(name) ? new ReasonKey(NameNeededKey) : null;
}
