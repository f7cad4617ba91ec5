using TELNELIN.Core.Domain;
using TELNELIN.Core.Lighting;

namespace TELNELIN.App.ViewModels;

/// <summary>
/// The lighting looks the studio ships: the plain colour look (the default, recorded on a project
/// as no preset) and one per baked world. They are never stored, renamed or deleted; their names
/// are translated where they are shown.
/// </summary>
public static class BuiltInLightingPresets
{
    public static readonly Guid ColourId = new("3c0f2a4e-5b6d-4e71-9a80-1b2c3d4e5f01");
    public static readonly Guid ChillId = new("3c0f2a4e-5b6d-4e71-9a80-1b2c3d4e5f02");
    public static readonly Guid ClubId = new("3c0f2a4e-5b6d-4e71-9a80-1b2c3d4e5f03");
    public static readonly Guid OutdoorId = new("3c0f2a4e-5b6d-4e71-9a80-1b2c3d4e5f04");

    /// <summary>Whether <paramref name="id"/> is one of the shipped looks.</summary>
    public static bool IsBuiltIn(Guid id) => id == ColourId || id == ChillId || id == ClubId || id == OutdoorId;

    /// <summary>Fresh copies of the shipped looks, the default first.</summary>
    public static IReadOnlyList<LightingPreset> All() =>
    [
        Make(ColourId, "Color", LightingWorld.None),
        Make(ChillId, "Chill", LightingWorld.Chill),
        Make(ClubId, "Club", LightingWorld.Club),
        Make(OutdoorId, "Outdoor", LightingWorld.Outdoor),
    ];

    /// <summary>A fresh copy of the shipped look <paramref name="id"/>, or null for any other id.</summary>
    public static LightingPreset? Find(Guid id) => All().FirstOrDefault(p => p.Id == id);

    // The look is the preset defaults; a world look is that world's baked lighting. Background stays
    // null, so the project's own backdrop shows.
    private static LightingPreset Make(Guid id, string name, LightingWorld world)
    {
        var preset = new LightingPreset { Id = id, Name = name, World = world };
        LightingPresetValues.Coerce(preset);
        return preset;
    }
}
