using TELNELIN.Core.Domain;
using LiteDB;

namespace TELNELIN.Core.Storage;

public sealed class TelnelinDatabase : IDisposable
{
    /// <summary>
    /// Each listed type needs a public parameterless constructor; otherwise
    /// Activator.CreateInstance throws and the static constructor fails.
    /// </summary>
    internal static IReadOnlyList<Type> PreWarmedTypes { get; } =
    [
        typeof(AvatarProject),
        typeof(AppliedOutfit),
        typeof(OutfitAttachment),
        typeof(AbilityToggle),
        typeof(AbilityBlendshape),
        typeof(AbilityPieceTarget),
        typeof(MenuOverride),
        typeof(MaterialCustomization),
        typeof(MaterialGroupCustomization),
        typeof(MaterialColorEntry),
        typeof(MaterialFloatEntry),
        typeof(MaterialTextureEntry),
        typeof(MaterialVectorEntry),
        typeof(BlendshapeCustomization),
        typeof(LibraryTexture),
        typeof(MaterialPreset),
        typeof(MaterialPresetControlValue),
        typeof(LightingPreset),
        typeof(PhysBoneSelection),
        typeof(PhysBoneCustomValues),
        typeof(BuiltInPartOverride),
        typeof(TransformOverride),
        typeof(TransformVector),
        typeof(Anchor),
        typeof(Socket),
        typeof(SocketOverride),
        typeof(PlugOverride),
        typeof(StandardSocketSet),
        typeof(LollipopSetup),
        typeof(TakenOffShapeSetting),
        typeof(TakenOffPieceSetting),
        typeof(TakenOffAbility),
        typeof(TakenOffPieceShape),
        typeof(DecimationBias),
        typeof(PhysBoneWeight),
        typeof(SocketWeight),
        typeof(TextureBias),
        typeof(LiteVersion),
        typeof(KeptSharedBlueprint),
        typeof(Asset),
        typeof(PiecePick),
        typeof(AssetIntegrity),
        typeof(AssetFileRecord),
        typeof(AssetTombstone),
        typeof(PipelineRun),
        typeof(ImportItem),
        typeof(StorePageMetadata),
        typeof(DetectionResult),
        typeof(DetectionShape),
        typeof(LinkedCompanion),
        typeof(PackageChoice),
        typeof(PackageImport),
        typeof(ShaderDependency),
        typeof(EmbeddedPackage),
    ];

    static TelnelinDatabase()
    {
        // LiteDB's defaults both rewrite stored strings.
        BsonMapper.Global.EmptyStringToNull = false;
        BsonMapper.Global.TrimWhitespace = false;

        foreach (var type in PreWarmedTypes)
        {
            // ToDocument caches the mapping.
            BsonMapper.Global.ToDocument(type, Activator.CreateInstance(type));
        }
    }

    public TelnelinDatabase(AppPaths paths, QuarantineStore? quarantine = null)
    {
        ArgumentNullException.ThrowIfNull(paths);

        // Shared mode opens and closes the file for each operation, so another process can open
        // the same file between operations.
        var connectionString = new ConnectionString { Filename = paths.DatabaseFile, Connection = ConnectionType.Shared };

        try
        {
            Inner = OpenAndProbe(connectionString);
        }
        catch (Exception error) when (error is not IOException and not UnauthorizedAccessException)
        {
            // A file that some process still holds is left alone.
            if (!CanOpenExclusively(paths.DatabaseFile))
            {
                throw;
            }

            // The caller-supplied store is used when one is given; Recovery then reports that
            // store's directory.
            QuarantineStore quarantineStore = quarantine ?? new QuarantineStore(paths);
            if (!quarantineStore.TrySetAsideFile(paths.DatabaseFile, $"the database could not be opened: {error.GetType().Name}"))
            {
                throw new TelnelinDatabaseException("the database could not be opened and could not be set aside, so nothing was touched", error);
            }

            try
            {
                // The file has been moved away at this point, so this open creates a new empty
                // database at the same path.
                Inner = OpenAndProbe(connectionString);
            }
            catch (Exception second)
            {
                // The old file was set aside, so this is the disk or the folder.
                throw new TelnelinDatabaseException("a new database could not be created either, so the fault is the disk or the folder", second);
            }

            // The outcome is a new empty database, and the caller has to know that.
            Recovery = new DatabaseRecovery(quarantineStore.DirectoryPath);
        }
    }

    /// <summary>Creating a LiteDatabase can succeed without reading a single
    /// byte of the file, so "open" here means "open and prove something was
    /// readable". Disposes itself when the probe fails.</summary>
    private static LiteDatabase OpenAndProbe(ConnectionString connectionString)
    {
        var database = new LiteDatabase(connectionString);
        try
        {
            // Reading UserVersion forces the header page to be read, which is what reveals a
            // damaged file.
            _ = database.UserVersion;
            return database;
        }
        catch
        {
            database.Dispose();
            throw;
        }
    }

    /// <summary>LiteDB does not expose the reason a database is locked, so the
    /// question is asked directly of the file. A share flag that omits both
    /// read and write fails with a sharing violation when some process
    /// currently has the file open. A missing file means nobody is holding
    /// it.</summary>
    private static bool CanOpenExclusively(string file)
    {
        try
        {
            // This handle is closed before recovery continues, so the quarantine move is not
            // blocked by this probe.
            using var probe = new FileStream(file, FileMode.Open, FileAccess.ReadWrite, FileShare.None);
            return true;
        }
        catch (FileNotFoundException)
        {
            // A missing file counts as free: nobody holds it, so recovery may go ahead.
            return true;
        }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException)
        {
            return false;
        }
    }

    /// <summary>Opens with no recovery at all: failure propagates unchanged.</summary>
    public TelnelinDatabase(ConnectionString connectionString)
    {
        // Unlike the other constructor, this one does no probe, so an unreadable file may only
        // fail on first use, and Recovery is always null.
        Inner = new LiteDatabase(connectionString);
    }

    /// <summary>Non-null exactly when construction began with an unreadable file
    /// and quarantined it. The database in use then has no data in it at
    /// all.</summary>
    public DatabaseRecovery? Recovery { get; }

    internal LiteDatabase Inner { get; }
    internal static BsonMapper Mapper => BsonMapper.Global;

    public void Dispose() => Inner.Dispose();
}

/// <summary>Where the unreadable database file was moved before an empty one
/// replaced it. Its own type so a shell can notice construction succeeding and
/// still refuse to carry on over a database that remembers nothing.</summary>
public sealed record DatabaseRecovery(string QuarantineDirectory);

/// <summary>The existing file could not be opened, and either it could not be
/// set aside or no new database could be created in its place. This is the one
/// path where construction fails outright.</summary>
public sealed class TelnelinDatabaseException : Exception
{
    public TelnelinDatabaseException(string message, Exception inner) : base(message, inner)
    {
    }
}
