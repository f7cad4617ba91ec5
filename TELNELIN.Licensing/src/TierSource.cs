namespace TELNELIN.Licensing;

/// <summary>
/// Records where the current tier came from, for diagnostics.
/// </summary>
public enum TierSource
{
    /// <summary>Read from the encrypted cache; no Worker call was needed.</summary>
    Cache,

    /// <summary>Fetched live from the Worker and persisted.</summary>
    Live,

    /// <summary>The Worker was unreachable; the compiled default is in use.</summary>
    Fallback,
}
