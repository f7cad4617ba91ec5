/*
 * Lighting world choice, with None as the zero default.
 */
namespace TELNELIN.Core.Domain;

public enum LightingWorld
{
    None,
    Chill,
    Club,
    Outdoor
}
