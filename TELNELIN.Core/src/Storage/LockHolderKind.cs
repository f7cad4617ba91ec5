namespace TELNELIN.Core.Storage;

/// <summary>What sort of process a <see cref="LockHolder"/> is.</summary>
public enum LockHolderKind
{
    UnityHub,
    UnityEditor,
    Other,
}
