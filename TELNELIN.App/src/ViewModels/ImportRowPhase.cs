namespace TELNELIN.App.ViewModels;

/// <summary>An import card's single phase; the card's buttons and gauges follow from it.</summary>
public enum ImportRowPhase
{
    /// <summary>Waiting for its turn (or in a status the card shows no action for).</summary>
    Queued,
    /// <summary>An activity such as a promote is running on the row.</summary>
    Working,
    /// <summary>The package is still downloading from the hub.</summary>
    Downloading,
    /// <summary>The archive asks for a password.</summary>
    NeedsPassword,
    /// <summary>Detection finished without an asset; the user reviews it.</summary>
    NeedsReview,
    /// <summary>Ready to be promoted into the library.</summary>
    Ready,
    /// <summary>The import failed.</summary>
    Failed,
}
