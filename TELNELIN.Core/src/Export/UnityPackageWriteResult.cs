namespace TELNELIN.Core.Export;

/// <summary>Outcome of writing one <c>.unitypackage</c> archive.</summary>
/// <param name="AssetCount">Assets actually written.</param>
/// <param name="SkippedCount">Assets left out because their bytes could not be read.</param>
public sealed record UnityPackageWriteResult(int AssetCount, int SkippedCount);
