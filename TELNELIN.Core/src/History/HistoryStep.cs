namespace TELNELIN.Core.History;

/// <summary>What kind of authoring step a <see cref="HistoryStep"/> records.</summary>
public enum HistoryStepKind {
    /// <summary>A wardrobe model apply: a variant swap or a body-visibility toggle.</summary>
    WardrobeApply,

    /// <summary>The Materials tab's texture sockets: a replace or a clear.</summary>
    MaterialSocketSet,

    /// <summary>A shader-variant conversion inside the Materials tab.</summary>
    MaterialConvert,

    /// <summary>A bake run in the Bake tab.</summary>
    Bake,

    /// <summary>A publish run in the Publish tab.</summary>
    Publish,

    /// <summary>The rename tool: a hierarchy rename, its undo, or its redo.</summary>
    Rename,

    /// <summary>A renderer's mesh quality (LOD) reduction run.</summary>
    MeshQualityReduction,

    /// <summary>A BlendShape value edit: a drag commit, Restore, or Reset All.</summary>
    BlendShape,

    /// <summary>A base-model edit folded into the authoring state.</summary>
    BaseModelEdit,

    /// <summary>A reshape of the project's tag set.</summary>
    TagSetChanged,

    /// <summary>The project's master size changed.</summary>
    SizeChanged,

    // The members below came from HistoryStepKind.cs, the copy the callers use.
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
    BaseEditionChanged,
    /// <summary>An outfit switch ability created or updated by the toggle service.</summary>
    OutfitSwitchCreate,
    OutfitSwitchUpdate,
}

/// <summary>
/// One authoring step in the project's history. <paramref name="Kind" /> says
/// which mutation moved the authoring state, <paramref name="Subject" /> names
/// what it touched and <paramref name="Detail" /> holds a short human-readable
/// description.
/// </summary>
public sealed record HistoryStep(HistoryStepKind Kind, string Subject = "", string Detail = "") {
    /// <summary>Instant the step was recorded.</summary>
    public DateTimeOffset At { get; init; }

    /// <summary>
    /// Key shared by steps of the same kind, subject and detail, so repeated
    /// steps can be folded together.
    /// </summary>
    public string CoalesceKey => $"{Kind}|{Subject}|{Detail}";
}
