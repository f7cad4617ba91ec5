namespace TELNELIN.Core.Setup;

/// <summary>
/// What a picked <c>Unity.exe</c> is for the purpose it was picked for, and the version it reported.
///
/// Shared so that "which editor will this run on" and "is this file that editor" cannot drift into two answers.
/// </summary>
public sealed record UnityEditorPick(UnityEditorPickVerdict Verdict, string? Version)
{
}
