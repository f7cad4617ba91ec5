namespace TELNELIN.Core.Domain;

/// <summary>
/// The library rules that are pure arithmetic.
/// </summary>
public static class LibraryRules {
    /// <summary>
    /// Projects ordered most recently used first.
    /// </summary>
    public static IEnumerable<AvatarProject> InHomeOrder(IEnumerable<AvatarProject> projects) {
        ArgumentNullException.ThrowIfNull(projects);
        return projects.OrderByDescending(p => p.LastUsedAt);
    }

    /// <summary>
    /// A project past the cap in home order is view-only; no cap means none is.
    /// </summary>
    public static bool IsViewOnly(Guid projectId, IEnumerable<AvatarProject> projects, int? cap) {
        if (cap is not { } limit) { return false; }
        // Ties in LastUsedAt keep input order; an id not in the list gives -1 and so is never
        // view-only. With cap 3, the fourth most recent is view-only.
        return InHomeOrder(projects).Select(p => p.Id).ToList().IndexOf(projectId) >= limit;
    }

    public static bool IsAtCap(int count, int? cap) {
        if (cap is not { } limit) { return false; }
        // Reaching the cap already counts, e.g. 3 projects with cap 3 is at cap.
        return count >= limit;
    }

    public static bool IsFolderMissing(AvatarProject project) {
        ArgumentNullException.ThrowIfNull(project);
        // An empty path counts as missing without touching the disk.
        return string.IsNullOrEmpty(project.UnityProjectPath) || !Directory.Exists(project.UnityProjectPath);
    }
}
