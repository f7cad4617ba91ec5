namespace TELNELIN.Core.Import;

/// <summary>
/// Lets one archive extraction run at a time across the program, so a burst of downloads does
/// not unpack in parallel on one disk. Registered as a singleton; every extractor shares it.
/// </summary>
public sealed class ExtractionGate
{
    private readonly SemaphoreSlim _slot = new(1, 1);

    /// <summary>Waits for the slot; disposing the result gives it back.</summary>
    public async Task<IDisposable> EnterAsync(CancellationToken cancellationToken = default)
    {
        await _slot.WaitAsync(cancellationToken).ConfigureAwait(false);
        return new Release(_slot);
    }

    private sealed class Release(SemaphoreSlim slot) : IDisposable
    {
        private int _released;

        public void Dispose()
        {
            if (Interlocked.Exchange(ref _released, 1) == 0)
            {
                slot.Release();
            }
        }
    }
}
