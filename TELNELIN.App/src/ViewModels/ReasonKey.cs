namespace TELNELIN.App.ViewModels;

/// <summary>A locale-neutral reason a surface renders at its own point of use: a string key plus up to two
/// optional substitution values.</summary>
public readonly record struct ReasonKey(string Key, string? Argument = null, string? Argument2 = null);
