namespace TELNELIN.Core.Bridge;

/// <summary>
/// Stable wire strings (camelCase) for the attachment enums, one place so the host's emit side and a
/// CLI's decode side can never drift. Forward-compatible: an unknown wire string decodes to the
/// "can't be sure" case rather than throwing, so an older client survives a newer host's new reason.
/// </summary>
public static class BridgeAttachmentReasons
{
    public static string ToWire(BridgeAttachmentReason reason) => CamelCase(reason.ToString());
    public static string ToWire(BridgeAttachmentMechanism mechanism) => CamelCase(mechanism.ToString());

    /// <summary>
    /// The round-trip check rejects anything but the exact camelCase spelling: "animator" decodes,
    /// while "Animator", "ANIMATOR" or a numeric string like "0" fall back to UnverifiedComponent.
    /// Null and empty fall back the same way.
    /// </summary>
    public static BridgeAttachmentReason ReasonFromWire(string? code)
        => code is not (null or "") && System.Enum.TryParse(code, ignoreCase: true, out BridgeAttachmentReason r) && ToWire(r) == code
            ? r
            : BridgeAttachmentReason.UnverifiedComponent;

    /// <summary>
    /// Unlike reasons, an absent code means None rather than Unverified, while a present but
    /// unknown or mis-cased code becomes Unverified.
    /// </summary>
    public static BridgeAttachmentMechanism MechanismFromWire(string? code)
        => code is null or ""
            ? BridgeAttachmentMechanism.None
            : System.Enum.TryParse(code, ignoreCase: true, out BridgeAttachmentMechanism m) && ToWire(m) == code
                ? m
                : BridgeAttachmentMechanism.Unverified;

    /// <summary>
    /// Assumes a non-empty name, which enum ToString always gives; lowers only the first character,
    /// so "VrcBodyConstraint" becomes "vrcBodyConstraint".
    /// </summary>
    private static string CamelCase(string name) => char.ToLowerInvariant(name[0]) + name[1..];
}
