/*
 * Setting choice that ResetSocketSetting resets on a socket override.
 */
namespace TELNELIN.Core.Domain;

public enum SocketSetting
{
    Deformation,
    Mode,
    LegacyCompatible,
    MenuToggle,
    MenuName,
    IncludeInAuto,
    Icon
}
