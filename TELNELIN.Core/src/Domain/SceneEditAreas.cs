using System;

namespace TELNELIN.Core.Domain;

// Replaying, and partially undoing, a scene edit has to reverse exactly the viewport calls the edit made and must not
// reach the rest.
[Flags]
public enum SceneEditAreas
{
    /// <summary>
    /// Flags: one edit can touch several areas at once, and undo reverses only the areas set.
    /// </summary>
    None = 0,
    Transforms = 1 << 0,
    Materials = 1 << 1,
    Blendshapes = 1 << 2,
    BuiltIns = 1 << 3,
    PhysBones = 1 << 4
}
