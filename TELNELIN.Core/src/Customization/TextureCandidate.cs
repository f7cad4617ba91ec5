namespace TELNELIN.Core.Customization;

/// <summary>
/// One file the picker can apply to a texture-typed property: a compatible asset from
/// its install <c>Textures/</c> folder (deep scan), plus — when the property already
/// has a texture — that texture's own file as the current-selection candidate.
/// </summary>
/// <param name="AssetPath">Tokenized relative path — persisted in a texture choice.</param>
/// <param name="FileName">Display name; also what the material-preset diff records.</param>
/// <param name="IsCurrent">The property-current candidate, marked "Current" in the picker.</param>
public sealed record TextureCandidate(string AssetPath, string FileName, bool IsCurrent);
