/*
 * Holds only integer tallies of evidence, such as package, loose-file, FBX-name, script and
 * material-GUID counts, and keeps no names or paths; it has no logic, so every counter starts at
 * zero and callers set each one directly.
 */
namespace TELNELIN.Core.Domain;

/// <summary>Privacy-preserving evidence-pattern counters.</summary>
public sealed class DetectionShape
{
    public int Packages { get; set; }
    public int CompanionPackages { get; set; }
    public int PackagePrefabs { get; set; }
    public int LoosePrefabs { get; set; }
    public int LooseFbx { get; set; }
    public int LooseTextures { get; set; }
    public int ShaderFiles { get; set; }
    public int ScriptFiles { get; set; }
    public int FbxBoneNames { get; set; }
    public int FbxBlendShapeNames { get; set; }
    public int MaterialGuidsReferenced { get; set; }
    public int MaterialGuidsResolvedInMain { get; set; }
    public int MaterialGuidsResolvedInCompanion { get; set; }
    public int MaterialGuidsUnresolved { get; set; }
    public int PackageIdsReferenced { get; set; }
    public int UdonFiles { get; set; }
}
