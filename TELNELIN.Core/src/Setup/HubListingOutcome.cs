namespace TELNELIN.Core.Setup;

/// <summary>
/// How asking the Hub for its installed editors went.
/// </summary>
public enum HubListingOutcome
{
    Ok,
    Timeout,
    Failed
}
