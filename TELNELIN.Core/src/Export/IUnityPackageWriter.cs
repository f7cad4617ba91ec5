namespace TELNELIN.Core.Export;

// Owns only zipping a file or directory already on disk to one path under a fixed asset prefix.
// Nothing in this interface names an avatar, the manifest contract, or meta.guid.
public interface IUnityPackageWriter
{
    /// <summary>
    /// Packs only what is already on disk, so anything the package needs must be saved before this
    /// call.
    /// </summary>
    Task<UnityPackageWriteResult> WriteAsync(string projectPath, string destinationFile, IProgress<AvatarExportProgress> progress = null, CancellationToken cancellationToken = default);

}
