using TELNELIN.Core.Bridge;
using TELNELIN.Core.Domain;

namespace TELNELIN.Core.Wardrobe;

/// <summary>Decides which of a wardrobe's own selections the freshly reloaded copy has never seen and
/// no disk event will ever carry, so the saved outfit applies without a single demand: the instance
/// is behind in exactly these domains and nowhere else, and admitting anything those domains never
/// saw would read an outfit's own condition as the user's choice.</summary>
public static class FreshInstance
{
    /// <summary>
    /// Every domain found behind has its revision raised exactly once, however many of its
    /// selections fall inside the outfit.
    /// </summary>
    public static FreshInstanceDomains MarkBehind(AvatarProject project, AppliedOutfit worn)
    {
        ArgumentNullException.ThrowIfNull(project);
        ArgumentNullException.ThrowIfNull(worn);

        var instancePath = worn.ScenePath();
        // Empty paths are never inside, so a selection with no path cannot mark a domain behind.
        bool Inside(string path) => !string.IsNullOrEmpty(path) && ScenePathSegments.IsWithin(path, instancePath);

        var behind = FreshInstanceDomains.None;

        if (project.BlendshapeCustomizations.Any(c => Inside(c.RendererPath)))
        {
            project.BlendshapesRevision++;
            behind |= FreshInstanceDomains.Shapes;
        }

        if (project.BuiltInOverrides.Any(o => Inside(o.Path)))
        {
            project.BuiltInsRevision++;
            behind |= FreshInstanceDomains.Parts;
        }

        if (project.TransformOverrides.Any(o => Inside(o.Path))
            || project.SocketOverrides.Any(o => Inside(o.Path))
            || project.PlugOverrides.Any(o => Inside(o.Path)))
        {
            project.TransformsRevision++;
            behind |= FreshInstanceDomains.Transforms;
        }

        if (project.PhysBoneSelections.Any(s => Inside(s.RootPath)))
        {
            project.PhysBonesRevision++;
            behind |= FreshInstanceDomains.Physics;
        }

        // Any material group customization marks materials behind, whether or not it touches this
        // outfit.
        if (project.MaterialCustomizations.Any(c => Inside(c.RendererPath)) || project.MaterialGroupCustomizations.Count > 0)
        {
            project.MaterialsRevision++;
            behind |= FreshInstanceDomains.Materials;
        }

        // A toggle counts when it targets the outfit's asset directly or reaches into its scene
        // path through a piece or hue renderer.
        if (project.Toggles.Any(t => t.TargetAssetIds.Contains(worn.AssetId)
                                     || t.PieceTargets.Any(p => Inside(p.Path))
                                     || t.HueRendererPaths.Any(Inside)))
        {
            project.TogglesRevision++;
            behind |= FreshInstanceDomains.Abilities;
        }

        // Only another outfit's own attachments are considered here; the worn outfit's own are excluded.
        if (project.AppliedOutfits.Any(o => !ReferenceEquals(o, worn) && o.Attachments.Any(a => Inside(a.BonePath))))
        {
            project.AttachmentsRevision++;
            behind |= FreshInstanceDomains.Attachments;
        }

        return behind;
    }
}
