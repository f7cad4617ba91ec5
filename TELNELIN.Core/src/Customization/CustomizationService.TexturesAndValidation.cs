using System.Globalization;
using System.IO.Compression;
using System.Text;
using TELNELIN.Core.Bridge;
using TELNELIN.Core.Domain;
using TELNELIN.Core.History;
using TELNELIN.Core.Storage;

namespace TELNELIN.Core.Customization;

public sealed partial class CustomizationService : ICustomizationService
{
    /// <summary>Drops the socket and transform overrides that belong to standard
    /// sockets the bridge removed, and returns how many rows went.</summary>
    private static int PruneStandardSocketRows(AvatarProject project, IReadOnlyList<BridgeStandardSocketRemoved> removed)
    {
        var count = 0;
        foreach (var row in removed)
        {
            var unit = StandardSocketSet.UnitPathOf(row.Name, row.Path);
            // Socket overrides match the removed path exactly.
            count += RemoveWhere(project.SocketOverrides, o => string.Equals(o.Path, row.Path, StringComparison.Ordinal));
            // Transform overrides match the unit path itself or anything under it. The "/" keeps
            // "Hat" from also removing "Hats".
            count += RemoveWhere(project.TransformOverrides, o =>
                string.Equals(o.Path, unit, StringComparison.Ordinal) || o.Path.StartsWith(unit + "/", StringComparison.Ordinal));
        }

        return count;
    }

    private static int RemoveWhere<T>(IList<T> rows, Func<T, bool> doomed)
    {
        var count = 0;
        // Walks backward so RemoveAt never shifts an element that hasn't been tested yet. An empty
        // list returns 0.
        for (var index = rows.Count - 1; index >= 0; index--)
        {
            if (!doomed(rows[index]))
            {
                continue;
            }

            rows.RemoveAt(index);
            count++;
        }

        return count;
    }

    internal static bool RemoveAny<T>(IList<T> list, Func<T, bool> match)
    {
        var changed = false;
        // Same backward walk as RemoveWhere, but it only reports whether anything was removed, not
        // how many.
        for (var index = list.Count - 1; index >= 0; index--)
        {
            if (!match(list[index]))
            {
                continue;
            }

            list.RemoveAt(index);
            changed = true;
        }

        return changed;
    }

    /// <summary>
    /// True only for a value that is present and is NaN or infinite. Null means the component was
    /// left unset and passes.
    /// </summary>
    internal static bool IsNonFinite(double? v) => v != null && !double.IsFinite(v.Value);

    /// <summary>Some but not all four tiling values are set; a tiling is sent only whole.</summary>
    private static bool PartialTiling(MaterialTextureEntry t)
        => new[] { t.ScaleX, t.ScaleY, t.OffsetX, t.OffsetY }.Count(v => v is not null) is > 0 and < 4;

    private static readonly TimeSpan ImportProbeInterval = TimeSpan.FromMilliseconds(500);

    private static readonly string[] ImageExtensions = [".png", ".jpg", ".jpeg", ".tga", ".psd", ".tif", ".tiff", ".bmp", ".webp", ".exr"];

    /// <summary>The texture variant picker reads the directory beside the texture
    /// the model names — no project-wide index: a personas "Material" folder or a
    /// custom layout have siblings next to the active texture, and that directory is
    /// what the picker presents. A missing directory or unresolvable path is an empty
    /// list, not an error.</summary>
    public IReadOnlyList<TextureCandidate> GetTextureVariantCandidates(Guid projectId, string currentTexturePath)
    {
        var project = RequireProject(projectId);
        RequireProvisioned(project);
        if (!IsSafeProjectRelativePath(currentTexturePath))
        {
            return [];
        }

        var directory = Path.GetDirectoryName(Path.Combine(project.UnityProjectPath, currentTexturePath.Replace('/', Path.DirectorySeparatorChar)));
        if (directory == null || !Directory.Exists(directory))
        {
            return [];
        }

        // Safe to slice because IsSafeProjectRelativePath guarantees at least one '/'. For
        // example, "Assets/Tex/a.png" gives "Assets/Tex".
        var folder = currentTexturePath[..currentTexturePath.LastIndexOf('/')];
        var result = new List<TextureCandidate>();
        // Sorting first makes the 64-entry cap keep the same files on every call.
        foreach (var path in Directory.EnumerateFiles(directory).OrderBy(f => f, StringComparer.OrdinalIgnoreCase))
        {
            if (!ImageExtensions.Contains(Path.GetExtension(path).ToLowerInvariant()))
            {
                continue;
            }

            var name = Path.GetFileName(path);
            // Candidates are rebuilt with forward slashes from the caller's folder, so they
            // compare directly against currentTexturePath.
            var assetPath = folder + "/" + name;
            // Cap at 64: a megascans library beside the texture is fine; a whole
            // project root isn't, and the grid only shows a handful anyway.
            result.Add(new TextureCandidate(assetPath, name, string.Equals(assetPath, currentTexturePath, StringComparison.OrdinalIgnoreCase)));
            // The cap counts only image files, because non-images are skipped before this point.
            if (result.Count >= 64)
            {
                break;
            }
        }

        return result;
    }

