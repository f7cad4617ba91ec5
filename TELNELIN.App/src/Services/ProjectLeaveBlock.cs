namespace TELNELIN.App.Services;

/// <summary>What makes leaving the loaded project wait (see <see cref="ProjectLeaveGate"/>).</summary>
public enum ProjectLeaveBlock
{
    /// <summary>Nothing: the project can be left now.</summary>
    None,

    /// <summary>The project is still opening.</summary>
    Loading,

    /// <summary>Editor work on the project is still running.</summary>
    Working,
}
