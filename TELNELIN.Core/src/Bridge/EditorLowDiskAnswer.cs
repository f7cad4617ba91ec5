namespace TELNELIN.Core.Bridge;

/// <summary>
/// The user's answer to the low-disk prompt before the editor opens or records.
/// </summary>
public enum EditorLowDiskAnswer
{
    TryAgain,
    OpenAnyway,
    ClearAndContinue,
    ContinueWithoutRecording,
    Cancel,
    CancelOperation,
    Dismissed
}
