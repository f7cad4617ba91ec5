namespace TELNELIN.App.ViewModels;

/// <summary>The settings overlay's account action that is running.</summary>
public enum AccountAction
{
    Activate,
    SignOut,
    Manage,
}

/// <summary>
/// Why the settings overlay's account buttons are dimmed. One running action dims all of them,
/// so at most one runs at a time.
/// </summary>
public static class SettingsWhyNot
{
    /// <summary>Null when no account action runs; otherwise the running action's reason.</summary>
    public static ReasonKey? Account(AccountAction? running) =>
        running is { } action ? new ReasonKey("DisabledReason_Account" + action) : null;
}
