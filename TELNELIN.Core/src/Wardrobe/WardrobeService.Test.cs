using TELNELIN.Core.Domain;

namespace TELNELIN.Core.Wardrobe;

/// <summary>What an avatar test is told about the wardrobe (<see cref="IWardrobeService.PrepareForTestAsync"/>).</summary>
/// <param name="UsedAssetKeys">The library items the avatar wears, base first, by id.</param>
/// <param name="MissingLeafPaths">The prefabs of worn items no longer in the project, left out of the test build.</param>
public sealed record WardrobeTestPreparation(IReadOnlyList<string> UsedAssetKeys, IReadOnlyList<string> MissingLeafPaths);

public sealed partial class WardrobeService
{
    /// <inheritdoc />
    public async Task<WardrobeTestPreparation> PrepareForTestAsync(Guid projectId, IProgress<WardrobeStage>? progress = null,
        CancellationToken cancellationToken = default)
    {
        await EnsureProjectPackagesAsync(projectId, progress, cancellationToken).ConfigureAwait(false);
        var project = RequireProject(projectId);
        var used = BuildAssetIds(project).Select(id => id.ToString("N")).ToList();
        var missing = new List<string>();
        if (project.UnityProjectPath is { } projectPath)
        {
            foreach (var outfit in project.AppliedOutfits)
            {
                if (outfit.PrefabPath.Length > 0
                    && !File.Exists(Path.Combine(projectPath, outfit.PrefabPath.Replace('/', Path.DirectorySeparatorChar))))
                {
                    missing.Add(outfit.PrefabPath);
                }
            }
        }

        return new WardrobeTestPreparation(used, missing);
    }
}
