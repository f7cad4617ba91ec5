namespace TELNELIN.App.Services;

/// <summary>An action that <see cref="CustomizationActionService"/> runs on one studio row.</summary>
public enum CustomizationActionKind
{
    /// <summary>The row's ability was removed.</summary>
    Remove,
    /// <summary>The row's shipped ability was hidden.</summary>
    Hide,
    /// <summary>A hidden or removed ability was brought back.</summary>
    Restore,
}
