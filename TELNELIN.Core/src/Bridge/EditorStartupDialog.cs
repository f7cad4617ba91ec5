namespace TELNELIN.Core.Bridge;

/// <summary>
/// A live dialog the editor's process tree shows during startup: its window, the classifier's token
/// for its title, how many buttons a native dialog carries (null for a frame dialog, which is never
/// pressed), the process that owns it and its title.
/// </summary>
public sealed record EditorStartupDialog(
    nint Handle,
    string Token,
    int? Buttons,
    int ProcessId,
    string Title);
