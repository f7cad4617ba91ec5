namespace TELNELIN.App.ViewModels;

/// <summary>
/// Explanations for the parameter editor's controls, reading the state the editor built. Same
/// rule as <see cref="AbilitiesPanelWhyNot"/>: "this is off" is state, not a hover, so a
/// greyed setting says why even where nobody has the cursor on it.
/// </summary>
public static class AbilityEditorWhyNot
{
    /// <summary>A part the parent's switch toggles and the menu covers. The parent fills it.</summary>
    public const string IncludedWithKey = "Abilities_DialogPieceIncludedWithFormat";

    /// <summary>The reason shown over the parts heading.</summary>
    public const string PartsHeadingKey = "DisabledReason_AbilityEditorPartsHeading";

    /// <summary>The reason shown over the shape heading.</summary>
    public const string BlendshapeHeadingKey = "DisabledReason_AbilityEditorBlendshapeHeading";

    /// <summary>A shape that cannot be picked: no project, so no list behind it yet.</summary>
    public const string BlendshapesNeedProjectKey = "Abilities_DialogBlendshapeGate";

    /// <summary>A thing that cannot be picked while the model is opening.</summary>
    public const string LoadingProjectKey = "DisabledReason_AbilityEditorLoadingProject";

    /// <summary>
    /// A part the parent's switch includes. Without a covering parent, the block reason with what
    /// covers the part. Null when neither applies.
    /// </summary>
    public static ReasonKey? Piece(string? coveringParent, string? blockKey, string? coveredBy)
    {
        // A covering parent outranks any block reason, so the part names the switch that includes
        // it rather than why it is blocked.
        if (coveringParent is not null) return new(IncludedWithKey, coveringParent);
        // The covering menu path rides along as the format argument and may be null when nothing
        // covers the part.
        return blockKey is null ? null : new(blockKey, coveredBy);
    }

    /// <summary>
    /// The shape picker while the model holds no renderer blocks. Null once there is
    /// something to pick.
    /// </summary>
    public static ReasonKey? BlendshapePicker(int renderers)
        => renderers > 0 ? null : new(BlendshapesNeedProjectKey);

    /// <summary>The reason while the project is loading; null otherwise.</summary>
    public static ReasonKey? LoadProject(bool loading) => loading ? new(LoadingProjectKey) : null;
}
