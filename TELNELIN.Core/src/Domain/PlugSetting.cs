/*
 * Setting choice that ResetPlugSetting resets on a plug override.
 */
namespace TELNELIN.Core.Domain;

public enum PlugSetting
{
    Deformation,

    Autorig,

    Overrun,

    Length,

    Radius,

    HipAvoidance
}
