namespace TELNELIN.App.Services;
/// <summary>
/// The resource keys and reply values behind the cap-reached prompt — and the
/// reading of the dialog's choice.
/// </summary>
static class CapReachedCopy
{
    /// <summary>
    /// The message key for an add's action: importing, copying, switching to Lite,
    /// or updating in Lite.
    /// </summary>
    public static string MessageKey(CapReachedAction action) => action switch
    {
        CapReachedAction.Copy => "CapReached_CopyMessageFormat",
        CapReachedAction.Lite => "CapReached_LiteMessageFormat",
        CapReachedAction.LiteUpdate => "CapReached_LiteUpdateMessageFormat",
        _ => "CapReached_ImportMessageFormat",
    };
    /// <summary>
    /// The short token naming the add's action.
    /// </summary>
    public static string ActionToken(CapReachedAction action) => action switch
    {
        CapReachedAction.Copy => "copy",
        CapReachedAction.Lite => "lite",
        CapReachedAction.LiteUpdate => "liteUpdate",
        _ => "import",
    };
    /// <summary>
    /// Reads a dialog's choice into whether to show the plans and the reply word
    /// for the outcome; no choice at all reads as a refusal.
    /// </summary>
    public static (bool SeePlans, string Reply) Read(bool? seePlans) => seePlans switch
    {
        true => (true, "plans"),
        false => (false, "cancel"),
        _ => (false, "refused"),
    };
}
