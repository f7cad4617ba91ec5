namespace TELNELIN.App.ViewModels;

/// <summary>
/// Why the Material Studio's controls are waiting. One reason key per gate.
/// </summary>
public static class MaterialStudioWhyNot
{
    /// <summary>
    /// Each gate maps one flag to one key; null means that gate is open.
    /// </summary>
    public const string SectionOffKey = "DisabledReason_MaterialStudioSectionOff";
    public const string LockedKey = "DisabledReason_MaterialStudioLocked";
    public const string UnlockingKey = "DisabledReason_MaterialStudioUnlocking";
    public const string RelinkingKey = "DisabledReason_MaterialStudioRelinking";

    /// <summary>The card's section switch is OFF.</summary>
    public static ReasonKey? Section(bool switchedOn) =>
        !switchedOn ? new ReasonKey(SectionOffKey) : null;

    /// <summary>The card's content is locked.</summary>
    public static ReasonKey? Content(bool locked) =>
        locked ? new ReasonKey(LockedKey) : null;

    /// <summary>
    /// Unlock and Relink each show their own reason only while that operation is running.
    /// </summary>
    public static ReasonKey? Unlock(bool running) =>
        running ? new ReasonKey(UnlockingKey) : null;

    public static ReasonKey? Relink(bool running) =>
        running ? new ReasonKey(RelinkingKey) : null;
}
