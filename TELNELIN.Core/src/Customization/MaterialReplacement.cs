namespace TELNELIN.Core.Customization;

using System;
using System.Collections.Generic;
using System.Linq;
using TELNELIN.Core.Bridge;

/// <summary>
/// What replacing one material with another has to be told before it may happen, decided in Core rather
/// than in the Editor shell.
/// </summary>
public static class MaterialReplacement
{
    /// <summary>
    /// Checked case-insensitively below, so "assets/telnelin/" variants are excluded too, while the
    /// Assets/ and Packages/ roots must match exactly.
    /// </summary>
    public const string TelnelinFolder = "Assets/TELNELIN/";

    /// <summary>
    /// Whether a path is a material the user may pick: it lives under Assets/ or Packages/, and not inside
    /// the folder TELNELIN itself writes to.
    /// </summary>
    public static bool IsOfferable(string? path) =>
        path is { Length: > 0 }
            && (path.StartsWith("Assets/", StringComparison.Ordinal)
                || path.StartsWith("Packages/", StringComparison.Ordinal))
            && !path.StartsWith(TelnelinFolder, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// The project's materials that are worth offering as replacements: offerable, compiled, and not already
    /// on this avatar. The bridge lists every material it parsed, so the raw list is not a pickable list.
    /// </summary>
    public static IReadOnlyList<BridgeProjectMaterial> Elsewhere(
        IEnumerable<BridgeProjectMaterial> project, IEnumerable<string> avatarPaths)
    {
        ArgumentNullException.ThrowIfNull(project);

        // avatarPaths is not null-checked; a null throws from the HashSet constructor instead.
        var avatar = new HashSet<string>(avatarPaths, StringComparer.Ordinal);
        var chosen = new List<BridgeProjectMaterial>();
        // Materials whose shader is missing are dropped, since the bridge lists every parsed
        // material whether or not it compiled.
        chosen.AddRange(project.Where(
            m => !m.ShaderMissing && IsOfferable(m.Path) && !avatar.Contains(m.Path)));
        return chosen.AsReadOnly();
    }

    /// <summary>
    /// What a pick should resolve to. Picking the material already there is what the user does to mean "no" —
    /// they cannot unselect — so it resolves to nothing rather than rebinding the slot to itself.
    /// </summary>
    public static string? SwapFor(string? pickedPath, string? originalPath)
    {
        // A null or empty pick throws; only the original path may be null, and that never equals a
        // non-empty pick.
        ArgumentException.ThrowIfNullOrEmpty(pickedPath);

        return string.Equals(pickedPath, originalPath, StringComparison.Ordinal) ? null : pickedPath;
    }
}
