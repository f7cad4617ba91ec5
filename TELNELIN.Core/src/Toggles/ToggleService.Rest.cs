using TELNELIN.Core.Domain;

namespace TELNELIN.Core.Toggles;

public sealed partial class ToggleService
{
    /// <summary>
    /// Mirrors a toggle's default into the resting visibility of the pieces it targets, so the
    /// avatar at rest shows what the toggle shows when it starts on and hides the rest. A removed
    /// part keeps no rest; menus and sliders carry no pieces and change nothing. The built-ins
    /// revision is bumped only when a rest changed.
    /// </summary>
    internal static void MirrorDefaultOnToRest(AvatarProject project, AbilityToggle toggle)
    {
        ArgumentNullException.ThrowIfNull(project);
        ArgumentNullException.ThrowIfNull(toggle);
        if (toggle.Kind != ToggleKind.Toggle || toggle.PieceTargets.Count == 0)
            return;
        var rest = toggle.DefaultOn ? BuiltInPartOverrideKind.RestShown : BuiltInPartOverrideKind.RestHidden;
        var changed = false;
        foreach (var piece in toggle.PieceTargets.Where(p => !string.IsNullOrWhiteSpace(p.Path)))
        {
            var existing = project.BuiltInOverrides.FirstOrDefault(o => string.Equals(o.Path, piece.Path, StringComparison.Ordinal));
            if (existing is null)
            {
                project.BuiltInOverrides.Add(new BuiltInPartOverride
                {
                    Path = piece.Path,
                    PartName = piece.DisplayName.Length > 0 ? piece.DisplayName : MenuPaths.Leaf(piece.Path),
                    Kind = rest,
                });
                changed = true;
            }
            else if (existing.Kind != BuiltInPartOverrideKind.Removed && existing.Kind != rest)
            {
                existing.Kind = rest;
                changed = true;
            }
        }

        if (changed)
            project.BuiltInsRevision++;
    }
}
