namespace TELNELIN.Core.Storage;

/// <summary>
/// What one integrity pass found: how many records were scanned, repaired,
/// quarantined or found in a newer format, how many quarantine entries exist,
/// and the individual findings.
/// </summary>
public sealed record DataDoctorReport(
    DataDoctorDepth Depth,
    int RecordsScanned,
    int RecordsRepaired,
    int RecordsQuarantined,
    int RecordsNewerFormat,
    int QuarantineEntries,
    IReadOnlyList<DataDoctorFinding> Findings)
{
    /// <summary>True when any finding was recorded or anything sits in quarantine.</summary>
    public bool NeedsAttention => Findings.Count > 0 || QuarantineEntries > 0;
}
