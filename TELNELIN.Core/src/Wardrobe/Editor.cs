using System.Security.Cryptography;

namespace TELNELIN.Core.Wardrobe;


/// <summary>What <see cref="MissingMaterialEvidence"/> was asked about. Separated from it since the applied side needs both and would otherwise have to cross inside it, a method doing two things nobody else calls together.</summary>
public enum MissingMaterialEvidence
{
    /// <summary>
    /// None is zero, so a default value means nothing was asked about.
    /// </summary>
    None,
    /// <summary>Renderers that fail only because their materials aren't in the project.</summary>
    UnresolvedReferences,
    /// <summary>Both. An outfit's blend shapes are tuned against its blender, and a material that was there needs to come back 
    /// whether or not the mesh references it.</summary>
    BrokenCompanionLink,
    /// <summary>The materials' shaders are not in the outfit: they come separately (the App names each case).</summary>
    SeparateToxicShaders,
    SeparatePackageShaders
}

/// <summary>
/// Restore is the zero value, so a default-initialised outcome reads as Restore rather than as a
/// refusal.
/// </summary>
public enum OwnFileRestoreOutcome
{
    /// <summary>Opened WinMerge with the file's guid on its right. The user places it, and the build runs again against what Unity registers.</summary>
    Restore,
    /// <summary>The refusal didn't name an owner guid. The SDK's build log prints <c>UnderlyingAsset.guid</c>, and nothing else names it.</summary>
    NotOwnPackage,
    /// <summary>Every guid the package's files imported to is already registered. The mesh doesn't reference it, built this way.</summary>
    NothingMissing,
    /// <summary>Another file is registered under the package file's path. Writing would destroy it, and what the log printed about it was the consequence rather than the cause. Unity's own Overwrite option declines for this reason. </summary>
    WouldOverwrite,
    /// <summary>The package holds no file for the guid. Unity downloads package content when the project manifest depends on the package. Whether one is there can only be answered by Unity's own download, which Arc never runs. </summary>
    PackageUnreadable
}

/// <summary>Whether an outfit Item's selected avatar archive's selected avatar base (both referenced by ID) matches our outfit Item's referenced base.</summary>    
public enum OutfitCompatibility { Unknown, Compatible, Incompatible }
/// <summary>What the cross-scene promotion match knows now.</summary>
public enum ScenePromotionRefusal
{
    /// <summary>One of the four working descriptor scripts disappeared.</summary>
    NoDescriptor,
    /// <summary>More than one candidate root and no clonedFrom. Anything guessed here is a guess about the user's project. Cameras and lights carry no Animator and are not in the set that counts here.</summary>    
    AmbiguousRoot,
    /// <summary>The scene build has to inject.</summary>
    MissingScripts,
    /// <summary>The descriptor kept its old script fileID. PrefabUtility leaves it, the descriptor reads 'missing script', and a scene full of those still builds. Setup once book the lie about it.</summary>    
    SaveFailed,
    /// <summary>The Editor declined to open the scene.</summary>
    SceneOpenFailed,
    /// <summary>Not a scene file.</summary>
    BadPath,
    /// <summary>
    /// Carries no summary of its own. It is distinct from BadPath, which rejects the path itself.
    /// </summary>
    SceneNotFound,
    /// <summary>The GameObject is not in the scene. Refused rather than guessed, it names the Item that created it.</summary>
    RootNotFound,
    /// <summary>Unsaved work, and replacing a scene is the Editor's one destructive choice.</summary>    
    SceneLoaded
}
/// <summary>
/// The bit layout does not match ColorwayCarryKinds. Here Materials is 16 and Attachments is 64,
/// while there Attachments is 16. Casting between the two enums turns Attachments into Materials,
/// so convert member by member.
/// </summary>
[Flags]
public enum FreshInstanceDomains
{
    None = 0,
    Shapes = 1,
    Parts = 2,
    Transforms = 4,
    Physics = 8,
    Materials = 16,
    Abilities = 32,
    /// <summary>
    /// Every member set together gives 1 + 2 + 4 + 8 + 16 + 32 + 64 = 127.
    /// </summary>
    Attachments = 64
}
