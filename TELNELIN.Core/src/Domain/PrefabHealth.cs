namespace TELNELIN.Core.Domain;

public static class PrefabHealth
{
    /// <summary>
    /// These strings are stored values; renaming one orphans stored verdicts.
    /// </summary>
    public const string Ok = "ok";

    public const string MissingModel = "missing-model";

    public const string NoVisibleContent = "no-visible-content";

    public const string MissingMaterials = "missing-materials";
}
