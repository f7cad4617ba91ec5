namespace TELNELIN.Core.Wardrobe;

/// <summary>One member file's parsed base version.</summary>
public sealed record BaseVersionRow(string PrefabPath, string PackagePath);
