/*
 * Names the ways a toggle operation can fail, from a missing project or toggle to bad names, menu
 * overrides, outfit switches and icon import timeouts.
 */
namespace TELNELIN.Core.Toggles;

/// <summary>The kind of failure a <see cref="ToggleException"/> carries.</summary>
public enum ToggleError
{
    /// <summary>
    /// No member has an explicit value, so each takes its position from zero; inserting a member
    /// shifts the number of every member after it.
    /// </summary>
    ProjectNotFound,
    ProjectNotProvisioned,
    ToggleNotFound,
    InvalidName,
    DuplicateMenuPath,
    NoActions,
    TargetNotApplied,
    BaseNotApplied,
    HueTargetInvalid,
    SliderNeedsBlendshapes,
    ExclusiveDefaultRequired,
    MenuMoveInvalid,
    MenuOverrideInvalid,
    MenuOverrideNotFound,
    OutfitSwitchTooFew,
    OutfitSwitchLookShared,
    PieceSwitchNotHidden,
    IconImportTimedOut,
}
