namespace TELNELIN.Core.Setup;

/// <summary>
/// What a file picked as the Unity editor turned out to be.
/// </summary>
public enum UnityEditorPickVerdict
{
    Usable,
    NotUnity,
    WrongVersion
}
