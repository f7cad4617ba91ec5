namespace TELNELIN.Core.Domain;

/// <summary>How the avatar test debounces hand gestures; the zero value leaves the bridge's own default.</summary>
public enum GestureDebounceMode
{
    /// <summary>The bridge's own default.</summary>
    Default,
}
