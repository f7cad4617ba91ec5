using TELNELIN.Core.Domain;

namespace TELNELIN.Core.Export;

// Owns only "write one .unitypackage of an avatar project": it does not apply or restore an upload's visual overrides
// (lollipop skin/palette/range, lookup materials/textures), does not assemble an upload's shippable content, does not
// decide history/websites wording or what UI says on success/fail, and does not scan a project for outfit pieces
// (outfit-curated mode asks the registry service — that is product logic, not archiving).
// Returns a typed outcome; the UI message page formats, which refusal said what.
public interface IAvatarProjectExporter
{
    /// <summary>
    /// appVersion is stamped into the package; report progress through the given IProgress when one
    /// is passed.
    /// </summary>
    Task<AvatarExportResult> ExportAsync(AvatarProject project, string destinationFile, string appVersion, IProgress<AvatarExportProgress> progress = null, CancellationToken cancellationToken = default);
}
