using TELNELIN.Core.Bridge;
using TELNELIN.Core.Setup;

namespace TELNELIN.Core.Upload;

/// <summary>
/// Where the on-upload choices are kept and who resolves them.
/// The store holds the user's choice as they made it. Optimize is tri-state. A
/// <see langword="null"/> value means auto-detect this time, which is why the value comes from
/// <see cref="UploadChoice"/>. No caller reads the stored flag directly. Setup's activities
/// resolve the effective choice from <see cref="UploadBehaviorSettings"/> and the
/// stored value through Core.
///
/// Which file the On Upload tab edits. Whether anything tuned since
/// the last shipped build must be shipped before an upload is allowed. That switch names Setup's own
/// files and is the reason this contract is here. Core publishes through the Compiled.cs bridge and
/// never names those files. The Setup side implements this contract. Both halves together are the
/// setting.
/// </summary>
public interface IUploadSettingsService
{
    /// <summary>
    /// Each setter returns a bool, so callers can tell whether the call took effect instead of
    /// assuming it did. Each one is keyed by project, so projects keep separate choices.
    /// </summary>
    bool SetOptimizeOnUpload(Guid projectId, bool enabled);
    bool SetPhysBoneTrimOnUpload(Guid projectId, bool enabled);
    bool SetSkinnedMeshMergeOnUpload(Guid projectId, bool enabled);
    bool SetLegacyDpsLightsOnUpload(Guid projectId, bool enabled);
    bool SetAudioVariantTrimOnUpload(Guid projectId, bool enabled);
    bool SetDormantPhysBonesOnUpload(Guid projectId, bool enabled);
    bool SetCompressTexturesOnUpload(Guid projectId, bool enabled);
    /// <summary>
    /// Null is the only way to clear a triangle target. There is no separate reset call for it.
    /// </summary>
    bool SetDecimationTarget(Guid projectId, int? targetTriangles);

    /// <summary>The height the avatar is fitted to, in metres, or null to build it at the height its SDK/base was made for. <see langword="null"/> is also what a stray value decays to.</summary>
    bool SetTargetHeight(Guid projectId, double? metres);

    /// <summary>
    /// One mesh's decimation bias, keyed by its path under the avatar. A bias no renderer
    /// has or 1.0 itself writes nothing. <see cref="SetDecimationHold"/> rides along in the
    /// same file under a second key.
    /// </summary>
    bool SetDecimationBias(Guid projectId, string rendererPath, double bias);
    /// <summary>
    /// Keyed by the same renderer path as the bias. A renamed or moved renderer no longer matches
    /// its stored hold.
    /// </summary>
    bool SetDecimationHold(Guid projectId, string rendererPath, bool hold);

    /// <summary>
    /// One material slot's texture downscale bias, keyed by the renderer's path and the slot.
    /// A bias with no renderer on the avatar or that 1.0 itself writes nothing.
    /// </summary>
    bool SetTextureBias(Guid projectId, string rendererPath, int slot, double bias);

    /// <summary>
    /// One PhysBone chain's weight. The same offence that keeps the shared Bias 1.0.
    /// <paramref name="handTuned"/> records that someone set it by hand. <see langword="false"/>
    /// means the weight grew into its slot on its own and the inspector may still grow it.
    /// </summary>
    bool SetPhysBoneWeight(Guid projectId, string rootPath, double weight, bool handTuned);

    /// <summary>Whether tuning that changed outside Optimize must be shipped before upload.</summary>
    bool SetSocketBudgetOnUpload(Guid projectId, bool enabled);
    /// <summary>
    /// The owned flag plays the same role here that handTuned plays for PhysBone weights. It
    /// records whether the weight was set deliberately or only grew into place.
    /// </summary>
    bool SetSocketWeight(Guid projectId, string path, double weight, bool owned);

    /// <summary>Whether Optimize may trim mesh off avatar Blendshapes while keeping their animation.</summary>
    bool SetOffAtRestOnUpload(Guid projectId, bool enabled);
}
