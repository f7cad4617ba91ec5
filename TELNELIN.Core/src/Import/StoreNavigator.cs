namespace TELNELIN.Core.Import;

/// <summary>
/// Keeps the one store link waiting to be opened; a newer request replaces an older one that was
/// never taken.
/// </summary>
public sealed class StoreNavigator : IStoreNavigator
{
    private readonly Lock _gate = new();
    private Uri? _pending;

    public event EventHandler<Uri>? NavigationRequested;

    public void OpenInStore(Uri url)
    {
        ArgumentNullException.ThrowIfNull(url);
        lock (_gate) { _pending = url; }
        // Raised after the link is stored, so a handler that takes it at once finds it.
        NavigationRequested?.Invoke(this, url);
    }

    public Uri? TakePending()
    {
        lock (_gate)
        {
            var url = _pending;
            _pending = null;
            return url;
        }
    }
}
