namespace TELNELIN.Core.Domain;

/// <summary>
/// Spellings of <see cref="SceneEditAreas"/>.
/// </summary>
public static class SceneEditAreasNames
{
    /// <returns>
    /// A comma list of the set flags' names, first letter lowercased, in value order; empty for none.
    /// </returns>
    public static string JournalNames(this SceneEditAreas areas) =>
        string.Join(',', Enum.GetValues<SceneEditAreas>()
            .Where(a => a != 0 && areas.HasFlag(a))
            .Select(a => char.ToLowerInvariant(a.ToString()[0]) + a.ToString().Substring(1)));
}
