using TELNELIN.Core.History;

namespace TELNELIN.App.ViewModels;

/// <summary>
/// Does a History step's edits need the Customize page re-armed?
/// </summary>
public static class CustomizeReload
{
    /// <summary>True when the restored domains include one the Customize page reads.</summary>
    public static bool AfterRestore(IEnumerable<RecipeDomain> changed)
    {
        ArgumentNullException.ThrowIfNull(changed);
        // Compares underlying enum values (the replay order), so every domain up to PhysBones
        // counts: base, outfits, materials, built-ins, blendshapes and physics are what the page
        // lists. Casting to uint makes any negative value compare large, so it is excluded. A null
        // argument throws.
        return changed.Any(d => (uint)d <= (uint)RecipeDomain.PhysBones);
    }

    /// <summary>Did the Avatar's ability bundles change (an edit session's save / its apply)?</summary>
    public static bool AfterAbilityEditor(RecipeRevisions before, RecipeRevisions after) => before != after;
}

/// <summary>The avatar's recipe-edit revisions at one instant.</summary>
public readonly record struct RecipeRevisions(int Toggles, int BuiltIns);
