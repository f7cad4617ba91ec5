namespace TELNELIN.App.ViewModels;

/// <summary>
/// Why the Transform tab's field toggles and Lollipop dials are dimmed.
/// </summary>
public static class TransformWhyNot
{
    /// <summary>
    /// Each reason is null when its flag is off, leaving the control enabled.
    /// </summary>
    public const string LockedKey = "DisabledReason_TransformLocked";
    public const string LollipopBusyKey = "DisabledReason_TransformLollipopBusy";
    public const string StandardSocketsBusyKey = "DisabledReason_TransformStandardSocketsBusy";

    /// <summary>A Materials field toggle is locked because another operation is using the avatar.</summary>
    public static ReasonKey? Field(bool locked) =>
        locked ? new ReasonKey(LockedKey) : null;

    public static ReasonKey? Lollipop(bool busy) =>
        busy ? new ReasonKey(LollipopBusyKey) : null;

    public static ReasonKey? StandardSockets(bool busy) =>
        busy ? new ReasonKey(StandardSocketsBusyKey) : null;
}
