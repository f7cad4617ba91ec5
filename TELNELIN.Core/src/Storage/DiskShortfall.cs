namespace TELNELIN.Core.Storage;

/// <summary>A drive with less free space than a step needs: which drive, what it has and what was needed.</summary>
public sealed record DiskShortfall(string Drive, long FreeBytes, long NeededBytes);
