namespace TELNELIN.Core.Bridge;

/// <summary>
/// Why an editor launch failed, as the <see cref="BridgeException.Reason"/> of its
/// <see cref="BridgeErrorCode.EditorStartFailed"/>.
/// </summary>
public static class EditorStartReason
{
    /// <summary>No editor of the known-good version is installed.</summary>
    public const string UnityMissing = "unityMissing";

    /// <summary>The editor process ended before its bridge answered.</summary>
    public const string EditorExited = "editorExited";

    /// <summary>A dialog held the launch up until it gave up.</summary>
    public const string DialogBlocked = "dialogBlocked";

    /// <summary>The disk was too full for the editor to open the project.</summary>
    public const string LowDisk = "lowDisk";

    /// <summary>The Package Manager could not resolve the project's packages.</summary>
    public const string PackagesUnresolved = "packagesUnresolved";

    /// <summary>The editor showed no progress and no bridge for the stall timeout.</summary>
    public const string Stalled = "stalled";

    /// <summary>The launch ran past its hard timeout while still making progress.</summary>
    public const string TimedOut = "timedOut";

    /// <summary>The editor found no valid license.</summary>
    public const string NoLicense = "noLicense";

    public static IReadOnlySet<string> All { get; } = new HashSet<string>(StringComparer.Ordinal)
    {
        UnityMissing, EditorExited, DialogBlocked, LowDisk, PackagesUnresolved, Stalled, TimedOut, NoLicense,
    };
}
