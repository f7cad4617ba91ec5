namespace TELNELIN.Core.Bridge;

/// <summary>
/// <para>The login state the editor reported back: the answer to
/// <c>editor_login_status</c>, parsed.</para>
/// </summary>
/// <param name="LoggedIn">True when the editor reports a live login session.</param>
/// <param name="DisplayName">The account name shown; empty when none is shown or login has not been checked.</param>
/// <param name="HasStoredCredentials">True when credentials are stored, whether or not a session is live.</param>
public sealed record BridgeLoginStatus(bool LoggedIn, string DisplayName, bool HasStoredCredentials);
