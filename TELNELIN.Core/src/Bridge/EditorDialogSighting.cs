namespace TELNELIN.Core.Bridge;

/// <summary>
/// A signature of one observed editor dialog.
/// </summary>
public sealed record EditorDialogSighting(string Token, string TitleFingerprint);
