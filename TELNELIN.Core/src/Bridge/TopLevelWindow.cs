namespace TELNELIN.Core.Bridge;

/// <summary>
/// A top-level window and the state a caller needs to decide whether it is a dialog.
/// </summary>
internal readonly record struct TopLevelWindow(
    nint Handle,
    int ProcessId,
    string ClassName,
    string Title,
    bool Visible,
    bool Minimized,
    bool Enabled,
    nint Owner,
    nint RootOwner,
    bool DisablesOwner);
