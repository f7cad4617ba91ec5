using TELNELIN.Core.Bridge;

namespace TELNELIN.Core.AvatarTest;

/// <summary>Foreign-window-is-focused detection, shared by the CLI and GUI surfaces.</summary>
public static class ForeignWindow
{
    /// <summary>Whether an exception is the bridge's dialog-blocked refusal — a modal Unity window
    /// showing on the instance.</summary>
    public static bool IsRefusal(Exception exception) => RefusalOf(exception) is not null;

    /// <summary>The foreign window's title, or null when the exception is not the refusal.</summary>
    public static string? TitleOf(Exception exception) =>
        RefusalOf(exception) is { } refusal ? refusal.DialogContent?.Title ?? "" : null;

    private static BridgeException? RefusalOf(Exception exception)
    {
        // Searches the whole inner chain and returns the first dialog-blocked bridge exception
        // found.
        for (Exception? e = exception; e is not null; e = e.InnerException)
        {
            if (e is BridgeException { Code: BridgeErrorCode.DialogBlocked } be)
                return be;
        }
        return null;
    }
}
