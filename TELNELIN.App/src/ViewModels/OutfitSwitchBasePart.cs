namespace TELNELIN.App.ViewModels;

/// <summary>A part of the base model an outfit switch can include, by path and name.</summary>
public sealed record OutfitSwitchBasePart(string Path, string Name);
