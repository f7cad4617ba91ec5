/*
 * Two lighting tones: neutral or ACES.
 */
namespace TELNELIN.Core.Domain;

public enum LightingTone
{
    Neutral,
    Aces
}
