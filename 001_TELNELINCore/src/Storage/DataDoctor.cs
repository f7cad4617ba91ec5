namespace TELNELIN.Core.Storage;

/// <summary>
/// How thoroughly an integrity pass reads the on-device database.
/// <c>RowsOnly</c> walks rows with their checksums; <c>Full</c> additionally
/// runs the engine's structural verification.
/// </summary>
public enum DataDoctorDepth
{
    /// <summary>Row walk plus every record's integrity checksum.</summary>
    RowsOnly,

    /// <summary>Everything <see cref="RowsOnly"/> does, plus the engine's structural verification.</summary>
    Full,
}

/// <summary>One problem an integrity pass found.</summary>
public sealed record DataDoctorFinding(
    DataDoctorFindingKind Kind,
    string Scope,
    string Detail);

/// <summary>The kinds of problem an integrity pass records.</summary>
public enum DataDoctorFindingKind
{
    /// <summary>The database's own integrity reading found damage.</summary>
    DatabaseDamaged,

    /// <summary>An integrity record names a class of data this build no longer has.</summary>
    ClassRetired,

    /// <summary>An integrity record names a field no field spec recognizes.</summary>
    UnknownField,

    /// <summary>A field a class spec expected is absent.</summary>
    FieldMissing,

    /// <summary>A file below the product root failed its integrity record.</summary>
    FileDamaged,
}
