/*
 * Drives the Core data layer through AddTelnelinCore. Start builds a provider over a fresh scratch
 * root, and some tests build a second one on the same root to show that records outlive a restart.
 * Intake tests write small packages with WriteUnityPackage, import them either pre-resolved or by
 * hand, and read back the items, the assets and the files placed under the library. Other tests
 * check that journal events land in a JSON-lines file read by JournalLines. They also read the
 * bundled news feed file, clamp lighting presets, and run the data doctor over records edited
 * directly in the LiteDB file.
 */
using System.Formats.Tar;
using System.IO.Compression;
using System.Text;
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;
using TELNELIN.Core;
using TELNELIN.Core.Domain;
using TELNELIN.Core.Import;
using TELNELIN.Core.Lighting;
using TELNELIN.Core.News;
using TELNELIN.Core.Settings;
using TELNELIN.Core.Storage;
using TELNELIN.Core.Telemetry;
using TELNELIN.Detection;
using Xunit;

namespace TELNELIN.Tests.Core.Data;

/// <summary>
/// The data layer as AddTelnelinCore joins it, over a scratch data root: the repositories over
/// LiteDB, the library intake, the session journal, the bundled news feed and the presets.
/// </summary>
public sealed class DataLayerTests : IDisposable
{
    /// <summary>
    /// Each instance gets its own temporary root; Dispose deletes it.
    /// </summary>
    private readonly string _root = Directory.CreateTempSubdirectory("telnelin-data-").FullName;

    /// <summary>
    /// Given to AppPaths, so the database, library, extraction and telemetry folders all fall under
    /// this test's root.
    /// </summary>
    private string DataRoot => Path.Combine(_root, "data");

