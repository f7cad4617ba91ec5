namespace TELNELIN.Core.Import;

/// <summary>
/// Hands a store page that should be opened to the in-app store browser: the caller asks for the
/// page, the shell shows the store, and the store takes the waiting link once its browser is up.
/// </summary>
public interface IStoreNavigator
{
    /// <summary>Raised with the link when a store page is asked for.</summary>
    event EventHandler<Uri>? NavigationRequested;

    /// <summary>Asks for <paramref name="url"/> to be opened in the store; it waits until taken.</summary>
    void OpenInStore(Uri url);

    /// <summary>The waiting link, removed, or <c>null</c> when none waits.</summary>
    Uri? TakePending();
}
