namespace TELNELIN.Core.Toggles;

/// <summary>One drive for a set of pieces read off their stated layers (<see cref="PieceCoverage.Drive"/>).</summary>
public enum SwitchDrive
{
    /// <summary>The layers drive the pieces shown, or no layer binds them.</summary>
    Shown,
    /// <summary>Every bound layer reads inverse.</summary>
    Inverted,
    /// <summary>A proven backwards switch.</summary>
    Backwards,
}
