namespace TELNELIN.Core.Toggles;

/// <summary>Progress steps of <see cref="IToggleService.SyncAsync"/>.</summary>
public enum ToggleStage
{
    StartingEditor,
    PreparingIcons,
    Syncing,
}
