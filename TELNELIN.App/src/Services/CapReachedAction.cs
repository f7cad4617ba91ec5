namespace TELNELIN.App.Services;

/// <summary>The add that ran into the plan's active-avatar cap.</summary>
public enum CapReachedAction
{
    Import,
    Copy,
    Lite,
    LiteUpdate,
}
