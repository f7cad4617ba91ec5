/*
 * Immutable record describing one material slot, with its material's identity and string-keyed
 * color, float and texture values.
 */
using System.Collections.Generic;

namespace TELNELIN.Core.Bridge;

/// <summary>
/// AutoLockPending defaults to false when omitted; record equality compares the dictionaries by
/// reference, not by contents.
/// </summary>
public sealed record BridgeMaterialSlot(
    int                                Slot,
    string                             MaterialName,
    string                             MaterialPath,
    string                             ShaderName,
    bool                               TelnelinCopy,
    string                             OriginalPath,
    bool                               Locked,
    IReadOnlyDictionary<string, string> Colors,
    IReadOnlyDictionary<string, double> Floats,
    IReadOnlyDictionary<string, string> Textures,
    bool                               AutoLockPending = false);
