namespace TELNELIN.App.Services;

/// <summary>What the editor status handler does to the preview stream after an answered status.</summary>
public enum StageRealignStep
{
    /// <summary>Leave the stream as it is.</summary>
    None,
    /// <summary>Start a stream that is down on a previewable avatar.</summary>
    Start,
    /// <summary>Stop a stream whose avatar is no longer previewable.</summary>
    Stop,
    /// <summary>Retarget a live stream whose content root was replaced.</summary>
    Restart,
}
