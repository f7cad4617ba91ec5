using TELNELIN.Core.Storage;

namespace TELNELIN.Core.Setup;

/// <summary>
/// <see cref="ISetupResidueJanitor"/> on the real disk: leftover files in the tools folder, then
/// every project folder whose provisioning claim was abandoned.
/// </summary>
public sealed class SetupResidueJanitor : ISetupResidueJanitor
{
    /// <summary>
    /// File names setup once saved into the tools folder and removes when it finds them.
    /// </summary>
    private static readonly string[] AbandonedToolFiles = ["UnityHubSetup.exe"];

    private readonly AppPaths paths;
    private readonly IAvatarProjectRepository projects;
    private readonly IProvisioningClaims claims;

    public SetupResidueJanitor(AppPaths paths, IAvatarProjectRepository projects, IProvisioningClaims claims)
    {
        this.paths = paths;
        this.projects = projects;
        this.claims = claims;
    }

    public async Task SweepAsync(CancellationToken cancellationToken = default)
    {
        // The tools folder, and only its top level.
        SweepToolsFolder(cancellationToken);

        await SweepAbandonedProjectsAsync(cancellationToken).ConfigureAwait(false);
    }

    private void SweepToolsFolder(CancellationToken cancellationToken)
    {
        IEnumerable<string> candidates;
        try
        {
            // Materialised inside the try so an enumeration failure partway through is caught here
            // rather than in the loop.
            candidates = Directory.EnumerateFiles(paths.ToolsDirectory).ToList();
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // A folder nothing can be read from is reported where setup uses it.
            return;
        }

        foreach (var path in candidates)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // Only file names are matched, so a subfolder's contents are never touched.
            if (IsAbandonedToolFile(Path.GetFileName(path)))
            {
                TransientFiles.TryDelete(path);
            }
        }
    }

    /// <summary>
    /// Whether <paramref name="name"/> is a file setup left in the tools folder: a saved
    /// installer, or a staging copy recognised by its suffix.
    /// </summary>
    private static bool IsAbandonedToolFile(string name) =>
        AbandonedToolFiles.Contains(name, StringComparer.OrdinalIgnoreCase)
        || TransientFiles.StagingSuffixes.Any(s => name.EndsWith(s, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Removes an abandoned avatar's folder once its owner is confirmed to be gone, or keeps the
    /// folder and, with it, the claim record: either is what lets a later run try again.
    /// </summary>
    private async Task SweepAbandonedProjectsAsync(CancellationToken cancellationToken)
    {
        foreach (var claim in claims.List())
        {
            cancellationToken.ThrowIfCancellationRequested();

            // A live owner, including this very run: its folder is in use.
            if (ProvisioningClaims.IsOwnerAlive(claim))
            {
                continue;
            }

            // Overlap in either direction counts, so a claim inside or around a recorded project
            // keeps the folder.
            if (IsRecordedAvatar(claim.ProjectPath))
            {
                // A folder the project table knows is not setup's to remove; only the claim is closed.
                claims.Close(claim.Id);
                continue;
            }

            // Ownership of the pre-existing folder flag decides how much may be removed; the claim
            // closes only after removal succeeds.
            if (await ProjectFolderCleanup.TryRemoveAsync(claim.ProjectPath, claim.DirectoryExistedBefore)
                .ConfigureAwait(false))
            {
                claims.Close(claim.Id);
            }
            else
            {
                // Kept for a later run.
                SetupLog.Write(paths, "setup sweep could not remove the abandoned project folder '" +
                    claim.ProjectPath + "'; retrying next launch");
            }
        }
    }

    /// <summary>
    /// Whether a project folder overlaps one recorded in the project table.
    /// </summary>
    private bool IsRecordedAvatar(string projectPath) =>
        projects.GetAll().Any(p => p.UnityProjectPath is { Length: > 0 } path
            && PathScope.Overlaps(projectPath, path));
}
