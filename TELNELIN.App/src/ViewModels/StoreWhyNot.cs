/*
 * Turns store browser state and navigation flags into an optional reason key per control, where
 * null means the control is free. Back, Forward, Bookmark and SetHome consult NotUp first, so a
 * starting or failed browser outranks each control's own check.
 */
namespace TELNELIN.App.ViewModels;

/// <summary>
/// Why nav and address controls under the store page are waiting.
/// </summary>
public static class StoreWhyNot
{
    public const string StartingKey = "DisabledReason_StoreStarting";
    public const string FailedKey = "DisabledReason_StoreFailed";
    public const string NoBackKey = "DisabledReason_StoreNoBack";
    public const string NoForwardKey = "DisabledReason_StoreNoForward";
    public const string NotAPageBookmarkKey = "DisabledReason_StoreNotAPageBookmark";
    public const string NotAPageHomeKey = "DisabledReason_StoreNotAPageHome";
    public const string HomeIsDefaultKey = "DisabledReason_StoreHomeIsDefault";

    /// <summary>Where the embedded browser has got to. <c>Starting</c> and <c>Failed</c> each
    /// decide the whole row on their own.</summary>
    public enum Browser
    {
        Starting,

        Failed,

        Ready,
    }

    /// <summary>
    /// Ready, or any other value, yields null and leaves the decision to the caller's own flag.
    /// </summary>
    private static ReasonKey? NotUp(Browser browser) => browser switch
    {
        Browser.Starting => new(StartingKey),
        Browser.Failed => new(FailedKey),
        _ => null,
    };

    public static ReasonKey? Back(Browser browser, bool canGoBack) =>
        NotUp(browser) ?? (canGoBack ? null : new ReasonKey(NoBackKey));

    public static ReasonKey? Forward(Browser browser, bool canGoForward) =>
        NotUp(browser) ?? (canGoForward ? null : new ReasonKey(NoForwardKey));

    /// <summary>
    /// Bookmark and SetHome read the same flag but return different keys, so each button names its
    /// own reason.
    /// </summary>
    public static ReasonKey? Bookmark(Browser browser, bool onWebPage) =>
        NotUp(browser) ?? (onWebPage ? null : new ReasonKey(NotAPageBookmarkKey));

    public static ReasonKey? SetHome(Browser browser, bool onWebPage) =>
        NotUp(browser) ?? (onWebPage ? null : new ReasonKey(NotAPageHomeKey));

    /// <summary>
    /// Skips NotUp, so the default-home reason shows even while the browser is starting.
    /// </summary>
    public static ReasonKey? ResetHome(bool customHome) => customHome ? null : new ReasonKey(HomeIsDefaultKey);
}
