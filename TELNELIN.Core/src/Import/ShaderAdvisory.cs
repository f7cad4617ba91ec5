using TELNELIN.Core.Customization;

namespace TELNELIN.Core.Import;

/// <summary>What a worn item's shader dependency means against the pinned shader packages.</summary>
public enum ShaderAdvisoryKind
{
    /// <summary>The materials use a shader family this build does not know.</summary>
    Unknown,
    /// <summary>The item was made with an older version of the family than the pinned one.</summary>
    Stale,
    /// <summary>The item's own copy of the shader was left out; the pinned package is used instead.</summary>
    Stripped,
    /// <summary>The item's materials use the family's Pro edition.</summary>
    Pro,
    /// <summary>The item names a version of the family other than the pinned one (Poiyomi: a version whose
    /// locked variants may not match, or no version at all).</summary>
    VariantMismatch,
    /// <summary>The family's package has no pinned version.</summary>
    Unpinned,
    /// <summary>The family ships no package; its materials are set up with lilToon.</summary>
    Converted,
}

/// <summary>One shader advisory for an item (<see cref="ShaderDependencyPolicy.AdvisoriesFor"/>).</summary>
/// <param name="PinnedVersion">The pinned version of the family's package (for Converted: lilToon's), if any.</param>
public sealed record ShaderAdvisory(
    ShaderAdvisoryKind Kind,
    ShaderFamily Family,
    string? DetectedVersion,
    string? PinnedVersion);
