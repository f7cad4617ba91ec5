namespace TELNELIN.Core.Customization;

/// <summary>
/// Which raised removal shapes would be left standing — a pure decision over one material's renderers' shape
/// levels, so the rule stays testable where the renderers and the inspection are real.
/// </summary>
public static class RemovalShapeRelax
{
    /// <summary>
    /// The customization ids of the shapes on <paramref name="renderers"/>'s active renderers whose name is one of
    /// <paramref name="pairedNames"/> and whose current weight stands more than half a unit above the author's
    /// weight.
    /// </summary>
    public static List<Guid> Plan(IReadOnlyList<string> pairedNames, IReadOnlyList<RendererBlendshapesView> renderers)
    {
        ArgumentNullException.ThrowIfNull(pairedNames);
        ArgumentNullException.ThrowIfNull(renderers);
        var standing = new List<Guid>();
        // With no paired names nothing can match, so the renderers are not scanned.
        if (pairedNames.Count == 0)
            return standing;
        foreach (var renderer in renderers)
        {
            // Shapes on inactive renderers are not counted, whatever their weights.
            if (!renderer.RendererActive)
                continue;
            foreach (var shape in renderer.Shapes)
            {
                // A shape without a customization id cannot be addressed and is skipped. A weight
                // of 0.5 or less above the author's counts as not raised. For example, author 0
                // and current 0.5 is skipped, but 0.51 is kept.
                if (shape.CustomizationId is not { } id
                    || shape.CurrentWeight <= shape.AuthorWeight + 0.5
                    || !pairedNames.Contains(shape.Name, StringComparer.Ordinal))
                    continue;
                // Ids are not de-duplicated; a shape listed twice, or found on two renderers,
                // appears twice.
                standing.Add(id);
            }
        }
        return standing;
    }
}
