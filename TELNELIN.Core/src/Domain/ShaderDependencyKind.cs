namespace TELNELIN.Core.Domain;

// What a packaged shader means for a pre-made project: a bundled package resolves itself from the project's manifest
// once the packages generation accepts the extracted payload entry (shadow-adoption.md's per-entry acceptance), and
// an embedded one is the unitypackage's own shader asset, imported while the pipeline stages a new project.
public enum ShaderDependencyKind
{
    /// <summary>
    /// MaterialRequirement names a shader that a material needs but the package does not provide.
    /// </summary>
    BundledPackage,
    EmbeddedPayload,
    MaterialRequirement
}
