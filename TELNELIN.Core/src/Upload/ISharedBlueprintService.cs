using TELNELIN.Core.Domain;

namespace TELNELIN.Core.Upload;

/// <summary>
/// Keeps every listing of the avatar on the contents the builder is working on.
/// Shared Blueprint ID names the build as well as the record. Each build publishes the same
/// contents and keeps every listing in step even though each version gets a fresh ID.
/// The standing choice is remembered in the store. The question itself is the
/// caller's to ask. Core never shows a dialog.
/// </summary>
public interface ISharedBlueprintService
{
    /// <summary>What the choice finds to ask about.</summary>
    SharedBlueprintQuestion Find(AvatarProject project);

    /// <summary>Keep every listing on the contents and record it as the standing choice.</summary>
    void KeepUpdating(AvatarProject project, SharedBlueprintQuestion question);

    /// <summary>Start a fresh listing and record it as the standing choice.</summary>
    void MakeNew(AvatarProject project, SharedBlueprintQuestion question);

    /// <summary>A dismissed question frees the slot without changing the standing choice.</summary>
    void Dismissed(SharedBlueprintQuestion question);
}
