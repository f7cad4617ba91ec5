namespace TELNELIN.App.Services;

/// <summary>How a stream retarget (stop, then start on the new root) ended.</summary>
public enum StreamRetargetOutcome
{
    /// <summary>The stream stopped and started again on the new root.</summary>
    Restarted,
    /// <summary>The stop failed; whether the old stream still runs is undecided.</summary>
    StopFailed,
    /// <summary>The stop landed but the start failed; the stream is down.</summary>
    StartFailed,
    /// <summary>The stream's lifetime ended before the retarget finished.</summary>
    Cancelled,
}
