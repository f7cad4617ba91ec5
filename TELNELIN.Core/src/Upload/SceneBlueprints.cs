using System.Text.RegularExpressions;
using TELNELIN.Core.Bridge;
using TELNELIN.Core.Domain;

namespace TELNELIN.Core.Upload;

/// <summary>
/// The VRChat ids that avatar descriptors carry in a Unity project's files, read and cleared in the
/// serialized text (a descriptor's pipeline component writes <c>blueprintId: avtr_…</c>).
/// </summary>
public static partial class SceneBlueprints
{
    [GeneratedRegex(@"^(?<indent>\s*)blueprintId:[ \t]*(?<id>[^\s]*)[ \t]*$", RegexOptions.Multiline | RegexOptions.CultureInvariant)]
    private static partial Regex BlueprintLine();

    /// <summary>The non-empty ids on the descriptors of the project's workspace scene, in file order; none when it has no scene.</summary>
    /// <exception cref="IOException">The scene could not be read.</exception>
    public static IReadOnlyList<string> ReadWorkspaceScene(string unityProjectPath)
    {
        ArgumentException.ThrowIfNullOrEmpty(unityProjectPath);
        var scene = Path.Combine(unityProjectPath, WorkspaceScene.ScenePath.Replace('/', Path.DirectorySeparatorChar));
        return File.Exists(scene) ? IdsIn(File.ReadAllText(scene)) : [];
    }

    /// <summary>
    /// Every id the given projects hold: the one each records, and those on its workspace scene's
    /// descriptors. A scene that can't be read is reported to <paramref name="onUnreadable"/> and skipped.
    /// </summary>
    public static HashSet<string> HeldBy(IEnumerable<AvatarProject> projects, Action<AvatarProject, Exception>? onUnreadable = null)
    {
        ArgumentNullException.ThrowIfNull(projects);
        var held = new HashSet<string>(StringComparer.Ordinal);
        foreach (var project in projects)
        {
            if (project.BlueprintId is { Length: > 0 } recorded)
            {
                held.Add(recorded);
            }

            if (project.UnityProjectPath is not { Length: > 0 } path)
            {
                continue;
            }

            try
            {
                held.UnionWith(ReadWorkspaceScene(path));
            }
            catch (Exception e) when (e is IOException or UnauthorizedAccessException)
            {
                onUnreadable?.Invoke(project, e);
            }
        }

        return held;
    }

    /// <summary>Empties the given ids on every scene and prefab under Assets; returns how many files changed.</summary>
    public static int Clear(string unityProjectPath, IReadOnlyCollection<string> staleIds)
        => ClearFiles(unityProjectPath, staleIds, skipWorkspaceScene: false);

    /// <summary>
    /// Like <see cref="Clear"/>, but leaves the workspace scene, which a running editor holds open
    /// and would write back over; its descriptor is cleared by the editor's next save.
    /// </summary>
    public static int ClearBehindScene(string unityProjectPath, IReadOnlyCollection<string> staleIds)
        => ClearFiles(unityProjectPath, staleIds, skipWorkspaceScene: true);

    private static int ClearFiles(string unityProjectPath, IReadOnlyCollection<string> staleIds, bool skipWorkspaceScene)
    {
        ArgumentException.ThrowIfNullOrEmpty(unityProjectPath);
        ArgumentNullException.ThrowIfNull(staleIds);
        var assets = Path.Combine(unityProjectPath, "Assets");
        if (staleIds.Count == 0 || !Directory.Exists(assets))
        {
            return 0;
        }

        var workspace = Path.GetFullPath(Path.Combine(unityProjectPath, WorkspaceScene.ScenePath.Replace('/', Path.DirectorySeparatorChar)));
        var changed = 0;
        foreach (var file in Directory.EnumerateFiles(assets, "*.*", SearchOption.AllDirectories)
                     .Where(f => f.EndsWith(".unity", StringComparison.OrdinalIgnoreCase) || f.EndsWith(".prefab", StringComparison.OrdinalIgnoreCase)))
        {
            if (skipWorkspaceScene && string.Equals(Path.GetFullPath(file), workspace, StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            var text = File.ReadAllText(file);
            var cleared = BlueprintLine().Replace(text, m => staleIds.Contains(m.Groups["id"].Value)
                ? m.Groups["indent"].Value + "blueprintId: "
                : m.Value);
            if (!string.Equals(cleared, text, StringComparison.Ordinal))
            {
                File.WriteAllText(file, cleared);
                changed++;
            }
        }

        return changed;
    }

    private static IReadOnlyList<string> IdsIn(string text) =>
        [.. BlueprintLine().Matches(text).Select(m => m.Groups["id"].Value).Where(id => id.Length > 0)];
}
