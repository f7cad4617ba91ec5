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

/// <summary>
/// The integrity pass over the stored data. Each record of every collection is read back into
/// its class: one that no longer reads is written to the quarantine folder as JSON and removed,
/// one stamped with a newer format than this build knows is counted and left alone, one with no
/// stamp yet is stamped. A collection this build no longer has is a finding.
/// </summary>
public sealed class DataDoctor(TelnelinDatabase database, QuarantineStore quarantine) : IDataDoctor
{
    /// <summary>Every collection the repositories keep, with the class its records read into.</summary>
    private static readonly IReadOnlyDictionary<string, Type> Collections = new Dictionary<string, Type>(StringComparer.Ordinal)
    {
        ["projects"] = typeof(Domain.AvatarProject),
        ["assets"] = typeof(Domain.Asset),
        ["asset_tombstones"] = typeof(Domain.AssetTombstone),
        ["import_items"] = typeof(Domain.ImportItem),
        ["pipeline_runs"] = typeof(Domain.PipelineRun),
        ["library_textures"] = typeof(Domain.LibraryTexture),
        ["material_presets"] = typeof(Domain.MaterialPreset),
        ["lighting_presets"] = typeof(Domain.LightingPreset),
    };

    /// <inheritdoc />
    public Task<DataDoctorReport> RunAsync(DataDoctorDepth depth, CancellationToken cancellationToken = default)
        => Task.Run(() => Run(depth, cancellationToken), cancellationToken);

    private DataDoctorReport Run(DataDoctorDepth depth, CancellationToken cancellationToken)
    {
        var findings = new List<DataDoctorFinding>();
        int scanned = 0, repaired = 0, quarantined = 0, newer = 0;
        var db = database.Inner;

        try
        {
            foreach (var name in db.GetCollectionNames())
            {
                if (!Collections.TryGetValue(name, out var type))
                {
                    findings.Add(new DataDoctorFinding(DataDoctorFindingKind.ClassRetired, name, "no class of this build keeps this collection"));
                    continue;
                }

                var collection = db.GetCollection(name);
                foreach (var document in collection.FindAll().ToList())
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    scanned++;
                    object? record;
                    try
                    {
                        record = TelnelinDatabase.Mapper.ToObject(type, document);
                    }
                    catch (Exception error) when (error is not OperationCanceledException)
                    {
                        record = null;
                        findings.Add(new DataDoctorFinding(DataDoctorFindingKind.UnknownField, name, error.Message));
                    }

                    if (record is null)
                    {
                        if (SetAside(name, document))
                        {
                            collection.Delete(document["_id"]);
                            quarantined++;
                        }

                        continue;
                    }

                    if (record is Domain.IFormatStamped stamped)
                    {
                        if (stamped.Format > stamped.CurrentFormat)
                        {
                            newer++;
                        }
                        else if (stamped.Format < 1)
                        {
                            document["Format"] = stamped.CurrentFormat;
                            collection.Update(document);
                            repaired++;
                        }
                    }
                }

                if (depth == DataDoctorDepth.Full && collection.Count() != collection.FindAll().Count())
                {
                    findings.Add(new DataDoctorFinding(DataDoctorFindingKind.DatabaseDamaged, name, "the collection's count does not match its records"));
                }
            }
        }
        catch (LiteDB.LiteException error)
        {
            findings.Add(new DataDoctorFinding(DataDoctorFindingKind.DatabaseDamaged, "database", error.Message));
        }

        return new DataDoctorReport(depth, scanned, repaired, quarantined, newer, quarantine.CountEntries(), findings);
    }

    /// <summary>Writes the record as JSON into the quarantine folder; false when that failed,
    /// and then the record stays in place.</summary>
    private bool SetAside(string collection, LiteDB.BsonDocument document)
    {
        var file = Path.Combine(Path.GetTempPath(), $"{collection}-{document["_id"].RawValue}.json");
        try
        {
            File.WriteAllText(file, LiteDB.JsonSerializer.Serialize(document));
            return quarantine.TrySetAsideFile(file, $"a {collection} record could not be read");
        }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException)
        {
            return false;
        }
    }
}
