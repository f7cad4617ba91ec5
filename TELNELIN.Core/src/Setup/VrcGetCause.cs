namespace TELNELIN.Core.Setup;

/// <summary>
/// What a vrc-get failure came from, as read from its output or the operating system error.
/// </summary>
public enum VrcGetCause
{
    Network,
    NotFound,
    DiskFull,
    AccessDenied,
    InUse,
    Unknown
}
