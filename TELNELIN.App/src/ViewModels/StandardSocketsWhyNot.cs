namespace TELNELIN.App.ViewModels;

/// <summary>Why-not texts for the standard-sockets rows and their add action.</summary>
public static class StandardSocketsWhyNot
{
    /// <summary>Row: the socket is already on the avatar.</summary>
    public const string AlreadyKey = "DisabledReason_StandardSocketAlreadyFormat";

    /// <summary>Row: the bone the socket hangs on is missing.</summary>
    public const string MissingBoneKey = "DisabledReason_StandardSocketMissingBoneFormat";

    /// <summary>Add: nothing is ticked.</summary>
    public const string TickOneKey = "DisabledReason_StandardSocketsTickOne";

    /// <summary>Add: meshes are available but none is picked.</summary>
    public const string PickMeshKey = "DisabledReason_StandardSocketsPickMesh";

    /// <summary>One socket row's gate.</summary>
    public static ReasonKey? Row(string name, bool alreadyOnAvatar, string? missingBone) =>
        alreadyOnAvatar ? new(AlreadyKey, name)
        : missingBone is not null ? new(MissingBoneKey, name, missingBone)
        : null;

    /// <summary>The add action's gate.</summary>
    public static ReasonKey? Add(int ticked, int meshes, bool meshPicked) =>
        ticked == 0 ? new(TickOneKey)
        : meshes > 0 && !meshPicked ? new(PickMeshKey)
        : null;
}
