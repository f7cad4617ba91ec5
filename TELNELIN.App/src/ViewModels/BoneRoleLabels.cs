using System.Collections.Generic;
using System.Text.RegularExpressions;
using TELNELIN.App.Services;

namespace TELNELIN.App.ViewModels;

/// <summary>
/// The attach-bone role labels: a Humanoid bone in the list below is shown by its role
/// (Transform_Bone_*), and a finger bone by side, finger and segment.
/// </summary>
internal static partial class BoneRoleLabels
{
    /// <summary>
    /// Ordinal, so role names must match the Humanoid spelling exactly, case included.
    /// </summary>
    private static readonly HashSet<string> LabelledRoles = new(System.StringComparer.Ordinal)
    {
        "Hips", "Spine", "Chest", "UpperChest", "Neck", "Head", "Jaw", "LeftEye", "RightEye",
        "LeftShoulder", "RightShoulder", "LeftUpperArm", "RightUpperArm", "LeftLowerArm",
        "RightLowerArm", "LeftHand", "RightHand", "LeftUpperLeg", "RightUpperLeg", "LeftLowerLeg",
        "RightLowerLeg", "LeftFoot", "RightFoot", "LeftToes", "RightToes",
    };

    /// <summary>A Humanoid finger bone's name, split into side, finger and segment.</summary>
    [GeneratedRegex("^(?<side>Left|Right)(?<finger>Thumb|Index|Middle|Ring|Little)(?<segment>Proximal|Intermediate|Distal)$", RegexOptions.CultureInvariant)]
    private static partial Regex FingerBone();

    /// <summary>
    /// The bone's role label, or empty when the bone has none.
    /// </summary>
    public static string For(ILocalizedStrings strings, string? humanBone)
    {
        ArgumentNullException.ThrowIfNull(strings);
        // A bone with no Humanoid role has no label, and the caller shows its name instead.
        if (humanBone is null) return string.Empty;
        // Each listed role needs a Transform_Bone_ string of the same name; adding a role here
        // without one shows a missing string.
        if (LabelledRoles.Contains(humanBone)) return strings["Transform_Bone_" + humanBone];
        // Finger bones are composed rather than listed, e.g. LeftIndexProximal becomes side Left,
        // finger Index, segment Proximal.
        var match = FingerBone().Match(humanBone);
        return !match.Success ? string.Empty
            : strings.Format("Transform_FingerFormat",
                strings["Transform_Side" + match.Groups["side"].Value],
                strings["Transform_Finger" + match.Groups["finger"].Value],
                strings["Transform_Segment" + match.Groups["segment"].Value]);
    }
}
