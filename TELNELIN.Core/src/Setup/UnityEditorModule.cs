namespace TELNELIN.Core.Setup;

/// <summary>
/// One module an editor install can add beside the editor: its id and the name shown for it.
/// </summary>
public sealed record UnityEditorModule(string Id, string Name)
{
}
