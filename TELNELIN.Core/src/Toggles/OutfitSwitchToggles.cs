using TELNELIN.Core.Domain;

namespace TELNELIN.Core.Toggles;

/// <summary>
/// An outfit is one stored asset plus its menu label; the request's Outfits list is the order the
/// outfits menu draws them in.
/// </summary>
public sealed record OutfitSwitchOutfit(Guid AssetId, string Name);

public sealed record OutfitSwitchLook(
    string Name,
    IReadOnlyList<Guid> Items,
    IReadOnlyList<AbilityPieceTarget> Pieces)
{
    // One stored asset spanning every managed part: its parts share a remembered position, so a
    // 'stole' (occupied) part drops with the rest rather than keeping the hood/hair shown.
    public static OutfitSwitchLook Whole(Guid assetId, string name) =>
        new(name, [assetId], Array.Empty<AbilityPieceTarget>());

    // The toggle that stored this look's pieces — set when they are read back for a switch, so a
    // piece taken after the store can sweep back what the engine put in them. Null when built
    // fresh.
    public Guid? EntryId { get; init; }

    // The store declares more than its readable pieces hold — the look is spread across several
    // abilities or sufficiency assets, so its remembered-positions count agrees.
    public bool HoldsMore { get; init; }
}

public sealed record OutfitSwitchHolder(string Name, bool InSwitch);

/// <summary>
/// Adoptable marks whether this toggle may be taken over rather than replaced.
/// </summary>
public sealed record OutfitSwitchClaim(AbilityToggle Toggle, bool Adoptable);

// One outfit switch: the outfits menu it draws, the looks each outfit groups its adopted
// ability pieces into, and which menu pages are each holder's to fill — plus that holder's
// base clothing, when it carries some.
public sealed record OutfitSwitchRequest(
    IReadOnlyList<OutfitSwitchOutfit> Outfits,
    bool IncludeBaseClothing,
    string MenuName,
    string BaseClothingName)
{
    /// <summary>
    /// Looks, BaseParts and Coverage have no default, so a request built only from its constructor
    /// leaves them null until set with an initializer.
    /// </summary>
    public IReadOnlyList<OutfitSwitchLook> Looks { get; init; }

    // Base-clothing parts to put on with the base look, when ownership is in doubt.
    public IReadOnlyCollection<string> BaseParts { get; init; }

    // Which of the holder's menu pages a look fills — where a look is held in full or named
    // exactly. Without an entry the look fills its own pages.
    public IReadOnlyDictionary<string, PieceCoverage> Coverage { get; init; }
}

/// <summary>
/// Added, Adopted and Removed count menu entries separately, and Entries holds the resulting
/// toggles alongside the Menu toggle and the Page they sit on.
/// </summary>
public sealed record OutfitSwitchResult(
    AbilityToggle Menu, string Page, int Added, int Adopted, int Removed,
    IReadOnlyList<AbilityToggle> Entries);
