namespace TELNELIN.Core.Setup;

/// <summary>
/// The places in setup where file work can fail, as the words a failure is stamped with and a
/// sandboxed run holds files at.
/// </summary>
public static class SetupIoSite
{
    public const string BridgeCopy = "bridgeCopy";

    public const string BridgeSwap = "bridgeSwap";

    public const string UnityHubDownload = "unityHubDownload";

    public const string VrcGetDownload = "vrcGetDownload";

    public const string VrcGetInstall = "vrcGetInstall";

    public static IReadOnlySet<string> All { get; } = new HashSet<string>(StringComparer.Ordinal)
    {
        BridgeCopy, BridgeSwap, UnityHubDownload, VrcGetDownload, VrcGetInstall,
    };
}
