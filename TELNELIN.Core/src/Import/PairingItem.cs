using TELNELIN.Core.Domain;

namespace TELNELIN.Core.Import;

/// <summary>
/// One library item as <see cref="ICompanionPairing"/> sees it: its id, where its files sit and
/// what detection found in them. Pure data; the pairing reads the packages at
/// <see cref="Path"/> itself.
/// </summary>
public sealed record PairingItem
{
    public required Guid AssetId { get; init; }

    /// <summary>
    /// A <c>.unitypackage</c> file, or the folder the item's packages sit under.
    /// </summary>
    public required string Path { get; init; }

    public required DetectionResult Detection { get; init; }

    /// <summary>The store the item came from; two items share a product only on the same store.</summary>
    public string? Store { get; init; }

    /// <summary>The store's product id, verbatim.</summary>
    public string? ProductId { get; init; }
}
