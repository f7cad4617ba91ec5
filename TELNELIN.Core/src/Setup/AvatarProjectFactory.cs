/*
 * Keeps the supplied known-good versions, IVrcGetTool and bridge package installer as private
 * readonly fields.
 */
namespace TELNELIN.Core.Setup;

public sealed partial class AvatarProjectFactory(
    KnownGoodVersions versions,
    IVrcGetTool vrcGet,
    IBridgePackageInstaller bridgeInstaller) : IAvatarProjectFactory
{
    private readonly KnownGoodVersions _versions = versions;

    private readonly IVrcGetTool _vrcGet = vrcGet;

    private readonly IBridgePackageInstaller _bridgeInstaller = bridgeInstaller;
}
