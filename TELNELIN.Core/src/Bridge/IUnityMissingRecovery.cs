using TELNELIN.Core.Setup;

namespace TELNELIN.Core.Bridge;

/// <summary>
/// Restores a Unity editor that the hub tracks but the disk no longer has.
/// </summary>
public interface IUnityMissingRecovery
{
    /// <summary>
    /// One attempt. Returns <c>false</c> when no fix could be made for this fault.
    /// </summary>
    Task<bool> TryReinstallAsync(CancellationToken cancellationToken);

    /// <summary>
    /// Default returns false, so an implementation without this override reports that no repair was
    /// made.
    /// </summary>
    Task<bool> TryRepairBrokenAsync(UnityInstallation editor, string missingPart,
        CancellationToken cancellationToken) => Task.FromResult(false);
}