    /// <summary>Every image under the project's Assets root, as Assets/-relative
    /// paths — the pick-from-project catalog. Hidden entries are excluded the way
    /// Unity excludes them.</summary>
    public IReadOnlyList<string> GetProjectTextures(Guid projectId)
    {
        var project = RequireProject(projectId);
        RequireProvisioned(project);
        var root = Path.Combine(project.UnityProjectPath, "Assets");
        if (!Directory.Exists(root))
        {
            return [];
        }

        var result = new List<string>();
        var prune = new List<string>();
        foreach (var path in ProjectFolderWalk.Files(
            root,
            "*",
            prune,
            folder =>
            {
                var name = Path.GetFileName(folder);
                // Hidden folders and any folder named Editor are not descended into, so images
                // under them never appear in the catalog.
                return !IsUnityHidden(name) && !string.Equals(name, "Editor", StringComparison.OrdinalIgnoreCase);
            },
            null))
        {
            var name = Path.GetFileName(path);
            // Files get the same hidden-name check, because a folder filter doesn't catch hidden
            // files in visible folders.
            if (IsUnityHidden(name))
            {
                continue;
            }

            if (!ImageExtensions.Contains(Path.GetExtension(name).ToLowerInvariant()))
            {
                continue;
            }

            // Separators are normalized to '/' so Windows paths match the Assets/ form used
            // everywhere else.
            result.Add("Assets/" + Path.GetRelativePath(root, path).Replace('\\', '/'));
        }

        // The walk order depends on the filesystem; sorting gives the picker a stable order.
        result.Sort(StringComparer.OrdinalIgnoreCase);
        return result;
    }

    /// <summary>
    /// Matches names like ".git", "Backup~" and "cvs" in any case.
    /// </summary>
    private static bool IsUnityHidden(string name) => name.StartsWith('.') || name.EndsWith('~') || string.Equals(name, "cvs", StringComparison.OrdinalIgnoreCase);

    /// <summary>Copies the chosen file into Assets/TELNELIN/Textures under a
    /// collision-safe name, refreshes the AssetDatabase, and waits (bounded) until
    /// the new asset is actually visible — Unity imports asynchronously, and the
    /// returned path must be valid the moment the caller uses it.</summary>
    public async Task<string> ImportTextureAsync(Guid projectId, string sourceFilePath, IProgress<CustomizationStage>? progress = null, CancellationToken cancellationToken = default)
    {
        var project = RequireProject(projectId);
        RequireProvisioned(project);
        if (!File.Exists(sourceFilePath))
        {
            throw new CustomizationException(CustomizationError.TextureFileMissing, "texture file not found: " + sourceFilePath);
        }

        // The hash keys the destination, so repeated imports of the same file
        // resolve to one asset.
        var assetPath = $"{TextureFolder}/{StableKey(sourceFilePath)}_{SanitizeFileName(Path.GetFileName(sourceFilePath))}";
        var absolute = Path.Combine(project.UnityProjectPath, assetPath.Replace('/', Path.DirectorySeparatorChar));
        progress?.Report(CustomizationStage.StartingEditor);
        // The editor must be up before the visibility probe below; otherwise a first import would
        // always look invisible.
        _ = await _editorHost.StartAsync(project.UnityProjectPath, cancellationToken: cancellationToken).ConfigureAwait(false);

        // If the file is already on disk but the AssetDatabase doesn't show it, the copy is
        // skipped and the code falls through to refresh and wait.
        if (!File.Exists(absolute))
        {
            _ = Directory.CreateDirectory(Path.GetDirectoryName(absolute)!);
            File.Copy(sourceFilePath, absolute, overwrite: true);
        }
        else if (await ProbeAssetExistsAsync(assetPath, cancellationToken).ConfigureAwait(false))
        {
            // Already imported, already visible: no refresh, no wait-loop wake-ups.
            return assetPath;
        }

        progress?.Report(CustomizationStage.ImportingTexture);
        await _bridge.RefreshAssetsAsync(cancellationToken).ConfigureAwait(false);
        // Bounded poll until the AssetDatabase shows the new asset.
        var deadline = _time.GetUtcNow() + _options.SceneCommandTimeout;
        // The probe runs before the deadline check, so at least one probe follows the refresh even
        // when the timeout is zero.
        while (!await ProbeAssetExistsAsync(assetPath, cancellationToken).ConfigureAwait(false))
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (_time.GetUtcNow() >= deadline)
            {
                throw new CustomizationException(CustomizationError.TextureImportTimedOut,
                    $"texture '{assetPath}' never appeared in the AssetDatabase after a refresh");
            }

            // Passing the token to Delay lets cancellation end the wait mid-interval instead of
            // after up to 500 ms.
            await Task.Delay(ImportProbeInterval, cancellationToken).ConfigureAwait(false);
        }

