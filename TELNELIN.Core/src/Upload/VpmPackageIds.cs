namespace TELNELIN.Core.Upload;

/// <summary>The VPM ids of the optimizer packages whose pinned versions an upload records.</summary>
public static class VpmPackageIds
{
    /// <summary>Avatar Optimizer.</summary>
    public const string AvatarOptimizer = "com.anatawa12.avatar-optimizer";

    /// <summary>Avatar Compressor.</summary>
    public const string AvatarCompressor = "dev.limitex.avatar-compressor";

    /// <summary>Meshia mesh simplification.</summary>
    public const string MeshSimplification = "com.ramtype0.meshia.simplification";
}