    public void Dispose()
    {
        // Deletion errors are ignored, so a file still held open does not fail an otherwise
        // passing test.
        try { Directory.Delete(_root, recursive: true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
    }

    /// <summary>
    /// FeedBase points at a folder the test never creates. The bundled directory is created empty
    /// so the news test can drop its feed file there.
    /// </summary>
    private ServiceProvider Start(Action<IServiceCollection>? configure = null)
    {
        var services = new ServiceCollection();
        services.AddSingleton(new AppPaths(DataRoot));
        services.AddSingleton(new NewsFeedOptions
        {
            FeedBase = Path.Combine(_root, "no-feed"),
            BundledDirectory = Directory.CreateDirectory(Path.Combine(_root, "bundle")).FullName,
        });
        // Runs before AddTelnelinCore, so a test can add registrations such as detection ahead of
        // Core's.
        configure?.Invoke(services);
        services.AddTelnelinCore();
        return services.BuildServiceProvider();
    }

    [Fact]
    public void Avatar_projects_are_created_listed_renamed_and_deleted_and_outlive_a_restart()
    {
        var project = new AvatarProject { Name = "Rusk" };
        // The using blocks dispose the first provider before the second one opens the same data
        // root.
        using (var services = Start())
        {
            var projects = services.GetRequiredService<IAvatarProjectRepository>();
            projects.Upsert(project);
            projects.Upsert(new AvatarProject { Name = "Manuka" });
            // Sorted before comparing, so the test does not depend on the order GetAll returns.
            Assert.Equal(["Manuka", "Rusk"], projects.GetAll().Select(p => p.Name).Order());

            var stored = projects.Find(project.Id)!;
            stored.Name = "Rusk (winter)";
            // Upserting a record with an Id that already exists replaces it instead of adding a
            // third project.
            projects.Upsert(stored);
        }

        using (var restarted = Start())
        {
            var projects = restarted.GetRequiredService<IAvatarProjectRepository>();
            var renamed = projects.Find(project.Id);
            Assert.NotNull(renamed);
            Assert.Equal("Rusk (winter)", renamed.Name);
            // The store stamps each record with the project format even though the test never set
            // it.
            Assert.Equal(DataFormats.AvatarProject, renamed.Format);

            Assert.True(projects.Delete(project.Id));
            Assert.Null(projects.Find(project.Id));
            // A second delete of the same Id reports false instead of throwing.
            Assert.False(projects.Delete(project.Id));
            Assert.Equal(["Manuka"], projects.GetAll().Select(p => p.Name));
        }
    }

    [Fact]
    public async Task A_unitypackage_and_a_zip_are_imported_into_the_library_as_items_and_assets()
    {
        var downloads = Directory.CreateDirectory(Path.Combine(_root, "downloads")).FullName;
        var package = Path.Combine(downloads, "Hat.unitypackage");
        WriteUnityPackage(package, "Assets/Hat/Hat.prefab", "%YAML 1.1");
        var zip = Path.Combine(downloads, "Rusk.zip");
        // The zip holds a nested .unitypackage and a loose readme. Both should show in the base's
        // integrity list.
        using (var archive = ZipFile.Open(zip, ZipArchiveMode.Create))
        {
            var inner = Path.Combine(_root, "Rusk.unitypackage");
            WriteUnityPackage(inner, "Assets/Rusk/Rusk.prefab", "%YAML 1.1");
            archive.CreateEntryFromFile(inner, "Rusk/Rusk.unitypackage");
            using var readme = new StreamWriter(archive.CreateEntry("Rusk/readme.txt").Open());
            readme.Write("thanks");
        }

        using var services = Start();
        var intake = services.GetRequiredService<IImportIntakeService>();
        // The pre-resolved path takes the category and target base given here in place of running
        // detection.
        var outfit = await intake.ImportPreResolvedAsync(package, new DetectionResolution { Category = AssetCategory.Outfit, TargetBase = "rusk" });
        var avatar = await intake.ImportPreResolvedAsync(zip, new DetectionResolution { Category = AssetCategory.Base, TargetBase = "rusk" });

        var paths = services.GetRequiredService<AppPaths>();
        var assets = services.GetRequiredService<IAssetRepository>();
        var items = services.GetRequiredService<IImportItemRepository>();

        Assert.Equal(ImportStatus.Ready, outfit!.Status);
        var hat = assets.Find(outfit.AssetId!.Value)!;
        Assert.Equal(AssetCategory.Outfit, hat.Category);
        Assert.Equal("rusk", hat.TargetBase);
        // A bare .unitypackage is copied under the library as a managed archive and not unpacked,
        // so ExtractedPath stays null. The zip below is unpacked.
        Assert.True(hat.ManagedArchive);
        Assert.StartsWith(paths.LibraryDirectory, hat.ArchivePath);
        Assert.True(File.Exists(hat.ArchivePath));
        Assert.Null(hat.ExtractedPath);

        Assert.Equal(ImportStatus.Ready, avatar!.Status);
        var rusk = assets.Find(avatar.AssetId!.Value)!;
        Assert.Equal(AssetCategory.Base, rusk.Category);
        Assert.True(File.Exists(Path.Combine(rusk.ExtractedPath!, "Rusk", "Rusk.unitypackage")));
        // The integrity list uses the archive's forward-slash paths, in path order.
        Assert.Equal(["Rusk/Rusk.unitypackage", "Rusk/readme.txt"], rusk.Integrity!.Files.Select(f => f.Path));

        Assert.Equal(2, assets.GetAll().Count);
        Assert.Equal(
            new HashSet<(Guid, Guid)> { (outfit.Id, hat.Id), (avatar.Id, rusk.Id) },
            items.GetAll().Select(i => (i.Id, i.AssetId!.Value)).ToHashSet());
        // Both items reached Ready, so none is left pending.
        Assert.Empty(items.GetPending());
    }

    [Fact]
    public async Task A_file_picked_by_hand_is_extracted_detected_and_stored_as_an_asset_when_detection_is_joined()
    {
        var zip = Path.Combine(_root, "Hat.zip");
        using (var archive = ZipFile.Open(zip, ZipArchiveMode.Create))
        {
            var inner = Path.Combine(_root, "Hat.unitypackage");
            WriteUnityPackage(inner, "Assets/Hat/Hat.prefab", "%YAML 1.1");
            archive.CreateEntryFromFile(inner, "Hat.unitypackage");
        }

        // Detection is joined only here, so this import decides its category by itself.
        using var services = Start(s => s.AddTelnelinDetection());
        var intake = services.GetRequiredService<IImportIntakeService>();
        // The import is done when its activity ends: pairing still reads the library after the item is saved.
        var items = services.GetRequiredService<IImportItemRepository>();
        // RunContinuationsAsynchronously keeps the awaiting test from running inline on the thread
        // that raises the event.
        var settled = new TaskCompletionSource<ImportItem>(TaskCreationOptions.RunContinuationsAsynchronously);
        intake.ItemActivityChanged += (_, e) =>
        {
            // A Failed item also completes the wait, so a failed import ends at the status assert
            // instead of the 60 second timeout.
            if (e.Activity == ImportActivity.None && items.Find(e.ItemId) is { Status: ImportStatus.Ready or ImportStatus.Failed } done)
                settled.TrySetResult(done);
        };

        intake.RecordManualImport(zip);
        var item = await settled.Task.WaitAsync(TimeSpan.FromSeconds(60));

        Assert.Equal(ImportStatus.Ready, item.Status);
        var asset = services.GetRequiredService<IAssetRepository>().Find(item.AssetId!.Value)!;
        Assert.NotNull(asset.Detection);
        Assert.Equal(asset.Detection.Category, asset.Category);
        Assert.StartsWith(services.GetRequiredService<AppPaths>().LibraryDirectory, asset.ArchivePath);
        Assert.True(File.Exists(Path.Combine(asset.ExtractedPath!, "Hat.unitypackage")));
        // The extraction scratch folder is emptied once the import settles.
        Assert.Empty(Directory.GetDirectories(services.GetRequiredService<AppPaths>().ExtractionDirectory));
    }

    [Fact]
    public async Task The_same_download_imported_again_replaces_its_asset_instead_of_adding_one()
    {
        var package = Path.Combine(_root, "Hat.unitypackage");
        WriteUnityPackage(package, "Assets/Hat/Hat.prefab", "%YAML 1.1");
        using var services = Start();
        var intake = services.GetRequiredService<IImportIntakeService>();
        var first = await intake.ImportPreResolvedAsync(package, new DetectionResolution { Category = AssetCategory.Outfit });
        // The second import of the same file keeps the first asset's Id and takes the new
        // category, as the single Hair asset shows.
        var second = await intake.ImportPreResolvedAsync(package, new DetectionResolution { Category = AssetCategory.Hair });

        Assert.Equal(first!.AssetId, second!.AssetId);
        var only = Assert.Single(services.GetRequiredService<IAssetRepository>().GetAll());
        Assert.Equal(AssetCategory.Hair, only.Category);
    }

    [Fact]
    public async Task A_damaged_archive_picked_by_hand_fails_with_its_code_and_is_journaled()
    {
        // A download cut off half way: the zip's directory at its end never arrived.
        var whole = Path.Combine(_root, "Whole.zip");
        using (var archive = ZipFile.Open(whole, ZipArchiveMode.Create))
        {
            // NoCompression keeps the 4000 bytes of text at full size, so cutting the file in half
            // surely drops the central directory at its end.
            using var writer = new StreamWriter(archive.CreateEntry("Rusk/readme.txt", CompressionLevel.NoCompression).Open());
            writer.Write(new string('x', 4000));
        }

        var bytes = File.ReadAllBytes(whole);
        var broken = Path.Combine(_root, "Broken.zip");
        // bytes[..(bytes.Length / 2)] keeps the first half; the local header and some of the data
        // remain.
        File.WriteAllBytes(broken, bytes[..(bytes.Length / 2)]);
        using var services = Start();
        var intake = services.GetRequiredService<IImportIntakeService>();
        var changed = new TaskCompletionSource<ImportItem>(TaskCreationOptions.RunContinuationsAsynchronously);
        // ItemChanged carries the item itself, so the failure fields can be read without another
        // lookup.
        intake.ItemChanged += (_, e) => { if (e.Item.Status == ImportStatus.Failed) changed.TrySetResult(e.Item); };

        // RecordManualImport returns the item at once; extraction runs later and raises the event.
        var item = intake.RecordManualImport(broken);
        var failed = await changed.Task.WaitAsync(TimeSpan.FromSeconds(30));

        Assert.Equal(item.Id, failed.Id);
        Assert.Equal("archive-truncated", failed.FailureReason);
        Assert.Equal("zip", failed.FailureFormat);
        Assert.Equal(ImportStatus.Failed, services.GetRequiredService<IImportItemRepository>().Find(item.Id)!.Status);
        var line = JournalLines(services).Single(l => l.GetProperty("name").GetString() == "IntakeExtractionFailed");
        Assert.Equal("Failure", line.GetProperty("kind").GetString());
        Assert.Equal("archive-truncated", line.GetProperty("data").GetProperty("code").GetString());
    }

    [Fact]
    public void The_session_journal_records_events_to_its_file_and_stops_when_crash_reporting_is_off()
    {
        using var services = Start();
        var journal = services.GetRequiredService<ISessionJournal>();
        journal.Record(JournalEventKind.UserAction, "ProjectOpened", new Dictionary<string, string> { ["tab"] = "wardrobe" });

        var lines = JournalLines(services);
        // The journal already starts with a SessionStarted line, and both lines share one session
        // id.
        Assert.Equal(["SessionStarted", "ProjectOpened"], lines.Select(l => l.GetProperty("name").GetString()));
        Assert.Equal("UserAction", lines[1].GetProperty("kind").GetString());
        Assert.Equal("wardrobe", lines[1].GetProperty("data").GetProperty("tab").GetString());
        Assert.Equal(lines[0].GetProperty("session").GetString(), lines[1].GetProperty("session").GetString());

        services.GetRequiredService<IAppSettingsService>().Update(s => s with { CrashReportingEnabled = false });
        journal.Record(JournalEventKind.UserAction, "ProjectClosed");
        // With crash reporting off, Record writes nothing, so the file still has two lines.
        Assert.Equal(2, JournalLines(services).Count);
    }

    [Fact]
    public async Task The_news_feed_reads_its_posts_from_the_bundled_feed_file()
    {
        // Three posts: an announcement with a heading, a list and an image, a release, and one
        // with an unknown kind.
        File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(_root, "bundle")).FullName, "news.en.json"), """
            {"schema":1,"posts":[
              {"id":"a","kind":"announcement","date":"2026-10-01","title":"Hello","summary":"First",
               "cover":"https://news.example/a.png","coverAlt":"A cover",
               "blocks":[{"t":"h","level":5,"runs":[{"text":"Big"}]},{"t":"ul","items":[[{"text":"one","b":true}]]},{"t":"img","src":"http://insecure/x.png"}]},
              {"id":"b","kind":"release","version":"1.0.0","date":"2026-11-01","title":"1.0","summary":"","blocks":[]},
              {"id":"c","kind":"rumour","date":"2026-12-01","title":"?","summary":"","blocks":[]}
            ]}
            """);
        using var services = Start();

