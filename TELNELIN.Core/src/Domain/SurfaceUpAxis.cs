namespace TELNELIN.Core.Domain;

// Each socket's spelling is what `prefab.json` records per bone and the panel authored against
public enum SurfaceUpAxis
{
    /// <summary>
    /// Renaming a member breaks prefab.json entries that record the old spelling.
    /// </summary>
    PlusY,
    PlusZ,
    MinusY
}
