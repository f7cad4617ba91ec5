/*
 * Holds a socket's shipped settings immutably; unlike the full socket info, it carries a MenuName.
 */
namespace TELNELIN.Core.Bridge;

public sealed record BridgeSocketShipped(
        bool Deformation,
        BridgeSocketMode? Mode,
        bool LegacyCompatible,
        bool MenuToggle,
        string MenuName,
        bool IncludeInAuto,
        string IconPath);
