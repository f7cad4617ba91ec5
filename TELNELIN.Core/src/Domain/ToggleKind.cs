namespace TELNELIN.Core.Domain;

// These spell the settings menu's catalogue (extras/prefab.json)
public enum ToggleKind
{
    /// <summary>
    /// Renaming a member breaks catalogue entries that record the old spelling.
    /// </summary>
    Toggle,
    Slider,
    Menu
}
