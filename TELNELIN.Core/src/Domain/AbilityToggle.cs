using System.Runtime.InteropServices;

namespace TELNELIN.Core.Domain;

/// <summary>
/// A toggle on the TELNELIN main menu. Page places it in a submenu ("/"-separated);
/// without a page it lives on the main page.
///
/// What it shows/hides: the library items named in TargetAssetIds, and individual
/// optional clothing pieces of applied outfits named in PieceTargets.
/// </summary>
public sealed class AbilityToggle
{
    /// <summary>
    /// A fresh Id per instance. Clone keeps it, so a copy is identified as the same toggle.
    /// </summary>
    public Guid Id { get; set; } = Guid.NewGuid();

    /// <summary>Item name, without its page (that is what Page reports).</summary>
    public string Name { get; set; } = string.Empty;

    /// <summary>Submenu path the item sits under, "/"-separated; empty for the main page.</summary>
    public string Page
    {
        get;
        // MenuPath relies on this: Page "Outfits/Hats" with Name "Cap" gives "Outfits/Hats/Cap",
        // and an empty Page gives just "Cap".
        set
        {
            // Normalize a null on the way in so MenuPath never concatenates one.
            field = value ?? string.Empty;
        }
    } = string.Empty;

    public ToggleKind Kind { get; set; }

    /// <summary>Menu checkbox's state before the player ever touches it - on or off.</summary>
    public bool DefaultOn { get; set; }

    /// <summary>Whether the player's menu choice is kept across sessions.</summary>
    public bool Saved { get; set; }

    /// <summary>Library items this toggle shows or hides.</summary>
    public IList<Guid> TargetAssetIds { get; set; } = new List<Guid>();

    /// <summary>Optional extra outfit clothing pieces this toggle also shows or hides, each named by OutfitAssetId + prefab-relative Path.</summary>
    public IList<AbilityPieceTarget> PieceTargets { get; set; } = new List<AbilityPieceTarget>();

    /// <summary>Shape keys this toggle drives.</summary>
    public IList<AbilityBlendshape> Blendshapes { get; set; } = new List<AbilityBlendshape>();

    /// <summary>Renderer paths whose colours this toggle drives.</summary>
    public IList<string> HueRendererPaths { get; set; } = new List<string>();

    /// <summary>Optional icon image for the menu entry.</summary>
    public string? IconSourcePath { get; set; }

    // Toggles sharing a tag are mutually exclusive.
    public string? ExclusiveTag { get; set; }

    public OutfitSwitchRole SwitchRole { get; set; }

    /// <summary>Full "/"-joined menu path, for labels that show the hierarchy.</summary>
    public string MenuPath => string.IsNullOrEmpty(Page) ? Name : Page + "/" + Name;

    /// <summary>
    /// Set in UTC at construction; Clone carries it over unchanged.
    /// </summary>
    public DateTimeOffset CreatedAt { get; set; } = DateTimeOffset.UtcNow;

    /// <summary>Independent copy.</summary>
    public AbilityToggle Clone()
    {
        // Lists and the piece and blendshape objects are new, so edits to the copy never reach the
        // original. Strings and Guids are shared as values.
        return new AbilityToggle
        {
            Id = Id,
            Name = Name,
            Page = Page,
            Kind = Kind,
            DefaultOn = DefaultOn,
            Saved = Saved,
            TargetAssetIds = CopyIds(),
            PieceTargets = new List<AbilityPieceTarget>(PieceTargets.Select(p => new AbilityPieceTarget
            {
                OutfitAssetId = p.OutfitAssetId,
                Path = p.Path,
                DisplayName = p.DisplayName,
            })),
            Blendshapes = new List<AbilityBlendshape>(Blendshapes.Select(b => new AbilityBlendshape { Name = b.Name, Value = b.Value })),
            HueRendererPaths = CopyStrings(),
            IconSourcePath = IconSourcePath,
            ExclusiveTag = ExclusiveTag,
            SwitchRole = SwitchRole,
            CreatedAt = CreatedAt,
        };

        // Presizes the list with SetCount and fills it through its span, so the list holds exactly
        // Count entries in enumeration order.
        IList<Guid> CopyIds() { var list = new List<Guid>(TargetAssetIds.Count); CollectionsMarshal.SetCount(list, TargetAssetIds.Count); var span = CollectionsMarshal.AsSpan(list); int index = 0; foreach (Guid guid in TargetAssetIds) span[index++] = guid; return list; }
        IList<string> CopyStrings() { var list = new List<string>(HueRendererPaths.Count); CollectionsMarshal.SetCount(list, HueRendererPaths.Count); var span = CollectionsMarshal.AsSpan(list); int index = 0; foreach (string path in HueRendererPaths) span[index++] = path; return list; }
    }
}
