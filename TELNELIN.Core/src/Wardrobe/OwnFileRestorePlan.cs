namespace TELNELIN.Core.Wardrobe;

/// <summary>A resolved restore request - the decision behind the `own-file
/// restore / … / present` tokens. A value, so tests can assert on plans
/// rather than on bytes.</summary>
public sealed record OwnFileRestorePlan(
    OwnFileRestoreOutcome Outcome,
    IReadOnlyList<OwnFileEntry> Entries,
    int MetasKept = 0,
    int Conflicts = 0)
{
    /// <summary>The member files this restore would (re)write.</summary>
    public int Files => Entries.Count(e => !e.IsFolder);

    /// <summary>The member folders it would create.</summary>
    public int Folders => Entries.Count(e => e.IsFolder);

    /// <summary>The project path of the first member file it would restore,
    /// or null when it restores no file.</summary>
    public string? Landing => Entries.FirstOrDefault(e => !e.IsFolder)?.ProjectPath;

    /// <summary>The stable consumer token: <c>restore</c>,
    /// <c>notOwnPackage</c>, <c>nothingMissing</c>, <c>wouldOverwrite</c> or
    /// <c>packageUnreadable</c> - what a consumer switches on.</summary>
    public string Token => Outcome switch
    {
        OwnFileRestoreOutcome.Restore => "restore",
        OwnFileRestoreOutcome.NotOwnPackage => "notOwnPackage",
        OwnFileRestoreOutcome.NothingMissing => "nothingMissing",
        OwnFileRestoreOutcome.WouldOverwrite => "wouldOverwrite",
        OwnFileRestoreOutcome.PackageUnreadable => "packageUnreadable",
        _ => "unknown",
    };
}
