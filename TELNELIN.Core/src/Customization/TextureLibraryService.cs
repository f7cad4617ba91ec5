using System.Security.Cryptography;
using TELNELIN.Core.Domain;
using TELNELIN.Core.Storage;

namespace TELNELIN.Core.Customization;

/// <summary>
/// The shared texture library. A library texture is a deduplicated file under
/// <see cref="AppPaths.TextureLibraryDirectory"/>. Import sources: a file picked from disk,
/// or a texture referenced by one of the project's own assets.
/// </summary>
public sealed class TextureLibraryService
{
    private readonly AppPaths _paths;
    private readonly ILibraryTextureRepository _textures;
    private readonly IAvatarProjectRepository _projects;

    public TextureLibraryService(AppPaths paths, ILibraryTextureRepository textures, IAvatarProjectRepository projects)
    {
        _paths = paths;
        _textures = textures;
        _projects = projects;
    }

    public IReadOnlyList<LibraryTexture> GetAll()
        => [.. _textures.GetAll().OrderByDescending(static t => t.CreatedAt)];

    /// <summary>Absolute path of a library texture's backing file.</summary>
    public string FilePath(LibraryTexture texture) => Path.Combine(_paths.TextureLibraryDirectory, texture.FileName);

    /// <summary>
    /// Adds a file from outside the project to the library. Deduplicated by content — importing
    /// the same bytes twice returns the existing entry.
    /// </summary>
    /// <exception cref="CustomizationException">
    /// <see cref="CustomizationError.TextureFileMissing"/> / <see cref="CustomizationError.TextureFileUnreadable"/>
    /// / <see cref="CustomizationError.TextureLibraryUnwritable"/> per the failing step.
    /// </exception>
    public async Task<LibraryTexture> ImportFromFileAsync(string sourceFile, string? sourceHint = null,
        CancellationToken cancellationToken = default)
    {
        // Checked up front for a clear error; the catch below still handles the file vanishing
        // before the read.
        if (!File.Exists(sourceFile))
        {
            throw new CustomizationException(CustomizationError.TextureFileMissing, $"no file at '{sourceFile}'");
        }

        byte[] bytes;
        try { bytes = await File.ReadAllBytesAsync(sourceFile, cancellationToken).ConfigureAwait(false); }
        catch (Exception ex) when (ex is FileNotFoundException or DirectoryNotFoundException)
        {
            throw new CustomizationException(CustomizationError.TextureFileMissing, $"no file at '{sourceFile}'", ex);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            throw new CustomizationException(CustomizationError.TextureFileUnreadable, $"cannot read '{sourceFile}'", ex);
        }

        // Lowercase hex of SHA-256, 64 characters, is the dedup key passed to FindBySha.
        var sha = Convert.ToHexString(SHA256.HashData(bytes)).ToLowerInvariant();
        var existing = _textures.FindBySha(sha);
        // A stored row whose file is gone does not count as a duplicate; the bytes are written
        // again and the row is upserted.
        if (existing is not null && File.Exists(FilePath(existing)))
        {
            return existing;
        }

        // The first 16 hex characters of the hash keep names unique per content while keeping the
        // original name readable, e.g. "3f2a…9c01_skin.png".
        var fileName = sha[..16] + "_" + SanitizeFileName(Path.GetFileName(sourceFile));
        var target = Path.Combine(_paths.TextureLibraryDirectory, fileName);
        try
        {
            // Write failures become TextureLibraryUnwritable, which is kept apart from source read
            // failures.
            await File.WriteAllBytesAsync(target, bytes, cancellationToken).ConfigureAwait(false);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            throw new CustomizationException(CustomizationError.TextureLibraryUnwritable, $"cannot write '{target}'", ex);
        }

        // Probes the written library copy; on non-Windows or an undecodable image both sides are
        // 0.
        var (width, height) = ProbeDimensions(target);
        var texture = new LibraryTexture
        {
            FileName = fileName,
            DisplayName = Path.GetFileNameWithoutExtension(sourceFile),
            Sha256 = sha,
            ByteSize = bytes.Length,
            Width = width,
            Height = height,
            SourceHint = sourceHint ?? string.Empty,
        };
        // The row is stored only after the file is written, so a failed write leaves no row
        // behind.
        _textures.Upsert(texture);
        return texture;
    }

    /// <summary>
    /// Pulls a texture property value (an <c>Assets/…</c>-relative path) out of the named
    /// project into the library.
    /// </summary>
    public Task<LibraryTexture> ImportFromProjectAsync(Guid projectId, string assetPath,
        CancellationToken cancellationToken = default)
    {
        var project = _projects.Find(projectId);
        var unityPath = project?.UnityProjectPath;
        // An unknown project id, a project without a Unity path, and an empty asset path all
        // report TextureFileMissing.
        if (unityPath is null || string.IsNullOrEmpty(assetPath))
        {
            throw new CustomizationException(CustomizationError.TextureFileMissing, $"no project texture at '{assetPath}'");
        }

        // Asset paths use forward slashes, so they are converted to the OS separator before
        // combining.
        var sourceFile = Path.Combine(unityPath, assetPath.Replace('/', Path.DirectorySeparatorChar));
        // The project name is recorded as the source hint, which is otherwise empty for disk
        // imports.
        return ImportFromFileAsync(sourceFile, project!.Name, cancellationToken);
    }

    /// <summary>Removes a library texture (row + file). Returns false when the id is unknown.</summary>
    public bool Remove(Guid id)
    {
        var texture = _textures.Find(id);
        if (texture is null)
        {
            return false;
        }

        // The row is deleted first; a file that cannot be deleted is left behind and the call
        // still returns true.
        _textures.Delete(id);
        try { File.Delete(FilePath(texture)); }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { }
        return true;
    }

    // GDI+ where available, 0×0 otherwise.
    private static (int Width, int Height) ProbeDimensions(string file)
    {
        // GDI+ via System.Drawing is Windows-only, so other platforms skip probing.
        if (!OperatingSystem.IsWindows())
        {
            return (0, 0);
        }

        try
        {
            return ProbeWithGdi(file);
        }
        catch (Exception ex) when (ex is IOException or ArgumentException or OutOfMemoryException or System.Runtime.InteropServices.ExternalException)
        {
            return (0, 0);
        }
    }

    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
    private static (int Width, int Height) ProbeWithGdi(string file)
    {
        using var image = System.Drawing.Image.FromFile(file);
        return (image.Width, image.Height);
    }

    private static string SanitizeFileName(string fileName)
    {
        var chars = fileName.ToCharArray();
        var invalid = Path.GetInvalidFileNameChars();
        for (var i = 0; i < chars.Length; i++)
        {
            // Each invalid file-name character is replaced with '_', so the length stays the same
            // and the result stays usable as a path segment.
            if (Array.Exists(invalid, c => c == chars[i]))
            {
                chars[i] = '_';
            }
        }

        return new string(chars);
    }
}
