/*
 * Builds the per-renderer blendshape list for a project's editor view. The project is checked
 * first, then the project's Unity Editor session is started and the live blendshape state is read
 * over the bridge, with progress reported at each of those two steps. Each live shape is merged
 * with any stored customization for its renderer path and name, and flagged when an ability toggle
 * names it. Each renderer also gets its outfit name.
 */
using TELNELIN.Core.Bridge;
using TELNELIN.Core.Domain;

namespace TELNELIN.Core.Customization;

/// <summary>
/// Editor-backed customization operations: starts (or awaits) the project's
/// <see cref="UnityEditorSession"/> and forwards to the Unity Editor bridge.
/// </summary>
public sealed partial class CustomizationService : ICustomizationService
{
    public async Task<IReadOnlyList<RendererBlendshapesView>> GetBlendshapesAsync(
        Guid projectId, IProgress<CustomizationStage>? progress, CancellationToken cancellationToken)
    {
        AvatarProject project = RequireProject(projectId);
        string proj = RequireBase(project);
        RequireProvisioned(project);
        progress?.Report(CustomizationStage.StartingEditor);
        // The bridge read below needs a running editor for this project, so the start is awaited
        // first; cancellation passes through to both calls.
        await _editorHost.StartAsync(project.UnityProjectPath, cancellationToken: cancellationToken).ConfigureAwait(false);
        progress?.Report(CustomizationStage.Reading);
        var raw = await _bridge.ListBlendshapeStateAsync(proj, cancellationToken).ConfigureAwait(false);

        // Names referenced by an ability toggle are flagged.
        var referenced = project.Toggles.SelectMany(t => t.Blendshapes).Select(b => b.Name)
            .ToHashSet(StringComparer.Ordinal);

        var result = new List<RendererBlendshapesView>(raw.Count);
        foreach (BridgeRendererBlendshapeState r in raw)
        {
            var shapes = new List<BlendshapeView>(r.Shapes.Count);
            foreach (BridgeBlendshapeState s in r.Shapes)
            {
                // Customizations are matched by renderer path plus shape name, so the same shape
                // name on two renderers stays separate.
                BlendshapeCustomization? custom = FindBlendshape(project, r.Path, s.Name);
                // Without a stored customization, the original weight falls back to the live
                // weight, and the custom weight and Id stay null. For example, a live weight of 40
                // with no entry gives original 40 and custom weight null.
                shapes.Add(new BlendshapeView(s.Name, s.Weight, custom?.OriginalWeight ?? s.Weight, s.Reserved,
                    referenced.Contains(s.Name), custom?.Weight, custom?.Id));
            }

            result.Add(new RendererBlendshapesView(r.Path, r.Name, r.Active, shapes, OutfitNameFor(project, r.Path)));
        }
        return result;
    }
}
