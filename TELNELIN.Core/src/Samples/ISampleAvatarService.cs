using TELNELIN.Core.Domain;

namespace TELNELIN.Core.Samples;

/// <summary>The sample avatar and outfit shipped with the program, imported into the library on request.</summary>
public interface ISampleAvatarService
{
    /// <summary>True when the sample base package ships with this install.</summary>
    bool BaseAvailable { get; }

    /// <summary>True when the sample outfit package ships with this install.</summary>
    bool OutfitAvailable { get; }

    /// <summary>The sample base's library asset, imported first when needed; null when it cannot be had.</summary>
    Task<Asset?> EnsureBaseImportedAsync(CancellationToken cancellationToken = default);

    /// <summary>The sample outfit's library asset, imported first when needed; null when it cannot be had.</summary>
    Task<Asset?> EnsureOutfitImportedAsync(CancellationToken cancellationToken = default);

    /// <summary>Reapplies the shipped thumbnails to the staged sample assets.</summary>
    Task RefreshThumbnailsAsync(CancellationToken cancellationToken = default);
}
