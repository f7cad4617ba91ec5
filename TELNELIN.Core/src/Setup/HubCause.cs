namespace TELNELIN.Core.Setup;

/// <summary>
/// What the Hub's output says an editor install failed on.
/// </summary>
public enum HubCause
{
    ElevationDeclined,
    DiskFull,
    Network,
    AlreadyInstalled,
    Unknown
}
