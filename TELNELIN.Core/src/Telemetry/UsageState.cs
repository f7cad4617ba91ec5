namespace TELNELIN.Core.Telemetry;

/// <summary>
/// What the counter remembers on this machine — the installation's week and
/// which pings have already gone out.
///
/// Missing or unreadable, this is the same as a fresh install.
/// </summary>
public sealed record UsageState
{
    /// <summary>
    /// This installation's name: the Monday (<see cref="UsagePing.WeekOf"/>)
    /// of the week the install is dated from.
    /// </summary>
    public string? InstallWeek { get; init; }

    /// <summary>The day of the last daily ping that went out, <c>yyyy-MM-dd</c>, UTC.</summary>
    public string? LastPingDay { get; init; }

    /// <summary>The ISO week (<c>yyyy-Www</c>) of the last one that went out.</summary>
    public string? LastPingWeek { get; init; }

    /// <summary>The month (<c>yyyy-MM</c>) of the last one that went out.</summary>
    public string? LastPingMonth { get; init; }

    /// <summary>
    /// Which of the milestones the machine has reached — remembered whether
    /// or not anything has gone out for them.
    /// </summary>
    public IReadOnlyList<UsageMilestone> Reached { get; init; } = [];

    /// <summary>Which of <see cref="Reached"/> the server has been told about.</summary>
    public IReadOnlyList<UsageMilestone> Sent { get; init; } = [];
}
