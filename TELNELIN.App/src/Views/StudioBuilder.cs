using TELNELIN.App.ViewModels;

namespace TELNELIN.App.Views;

/// <summary>Which part of the studio the toolbar lens is on: a tool row, or adding a mod to it.</summary>
public enum Composite
{
    Tool,
    AddMod,
}

/// <summary>Where the toolbar lens points: the part, the owning item's key, and the row's kind.</summary>
public sealed record Lens(Composite Composite, string? OwnerKey, string Kind);

/// <summary>One build of the studio's tool list: its header, its sections, and the invitation shown when it is empty.</summary>
public sealed record StudioView(
    string? HeaderText,
    IReadOnlyList<AbilityRowViewModel> Sections,
    string InvitationGlyph,
    string InvitationHeading,
    string InvitationMessage);

/// <summary>
/// Builds the studio's tool list from the abilities of the selected avatar, and remembers where
/// the toolbar lens last pointed so the host (title-bar pills, status strip) can follow it.
/// </summary>
public static class StudioBuilder
{
    /// <summary>The lens the studio last moved to; null before the first row was opened.</summary>
    public static Lens? LastLens { get; set; }

    /// <summary>The owner key of the row the lens last moved to.</summary>
    public static string? LastOwnerKey { get; set; }

    /// <summary>A fresh build headed by the avatar's name: one section per top-level ability row; none when no avatar is selected.</summary>
    public static StudioView Build(AbilitiesViewModel abilities)
    {
        var sections = abilities.SelectedAvatar is null
            ? Array.Empty<AbilityRowViewModel>()
            : abilities.Roots.ToArray();
        return new StudioView(
            abilities.SelectedAvatar?.Name,
            sections,
            "\uE710",
            "No tools yet",
            "Add an ability to the avatar and it shows here.");
    }
}

/// <summary>The studio's current mode lens, set when a row sends the user to its editor.</summary>
public sealed class RuntimeServices
{
    public static RuntimeServices Instance { get; } = new();

    /// <summary>The part of the studio the toolbar lens is on.</summary>
    public Composite ModeLens { get; private set; }

    public void SetModeLens(Composite lens) => ModeLens = lens;
}