        return assetPath;
    }

    /// <summary>Poll tolerance for the import wait: a refresh can briefly make the
    /// bridge unreachable or reloading, which counts as "not visible yet" so the
    /// caller keeps polling.</summary>
    private async Task<bool> ProbeAssetExistsAsync(string assetPath, CancellationToken cancellationToken)
    {
        try
        {
            return await _bridge.AssetExistsAsync(assetPath, cancellationToken).ConfigureAwait(false);
        }
        catch (BridgeException exception) when (
            exception.Code is BridgeErrorCode.BridgeUnreachable
                or BridgeErrorCode.BridgeNotResponding
                or BridgeErrorCode.BridgeAuthenticationFailed
                or BridgeErrorCode.Reloading)
        {
            return false;
        }
    }

    /// <summary>Saves the scene once a structural scene mutation's whole batch is
    /// done, so the change does not live only in the editor's in-memory scene.</summary>
    private async Task SaveSceneAfterSyncAsync(string command, CancellationToken cancellationToken)
    {
        var save = await _bridge.SaveSceneAsync(cancellationToken).ConfigureAwait(false);
        if (!save.Saved)
        {
            throw new BridgeException(BridgeErrorCode.CommandFailed, $"the editor did not save the scene after {command}", method: "saveScene");
        }
    }

    // === Material customization ===

    /// <summary>Validates one per-slot material customization.</summary>
    private static void ValidateEntry(MaterialCustomization entry)
    {
        // Slot 0 is valid; only negative slots are rejected. An empty renderer path passes, only
        // null fails.
        if (entry.RendererPath == null || entry.Slot < 0 || string.IsNullOrEmpty(entry.OriginalMaterialPath))
        {
            throw new CustomizationException(CustomizationError.InvalidEntry,
                "a material customization needs a renderer path, a non-negative slot, and the original material's path");
        }

        ValidatePayload(entry);
    }

    private static void ValidateGroupEntry(MaterialGroupCustomization entry)
    {
        if (string.IsNullOrEmpty(entry.OriginalMaterialPath))
        {
            throw new CustomizationException(CustomizationError.InvalidEntry,
                "a linked material customization needs the original material's path");
        }

        ValidatePayload(entry);
    }

    private static void ValidatePayload(MaterialOverrideSet entry)
    {
        // A texture entry is valid with no asset path if it carries tiling or the clear flag.
        if (entry.Colors.Any(c => string.IsNullOrEmpty(c.Name) || !HexColorPattern().IsMatch(c.Hex ?? string.Empty))
            || entry.Floats.Any(f => string.IsNullOrEmpty(f.Name))
            || entry.Textures.Any(t => string.IsNullOrEmpty(t.Name)
                || (string.IsNullOrEmpty(t.AssetPath) && !t.HasTiling && !t.Clear)))
        {
            throw new CustomizationException(CustomizationError.InvalidEntry,
                "every override needs a property name, colors need #RRGGBB[AA] values, textures need an asset path, tiling, or the clear flag");
        }

        // Tiling components may be null, but any value given must be finite. Vectors, by contrast,
        // need all four components finite.
        if (entry.Textures.Any(t => PartialTiling(t) || IsNonFinite(t.ScaleX) || IsNonFinite(t.ScaleY) || IsNonFinite(t.OffsetX) || IsNonFinite(t.OffsetY))
            || entry.Vectors.Any(v => string.IsNullOrEmpty(v.Name) || !double.IsFinite(v.X) || !double.IsFinite(v.Y) || !double.IsFinite(v.Z) || !double.IsFinite(v.W))
            || entry.KeywordsOn.Any(string.IsNullOrWhiteSpace) || entry.KeywordsOff.Any(string.IsNullOrWhiteSpace)
            || (entry.ShaderName is not null && entry.ShaderName.Length == 0)
            || entry.RenderQueue is < -1 or > 5000)
        {
            throw new CustomizationException(CustomizationError.InvalidEntry,
                "tiling needs all four finite components, vectors need names and finite values, keywords must be non-empty, render queue must be -1..5000");
        }
    }

    private static string NormalizeHex(string hex)
        => hex.StartsWith('#') ? hex.ToUpperInvariant() : "#" + hex.ToUpperInvariant();

    private static bool IsSafeProjectRelativePath(string path)
        => !string.IsNullOrEmpty(path)
           && path.StartsWith("Assets/", StringComparison.Ordinal)
           && !path.Contains("..", StringComparison.Ordinal)
           && path.Contains('/', StringComparison.Ordinal);

    private static string SanitizeFileName(string fileName)
    {
        var chars = fileName.ToCharArray();
        for (var i = 0; i < chars.Length; i++)
        {
            // Each invalid character is replaced one-for-one, so the name length never changes.
            // For example, "a:b.png" becomes "a_b.png" on Windows.
            if (Array.IndexOf(Path.GetInvalidFileNameChars(), chars[i]) >= 0)
            {
                chars[i] = '_';
            }
        }

        return new string(chars);
    }

    private static string StableKey(string value)
    {
        // FNV-1a over UTF-8 bytes — stable across .NET versions and platforms,
        // which GetHashCode is not.
        uint hash = 2166136261;
        foreach (var b in Encoding.UTF8.GetBytes(value))
        {
            // uint arithmetic wraps modulo 2^32 in the default unchecked context, which FNV-1a
            // relies on.
            hash = (hash ^ b) * 16777619;
        }

        // Always eight lowercase hex digits, with leading zeros kept, so destination names have a
        // fixed-width prefix.
        return hash.ToString("x8", CultureInfo.InvariantCulture);
    }

    private static MaterialCustomization? FindCustomization(AvatarProject project, string rendererPath, int slot)
        => project.MaterialCustomizations.FirstOrDefault(c => string.Equals(c.RendererPath, rendererPath, StringComparison.Ordinal) && c.Slot == slot);

    private static MaterialGroupCustomization? FindGroupCustomization(AvatarProject project, string originalMaterialPath)
        => project.MaterialGroupCustomizations.FirstOrDefault(c => string.Equals(c.OriginalMaterialPath, originalMaterialPath, StringComparison.Ordinal));

    private AvatarProject RequireProject(Guid projectId)
        => _projects.Find(projectId) ?? throw new CustomizationException(CustomizationError.ProjectNotFound, $"avatar project {projectId} does not exist");

    /// <summary>
    /// A null base name means no base is applied; customization refuses to run without one.
    /// </summary>
    private static string RequireBase(AvatarProject project) => project.BaseInstanceName
        ?? throw new CustomizationException(CustomizationError.BaseNotApplied, "apply a base before customizing — everything attaches to the avatar root");

    private static void RequireProvisioned(AvatarProject project)
    {
        // The path must exist on disk now, not just be recorded. A deleted folder fails the same
        // way as an unset one.
        if (project.UnityProjectPath == null || !Directory.Exists(project.UnityProjectPath))
        {
            throw new CustomizationException(CustomizationError.ProjectNotProvisioned, $"project '{project.Name}' has no Unity project on disk");
        }
    }

    private void TouchMaterials(AvatarProject project, HistoryStep? step = null)
    {
        // The revision is bumped before the commit, so the persisted project carries the new
        // revision.
        project.MaterialsRevision++;
        Touch(project, step);
    }

    private void TouchPhysBones(AvatarProject project, HistoryStep? step = null)
    {
        project.PhysBonesRevision++;
        Touch(project, step);
    }

    private void Touch(AvatarProject project, HistoryStep? step = null)
    {
        // With no history step the change is stored through CommitQuietly; with a step it goes
        // through Commit with that step.
        if (step is null)
        {
            _committer.CommitQuietly(project);
            return;
        }

        _committer.Commit(project, step);
    }
}
