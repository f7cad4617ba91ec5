namespace TELNELIN.Core.Setup;

/// <summary>
/// What an editor version's folder holds: nothing, a complete editor, a leftover that is still being
/// written (Fresh) or has gone quiet (Husk), or something that could not be read.
/// </summary>
public enum VersionFolderState
{
    Absent,
    Fresh,
    Husk,
    Complete,
    Unknown
}
