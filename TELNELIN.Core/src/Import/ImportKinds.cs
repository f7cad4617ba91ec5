namespace TELNELIN.Core.Import;

/// <summary>What the intake is doing with one import item right now.</summary>
public enum ImportActivity
{
    None,
    Extracting,
    Analyzing,
    Promoting,
}

/// <summary>Which choice produced a <see cref="ReviewBaseAnswer"/>.</summary>
public enum ReviewBaseChoice
{
    /// <summary>No answer given.</summary>
    Unanswered,

    /// <summary>One concrete base.</summary>
    Base,

    /// <summary>The universal choice.</summary>
    NotSpecific,

    /// <summary>The detected-bases control.</summary>
    DetectedBases,
}

/// <summary>How a re-detection of an asset ended.</summary>
public enum RedetectStatus
{
    /// <summary>The new verdict was stored.</summary>
    Completed,

    /// <summary>The asset changed while detection ran, so nothing was stored.</summary>
    Conflict,
}
