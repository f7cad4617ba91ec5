using System.Formats.Tar;
using System.IO.Compression;
using System.Text;
using TELNELIN.Core.Import;
using Xunit;

namespace TELNELIN.Tests.Core.Import;

/// <summary>The stripper's filtered copy of a package, read back as the import would.</summary>
public sealed class UnityPackageStripperTests : IDisposable
{
    private readonly string _root = Directory.CreateTempSubdirectory("telnelin-strip-").FullName;

    public void Dispose()
    {
        try { Directory.Delete(_root, recursive: true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
    }

    [Fact]
    public void Strip_keeps_a_top_level_file_beside_the_asset_folders()
    {
        // An Asset Store package carries its icon as a top-level file next to the GUID folders.
        var package = Path.Combine(_root, "Outfit.unitypackage");
        // The using blocks close the tar writer and then the gzip stream, which writes the end of
        // the archive before the file is read back.
        using (var gzip = new GZipStream(File.Create(package), CompressionLevel.Fastest))
        using (var tar = new TarWriter(gzip, TarEntryFormat.Ustar))
        {
            void Add(string name, string text) => tar.WriteEntry(new UstarTarEntry(TarEntryType.RegularFile, name)
                { DataStream = new MemoryStream(Encoding.UTF8.GetBytes(text)) });
            Add(".icon.png", "icon");
            Add("0123456789abcdef0123456789abcdef/asset", "kept");
            Add("0123456789abcdef0123456789abcdef/pathname", "Assets/Outfit/Kept.txt");
            Add("fedcba9876543210fedcba9876543210/asset", "dropped");
            Add("fedcba9876543210fedcba9876543210/pathname", "Assets/Outfit/Extras/Dropped.txt");
        }

        // Excluding Assets/Outfit/Extras drops both entries of the GUID folder whose pathname lies
        // under it. The icon has no pathname to judge it by and must still survive.
        var stripped = UnityPackageStripper.Strip(package, ["Assets/Outfit/Extras"], Path.Combine(_root, "cache"));

        var names = new List<string>();
        using (var reader = new TarReader(new GZipStream(File.OpenRead(stripped), CompressionMode.Decompress)))
        {
            while (reader.GetNextEntry() is { } entry) names.Add(entry.Name);
        }
        // The expected list is in order, so kept entries must also keep the order they had in the
        // source package.
        Assert.Equal([".icon.png", "0123456789abcdef0123456789abcdef/asset", "0123456789abcdef0123456789abcdef/pathname"], names);
    }
}
