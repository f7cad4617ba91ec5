using System.Text.Json.Serialization;

namespace TELNELIN.Core.History;

// Values are persisted in the avatar file as JSON strings (`HistoryStep.KindText` via the host's
// serializer); changing a spelling orphans saved entries exactly as a renamed enum member used to.
public enum HistoryStepKind
{
    /// <summary>
    /// Members may be appended, but renaming one orphans history already saved under its old
    /// spelling.
    /// </summary>
    Opened,
    MaterialEdit,
    MaterialRelink,
    MaterialReset,
    PhysicsPresetSet,
    PhysicsPresetRemove,
    PartHide,
    PartShow,
    PartRest,
    BlendshapeSet,
    BlendshapeReset,
    TransformEdit,
    TransformReset,
    TransformResetComponent,
    TransformResetAll,
    AnchorSet,
    AnchorRemove,
    Attach,
    Detach,
    SocketSet,
    SocketRemove,
    SocketEdit,
    SocketReset,
    ShippedSocketRemove,
    ShippedSocketRestore,
    StandardSocketsAdd,
    StandardSocketsRemove,
    PlugEdit,
    PlugReset,
    PlugRemove,
    PlugRestore,
    LollipopMatch,
    LollipopColors,
    AbilityAdd,
    AbilityEdit,
    AbilityRemove,
    AbilityMove,
    MenuEdit,
    MenuReset,
    GoGoLocoSet,
    UploadOptionSet,
    UploadBiasSet,
    BaseWorn,
    BaseRemoved,
    OutfitWorn,
    OutfitRemoved,
    OutfitSwapped,
    /// <summary>
    /// Replayed and BaseEditionChanged record whole-project changes, not single edits.
    /// </summary>
    Replayed,
    BaseEditionChanged
}
