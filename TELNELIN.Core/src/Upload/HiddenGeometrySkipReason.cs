namespace TELNELIN.Core.Upload;

/// <summary>Why a <see cref="HiddenGeometryPlan"/> removes nothing; <see cref="None"/> when it goes ahead.</summary>
public enum HiddenGeometrySkipReason
{
    /// <summary>The plan goes ahead.</summary>
    None,
    /// <summary>The editor gave no trace to plan from.</summary>
    TraceUnavailable,
    /// <summary>No mesh qualifies for removal.</summary>
    NoCandidates,
    /// <summary>Nothing covers the candidates.</summary>
    NoOccluders,
}
