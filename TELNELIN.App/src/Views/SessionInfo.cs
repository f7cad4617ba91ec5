namespace TELNELIN.App.Views;

/// <summary>The session a studio page was opened for; its id names the session to navigation.</summary>
public readonly record struct SessionInfo(string SessionId);