        var posts = await services.GetRequiredService<INewsFeed>().GetPostsAsync(NewsLocale.English, includeBeta: false);

        // The unknown kind is dropped and the others come newest first, so b precedes a.
        Assert.Equal(["b", "a"], posts.Select(p => p.Id));
        var announcement = posts[1];
        Assert.Equal(NewsPostKind.Announcement, announcement.Kind);
        Assert.Equal(new DateOnly(2026, 10, 1), announcement.Date);
        Assert.Equal("A cover", announcement.CoverAlt);
        // The heading's level 5 is clamped down to 3.
        Assert.Equal(3, Assert.IsType<NewsHeading>(announcement.Blocks[0]).Level);
        Assert.True(Assert.IsType<NewsList>(announcement.Blocks[1]).Items[0][0].Bold);
        // The image block whose source is not HTTPS is left out, so only the heading and the list
        // remain.
        Assert.Equal(2, announcement.Blocks.Count);
    }

    [Fact]
    public void A_lighting_preset_is_saved_listed_and_kept_in_range()
    {
        using (var services = Start())
        {
            var library = services.GetRequiredService<LightingPresetLibraryService>();
            // KeyYaw 270 comes back as -90 (270 − 360). KeyIntensity 99 is clamped to the maximum,
            // and Saturation 20 is kept as given.
            var look = new LightingPreset { KeyYaw = 270, KeyIntensity = 99, Saturation = 20 };
            // The name is trimmed to "Golden hour"; a name that is blank after trimming throws
            // ArgumentException below.
            var saved = library.Create("  Golden hour  ", look);
            library.Create("Ambient", new LightingPreset());

            Assert.Equal("Golden hour", saved.Name);
            Assert.Equal(-90, saved.KeyYaw);
            Assert.Equal(LightingPresetValues.MaxLightIntensity, saved.KeyIntensity);
            Assert.Throws<ArgumentException>(() => library.Create(" ", look));
        }

        using var restarted = Start();
        var listed = restarted.GetRequiredService<LightingPresetLibraryService>().GetAll();
        // Presets come back sorted by name after the restart, with their values intact.
        Assert.Equal(["Ambient", "Golden hour"], listed.Select(p => p.Name));
        Assert.Equal(20, listed[1].Saturation);
    }

    [Fact]
    public async Task The_data_doctor_stamps_old_records_and_quarantines_unreadable_ones()
    {
        using (var services = Start())
        {
            services.GetRequiredService<IAssetRepository>().Upsert(new Asset { Name = "kept" });
        }

        // Opens the file the provider above wrote, in Shared mode, with no provider running. It
        // strips one record's Format field and inserts a record whose category has no matching
        // enum value.
        using (var raw = new LiteDB.LiteDatabase(new LiteDB.ConnectionString { Filename = Path.Combine(DataRoot, "telnelin.db"), Connection = LiteDB.ConnectionType.Shared }))
        {
            var assets = raw.GetCollection("assets");
            var old = assets.FindAll().Single();
            old.Remove("Format");
            assets.Update(old);
            assets.Insert(new LiteDB.BsonDocument { ["_id"] = Guid.NewGuid(), ["Category"] = "NoSuchCategory" });
        }

        using var doctor = Start();
        // RowsOnly checks the stored records.
        var report = await doctor.GetRequiredService<IDataDoctor>().RunAsync(DataDoctorDepth.RowsOnly);

        // Of the two records scanned, the one missing Format is repaired by stamping it, and the
        // unreadable one is moved to quarantine.
        Assert.Equal(2, report.RecordsScanned);
        Assert.Equal(1, report.RecordsRepaired);
        Assert.Equal(1, report.RecordsQuarantined);
        Assert.Equal(1, report.QuarantineEntries);
        Assert.True(report.NeedsAttention);
        var kept = Assert.Single(doctor.GetRequiredService<IAssetRepository>().GetAll());
        // Only the repaired record is still listed, now carrying the current asset format.
        Assert.Equal(("kept", DataFormats.Asset), (kept.Name, kept.Format));
    }

    private static List<JsonElement> JournalLines(IServiceProvider services)
    {
        var file = Path.Combine(services.GetRequiredService<AppPaths>().TelemetryDirectory, "session-journal.jsonl");
        // Returns an empty list when the journal file has not been written.
        return File.Exists(file) ? [.. File.ReadAllLines(file).Select(l => JsonDocument.Parse(l).RootElement)] : [];
    }

    /// <summary>A .unitypackage as Unity writes one: a gzipped tar with one folder per asset GUID
    /// holding the asset, its meta file and its path name.</summary>
    private static void WriteUnityPackage(string file, string assetPath, string content)
    {
        // Disposal runs in reverse order, so the tar writer finishes before the gzip stream and
        // the file close.
        using var gzip = new GZipStream(File.Create(file), CompressionLevel.Fastest);
        using var tar = new TarWriter(gzip, TarEntryFormat.Ustar);
        // The "N" form gives 32 hex digits without dashes, used both as the entry folder and as
        // the guid in the meta text.
        var guid = Guid.NewGuid().ToString("N");
        void Add(string name, string text)
        {
            var entry = new UstarTarEntry(TarEntryType.RegularFile, $"{guid}/{name}")
            {
                DataStream = new MemoryStream(Encoding.UTF8.GetBytes(text)),
            };
            tar.WriteEntry(entry);
        }

        // Writes the three entries Unity reads from each GUID folder: the content, the meta file
        // and the target path.
        Add("asset", content);
        Add("asset.meta", $"fileFormatVersion: 2\nguid: {guid}\n");
        Add("pathname", assetPath);
    }
}
