namespace TELNELIN.Core.Ledger;

/// <summary>One file's finding from an integrity check.</summary>
public sealed record IntegrityIssue(string Path, IntegrityIssueKind Kind);
