using TELNELIN.Core.Domain;
using TELNELIN.Core.Import;
using TELNELIN.Core.Storage;

namespace TELNELIN.Core.Samples;

/// <summary>
/// Imports the bundled sample avatar, its matching outfit, and their thumbnails idempotently,
/// preserving asset IDs across versions and restarts.
/// </summary>
public sealed class SampleAvatarService : ISampleAvatarService, IDisposable
{
  /// <summary>
  /// The known slug of the sample base. A local constant rather than an
  /// <see cref="BaseIdentityRules"/> reference: the cohesion layer must not depend on the
  /// identity layer.
  /// </summary>
  private const string SampleBaseSlug = "otto";

  private SampleAvatarBundleOptions options;
  private AppPaths paths;
  private IImportIntakeService intake;
  private IAssetRepository assets;
  private IAvatarProjectRepository projects;
  private IThumbnailCache thumbnails;
  /// <summary>
  /// One-permit semaphore serialising every import and thumbnail refresh, so two callers cannot
  /// stage, retire or upsert the same sample rows at once.
  /// </summary>
  private readonly SemaphoreSlim gate;

  public SampleAvatarService(
    SampleAvatarBundleOptions options,
    AppPaths paths,
    IImportIntakeService intake,
    IAssetRepository assets,
    IAvatarProjectRepository projects,
    IThumbnailCache thumbnails)
  {
    this.options = options;
    this.paths = paths;
    this.intake = intake;
    this.assets = assets;
    this.projects = projects;
    this.thumbnails = thumbnails;
    gate = new SemaphoreSlim(1, 1);
  }

  public void Dispose()
  {
    gate.Dispose();
  }

  public bool BaseAvailable => File.Exists(BundlePath(options.BasePackageFileName));

  public bool OutfitAvailable => File.Exists(BundlePath(options.OutfitPackageFileName));

  public Task<Asset?> EnsureBaseImportedAsync(CancellationToken cancellationToken = default) =>
    EnsureImportedAsync(
      options.BasePackageFileName,
      options.BaseThumbnailFileName,
      options.BaseDisplayName,
      new DetectionResolution
      {
        Category = AssetCategory.Base,
        TargetBase = SampleBaseSlug,
        Sample = true,
      },
      cancellationToken
    );

  public Task<Asset?> EnsureOutfitImportedAsync(CancellationToken cancellationToken = default) =>
    EnsureImportedAsync(
      options.OutfitPackageFileName,
      options.OutfitThumbnailFileName,
      options.OutfitDisplayName,
      new DetectionResolution
      {
        Category = AssetCategory.Outfit,
        TargetBase = SampleBaseSlug,
        Sample = true,
      },
      cancellationToken
    );

  public async Task RefreshThumbnailsAsync(CancellationToken cancellationToken = default)
  {
    await gate.WaitAsync(cancellationToken).ConfigureAwait(false);
    try
    {
      // Walks EVERY stable staged sample row rather than only the currently configured
      // versioned file names. A user still on an older sample keeps its old name,
      // so a current-filename-only lookup would give them a permanent placeholder even
      // with the pack present. This fallback applies to both the base and the outfit.
      this.RefreshThumbnails(options.BasePackageFileName, options.BaseThumbnailFileName);
      this.RefreshThumbnails(options.OutfitPackageFileName, options.OutfitThumbnailFileName);
    }
    finally
    {
      gate.Release();
    }
  }

  private void RefreshThumbnails(string fileName, string thumbnailFileName)
  {
    foreach (Asset asset in assets.GetAll())
    {
      if (!this.IsStagedSample(asset, fileName))
        continue;
      this.ApplyThumbnail(asset, thumbnailFileName);
    }
  }

  private async Task<Asset?> EnsureImportedAsync(
    string fileName,
    string thumbnailFileName,
    string displayName,
    DetectionResolution resolution,
    CancellationToken cancellationToken
  )
  {
    string bundle = BundlePath(fileName);
    if (!File.Exists(bundle))
      return null;

    await gate.WaitAsync(cancellationToken).ConfigureAwait(false);
    try
    {
      // The name carries the first 8 hex digits of the pack's SHA-256, e.g. "otto.zip" becomes
      // "otto-1a2b3c4d.zip"; new pack bytes give a new name, while identical bytes reuse the
      // existing row and its asset ID.
      string versionedName = VersionedName(fileName, bundle);
      string stable = Path.Combine(paths.SamplesDirectory, versionedName);

      // Already imported at this exact version: nothing to re-stage or re-store.
      Asset? existing = assets
        .GetAll()
        .FirstOrDefault(a =>
          string.Equals(a.ArchivePath, stable, StringComparison.OrdinalIgnoreCase)
        );
      if (existing is not null)
      {
        this.ApplyThumbnail(existing, thumbnailFileName);
        return existing;
      }

      // Overwrite covers a file left in place whose asset row is gone, so the import can proceed
      // instead of failing on an existing file.
      File.Copy(bundle, stable, overwrite: true);

      // Drop superseded staged copies (and their assets) BEFORE the import runs. Anything
      // still referenced by a saved project is left for that project's own repair/replace
      // flow to resolve.
      this.RetireSupersededVersions(fileName, versionedName);

      ImportItem? run = await intake
        .ImportPreResolvedAsync(
          stable,
          resolution,
          onBeforeStore: null,
          cancellationToken: cancellationToken
        )
        .ConfigureAwait(false);
      // A null run or a run without an asset ID yields null rather than throwing.
      if (run?.AssetId is not Guid assetId)
        return null;
      Asset? asset = assets.Find(assetId);
      if (asset is null)
        return null;

      // The display name is reapplied only after a fresh import; a row found at the current
      // version keeps whatever name it has.
      if (!string.Equals(asset.Name, displayName, StringComparison.Ordinal))
      {
        asset.Name = displayName;
        assets.Upsert(asset);
      }
      this.ApplyThumbnail(asset, thumbnailFileName);
      return asset;
    }
    finally
    {
      gate.Release();
    }
  }

