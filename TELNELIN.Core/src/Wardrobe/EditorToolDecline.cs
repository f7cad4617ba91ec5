namespace TELNELIN.Core.Wardrobe;

//Why a candidate folder was not the editor, coded rather than worded.
public static class EditorToolDecline
{
    /// <summary>
    /// These values are stored or compared as codes, so renaming one changes every reason already
    /// recorded.
    /// </summary>
    public const string Unnamed = "unnamed";
    public const string NotCreated = "notCreated";
    public const string Runtime = "runtime";
    public const string Folders = "folders";
    public const string Landing = "landing";
    public const string Definition = "definition";
    public const string Referenced = "referenced";
    public const string Unreadable = "unreadable";

    //Every decline code, in one set.
    public static IReadOnlySet<string> All { get; } = new HashSet<string>(StringComparer.Ordinal)
    {
        Unnamed,
        NotCreated,
        Runtime,
        Folders,
        Landing,
        Definition,
        Referenced,
        Unreadable,
    };
}
