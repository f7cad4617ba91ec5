namespace TELNELIN.Core.Bridge;

/// <summary>Outcome of upgrading this avatar's legacy materials in place.</summary>
public sealed record BridgeLegacyMaterialUpgrade(int Found, int Upgraded, int Failed, int Unlocked);
