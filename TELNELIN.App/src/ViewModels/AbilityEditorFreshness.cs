using System;
using System.Linq;
using TELNELIN.Core.Domain;

namespace TELNELIN.App.ViewModels;

/// <summary>
/// Whether a held project and a stored one describe the same thing the editors work on, and the
/// canonical text for which outfits an avatar wears, so every comparison shares one spelling.
/// </summary>
public static class AbilityEditorFreshness
{
    /// <summary>
    /// True when both projects have the same id, the same revisions of everything the editors
    /// read, the same base instance and the same worn outfits.
    /// </summary>
    public static bool SameForEditor(AvatarProject held, AvatarProject stored)
    {
        // Both projects are required; a missing stored project is the caller's case to handle
        // before asking.
        ArgumentNullException.ThrowIfNull(held);
        ArgumentNullException.ThrowIfNull(stored);
        // Revisions stand in for content, so an edit that bumps no revision here counts as the
        // same project for the editors.
        return held.Id == stored.Id
            && held.TogglesRevision == stored.TogglesRevision
            && held.MenuOverridesRevision == stored.MenuOverridesRevision
            && held.BuiltInsRevision == stored.BuiltInsRevision
            && held.TransformsRevision == stored.TransformsRevision
            && string.Equals(held.BaseInstanceName, stored.BaseInstanceName, StringComparison.Ordinal)
            && string.Equals(WornKey(held), WornKey(stored), StringComparison.Ordinal);
    }

    /// <summary>Outfit ids and instance names in order, one line each.</summary>
    public static string WornKey(AvatarProject project)
    {
        ArgumentNullException.ThrowIfNull(project);
        // Order matters: the same outfits worn in a different order give a different key and count
        // as changed.
        return string.Join('\n', project.AppliedOutfits.Select(o =>
            $"{o.AssetId:N}|{o.InstanceName}"));
    }

    /// <summary>
    /// Whether <paramref name="project"/> supersedes what was read for <paramref name="readFor"/>
    /// with the worn outfits <paramref name="readWornKey"/>.
    /// </summary>
    public static bool ShippedStale(Guid? readFor, string? readWornKey, AvatarProject project)
    {
        ArgumentNullException.ThrowIfNull(project);
        // A null readFor never equals a project id, so nothing read yet always counts as stale.
        return readFor != project.Id || !string.Equals(readWornKey, WornKey(project), StringComparison.Ordinal);
    }
}