  /// <summary>
  /// Removes every staged sample file and asset that is neither the just-staged
  /// <paramref name="currentStableName"/> nor referenced by a saved project, so re-importing
  /// the upgraded pack stably replaces the old copy instead of coexisting with it.
  /// </summary>
  private void RetireSupersededVersions(string fileName, string currentStableName)
  {
    // Collects every base and worn outfit ID across saved projects; those assets survive
    // retirement even when superseded.
    HashSet<Guid> inUse = new();
    foreach (AvatarProject project in projects.GetAll())
    {
      if (project.BaseAssetId is Guid baseId)
        inUse.Add(baseId);
      foreach (AppliedOutfit worn in project.AppliedOutfits)
        inUse.Add(worn.AssetId);
    }

    foreach (Asset staged in assets.GetAll())
    {
      if (!this.IsStagedSample(staged, fileName))
        continue;
      string? name = Path.GetFileName(staged.ArchivePath);
      if (string.Equals(name, currentStableName, StringComparison.OrdinalIgnoreCase))
        continue;
      if (inUse.Contains(staged.Id))
        continue;
      assets.Delete(staged.Id);
      // The row is removed before the file, so a file that refuses deletion is only an orphan and
      // the second pass retries it next time.
      TryDelete(staged.ArchivePath);
    }

    // Old files no longer backing any asset and not the current staged copy.
    foreach (string file in Directory.EnumerateFiles(paths.SamplesDirectory))
    {
      string name = Path.GetFileName(file);
      if (!IsSampleFileName(name, fileName))
        continue;
      if (string.Equals(name, currentStableName, StringComparison.OrdinalIgnoreCase))
        continue;
      // Re-reads the repository per file because the loop above may have just deleted rows; a file
      // still backing a kept asset is skipped.
      if (assets.GetAll().Any(a => string.Equals(a.ArchivePath, file, StringComparison.OrdinalIgnoreCase)))
        continue;
      TryDelete(file);
    }
  }

  /// <summary>
  /// True for an asset whose archive is a staged copy of this pack in the samples directory.
  /// </summary>
  private bool IsStagedSample(Asset asset, string fileName)
  {
    string? archivePath = asset.ArchivePath;
    // The directory must match the samples directory exactly, so an archive in a subfolder or
    // elsewhere is never treated as staged.
    return archivePath is not null
      && string.Equals(Path.GetDirectoryName(archivePath), paths.SamplesDirectory, StringComparison.OrdinalIgnoreCase)
      && IsSampleFileName(Path.GetFileName(archivePath), fileName);
  }

  /// <summary>
  /// True for a staged file belonging to this pack: the exact current name, or any versioned
  /// copy sharing the pack's versioned name shape (versioned name plus a content-hash
  /// suffix before the extension).
  /// </summary>
  private static bool IsSampleFileName(string candidateName, string fileName) =>
    string.Equals(candidateName, fileName, StringComparison.OrdinalIgnoreCase)
    || (candidateName.StartsWith(
          Path.GetFileNameWithoutExtension(fileName) + "-",
          StringComparison.OrdinalIgnoreCase
        )
        && candidateName.EndsWith(
          Path.GetExtension(fileName),
          StringComparison.OrdinalIgnoreCase
        ));

  private static void TryDelete(string path)
  {
    // Best effort: a staged file still in use elsewhere is simply left in place.
    try
    {
      File.Delete(path);
    }
    catch (IOException)
    {
    }
    catch (UnauthorizedAccessException)
    {
    }
  }

  /// <summary>
  /// Derives the thumbnail from the separate PNG in the content store, content-keyed by the
  /// thumbnail file's own bytes, and repairs an existing row that points at a missing or
  /// wrong file. The thumbnail is applied to an existing asset as well as a newly imported one.
  /// </summary>
  private void ApplyThumbnail(Asset asset, string thumbnailFileName)
  {
    string source = BundlePath(thumbnailFileName);
    if (!File.Exists(source))
      return;

    string thumbnailPath;
    try
    {
      // The key changes when the PNG bytes change, so a replaced thumbnail gets a new cache entry
      // rather than reusing the old one.
      string key = $"sample-{Path.GetFileNameWithoutExtension(thumbnailFileName)}-{ContentHash(source)}";
      thumbnailPath = thumbnails.StoreLocal(source, key);
    }
    catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
    {
      return;
    }
    // Skips the write when the row already points at this path, so repeated calls do not
    // re-upsert.
    if (thumbnailPath is null || string.Equals(asset.ThumbnailPath, thumbnailPath, StringComparison.OrdinalIgnoreCase))
      return;

    // Writes through a freshly loaded row so only the thumbnail path changes in storage, then
    // mirrors it on the caller's instance.
    Asset? persisted = assets.Find(asset.Id);
    if (persisted is not null)
    {
      persisted.ThumbnailPath = thumbnailPath;
      assets.Upsert(persisted);
    }
    asset.ThumbnailPath = thumbnailPath;
  }

  private static string VersionedName(string fileName, string bundlePath) =>
    $"{Path.GetFileNameWithoutExtension(fileName)}-{ContentHash(bundlePath)}{Path.GetExtension(fileName)}";

  private static string ContentHash(string path)
  {
    using FileStream stream = File.OpenRead(path);
    // 8 hex characters is 32 bits of the hash, enough to tell pack versions apart in a file name.
    return Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(stream))[..8].ToLowerInvariant();
  }

  private string BundlePath(string fileName) => Path.Combine(options.Directory, fileName);
}
